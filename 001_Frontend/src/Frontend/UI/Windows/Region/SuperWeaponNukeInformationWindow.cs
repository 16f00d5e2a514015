/*
 * Shows information about an incoming nuke on the region map. The impact time and description are
 * filled in at once, while the target's level and the attacking player and alliance come from an
 * asynchronous game-state request. Open registers the back-button behaviour, sends the request,
 * shows the loading state and opens the window; OnGetTargetInfo later fills the attacker fields
 * and switches the title and loading group to their loaded state. Clicking the attacker or
 * alliance button closes the window and opens the matching information window, using the id stored
 * in that button's tag.
 */
using Frontend.Data;
using Frontend.Helper;
using Frontend.UI.Util;
using Frontend.View.Region.VisEntities;
using GameStateServer;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Localization;
using SyraLin.Util;
using GameStaticData;
using ButtonEventData = Magma.NUI.Events.ButtonEventData;

namespace Frontend.UI.Windows.Region
{
    public class SuperWeaponNukeInformationWindow : Window<RegionUI>, IBtnBackBehaviour
    {
        //----------------------------------------------------------------------
        public SuperWeaponNukeInformationWindow(RegionUI _regionUI)
            : base(_regionUI, "GUI/Region/SuperWeaponNukeInformationWindow.raw.nui",
                EWindowLayer.InformationWindow)
        {
            EventHandlers[Magma.NUI.Events.EventType.ControlClicked] = OnButtonClicked;
        }

        public static void PreloadElements(PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/Region/SuperWeaponNukeInformationWindow.raw.nui");
        }


        //----------------------------------------------------------------------
        public void Open(VisSuperWeaponNukeSide _visEntity)
        {
            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);

            // Asks for the target info of this entity's Id as a POI target; the completion
            // callback ends the call and hands the result to OnGetTargetInfo, which fills the
            // remaining fields.
            DataManager.GameStateCommand(
                (rs) => DataManager.GameStateChannel.BeginGetRegionTargetInfo(_visEntity.Id,
                    (int)SimulationShared.Combat.CombatSetup.ETargetType.POI, rs, null),
                (async) =>
                {
                    RegiontargetInfoResult result
                        = DataManager.GameStateChannel.EndGetRegionTargetInfo(async);

                    OnGetTargetInfo(result);
                });


            // The description comes from the static nuke POI type data, not from the server
            // response.
            MDPointOfInterestTypeData mdNuke = MDMain.Instance.PointOfInterestTypes
                .GetByKey(EPointOfInterestType.Nuke);

            Magma.NUI.NuiManager.Instance.SendUpdate((_factory) =>
            {
                // Index 0 on the title, loading group and alliance switch is the state shown until
                // the response arrives; OnGetTargetInfo sets the first two to 1, and the alliance
                // switch to 1 only when an alliance exists.
                SwitchProxy switchProxy = _factory.Create<SwitchProxy>(
                    Name + ".lgTitle@");
                switchProxy.CurrentIndex = 0;

                switchProxy = _factory.Create<SwitchProxy>(
                    Name + "@loadingGroup");
                switchProxy.CurrentIndex = 0;

                switchProxy = _factory.Create<SwitchProxy>(
                    Name + "@swtAttackerAlliance");
                switchProxy.CurrentIndex = 0;

                LabelProxy labelProxy = _factory.Create<LabelProxy>(
                    Name + ".lblImpact@");
                // ImpactStep is a simulation step, converted to a date-time by DataManager before
                // formatting.
                labelProxy.Text = Time.FormatDateTime(
                    DataManager.GetDateTimeFromStep(_visEntity.ImpactStep));

                labelProxy = _factory.Create<LabelProxy>(
                    Name + ".lblDescription@");
                labelProxy.Text = Localization.DynamicTranslate(
                    mdNuke.Visuals.Description);
            });

            Open();
        }

        /// <summary>
        /// Used by every exit path in this class: it deregisters from the back-button controller
        /// before calling the base Close(false).
        /// </summary>
        public void Close()
        {
            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);

            Close(false);
        }


        //----------------------------------------------------------------------
        void IBtnBackBehaviour.OnBtnBackPressed()
        {
            Close();
        }

        private void OnButtonClicked(EventProperties _eventProperties)
        {
            switch (_eventProperties.SourceName)
            {
                case "btnAttacker":
                    {
                        // The window closes before the tag is parsed, so an unparsable tag leaves
                        // it closed with nothing else opened.
                        Close();

                        ButtonEventData data
                            = (ButtonEventData)_eventProperties.Data;

                        int playerId;
                        if (int.TryParse(data.Tag, out playerId) == false)
                            break;

                        Application.Instance.RegionView.UI
                            .OpenBaseInformationFromPlayer(playerId);
                    }
                    break;

                case "btnAttackerAlliance":
                    {
                        Close();

                        ButtonEventData data
                            = (ButtonEventData)_eventProperties.Data;

                        int allianceId;
                        if (int.TryParse(data.Tag, out allianceId) == false)
                            break;

                        // The alliance id comes from the tag set in OnGetTargetInfo, which is
                        // written only when the owner's alliance id is above 0.
                        Application.Instance.MainUI.OpenAllianceInformationWindow(allianceId);
                    }
                    break;

                case "btnClose":
                    {
                        Close();
                    }
                    break;

                default:
                    break;
            }
        }

        private void OnGetTargetInfo(RegiontargetInfoResult _result)
        {
            Magma.NUI.NuiManager.Instance.SendUpdate((_factory) =>
            {
                LabelProxy labelProxy = _factory.Create<LabelProxy>(
                    Name + ".lblLevelLabel@lblTechLevel");
                labelProxy.Text = _result.Level.ToString();

                ButtonProxy buttonProxy = _factory.Create<ButtonProxy>(
                    Name + ".btnAttacker@");
                // The player id is stored as a string tag and parsed back in OnButtonClicked when
                // btnAttacker is clicked.
                buttonProxy.Tag = _result.OwnerPlayerId.ToString();

                labelProxy = _factory.Create<LabelProxy>(
                    Name + ".lblAttackerName@");
                // A null name is shown as empty text.
                labelProxy.Text = _result.OwnerPlayerName ?? "";

                labelProxy = _factory.Create<LabelProxy>(
                    Name + ".lblAttackerLevel@lblTechLevel");
                labelProxy.Text = _result.OwnerLevel.ToString();


                // An OwnerAllianceId of 0 or less means no alliance: the alliance switch stays at
                // 0 and the alliance button tag and name are left unset.
                if (_result.OwnerAllianceId > 0)
                {
                    SwitchProxy switchProxy = _factory.Create<SwitchProxy>(
                        Name + "@swtAttackerAlliance");
                    switchProxy.CurrentIndex = 1;

                    buttonProxy = _factory.Create<ButtonProxy>(
                        Name + ".btnAttackerAlliance@");
                    buttonProxy.Tag = _result.OwnerAllianceId.ToString();

                    labelProxy = _factory.Create<LabelProxy>(
                        Name + ".lblAttackerAllianceName@");
                    labelProxy.Text = _result.OwnerAllianceName ?? "";
                }


                // Switched last, in the same update that fills the fields, to replace the loading
                // state with the loaded content.
                SwitchProxy switchProxy1 = _factory.Create<SwitchProxy>(
                    Name + "@loadingGroup");
                switchProxy1.CurrentIndex = 1;

                SwitchProxy switchProxy2 = _factory.Create<SwitchProxy>(
                    Name + ".lgTitle@");
                switchProxy2.CurrentIndex = 1;
            });
        }
    }
}
