/*
 * Runs a guide popup that walks the player through one achievement step's instruction texts, one
 * text per click. It switches the guide character art, fills the {OWN_PLAYER_NAME} and {POI}
 * placeholders, and after the last text either collects the reward through AchievementController
 * or closes. Open subscribes to view changes and registers the window as a data provider with the
 * controller. CloseFinally undoes both. Closing after a reward has two stages: Close only sets a
 * flag, and OnNextFrame calls CloseFinally after a further second, unless Open for a new step
 * resets the flag first. Visibility follows the current view, and a show asked for during the
 * Intro view is held back until a valid view appears.
 */
using System;
using System.Linq;

using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;

using SyraLin.Localization;

using Frontend.Achievements;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.UI.Util;
using Frontend.View.Region.VisEntities;

using GameStaticData;

namespace Frontend.UI.Windows.Achievements
{
    public class AchievementGuideWindow : Window<MainUI> , Frontend.Achievements.StepConditions.IAchievementDataProviderUIWindowOpen
    {
        #region fields & properties

        /// <summary>
        /// Set when a show was asked for during the Intro view. OnViewChanged shows the window at
        /// the next valid view and clears the flag, and CloseFinally also clears it.
        /// </summary>
        private bool m_bShowRequested;

        /// <summary>
        /// Seconds after each Open during which clicks and Close are ignored. OnNextFrame counts it
        /// down, and Open resets it to 1.
        /// </summary>
        private float m_fCloseTimer = 1.0f;
        /// <summary>
        /// Delay between Close and CloseFinally. It only counts down while m_bAwaitingNewGuide is
        /// set. Open resets both, so a new step that arrives within that second keeps the window
        /// open.
        /// </summary>
        private float m_fWaitForNextGuideTime = 1.0f;

        /// <summary>
        /// Step currently shown. Open compares against it, so calling Open again with the same step
        /// does nothing.
        /// </summary>
        private AchievementStep m_AchievementStep = null;
        private GameStaticData.EAchievement m_CurrentAchievement;
        /// <summary>
        /// Whether finishing the last instruction collects the achievement reward.
        /// UpdateInformation decides whether an earlier true value is kept.
        /// </summary>
        private bool m_bCollectReward;
        private bool m_bAwaitingNewGuide;
        private string m_sCurrentInstructionText = "";
        /// <summary>
        /// Index of the next instruction text to read. GetNextInstruction advances it, so it is
        /// already 1 after Open has shown the first text.
        /// </summary>
        private short m_iInstructionIndex;
        /// <summary>
        /// Guide character currently shown. Write it through CurrentCharacter so that a change
        /// plays the re-show animation.
        /// </summary>
        private MDInstructionText.EGuideCharacter m_bCurrentGuideCharacter;

        #endregion // fields & properties

        /// <summary>
        /// Loads the guide layout on the GuideWindow layer and sends every control click to
        /// OnButtonClicked.
        /// </summary>
        public AchievementGuideWindow(MainUI _ui) :
            base(_ui, "GUI/Achievements/AchievementGuideWindow.raw.nui", EWindowLayer.GuideWindow, "", true)
        {
            // add event clicked event handler for controls
            EventHandlers[Magma.NUI.Events.EventType.ControlClicked] = OnButtonClicked;
        }

        /// <summary>
        /// Registers the same layout file with the preload tracker that the constructor loads.
        /// </summary>
        public static void PreloadElements(SyraLin.Util.PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/Achievements/AchievementGuideWindow.raw.nui");
        }

        #region methods

        public override void OnUIUpdateTick()
        {

        }

        /// <summary>
        /// Counts both timers down by the frame delta. For example, at about 0.0167 s per frame,
        /// clicks are accepted roughly 60 frames after Open, and a Close takes about another 60
        /// frames to reach CloseFinally.
        /// </summary>
        public override void OnNextFrame(float _deltaTime)
        {
            // Each timer stops decreasing once it passes zero, so it ends just below zero rather
            // than drifting further.
            if (m_fCloseTimer >= 0.0f)
            {
                m_fCloseTimer -= _deltaTime;
            }

            if (m_bAwaitingNewGuide && m_fWaitForNextGuideTime >= 0.0f)
            {
                m_fWaitForNextGuideTime -= _deltaTime;
            }

            // The wait timer only drops while m_bAwaitingNewGuide is set, so this is reached only
            // after Close has started the delay.
            if (m_fWaitForNextGuideTime <= 0.0f)
            {
                CloseFinally();
            }

            base.OnNextFrame(_deltaTime);
        }

        /// <summary>
        /// Shows a step's first instruction. A step equal to the current one is ignored. If the
        /// window is closed, it subscribes and registers. If it is already open, it plays the
        /// re-show animation instead.
        /// </summary>
        public void Open(AchievementStep _step, bool _bCollectReward)
        {
            if (_step != m_AchievementStep)
            {
                // Subscribing only while closed keeps OnViewChanged from being added twice.
                // CloseFinally removes it again.
                if (!IsOpen)
                {
                    Application.Instance.ViewChanged += OnViewChanged;
                    AchievementController.Instance.RegisterDataProvider(this);
                    AchievementController.Instance.UpdateCurrentAchievement();
                }
                else
                {
                    PlayReShowAnimation();
                }

                // The achievement id is left to UpdateInformation, which compares the previous one
                // with the step's id to decide whether a pending reward flag is kept.
                m_AchievementStep = _step;
                // Restarts at the first instruction. If the step has no instruction texts,
                // GetNextInstruction yields an empty text and the Mentor character.
                m_iInstructionIndex = 0;
                m_sCurrentInstructionText = "";
                MDInstructionText.EGuideCharacter charKind;
                GetNextInstruction(out m_sCurrentInstructionText, out charKind);
                CurrentCharacter = charKind;
                UpdateInformation(_step, _bCollectReward);

                // In the Intro view the window is hidden and the show is deferred to
                // OnViewChanged. In the Base view the selected entity is cleared.
                if (Application.Instance.CurrentViewType == View.EViewType.Intro)
                {
                    Hide();
                    m_bShowRequested = true;
                }
                else if (Application.Instance.CurrentViewType == View.EViewType.Base)
                {
                    Application.Instance.BaseView.SelectedEntity = null;
                }
                
                // Resetting the timers and the wait flag cancels any pending close from the
                // previous step and blocks clicks for one second.
                m_fCloseTimer = 1.0f;
                m_fWaitForNextGuideTime = 1.0f;
                m_bAwaitingNewGuide = false;
                Open(false);
                Application.Instance.MainUI.MainWindow.UpdateMessengerButtonVisibility();
            }
        }

        /// <summary>
        /// Starts the one-second delayed close. Within the first second after Open the call is
        /// ignored, and while a close is already pending it has no further effect.
        /// </summary>
        public void Close()
        {
            if (m_fCloseTimer <= 0.0)
            {
                if (!m_bAwaitingNewGuide)
                {
                    m_bAwaitingNewGuide = true;
                }
            }
        }

        /// <summary>
        /// Undoes what Open set up (the provider registration and the view subscription), drops any
        /// deferred show, and closes the window. Only after that does it ask the controller to
        /// refresh the current achievement and notify it of the close.
        /// </summary>
        public void CloseFinally()
        {
            AchievementController.Instance.DeregisterDataProvider(this);

            Application.Instance.ViewChanged -= OnViewChanged;
            m_bShowRequested = false;
            Close(false);
            Application.Instance.MainUI.MainWindow.UpdateMessengerButtonVisibility();

            AchievementController.Instance.UpdateCurrentAchievement();
            AchievementController.Instance.AchievementGuideWindowClosed();
        }

        /// <summary>
        /// During Intro this only records the request. OnViewChanged shows the window later.
        /// </summary>
        public void Show()
        {
            if (Application.Instance.CurrentViewType == View.EViewType.Intro)
            {
                m_bShowRequested = true;
            }
            else
            {
                Show(false, false);
                Application.Instance.MainUI.MainWindow.UpdateMessengerButtonVisibility();
            }
        }

        public void Hide()
        {
            Hide(false);
            Application.Instance.MainUI.MainWindow.UpdateMessengerButtonVisibility();
        }

        /// <summary>
        /// Reads the text and character at m_iInstructionIndex and advances the index. For example,
        /// with 3 texts, Open reads index 0, two clicks read 1 and 2, and the third click gets
        /// false, an empty text and Mentor.
        /// </summary>
        private bool GetNextInstruction(out string _sInstruction, out MDInstructionText.EGuideCharacter _eGuideCharacter)
        {
            if (m_iInstructionIndex < m_AchievementStep.MDStep.Visuals.InstructionTexts.Count)
            {
                MDInstructionText _mdInstructionText = m_AchievementStep.MDStep.Visuals.InstructionTexts.GetByIndex(m_iInstructionIndex++);

                _sInstruction = _mdInstructionText.Instruction;
                _eGuideCharacter = _mdInstructionText.Character;

                return true;
            }

            _sInstruction = "";
            _eGuideCharacter = MDInstructionText.EGuideCharacter.Mentor;
            return false;
        }

        /// <summary>
        /// True while unread texts remain. SetText uses it so that the reward switch appears only
        /// on the last instruction.
        /// </summary>
        private bool HasNextInstruction()
        {
            return m_iInstructionIndex < m_AchievementStep.MDStep.Visuals.InstructionTexts.Count;
        }

        /// <summary>
        /// The setter plays the re-show animation only when the character actually changes.
        /// Assigning the same value does nothing.
        /// </summary>
        public MDInstructionText.EGuideCharacter CurrentCharacter
        {
            get
            {
                return m_bCurrentGuideCharacter;
            }
            set
            {
                if (value == m_bCurrentGuideCharacter)
                {
                    return;
                }

                PlayReShowAnimation();

                m_bCurrentGuideCharacter = value;
            }
        }

        /// <summary>
        /// Sets the character art, settles the reward flag, fills the placeholders in the
        /// translated instruction, and sends the text to the labels.
        /// </summary>
        private void UpdateInformation(AchievementStep _step, bool _bCollectReward)
        {
            NuiManager.Instance.SendUpdate(
                (factory) =>
                {
                    SwitchProxy swtGuideNemesis = factory.Create<SwitchProxy>(Name + ".swtGuideNemesis@");
                    // For Nemesis, index 1 of swtGuideNemesis is selected and swtCharacter is left
                    // untouched. For other characters, index 0 is selected and swtCharacter takes
                    // the enum's integer value.
                    if (CurrentCharacter == MDInstructionText.EGuideCharacter.Nemesis)
                    {
                        swtGuideNemesis.CurrentIndex = 1;
                        return;
                    }

                    swtGuideNemesis.CurrentIndex = 0;

                    SwitchProxy swtCharacter = factory.Create<SwitchProxy>(Name + ".swtCharacter@");
                    swtCharacter.CurrentIndex = (int)CurrentCharacter;
                }
            );

            // For the same achievement a true flag is never cleared here. For a new achievement
            // the flag is replaced. Example: A1 with true, then A1 with false, stays true. Then A2
            // with false gives false.
            if (m_CurrentAchievement == _step.Achievement.AchievementId)
            {
                if (!m_bCollectReward)
                {
                    m_bCollectReward = _bCollectReward;
                }
            }
            else
            {
                m_bCollectReward = _bCollectReward;
            }

            m_CurrentAchievement = _step.Achievement.AchievementId;

            m_AchievementStep = _step;

            string sStepInstruction = Localization.DynamicTranslate(m_sCurrentInstructionText);

            // The player's name is wrapped in GuideHilight colour tags.
            if (sStepInstruction.Contains("{OWN_PLAYER_NAME}"))
            {
                sStepInstruction = sStepInstruction.Replace("{OWN_PLAYER_NAME}", String.Format("{0}{1}{2}", "[c=GuideHilight]", DataManager.OwnPlayer.Name, "[/c]"));
            }

            // First a synchronous search runs, and only its first result is used. If it finds
            // nothing, an async search runs, and its callback replaces {POI} and calls SetText
            // again. If a result is found but has no cell, the placeholder stays.
            if (sStepInstruction.Contains("{POI}"))
            {
                Tuple<int, int[]> _regionObjectIds = DataManager.OwnPlayer.FindNpcOnRegion(-1, 1, EAvmRegionObjectType.POI, 0, 30, 0, EResourceType.None, false, ERegionObjectCheckDirection.Any);

                if (_regionObjectIds.Item2.Length > 0)
                {
                    string _sPOIName;
                    if (GetPOIName(new SyraLin.Math.IntVector2(_regionObjectIds.Item2[0]), out _sPOIName))
                    {
                        sStepInstruction = sStepInstruction.Replace("{POI}", String.Format("{0}{1}{2}", "[c=GuideHilight]", _sPOIName, "[/c]"));
                    }
                }
                else
                {
                    DataManager.OwnPlayer.FindNpcOnRegionAsync(-1, 1, EAvmRegionObjectType.POI, 0, 30, 0, EResourceType.None, false, ERegionObjectCheckDirection.Any,
                        (asyncResult) =>
                        {
                            if (asyncResult.Item2.Length > 0)
                            {
                                string _sPOIName;
                                if (GetPOIName(new SyraLin.Math.IntVector2(asyncResult.Item2[0]), out _sPOIName))
                                {
                                    sStepInstruction = sStepInstruction.Replace("{POI}", String.Format("{0}{1}{2}", "[c=GuideHilight]", _sPOIName, "[/c]"));
                                    SetText(sStepInstruction);
                                }
                            }
                        }
                    );
                }
            }
            // Sends the text right away. In the async case it still contains the literal {POI}
            // until the callback sends the replaced text.
            SetText(sStepInstruction);
        }

        /// <summary>
        /// The reward switch shows index 1 only when a reward is pending and no instructions
        /// remain. The reward amount and icon are filled whenever a reward is pending and a step is
        /// set, even before the last instruction.
        /// </summary>
        private void SetText(string sStepInstruction)
        {
            NuiManager.Instance.SendUpdate(
                (factory) =>
                {                    
                    LabelProxy lblInstruction = factory.Create<LabelProxy>(Name + "@lblInstruction");
                    lblInstruction.Text = sStepInstruction;

                    SwitchProxy swtShowReward = factory.Create<SwitchProxy>(Name + "@swtShowReward");
                    swtShowReward.CurrentIndex = m_bCollectReward && !HasNextInstruction() ? 1 : 0;

                    
                    if (m_bCollectReward && m_AchievementStep != null)
                    {
                        MDAchievement _mdAchievement = MDMain.Instance.Achievements.GetByKey(m_AchievementStep.Achievement.AchievementId);

                        lblInstruction = factory.Create<LabelProxy>(Name + "@swtShowReward.lblRewardAmount.lblText");
                        lblInstruction.Text = Numbers.Format((int)_mdAchievement.Reward.Amount);

                        BitmapProxy imgIcon = factory.Create<BitmapProxy>(Name + "@swtShowReward.lblRewardAmount.imgIcon");
                        imgIcon.Texture = GetTexture(_mdAchievement.Reward.Id);
                    }
                }
            );
        }

        /// <summary>
        /// Looks up the region-view cell at the coordinate and returns false without a name if
        /// there is none. Otherwise it takes the translated display name of the cell's entity as a
        /// VisPOI.
        /// </summary>
        private bool GetPOIName(SyraLin.Math.IntVector2 _poiCoord, out string _sPOIName)
        {
            _sPOIName = "";
            View.Region.Cell _POICell = Application.Instance.RegionView.GetCellAtGridPosition(_poiCoord);

            if (_POICell != null)
            {
                VisPOI _visPOI = _POICell.VisEntity as VisPOI;

                _sPOIName = Localization.DynamicTranslate(_visPOI.DisplayName);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Maps a reward resource type to an icon texture id. Premium and any type not listed use
        /// IconCurrency.
        /// </summary>
        private string GetTexture(EResourceType _eResourceType)
        {
            String sTextureID = "IconCurrency";

            switch (_eResourceType)
            {
                case EResourceType.GrindResource:
                    sTextureID = "IconGrindingResource";
                    break;
                case EResourceType.ProgressResource:
                    sTextureID = "IconProgressionResource";
                    break;
                case EResourceType.SpeedupResource:
                    sTextureID = "IconSpeedUpResource";
                    break;
                case EResourceType.Premium:
                    sTextureID = "IconCurrency";
                    break;
                case EResourceType.Coolant:
                    sTextureID = "IconResCoolant";
                    break;
                case EResourceType.XP:
                    sTextureID = "IconResXp";
                    break;
                default:
                    break;
            }

            return sTextureID;
        }

        /// <summary>
        /// Reacts to any control click once the one-second open timer has run out. It shows the
        /// next instruction, or at the end either collects the reward or closes immediately.
        /// </summary>
        private void OnButtonClicked(EventProperties _eventProperties)
        {
            if (m_fCloseTimer <= 0.0)
            {
                MDInstructionText.EGuideCharacter charKind;

                if (GetNextInstruction(out m_sCurrentInstructionText, out charKind))
                {
                    CurrentCharacter = charKind;
                    UpdateInformation(m_AchievementStep, m_bCollectReward);
                }
                else
                {
                    if (m_bCollectReward)
                    {
                        bool bIncreasePower = false;
                        EResourceType eResourceType = EResourceType.Premium;
                        int iCount = 0;

                        if (m_AchievementStep != null)
                        {
                            MDAchievement _mdAchievement = MDMain.Instance.Achievements.GetByKey(m_AchievementStep.Achievement.AchievementId);

                            eResourceType = _mdAchievement.Reward.Id;

                            // Caps the count passed to the effects at 50. A reward of 120 gives
                            // 50, and a reward of 30 gives 30.
                            iCount = Math.Min((int)_mdAchievement.Reward.Amount, 50);


                            // XP rewards also pass an action to the collect effect that plays the
                            // add-power effect with the same capped count.
                            if (_mdAchievement.Reward.Id == EResourceType.XP)
                            {
                                bIncreasePower = true;
                            }
                        }

                        Action _action = null;
                        if (bIncreasePower)
                        {
                            _action = () =>
                            {
                                Application.Instance.MainUI.MainWindow.PowerLevelContainer.TryPlayAddPowerEffect(iCount);
                            };
                        }

                        UI.PlayResourceCollectEffect2D(eResourceType, "avmGuide", "AchievementGuideWindow.lblRewardAmount.imgIcon", iCount, _action);

                        // Starts the delayed close and clears the flag before the request. If
                        // collection fails, the flag is restored and the reward switch is shown
                        // again. In either case the controller then checks for the next guided
                        // achievement.
                        Close();

                        m_bCollectReward = false;
                        
                        AchievementController.Instance.CollectAchievementReward(m_AchievementStep.Achievement.AchievementId,
                            (bool result) =>
                            {
                                if (!result)
                                {
                                    m_bCollectReward = true;
                                    NuiManager.Instance.SendUpdate((factory) =>
                                        {
                                            SwitchProxy swtShowReward = factory.Create<SwitchProxy>(Name + ".swtShowReward@");
                                            swtShowReward.CurrentIndex = 1;
                                        }
                                    );
                                }

                                AchievementController.Instance.CheckStartNextAvailableGuidedAchievement();
                            }
                        );
                    }
                    else
                    {
                        // Without a reward there is no one-second delay: the window closes at
                        // once.
                        CloseFinally();
                    }
                } 
            }            
        }

        /// <summary>
        /// Restarts the mentor and bubble animations at the Custom0Begin track.
        /// </summary>
        private void PlayReShowAnimation()
        {
            NuiManager.Instance.SendUpdate((factory) =>
                {
                    AnimationProxy aniMentor = factory.Create<AnimationProxy>(Name + "@aniMentor");
                    aniMentor.CurrentState = new AnimationProxy.State { StartTrack = EAnimationTrack.None, NextTrack = EAnimationTrack.Custom0Begin };

                    AnimationProxy aniBubble = factory.Create<AnimationProxy>(Name + "@aniBubble");
                    aniBubble.CurrentState = new AnimationProxy.State { StartTrack = EAnimationTrack.None, NextTrack = EAnimationTrack.Custom0Begin };
                }
            );
        }

        #endregion // methods

        /// <summary>
        /// Intro and News are never valid. Combat is valid only when a guided achievement is
        /// active, its data allows the guide in combat, and the combat is not a replay. Every other
        /// view is valid.
        /// </summary>
        private bool IsValidView()
        {
            bool isValid = true;

            switch (Application.Instance.CurrentViewType)
            {
                case View.EViewType.Intro:
                    isValid = false;
                    break;
                case View.EViewType.News:
                    isValid = false;
                    break;
                case View.EViewType.Combat:
                    AchievementController _achievementController = AchievementController.Instance;
                    if (_achievementController.CurrentActiveAchievement == null || _achievementController.CurrentActiveAchievement.MDGAvm.ShowGuideWindowInCombat == false
                        || Application.Instance.CombatView.CombatMode == View.ECombatMode.Replay)
                    {
                        isValid = false;
                    }
                    break;
            }

            return isValid;
        }

        #region EventHandlers

        /// <summary>
        /// A pending show is fulfilled and cleared only in a valid view. In an invalid view the
        /// window hides but the request is kept. Without a request, visibility simply follows the
        /// view.
        /// </summary>
        private void OnViewChanged(object sender, EventArgs e)
        {
            bool _bIsValidView = IsValidView();

            if (m_bShowRequested)
            {
                if (_bIsValidView)
                {
                    m_bShowRequested = false;
                    Show();
                }
                else
                {
                    Hide();
                }
            }
            else if (_bIsValidView)
            {
                Show();
            }
            else
            {
                Hide();
            }
        }

        #endregion // EventHandlers
        /// <summary>
        /// Returns a condition naming the achievement guide window. This window is a registered
        /// provider with AchievementController only from Open until CloseFinally.
        /// </summary>
        GameStaticData.MDGuidedAchievementStepConditionUIWindowOpen Frontend.Achievements.StepConditions.IAchievementDataProviderUIWindowOpen.GetUIWindowOpen()
        {
            return new GameStaticData.MDGuidedAchievementStepConditionUIWindowOpen
            {
                UIWindow = GameStaticData.MDGuidedAchievementStepConditionUIWindowOpen.EUIWindow.AchievementGuideWindow
            };
        }
    }
}
