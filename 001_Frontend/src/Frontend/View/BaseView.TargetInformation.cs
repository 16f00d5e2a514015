/*
 * Fills in what is shown about the base currently viewed as a target. UpdatetargetInformation
 * first clears the previous target's loot through ResetLoot. It stops for player bases or when no
 * NPC base is loaded, works out the defense boost figure to show, and then asks the server for
 * target info. The reply callback turns the loot into a resource dictionary, stores it in
 * m_NpcLootData and pushes it to the loot window; for a base owned by another player it also opens
 * the combat info window and updates the defender panel. Every reply ends in
 * CheckViewLoadingFinished.
 */
using System;
using System.Collections.Generic;
using Frontend.Achievements.StepConditions;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.UI;
using Frontend.UI.Windows;
using Frontend.View.Base.Effects;
using Frontend.View.Base.VisEntities;
using Frontend.View.Base.ViewModes;
using Frontend.View.Region;
using GameState;
using GameStateServer;
using GameStaticData;
using SyraLin.Localization;
using SyraLin.Math;
using SyraLin.Scene;
using SimulationShared.Combat;
using Frontend.Achievements;

namespace Frontend.View
{
    public partial class BaseView : ViewEx<ViewMode<Base.ViewModes.EModeType, BaseView>, Base.ViewModes.EModeType, BaseView>, IAchievementDataProviderCurrentViewMode,
                                    IAchievementDataProviderBaseCurrentSelection, IAchievementDataProviderCombatPointsState, IAchievementDataProviderBaseResearchState,
                                    IAchievementDataProviderBaseFuelRodCount, IAchievementDataProviderBaseFuelRodUseCount, IAchievementDataProviderPlayerHasResources,
                                    IAchievementDataProviderPlayerHasItem
    {
        #region Delegates

        public delegate void BaseChangedDelegate();

        #endregion

        #region Methods
        /// <summary>
        /// Drops the previous target's loot (a new dictionary replaces it on the next reply, so
        /// the one the region view holds is left alone) and empties the loot display.
        /// </summary>
        private void ResetLoot()
        {
            m_NpcLootData = null;
            // An empty dictionary, not null, is passed so the loot window shows nothing until a
            // reply fills it again.
            UI.LootOverviewWindow.UpdateLootDisplay(new Dictionary<EResourceType, long>());
        }

        /// <summary>
        /// Updates the targets information.
        /// </summary>
        public void UpdatetargetInformation()
        {
            // Runs before the early returns below, so stale loot is cleared even when no new
            // request is sent.
            this.ResetLoot();

            if (this.CurrentBaseType == CombatSetup.ETargetType.PlayerBase)
            {
                return;
            }

            if (this.m_NpcBase == null)
            {
                return;
            }
            // Computed once here and captured by the reply callback, so both windows show the
            // value as it stood when the request went out.
            double fBoostInfo;
            if (Version.UseOldVersion)
            {

                if (this.IsOwnPlayerBase)
                {
                    fBoostInfo = DataManager.OwnPlayer.BaseBoostInfo.CurrentDefenseBoost;
                }
                else
                {
                    if (Application.Instance.HasPerfectScout)
                    {
                        fBoostInfo = this.m_NpcBase.CurrentDefenseBoost;
                    }
                    else
                    {
                        BaseBoostInfo baseBoostInfo = this.m_NpcBase.GetICopy().BaseBoostInfo;
                        // Without a perfect scout, a boost that has risen by at least
                        // DefenseBoostMax above the minimum is not shown as is; the display falls
                        // back to the minimum plus a fifth of the maximum. Example: min 10, max
                        // 50, current 70 gives 70 - 10 = 60 >= 50, so 10 + 50 / 5 = 20 is shown;
                        // current 40 gives 30 < 50, so 40 is shown.
                        if (baseBoostInfo.CurrentDefenseBoost - this.m_NpcBase.DefenseBoostMin >= this.m_NpcBase.DefenseBoostMax)
                        {
                            fBoostInfo = this.m_NpcBase.DefenseBoostMin + (this.m_NpcBase.DefenseBoostMax / 5);
                        }
                        else
                        {
                            fBoostInfo = baseBoostInfo.CurrentDefenseBoost;
                        }
                    }
                }
            }
            else
            {
                // The newer path takes the boost straight from the region target's network info,
                // with no scout check.
                fBoostInfo = this.m_NpcBase.RegionTargetNetworkInfo.DefenseBoost;
            }
            {
                if (this.IsOwnPlayerBase || this.CurrentBaseType == CombatSetup.ETargetType.NPCBase)
                {
                    // The request is asynchronous, so the loot display stays empty from ResetLoot
                    // until this callback runs.
                    PlayerExtensions.GetTargetInfo(DataManager.OwnPlayer, this.m_NpcBase.Id, this.CurrentBaseType, (RegiontargetInfoResult result) =>
                    {
                        if (Version.UseOldVersion)
                        {
                            RegiontargetInfoResult reply = (RegiontargetInfoResult)result;
                            if (reply.CommandResult == 0)
                            {
                                // copy resource data values
                                var lootLookup = new Dictionary<EResourceType, long>();
                                // ResourceKeys and ResourceAmounts are read as parallel arrays
                                // indexed by the same i. A key that appears twice keeps the later
                                // amount, and missing loot data leaves the dictionary empty.
                                if (reply.LootResources != null && reply.LootResources.ResourceKeys != null)
                                {
                                    for (int i = 0; i < reply.LootResources.ResourceKeys.Length; i++)
                                    {
                                        lootLookup[(EResourceType)reply.LootResources.ResourceKeys[i]] = reply.LootResources.ResourceAmounts[i];
                                    }
                                }

                                // Each reply builds a new dictionary for this field, so the
                                // instance handed to the region view below is not altered when
                                // ResetLoot later drops it.
                                m_NpcLootData = lootLookup;

                                // notify ui
                                this.UI.LootOverviewWindow.UpdateLootDisplay(lootLookup);

                                // notify app
                                Application.Instance.RegionView.CurrentLootData = lootLookup;
                                if (this.CurrentBaseType == CombatSetup.ETargetType.NPCBase)
                                {
                                    // Only a target owned by some other player gets the combat
                                    // info window and defender panel; an owner id of 0 or less, or
                                    // the player's own id, skips both.
                                    if (reply.OwnerPlayerId > 0 && reply.OwnerPlayerId != DataManager.OwnPlayer.PlayerId)
                                    {
                                        bool friendly = PlayerExtensions.IsTargetConsideredFriendly(DataManager.OwnPlayer, this.m_NpcBase.OwnerAllianceId);
                                        this.UI.OpenCombatInfoWindow(this.m_NpcBase.Id, Localization.TranslateFormat("XsFort", reply.OwnerPlayerName), this.m_NpcBase.Level, fBoostInfo, this.m_NpcBase.DefenseBoostMin, this.CurrentBaseType, false, 0, friendly);
                                        Application.Instance.MainUI.UpdateDefender(Localization.TranslateFormat("XsFort", reply.OwnerPlayerName), reply.OwnerAllianceName, (short)this.m_NpcBase.Level, fBoostInfo, this.m_NpcBase.DefenseBoostMin, false, 0L);
                                    }
                                }
                            }
                            // Called outside the CommandResult check, so a failed reply still lets
                            // the view finish loading.
                            this.CheckViewLoadingFinished();
                        }
                        else
                        {
                            // Same handling as the branch above, except that the loot is not
                            // passed on to the region view.
                            RegiontargetInfoResult reply = (RegiontargetInfoResult)result;
                            if (reply.CommandResult == 0)
                            {
                                // copy resource data values
                                var lootLookup = new Dictionary<EResourceType, long>();
                                if (reply.LootResources != null && reply.LootResources.ResourceKeys != null)
                                {
                                    for (int i = 0; i < reply.LootResources.ResourceKeys.Length; i++)
                                    {
                                        lootLookup[(EResourceType)reply.LootResources.ResourceKeys[i]] = reply.LootResources.ResourceAmounts[i];
                                    }
                                }

                                m_NpcLootData = lootLookup;

                                // notify ui
                                this.UI.LootOverviewWindow.UpdateLootDisplay(lootLookup);
                                if (this.CurrentBaseType == CombatSetup.ETargetType.NPCBase)
                                {
                                    if (reply.OwnerPlayerId > 0 && reply.OwnerPlayerId != DataManager.OwnPlayer.PlayerId)
                                    {
                                        bool friendly = PlayerExtensions.IsTargetConsideredFriendly(DataManager.OwnPlayer, this.m_NpcBase.OwnerAllianceId);
                                        this.UI.OpenCombatInfoWindow(this.m_NpcBase.Id, Localization.TranslateFormat("XsFort", reply.OwnerPlayerName), this.m_NpcBase.Level, fBoostInfo, this.m_NpcBase.DefenseBoostMin, this.CurrentBaseType, false, 0, friendly);
                                        Application.Instance.MainUI.UpdateDefender(Localization.TranslateFormat("XsFort", reply.OwnerPlayerName), reply.OwnerAllianceName, (short)this.m_NpcBase.Level, fBoostInfo, this.m_NpcBase.DefenseBoostMin, false, 0L);
                                    }
                                }
                            }
                            this.CheckViewLoadingFinished();
                        }
                    });
                }

            }
        }

        #endregion
    }
}
