/*
 * Shows the report for a super weapon strike in one of two layouts: a hit on a player, or a launch
 * with counts of affected targets. Open(guid, type) requests the serialized report asynchronously,
 * deserializes it by report type and passes the fields to OpenHit or OpenLaunch. Those two push
 * every label, switch and list change through one NuiManager.SendUpdate callback and then open the
 * base window. The coordinate, attacker id, message ids, report guid and report type are kept in
 * fields so the button handler can use them later. Registration with BtnBackController happens
 * when opening, and Close removes it.
 */
using System;

using SimulationShared;

using SyraLin.Localization;
using SyraLin.Math;
using SyraLin.Util;

using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;

using Frontend;
using Frontend.Data;
using Frontend.Helper;
using Frontend.UI;
using Frontend.UI.Util;
using Frontend.View;

namespace Frontend.UI.Windows.Region
{
    public class SuperWeaponNukeReportWindow : Window<RegionUI>, IBtnBackBehaviour
    {
        /// <summary>
        /// Grid position of the strike, set by OpenLaunch and OpenHit; btnGoto focuses the region
        /// view on it.
        /// </summary>
        private IntVector2 m_Coord;
        /// <summary>
        /// Together with m_MessageChannelId, decides how Share works: only when both are positive
        /// is the existing message copied. Open passes -1 for both, so reports loaded by guid
        /// always share through a new link.
        /// </summary>
        private long m_MessageId;
        private long m_MessageChannelId;
        /// <summary>
        /// Player whose base information btnPlayer opens.
        /// </summary>
        private long m_AttackerPlayerId;
        /// <summary>
        /// Set only in Open(guid, type) and used by the link branch of Share, where the type is
        /// sent as a byte.
        /// </summary>
        private Guid m_ReportGuid;
        private EReportType m_ReportType;

        public SuperWeaponNukeReportWindow(RegionUI _regionUI)
            : base(_regionUI, "GUI/Region/SuperWeaponNukeReportWindow.raw.nui", EWindowLayer.Reports, "")
        {
            // Every control click in this window goes to OnButtonClicked, which picks the action
            // by the control's name.
            EventHandlers[Magma.NUI.Events.EventType.ControlClicked] = OnButtonClicked;
        }


        //-------------------------------------
        // Fun
        //-------------------------------------

        public static void PreloadElements(PreloadTracker _tracker)
        {
            // Uses the same layout path the constructor loads, so the template can be preloaded
            // before the window is first built.
            AddTemplate(_tracker, "GUI/Region/SuperWeaponNukeReportWindow.raw.nui");
        }

       
        //-------------------------------------
        // Fun
        //-------------------------------------

        public void Open(Guid _guid, SimulationShared.EReportType _type, string _level, string _targetPlayerName = "")
        {
            // The two-argument overload starts the fetch and may return early in attack mode. This
            // overload still queues the label update below either way. When the report arrives,
            // OpenHit or OpenLaunch write these same labels again from the report data.
            Open(_guid, _type);
            
            NuiManager.Instance.SendUpdate((_factory) =>
            {
                // Only NukeHit and NukeImpact are handled here; for any other type the queued
                // update changes nothing.
                EReportType type = _type;
                switch (type)
                {
                // A hit puts the target player's name into the formatted headline; a launch
                // headline takes no argument.
                case EReportType.NukeHit:
                    LabelProxy lbl = _factory.Create<LabelProxy>(Name + ".grpHeadline@lblHeadline");
                    lbl.Text = Localization.TranslateFormat("SuperWeaponHit", _targetPlayerName);
                    lbl = _factory.Create<LabelProxy>(Name + ".lblLevel@lblTechLevel");
                    // _level is already a string, so it is shown as given.
                    lbl.Text = _level.ToString();
                    break;
                case EReportType.NukeImpact:
                    lbl = _factory.Create<LabelProxy>(Name + ".grpHeadline@lblHeadline");
                    lbl.Text = Localization.TranslateFormat("SuperWeaponLaunched");
                    lbl = _factory.Create<LabelProxy>(Name + ".lblLevel@lblTechLevel");
                    lbl.Text = _level.ToString();
                    break;
                }
            });
        }

        public void Open(Guid _guid, SimulationShared.EReportType _type)
        {
            // Registration happens first, before the attack check below.
            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);

            Application app = Application.Instance; 
            // Reports are blocked only while the combat view is in attack mode and the local
            // player is the attacker. In that case an error is shown, and the guid, type and fetch
            // are skipped.
            if (app.CurrentViewType == EViewType.Combat && app.CombatView.CombatMode == ECombatMode.Attack)
            {
                CombatController controller = app.CombatView.CombatController;

                if (controller.AttackerPlayerId == DataManager.OwnPlayer.PlayerId)
                {
                    app.MainUI.ShowFadingErrorText(
                        Localization.Translate("reports cannot be accessed while attacking"),
                        "CodeRed");
                    return;
                }
            }

            // Stored before the request so Share can build a link even though the report data
            // arrives later.
            m_ReportGuid = _guid;
            m_ReportType = _type;

            // GameStateCommand takes a begin delegate that issues the request with the given
            // callback, and an end delegate that handles the result.
            DataManager.GameStateCommand(
                delegate(AsyncCallback _callback)
                {
                    DataManager.GameStateChannel.BeginGetReport(_guid, _callback, null);
                },
                delegate(IAsyncResult _result)
                {

                    // The window may have been closed while the request was pending. In that case
                    // the result is dropped without reading it or touching the UI.
                    if (IsOpen == false)
                        return;

                    byte[] result = DataManager.GameStateChannel.EndGetReport(_result);

                    // A null result means the report cannot be loaded. swtReportExists goes to
                    // index 1, while a successful load sets it to 0. LoadedGroup goes to 1, which
                    // ends the loading state set below.
                    if (result == null)
                    {
                        NuiManager.Instance.SendUpdate((_factory) =>
                        {
                            SwitchProxy swt = _factory.Create<SwitchProxy>(Name + ".swtReportExists");
                            swt.CurrentIndex = 1;

                            swt = _factory.Create<SwitchProxy>(Name + ".lgReport.LoadedGroup");
                            swt.CurrentIndex = 1;
                        });
                        return;
                    }

                    // The byte layout depends on the report type, so the type passed by the caller
                    // picks the deserializer. A type other than these two leaves the window in its
                    // loading state.
                    switch (_type)
                    {
                    case EReportType.NukeHit:
                        SimReportDataNukeHit hit = SimReportDataNukeHit.Deserialize(result);
                        // Message ids are -1 because a report loaded by guid has no message.
                        // IsBaseHit becomes an own-base count of 1 or 0, so it shows as a single
                        // base row. The affected fort counts fill the other own-impact slots.
                        OpenHit(
                            -1,
                            -1,
                            hit.NukeType,
                            hit.TimeStamp,
                            hit.NukeLevel,
                            hit.NukeCoord,
                            hit.SourceAllianceName,
                            hit.SourceAllianceId,
                            hit.SourcePlayerName,
                            hit.SourcePlayerLevel,
                            hit.SourcePlayerId,
                            hit.IsBaseHit ? 1 : 0,
                            hit.AffectedFortCount,
                            hit.AffectedPOIFortCount,
                            hit.TargetPlayerName,
                            hit.TargetPlayerId,
                            hit.ResourceLostGrind,
                            hit.ResourceLostSpeedup);
                        break;
                    case EReportType.NukeImpact:
                        SimReportDataNukeImpact impact = SimReportDataNukeImpact.Deserialize(result);
                        // The report's plain counts become the own impacts, the Enemy counts the
                        // enemy impacts, and the Friend counts the allied impacts, in the
                        // parameter order OpenLaunch expects.
                        OpenLaunch(
                            -1,
                            -1,
                            impact.NukeType,
                            impact.TimeStamp,
                            impact.NukeLevel,
                            impact.NukeCoord,
                            impact.SourceAllianceName,
                            impact.SourceAllianceId,
                            impact.SourcePlayerName,
                            impact.SourcePlayerLevel,
                            impact.SourcePlayerId,
                            impact.AffectedBaseCount,
                            impact.AffectedFortCount,
                            impact.AffectedPOIFortCount,
                            impact.AffectedBaseCountEnemy,
                            impact.AffectedNPCCampCountEnemy,
                            impact.AffectedFortCountEnemy,
                            impact.AffectedOutpostCountEnemy,
                            impact.AffectedPOIFortCountEnemy,
                            impact.AffectedBaseCountFriend,
                            impact.AffectedFortCountFriend,
                            impact.AffectedPOIFortCountFriend
                            );
                        break;
                    }
                });

            // Queued right after the request is issued, so LoadedGroup shows index 0 while
            // waiting. OpenHit, OpenLaunch or the null branch later set it to 1.
            NuiManager.Instance.SendUpdate((_factory) =>
            {
                SwitchProxy swt = _factory.Create<SwitchProxy>(Name + ".lgReport.LoadedGroup");
                swt.CurrentIndex = 0;
            });

            // Opens the base window at once; its content fills in when the report arrives.
            Open(false);
        }

        public void OpenLaunch(
            long _messageId, long _messageChannelId,
            GameStaticData.EPointOfInterestType _type,
            DateTime _impactTime, int _level, IntVector2 _coord,
            string _attackerAllianceName, long _attackerAllianceId, 
            string _attackerPlayerName, int _attackerPlayerLevel, long _attackerPlayerId,
            int _ownImpactedBases, int _ownImpactedForts, int _ownImpactedPoiForts,
            int _enemyImpactedBases, int _enemyImpactedCamps, int _enemyImpactedForts, int _enemyImpactedOutposts, int _enemyImpactedPoiForts,
            int _alliedImpactedBases, int _alliedImpactedForts, int _alliedImpactedPoiForts
            )
        {
            // Callers may reach this through Open, which has already registered the window, or
            // directly with their own message ids.
            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);

            m_Coord = _coord;
            m_AttackerPlayerId = _attackerPlayerId;

            m_MessageId = _messageId;
            m_MessageChannelId = _messageChannelId;

            // Each group counts as having impacts when any of its counts is positive. For example,
            // own 0/0/0, enemy camps 2 and allied 0/0/0 make only bHasEnemyImpacts true.
            // bHasImpacts is then true, and only the enemy section gets a list.
            bool bHasOwnImpacts = _ownImpactedBases > 0 || _ownImpactedForts > 0 || _ownImpactedPoiForts > 0;
            bool bHasEnemyImpacts = _enemyImpactedBases > 0 || _enemyImpactedCamps > 0 || _enemyImpactedForts > 0 || _enemyImpactedOutposts > 0 || _enemyImpactedPoiForts > 0;
            bool bHasAlliedImpacts = _alliedImpactedBases > 0 || _alliedImpactedForts > 0 || _alliedImpactedPoiForts > 0;
            bool bHasImpacts = bHasOwnImpacts || bHasEnemyImpacts || bHasAlliedImpacts;

            // The point-of-interest type gives its super weapon type, which is looked up again to
            // get the weapon's display name. The description comes from the point-of-interest type
            // itself.
            GameStaticData.MDPointOfInterestTypeData mdPoiType = GameStaticData.MDMain.Instance.PointOfInterestTypes.GetByKey(_type);
            GameStaticData.MDSuperWeapon mdSW = GameStaticData.MDMain.Instance.SuperWeapons.GetByKey(mdPoiType.SuperWeaponType);

            // All changes for this report go through this single update callback.
            NuiManager.Instance.SendUpdate((_factory) =>
            {
                LabelProxy lbl = _factory.Create<LabelProxy>(Name + ".grpHeadline@lblHeadline");
                lbl.Text = Localization.TranslateFormat("SuperWeaponLaunched");
                lbl = _factory.Create<LabelProxy>(Name + "@lblHeadlineImpacts");
                lbl.Text = Localization.Translate("SuperWeaponImpacts");
                lbl = _factory.Create<LabelProxy>(Name + ".lblLevel@lblTechLevel");
                lbl.Text = _level.ToString();
                lbl = _factory.Create<LabelProxy>(Name + ".lblDateTime@");
                lbl.Text = Frontend.UI.Util.Time.FormatDateTime(_impactTime);
                lbl = _factory.Create<LabelProxy>(Name + ".lblSuperWeaponName@");
                lbl.Text = Localization.DynamicTranslate(mdSW.Visuals.Name);

                lbl = _factory.Create<LabelProxy>(Name + ".lblSuperWeaponDescription@");
                lbl.Text = Localization.DynamicTranslate(mdPoiType.Visuals.Description);
                lbl = _factory.Create<LabelProxy>(Name + ".lblAttackerName@");
                lbl.Text = _attackerPlayerName;
                lbl = _factory.Create<LabelProxy>(Name + ".lblAttackerLevel@lblTechLevel");
                lbl.Text = _attackerPlayerLevel.ToString();
                lbl = _factory.Create<LabelProxy>(Name + ".lblAttackerAllianceName@");
                // A missing alliance name shows as an empty label rather than null.
                lbl.Text = _attackerAllianceName ?? "";

                SwitchProxy swt = _factory.Create<SwitchProxy>(Name + ".swtImpacts@");
                // Index 1 shows the impact sections. The own-impacts title switch stays at 0 here,
                // while OpenHit sets it to 1. Launch reports never show lost resources.
                swt.CurrentIndex = bHasImpacts ? 1 : 0;
                swt = _factory.Create<SwitchProxy>(Name + ".OwnImpacts.swtName@");
                swt.CurrentIndex = 0;
                swt = _factory.Create<SwitchProxy>(Name + ".swtResourceLost@");
                swt.CurrentIndex = 0;

                // The group switches are only set when there is something to show. With no
                // impacts, swtImpacts at 0 hides them.
                if (bHasImpacts)
                {
                    swt = _factory.Create<SwitchProxy>(Name + ".swtEnemyTargets@");
                    swt.CurrentIndex = bHasEnemyImpacts ? 1 : 0;
                    swt = _factory.Create<SwitchProxy>(Name + ".swtOwnTargets@");
                    swt.CurrentIndex = bHasOwnImpacts ? 1 : 0;
                    swt = _factory.Create<SwitchProxy>(Name + ".swtAlliedTargets@");
                    swt.CurrentIndex = bHasAlliedImpacts ? 1 : 0;

                    if (bHasEnemyImpacts)
                    {
                        CreateImpactList(_factory,
                            Name + ".EnemyImpacts.lstImpacts",
                            _enemyImpactedBases, _enemyImpactedCamps, _enemyImpactedForts, _enemyImpactedOutposts, _enemyImpactedPoiForts,
                            "IconSwpEnemyBase", "IconSwpEnemyBaseCamp", "IconSwpEnemyBaseFort", "IconSwpEnemyBaseOutpost", "IconSwpEnemyBasePoi");
                    }

                    if (bHasOwnImpacts)
                    {
                        // Own and allied lists pass 0 for camps and outposts, so CreateImpactList
                        // never makes those rows. The icon names given for those slots are never
                        // used.
                        CreateImpactList(_factory,
                            Name + ".OwnImpacts.lstImpacts",
                            _ownImpactedBases, 0, _ownImpactedForts, 0, _ownImpactedPoiForts,
                            "IconSwpPlayerBase", "IconSwpPlayerCamp", "IconSwpPlayerFort", "IconSwpPlayerOutpost", "");
                    }

                    if (bHasAlliedImpacts)
                    {
                        CreateImpactList(_factory,
                            Name + ".AlliedImpacts.lstImpacts",
                            _alliedImpactedBases, 0, _alliedImpactedForts, 0, _alliedImpactedPoiForts,
                            "IconSwpFriendlyBase", "", "IconSwpFriendlyFort", "IconSwpFriendlyOutpost", "");
                    }
                }

                // Marks the report as loaded and existing, replacing the loading state set by
                // Open.
                swt = _factory.Create<SwitchProxy>(Name + ".lgReport.LoadedGroup");
                swt.CurrentIndex = 1;
                swt = _factory.Create<SwitchProxy>(Name + ".swtReportExists");
                swt.CurrentIndex = 0;

            });

            Open(false);
        }

        public void OpenHit(
            long _messageId, long _messageChannelId,
            GameStaticData.EPointOfInterestType _type,
            DateTime _impactTime, int _level, IntVector2 _coord,
            string _attackerAllianceName, long _attackerAllianceId, 
            string _attackerPlayerName, int _attackerPlayerLevel, long _attackerPlayerId,
            int _ownImpactedBases, int _ownImpactedForts, int _ownImpactedPoiForts,
            string _impactedPlayerName, long _impactedPlayerId,
            long _resourceLostGrid, long _resourceLostSpeedup)
        {
            // The same attack-mode guard as in Open, so a direct call is blocked in the same
            // situation.
            Application app = Application.Instance;
            if (app.CurrentViewType == EViewType.Combat && app.CombatView.CombatMode == ECombatMode.Attack)
            {
                CombatController controller = app.CombatView.CombatController;

                if (controller.AttackerPlayerId == DataManager.OwnPlayer.PlayerId)
                {
                    app.MainUI.ShowFadingErrorText(
                        Localization.Translate("reports cannot be accessed while attacking"),
                        "CodeRed");
                    return;
                }
            }

            m_Coord = _coord;
            m_AttackerPlayerId = _attackerPlayerId;

            m_MessageId = _messageId;
            m_MessageChannelId = _messageChannelId;

            // A hit report only has own impacts; the enemy and allied sections are forced off
            // further down.
            bool bHasOwnImpacts = _ownImpactedBases > 0 || _ownImpactedForts > 0 || _ownImpactedPoiForts > 0;
            GameStaticData.MDPointOfInterestTypeData mdPoiType = GameStaticData.MDMain.Instance.PointOfInterestTypes.GetByKey(_type);
            GameStaticData.MDSuperWeapon mdSW = GameStaticData.MDMain.Instance.SuperWeapons.GetByKey(mdPoiType.SuperWeaponType);

            NuiManager.Instance.SendUpdate((_factory) =>
            {
                LabelProxy lbl = _factory.Create<LabelProxy>(Name + ".grpHeadline@lblHeadline");
                // The headline names the player who was hit; the impacts heading uses the
                // own-impacts text instead of the launch text.
                lbl.Text = Localization.TranslateFormat("SuperWeaponHit",_impactedPlayerName);
                lbl = _factory.Create<LabelProxy>(Name + "@lblHeadlineImpacts");
                lbl.Text = Localization.Translate("SuperWeaponOwnImpacts");
                lbl = _factory.Create<LabelProxy>(Name + ".lblLevel@lblTechLevel");
                lbl.Text = _level.ToString();
                lbl = _factory.Create<LabelProxy>(Name + ".lblDateTime@");
                lbl.Text = Frontend.UI.Util.Time.FormatDateTime(_impactTime);
                lbl = _factory.Create<LabelProxy>(Name + ".lblSuperWeaponName@");
                lbl.Text = Localization.DynamicTranslate(mdSW.Visuals.Name);
                lbl = _factory.Create<LabelProxy>(Name + ".lblSuperWeaponDescription@");
                lbl.Text = Localization.DynamicTranslate(mdPoiType.Visuals.Description);
                lbl = _factory.Create<LabelProxy>(Name + ".lblAttackerName@");
                lbl.Text = _attackerPlayerName;
                lbl = _factory.Create<LabelProxy>(Name + ".lblAttackerLevel@lblTechLevel");
                lbl.Text = _attackerPlayerLevel.ToString();
                lbl = _factory.Create<LabelProxy>(Name + ".lblAttackerAllianceName@");
                lbl.Text = _attackerAllianceName ?? "";

                SwitchProxy swt = _factory.Create<SwitchProxy>(Name + ".swtImpacts@");
                // The own-impacts title switch is set to 1 here, where OpenLaunch uses 0.
                swt.CurrentIndex = bHasOwnImpacts ? 1 : 0;
                swt = _factory.Create<SwitchProxy>(Name + ".OwnImpacts.swtName@");
                swt.CurrentIndex = 1;
                swt = _factory.Create<SwitchProxy>(Name + ".swtResourceLost@");
                // swt still refers to swtResourceLost here, so setting it to 1 below turns the
                // lost-resources block on.
                swt.CurrentIndex = 0;

                // Each lost amount hides its own row when it is zero. For example, grind 500 and
                // speedup 0 give swtResourceLost 1, grind visibility 0 (shown) and speedup
                // visibility 1 (hidden). The speedup label is still written with the formatted
                // zero.
                if (_resourceLostGrid > 0 || _resourceLostSpeedup > 0)
                {
                    swt.CurrentIndex = 1;
                    swt = _factory.Create<SwitchProxy>(Name + ".swtGrindLostVisibility@");
                    swt.CurrentIndex = (_resourceLostGrid > 0) ? 0 : 1;
                    lbl = _factory.Create<LabelProxy>(Name + ".lblGrind@lblText");
                    // Amounts are formatted with floor rounding, for both grind and speedup.
                    lbl.Text = Numbers.Format(_resourceLostGrid, Numbers.ERoundingMode.Floor);
                    swt = _factory.Create<SwitchProxy>(Name + ".swtSpeedupLostVisibility@");
                    swt.CurrentIndex = (_resourceLostSpeedup > 0) ? 0 : 1;
                    lbl = _factory.Create<LabelProxy>(Name + ".lblSpeedup@lblText");
                    lbl.Text = Numbers.Format(_resourceLostSpeedup, Numbers.ERoundingMode.Floor);
                }

				// The inner check repeats this condition, so it is always true inside the block.
				// Enemy and allied target switches are set to 0 here.
				if (bHasOwnImpacts)
                {
					swt = _factory.Create<SwitchProxy>(Name + ".swtEnemyTargets@");
					swt.CurrentIndex = 0;
					swt = _factory.Create<SwitchProxy>(Name + ".swtOwnTargets@");
					swt.CurrentIndex = bHasOwnImpacts ? 1 : 0;
					swt = _factory.Create<SwitchProxy>(Name + ".swtAlliedTargets@");
					swt.CurrentIndex = 0;

                    if (bHasOwnImpacts)
                    {
                        CreateImpactList(_factory,
                            Name + ".OwnImpacts.lstImpacts",
                            _ownImpactedBases, 0, _ownImpactedForts, 0, _ownImpactedPoiForts,
                            "IconSwpPlayerBase", "IconSwpPlayerCamp", "IconSwpPlayerFort", "IconSwpPlayerOutpost", "");
                    }
                }

                // Same final state as OpenLaunch: report loaded and existing.
                swt = _factory.Create<SwitchProxy>(Name + ".lgReport.LoadedGroup");
                swt.CurrentIndex = 1;
                swt = _factory.Create<SwitchProxy>(Name + ".swtReportExists");
                swt.CurrentIndex = 0;

            });

            Open(false);
        }

        public void Close()
        {
            // Removes the back-button registration made when opening, then closes the base window.
            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);

            Close(false);
        }

        void IBtnBackBehaviour.OnBtnBackPressed()
        {
            // The back button closes the window the same way the close button does.
            Close();
        }

        //-------------------------------------
        // Events
        //-------------------------------------

        private void OnButtonClicked(EventProperties _eventProperties)
        {
            // Clicks from controls not listed here are ignored.
            switch (_eventProperties.SourceName)
            {
            case "btnClose":
                {
                    Close();
                }
                break;
            case "btnPlayer":
                {
                    // Uses the attacker id stored by OpenHit or OpenLaunch; before either runs, it
                    // is the field's default value.
                    UI.OpenBaseInformationFromPlayer(m_AttackerPlayerId);
                }
                break;
            case "btnShare":
                {
                    Action<long> onChannelSelected = delegate(long _channelId)
                    {
                        // A channel id of zero or less sends nothing and leaves the window open.
                        if (_channelId > 0)
                        {
                            // A report that came from a message is copied into the chosen channel.
                            // A report opened by guid gets a new link message built from the guid
                            // and type.
                            if (m_MessageId > 0 && m_MessageChannelId > 0)
                            {
                                DataManager.GameStateCommand(
                                    delegate(AsyncCallback _callback)
                                    {
                                        DataManager.GameStateChannel.BeginCopyMessageToChannel(m_MessageId, m_MessageChannelId, _channelId, _callback, null);
                                    },
                                    delegate(IAsyncResult _result)
                                    {
                                        var error = (ESimulationErrorCode)DataManager.GameStateChannel.EndCopyMessageToChannel(_result);

                                        // Only the Fail code shows an error; other codes give no
                                        // feedback here.
                                        if (error == ESimulationErrorCode.Fail)
                                        {
                                            Application.Instance.MainUI.ShowFadingErrorText(
                                                Localization.Translate("SharedLinkErrorReportInvalid"),
                                                "CodeRed");
                                        }
                                    });
                            }
                            else
                            {
                                DataManager.GameStateCommand(
                                    delegate(AsyncCallback _callback)
                                    {
                                        DataManager.GameStateChannel.BeginCreateLinkMessageSuperWeaponReport(_channelId, m_ReportGuid, (byte)m_ReportType, _callback, null);
                                    },
                                    delegate(IAsyncResult _result)
                                    {
                                        var error = (ESimulationErrorCode)DataManager.GameStateChannel.EndCreateLinkMessageSuperWeaponReport(_result);

                                        // Only InvalidReportGuid shows an error in the link
                                        // branch.
                                        if (error == ESimulationErrorCode.InvalidReportGuid)
                                        {
                                            Application.Instance.MainUI.ShowFadingErrorText(
                                                Localization.Translate("SharedLinkErrorReportInvalid"),
                                                "CodeRed");
                                        }
                                    }
                                );
                            }

                            // The window closes right after the request is queued, not when it
                            // completes. Errors from the end callbacks are still shown through
                            // MainUI.
                            Close();
                        }
                    };

                    Application.Instance.Messenger.OpenChannelSelection(onChannelSelected);
                }
                break;

            case "btnGoto":
                {
                    // The window closes first, then the view switches to the region view if
                    // needed, and finally the stored coordinate is focused.
                    Close();
                    if (Application.Instance.CurrentViewType != EViewType.Region)
                    {
                        Application.Instance.SwitchToView(EViewType.Region);
                    }
                    Application.Instance.RegionView.FocusGridPosition(m_Coord);
                }
                break;
            }
        }

        private void CreateImpactList(
            ProxyFactory _factory, string _lstName,
            int _impactedBases, int _impactedCamps, int _impactedForts, int _impactedOutposts, int _impactedPoiForts,
            string _icnBases, string _icnCamps, string _icnForts, string _icnOutposts, string _icnPoiForts
            )
        {
            // One list row is added for each positive count, in a fixed order: bases, camps,
            // forts, outposts and then point-of-interest forts. A count of zero or less adds no
            // row, so all zeros leave an empty list.
            System.Collections.Generic.List<ListBoxChild> impactChildren = new System.Collections.Generic.List<ListBoxChild>();
            ListBoxProxy lstImpactList = _factory.Create<ListBoxProxy>(_lstName + "@");

            lstImpactList.Children = impactChildren;
            if (_impactedBases > 0)
            {
                // Each row uses the shared item template under a fixed name, which forms the path
                // for its icon and label. For example, forts 3 gives lstItemForts with the fort
                // icon and the count 3 formatted through the "x{0}" pattern.
                ListBoxChild item = new ListBoxChild("SuperWeaponNukeReportTargetListItem", "lstItemBases");
                impactChildren.Add(item);
                BitmapProxy img = _factory.Create<BitmapProxy>(_lstName + ".lstItemBases.imgIcon@");
                img.Texture = _icnBases;
                LabelProxy lbl = _factory.Create<LabelProxy>(_lstName + ".lstItemBases.lblText@");
                lbl.Text = Localization.TranslateFormat("x{0}", _impactedBases);
            }
            if (_impactedCamps > 0)
            {
                // Camp rows only appear for enemy impacts, because the own and allied callers pass
                // 0 for camps.
                ListBoxChild item = new ListBoxChild("SuperWeaponNukeReportTargetListItem", "lstItemCamps");
                impactChildren.Add(item);
                BitmapProxy img = _factory.Create<BitmapProxy>(_lstName + ".lstItemCamps.imgIcon@");
                img.Texture = _icnCamps;
                LabelProxy lbl = _factory.Create<LabelProxy>(_lstName + ".lstItemCamps.lblText@");
                lbl.Text = Localization.TranslateFormat("x{0}", _impactedCamps);
            }
            if (_impactedForts > 0)
            {
                ListBoxChild item = new ListBoxChild("SuperWeaponNukeReportTargetListItem", "lstItemForts");
                impactChildren.Add(item);
                BitmapProxy img = _factory.Create<BitmapProxy>(_lstName + ".lstItemForts.imgIcon@");
                img.Texture = _icnForts;
                LabelProxy lbl = _factory.Create<LabelProxy>(_lstName + ".lstItemForts.lblText@");
                lbl.Text = Localization.TranslateFormat("x{0}", _impactedForts);
            }
            if (_impactedOutposts > 0)
            {
                // Outpost rows, like camp rows, only come from the enemy impacts.
                ListBoxChild item = new ListBoxChild("SuperWeaponNukeReportTargetListItem", "lstItemOutposts");
                impactChildren.Add(item);
                BitmapProxy img = _factory.Create<BitmapProxy>(_lstName + ".lstItemOutposts.imgIcon@");
                img.Texture = _icnOutposts;
                LabelProxy lbl = _factory.Create<LabelProxy>(_lstName + ".lstItemOutposts.lblText@");
                lbl.Text = Localization.TranslateFormat("x{0}", _impactedOutposts);
            }
            if (_impactedPoiForts > 0)
            {
                // For own and allied lists the icon here is an empty name, while the enemy list
                // passes its own point-of-interest icon.
                ListBoxChild item = new ListBoxChild("SuperWeaponNukeReportTargetListItem", "lstItemPoiForts");
                impactChildren.Add(item);
                BitmapProxy img = _factory.Create<BitmapProxy>(_lstName + ".lstItemPoiForts.imgIcon@");
                img.Texture = _icnPoiForts;
                LabelProxy lbl = _factory.Create<LabelProxy>(_lstName + ".lstItemPoiForts.lblText@");
                lbl.Text = Localization.TranslateFormat("x{0}", _impactedPoiForts);
            }
        }

        /// <summary>
        /// No static state: nothing to clear on a version change.
        /// </summary>
        internal static void VersionChangeReset()
        {
        }
    }
}
