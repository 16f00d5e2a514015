/*
 * Runs a popup that shows details of one achievement or, through the second Open overload, a
 * caller-supplied entry with a title, text, icon, kind and expiry state. Opening by achievement
 * registers the window with BtnBackController, and Close deregisters it, so the back button and
 * btnClose both end in Close. Version.UseOldVersion chooses between two layout builders and two
 * click handlers. The newer path can also link out to the achievements screen of Google Play Games
 * or Game Center when the player's primary identity is that platform and the achievement has an id
 * there.
 */
using SyraLin.Identity;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Localization;
using SimulationShared;
using System;
using Frontend.Achievements;
using Frontend.Data;
using Frontend.Helper;
using Frontend.UI.Util;
using GameStaticData;

using IdentityType = SyraLin.Identity.IdentityType;

namespace Frontend.UI.Windows.Achievements
{
    public class AchievementInfoWindow : Window<MainUI>, IBtnBackBehaviour
    {
        /// <summary>
        /// Loads the information layout on the Popup1 layer and sends control clicks to
        /// OnControlClicked.
        /// </summary>
        public AchievementInfoWindow(MainUI _mainUI)
            : base(_mainUI, "GUI/Achievements/AchievementInformationWindow.raw.nui", EWindowLayer.Popup1, "", true)
        {
            // Add event clicked event handler for controls
            EventHandlers[Magma.NUI.Events.EventType.ControlClicked] = OnControlClicked;
        }

        public static void PreloadElements(SyraLin.Util.PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/Achievements/AchievementInformationWindow.raw.nui");
        }

        #region methods

        /// <summary>
        /// Registers for the back button first, then stores the achievement and its state. The
        /// layout is sent before the window opens.
        /// </summary>
        public void Open(GameStaticData.EAchievement _eAchievement, EAchievementState _eState)
        {
            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);

            Achievement = _eAchievement;
            AvmState = _eState;
            UpdateLayout();
            Open(false);
        }

        /// <summary>
        /// Deregisters from the back button so that BtnBackController no longer calls this window,
        /// then closes.
        /// </summary>
        public void Close()
        {
            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);

            Close(true);
        }

        /// <summary>
        /// Key used by both layout builders to look up MDAchievement and MDGuidedAchievement.
        /// </summary>
        private GameStaticData.EAchievement Achievement { get; set; }

        private EAchievementState AvmState
        {
            set
            {
                m_eAvmState = value;
            }
        }
        private EAchievementState m_eAvmState;

        #endregion // methods

        /// <summary>
        /// The newer layout always selects the achievement kind (0) and daily state 0, then fills
        /// the title, description and icon. The linked-mission switch is 0 by default, 1 for a
        /// Google Play Games identity with a GooglePlayGamesId, and 2 for a Game Center identity
        /// with an AppleGameCenterId.
        /// </summary>
        private void UpdateLayout()
        {
            if (Version.UseOldVersion)
            {
                UpdateLayoutOld();
            }
            else
            {
                MDAchievement _mdAchievement = MDMain.Instance.Achievements.GetByKey(Achievement);
                MDGuidedAchievement _mdGuide = MDMain.Instance.GuidedAchievements.GetByKey(Achievement);
                NuiManager.Instance.SendUpdate(
                    (factory) =>
                    {
                        SwitchProxy swtKind = factory.Create<SwitchProxy>(Name + ".swtKind@");
                        swtKind.CurrentIndex = 0;

                        SwitchProxy swtDailyMissionState = factory.Create<SwitchProxy>(Name + ".swtDailyMissionState@");
                        swtDailyMissionState.CurrentIndex = 0;

                        
                        LabelProxy lblAchievementTitle = factory.Create<LabelProxy>(Name + "@lblAchievementTitle");
                        lblAchievementTitle.Text = Localization.DynamicTranslate(_mdAchievement.Visuals.DisplayName);

                        lblAchievementTitle = factory.Create<LabelProxy>(Name + "@lblLongDescription");
                        lblAchievementTitle.Text = Localization.DynamicTranslate(_mdAchievement.Visuals.DescriptionLong);

                        BitmapProxy bmpIcon = factory.Create<BitmapProxy>(Name + "@bmpIcon");
                        bmpIcon.Texture = _mdAchievement.Visuals.Icon;

                        SwitchProxy swtLinkedMission = factory.Create<SwitchProxy>(Name + "@swtLinkedMission");
                        swtLinkedMission.CurrentIndex = 0;

                        if (IdentityControl.PrimaryIdentityType == IdentityType.GooglePlayGames && _mdAchievement.GooglePlayGamesId != null)
                        {
                            swtLinkedMission.CurrentIndex = 1;
                        }
                        else if (IdentityControl.PrimaryIdentityType == IdentityType.iosGameCenter && _mdAchievement.AppleGameCenterId != null)
                        {
                            swtLinkedMission.CurrentIndex = 2;
                        }
                    }
                );
            }
        }

        /// <summary>
        /// The older layout splits on whether a guided entry exists. Guided achievements select
        /// swtAvmType 0, and swtAvmGuideRunning is 0 only when this achievement is the controller's
        /// current active one. Other achievements select 1 with an icon group.
        /// </summary>
        private void UpdateLayoutOld()
        {
            NuiManager.Instance.SendUpdate(
                (factory) =>
                {
                    MDAchievement _mdAchievement = MDMain.Instance.Achievements.GetByKey(Achievement);
                    MDGuidedAchievement _mdGuide = MDMain.Instance.GuidedAchievements.GetByKey(Achievement);
                    String label = Localization.DynamicTranslate(_mdAchievement.Visuals.DisplayName);
                    LabelProxy lblAchievementTitle = factory.Create<LabelProxy>(Name + "@lblAchievementTitle");
                    lblAchievementTitle.Text = label;
                    LabelProxy lblLongDescription = factory.Create<LabelProxy>(Name + ".lblLongDescription@");
                    lblLongDescription.Text = Localization.DynamicTranslate(_mdAchievement.Visuals.DescriptionLong);
                    SwitchProxy swtAvmType = factory.Create<SwitchProxy>(Name + ".swtAvmType@");
                    if (_mdGuide != null)
                    {
                        LabelProxy lblAvmType = factory.Create<LabelProxy>(Name + ".grpGuidedAvm@lblAvmType");
                        swtAvmType.CurrentIndex = 0;

                        SwitchProxy swtAvmGuideRunning = factory.Create<SwitchProxy>(Name + "@swtAvmGuideRunning");
                        swtAvmGuideRunning.CurrentIndex = AchievementController.Instance.CurrentActiveAchievement != null && AchievementController.Instance.CurrentActiveAchievement.AchievementId == _mdAchievement.Id ? 0 : 1;
                    }
                    else
                    {
                        LabelProxy lblAvmType = factory.Create<LabelProxy>(Name + ".grpAvm@lblAvmType");
                        swtAvmType.CurrentIndex = 1;

                        SwitchProxy swtAvmIconType = factory.Create<SwitchProxy>(Name + ".grpAvm@swtAvmIconType");
                        // Each icon type selects the switch child of the same group name. Unlisted
                        // types leave the switch unchanged.
                        switch (_mdAchievement.Visuals.IconType)
                        {
                            case EAchievementIconType.Icon:
                                swtAvmIconType.SetCurrentIndexByChildName("grpIcon");
                                break;
                            case EAchievementIconType.SquadAir:
                                swtAvmIconType.SetCurrentIndexByChildName("grpSquadAir");
                                break;
                            case EAchievementIconType.SquadStruct:
                                swtAvmIconType.SetCurrentIndexByChildName("grpSquadStruct");
                                break;
                            case EAchievementIconType.SquadVeh:
                                swtAvmIconType.SetCurrentIndexByChildName("grpSquadVeh");
                                break;
                            case EAchievementIconType.SquadInf:
                                swtAvmIconType.SetCurrentIndexByChildName("grpSquadInf");
                                break;
                            case EAchievementIconType.Units:
                                swtAvmIconType.SetCurrentIndexByChildName("grpUnits");
                                break;
                            case EAchievementIconType.Structures:
                                swtAvmIconType.SetCurrentIndexByChildName("grpStructures");
                                break;
                            default:
                                break;
                        }
                        BitmapProxy imgAvmIcon = factory.Create<BitmapProxy>(Name + "@imgAvmIcon");
                        imgAvmIcon.Texture = _mdAchievement.Visuals.Icon;
                    }
                }
            );
        }

        

        /// <summary>
        /// Open the daily mission info window with a title, text
        /// </summary>
        /// <param name="_sTitle">The title</param>
        /// <param name="_sText">The text</param>
        /// <param name="_fExpirationSeconds">If greater than 0 the time left label is set, if less than 0 the expired date label is set</param>
        public void Open(string _sTitle, string _sText, double _fExpirationSeconds, string _sTexture, EKind _eKind, DateTime? _expiredDateUTC)
        {
            // The window opens before the update is sent. Kind maps Achievement to 0 and
            // DailyMission to 1, both recover kinds share 2, and any other kind leaves the switch
            // unchanged.
            Open(false);

            NuiManager.Instance.SendUpdate((factory) =>
                {
                    BitmapProxy bmpIcon = factory.Create<BitmapProxy>(Name + "@bmpIcon");
                    bmpIcon.Texture = _sTexture;

                    SwitchProxy swtKind = factory.Create<SwitchProxy>(Name + ".swtKind@");
                    switch (_eKind)
                    {
                        case EKind.Achievement:
                            swtKind.CurrentIndex = 0;
                            break;
                        case EKind.DailyMission:
                            swtKind.CurrentIndex = 1;
                            break;
                        case EKind.RecoverResource:
                        case EKind.RecoverMission:
                            swtKind.CurrentIndex = 2;
                            break;
                    }

                    LabelProxy lblAchievementTitle = factory.Create<LabelProxy>(Name + "@lblAchievementTitle");
                    lblAchievementTitle.Text = _sTitle;
                    LabelProxy lblLongDescription = factory.Create<LabelProxy>(Name + "@lblLongDescription");
                    lblLongDescription.Text = _sText;

                    SwitchProxy swtDailyMissionState = factory.Create<SwitchProxy>(Name + ".swtDailyMissionState@");
                    // Positive seconds select state 2 with a time-left label; 3600, for example,
                    // is formatted through FormatSeconds. Zero selects state 0. Negative values
                    // select state 1.
                    if (_fExpirationSeconds > 0)
                    {
                        swtDailyMissionState.CurrentIndex = 2;

                        LabelProxy lblTimeLeft = factory.Create<LabelProxy>(Name + "@lblTimeLeft");
                        lblTimeLeft.Text = Localization.TranslateFormat("Daily_TimeLeft", new Object[] { Frontend.UI.Util.Time.FormatSeconds(_fExpirationSeconds) });
                    }
                    else if (_fExpirationSeconds == 0)
                    {
                        swtDailyMissionState.CurrentIndex = 0;
                    }
                    else
                    {
                        swtDailyMissionState.CurrentIndex = 1;
                        // The expired date label is filled, converted to local time, only when a
                        // UTC date was given. Otherwise it keeps its previous text.
                        if (_expiredDateUTC != null)
                        {
                            LabelProxy lblDailyMissionExpiredDate = factory.Create<LabelProxy>(Name + "@lblDailyMissionExpiredDate");
                            lblDailyMissionExpiredDate.Text = Frontend.UI.Util.Time.FormatDateTimeShort(_expiredDateUTC.Value.ToLocalTime());
                        }
                    }
                }
            );
        }

        #region interface IBtnBackBehaviour

        /// <summary>
        /// Goes through Close so that the back-button registration is removed as well.
        /// </summary>
        void IBtnBackBehaviour.OnBtnBackPressed()
        {
            Close();
        }

        #endregion // interface IBtnBackBehaviour

        #region EventHandlers

        /// <summary>
        /// Both platform buttons share one path, and anonymous players get no reaction. A logged-in
        /// provider that implements IAchievementsProvider shows its own achievements screen. A
        /// missing or logged-out provider closes this window and launches the external login for
        /// the primary identity type.
        /// </summary>
        private void OnControlClicked(EventProperties _eventProperties)
        {
            if (Version.UseOldVersion)
            {
                OnControlClickedOld(_eventProperties);
            }
            else
            {
                switch (_eventProperties.SourceName)
                {
                    case "btnClose":
                        Close();
                        break;
                    case "btnGooglePlus":
                    case "btniosGameCenter":
                        if (IdentityControl.PrimaryIdentityType != IdentityType.Anonymous)
                        {
                            IIdentityProvider socialProvider = IdentityManager.GetProvider(IdentityControl.PrimaryIdentityType);
                            if (socialProvider != null && socialProvider.Status == Status.LoggedIn)
                            {
                                IAchievementsProvider socialProvAchievements = socialProvider as IAchievementsProvider;
                                if (socialProvAchievements != null)
                                {
                                    socialProvAchievements.Show();
                                }
                            }
                            else
                            {
                                Close();
                                Frontend.Data.AccountLinking.LaunchExternalProviderLoginApplication(IdentityControl.PrimaryIdentityType);
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// The older layout handles only btnClose.
        /// </summary>
        private void OnControlClickedOld(EventProperties _eventProperties)
        {
            switch (_eventProperties.SourceName)
            {
                case "btnClose":
                    Close();
                    break;
            }
        }

        #endregion // EventHandlers
    }
}
