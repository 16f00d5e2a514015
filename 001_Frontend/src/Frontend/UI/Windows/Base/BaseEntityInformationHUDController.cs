/*
 * Creates, opens and updates one information HUD per building, spawner or terrain object of a base
 * view, keeping them in the inherited dictionary. When a setter or Show finds no entry,
 * CreateEntityHUD picks a HUD class and adds the HUD, then calls ShowEntityHUD, which finds the
 * new entry and opens it. The class chosen depends on whether the view is the own player's base
 * and on the building's type. Name postfixes come from building ids, or else from a static counter
 * shared by every instance.
 */
using System.Collections.Generic;

using SyraLin.Math;

using Frontend.View;
using Frontend.View.Base.VisEntities;
using Frontend.UI.Windows.Shared;
using Frontend.Data;
using Frontend.DataExtensions;

namespace Frontend.UI.Windows.Base
{
	public class BaseEntityInformationHUDController : EntityInformationHUDController<BaseUI>
	{
		/// <summary>
		/// Shared by all instances. GetNextUniqueId pre-decrements it, so from the initial -1 the
		/// ids run "-2", "-3" and so on, and after ResetUniqueCounter they run "-1", "-2".
		/// </summary>
		static int UNIQUE_COUNTER = -1;

		public BaseEntityInformationHUDController(BaseUI _ui) : base(_ui)
		{
		}

		/// <summary>
		/// Opens an existing closed HUD, or creates one. Buildings are handled only while
		/// ShowBaseUIElements is set, while spawners and terrain objects are handled regardless.
		/// Open receives IsOwnPlayerBase.
		/// </summary>
		protected override void ShowEntityHUD(VisObject _visObject)
		{
			if(_visObject is VisBuilding && m_UI.View.ShowBaseUIElements)
			{
				VisBuilding building = _visObject as VisBuilding;

				if(building != null)
				{
					IEntityInformationHUD hud;
					if(m_dEntityInformationHUDs.TryGetValue(_visObject, out hud))
					{
						if(hud.IsOpen == false)
						{
							hud.Open(m_UI.View.IsOwnPlayerBase);
						}
					}
					else
					{
						CreateEntityHUD(building);
					}
				}
			}
			else if(_visObject is VisSpawner)
			{
				VisSpawner spawner = _visObject as VisSpawner;

				if(spawner != null)
				{
					if(m_dEntityInformationHUDs.ContainsKey(_visObject))
					{
						IEntityInformationHUD hud = m_dEntityInformationHUDs[_visObject];

						if(hud.IsOpen == false)
						{
							hud.Open(m_UI.View.IsOwnPlayerBase);
						}
					}
					else
					{
						CreateEntityHUD(spawner);
					}
				}
			}
			else if(_visObject is VisTerrainObject)
			{
				VisTerrainObject obstacle = _visObject as VisTerrainObject;

				if(obstacle != null)
				{
					if(m_dEntityInformationHUDs.ContainsKey(_visObject))
					{
						IEntityInformationHUD hud = m_dEntityInformationHUDs[_visObject];
						
						if(hud.IsOpen == false)
						{
							hud.Open(m_UI.View.IsOwnPlayerBase);
						}
					}
					else
					{
						CreateEntityHUD(obstacle);
					}
				}
			}
		}

		/// <summary>
		/// Reopens only building HUDs, and only while ShowBaseUIElements is set; spawner and
		/// terrain HUDs are left as they are.
		/// </summary>
		public override void ShowAll()
		{
			if(m_UI.View.ShowBaseUIElements)
			{
				foreach(KeyValuePair<VisObject, IEntityInformationHUD> kvp in m_dEntityInformationHUDs)
				{
					if(kvp.Key is VisBuilding)
					{
						IEntityInformationHUD hud = kvp.Value;
						
						if(hud.IsOpen == false)
						{
							hud.Open(m_UI.View.IsOwnPlayerBase);
						}
					}
				}
			}
		}

		/// <summary>
		/// Acts only on HUDs derived from BaseEntityInformationHUD and silently ignores others.
		/// Showing the button also opens the HUD, but hiding it does not close the HUD. A missing
		/// HUD is created and the call repeats, which expects CreateEntityHUD to have registered
		/// this object.
		/// </summary>
		public void SetFuelRodButtonVisible(VisObject _visObject, bool _bVisible, int _iFuelRodAmount)
		{
			IEntityInformationHUD hud = null;
			
			if(m_dEntityInformationHUDs.TryGetValue(_visObject, out hud))
			{
				BaseEntityInformationHUD mineHUD = hud as BaseEntityInformationHUD;
					
				if(mineHUD != null)
				{
					mineHUD.SetFuelRodButtonVisible(_bVisible, _iFuelRodAmount);
					
					if(_bVisible)
					{
						ShowEntityHUD(_visObject);
					}
				}
			}
			else
			{
				CreateEntityHUD(_visObject);
				SetFuelRodButtonVisible(_visObject, _bVisible, _iFuelRodAmount);
			}
		}
		
		/// <summary>
		/// Follows the same pattern: true also opens the HUD, while false only hides the collect
		/// element.
		/// </summary>
		public void SetCollectResourceVisible(VisObject _visObject, bool _bVisible)
		{
			IEntityInformationHUD hud = null;
			
			if(m_dEntityInformationHUDs.TryGetValue(_visObject, out hud))
			{
				BaseEntityInformationHUD mineHUD = hud as BaseEntityInformationHUD;
					
				if(mineHUD != null)
				{
					mineHUD.IsCollectResourcesVisible = _bVisible;
					
					if(_bVisible)
					{
						ShowEntityHUD(_visObject);
					}
				}
			}
			else
			{
				CreateEntityHUD(_visObject);
				SetCollectResourceVisible(_visObject, _bVisible);
			}
		}
		
		/// <summary>
		/// Returns false both for an unknown object and for a HUD of another type, and never
		/// creates a HUD.
		/// </summary>
		public bool IsCollectResourceVisible(VisObject _visObject)
		{
			IEntityInformationHUD hud = null;
			
			if(m_dEntityInformationHUDs.TryGetValue(_visObject, out hud))
			{
				BaseEntityInformationHUD mineHUD = hud as BaseEntityInformationHUD;
				
				if(mineHUD != null)
				{
					return mineHUD.IsCollectResourcesVisible;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// A count above zero opens the HUD; zero or a negative count only stores the value.
		/// </summary>
		public void SetUpgradeAvailableCount(VisObject _visObject, int _iUpgradeAvailableCount)
		{
			IEntityInformationHUD hud = null;
			
			if(m_dEntityInformationHUDs.TryGetValue(_visObject, out hud))
			{
				BaseEntityInformationHUD mineHUD = hud as BaseEntityInformationHUD;
				
				if(mineHUD != null)
				{
					mineHUD.UpgradeAvailableCount = _iUpgradeAvailableCount;
					
					if(_iUpgradeAvailableCount > 0)
					{
						ShowEntityHUD(_visObject);
					}
				}
			}
			else
			{
				CreateEntityHUD(_visObject);
				SetUpgradeAvailableCount(_visObject, _iUpgradeAvailableCount);
			}
		}
		
		/// <summary>
		/// Spawners get a HUD only outside the own player's base. In the own base a spawner falls
		/// through to the building and terrain checks. Add throws on a duplicate key, so callers
		/// look the object up first.
		/// </summary>
		protected override void CreateEntityHUD(VisObject _visObject)
		{
			if(_visObject is VisSpawner && m_UI.View.IsOwnPlayerBase == false)
			{
				VisSpawner visSpawner = _visObject as VisSpawner;
				
				m_dEntityInformationHUDs.Add(_visObject, CreateSpecificHUD(visSpawner));
				ShowEntityHUD(_visObject);
			}
			else if(_visObject is VisBuilding)
			{
				VisBuilding visBuilding = _visObject as VisBuilding;
				
				m_dEntityInformationHUDs.Add(_visObject, CreateSpecificHUD(visBuilding));
				ShowEntityHUD(_visObject);
			}
			else if(_visObject is VisTerrainObject)
			{
				VisTerrainObject visTerrainObject = _visObject as VisTerrainObject;
				
				m_dEntityInformationHUDs.Add(_visObject, CreateSpecificHUD(visTerrainObject));
				ShowEntityHUD(_visObject);
			}
		}
		

		/// <summary>
		/// Spawners and terrain objects share the scout spawner layout, raised by GridResolution.Y,
		/// and take a counter postfix.
		/// </summary>
		private BaseEntityInformationHUD CreateSpecificHUD(VisSpawner _visSpawner)
		{
			return new ScoutSpawnerHUD(m_UI, _visSpawner, new Vector3(0f, m_UI.View.GridResolution.Y, 0f), GetNextUniqueId());
		}

		private BaseEntityInformationHUD CreateSpecificHUD(VisTerrainObject _visTerrainObject)
		{
			return new ScoutSpawnerHUD(m_UI, _visTerrainObject, new Vector3(0f, m_UI.View.GridResolution.Y, 0f), GetNextUniqueId());
		}

		private BaseEntityInformationHUD CreateSpecificHUD(VisBuilding _visBuilding)
		{
			string sPostfix;
			
			long iBuildingOrUnitId = _visBuilding.GetBuildingOrUnitId();
			// An id of 0 counts as no id and takes a counter postfix instead: id 0 gives "-2" on
			// first use, id 42 gives "42".
			if(iBuildingOrUnitId == 0L)
			{
				sPostfix = GetNextUniqueId();
			}
			else
			{
				sPostfix = iBuildingOrUnitId.ToString();
			}

			// Buildings in another player's base get DefaultHUD. In the own base the checks run in
			// order: nuclear power plant, then resource building, then offense or defense
			// research, then DefaultHUD. A building without a BuildingObject also gets DefaultHUD.
			if(m_UI.View.IsOwnPlayerBase == false)
			{
				return new DefaultHUD(m_UI, _visBuilding, _visBuilding.UILevelOffset, sPostfix);
			}
			else if(_visBuilding.BuildingObject != null)
			{
				if(_visBuilding.BuildingObject.IsNuclearPowerPlant())
				{
					return new NuclearPowerPlantHUD(m_UI, _visBuilding, _visBuilding.UILevelOffset, sPostfix);
				}
				else if(_visBuilding.BuildingObject.IsResourceBuilding()
				        || _visBuilding.BuildingObject.IsNuclearPowerPlant())
				{
					return new ResourceProductionHUD(m_UI, _visBuilding, _visBuilding.UILevelOffset, sPostfix);
				}
				else if(_visBuilding.BuildingObject.IsOffenseResearch() || _visBuilding.BuildingObject.IsDefenseResearch())
				{
					return new ResearchHUD(m_UI, _visBuilding, _visBuilding.UILevelOffset, sPostfix);
				}
				else
				{
					return new DefaultHUD(m_UI, _visBuilding, _visBuilding.UILevelOffset, sPostfix);
				}
			}
			else
			{
				return new DefaultHUD(m_UI, _visBuilding, _visBuilding.UILevelOffset, sPostfix);
			}
		}

		/// <summary>
		/// Only Offense and Defense map to a building. Any other value, a missing own player or a
		/// missing building does nothing.
		/// </summary>
		public void CheckResearchUpgradeAvailable(DataExtensions.ELevelUpResearchType _eUnitLevelUpResearchType)
		{
			GameState.IPlayer player = DataManager.OwnPlayer;
			
			if(player == null)
			{
				return;
			}

			VisBuilding researchBuilding = null;

			switch(_eUnitLevelUpResearchType)
			{
				case DataExtensions.ELevelUpResearchType.Offense:
				{
					researchBuilding = m_UI.View.OffenseResearchBuilding;
					break;
				}
				case DataExtensions.ELevelUpResearchType.Defense:
				{
					researchBuilding = m_UI.View.DefenseResearchBuilding;
					break;
				}
			}

			if(researchBuilding != null && researchBuilding.BuildingObject != null)
			{
				// A negative BuildStartStep counts as built. An unbuilt building reports 0, which
				// is stored without opening the HUD.
				bool bIsBuilt = researchBuilding.BuildingObject.BuildStartStep < 0;
				int iAvailableResearchItemCount = 0;
				if(bIsBuilt)
				{
					iAvailableResearchItemCount = player.GetAvailableResearchItemCount(_eUnitLevelUpResearchType);
				}
				
				SetUpgradeAvailableCount(researchBuilding, iAvailableResearchItemCount);
			}
		}

		public static void ResetUniqueCounter()
		{
			UNIQUE_COUNTER = 0;
		}

		public static void UndoResetUniqueCounter()
		{
			UNIQUE_COUNTER = -1;
		}
		
		private string GetNextUniqueId()
		{
		    return (--UNIQUE_COUNTER).ToString();
		}
		
		/// <summary>
		/// Only increments VersionManager.ResetCounter. The attribute keeps it a separate,
		/// unoptimised call from VersionChangeInit.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
		public static void functionBeingObfuscated() {
		    VersionManager.ResetCounter++;
		}

		internal static void VersionChangeReset()
		{
			ResetUniqueCounter();
		}

		internal static void VersionChangeRestart()
		{
			UndoResetUniqueCounter();
		}

		internal static void VersionChangeInit()
		{
			functionBeingObfuscated();
		}
	}
}
