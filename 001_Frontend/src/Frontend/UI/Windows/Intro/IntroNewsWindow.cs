/*
 * Plays the intro story as a news broadcast and steers the intro screen's buttons. Open builds a
 * one-clip story event in memory with four teaser textures and four translated texts. It hands the
 * clip and texts to the inherited NewsWindow.Open and hides the intro artwork. As the player pages
 * through the messages, SetCurrentMessage reports each index, and on the last one it calls the
 * overridden Close, which only tells IntroUI that the story finished and does not close the
 * window. ShowFinishDownload and ShowStartGameButton flip UI switches, and the start-game button
 * closes the window and hands over to player creation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Frontend.Data;
using Frontend.Data.Story;
using Frontend.UI.Windows.News;
using GameStaticData;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Localization;

namespace Frontend.UI.Windows.Intro
{
  using JetBrains.Annotations;

  public class IntroNewsWindow : NewsWindow
  {
    public IntroNewsWindow([NotNull] IntroUI _ui)
      : base(_ui)
    {
    }

    public void Open()
    {
      // When the flag is set, the setup below is skipped in favour of Open_v1_3_4; the return
      // keeps the two paths from both running.
      if (Version.UseOldVersion)
      {
        Open_v1_3_4();
        return;
      }
      MDStoryEvent TutorialEvent = new MDStoryEvent();
      TutorialEvent.Id = 0;
      TutorialEvent.IdString = "StoryEvent_Intro";
      TutorialEvent.Priority = 2;
      TutorialEvent.OffsetDays = 0;
      TutorialEvent.RandomDelayDaysMin = 0;
      TutorialEvent.RandomDelayDaysMax = 0;
      TutorialEvent.DurationDays = 0.01f;
      TutorialEvent.IsPreStarted = false;
      TutorialEvent.EventStartedNotification = "";
      TutorialEvent.EventEndedNotification = "";
      // EventName and HeadlineText hold localization keys, not display text; the Translate call
      // further down replaces them, whereas each clip text is translated as soon as it is added.
      TutorialEvent.EventName = "StoryEventClient_IntroName";
      MDNewsClip newsClip = new MDNewsClip();
      newsClip.Id = 1;
      newsClip.OffsetHours = 0;
      newsClip.NewsRoom = ENewsroom.KBL;
      newsClip.NewsAnchor = ENewsAnchor.ThomasPHalfman;
      newsClip.HeadlineText = "StoryEventClient_IntroKBLHead";
      newsClip.Visuals = new MDNewsClipVisuals();
      newsClip.Visuals.NewsClipTeaserImageTextures = new MDCollection<NewsClipTeaserImageTexture>();
      // The teaser textures use Ids 0..3, the same Ids as the four texts below; Ids 2 and 3 point
      // at the same texture.
      newsClip.Visuals.NewsClipTeaserImageTextures.Add(
        new NewsClipTeaserImageTexture { Id = 0, Texture = "textures_preload/news/bgr_kbl_news_map_anarchy" });
      newsClip.Visuals.NewsClipTeaserImageTextures.Add(
        new NewsClipTeaserImageTexture { Id = 1, Texture = "textures_preload/news/bgr_kbl_news_general_bates" });
      newsClip.Visuals.NewsClipTeaserImageTextures.Add(
        new NewsClipTeaserImageTexture { Id = 2, Texture = "textures_preload/news/bgr_kbl_news_general_connor" });
      newsClip.Visuals.NewsClipTeaserImageTextures.Add(
        new NewsClipTeaserImageTexture { Id = 3, Texture = "textures_preload/news/bgr_kbl_news_general_connor" });
      newsClip.NewsClipTexts = new MDCollection<MDNewsClipText>();
      // The strings translated here are the same ones later passed to Open, through the Select
      // over NewsClipTexts.
      newsClip.NewsClipTexts.Add(
        new MDNewsClipText { Id = 0, Text = Localization.Translate("StoryEventClient_Intro_KBLClip1Text1") });
      newsClip.NewsClipTexts.Add(
        new MDNewsClipText { Id = 1, Text = Localization.Translate("StoryEventClient_Intro_KBLClip1Text2") });
      newsClip.NewsClipTexts.Add(
        new MDNewsClipText { Id = 2, Text = Localization.Translate("StoryEventClient_Intro_KBLClip1Text3") });
      newsClip.NewsClipTexts.Add(
        new MDNewsClipText { Id = 3, Text = Localization.Translate("StoryEventClient_Intro_KBLClip1Text4") });


      TutorialEvent.NewsClips.Add(newsClip);

      Data.Story.StoryEvent storyEvent = new Data.Story.StoryEvent(TutorialEvent, 0, 0);
      // Maps each key stored on the event and clip to its translated string; only the two keys set
      // above as EventName and HeadlineText are supplied.
      storyEvent.Translate(new Dictionary<string, string>
      {
        { "StoryEventClient_IntroName", Localization.Translate("StoryEventClient_IntroName") },
        { "StoryEventClient_IntroKBLHead", Localization.Translate("StoryEventClient_IntroKBLHead") },
      });

      // First() relies on the single clip added above; LINQ's First throws
      // InvalidOperationException on an empty sequence.
      NewsClip clip = storyEvent.NewsClips.First();

      // Passes the clip together with the four translated texts in the order they were added, Id 0
      // to 3.
      Open(clip, newsClip.NewsClipTexts.Select(c => c.Text).ToList(), true);

      // Sent after Open, so this close-switch state follows the window's own setup.
      NuiManager.Instance.SendUpdate(
        _factory => _factory.Create<SwitchProxy>(Name + "@swtClose").CurrentIndex = 1);

      ((IntroUI)UI).IntroWindow.HideArtWork();
    }

    /// <summary>
    /// Does not call base.Close: reaching the last message only notifies IntroUI and leaves the
    /// window on screen; the window is actually closed through base.Close when btnStartGame is
    /// clicked.
    /// </summary>
    public override void Close()
    {
      ((IntroUI)UI).IntroStoryFinished();
    }

    public void ShowFinishDownload()
    {
      if (Version.UseOldVersion)
      {
        ShowFinishDownload_v1_3_4();
        return;
      }
      NuiManager.Instance.SendUpdate(
        _factory =>
      {
        // Index 1 of swtDownload and index 2 of swtNextMessageOrEnd mark the download as done;
        // ShowStartGameButton later moves these to 0 and 3.
        _factory.Create<SwitchProxy>(Name + "@swtDownload").CurrentIndex = 1;
        _factory.Create<SwitchProxy>(Name + "@swtNextMessageOrEnd").CurrentIndex = 2;
      });
    }

    public void ShowStartGameButton()
    {
      if (Version.UseOldVersion)
      {
        ShowStartGame_v1_3_4();
        return;
      }
      NuiManager.Instance.SendUpdate(
        _factory =>
      {
        // Resets the download switch to 0, moves swtNextMessageOrEnd to 3 and swtLoadingBar to 2,
        // which is the state once the start-game button can be used.
        _factory.Create<SwitchProxy>(Name + "@swtDownload").CurrentIndex = 0;
        _factory.Create<SwitchProxy>(Name + "@swtNextMessageOrEnd").CurrentIndex = 3;
        _factory.Create<SwitchProxy>(Name + "@swtLoadingBar").CurrentIndex = 2;
      });
    }

    protected override void SetCurrentMessage(int _iIndex)
    {
      // The base call runs first, so the tracking report and any Close below happen after the
      // message at this index has been set.
      base.SetCurrentMessage(_iIndex);

      // Track the tutorial progress; clips visited are tracked as 0..n
      UserTracking.ReportIntroStory(_iIndex);

      // Reaching the last index ends the story: with four entries in m_aMessages, index 3 calls
      // the overridden Close, which invokes IntroStoryFinished while the window stays visible.
      if (_iIndex == m_aMessages.Count - 1)
      {
        Close();
      }
    }

    protected override void OnButtonClicked(EventProperties _eventProperties)
    {
      // Only btnStartGame is handled here; every other button falls through to NewsWindow's
      // handling.
      if (_eventProperties.SourceName == "btnStartGame")
      {
        // Close "Intro News" window
        base.Close();
        // Show artwork
        ((IntroUI)UI).IntroWindow.ShowArtWork();

        ((IntroUI)UI).View.ClearNewsRoom();
        ((IntroUI)UI).StartPlayerCreation();
        // Returning here means the base handler never sees btnStartGame.
        return;
      }

      base.OnButtonClicked(_eventProperties);
    }

    /// <summary>
    /// Builds and opens the same one-clip intro event as Open, then sends the same close-switch
    /// update and hides the artwork; Open calls it when Version.UseOldVersion is set.
    /// </summary>
    public void Open_v1_3_4()
    {
      MDStoryEvent TutorialEvent = new MDStoryEvent();
      TutorialEvent.Id = 0;
      TutorialEvent.IdString = "StoryEvent_Intro";
      TutorialEvent.Priority = 2;
      TutorialEvent.OffsetDays = 0;
      TutorialEvent.RandomDelayDaysMin = 0;
      TutorialEvent.RandomDelayDaysMax = 0;
      TutorialEvent.DurationDays = 0.01f;
      TutorialEvent.IsPreStarted = false;
      TutorialEvent.EventStartedNotification = "";
      TutorialEvent.EventEndedNotification = "";
      TutorialEvent.EventName = "StoryEventClient_IntroName";
      MDNewsClip newsClip = new MDNewsClip();
      newsClip.Id = 1;
      newsClip.OffsetHours = 0;
      newsClip.NewsRoom = ENewsroom.KBL;
      newsClip.NewsAnchor = ENewsAnchor.ThomasPHalfman;
      newsClip.HeadlineText = "StoryEventClient_IntroKBLHead";
      newsClip.Visuals = new MDNewsClipVisuals();
      newsClip.Visuals.NewsClipTeaserImageTextures = new MDCollection<NewsClipTeaserImageTexture>();
      newsClip.Visuals.NewsClipTeaserImageTextures.Add(
        new NewsClipTeaserImageTexture { Id = 0, Texture = "textures_preload/news/bgr_kbl_news_map_anarchy" });
      newsClip.Visuals.NewsClipTeaserImageTextures.Add(
        new NewsClipTeaserImageTexture { Id = 1, Texture = "textures_preload/news/bgr_kbl_news_general_bates" });
      newsClip.Visuals.NewsClipTeaserImageTextures.Add(
        new NewsClipTeaserImageTexture { Id = 2, Texture = "textures_preload/news/bgr_kbl_news_general_connor" });
      newsClip.Visuals.NewsClipTeaserImageTextures.Add(
        new NewsClipTeaserImageTexture { Id = 3, Texture = "textures_preload/news/bgr_kbl_news_general_connor" });
      newsClip.NewsClipTexts = new MDCollection<MDNewsClipText>();
      newsClip.NewsClipTexts.Add(
        new MDNewsClipText { Id = 0, Text = Localization.Translate("StoryEventClient_Intro_KBLClip1Text1") });
      newsClip.NewsClipTexts.Add(
        new MDNewsClipText { Id = 1, Text = Localization.Translate("StoryEventClient_Intro_KBLClip1Text2") });
      newsClip.NewsClipTexts.Add(
        new MDNewsClipText { Id = 2, Text = Localization.Translate("StoryEventClient_Intro_KBLClip1Text3") });
      newsClip.NewsClipTexts.Add(
        new MDNewsClipText { Id = 3, Text = Localization.Translate("StoryEventClient_Intro_KBLClip1Text4") });

      TutorialEvent.NewsClips.Add(newsClip);
      Data.Story.StoryEvent storyEvent = new Data.Story.StoryEvent(TutorialEvent, 0, 0);
      storyEvent.Translate(new Dictionary<string, string>
      {
        { "StoryEventClient_IntroName", Localization.Translate("StoryEventClient_IntroName") },
        { "StoryEventClient_IntroKBLHead", Localization.Translate("StoryEventClient_IntroKBLHead") },
      });
      NewsClip clip = storyEvent.NewsClips.First();
      Open(clip, newsClip.NewsClipTexts.Select(c => c.Text).ToList(), true);
      NuiManager.Instance.SendUpdate(
      _factory => _factory.Create<SwitchProxy>(Name + "@swtClose").CurrentIndex = 1);
      ((IntroUI)UI).IntroWindow.HideArtWork();
    }

    /// <summary>
    /// Sets the same switch indexes as ShowFinishDownload: download 1, next-or-end 2.
    /// </summary>
    public void ShowFinishDownload_v1_3_4()
    {
      NuiManager.Instance.SendUpdate(
        _factory =>
        {
          _factory.Create<SwitchProxy>(Name + "@swtDownload").CurrentIndex = 1;
          _factory.Create<SwitchProxy>(Name + "@swtNextMessageOrEnd").CurrentIndex = 2;
        });
    }

    /// <summary>
    /// Sets the same switch indexes as ShowStartGameButton: download 0, next-or-end 3, loading bar
    /// 2.
    /// </summary>
    public void ShowStartGame_v1_3_4()
    {
      NuiManager.Instance.SendUpdate(
        _factory =>
        {
          _factory.Create<SwitchProxy>(Name + "@swtDownload").CurrentIndex = 0;
          _factory.Create<SwitchProxy>(Name + "@swtNextMessageOrEnd").CurrentIndex = 3;
          _factory.Create<SwitchProxy>(Name + "@swtLoadingBar").CurrentIndex = 2;
        });
    }

    /// <summary>
    /// No static state: nothing to clear on a version change.
    /// </summary>
    internal static void VersionChangeReset()
    {
    }
  }
}
