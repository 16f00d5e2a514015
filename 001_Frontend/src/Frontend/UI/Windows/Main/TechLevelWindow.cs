/*
 * Shows a popup with the player's headquarters level and the tech power still needed to reach the
 * next level, or a separate view once the maximum tech level is reached. Open fills the content,
 * starts the progress animation, subscribes to player changes, and registers the window with the
 * achievement and back-button controllers and the input handlers. Close undoes each of these
 * registrations. UpdateWindow rewrites the labels through one proxy update and runs on open, on
 * every UI tick and on each player change. Releasing a touch or mouse button over the power-needed
 * group shows a tooltip with the power gained within the current level.
 */
using System;
using System.Linq;
using Frontend.Achievements;
using Frontend.Achievements.StepConditions;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.Helper;
using GameState;
using GameStaticData;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Localization;
using SyraLin.Math;
using SyraLin.Util;

namespace Frontend.UI.Windows.Main
{
  public class TechLevelWindow : Window<MainUI>, IAchievementDataProviderUIWindowOpen, IBtnBackBehaviour
  {
    #region Constructor

    /// <summary>
    /// Uses the same layout path that PreloadElements registers, so the template loaded ahead of
    /// time is the one opened here, on the Popup2 layer.
    /// </summary>
    public TechLevelWindow(MainUI _mainUI)
      : base(_mainUI, "GUI/Main/TechLevelWindow.raw.nui", EWindowLayer.Popup2)
    {
    }
    #endregion

    public static void PreloadElements(PreloadTracker _tracker)
    {
      // Adds the layout to the preload tracker so it can be loaded before the first Open.
      AddTemplate(_tracker, "GUI/Main/TechLevelWindow.raw.nui");
    }

    public void Open()
    {
      UpdateWindow();

      NuiManager.Instance.SendUpdate(
        delegate(ProxyFactory _factory)
        {
          AnimationProxy lTechLevelProgressAnimationProxy = _factory.Create<AnimationProxy>(Name + "@aniTechLevelProgress");
          // Each Open replays the progress animation from its Custom0Begin track to its Custom0End
          // track.
          lTechLevelProgressAnimationProxy.CurrentState = new AnimationProxy.State()
            {
              StartTrack = EAnimationTrack.Custom0Begin,
              NextTrack = EAnimationTrack.Custom0End
            };
        });

      // Subscribes only when a player exists; Close unsubscribes under the same check.
      if (DataManager.OwnPlayer != null)
      {
        DataManager.OwnPlayer.OnChange += OnPlayerChanged;
      }

      Open(false);

      // The current achievement is recomputed after registering here and again after deregistering
      // in Close, so the open state of this window is reflected both ways.
      AchievementController.Instance.RegisterDataProvider(this);
      AchievementController.Instance.UpdateCurrentAchievement();

      // Handlers are assigned rather than added, so repeated opens don't stack them; Close sets
      // them back to null.
      EventHandlers[EventType.ControlClicked] = OnButtonClicked;
      EventHandlers[EventType.TouchEnd] = OnInputDeviceUp;
      EventHandlers[EventType.MouseButtonUp] = OnInputDeviceUp;

      BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);
    }

    public void Close()
    {
      if (DataManager.OwnPlayer != null)
      {
        DataManager.OwnPlayer.OnChange -= OnPlayerChanged;
      }

      Close(false);

      AchievementController.Instance.DeregisterDataProvider(this);
      AchievementController.Instance.UpdateCurrentAchievement();

      EventHandlers[EventType.ControlClicked] = null;
      EventHandlers[EventType.TouchEnd] = null;
      EventHandlers[EventType.MouseButtonUp] = null;

      BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
    }

    public override void OnUIUpdateTick()
    {
      base.OnUIUpdateTick();
      // Refreshes on every tick as well as on player changes, so the labels follow values that
      // change without a change event.
      UpdateWindow();
    }

    private void UpdateWindow()
    {
      NuiManager.Instance.SendUpdate(
        delegate(ProxyFactory factory)
        {
          // The player is read when the update is applied; if there is none, nothing in the window
          // is changed.
          IPlayer lPlayer = DataManager.OwnPlayer;
          if (lPlayer != null)
          {
            {
              int iHQLevel = lPlayer.GetMainBase().GetHeadquartersLevel();
              int iMaxTechLevel = lPlayer.GetMaxTechLevel();

              LabelProxy lHeaderLabel = factory.Create<LabelProxy>(Name + "@winPopup.lblTitle");

              lHeaderLabel.Text = Localization.TranslateFormat("HQLevelX", iHQLevel);

              string lsMainText = "";

              //selection
              SwitchProxy lLevelSwitch = factory.Create<SwitchProxy>(string.Format("{0}@swtMaxLevelReached", Name));

              // Switch index 0 shows the progress view and index 1 shows the max-level view.
              if (iHQLevel < iMaxTechLevel)
              {
                lLevelSwitch.CurrentIndex = 0;

                LabelProxy lblProgressToX = factory.Create<LabelProxy>(Name + "@lblProgressToX");
                LabelProxy lblTechLevelProgress = factory.Create<LabelProxy>(Name + "@lblTechLevelProgress");
                LabelProxy lbCurrentLevel = factory.Create<LabelProxy>(Name + "@lbCurrentLevel");
                LabelProxy lbNextLevel = factory.Create<LabelProxy>(Name + "@lbNextLevel");
                LabelProxy lblPercentCompleted = factory.Create<LabelProxy>(Name + "@lblPercentCompleted");
                SliderProxy lTechLevelProgressBar = factory.Create<SliderProxy>(Name + "@sldBar");

                MDPlayerTechLevel currentLevel = MDMain.Instance.PlayerTechLevels.FirstOrDefault(techLevel => techLevel.Id == iHQLevel);
                // Min caps the looked-up id at the maximum, but inside this branch iHQLevel is
                // below the maximum, so the id is iHQLevel + 1.
                MDPlayerTechLevel nextLevel = MDMain.Instance.PlayerTechLevels.FirstOrDefault(techLevel => techLevel.Id == Math.Min(iHQLevel + 1, iMaxTechLevel));

                lbCurrentLevel.Text = iHQLevel.ToString();

                Int64 levelTechPowerNeeded = nextLevel.TechPowerNeeded - currentLevel.TechPowerNeeded;
                // Progress is measured within the current level and clamped to 0..1. For example,
                // with thresholds of 1000 and 1500 and 1200 tech power, the needed amount is 500,
                // lfValue is 0.4, the bar shows 40 and the label reads "200 / 500".
                double lfValue = MathTools.Clamp((float)(lPlayer.TechPower - currentLevel.TechPowerNeeded) / (float)levelTechPowerNeeded, 0f, 1f);
                // Once the player holds enough power for the next level but the HQ is not upgraded
                // yet, the label says the level is unlocked instead of showing progress.
                if (lfValue >= 1d)
                {
                  lblProgressToX.Text = Localization.TranslateFormat("UnlockedHQLevelX", iHQLevel +1);
                }
                else
                {
                  lblProgressToX.Text = Localization.TranslateFormat("ProgressToHQLevelX", iHQLevel + 1);
                }
                lTechLevelProgressBar.Value = (int)(100d * lfValue);

                lblPercentCompleted.Text = string.Format("{0} / {1}", Frontend.UI.Util.Numbers.Format(lPlayer.TechPower - currentLevel.TechPowerNeeded, Frontend.UI.Util.Numbers.ERoundingMode.Floor), Frontend.UI.Util.Numbers.Format(levelTechPowerNeeded, Frontend.UI.Util.Numbers.ERoundingMode.Floor));

                if((currentLevel != null) && (nextLevel != null))
                {
                  // Remaining power is the next threshold minus current power, floored at zero. In
                  // the example above, 1500 - 1200 gives 300.
                  lblTechLevelProgress.Text = Frontend.UI.Util.Numbers.Format(Math.Max(0L, nextLevel.TechPowerNeeded - lPlayer.TechPower), Frontend.UI.Util.Numbers.ERoundingMode.Floor);
                  lbNextLevel.Text = (iHQLevel + 1).ToString();
                }
                lsMainText = Localization.TranslateFormat("TechLevelInfoWindowDescription", iHQLevel + 1);
              }
              else
              {
                lLevelSwitch.CurrentIndex = 1;

                LabelProxy lMaxLevel = factory.Create<LabelProxy>(string.Format("{0}@lblMaxLevel", Name));
                lMaxLevel.Text = iMaxTechLevel + "";
                // The translation key is the English text itself, formatted with the maximum
                // level.
                lsMainText = Localization.TranslateFormat("Max hq level reached", iMaxTechLevel);
              }

              LabelProxy lblDescription = factory.Create<LabelProxy>(Name + "@lblDescription");
              lblDescription.Text = lsMainText;
            }
          }
        });
    }

    private void OnPlayerChanged(SyraLin.Network.ChangeReason reason)
    {
      UpdateWindow();
    }

    #region IBtnBackBehaviour

    void IBtnBackBehaviour.OnBtnBackPressed()
    {
      // The back button closes the window the same way the close button does.
      Close();
    }

    #endregion

    #region Private Methods

    private void OnButtonClicked(EventProperties _eventProperties)
    {
      switch (_eventProperties.SourceName)
      {
        // Only btnClose is handled; clicks from any other control are ignored.
        case "btnClose":
          Close();
          break;
      }
    }

    private void OnInputDeviceUp(EventProperties _eventProperties)
    {
      // Only releases whose source path lies under the power-needed group open the tooltip.
      if (_eventProperties.SourcePath.Contains(".grpPowerNeeded"))
      {
        IPlayer lPlayer = DataManager.OwnPlayer;

        MouseEventData mouseEventData = (MouseEventData)_eventProperties.Data;
        // The tooltip takes coordinates relative to the viewport centre, so half the viewport size
        // is subtracted from the pointer position.
        float lfX = mouseEventData.X - Application.Instance.ViewportWidth / 2f;
        float lfY = mouseEventData.Y - Application.Instance.ViewportHeight / 2f;

        int iTechLevel = lPlayer.GetMainBase().PlayerHqLevel;
        MDPlayerTechLevel currentLevel = MDMain.Instance.PlayerTechLevels.FirstOrDefault(techLevel => techLevel.Id == iTechLevel);
        MDPlayerTechLevel nextLevel = MDMain.Instance.PlayerTechLevels.FirstOrDefault(techLevel => techLevel.Id == Math.Min(iTechLevel + 1, lPlayer.GetMaxTechLevel()));

        // Builds the same "gained / needed" text as the percent label in UpdateWindow, using the
        // level read from PlayerHqLevel.
        string lsDescription = string.Format("{0} / {1}", Frontend.UI.Util.Numbers.Format((DataManager.OwnPlayer.TechPower - currentLevel.TechPowerNeeded), Frontend.UI.Util.Numbers.ERoundingMode.Floor), Frontend.UI.Util.Numbers.Format((nextLevel.TechPowerNeeded) - currentLevel.TechPowerNeeded, Frontend.UI.Util.Numbers.ERoundingMode.Floor));

        Application.Instance.MainUI.OpenBasicToolTip(EBasicToolTipType.Description,
          lfX, lfY,
          Localization.Translate("Total Power gained this level:"), lsDescription,
          EBasicToolTipPosition.Top);
      }
    }
    #endregion

    #region IAchievementDataProviderUIWindowOpen

    GameStaticData.MDGuidedAchievementStepConditionUIWindowOpen IAchievementDataProviderUIWindowOpen.GetUIWindowOpen()
    {
      // While registered, this window reports itself to achievement step conditions as the open
      // TechLevelWindow.
      return new GameStaticData.MDGuidedAchievementStepConditionUIWindowOpen()
      {
        UIWindow = GameStaticData.MDGuidedAchievementStepConditionUIWindowOpen.EUIWindow.TechLevelWindow
      };
    }

    #endregion
  }
}
