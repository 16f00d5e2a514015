/*
 * Answers guided-achievement resource checks and keeps the guide highlight effects in the base
 * view in step with the current achievement step. GetPlayerHasResources resolves the own player's
 * main base. It then checks whether the player can pay for a building upgrade or a unit or
 * tactical-weapon research, or compares a resource count, and it returns true whenever no check
 * applies. OnCurrentAchievementChanged builds a map of desired highlights keyed by world position
 * and diffs it against m_dCurrentHighlights. It disposes stale effects and creates missing ones
 * through CreateAchievementGuideHighlight. m_dCurrentHighlights and m_dGuidedAchievementEffects
 * share the same Vector3 keys, which ClearGuideHighlights and the attach/detach methods also rely
 * on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyraLin.Math;
using Frontend.Achievements;
using Frontend.Achievements.StepConditions;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.UI;
using Frontend.View.Base.VisEntities;
using Frontend.View.Base.Effects;
using Frontend.View.Base;
using GameState;
using GameStaticData;

namespace Frontend.View
{
    /// <summary>
    /// Main game view (only this should use the view in the name).
    /// contains various other view implementations like CombatView in which it switches in cases but it's not necessarily equal to having a separate gamestate with separate controller
    /// </summary>
    public partial class BaseView : ViewEx<ViewMode<Base.ViewModes.EModeType, BaseView>, Base.ViewModes.EModeType, BaseView>
                            , IAchievementDataProviderCurrentViewMode 
                            , IAchievementDataProviderBaseCurrentSelection
                            , IAchievementDataProviderCombatPointsState
                            , IAchievementDataProviderBaseResearchState
                            , IAchievementDataProviderBaseFuelRodCount
                            , IAchievementDataProviderBaseFuelRodUseCount
                            , IAchievementDataProviderPlayerHasResources
                            , IAchievementDataProviderPlayerHasItem
    {
        #region guide highlights

        

        /// <summary>
        /// Every path that finds nothing to check returns true, so a step condition does not block
        /// in those cases. This covers no own player, no base, a condition type not handled below,
        /// no qualifying building, ResearchType None, or no research candidate. Only the cost and
        /// amount checks can return false.
        /// </summary>
        bool IAchievementDataProviderPlayerHasResources.GetPlayerHasResources(MDGuidedAchievementStepConditionPlayerHasResources _condition, GameStaticData.EResourceType _eResourceType, int _iAmount)
        {
            if (DataManager.OwnPlayer != null)
            {
                // The own player's MainBase value is the key passed to World.GetBases, so the
                // checks below always run against the main base.
                long PlayerId = DataManager.OwnPlayer.MainBase;
                IBase CurrentBase = DataManager.World.GetBases(PlayerId);
                if (CurrentBase != null)
                {
                    switch (_condition.ResourceCondition)
                    {
                        case MDGuidedAchievementStepConditionPlayerHasResources.EResourceCondition.CheckBuildingLevelCosts:
                            // An MDBuildingId of zero or less means no specific building. The
                            // first building in AllBuildings below level 30, and below TargetLevel
                            // when one is set, decides the result. Example: TargetLevel 5 with
                            // buildings at levels 5 and 3 skips the first and checks the second's
                            // level 4 costs. If none qualifies, control reaches the break and the
                            // method returns true.
                            if (_condition.MDBuildingId <= 0)
                            {
                                // this condition is used when we want to guardpoint this step as long as one of them can be
                                // upgraded towards the desired level (or any if level is not set)
                                var mdBuilding = CurrentBase.AllBuildings.FirstOrDefault(b => b.UpgradeLevel< 30 && (_condition.TargetLevel <= 0 || b.UpgradeLevel < _condition.TargetLevel));
                                if (mdBuilding != null)
                                {
                                    int buildStepCost;
                                    // Costs are for the next level only (current level plus one),
                                    // and the build cost out value is not used.
                                    var costs = CurrentBase.GetBuildingConstructionCosts(mdBuilding.MDBuildingId, mdBuilding.UpgradeLevel + 1, out buildStepCost);
                                    return DataManager.OwnPlayer.HasResources(costs, true);
                                }
                            }
                            else
                            {
                                // this condition is used when we want to enforce a building to be upgraded to certain level
                                if (_condition.TargetLevel > 0)
                                {
                                    int buildStepCost;
                                    // Here the costs are for the named building at exactly
                                    // TargetLevel, not for the step after its current level. A
                                    // TargetLevel of zero or less skips the check and falls
                                    // through to true.
                                    var costs = CurrentBase.GetBuildingConstructionCosts(_condition.MDBuildingId, _condition.TargetLevel, out buildStepCost);
                                    return DataManager.OwnPlayer.HasResources(costs, true);
                                }
                            }
                            break;

                        case MDGuidedAchievementStepConditionPlayerHasResources.EResourceCondition.CheckResourceAmount:
                            {
                                MDResourceAmount mdResourceAmount = new MDResourceAmount();
                                mdResourceAmount.Id = _eResourceType;
                                mdResourceAmount.Amount = _iAmount;

                                // The held count is compared with _condition.Amount under the
                                // condition's ComparisonType. The mdResourceAmount built above
                                // takes no part in the result.
                                var haveAmount = DataManager.OwnPlayer.GetResourceCount(_eResourceType);

                                return StepCondition.CompareNumber(_condition.ComparisonType, haveAmount, _condition.Amount);
                            }

                        case MDGuidedAchievementStepConditionPlayerHasResources.EResourceCondition.CheckResearchCosts:
                            {
                                // ResearchType None leaves the case through the break below, so
                                // the method returns true.
                                if (_condition.ResearchType != MDGuidedAchievementStepConditionPlayerHasResources.EResearchType.None)
                                {
                                    // Both values start from the condition data. The search below
                                    // overwrites them only when the condition names no research
                                    // id.
                                    int mdResearchId = _condition.MDResearchId;
                                    int researchLevel = _condition.TargetLevel;

                                    // currently we don't have the mdResearchId in the condition data, so here we check for any 
                                    // valid research depending on the research type chosen
                                    if (_condition.MDResearchId <= 0)
                                    {
                                        // The search picks the first candidate in MDMain order
                                        // whose next research level reports Ok, and it checks that
                                        // one entry's costs.
                                        switch (_condition.ResearchType)
                                        {
                                            case MDGuidedAchievementStepConditionPlayerHasResources.EResearchType.Unit:
                                                {
                                                    foreach (MDUnit mdUnit in MDMain.Instance.Units)
                                                    {
                                                        // Only units that are both upgradable and
                                                        // user-buildable are considered. Tactical weapons
                                                        // below have no such filter.
                                                        if (mdUnit.IsUpgradable && mdUnit.IsUserBuildable)
                                                        {
                                                            short nextLevel = 0;
                                                            short curLevel = 0;
                                                            if (CurrentBase.GetUnitNextResearchableLevel((short)mdUnit.Id, out nextLevel, out curLevel) == EUnitLevelUpStatus.Ok)
                                                            {
                                                                // researchLevel takes nextLevel only when
                                                                // TargetLevel is unset or not exceeded, and
                                                                // otherwise keeps TargetLevel. Example: TargetLevel
                                                                // 3 with nextLevel 2 checks level 2, while nextLevel
                                                                // 5 still checks level 3.
                                                                if (_condition.TargetLevel <= 0 || nextLevel <= _condition.TargetLevel)
                                                                {
                                                                    researchLevel = nextLevel;
                                                                }
                                                                mdResearchId = (short)mdUnit.Id;
                                                                // This break leaves the foreach, so the first
                                                                // researchable unit wins. The break after the block
                                                                // then leaves the switch.
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                                break;

                                            case MDGuidedAchievementStepConditionPlayerHasResources.EResearchType.TacticalWeapon:
                                                {
                                                    foreach (MDTacticalWeapon mdTacticalWeapon in MDMain.Instance.TacticalWeapons)
                                                    {
                                                        short nextLevel = 0;
                                                        short curLevel = 0;

                                                        // GetTacticalWeaponNextResearchableLevel takes the
                                                        // id as int, while the unit lookup above takes a
                                                        // short.
                                                        if (CurrentBase.GetTacticalWeaponNextResearchableLevel((int)mdTacticalWeapon.Id, out nextLevel, out curLevel) == EUnitLevelUpStatus.Ok)
                                                        {
                                                            if (_condition.TargetLevel <= 0 || nextLevel <= _condition.TargetLevel)
                                                            {
                                                                researchLevel = nextLevel;
                                                            }
                                                            mdResearchId = (int)mdTacticalWeapon.Id;
                                                            break;
                                                        }
                                                    }
                                                }
                                                break;

                                            default:
                                                break;
                                        }
                                    }

                                    // If the search found no candidate, mdResearchId stays at zero
                                    // or below, and the method falls through to true without a
                                    // cost check.
                                    if (mdResearchId > 0)
                                    {
                                        MDCollection<GameStaticData.EResourceType, MDResourceAmount> costs = null;

                                        switch (_condition.ResearchType)
                                        {
                                            case MDGuidedAchievementStepConditionPlayerHasResources.EResearchType.Unit:
                                                {
                                                    int researchCost = 0;
                                                    // Costs for the chosen unit at researchLevel. The
                                                    // research cost out value is not used.
                                                    costs = CurrentBase.GetUnitLevelUpCosts(mdResearchId, researchLevel, out researchCost);
                                                }
                                                break;

                                            case MDGuidedAchievementStepConditionPlayerHasResources.EResearchType.TacticalWeapon:
                                                {
                                                    int researchCost = 0;
                                                    // researchLevel is already an int, so this cast
                                                    // changes nothing.
                                                    costs = CurrentBase.GetTacticalWeaponLevelUpCosts(mdResearchId, (int)researchLevel, out researchCost);
                                                }
                                                break;
                                        }
                                        // The same HasResources call with true as the building
                                        // checks use decides the research result.
                                        return DataManager.OwnPlayer.HasResources(costs, true);
                                    }
                                }
                            }
                            break;
                    }
                }
            }
            // Fallback for every case above that did not return, meaning nothing was found to
            // check.
            return true;
        }


        /// <summary>
        /// Rebuilds the desired set of guide highlights and applies only the difference to the live
        /// effects. Both early returns leave the existing highlights, effects and distance markers
        /// exactly as they were.
        /// </summary>
        void OnCurrentAchievementChanged()
        {
            // this is for railgun achievement
            if (m_ExpansionEffect != null)
            {
                return;
            }            

            // The cheat flag suppresses updates only; highlights already shown are not cleared
            // here.
            if (Achievements.AchievementController.Instance.CheatHideGuideHighlights)
            {
                return;
            }

            // Distance markers are dropped on every run and reopened at the end for each desired
            // entry with CreateDistanceMarker set. Effects, by contrast, are diffed and kept when
            // unchanged.
            UI.ClearGuideDistanceMarkers();

            // Keyed by world position, so each position holds at most one highlight. Every branch
            // except the 2x2 placement one uses Add without a ContainsKey check, so two sources
            // yielding the same position would throw ArgumentException.
            Dictionary<Vector3, CachedAvmHighlight> dDesiredHighlightsPerWorldPosition = new Dictionary<Vector3, CachedAvmHighlight>();            

            //desired
            List<MDGuidedAchievementHighlightWorldElement> worldHighlights = AchievementController.Instance.GetCurrentWorldHighlights();
            // Each world highlight of the current step adds entries. Element types that no case
            // handles add nothing.
            foreach (MDGuidedAchievementHighlightWorldElement worldHighlight in worldHighlights)
            {
                switch (worldHighlight.WorldElement)
                {
                    case MDGuidedAchievementHighlightWorldElement.EWorldElement.ResourceFieldGrind:
                        {
                            // All resource-field cases use the 1x1 shape's effect path, whatever
                            // the field's real footprint.
                            MDBuildingEffectPaths buildingEffectPath = MDMain.Instance.Base.BuildingEffects.GetByKey(EBuildingShape.Square_1x1);
                            // ToList takes a snapshot of m_dPlacedRessources before filtering to
                            // grind fields. The progress and speedup cases below do the same with
                            // their own resource type.
                            foreach (var resourceAmount in m_dPlacedRessources.ToList().Where(kvp => kvp.Value.ResourceType == EResourceType.GrindResource))
                            {
                                dDesiredHighlightsPerWorldPosition.Add(resourceAmount.Value.PositionWorld, new CachedAvmHighlight()
                                                                                                                 {
                                                                                                                     PositionWorld = resourceAmount.Value.PositionWorld,
                                                                                                                     EffectPath = buildingEffectPath.GuidedAchievementHighlight,
                                                                                                                     HighlightType = worldHighlight.WorldElementHighlightType,
                                                                                                                     CreateDistanceMarker = true        
                                                                                                                 });
                            }
                        }
                        break;
                    case MDGuidedAchievementHighlightWorldElement.EWorldElement.ResourceFieldProgress:
                        {
                            MDBuildingEffectPaths buildingEffectPath = MDMain.Instance.Base.BuildingEffects.GetByKey(EBuildingShape.Square_1x1);
                            foreach (var resourceAmount in m_dPlacedRessources.ToList().Where(kvp => kvp.Value.ResourceType == EResourceType.ProgressResource))
                            {
                                dDesiredHighlightsPerWorldPosition.Add(resourceAmount.Value.PositionWorld, new CachedAvmHighlight()
                                                                                                                 {
                                                                                                                     PositionWorld = resourceAmount.Value.PositionWorld,
                                                                                                                     EffectPath = buildingEffectPath.GuidedAchievementHighlight,
                                                                                                                     HighlightType = worldHighlight.WorldElementHighlightType,
                                                                                                                     CreateDistanceMarker = true        
                                                                                                                 });
                            }
                        }
                        break;
                    case MDGuidedAchievementHighlightWorldElement.EWorldElement.ResourceFieldSpeedup:
                        {
                            MDBuildingEffectPaths buildingEffectPath = MDMain.Instance.Base.BuildingEffects.GetByKey(EBuildingShape.Square_1x1);
                            foreach (var resourceAmount in m_dPlacedRessources.ToList().Where(kvp => kvp.Value.ResourceType == EResourceType.SpeedupResource))
                            {
                                dDesiredHighlightsPerWorldPosition.Add(resourceAmount.Value.PositionWorld, new CachedAvmHighlight()
                                                                                                                 {
                                                                                                                     PositionWorld = resourceAmount.Value.PositionWorld,
                                                                                                                     EffectPath = buildingEffectPath.GuidedAchievementHighlight,
                                                                                                                     HighlightType = worldHighlight.WorldElementHighlightType,
                                                                                                                     CreateDistanceMarker = true        
                                                                                                                 });
                            }
                        }
                        break;
                    case MDGuidedAchievementHighlightWorldElement.EWorldElement.Headquarters:
                        {
                            MDBuildingEffectPaths buildingEffectPath = MDMain.Instance.Base.BuildingEffects.GetByKey(EBuildingShape.Square_2x2);
                            // The first placed building that has a BuildingObject flagged as
                            // headquarters is highlighted with the 2x2 effect. If none exists,
                            // nothing is added.
                            VisBuilding HQ = m_PlacedBuildings.FirstOrDefault(m => m.BuildingObject != null && m.BuildingObject.IsHeadquarters());
                            if (HQ != null)
                            {
                                dDesiredHighlightsPerWorldPosition.Add(HQ.PositionWorld, new CachedAvmHighlight()
                                                                                         {
                                                                                             PositionWorld = HQ.PositionWorld,
                                                                                             EffectPath = buildingEffectPath.GuidedAchievementHighlight,
                                                                                             HighlightType = worldHighlight.WorldElementHighlightType,
                                                                                             CreateDistanceMarker = true        
                                                                                         });                                             
                            }
                        }
                        break;
                    case MDGuidedAchievementHighlightWorldElement.EWorldElement.AnyBuilding:
                        {
                            // Buildings are collected first and highlighted afterwards, each with
                            // the effect path for its own shape.
                            List<VisBuilding> idleBuildings = new List<VisBuilding>();
                            foreach (VisBuilding visBuilding in m_PlacedBuildings)
                            {
                                if (visBuilding.BuildingObject != null)
                                {
                                    bool applies = true;
                                    bool upgradeable = true;

                                    // With Upgradeability Any, no costs are read and upgradeable
                                    // stays true, so only the construction-state filter applies.
                                    if (worldHighlight.Upgradeability != EBaseSelectionUpgradeability.Any)
                                    {
                                        int buildTime;
                                        // Costs of the building's next construction step, checked
                                        // in detail so that the diamond outcomes can be told
                                        // apart.
                                        var costs = m_Base.GetBuildingConstructionCosts(visBuilding.BuildingObject, out buildTime);
                                        var bResourceConditions = DataManager.OwnPlayer.HasResourcesDetailed(costs);

                                        if (worldHighlight.Upgradeability == EBaseSelectionUpgradeability.UpgradeableWithoutDiamonds)
                                        {
                                            // building is upgradeable only when it has the resources, but no diamonds are needed
                                            upgradeable = (bResourceConditions == EResourceCheckResult.HasResources);
                                        }
                                        else if (worldHighlight.Upgradeability == EBaseSelectionUpgradeability.Upgradeable)
                                        {
                                            // building is upgradeable when it has resources or can afford it with diamonds
                                            upgradeable = (bResourceConditions == EResourceCheckResult.HasResources || bResourceConditions == EResourceCheckResult.NoResourcesHasDiamonds);
                                        }
                                        else if (worldHighlight.Upgradeability == EBaseSelectionUpgradeability.NotUpgradable)
                                        {
                                            // NotUpgradable needs neither resources nor diamonds.
                                            // The line below still requires CanUpgradeBuilding and
                                            // a level below the maximum.
                                            upgradeable = (bResourceConditions == EResourceCheckResult.NoResourcesNoDiamonds);
                                        }
                                        
                                        // Applies to every non-Any option: the resource result
                                        // must hold, and the base must also allow the upgrade
                                        // before the maximum level.
                                        upgradeable &= m_Base.CanUpgradeBuilding(visBuilding.BuildingObject) && !visBuilding.BuildingObject.MaxLevelReached(false);
                                    }

                                    // Complete means not under construction, started
                                    // (BuildStartStep not -1) and exactly at worldHighlight.Level.
                                    // Every other construction state leaves applies true.
                                    if (worldHighlight.BuildingConstructionState == MDGuidedAchievementStepConditionBaseBuildingConstructionState.EBuildingConstructionState.Complete)
                                    {
                                        applies = (!visBuilding.BuildingObject.IsConstructionRunning && visBuilding.BuildingObject.BuildStartStep != -1 && visBuilding.BuildingObject.UpgradeLevel == worldHighlight.Level);
                                    }

                                    if (applies)
                                    {
                                        if (upgradeable)
                                        {
                                            idleBuildings.Add(visBuilding);
                                        }
                                    }
                                }
                            }                           

                            // Each building that passed both filters gets its own entry at its
                            // world position.
                            foreach (VisBuilding visBuilding in idleBuildings)
                            {                               
                                MDBuildingEffectPaths buildingEffectPath = MDMain.Instance.Base.BuildingEffects.GetByKey(visBuilding.Shape);
                                dDesiredHighlightsPerWorldPosition.Add(visBuilding.PositionWorld, new CachedAvmHighlight()
                                                                                                  {
                                                                                                      PositionWorld = visBuilding.PositionWorld,
                                                                                                      EffectPath = buildingEffectPath.GuidedAchievementHighlight,
                                                                                                      HighlightType = worldHighlight.WorldElementHighlightType,
                                                                                                      CreateDistanceMarker = true        
                                                                                                  });                                               
                            }                           
                        }
                        break;

                    case MDGuidedAchievementHighlightWorldElement.EWorldElement.Building:
                        {
                            // Construction states that no case names add nothing for this element.
                            switch (worldHighlight.BuildingConstructionState)
                            {
                                case MDGuidedAchievementStepConditionBaseBuildingConstructionState.EBuildingConstructionState.Any:
                                    {
                                        // Entries without a BuildingObject match through their
                                        // UnitObject's MDUnitId against UnitMDBuildingId, cast to
                                        // short. Entries without either object never match.
                                        // Entries with a BuildingObject match on MDBuildingId
                                        // only, at any state or level.
                                        var matchingVisBuildings = m_PlacedBuildings.Where(b => (b.BuildingObject == null) ? ((b.UnitObject != null) ? (b.UnitObject.MDUnitId == (short)worldHighlight.UnitMDBuildingId) : false) : b.BuildingObject.MDBuildingId == worldHighlight.BuildingMDBuildingId);
                                        foreach (VisBuilding visBuilding in matchingVisBuildings)
                                        {
                                            MDBuildingEffectPaths buildingEffectPath = MDMain.Instance.Base.BuildingEffects.GetByKey(visBuilding.Shape);
                                            dDesiredHighlightsPerWorldPosition.Add(visBuilding.PositionWorld, new CachedAvmHighlight()
                                                                                                              {
                                                                                                                  PositionWorld = visBuilding.PositionWorld,
                                                                                                                  EffectPath = buildingEffectPath.GuidedAchievementHighlight,
                                                                                                                  HighlightType = worldHighlight.WorldElementHighlightType,
                                                                                                                  CreateDistanceMarker = true        
                                                                                                              });                                                           
                                        }
                                    }
                                    break;
                                case MDGuidedAchievementStepConditionBaseBuildingConstructionState.EBuildingConstructionState.Complete:
                                    {
                                        // Unlike the Any case, this lambda and the two below skip
                                        // entries without a BuildingObject. It uses the same
                                        // started-and-at-level rule as Complete above, but does
                                        // not check IsConstructionRunning.
                                        var matchingVisBuildings = m_PlacedBuildings.Where(b => (b.BuildingObject != null && b.BuildingObject.BuildStartStep != -1 && b.BuildingObject.UpgradeLevel == worldHighlight.Level && b.BuildingObject.MDBuildingId == worldHighlight.BuildingMDBuildingId));
                                        foreach (VisBuilding visBuilding in matchingVisBuildings)
                                        {
                                            MDBuildingEffectPaths buildingEffectPath = MDMain.Instance.Base.BuildingEffects.GetByKey(visBuilding.Shape);
                                            dDesiredHighlightsPerWorldPosition.Add(visBuilding.PositionWorld, new CachedAvmHighlight()
                                                                                                              {
                                                                                                                  PositionWorld = visBuilding.PositionWorld,
                                                                                                                  EffectPath = buildingEffectPath.GuidedAchievementHighlight,
                                                                                                                  HighlightType = worldHighlight.WorldElementHighlightType,
                                                                                                                  CreateDistanceMarker = true        
                                                                                                              });                                                           
                                        }
                                    }
                                    break;
                                case MDGuidedAchievementStepConditionBaseBuildingConstructionState.EBuildingConstructionState.Upgrading:
                                    {
                                        // Upgrading means started and not currently under
                                        // construction, at any level.
                                        var matchingVisBuildings = m_PlacedBuildings.Where(b => (b.BuildingObject != null && b.BuildingObject.BuildStartStep > -1 && b.BuildingObject.MDBuildingId == worldHighlight.BuildingMDBuildingId && !b.BuildingObject.IsConstructionRunning));
                                        foreach (VisBuilding visBuilding in matchingVisBuildings)
                                        {
                                            MDBuildingEffectPaths buildingEffectPath = MDMain.Instance.Base.BuildingEffects.GetByKey(visBuilding.Shape);
                                            dDesiredHighlightsPerWorldPosition.Add(visBuilding.PositionWorld, new CachedAvmHighlight()
                                                                                                              {
                                                                                                                  PositionWorld = visBuilding.PositionWorld,
                                                                                                                  EffectPath = buildingEffectPath.GuidedAchievementHighlight,
                                                                                                                  HighlightType = worldHighlight.WorldElementHighlightType,
                                                                                                                  CreateDistanceMarker = true        
                                                                                                              });                                                           
                                        }
                                    }
                                    break;
                                case MDGuidedAchievementStepConditionBaseBuildingConstructionState.EBuildingConstructionState.InConstruction:
                                    {
                                        // InConstruction means started and currently under
                                        // construction, at any level.
                                        var matchingVisBuildings = m_PlacedBuildings.Where(b => (b.BuildingObject != null && b.BuildingObject.BuildStartStep > -1 && b.BuildingObject.MDBuildingId == worldHighlight.BuildingMDBuildingId && b.BuildingObject.IsConstructionRunning));
                                        foreach (VisBuilding visBuilding in matchingVisBuildings)
                                        {
                                            MDBuildingEffectPaths buildingEffectPath = MDMain.Instance.Base.BuildingEffects.GetByKey(visBuilding.Shape);
                                            dDesiredHighlightsPerWorldPosition.Add(visBuilding.PositionWorld, new CachedAvmHighlight()
                                                                                                              {
                                                                                                                  PositionWorld = visBuilding.PositionWorld,
                                                                                                                  EffectPath = buildingEffectPath.GuidedAchievementHighlight,
                                                                                                                  HighlightType = worldHighlight.WorldElementHighlightType,
                                                                                                                  CreateDistanceMarker = true        
                                                                                                              });                                                           
                                        }
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        break;
                    case MDGuidedAchievementHighlightWorldElement.EWorldElement.BaseValid2x2FieldLast4Rows:
                        {
                            // we only want rows relevant to New Structure achievement
                            int minX = (int)m_VisEnvironment.AreaBase.TopLeft.X;
                            // The columns span the base area's top edge, from TopLeft.X to
                            // TopRight.X inclusive.
                            int maxX = (int)m_VisEnvironment.AreaBase.TopRight.X;
                            int minY = (int)m_VisEnvironment.AreaBase.TopLeft.Y;
                            // minY plus 3, with the inclusive loop, covers exactly four rows.
                            int maxY = minY + 3;

                            MDBuildingEffectPaths buildingEffectPath = MDMain.Instance.Base.BuildingEffects.GetByKey(EBuildingShape.Square_1x1);
                            // The headquarters id is passed through to CanPlaceBuilding for each
                            // candidate square.
                            long headquarterId = m_Base.GetHeadquartersBuilding().Id;
                            for (int y = minY; y <= maxY; ++y)
                            {
                                for (int x = minX; x <= maxX; ++x)
                                {
                                    IntVector2 coords = new IntVector2(x, y);
                                    // (x, y) is tested as the anchor of a 2x2 square. On success,
                                    // the four cells at columns x..x+1 and rows y+1..y+2 are
                                    // highlighted. Example: a valid anchor (4,10) marks (4,11),
                                    // (5,11), (4,12) and (5,12).
                                    if (CanPlaceBuilding(coords, EBuildingShape.Square_2x2, headquarterId, 1))
                                    {
                                        coords.Y += 1;
                                        // Only the first cell added for each square gets a
                                        // distance marker, so one square shows one marker.
                                        bool createDistanceMarker = true;
                                        for (int yCur = coords.Y; yCur <= coords.Y + 1; ++yCur)
                                        {
                                            for (int xCur = coords.X; xCur <= coords.X + 1; ++xCur)
                                            {
                                                // GetGridFieldCenter's Z is negated to give the
                                                // world position used as the map key.
                                                Vector3 positionWorld = GetGridFieldCenter(new IntVector2(xCur, yCur)) * new Vector3(1, 1, -1);

                                                // add only if there is not already something there - have to check this here while all these highlights are added in much drawn order
                                                if (!dDesiredHighlightsPerWorldPosition.ContainsKey(positionWorld))
                                                {
                                                    dDesiredHighlightsPerWorldPosition.Add(positionWorld, new CachedAvmHighlight()
                                                                                                          {
                                                                                                              PositionWorld      = positionWorld,
                                                                                                              EffectPath         = buildingEffectPath.MoveBuildingTarget,
                                                                                                              HighlightType      = worldHighlight.WorldElementHighlightType,
                                                                                                              CreateDistanceMarker = createDistanceMarker        
                                                                                                          });
                                                    // Cleared only after a cell is actually added, so a
                                                    // square whose first cell was taken still gets a
                                                    // marker on its next free cell.
                                                    createDistanceMarker = false;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    case MDGuidedAchievementHighlightWorldElement.EWorldElement.BaseValid1x1FieldBelowHQ:
                        {
                            // A null m_Base adds nothing for this element.
                            if (m_Base != null)
                            {
                                IBuilding headquarter = m_Base.GetHeadquartersBuilding();

                                // The scanned strip is two columns wide (the HQ's X and X+1),
                                // starting two rows below the HQ's Y. It runs down to the base
                                // area's BottomLeft.Y inclusive. Example: HQ at (6,3) with bottom
                                // Y 12 scans x 6..7 and y 5..12.
                                IntVector2 hqCoordinates = new IntVector2(headquarter.Coord);
                                int hqStartX = hqCoordinates.X;
                                int hqEndX = hqCoordinates.X + 1;
                                int hqStartY = hqCoordinates.Y + 2;
                                int hqEndY = (int)m_VisEnvironment.AreaBase.BottomLeft.Y;

                                MDBuildingEffectPaths buildingEffectPath = MDMain.Instance.Base.BuildingEffects.GetByKey(EBuildingShape.Square_1x1);
                                for (int y = hqStartY; y <= hqEndY; ++y)
                                {
                                    for (int x = hqStartX; x <= hqEndX; ++x)
                                    {
                                        IntVector2 coords = new IntVector2(x, y);

                                        // this will return false when there is already something on that field
                                        if (CanPlaceBuilding(coords, EBuildingShape.Square_1x1, 1, 14))
                                        {
                                            // The same one-row shift as in the 2x2 case is applied
                                            // before the grid coordinate is turned into a world
                                            // position.
                                            coords.Y += 1;

                                            Vector3 positionWorld = GetGridFieldCenter(coords) * new Vector3(1, 1, -1);

                                            // Every valid cell gets its own entry and marker.
                                            dDesiredHighlightsPerWorldPosition.Add(positionWorld, new CachedAvmHighlight()
                                                                                                  {
                                                                                                      PositionWorld        = positionWorld,
                                                                                                      EffectPath           = buildingEffectPath.MoveBuildingTarget,
                                                                                                      HighlightType        = worldHighlight.WorldElementHighlightType,
                                                                                                      CreateDistanceMarker = true   
                                                                                                  });  
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
            }

            // remove unwanted highlights
            { 
                // Keys are collected first and removed after the loop, since removing from
                // m_dCurrentHighlights while enumerating it would throw.
                List<Vector3> removeList = new List<Vector3>();

                foreach (var current in m_dCurrentHighlights)
                {
                    bool remove = false;

                    CachedAvmHighlight desired;
                    // A live highlight is kept only if the desired map has the same position and
                    // Equals reports no difference. A changed entry is disposed here and recreated
                    // by the add loop, because its key is gone by then.
                    if (dDesiredHighlightsPerWorldPosition.TryGetValue(current.Key, out desired))
                    {
                        if (!current.Value.Equals(desired))
                        {
                            remove = true;
                        }
                    }
                    else
                    {
                        remove = true;
                    }

                    if (remove)
                    {
                        VisEffect toBeRemoved;
                        // The effect lookup tolerates a key with no effect, so the highlight entry
                        // is dropped either way.
                        if (m_dGuidedAchievementEffects.TryGetValue(current.Key, out toBeRemoved))
                        {
                            toBeRemoved.Dispose();
                            m_dGuidedAchievementEffects.Remove(current.Key);
                        }
                        
                        removeList.Add(current.Key);
                    }
                }
            
                foreach (var remove in removeList)
                {
                    m_dCurrentHighlights.Remove(remove);
                }

                // add new highlights
                foreach (var desired in dDesiredHighlightsPerWorldPosition)
                {

                    CachedAvmHighlight current;
                    if (!m_dCurrentHighlights.TryGetValue(desired.Key, out current) )
                    {
                        CreateAchievementGuideHighlight(desired.Key, desired.Value.EffectPath, desired.Value.HighlightType);

                        m_dCurrentHighlights.Add(desired.Key, desired.Value);
                    }

                    // Markers are reopened for all flagged desired entries, unchanged ones
                    // included, because all markers were cleared at the start.
                    if (desired.Value.CreateDistanceMarker)
                    {
                        UI.OpenOrCreateGuideDistanceMarker(desired.Key);    
                    }
                }
            }
        }
        
        /// <summary>
        /// Creates one looping highlight effect at a world position and registers it under that
        /// position in m_dGuidedAchievementEffects. Registration uses Add, so the position must not
        /// already hold an effect, which the diff in OnCurrentAchievementChanged ensures.
        /// </summary>
        private void CreateAchievementGuideHighlight(Vector3 _positionWorld, string _effectPath, MDGuidedAchievementHighlightWorldElement.EWorldElementHighlightType _eWEHighlightType)
        {            
            uint effectPhase = CRCs.Effect.PhasePrepare;
            // CallToAction highlights run the perform phase, and all other highlight types run the
            // prepare phase.
            if (_eWEHighlightType == MDGuidedAchievementHighlightWorldElement.EWorldElementHighlightType.CallToAction)
            {
                effectPhase = CRCs.Effect.PhasePerform;
            }

            IntVector2 gridPosition = ConvertToGridPosition(_positionWorld);
            // MoveBuilding highlights sort with effect sets, and all others sort as achievement
            // markers.
            EBaseEffectSortOrder sortOrder = (_eWEHighlightType == MDGuidedAchievementHighlightWorldElement.EWorldElementHighlightType.MoveBuilding) ? EBaseEffectSortOrder.EffectSet : EBaseEffectSortOrder.AchievementMarker;            

            // The grid Y is negated for the sort order, mirroring the Z negation used when the
            // world position was built.
            VisEffect effect = new VisEffect(Scene, SoundScene, _effectPath, _positionWorld, GetSortOrderBaseEffect( gridPosition.X, gridPosition.Y * -1, sortOrder));
            // The phase is scheduled for Int32.MaxValue, so the effect keeps playing until it is
            // disposed.
            effect.SchedulePhase(effectPhase, Int32.MaxValue);
            m_dGuidedAchievementEffects.Add(_positionWorld, effect);

        }
        
        /// <summary>
        /// Disposes every effect tracked by a current highlight, then empties both maps. The next
        /// OnCurrentAchievementChanged therefore starts with no live highlights and creates an
        /// effect for every desired entry.
        /// </summary>
        private void ClearGuideHighlights()
        {
            UI.ClearGuideDistanceMarkers();

            foreach (var current in m_dCurrentHighlights)
            {
                VisEffect toBeRemoved;
                if (m_dGuidedAchievementEffects.TryGetValue(current.Key, out toBeRemoved))
                {
                    toBeRemoved.Dispose();
                    m_dGuidedAchievementEffects.Remove(current.Key);
                }
            }

            // Clears any entries still in the effect map after the per-highlight removal above.
            m_dGuidedAchievementEffects.Clear();            

            m_dCurrentHighlights.Clear();
        }

        /// <summary>
        /// Lookup is by exact Vector3 key, so only the position a highlight was created at finds
        /// it, and any other value does nothing. A detached effect stays in the map, so Attach and
        /// the dispose paths can still find it.
        /// </summary>
        public void DetachAchievementGuideHighlightAtPosition(Vector3 _positionWorld)
        {
            VisEffect highlightEffect;
            if (m_dGuidedAchievementEffects.TryGetValue(_positionWorld, out highlightEffect))
            {
                highlightEffect.Detach();
            }
        }

        public void AttachAchievementGuideHighlightAtPosition(Vector3 _positionWorld)
        {
            VisEffect highlightEffect;
            if (m_dGuidedAchievementEffects.TryGetValue(_positionWorld, out highlightEffect))
            {                
                // The world position is set again from the same key before attaching, so the
                // effect reappears where it was registered.
                highlightEffect.SetWorldPosition(_positionWorld);
                highlightEffect.Attach();
            }
        }
        #endregion
        
        #region misc


        /// <summary>
        /// Gets the sort order base.
        /// </summary>
        /// <param name="_x">The x.</param>
        /// <param name="_y">The y.</param>
        /// <returns></returns>
        public int GetSortOrderBase(int _x, int _y)
        {
            // Row-major cell index times 20. Example: with TerrainSizeX 50, x 3 and y 2 give
            // (2*50+3)*20 = 2060. Higher rows, and then higher columns within a row, get larger
            // values, 20 apart per cell.
            return (int)Math.Floor((float)(_y * TerrainSizeX + _x) * 20f);                                  
        }



        #endregion
    }
}
