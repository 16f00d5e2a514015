/*
 * Keeps one tracker per base ID. Each tracker follows its base's buildings, fuel rod count,
 * terrain area and support info, and hands them to the achievement controller as data providers.
 * Init hooks the connection change event. On connect, every tracked base fetches its world object
 * again, wraps each building and registers itself. On disconnect, each base disposes its building
 * wrappers, unhooks from its base object and deregisters. Base change events bring the building
 * wrappers in line with the base's current building list. Building change events recompute aspects
 * and ask the controller to re-evaluate the current achievement.
 */
using System;
using System.Collections.Generic;
using Frontend.Achievements;
using Frontend.Achievements.StepConditions;
using Frontend.DataExtensions;
using Frontend.View.Base;
using GameState;
using GameStateServer;
using GameStaticData;
using SimulationShared.Support;
using System.Linq;

namespace Frontend.Data
{
	public static class BaseListenerController
	{
		/// <summary>
		/// Keyed by base ID; AddBase inserts only IDs that are not yet present, so each ID maps to
		/// a single tracker.
		/// </summary>
		private static Dictionary<long, Base> m_dBases = new Dictionary<long, Base>();

		public static void Init()
		{
			// Removing before adding means repeated Init calls leave exactly one subscription, so
			// each connection change runs Activate or Deactivate once.
			DataManager.OnGameServerConnectionChanged -= OnGameServerConnectionChanged;
			DataManager.OnGameServerConnectionChanged += OnGameServerConnectionChanged;
		}

		private static void OnGameServerConnectionChanged()
		{
			if ( DataManager.IsConnected )
			{
				Activate();
			}
			else
			{
				Deactivate();
			}
		}

		private static void Activate()
		{
			foreach ( var oBase in m_dBases.Values )
			{
				oBase.Activate();
			}
		}

		private static void Deactivate()
		{
			foreach ( var oBase in m_dBases.Values )
			{
				oBase.Deactivate();
			}
		}

		/// <summary>
		/// Duplicates, whether within the array or against existing entries, are skipped and the
		/// first tracker for an ID is kept. The array must not be null.
		/// </summary>
		public static void AddBase( long[] _iBaseIDs )
		{
			for ( int i = 0; i < _iBaseIDs.Length; ++i )
			{
				var baseId = _iBaseIDs[i];
				if ( !m_dBases.ContainsKey( baseId ) )
				{
					m_dBases.Add( baseId, new Base( baseId ) );
				}
			}
		}


		/// <summary>
		/// IDs never passed to AddBase are ignored without error.
		/// </summary>
		public static void UpdateSupportInfo( long _iBaseId )
		{
			Base oBase;
			if ( m_dBases.TryGetValue( _iBaseId, out oBase ) )
			{
				oBase.UpdateSupportInfo();
			}
		}

		#region Inner Classes

		/// <summary>
		/// Per-base tracker that serves the player-support-sent condition and owns the Building
		/// wrappers of one base.
		/// </summary>
		private class Base : IAchievementDataProviderPlayerSupportSent
		{
			private long	m_Id;
			private IBase	m_Base;
			private int		m_FuelRodUseCount;
			private Dictionary<IBuilding, Building> m_Buildings;

			/// <summary>
			/// Stays null until the first GetSupportInfo callback arrives; until then
			/// GetPlayerSupportSent reports nothing sent.
			/// </summary>
			private SupportInfoResult m_CurrentSupportResult;
			/// <summary>
			/// Looked up from the base's TerrainLevel and refreshed on every base change; Building
			/// uses its Y1 for the top-rows check.
			/// </summary>
			private MDBaseArea m_Area;

			public Base( long _Id )
			{
				m_Id = _Id;
				if ( DataManager.World != null )
				{
					m_Base = DataManager.World.GetBases( _Id );
					m_Buildings = new Dictionary<IBuilding, Building>();
					m_Area = MDMain.Instance.Base.Areas.GetById( m_Base.TerrainLevel );

					int _Max;
					// The maximum returned through the out parameter is discarded; only the
					// current count is kept, so OnChangeBase can detect changes.
					m_FuelRodUseCount = ( int ) m_Base.GetCurrentFuelRodUseCount( out _Max );

					// Initialize sent support info
					UpdateSupportInfo();

					Activate();
				}
			}

			public void Activate()
			{
				if ( DataManager.World == null )
				{
					return;
				}

				// Deactivate sets m_Base to null, so activating after a reconnect fetches the base
				// object again by m_Id.
				if ( m_Base == null )
				{
					m_Base = DataManager.World.GetBases( m_Id );
				}
				if ( m_Base != null )
				{
					// AddBuilding reuses an existing wrapper, so running this loop again creates
					// no duplicates.
					foreach ( var building in m_Base.AllBuildings )
					{
						AddBuilding( building );
					}

					// Unsubscribing first keeps a single handler even though Activate runs both
					// from the constructor and on connection changes.
					m_Base.OnChange -= OnChangeBase;
					m_Base.OnChange += OnChangeBase;

					// Initialize sent support info
					UpdateSupportInfo();

					AchievementController.Instance.RegisterDataProvider( this );
				}
			}


			public void Deactivate()
			{
				if ( DataManager.World == null )
				{
					return;
				}

				// Deactivate buildings
				foreach ( var building in m_Buildings.Values )
				{
					// Dispose unhooks the building's change event and deregisters the wrapper;
					// clearing the map makes the next Activate build fresh wrappers.
					building.Dispose();
				}
				m_Buildings.Clear();

				// Deactivate me
				if ( m_Base != null )
				{
					m_Base.OnChange -= OnChangeBase;
					m_Base = null;
				}

				AchievementController.Instance.DeregisterDataProvider( this );
			}

			/// <summary>
			/// Reconciles wrappers with the base: it adds buildings that have no wrapper and
			/// removes wrappers whose building is gone. It then refreshes the fuel rod count and
			/// the area.
			/// </summary>
			private void OnChangeBase( SyraLin.Network.ChangeReason reason )
			{
				m_Base.ComputeAspects();

				foreach ( var building in m_Base.AllBuildings )
				{
					if ( !m_Buildings.ContainsKey( building ) )
					{
						AddBuilding( building );
					}
				}
				// IBuilding is an interface, so == compares references here. ToList takes a
				// snapshot before RemoveBuilding changes m_Buildings; removing while enumerating
				// the dictionary would throw.
				var removedBuildings = m_Buildings.Where( kvp => !m_Base.AllBuildings.Any( b => b == kvp.Key ) ).ToList( );
				foreach ( var removedBuildingKVP in removedBuildings )
				{
					RemoveBuilding( removedBuildingKVP.Key );
				}

				{
					// Refresh fuel rod count for achievement controller
					int maxFuelRod;
					int curFuelRod = ( int ) m_Base.GetCurrentFuelRodUseCount( out maxFuelRod );
					// Re-evaluation happens only on a real change: with 2 stored and 3 now, the
					// controller updates and 3 is stored; with 3 again, nothing happens.
					if ( m_FuelRodUseCount != curFuelRod )
					{
						AchievementController.Instance.UpdateCurrentAchievement( false );
						m_FuelRodUseCount = curFuelRod;
					}

					m_Area = MDMain.Instance.Base.Areas.GetById( m_Base.TerrainLevel );
				}
			}

			public void UpdateSupportInfo()
			{
				// The result arrives through the callback rather than as a return value.
				// CurrentSupportInfo keeps its older value, or null, until the callback stores the
				// new result and triggers re-evaluation.
				m_Base.GetSupportInfo( m_Base.Id, 1, _supportResult =>
				{
					m_CurrentSupportResult = _supportResult;
					AchievementController.Instance.UpdateCurrentAchievement( false );
				} );
			}

			public void AddBuilding( IBuilding _building )
			{
				Building building;
				if ( !m_Buildings.TryGetValue( _building, out building ) )
				{
					building = new Building( this, _building );
					m_Buildings.Add( _building, building );
				}

				// The setter returns early when the wrapper already tracks this object; otherwise
				// it moves the change subscription to the given object.
				building.BuildingObject = _building;
			}

			public void RemoveBuilding( IBuilding _building )
			{
				Building building;
				if ( m_Buildings.TryGetValue( _building, out building ) )
				{
					building.Dispose();
					m_Buildings.Remove( _building );
				}
			}
			#region Implementation of IAchievementDataProviderPlayerSupportSent

			MDGuidedAchievementStepConditionPlayerSupportSent IAchievementDataProviderPlayerSupportSent.GetPlayerSupportSent()
			{
				var result = new MDGuidedAchievementStepConditionPlayerSupportSent() { HasSent = false, OwnPlayerIsTarget = false };
				if ( CurrentSupportInfo != null )
				{
					var supportState = ( ESupportSentState ) CurrentSupportInfo.SupportSentState;
					// Both partially-sent states count as sent; any other state, or no support
					// info yet, leaves both flags false.
					result.HasSent = ( supportState == ESupportSentState.SomeSentMoreAllowed || supportState == ESupportSentState.SomeSentNoneAllowed );

					// OwnPlayerIsTarget can only be true when something was sent and the base
					// belongs to the own player.
					result.OwnPlayerIsTarget = result.HasSent && m_Base.IsOwnPlayerBase();
				}
				return result;
			}


			#endregion

			#region properties
			public MDBaseArea Area
			{
				get { return m_Area; }
			}

			public IBase BaseObject
			{
				get { return m_Base; }
			}

			public SupportInfoResult CurrentSupportInfo
			{
				get { return m_CurrentSupportResult; }
			}
			#endregion
		}

		/// <summary>
		/// Wrapper around one building that reports its construction state and placement to the
		/// achievement controller for as long as it is registered.
		/// </summary>
		private class Building : IAchievementDataProviderBaseBuildingConstructionState
		{
			private long m_BuildingId;
			private IBuilding m_Building;
			private MDBuilding m_MDBuilding;
			private Base m_Base;
			/// <summary>
			/// Records whether this wrapper is currently registered, so Dispose and
			/// OnBuildingChanged never deregister or register it twice.
			/// </summary>
			private bool m_bAttachedAchievementControllerDataProvider;

			public Building( Base _base, IBuilding _building )
			{
				m_BuildingId = _building.Id;
				m_Base = _base;
				m_Building = _building;
				m_MDBuilding = MDMain.Instance.Buildings.GetById( m_Building.MDBuildingId );

				m_Building.OnChange += OnBuildingChanged;

				AchievementController.Instance.RegisterDataProvider( this );
				m_bAttachedAchievementControllerDataProvider = true;
			}

			public void Dispose()
			{
				if ( m_Building != null )
				{
					m_Building.OnChange -= OnBuildingChanged;
					m_Building = null;
				}

				if ( m_bAttachedAchievementControllerDataProvider )
				{
					AchievementController.Instance.DeregisterDataProvider( this );
					m_bAttachedAchievementControllerDataProvider = false;
				}
			}

			private void OnBuildingChanged( SyraLin.Network.ChangeReason reason )
			{
				// A running construction with BuildStartStep -1 takes the wrapper out of the
				// controller. Any later change without that condition registers it again. Every
				// change then recomputes base aspects and requirements and triggers re-evaluation
				// with true, unlike the false used by Base.
				if ( m_Building.BuildStartStep == -1 && m_Building.IsConstructionRunning )
				{
					// building is immediately built: don't need this listener then...
					AchievementController.Instance.DeregisterDataProvider( this );
					m_bAttachedAchievementControllerDataProvider = false;
				}
				else if ( !m_bAttachedAchievementControllerDataProvider )
				{
					// attach again...
					AchievementController.Instance.RegisterDataProvider( this );
					m_bAttachedAchievementControllerDataProvider = true;
				}

				m_Base.BaseObject.ComputeAspects();
				RequirementMapper.Update( m_Base.BaseObject );
				AchievementController.Instance.UpdateCurrentAchievement( true );
			}

			MDGuidedAchievementStepConditionBaseBuildingConstructionState IAchievementDataProviderBaseBuildingConstructionState.GetBaseBuildingConstructionState()
			{
				var result = new MDGuidedAchievementStepConditionBaseBuildingConstructionState();
				
				// After Dispose, or once the base object is cleared, a default result with no
				// building data is returned.
				if ( m_Base == null
					|| m_Base.BaseObject == null
					|| m_Building == null )
				{
					return result;
				}

				result.MDBuildingId = m_Building.MDBuildingId;
				result.Level = m_Building.UpgradeLevel;

				// construction state
				if ( m_Building.IsConstructionRunning )
				{
					result.ConstructionState = MDGuidedAchievementStepConditionBaseBuildingConstructionState.EBuildingConstructionState.InConstruction;
				}
				else if ( m_Building.BuildStartStep != -1 )
				{
					result.ConstructionState = MDGuidedAchievementStepConditionBaseBuildingConstructionState.EBuildingConstructionState.Upgrading;
				}
				else
				{
					result.ConstructionState = MDGuidedAchievementStepConditionBaseBuildingConstructionState.EBuildingConstructionState.Complete;
				}

				// building placement
				{
					SyraLin.Math.IntVector2 buildingCoord = new SyraLin.Math.IntVector2( m_Building.Coord );

					// buildings in up to four rows?
					int maxRowToCheck = 3;
					// The range is inclusive. With Y1 = 10, rows 10 to 13 get Top4Rows. Flags are
					// OR-ed, so one building can carry both placements.
					if ( buildingCoord.Y >= m_Base.Area.Y1 && buildingCoord.Y <= ( m_Base.Area.Y1 + maxRowToCheck ) )
					{
						result.BuildingPlacement |= MDGuidedAchievementStepConditionBaseBuildingConstructionState.EBuildingPlacement.Top4Rows;
					}

					// buildings below headquarter?
					{
						// The headquarters itself is never tested against its own position.
						if ( !this.m_Building.IsHeadquarters() )
						{
							var hqBuilding = m_Base.BaseObject.GetHeadquartersBuilding();
							SyraLin.Math.IntVector2 hqCoord = new SyraLin.Math.IntVector2( hqBuilding.Coord );

							// Only the HQ column and the one to its right count, and only strictly
							// greater Y. With the HQ at (5,8), a building at (6,12) is BelowHQ,
							// but (7,12) and (5,8) are not.
							if ( buildingCoord.X == hqCoord.X || buildingCoord.X == ( hqCoord.X + 1 ) )
							{
								if ( buildingCoord.Y > hqCoord.Y )
								{
									result.BuildingPlacement |= MDGuidedAchievementStepConditionBaseBuildingConstructionState.EBuildingPlacement.BelowHQ;
								}
							}
						}
					}
				}
				return result;
			}

			public IBuilding BuildingObject
			{
				set
				{
					// Returning here avoids unsubscribing and resubscribing the same object.
					if ( m_Building == value )
					{
						return;
					}

					if ( m_Building != null )
					{
						m_Building.OnChange -= OnBuildingChanged;
					}

					m_Building = value;

					if ( m_Building != null )
					{
						m_Building.OnChange += OnBuildingChanged;
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// A version change puts the static fields back to their initial values.
		/// </summary>
		internal static void VersionChangeReset()
		{
			m_dBases = new Dictionary<long, Base>();
		}

		internal static void VersionChangeRestart()
		{
		}

		internal static void VersionChangeInit()
		{
		}
	}
}
