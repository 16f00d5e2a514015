/*
 * Draws a mud field building. On top of the base building visuals it adds a looping resource
 * effect and a terrain decal, both taken from the static Mud data. These extra pieces follow the
 * building's own attach, detach and dispose calls. InitVisuals creates them, DisposeVisuals frees
 * them and clears the fields, and Attach and Detach pass through to whichever pieces exist. When a
 * building is found on the same grid coordinate, the field detaches itself at the end of
 * InitVisuals.
 */
using System;
using GameState;
using SyraLin.Math;

namespace Frontend.View.Base.VisEntities
{
	/// <summary>
	/// VisBuildingMudField
	/// </summary>
	public class VisBuildingMudField : VisBuilding
	{
		#region Members

		private TerrainDecalSystem.TerrainDecal m_Decal = null;
		private VisEffect m_ResourceEffect = null;

		#endregion

		#region Constructors

		public VisBuildingMudField(BaseView _view, IntVector2 _positionGrid, IBuilding _building)
			: base(_view, _positionGrid, _building)
		{
			this.InitVisuals();
		}

		public VisBuildingMudField(BaseView _view, IntVector2 _positionGrid, INPCUnit _unit)
			: base(_view, _positionGrid, _unit)
		{
			this.InitVisuals();
		}

		#endregion

		#region IDisposable

		public override void Dispose()
		{
			base.Dispose();
		}

		#endregion

		#region VisEntity

		public override void InitVisuals()
		{
			base.InitVisuals();

			var data = GameStaticData.MDMain.Instance.Base.Mud;
			// The null check on the effect field keeps a repeated InitVisuals call from creating a
			// second resource effect.
			if (string.IsNullOrEmpty(data.Effect) == false
			&& m_ResourceEffect == null)
			{
				m_ResourceEffect = new VisEffect(this.View.Scene, this.View.SoundScene, data.Effect, this.Node, 0);

				// Int32.MaxValue repeats keep the prepare phase looping for as long as the effect
				// lives.
				m_ResourceEffect.SchedulePhase(CRCs.Effect.PhasePrepare, Int32.MaxValue, 0.0f);
			}

			// Create Shadow
			if (string.IsNullOrEmpty(data.Decal) == false)
			{
				m_Decal = new TerrainDecalSystem.TerrainDecal(this.View.MainDecalSystem, this.View, this.Node, data.Decal, TerrainDecalSystem.TerrainDecalSortOrder.Terrain);
				m_Decal.SetInstanceData(TerrainDecalSystem.TerrainDecal.InstanceDataShadow);
			}
			
			// Detaches the field, along with its effect and decal, when VisBuildingGetAtCoord
			// reports a building at this grid position.
			if (this.View.VisBuildingGetAtCoord(this.PositionGrid) != null)
				this.Detach();
		}

		/////////////////////////////////////////////////////////////////////////////////

		public override void DisposeVisuals()
		{
			base.DisposeVisuals();

			// Fields are set back to null after disposal, so Attach and Detach skip them until
			// InitVisuals creates new ones.
			if (m_ResourceEffect != null)
			{
				m_ResourceEffect.Dispose();
				m_ResourceEffect = null;
			}

			if (m_Decal != null)
			{
				m_Decal.Dispose();
				m_Decal = null;
			}
		}

		/////////////////////////////////////////////////////////////////////////////////

		public override void Attach()
		{
			base.Attach();

			if (m_ResourceEffect != null)
			{
				m_ResourceEffect.Attach();
			}

			if (m_Decal != null)
			{
				m_Decal.Attach();
			}
		}

		/////////////////////////////////////////////////////////////////////////////////

		public override void Detach()
		{
			base.Detach();

			if (m_ResourceEffect != null)
			{
				m_ResourceEffect.Detach();
			}

			if (m_Decal != null)
			{
				m_Decal.Detach();
			}
		}

		#endregion
	}
}
