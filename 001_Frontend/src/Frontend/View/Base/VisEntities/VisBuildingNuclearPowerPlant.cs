/*
 * Shows a nuclear power plant whose asset set follows how many fuel rod slots the base has filled.
 * The constructor computes the index once and then subscribes to the game base's change event, so
 * every change recomputes it. Dispose unsubscribes before base disposal, and the IsDisposed checks
 * keep a late event or a second Dispose from touching a disposed entity.
 */
using System;
using System.Linq;
using GameState;
using Frontend.DataExtensions;
using SyraLin.Network;

namespace Frontend.View.Base.VisEntities
{
	/// <summary>
	/// VisBuildingNuclearPowerPlant
	/// </summary>
	public class VisBuildingNuclearPowerPlant : VisBuilding
	{
		#region Constructors

		public VisBuildingNuclearPowerPlant(BaseView _view, SyraLin.Math.IntVector2 _positionGrid, IBuilding _building) :
			base(_view, _positionGrid, _building)
		{
			OnGameBaseOnChange(ChangeReason.Syncronisation);
			this.View.GameBase.OnChange += OnGameBaseOnChange;
		}

		#endregion

		#region Disposable

		public override void Dispose()
		{
			if (this.IsDisposed == true)
				return;

			this.View.GameBase.OnChange -= OnGameBaseOnChange;

			base.Dispose();
		}

		#endregion

		#region VisBuildingNuclearPowerplant

		public override void CalculateAssetSetIndex()
		{
			int maxFuelRodSlots = this.View.GameBase.GetMaxFuelRodSlots();
			// The count is clamped to the slot maximum; for example, 5 filled slots with a maximum
			// of 4 give asset set index 4.
			int amountOfFuelRods = Math.Min(this.View.GameBase.GetAmountFuelRodSlots(false), maxFuelRodSlots);

			if (this.AssetSetIndex != amountOfFuelRods)
			{
				this.AssetSetIndex = amountOfFuelRods;
			}
		}

		#endregion

		#region Event Handler

		private void OnGameBaseOnChange(ChangeReason reason)
		{
			if (this.IsDisposed == true)
				return;

			this.CalculateAssetSetIndex();
		}

		#endregion
	}
}
