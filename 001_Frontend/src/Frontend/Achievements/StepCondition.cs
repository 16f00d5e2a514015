/*
 * Decides whether a guided achievement step's condition currently holds. CheckStepConditionTrue
 * switches on the condition's type and hands it to a matching private checker. Most checkers fetch
 * a list of providers of one interface from AchievementController.Instance, cast the condition to
 * its concrete type and compare the provider-reported state with the condition's fields, often
 * through CompareNumber, and many then apply Negate. The two region "in range" checks can instead
 * start an asynchronous provider request. Their callbacks store the reply in the shared static
 * field AsyncResultRegionObjectInRange and re-enable UI updates, and the next check consumes and
 * clears that stored reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Frontend.Achievements.StepConditions;
using Frontend.DataExtensions;
using GameStaticData;
using SyraLin.Math;

namespace Frontend.Achievements
{
	public static class StepCondition
	{
		/// <summary>
		/// Reply delivered by an asynchronous range request; null means no unconsumed reply is
		/// waiting. The plain and the supportable range checkers both write, read and clear this
		/// one field. So whichever of them runs first after a callback consumes the stored reply.
		/// </summary>
		private static MDGuidedAchievementStepConditionRegionObjectInRange AsyncResultRegionObjectInRange;
		
		/// <summary>
		/// Callback passed to GetObjectInRangeAsync. It lifts the IgnoreUIUpdates suppression set
		/// when the request started and stores the reply. It then asks the controller to update the
		/// current achievement, so a re-check made during that update finds the reply already
		/// stored and takes the comparison branch.
		/// </summary>
		private static Action<MDGuidedAchievementStepConditionRegionObjectInRange> _cb = delegate(MDGuidedAchievementStepConditionRegionObjectInRange state)
		{

			AchievementController.Instance.IgnoreUIUpdates = false;
			AsyncResultRegionObjectInRange = state;

				AchievementController.Instance.UpdateCurrentAchievement(true);
				
				
				
			
			
		};
		
		
		/// <summary>
		/// Callback for the supportable-object request. It stores the reply like _cb, but it only
		/// triggers an achievement update while the region view is active. Otherwise the reply
		/// stays stored until something else causes the next check.
		/// </summary>
		private static Action<MDGuidedAchievementStepConditionRegionObjectInRange> _cbSupportable = delegate(MDGuidedAchievementStepConditionRegionObjectInRange state)
		                                                                                             {
			
			AchievementController.Instance.IgnoreUIUpdates = false;
			AsyncResultRegionObjectInRange = state;
		                                                                                             	if(Application.Instance.RegionView.IsActive)
		                                                                                             	{
		                                                                                             		AchievementController.Instance.UpdateCurrentAchievement(true);
		                                                                                             	}
		                                                                                             	
		};

		/// <summary>
		/// Checks if the given step condition is met.
		/// </summary>
		public static bool CheckStepConditionTrue ( MDGuidedAchievementStepCondition _condition, out bool _bAwaitingAsyncResponse, bool _bIsStayCheck = false )
		{
			// Cleared first so that every condition type except RegionObjectInRange reports "not
			// waiting".
			_bAwaitingAsyncResponse = false;

			// Each case forwards to one checker and returns its answer unchanged. Condition types
			// without a case fall to the default and count as not met.
			switch ( _condition.StepConditionType )
			{
				case EGuidedAchievementStepConditionType.CurrentViewType:
					return CheckStepConditionTrueCurrentViewType ( _condition );

				case EGuidedAchievementStepConditionType.CurrentViewMode:
					return CheckStepConditionTrueCurrentViewMode ( _condition );

				case EGuidedAchievementStepConditionType.UIWindowOpen:
					return CheckStepConditionTrueUIWindowOpen ( _condition );

				case EGuidedAchievementStepConditionType.BaseBuildingConstructionState:
					return CheckStepConditionTrueBaseBuildingConstructionState ( _condition );

				case EGuidedAchievementStepConditionType.BaseBuildingPlacementState:
					return CheckStepConditionTrueBaseBuildingPlacementState ( _condition );

				case EGuidedAchievementStepConditionType.BaseCurrentSelection:
					return CheckStepConditionTrueBaseCurrentSelection ( _condition );

				case EGuidedAchievementStepConditionType.BaseResearchState:
					return CheckStepConditionTrueBaseResearchState ( _condition );

				case EGuidedAchievementStepConditionType.BaseTechLevel:
					return CheckStepConditionTrueBaseTechLevel ( _condition );

				case EGuidedAchievementStepConditionType.BaseFuelRodCount:
					return CheckStepConditionTrueBaseFuelRodCount ( _condition );

				case EGuidedAchievementStepConditionType.BaseFuelRodUseCount:
					return CheckStepConditionTrueBaseFuelRodUseCount ( _condition );

				case EGuidedAchievementStepConditionType.CombatPlayedOut:
					return CheckStepConditionTrueCombatPlayedOut ( _condition );

				case EGuidedAchievementStepConditionType.CombatCanPlayOut:
					return CheckStepConditionTrueCombatCanPlayOut ( _condition );

				case EGuidedAchievementStepConditionType.CombatPlayOutSelection:
					return CheckStepConditionTrueCombatPlayedOutSelection ( _condition );

				case EGuidedAchievementStepConditionType.CombatResult:
					return CheckStepConditionTrueCombatResult ( _condition );

				case EGuidedAchievementStepConditionType.CombatState:
					return CheckStepConditionTrueCombatState ( _condition );

				case EGuidedAchievementStepConditionType.CombatTWState:
					return CheckStepConditionTrueCombatTWState ( _condition );

				case EGuidedAchievementStepConditionType.CombatPointsState:
					return CheckStepConditionTrueCombatPointsState ( _condition );

				case EGuidedAchievementStepConditionType.RegionObjectInRange:
					// Only this case passes the out flag through, so a caller learns that a
					// request is pending and the reported false is not final.
					return CheckStepConditionTrueRegionObjectInRange ( _condition, out _bAwaitingAsyncResponse, _bIsStayCheck );

				case EGuidedAchievementStepConditionType.RegionSupportableObjectInRange:
					// The supportable variant receives only the stay flag. When it starts its
					// asynchronous request, _bAwaitingAsyncResponse stays false.
					return CheckStepConditionTrueRegionSupportableObjectInRange ( _condition, _bIsStayCheck );

				case EGuidedAchievementStepConditionType.RegionCurrentSelection:
					return CheckStepConditionTrueRegionCurrentSelection ( _condition );

				case EGuidedAchievementStepConditionType.RegionMoveBase:
					return CheckStepConditionTrueRegionMoveBase ( _condition );

				case EGuidedAchievementStepConditionType.PlayerHasResources:
					return CheckStepConditionTruePlayerHasResources ( _condition );

				case EGuidedAchievementStepConditionType.PlayerHasItem:
					return CheckStepConditionTruePlayerHasItem ( _condition );

				case EGuidedAchievementStepConditionType.PlayerSupportSent:
					return CheckStepConditionTruePlayerSupportSent ( _condition );

				case EGuidedAchievementStepConditionType.AchievementState:
					return CheckStepConditionTruePlayerAchievementState ( _condition );

				case EGuidedAchievementStepConditionType.LetGoHack:
					return CheckStepConditionTrueLetGoHack ( _condition );

				default:
					return false;
			}
		}

		/// <summary>
		/// Checks if step condition recarding current viewtype.
		/// </summary>
		private static bool CheckStepConditionTrueCurrentViewType (MDGuidedAchievementStepCondition _condition)
		{
			List<IAchievementDataProviderCurrentViewType> dataProvider;
		
			AchievementController.Instance.GetDataProvider (out dataProvider);
			
			
			MDGuidedAchievementStepConditionCurrentViewType condition = (MDGuidedAchievementStepConditionCurrentViewType)_condition;
			
			
			// Both branches return, so only the first provider's view type is ever compared.
			foreach (IAchievementDataProviderCurrentViewType provider in dataProvider)
			{
				MDGuidedAchievementStepConditionCurrentViewType curViewType = provider.GetCurrentViewType();
				
				
				if(condition.Negate)
				{
					return !(curViewType.ViewType == condition.ViewType);		
				}
				else
				{
					return curViewType.ViewType == condition.ViewType;		
				}
			}
			
			// With no providers the view type counts as unmatched: a negated condition then holds
			// and a plain one does not.
			if(condition.Negate)
			{
				return true;		
			}
			else
			{
				return false;		
			}
		}
		
		
		/// <summary>
		/// Checks if step condition regarding current viewmode.
		/// </summary>
		private static bool CheckStepConditionTrueCurrentViewMode ( MDGuidedAchievementStepCondition _condition )
		{
			List<IAchievementDataProviderCurrentViewMode> dataProvider;
			
			AchievementController.Instance.GetDataProvider ( out dataProvider );


			MDGuidedAchievementStepConditionCurrentViewMode condition = (MDGuidedAchievementStepConditionCurrentViewMode)_condition;
			
			// Results are OR-ed across providers, so one provider satisfying every sub-check is
			// enough.
			bool bResult = false;
			
			
			foreach ( IAchievementDataProviderCurrentViewMode provider in dataProvider )
			{
				bool bResultTemp = false;


				
				MDGuidedAchievementStepConditionCurrentViewMode curViewMode = provider.GetCurrentViewMode();
				
				bool bRangeComparison = true;
				
				// A Range of zero or less disables the range comparison, which then stays true.
				if(condition.Range > 0)
				{
					bRangeComparison = CompareNumber(condition.RangeComparisionType, curViewMode.Range, condition.Range);
				}
				
				bool bHasBetterFuelRod = true;
				
				// The flag on the condition is opt-in: when it is false the provider's value is
				// ignored, and when it is true the provider must report true.
				if(condition.HasBetterFuelRodCheck)
				{
					bHasBetterFuelRod = curViewMode.HasBetterFuelRodCheck;
				}
				
				
				bool bLevelCheck = true;
				// Levels are only checked when at least one bound is positive.
				if ( condition.MinLevel > 0 || condition.MaxLevel > 0 )
				{
					int MinLevel = condition.MinLevel;
					
					int MaxLevel = condition.MaxLevel;
					
					
					// In relative mode the bounds are offsets around the player's HQ level.
					// Example: HQ level 10, MinLevel 2, MaxLevel 3 gives the window 8..13, so the
					// view's MinLevel must be at least 8 and its MaxLevel at most 13.
					if (condition.LevelOffsetsAbsolute == false)
					{
						int PlayerLevel = Frontend.Data.DataManager.OwnPlayer.GetMainBase().PlayerHqLevel;

						MinLevel = PlayerLevel - condition.MinLevel;
						MaxLevel = PlayerLevel + condition.MaxLevel;	
					}						
				
					bLevelCheck = ( MinLevel <= curViewMode.MinLevel ) && ( curViewMode.MaxLevel <= MaxLevel );
				}
				
				// A CampType of 0 on the condition accepts any camp. Otherwise the condition's
				// flags must contain the current camp type's bits.
				bool bCampTypeCheck = ( condition.CampType == 0 ) || ( condition.CampType.HasFlag ( curViewMode.CampType ) );
				
				// When CampAny is among the condition's flags, the flag test is replaced: the
				// current camp must be exactly one of the three listed camp kinds.
				if ( condition.CampType.HasFlag ( EAvmRegionObjectType.CampAny ) )
				{
					bCampTypeCheck = ( curViewMode.CampType == EAvmRegionObjectType.CampGrind ) ||
						( curViewMode.CampType == EAvmRegionObjectType.CampProgress ) ||
						( curViewMode.CampType == EAvmRegionObjectType.CampSpeedup );
				}
				
				bool bConquerableCheck = true;
				
				if(condition.IsConquerableFort)
				{
					bConquerableCheck = curViewMode.IsConquerableFort;
				}
				
				
				// A zero CheckIfInAttackRange means "don't care"; any other value must equal the
				// provider's value.
				bool bAttackRangeCheck = ( condition.CheckIfInAttackRange == 0 ) ||  ( condition.CheckIfInAttackRange == curViewMode.CheckIfInAttackRange );
				
				// BaseNotOwn without a camp type accepts any non-default view mode except the own
				// base, and skips the camp check. Every other combination needs an exact view-mode
				// match plus the camp check. In both forms all flags must pass, and the range
				// comparison then decides.
				if ( ( condition.ViewMode == MDGuidedAchievementStepConditionCurrentViewMode.EViewMode.BaseNotOwn ) && ( condition.CampType == 0 ) )
				{
					bResultTemp = ( ( curViewMode.ViewMode != MDGuidedAchievementStepConditionCurrentViewMode.EViewMode.Default ) &&
						( curViewMode.ViewMode != MDGuidedAchievementStepConditionCurrentViewMode.EViewMode.BaseOwnBase ) &&
						( bHasBetterFuelRod != false ) &&
						( bLevelCheck != false ) &&
						( bAttackRangeCheck != false ) &&
						( bConquerableCheck != false ) )
						
						? bRangeComparison : false;
				}
				else
				{
					bResultTemp = ( ( curViewMode.ViewMode != MDGuidedAchievementStepConditionCurrentViewMode.EViewMode.Default ) &&
						( curViewMode.ViewMode == condition.ViewMode ) &&
						( bCampTypeCheck != false ) &&
						( bHasBetterFuelRod != false ) &&
						( bLevelCheck != false ) &&
						( bAttackRangeCheck != false ) 
						&& ( bConquerableCheck != false ) )
						
						? bRangeComparison : false;
				}
					
				// With no providers bResult stays false, so a negated condition returns true.
				bResult = bResult || bResultTemp;
			}
			
            if ( condition.Negate == false )
            {
				return bResult;
			}
			else
			{
				return !bResult;
			}
		}


		static bool CheckStepConditionTrueBaseBuildingConstructionState(MDGuidedAchievementStepCondition _condition)
		{
			List<IAchievementDataProviderBaseBuildingConstructionState> dataProvider;
			
			AchievementController.Instance.GetDataProvider(out dataProvider);
			
			
			MDGuidedAchievementStepConditionBaseBuildingConstructionState condition = (MDGuidedAchievementStepConditionBaseBuildingConstructionState)_condition;
			
			// bResult accumulates the AND for the All selection, and bFoundGeneralOR records that
			// All saw at least one filtered building. resultall is the answer for the other
			// selection modes.
			bool bResult = true;
			bool bFoundGeneralOR = false;
			int foundAmount = 0;
			bool resultall = false;
			// Each provider reports the state of one building, so this loop walks the buildings.
			foreach (IAchievementDataProviderBaseBuildingConstructionState provider in dataProvider)
			{
				MDGuidedAchievementStepConditionBaseBuildingConstructionState curState = provider.GetBaseBuildingConstructionState();
				
				// An MDBuildingId of -1 on the condition matches every building; otherwise only
				// buildings with that id are evaluated.
				if(condition.MDBuildingId == -1 || condition.MDBuildingId == curState.MDBuildingId )
				{
					// A Level of zero or less skips the level comparison. Example: ComparisonType
					// GreaterOrEqual with Level 3 passes a building at level 4 and fails one at
					// level 2.
					bool bMaxLevelCheck = ( condition.Level <= 0 ) || ( CompareNumber(condition.ComparisonType, curState.Level, condition.Level) );



					bool bConstructionStateCheck = false;
					
					// States that have no case here leave the check false, so such a condition
					// never matches.
					switch(condition.ConstructionState)
					{
						case GameStaticData.MDGuidedAchievementStepConditionBaseBuildingConstructionState.EBuildingConstructionState.Any:
						{
							bConstructionStateCheck = true;
						}
						break;	
						
						case GameStaticData.MDGuidedAchievementStepConditionBaseBuildingConstructionState.EBuildingConstructionState.Complete:
						{
							bConstructionStateCheck = (curState.ConstructionState == GameStaticData.MDGuidedAchievementStepConditionBaseBuildingConstructionState.EBuildingConstructionState.Complete);
						}
						break;	
						
						case GameStaticData.MDGuidedAchievementStepConditionBaseBuildingConstructionState.EBuildingConstructionState.InConstructionOrUpgrading:
						{
							bConstructionStateCheck = curState.ConstructionState == GameStaticData.MDGuidedAchievementStepConditionBaseBuildingConstructionState.EBuildingConstructionState.InConstruction || curState.ConstructionState == GameStaticData.MDGuidedAchievementStepConditionBaseBuildingConstructionState.EBuildingConstructionState.Upgrading;
						}
						break;	
						
						case GameStaticData.MDGuidedAchievementStepConditionBaseBuildingConstructionState.EBuildingConstructionState.InConstruction:
						{
							bConstructionStateCheck = (curState.ConstructionState == GameStaticData.MDGuidedAchievementStepConditionBaseBuildingConstructionState.EBuildingConstructionState.InConstruction);
						}
						break;

						case GameStaticData.MDGuidedAchievementStepConditionBaseBuildingConstructionState.EBuildingConstructionState.Upgrading:
						{
							bConstructionStateCheck = (curState.ConstructionState == GameStaticData.MDGuidedAchievementStepConditionBaseBuildingConstructionState.EBuildingConstructionState.Upgrading);
						}
						break;
					}

					// Unlike the camp-type test, this direction requires the building's placement
					// to contain every flag set on the condition. A zero placement on the
					// condition accepts any placement.
					bool bPlacementCheck = ( condition.BuildingPlacement == 0 ) || 
						( curState.BuildingPlacement.HasFlag ( condition.BuildingPlacement ) );
					
					// Any: the first building passing all three checks decides true and ends the
					// loop.
					if((condition.Selection == MDGuidedAchievementStepConditionBaseBuildingConstructionState.EBuildingSelection.Any))
					{
						if( bMaxLevelCheck && bConstructionStateCheck && bPlacementCheck )
						{
							resultall = true;
							break;	
						}
					}
					else if(condition.Selection == MDGuidedAchievementStepConditionBaseBuildingConstructionState.EBuildingSelection.None)
					{
						if( bMaxLevelCheck && bConstructionStateCheck && bPlacementCheck )
						{
							resultall = false;
							break;	
						}
					}
					else if(condition.Selection == MDGuidedAchievementStepConditionBaseBuildingConstructionState.EBuildingSelection.All)
					{
						bFoundGeneralOR = true;
						
						bResult &= (bMaxLevelCheck && bConstructionStateCheck && bPlacementCheck);
					
						if(bResult == false)
						{
							resultall = false;
							break;	
						}
					}
					else
					{
						// Amount mode: the comparison only runs once a building passes the id
						// filter, so with no such building resultall stays false whatever the
						// Amount comparison would give.
						if(bMaxLevelCheck && bConstructionStateCheck && bPlacementCheck)
						{
							foundAmount++;
						}
					
						// The count is compared after every building, and the last comparison,
						// made with the full count, decides the result.
						resultall = CompareNumber(condition.AmountComparisonType, foundAmount, condition.Amount);
					}						
										
				}				
			}
			
			// Only the All selection reaches this branch. If it saw no filtered building,
			// resultall keeps its initial false.
			if(bFoundGeneralOR)
			{
				resultall = bResult;
			}
			
			if ( condition.Negate == false )
            {
				return resultall;
			}
			else
			{
				return !resultall;
			}
		}

		static bool CheckStepConditionTrueBaseBuildingPlacementState ( MDGuidedAchievementStepCondition _condition )
		{
			List<IAchievementDataProviderBaseBuildingPlacementState> dataProvider;
			
			AchievementController.Instance.GetDataProvider ( out dataProvider );


			MDGuidedAchievementStepConditionBaseBuildingPlacementState condition = ( MDGuidedAchievementStepConditionBaseBuildingPlacementState ) _condition;

			// Only the first provider is consulted. With PlacementMode Any only the building id
			// has to match.
			foreach ( IAchievementDataProviderBaseBuildingPlacementState provider in dataProvider )
			{
				MDGuidedAchievementStepConditionBaseBuildingPlacementState curState = provider.GetBaseBuildingPlacementState ();


				
				if ( condition.PlacementMode == MDGuidedAchievementStepConditionBaseBuildingPlacementState.EPlacementMode.Any )
				{
					return ( condition.MDBuildingId == curState.MDBuildingId );
				}
				else
				{
					return ( ( condition.PlacementMode == curState.PlacementMode ) && 
						( condition.MDBuildingId == curState.MDBuildingId ) );
				}
			}
					
			return false;
		}
		
		static bool CheckStepConditionTrueBaseCurrentSelection ( MDGuidedAchievementStepCondition _condition )
		{
			List<IAchievementDataProviderBaseCurrentSelection> dataProvider;
			
			AchievementController.Instance.GetDataProvider ( out dataProvider );


			MDGuidedAchievementStepConditionBaseCurrentSelection condition = (MDGuidedAchievementStepConditionBaseCurrentSelection)_condition;


			// Only the first provider's selection is evaluated. If nothing below returns, the
			// method ends with false.
			foreach ( IAchievementDataProviderBaseCurrentSelection provider in dataProvider )
			{
				MDGuidedAchievementStepConditionBaseCurrentSelection currentSelection = provider.GetBaseCurrentSelection();
				
				if ( condition.IsSelected )
				{
					// Any returns true without looking at the current selection, even when nothing
					// is selected.
					if(condition.SelectionTargetType == MDGuidedAchievementStepConditionBaseCurrentSelection.EBaseSelectionTargetType.Any)
					{
						return true;	
					}
					else if ( condition.SelectionTargetType == MDGuidedAchievementStepConditionBaseCurrentSelection.EBaseSelectionTargetType.TransporterOffense )
					{
						return ( ( currentSelection.SelectionTargetType == MDGuidedAchievementStepConditionBaseCurrentSelection.EBaseSelectionTargetType.TransporterOffense ) ||
							( currentSelection.SelectionTargetType == MDGuidedAchievementStepConditionBaseCurrentSelection.EBaseSelectionTargetType.TransporterOffenseAssaultSquad ) ) &&
							( condition.MDBuildingId == currentSelection.MDBuildingId );
					}
					else
					{
						// Zero or unset fields on the condition act as wildcards: a building id of
						// zero or less, Upgradeability 0 and BuildingConstructionState 0 each
						// accept any current value.
						return ( ( condition.SelectionTargetType == currentSelection.SelectionTargetType ) &&
							( ( condition.MDBuildingId <= 0 ) || 
								( condition.MDBuildingId == currentSelection.MDBuildingId ) ) &&
							( ( condition.Upgradeability == 0 ) || 
								( condition.Upgradeability == currentSelection.Upgradeability ) ) &&
							( ( condition.BuildingConstructionState == 0 ) || 
								( condition.BuildingConstructionState == currentSelection.BuildingConstructionState ) )
					       );
					}
				}
				else
				{
					//Empty Space is said to be selected always
				
					if ( ( currentSelection.SelectionTargetType == MDGuidedAchievementStepConditionBaseCurrentSelection.EBaseSelectionTargetType.None ) ||
						( ( condition.SelectionTargetType == MDGuidedAchievementStepConditionBaseCurrentSelection.EBaseSelectionTargetType.TransporterOffense ) &&
							( currentSelection.SelectionTargetType != MDGuidedAchievementStepConditionBaseCurrentSelection.EBaseSelectionTargetType.TransporterOffense ) &&
							( currentSelection.SelectionTargetType != MDGuidedAchievementStepConditionBaseCurrentSelection.EBaseSelectionTargetType.TransporterOffenseAssaultSquad ) )
					   )
					{
						return true;						
					}
					else if ( ( currentSelection.SelectionTargetType == MDGuidedAchievementStepConditionBaseCurrentSelection.EBaseSelectionTargetType.None ) ||
						!( ( condition.SelectionTargetType == currentSelection.SelectionTargetType ) &&
							( ( condition.MDBuildingId > 0 ) && 
								( condition.MDBuildingId == currentSelection.MDBuildingId ) ) &&
							( ( condition.Upgradeability != 0 ) && 
								( condition.Upgradeability == currentSelection.Upgradeability ) ) )
					   )
					{
						return true;						
					}				
				}
			}
			
			return false;
		}


		static bool CheckStepConditionTrueBaseResearchState ( MDGuidedAchievementStepCondition _condition )
		{
			List<IAchievementDataProviderBaseResearchState> dataProvider;
		
			AchievementController.Instance.GetDataProvider ( out dataProvider );
			

			MDGuidedAchievementStepConditionBaseResearchState condition = (MDGuidedAchievementStepConditionBaseResearchState)_condition;


			// The provider is queried with the condition's side, item and id, and only the first
			// provider's answer counts.
			foreach ( IAchievementDataProviderBaseResearchState provider in dataProvider )
			{
				MDGuidedAchievementStepConditionBaseResearchState curResearchState = provider.GetBaseResearchState ( condition.CombatSide, condition.ResearchItem, condition.MDId);
				
				bool bMaxLevelCheck = ( condition.Level <= 0 ) || ( CompareNumber(condition.ComparisonType, curResearchState.Level, condition.Level) );
				
				// With state Any only the level comparison decides; a Level of zero or less makes
				// even that pass.
				if ( condition.ResearchState == MDGuidedAchievementStepConditionBaseResearchState.EBaseResearchState.Any )
				{
					return bMaxLevelCheck;
				}
				else
				{
					return ( ( condition.ResearchState == curResearchState.ResearchState ) &&
						bMaxLevelCheck
					   );
				}
			}
			
			return false;
		}


		static bool CheckStepConditionTrueBaseTechLevel ( MDGuidedAchievementStepCondition _condition )
		{
			List<IAchievementDataProviderBaseTechLevel> dataProvider;
		
			AchievementController.Instance.GetDataProvider ( out dataProvider );
			

			MDGuidedAchievementStepConditionBaseTechLevel condition = (MDGuidedAchievementStepConditionBaseTechLevel)_condition;


			// The first provider's tech level is compared and returned without applying Negate.
			foreach ( IAchievementDataProviderBaseTechLevel provider in dataProvider )
			{
				MDGuidedAchievementStepConditionBaseTechLevel curState = provider.GetBaseTechLevel();
				
				return CompareNumber(condition.ComparisonType, curState.TechLevel, condition.TechLevel);
			}
			
			return false;
		}
		
		
		static bool CheckStepConditionTrueBaseFuelRodCount ( MDGuidedAchievementStepCondition _condition )
		{
			List<IAchievementDataProviderBaseFuelRodCount> dataProvider;
		
			AchievementController.Instance.GetDataProvider ( out dataProvider );
			

			MDGuidedAchievementStepConditionBaseFuelRodCount condition = (MDGuidedAchievementStepConditionBaseFuelRodCount)_condition;


			// The provider counts fuel rods in the condition's FuelRodState. With no providers the
			// result is false even for a negated condition.
			foreach ( IAchievementDataProviderBaseFuelRodCount provider in dataProvider )
			{
				MDGuidedAchievementStepConditionBaseFuelRodCount curState = provider.GetBaseFuelRodCount (condition.FuelRodState);

				bool result = CompareNumber(condition.ComparisonType, curState.Amount, condition.Amount);

				return (_condition.Negate ? !result : result);
			}
			
			return false;
		}
		
		
				
		static bool CheckStepConditionTrueBaseFuelRodUseCount ( MDGuidedAchievementStepCondition _condition )
		{
			List<IAchievementDataProviderBaseFuelRodUseCount> dataProvider;
		
			AchievementController.Instance.GetDataProvider ( out dataProvider );
			

			MDGuidedAchievementStepConditionBaseFuelRodUseCount condition = (MDGuidedAchievementStepConditionBaseFuelRodUseCount)_condition;


			// Same shape as the fuel rod count: the first provider decides, Negate is applied, and
			// an empty list gives false.
			foreach ( IAchievementDataProviderBaseFuelRodUseCount provider in dataProvider )
			{
				MDGuidedAchievementStepConditionBaseFuelRodUseCount curState = provider.GetBaseFuelRodUseCount ();

				bool result = CompareNumber(condition.ComparisonType, curState.Amount, condition.Amount);

				return (_condition.Negate ? !result : result);
			}
			
			return false;
		}


		static bool CheckStepConditionTrueCombatPlayedOut ( MDGuidedAchievementStepCondition _condition )
		{
			List<IAchievementDataProviderCombatPlayedOut> dataProvider;
			
			AchievementController.Instance.GetDataProvider ( out dataProvider );


			MDGuidedAchievementStepConditionCombatPlayedOut condition = (MDGuidedAchievementStepConditionCombatPlayedOut)_condition;
			
			// OR-ed across providers: one provider whose played-out data passes all three checks
			// makes the condition true before negation.
			bool bResult = false;
			
			
			foreach ( IAchievementDataProviderCombatPlayedOut provider in dataProvider )
			{
				MDGuidedAchievementStepConditionCombatPlayedOut playedOut = provider.GetCombatPlayedOut ( condition.PlayOutAmountCheck, condition.CombatPlayOutType, condition.IMdId );

				bool bAmountCheck = true;
				
				// The amount is only enforced in Amount mode. Example: Amount 2 with 3 reported
				// combats passes, and 1 reported combat fails.
				if ( condition.PlayOutAmountCheck == ECombatPlayOutAmountCheck.Amount )
				{
					bAmountCheck = playedOut.Amount >= condition.Amount;		
				}
				
				// An IMdId of 0 and a CombatPlayOutType of 0 each accept any value from the
				// provider.
				bool bIMdId = ( ( condition.IMdId == 0 ) || ( condition.IMdId == playedOut.IMdId ) );

				bool bCombatPlayOutTypeCheck = false;

				if(condition.CombatPlayOutType == 0)
				{
					bCombatPlayOutTypeCheck = true;	
				}
				else
				{
					bCombatPlayOutTypeCheck = (condition.CombatPlayOutType == playedOut.CombatPlayOutType);
				}

				if((bAmountCheck) && (bCombatPlayOutTypeCheck) && ( bIMdId ))
				{
					bResult = true;
				}
			}

			if ( condition.Negate )
			{
				bResult = !bResult;	
			}
			
			return bResult;
		}
		
		
		static bool CheckStepConditionTrueCombatCanPlayOut(MDGuidedAchievementStepCondition _condition)
		{
			List<IAchievementDataProviderCombatCanPlayOut> dataProvider;
			
			AchievementController.Instance.GetDataProvider ( out dataProvider );


			MDGuidedAchievementStepConditionCombatCanPlayOut condition = (MDGuidedAchievementStepConditionCombatCanPlayOut)_condition;
			
			bool bResult = false;
			
			
			// Each provider answers directly, and the answers are OR-ed. With no providers the
			// result is false, so a negated condition returns true.
			foreach ( IAchievementDataProviderCombatCanPlayOut provider in dataProvider )
			{
				bResult |= provider.GetCombatCanPlayOut ( condition.PlayOutAmountCheck, condition.CombatPlayOutType, condition.IMdId );
			}

			if ( condition.Negate )
			{
				bResult = !bResult;	
			}
			
			return bResult;
		}
		
    	
		static bool CheckStepConditionTrueCombatPlayedOutSelection ( MDGuidedAchievementStepCondition _condition )
		{
			bool bResult = false;
			
			List<IAchievementDataProviderCombatPlayOutSelection> dataProvider;
			
			AchievementController.Instance.GetDataProvider ( out dataProvider );
			
			
			MDGuidedAchievementStepConditionCombatPlayOutSelection condition = (MDGuidedAchievementStepConditionCombatPlayOutSelection)_condition;
			
			
			// Each provider overwrites bResult, so the last provider decides. When the condition's
			// IsSelected is false, the result stays false. Negate is not applied here.
			foreach ( IAchievementDataProviderCombatPlayOutSelection provider in dataProvider )
			{
				MDGuidedAchievementStepConditionCombatPlayOutSelection selectionArgs = provider.GetCombatPlayOutSelection();
				
				if ( condition.IsSelected )
				{
					bool bCombatPlayOutTypeCheck = ( condition.CombatPlayOutType == 0 ) || ( condition.CombatPlayOutType ==
						selectionArgs.CombatPlayOutType );

					bool bIMDCheck = ( condition.IMdId <= 0 ) || ( condition.IMdId == selectionArgs.IMdId );

					bResult = ( ( bIMDCheck ) && ( bCombatPlayOutTypeCheck ) );
				}
			}
			
			return bResult;
		}
		


		static bool CheckStepConditionTrueCombatResult ( MDGuidedAchievementStepCondition _condition )
		{
			List<IAchievementDataProviderCombatResult> dataProvider;
			
			AchievementController.Instance.GetDataProvider ( out dataProvider );


			MDGuidedAchievementStepConditionCombatResult condition = (MDGuidedAchievementStepConditionCombatResult)_condition;
			

			
			bool bResult = false;
			
			
			foreach ( IAchievementDataProviderCombatResult provider in dataProvider )
			{
				// The provider is asked for the result for the condition's resource type.
				MDGuidedAchievementStepConditionCombatResult curCombatResult = provider.GetCombatResult ( condition.ResourceType );
				
				bool bLootAmountCheck = true;
				
				bool bCombatResult = false;
				
				// With ResourceType None the loot comparison is skipped and only the combat result
				// decides.
				if (condition.ResourceType != EResourceType.None)
				{
					bLootAmountCheck = CompareNumber(condition.ResourceAmountComparisonType, curCombatResult.ResourceAmount, condition.ResourceAmount);					
				}
				
				if(condition.CombatResult == MDGuidedAchievementStepConditionCombatResult.ECombatResult.Any)
				{
					bCombatResult = true;
				}
				else
				{
					bCombatResult = (condition.CombatResult == curCombatResult.CombatResult);
				}
				
				// The provider counts toward the OR-ed result only when both the loot check and
				// the combat result check pass.
				if(bLootAmountCheck) 
				{
					if(bLootAmountCheck)
					{
						if(bCombatResult)
						{
							bResult = true;
						}						
					}
				}
			}

			if ( condition.Negate )
			{
				bResult = !bResult;	
			}
			
			return bResult;
		}
		static bool CheckStepConditionTrueCombatState(MDGuidedAchievementStepCondition _condition)
		{
			List<IAchievementDataProviderCombatState> dataProvider;
			AchievementController.Instance.GetDataProvider(out dataProvider);

			MDGuidedAchievementStepConditionCombatState condition = (MDGuidedAchievementStepConditionCombatState)_condition;
			
			bool bResult = false;
			
			foreach(IAchievementDataProviderCombatState provider in dataProvider)
			{
				MDGuidedAchievementStepConditionCombatState curState = provider.GetCombatState();
				
				bool bCombatStateCheck = false;
                bool bCombatTargetCheck = false;
				bool bLevelCheck = true;
                bool bConquerableCheck = true;
				bool bRangeCheck = true;
				
				// A CombatState of 0 accepts any state. The target passes if the condition carries
				// the Any flag or contains the current target's bits.
				if((condition.CombatState == 0) || (condition.CombatState == curState.CombatState))
				{
					bCombatStateCheck = true;
				}
				
				if((condition.CombatTarget.HasFlag(MDGuidedAchievementStepConditionCombatState.ECombatTarget.Any)) || 
				   (condition.CombatTarget.HasFlag(curState.CombatTarget)))
				{
					bCombatTargetCheck = true;
				}

				// The level window works as in the view-mode check: relative bounds are offsets
				// around the player's HQ level, and the check only runs when a bound is positive.
				if(condition.MinLevel > 0 || condition.MaxLevel > 0)
				{
					int MinLevel = condition.MinLevel;
					int MaxLevel = condition.MaxLevel;

					if(condition.LevelOffsetsAbsolute == false)
					{
						int PlayerLevel = Frontend.Data.DataManager.OwnPlayer.GetMainBase().PlayerHqLevel;
						MinLevel = PlayerLevel - condition.MinLevel;
						MaxLevel = PlayerLevel + condition.MaxLevel;						
					}					
				
					bLevelCheck = (MinLevel <= curState.MinLevel) && (curState.MaxLevel <= MaxLevel);
				}

                if (condition.IsConquerableFort)
                {
                    bConquerableCheck = curState.IsConquerableFort;
                }

				if(condition.Range > 0)
				{
					bRangeCheck = CompareNumber(condition.RangeComparisionType, curState.Range, condition.Range);
				}
				
				// OR-ed across providers; with none the result is false before negation.
				if((bCombatStateCheck) && (bCombatTargetCheck) && (bLevelCheck) && (bConquerableCheck) && (bRangeCheck))
				{
					bResult = true;
				}
			}
			
			if(condition.Negate)
			{
				bResult = !bResult;	
			}
			
			return bResult;	
		}


        static bool CheckStepConditionTrueCombatTWState(MDGuidedAchievementStepCondition _condition)
        {
            List<IAchievementDataProviderCombatTWState> dataProvider;
            AchievementController.Instance.GetDataProvider(out dataProvider);

            MDGuidedAchievementStepConditionCombatTWState condition = (MDGuidedAchievementStepConditionCombatTWState)_condition;

            bool bResult = false;

            foreach (IAchievementDataProviderCombatTWState provider in dataProvider)
            {
                MDGuidedAchievementStepConditionCombatTWState curState = provider.GetCombatTWState();
                // The provider's flag is read only when the condition asks for it, and the last
                // provider read decides. When the condition does not ask, the result is false
                // before negation.
                if (condition.TacticalWeaponResourceColleceted)
                {
                    bResult = curState.TacticalWeaponResourceColleceted;
                }
            }

            if (condition.Negate)
            {
                return !bResult;
            }

            return bResult;
        }

        
		static bool CheckStepConditionTrueCombatPointsState ( MDGuidedAchievementStepCondition _condition )
		{
			List<IAchievementDataProviderCombatPointsState> dataProvider;
			AchievementController.Instance.GetDataProvider ( out dataProvider );


			MDGuidedAchievementStepConditionCombatPointsState condition = ( MDGuidedAchievementStepConditionCombatPointsState ) _condition;


			// The provider is queried for the condition's combat side. The first provider's state
			// must equal the condition's exactly.
			foreach ( IAchievementDataProviderCombatPointsState provider in dataProvider )
			{
				MDGuidedAchievementStepConditionCombatPointsState combatState = provider.GetCombatPointsState ( condition.CombatSide );

				bool result = ( condition.CombatPointsState == combatState.CombatPointsState );

				return ( condition.Negate ? !result : result );
			}
			
			return false;
		}
		
		
		/// <summary>
		/// Checks region object in range condition.
		/// </summary>
		static bool CheckStepConditionTrueRegionObjectInRange ( MDGuidedAchievementStepCondition _condition, out bool _bAwaitingAsyncResponse, bool _bIsStayCheck = false )
		{
			_bAwaitingAsyncResponse = false;
			List<IAchievementDataProviderRegionObjectInRange> dataProvider;
			
			AchievementController.Instance.GetDataProvider ( out dataProvider );


			MDGuidedAchievementStepConditionRegionObjectInRange condition = (MDGuidedAchievementStepConditionRegionObjectInRange)_condition;

			// A local copy is used so the derived minimum below does not change the shared
			// condition object.
			int MinResourceAmount = condition.MinResourceAmount;

			// For progress camps a zero minimum means "more than the best fuel rod". Example: best
			// fuel rod 4 gives MinResourceAmount 5. Without a main base the zero is kept.
			if ((condition.TerrainObjectType == EAvmRegionObjectType.CampProgress) && (condition.MinResourceAmount == 0))
			{
				var mainBase = Frontend.Data.DataManager.OwnPlayer.GetMainBase();
				if (mainBase != null) MinResourceAmount = mainBase.GetBestFuelRod() + 1;	
			}

			bool bResult = false;
			
			int MinLevelOffset = condition.MinLevelOffset;
			int MaxLevelOffset = condition.MaxLevelOffset;

			
			// In relative mode the lower bound is 0 unless a positive MinLevelOffset is given, and
			// the upper bound is always the HQ level plus MaxLevelOffset. Example: HQ 12, offsets
			// 3 and 2 give 9..14; offsets 0 and 2 give 0..14.
			if (condition.LevelOffsetsAbsolute == false)
			{

				int PlayerLevel = Frontend.Data.DataManager.OwnPlayer.GetMainBase().PlayerHqLevel;
				MinLevelOffset = 0;
				
				if(condition.MinLevelOffset > 0)
				{
					MinLevelOffset = PlayerLevel - condition.MinLevelOffset;
				}
				
				MaxLevelOffset =PlayerLevel + condition.MaxLevelOffset;						
			}
	
			// Only a resource-filtered search with a positive minimum goes through the
			// asynchronous provider call; everything else is answered synchronously.
			if (  ( condition.ResourceType != EResourceType.None ) && ( MinResourceAmount > 0 ) )		
			{
				// First pass: no reply is stored yet, so each provider gets its own request with
				// the shared _cb callback. UI updates are suppressed, and control falls through to
				// the stay-check return at the end.
				if(AsyncResultRegionObjectInRange == null)
				{
					foreach ( IAchievementDataProviderRegionObjectInRange provider in dataProvider )
					{
						_bAwaitingAsyncResponse = true;
						AchievementController.Instance.IgnoreUIUpdates = true;
						provider.GetObjectInRangeAsync((int) condition.Range,
						                               condition.Amount,
						                               condition.TerrainObjectType,
						                               MinLevelOffset,
						                               MaxLevelOffset,
						                               MinResourceAmount,
						                               condition.ResourceType,
						                               condition.IsConquerable,
						                               condition.RegionObjectCheckDirection,
						                               _cb);
					}
				}
				else
				{
					// Second pass: the reply stored by the callback is compared and then cleared,
					// so the next evaluation starts a fresh request.
					bResult = CompareNumber(condition.AmountComparisonType, AsyncResultRegionObjectInRange.Amount, condition.Amount);
					
					AsyncResultRegionObjectInRange = null;
					
					if ( condition.Negate )
					{
						bResult = !bResult;			
					}
					
					return bResult;			
				}
			}
			else
			{
				// The synchronous path uses only the first provider and returns its
				// negation-adjusted comparison. With no providers it falls through to the end.
				foreach ( IAchievementDataProviderRegionObjectInRange provider in dataProvider )
				{
					MDGuidedAchievementStepConditionRegionObjectInRange checkResult = provider.GetObjectInRange((int) condition.Range,
					                                                                                             condition.Amount,
					                                                                                             condition.TerrainObjectType,
					                                                                                             MinLevelOffset,
					                                                                                             MaxLevelOffset,
					                                                                                             MinResourceAmount,
					                                                                                             condition.ResourceType,
					                                                                                             condition.IsConquerable,condition.RegionObjectCheckDirection);
					
					bResult = CompareNumber(condition.AmountComparisonType, checkResult.Amount, condition.Amount);
                    
                    if ( condition.Negate )
			        {
				        bResult = !bResult;			
			        }
			
			        return bResult;	


                }
			}
            
            // While a reply is pending, or when there are no providers, a stay check keeps the
            // step counted as met, and any other check reports false.
            if(_bIsStayCheck)
            {
                return true;
            }
            else
            {
                return false;         
            }            
		}




        static bool CheckStepConditionTrueRegionSupportableObjectInRange ( MDGuidedAchievementStepCondition _condition, bool _bIsStayCheck = false )
        {
            List<IAchievementDataProviderRegionSupportableObjectInRange> dataProvider;

            AchievementController.Instance.GetDataProvider ( out dataProvider );


            MDGuidedAchievementStepConditionRegionSupportableObjectInRange condition = (MDGuidedAchievementStepConditionRegionSupportableObjectInRange)_condition;

            var shieldGenerator = GameStaticData.MDMain.Instance.Buildings.GetById(17);
            int shieldLevel = 9;
            // The unlock level of the building with that id, or 9 when it is not found, is passed
            // as the shield level argument.
            if(shieldGenerator != null) shieldLevel = Frontend.View.Base.RequirementMapper.GetUnlockLevelBuilding (shieldGenerator);

            // Whether the own main base's grid position lies in a visible sector chooses between
            // the synchronous path and the asynchronous one.
            bool visibleRegion = Application.Instance.RegionView.IsGridPositionInVisibleSector(new IntVector2 (Frontend.Data.DataManager.OwnPlayer.GetMainBase().Position));

            bool bResult2 = false;
            
            if(visibleRegion)
            {
                // Only the first provider is used; its amount is compared, negated if needed, and
                // returned.
                foreach ( IAchievementDataProviderRegionSupportableObjectInRange provider in dataProvider )
                {
                    MDGuidedAchievementStepConditionRegionSupportableObjectInRange checkResult = provider.GetSupportableObjectInRange(condition.Range,
                                                                                                                            condition.Amount,
																							                                condition.Owner,
																							                                condition.ObjecType,
                                                                                                                            shieldLevel,condition.RegionObjectCheckDirection);

                    bResult2 = CompareNumber(condition.AmountComparisonType, checkResult.Amount, condition.Amount);
                    if (condition.Negate)
                    {
                        bResult2 = !bResult2;
                    }

                    return bResult2;
                }
            }
            else
            {
                // Same two-pass pattern as the plain range check, but with _cbSupportable. Only
                // the last stored reply is consumed, and then cleared.
                if(AsyncResultRegionObjectInRange == null)
                {
                    foreach ( IAchievementDataProviderRegionSupportableObjectInRange provider in dataProvider )
                    {
                        AchievementController.Instance.IgnoreUIUpdates = true;
                        provider.GetSupportableObjectInRangeAsync(condition.Range,
                                                                  condition.Amount,
														          condition.Owner,
														          condition.ObjecType,
                                                                  shieldLevel,condition.RegionObjectCheckDirection,
                                                                  _cbSupportable);
                    }
                }
                else
                {
                    bResult2 = CompareNumber(condition.AmountComparisonType, AsyncResultRegionObjectInRange.Amount, condition.Amount);

                    AsyncResultRegionObjectInRange = null;

                    if (condition.Negate)
                    {
                        bResult2 = !bResult2;
                    }

                    return bResult2;
                }            
            }
                   
             
            // Reached while a request is pending or when no provider answered. Stay checks pass,
            // and other checks fail.
            if(_bIsStayCheck)
            {
                return true;
            }
            else
            {
                return false;         
            }             
        }
		
		/// <summary>
		/// Checks step conditions regarding current selection.
		/// </summary>
		static bool CheckStepConditionTrueRegionCurrentSelection ( MDGuidedAchievementStepCondition _condition )
		{
			List<IAchievementDataProviderRegionCurrentSelection> dataProvider;
			
			AchievementController.Instance.GetDataProvider (out dataProvider);
			
			MDGuidedAchievementStepConditionRegionCurrentSelection condition = (MDGuidedAchievementStepConditionRegionCurrentSelection)_condition;
			
			int PlayerLevel = Frontend.Data.DataManager.OwnPlayer.GetMainBase().PlayerHqLevel;
			
			int ForcedFTUECampId = 0;

			// A forced condition asks the player data for the next matching camp and takes the
			// Item2 of the first entry. An empty answer leaves the id at 0. The id is passed to
			// each provider.
			if (condition.IsForcedFTUE)
			{
				ForcedFTUECampId = Frontend.Data.DataManager.OwnPlayer.GetNextFTUECamps(30, 1,
				                                                                        condition.SelectionTargetType,
				                                                                        condition.MinLevelOffset,
				                                                                        condition.MaxLevelOffset,
				                                                                        condition.MinLootValue, condition.ResourceType,
				                                                                        condition.IsConquerableFort, GameStaticData.ERegionObjectCheckDirection.Any)
                .Select(x => x.Item2).FirstOrDefault();
			}
			
			bool bResult = false;

			foreach ( IAchievementDataProviderRegionCurrentSelection provider in dataProvider )
			{
				MDGuidedAchievementStepConditionRegionCurrentSelection curSelection = provider.GetRegionCurrentSelection(ForcedFTUECampId);
				
				int MinLootValue = condition.MinLootValue;
				
				
				// For progress resources a zero minimum is raised to the best fuel rod plus one.
				// Example: best rod 3 requires a loot value of at least 4.
				if (condition.ResourceType == EResourceType.ProgressResource)
				{
					if (condition.MinLootValue == 0)
					{
						var mainBase = Frontend.Data.DataManager.OwnPlayer.GetMainBase();
                        if (mainBase != null) MinLootValue = mainBase.GetBestFuelRod() + 1;	
					}
					else if (condition.MinLootValue == -1)
					{
						MinLootValue = -1;
					}
				}
				
				bool bLootAmountCheck = ( MinLootValue <= curSelection.MinLootValue );
				bool bTargetTypeCheck = false;
				bool bLevelCheck = true;
				bool bSupportableCheck = true;
				bool bRangeCheck = true;
				bool bIfInRange = true;
				bool bConquerableCheck =true;
				
				if(condition.IsSupportable)
				{
					bSupportableCheck = curSelection.IsSupportable;
				}
				
				// The condition's Any flag accepts every target. Otherwise the condition's flags
				// must contain the selected target's bits.
				bTargetTypeCheck = (condition.SelectionTargetType.HasFlag(EAvmRegionObjectType.Any)) || 
					(condition.SelectionTargetType.HasFlag(curSelection.SelectionTargetType));
				
				bIfInRange = ( condition.CheckIfInAttackRange == 0 ) ||  ( condition.CheckIfInAttackRange == curSelection.CheckIfInAttackRange );

				if(condition.IsConquerableFort)
				{
					bConquerableCheck = curSelection.IsConquerableFort;
				}
				
				//Calculate level check based on GameStaticData.MD*CureentMax and GameStaticData.MD*CurrentMin values
				if ( condition.LevelOffsetsAbsolute == false )
				{
					if ( condition.MaxLevelOffset > 0 )
					{
						bLevelCheck &= ( curSelection.MaxLevelOffset <= ( PlayerLevel + condition.MaxLevelOffset ) );	
					}
					
					if ( condition.MinLevelOffset > 0 )
					{
						bLevelCheck &= ( curSelection.MinLevelOffset >= ( PlayerLevel - condition.MinLevelOffset ) );	
					}
				}
				else
				{
                    // In absolute mode both bounds always apply as given, including zero values.
                    bLevelCheck = (condition.MinLevelOffset <= curSelection.MinLevelOffset) && (curSelection.MaxLevelOffset <= condition.MaxLevelOffset);	
				}
				
				
				if(condition.Range > 0)
				{
					bRangeCheck = CompareNumber(condition.RangeComparisionType, curSelection.Range, condition.Range);
				}
				
				// Each provider overwrites the result, so the last one decides. The selection's
				// own IsSelected and IsForcedFTUE must both be true in every case.
				bResult = bLootAmountCheck && (bTargetTypeCheck != false) && (bLevelCheck != false) && (curSelection.IsSelected) && (bSupportableCheck != false) && (bIfInRange != false) && (bConquerableCheck != false) && (bRangeCheck!=false) && curSelection.IsForcedFTUE;
			}
			
			if ( condition.Negate == false )
            {
				return bResult;
			}
			else
			{
				return !bResult;
			}
		}
		
		/// <summary>
		/// Checks region move base state.
		/// </summary>
		static bool CheckStepConditionTrueRegionMoveBase ( MDGuidedAchievementStepCondition _condition )
		{
			List<IAchievementDataProviderRegionMoveBase> dataProvider;
			
			AchievementController.Instance.GetDataProvider ( out dataProvider );
			
			MDGuidedAchievementStepConditionRegionMoveBase condition = (MDGuidedAchievementStepConditionRegionMoveBase)_condition;

            // Without providers the region view's confirmation flag decides the condition
            // directly, and Negate is not applied.
            if(dataProvider.Count > 0)
            {
                foreach(var provider in dataProvider)
                {
                	MDGuidedAchievementStepConditionRegionMoveBase curSelection = provider.GetMoveBaseState ( condition );
                	
                    // When BaseMoved is requested only that flag counts. Otherwise the first
                    // provider's state must pass every opt-in check that the condition enables.
                    if(condition.BaseMoved)
                    {
					    return curSelection.BaseMoved;
                    }
                    else
                    {
					    bool bCanMove = true;
					
					    if (condition.CanMove)
					    {
						    bCanMove = curSelection.CanMove;	
					    }
					
					    bool bMoveDistanceComparison = true;
					
					    // A MoveDistance of zero or less disables the distance comparison.
					    if(condition.MoveDistance > 0)
					    {
						    bMoveDistanceComparison = CompareNumber(condition.MoveDistanceComparisionMethod, curSelection.MoveDistance, condition.MoveDistance);
					    }
					
					    bool bPlayerCanAffordMove = true;
					
					    if(condition.PlayerCanAffordMove)
					    {
						    bPlayerCanAffordMove = curSelection.PlayerCanAffordMove;
					    }

                        bool bBaseAtDifferentCoordThanAtStart = true;

                        if (condition.BaseAtDifferentCoordThanAtStart)
                        {
                            bBaseAtDifferentCoordThanAtStart = curSelection.BaseAtDifferentCoordThanAtStart;
                        }

					    return ( bCanMove && bPlayerCanAffordMove && bMoveDistanceComparison && bBaseAtDifferentCoordThanAtStart);
                    }
                }
            }
            else
            {
                return Application.Instance.RegionView.MoveGuideMoveConfirmed;
            }
            
						
			return false;
		}
		
		/// <summary>
		/// Checks if step condition is met: UI Window Open
		/// </summary>
		static bool CheckStepConditionTrueUIWindowOpen ( MDGuidedAchievementStepCondition _condition )
		{
			List<IAchievementDataProviderUIWindowOpen> dataProvider;
		
			AchievementController.Instance.GetDataProvider ( out dataProvider );
			
			
			MDGuidedAchievementStepConditionUIWindowOpen condition = (MDGuidedAchievementStepConditionUIWindowOpen)_condition;
			
			bool bResult = false;
			
			// Only providers reporting the same window set bResult, so a later matching provider
			// can overwrite an earlier answer.
			foreach ( IAchievementDataProviderUIWindowOpen provider in dataProvider )
			{
				MDGuidedAchievementStepConditionUIWindowOpen curUIWindow = provider.GetUIWindowOpen();
				
				if(condition.UIWindow == curUIWindow.UIWindow)
				{
					// An MDBuildingId of -1 or lower accepts the window for any building;
					// otherwise the ids must match.
					if(condition.MDBuildingId > -1)
					{
						bResult = (condition.MDBuildingId == curUIWindow.MDBuildingId);
					}
					else
					{
						bResult = true;
					}
				}
			}
			
			if(condition.Negate)
			{
				return !bResult;	
			}
			else
			{
				return bResult;
			}
		}

		static bool CheckStepConditionTruePlayerHasResources ( MDGuidedAchievementStepCondition _condition )
		{
			List<IAchievementDataProviderPlayerHasResources> dataProvider;
		
			AchievementController.Instance.GetDataProvider ( out dataProvider );


			MDGuidedAchievementStepConditionPlayerHasResources condition = (MDGuidedAchievementStepConditionPlayerHasResources)_condition;


			foreach ( IAchievementDataProviderPlayerHasResources provider in dataProvider )
			{
				// The provider receives the whole condition plus its resource type and amount.
				// Only the first provider's answer counts, and with none the result is false.
				bool result = provider.GetPlayerHasResources(condition, condition.ResourceType, condition.Amount);

				return ( condition.Negate ? !result : result );
			}
			
			return false;
		}


		static bool CheckStepConditionTruePlayerHasItem ( MDGuidedAchievementStepCondition _condition )
		{
			List<IAchievementDataProviderPlayerHasItem> dataProvider;
			
			AchievementController.Instance.GetDataProvider ( out dataProvider );


			MDGuidedAchievementStepConditionPlayerHasItem condition = (MDGuidedAchievementStepConditionPlayerHasItem)_condition;


			foreach ( IAchievementDataProviderPlayerHasItem provider in dataProvider )
			{
				bool result = provider.GetPlayerHasItem(condition);

				return ( condition.Negate ? !result : result );
			}
			
			return false;
		}
		
		
		static bool CheckStepConditionTruePlayerSupportSent ( MDGuidedAchievementStepCondition _condition )
		{
			List<IAchievementDataProviderPlayerSupportSent> dataProvider;
			AchievementController.Instance.GetDataProvider ( out dataProvider );


			MDGuidedAchievementStepConditionPlayerSupportSent condition = ( MDGuidedAchievementStepConditionPlayerSupportSent ) _condition;


			foreach ( IAchievementDataProviderPlayerSupportSent provider in dataProvider )
			{
				MDGuidedAchievementStepConditionPlayerSupportSent playerSupportSent = provider.GetPlayerSupportSent ();
	

				// Both the provider's and the condition's OwnPlayerIsTarget must be true, so a
				// condition with that flag false can only hold through Negate.
				bool result = ( ( playerSupportSent.HasSent == condition.HasSent ) && playerSupportSent.OwnPlayerIsTarget && condition.OwnPlayerIsTarget );

				return ( condition.Negate ? !result : result );
			}
			
			return false;
		}


		static bool CheckStepConditionTruePlayerAchievementState ( MDGuidedAchievementStepCondition _condition )
		{
			List<IAchievementDataProviderAchievementState> dataProvider;
			
			AchievementController.Instance.GetDataProvider ( out dataProvider );


			MDGuidedAchievementStepConditionAchievementState condition = (MDGuidedAchievementStepConditionAchievementState)_condition;


			foreach ( IAchievementDataProviderAchievementState provider in dataProvider )
			{
				MDGuidedAchievementStepConditionAchievementState playerAchievementState = provider.GetAchievementState(condition.Achievement);

				// The provider is queried for the achievement, and both the achievement and its
				// state must match the condition.
				bool result = ( playerAchievementState.Achievement == condition.Achievement ) && ( playerAchievementState.State == condition.State );

				return ( condition.Negate ? !result : result );
			}
			
			return false;
		}


		static bool CheckStepConditionTrueLetGoHack ( MDGuidedAchievementStepCondition _condition )
		{
			var condition = ( MDGuidedAchievementStepConditionLetGoHack ) _condition;

			var result = false;

			// Reads flags kept on the controller. An unknown check value leaves the result false
			// before negation.
			switch ( condition.LetGoHackCheck )
			{
				case MDGuidedAchievementStepConditionLetGoHack.ELetGoHackCheck.FortScouted:
				{
					result = AchievementController.Instance.WasNPCFortScouted;
				}
				break;
				case MDGuidedAchievementStepConditionLetGoHack.ELetGoHackCheck.AvmWindowOpened:
				{
					result = AchievementController.Instance.WasAvmWindowOpened;
				}
				break;
				default:
				break;
			}

			return (condition.Negate ? !result : result);
		}
		
		
		/// <summary>
		/// Compare two numbers using ENumericComparisionType method
		/// </summary>
		public static bool CompareNumber(ENumericComparisonType _comparisonType, double a, double b)
		{
			switch ( _comparisonType )
			{
				case ENumericComparisonType.Equal:
				{
					return (a == b);
				}

				case ENumericComparisonType.Greater:
				{
					return (a > b);
				}

				case ENumericComparisonType.GreaterOrEqual:
				{
					return (a >= b);
				}

				case ENumericComparisonType.Less:
				{
					return (a < b);
				}

				case ENumericComparisonType.LessOrEqual:
				{
					return (a <= b);
				}
			}
			
			return false;			
		}

		/// <summary>
		/// A version change puts the static fields back to their initial values.
		/// </summary>
		internal static void VersionChangeReset()
		{
			// Only the stored asynchronous reply is cleared. The two callback fields are not
			// reassigned.
			AsyncResultRegionObjectInRange = default;
		}

		internal static void VersionChangeRestart()
		{
		}

		internal static void VersionChangeInit()
		{
		}
	}
}
