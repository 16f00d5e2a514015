/*
 * Drives the intro loading screen, which has a message label, a build label, an overall progress
 * bar, a download progress bar and an artwork animation. Callers push target fractions through
 * SetProgress. OnNextFrame then moves the shown values toward those targets each frame and sends
 * them as slider values from 0 to 100. Open resets all four progress fields to zero before showing
 * the window, so each opening starts both bars empty.
 */
using Frontend.UI.Windows;
using Frontend.UI.Windows.Intro;
using Magma.NUI;
using Magma.NUI.Proxy;
using SyraLin.Util;
using System;

namespace Frontend.UI.Windows.Intro
{
  public class IntroWindow : Window<IntroUI>
  {
    /// <summary>
    /// True while the last download value given to SetProgress was above zero; it gates both the
    /// download bar animation and the progress label.
    /// </summary>
    private bool m_bShowDownload;
    /// <summary>
    /// Each bar keeps a shown value (Current) and a target (Next), both fractions where 1 fills the
    /// bar.
    /// </summary>
    private float m_CurrentDownloadProgress;
    private float m_NextDownloadProgress;
    private float m_CurrentOverallProgress;
    private float m_NextOverallProgress;

    public IntroWindow(IntroUI _introUI)
      : base(_introUI, "GUI/Intro/IntroWindow.raw.nui", EWindowLayer.MainUI, "", true)
    {
    }

    public static void PreloadElements(PreloadTracker _tracker)
    {
      Window<IntroUI>.AddTemplate(_tracker, "GUI/Intro/IntroWindow.raw.nui", false);
    }

    public void Open(string _message)
    {
      NuiManager.Instance.SendUpdate(factory =>
      {
        factory.Create<LabelProxy>(this.Name + "@lblMessage").Text = _message;
        factory.Create<LabelProxy>(this.Name + "@lblVersion").Text = Version.Build.ToString();
      });
      this.m_CurrentDownloadProgress = 0.0f;
      this.m_NextDownloadProgress = 0.0f;
      this.m_CurrentOverallProgress = 0.0f;
      this.m_NextOverallProgress = 0.0f;
      this.Open(false);
    }

    public void Close()
    {
      this.Close(true);
    }

    public override void OnNextFrame(float _deltaTime)
    {
      base.OnNextFrame(_deltaTime);
      // Overall progress rises at 0.25 per second; at 60 fps a step is about 0.004, so going from
      // 0 to 1 takes four seconds. A lower target is not animated but snapped to at once.
      float overallStep = 0.25f * _deltaTime;
      if (this.m_CurrentOverallProgress < this.m_NextOverallProgress)
      {
        this.m_CurrentOverallProgress = Math.Min(this.m_CurrentOverallProgress + overallStep, this.m_NextOverallProgress);
        NuiManager.Instance.SendUpdate(factory => this.SetOverallProgresBar(factory, this.m_CurrentOverallProgress));
      }
      else if (this.m_CurrentOverallProgress > this.m_NextOverallProgress)
      {
        this.m_CurrentOverallProgress = this.m_NextOverallProgress;
        NuiManager.Instance.SendUpdate(factory => this.SetOverallProgresBar(factory, this.m_CurrentOverallProgress));
      }
      // The download bar moves only while shown. Math.Min also pulls Current down to Next when
      // Current is above it, and an update is sent every frame even when nothing changed.
      if (!this.m_bShowDownload)
        return;
      float downloadStep = 0.25f * _deltaTime;
      this.m_CurrentDownloadProgress = Math.Min(this.m_CurrentDownloadProgress + downloadStep, this.m_NextDownloadProgress);
      NuiManager.Instance.SendUpdate(factory => this.SetDownloadProgresBar(factory, this.m_CurrentDownloadProgress));
    }

    public void HideArtWork()
    {
      // Starts the artwork animation from no track into Custom0Begin; ShowArtWork plays from
      // Custom0Begin to Custom0End.
      NuiManager.Instance.SendUpdate(_factory => _factory.Create<AnimationProxy>(Name + ".ani@").CurrentState = new AnimationProxy.State
      {
        StartTrack = EAnimationTrack.None,
        NextTrack = EAnimationTrack.Custom0Begin
      });
    }

    public void ShowArtWork()
    {
      NuiManager.Instance.SendUpdate(_factory => _factory.Create<AnimationProxy>(Name + ".ani@").CurrentState = new AnimationProxy.State
      {
        StartTrack = EAnimationTrack.Custom0Begin,
        NextTrack = EAnimationTrack.Custom0End
      });
    }

    public void SetProgress(float _overall, float _download, string _downloadMessage)
    {
      this.m_bShowDownload = _download > 0.0f;
      this.m_NextOverallProgress = _overall;
      // A download value below the shown one restarts the bar from 0 only once the animation has
      // caught up (Current equals Next). For example, Current = Next = 0.8 and a new value of 0.1
      // gives Current 0 and Next 0.1. While the bar is still animating, the lower value is dropped
      // and the old target kept.
      if (_download < this.m_CurrentDownloadProgress)
      {
        if (this.m_CurrentDownloadProgress == this.m_NextDownloadProgress)
        {
          this.m_CurrentDownloadProgress = 0.0f;
          this.m_NextDownloadProgress = _download;
        }
      }
      else
        this.m_NextDownloadProgress = _download;
      NuiManager.Instance.SendUpdate(factory =>
      {
        factory.Create<SwitchProxy>(this.Name + ".swtProgressBar1@").CurrentIndex = this.m_bShowDownload ? 1 : 0;
        if (!this.m_bShowDownload)
          return;
        // A null message writes an empty string to the label.
        factory.Create<LabelProxy>(this.Name + "@lblProgress").Text = _downloadMessage ?? "";
      });
    }

    public void SetOverallProgresBar(ProxyFactory _factory, float _value)
    {
      // Converts the fraction to a slider percent, truncating: 0.456 gives 45.
      _factory.Create<SliderProxy>(this.Name + "@sldProgressBar2").Value = (int)(_value * 100f);
    }

    public void SetDownloadProgresBar(ProxyFactory _factory, float _value)
    {
      _factory.Create<SliderProxy>(this.Name + "@sldProgressBar1").Value = (int)(_value * 100f);
    }

    public void SetMessage(string _message)
    {
      NuiManager.Instance.SendUpdate(factory =>
      {
        // A null or empty message leaves the current label text unchanged rather than blanking it.
        if (string.IsNullOrEmpty(_message))
          return;
        factory.Create<LabelProxy>(this.Name + "@lblMessage").Text = _message;
      });
    }
  }
}
