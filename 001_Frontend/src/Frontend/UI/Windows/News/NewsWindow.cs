/*
 * Plays a news clip as a series of text messages with a typewriter effect. Opening stores the
 * localized messages and the clip, starts at message 0 and fills the anchor name and headline
 * labels. SetCurrentMessage draws one random reveal time per character over a span of length/160
 * seconds and queues them in order. OnNextFrame consumes due times, revealing one character or a
 * whole bracket tag at a time, and redraws the label with the rest drawn transparent. The
 * next-message button first completes the current text, then advances, and after the last message
 * closes the window, which returns to the stored view.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GameStaticData;
using Frontend;
using Frontend.Achievements;
using Frontend.Data;
using Frontend.Data.Story;
using Frontend.UI.Windows;
using Frontend.View;
using SyraLin.Math;
using SyraLin.Util;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;

namespace Frontend.UI.Windows.News
{
    public class NewsWindow : Window<UI>
    {
        /// <summary>
        /// Raised with the teaser texture and an optional map point when the current message has a
        /// teaser image.
        /// </summary>
        public event Changed<string, IntVector2?> NewsImageChanged;

        protected List<string> m_aMessages;
        private NewsClip m_NewsClip;
        private int m_iCurrentMessageIndex;
        private string m_sCurrentMessage;
        /// <summary>
        /// Sorted reveal instants, one for each character not yet revealed.
        /// </summary>
        private Queue<DateTime> m_qTypeTimesLeft;
        /// <summary>
        /// Instant of the next reveal; OnNextFrame reveals once the clock passes it.
        /// </summary>
        private DateTime m_iT0;
        private DateTime m_CheckTapInfoTime;
        private bool m_bTapInfoVisible;
        /// <summary>
        /// Number of characters of the current message already shown.
        /// </summary>
        private int m_iCurrentMessagePosition;
        private EViewType m_ePreviousViewType;
        private ViewParameter m_PreviousViewActivationParameter;
        
        public NewsWindow(UI _UI) : base(_UI, @"GUI/News/NewsWindow_KBL.raw.nui", EWindowLayer.MainUIOverlays, string.Empty)
        {
        }

        public static void PreloadElements(PreloadTracker _tracker)
        {
            AddTemplate(_tracker, @"GUI/News/NewsWindow_KBL.raw.nui");
        }

        /// <summary>
        /// Unlike the public overload, this does not record a previous view: the activation
        /// parameter becomes null and the view type keeps its earlier value.
        /// </summary>
        protected void Open(NewsClip _clip, List<string> _localizedClipTexts, bool _bShowLoadingBar = false)
        {
            EventHandlers[EventType.ControlClicked] = OnButtonClicked;
            m_aMessages = _localizedClipTexts;
            m_NewsClip = _clip;
            // Must follow the message and clip assignments, because SetCurrentMessage reads both;
            // an empty message list makes the index 0 lookup throw.
            SetCurrentMessage(0);
            m_PreviousViewActivationParameter = null;
            UpdateLabels(_bShowLoadingBar);
            NuiManager.Instance.SendUpdate(_factory =>
            {
                var downloadSwitch = _factory.Create<SwitchProxy>(Name + "@swtDownload");
                downloadSwitch.CurrentIndex = 0;

            });
            Open(false);
        }

        public void Open(NewsClip _clip, List<string> _localizedClipTexts, EViewType _ePreviousViewType, ViewParameter _previousVievParameter)
        {
            EventHandlers[EventType.ControlClicked] = OnButtonClicked;
            m_aMessages = _localizedClipTexts;
            m_NewsClip = _clip;
            SetCurrentMessage(0);
            m_PreviousViewActivationParameter = _previousVievParameter;
            m_ePreviousViewType = _ePreviousViewType;
            UpdateLabels();
            NuiManager.Instance.SendUpdate(_factory =>
            {
                var closeSwitch = _factory.Create<SwitchProxy>(Name + "@swtClose");
                closeSwitch.CurrentIndex = 0;
                var downloadSwitch = _factory.Create<SwitchProxy>(Name + "@swtDownload");
                downloadSwitch.CurrentIndex = 0;
            });
            Open(false);
        }

        public virtual void Close ()
        {
            EventHandlers[EventType.ControlClicked] = null;
            // Switches back to the view recorded at open before closing the window.
            Application.Instance.SwitchToView(m_ePreviousViewType, m_PreviousViewActivationParameter);
            Close(false);
        }
        
        private void UpdateLabels (bool _bShowLoadingBar = false)
        {
            NuiManager.Instance.SendUpdate(factory =>
            {
                var loadingbarswitch = factory.Create<SwitchProxy>(Name + "@swtLoadingBar");
                loadingbarswitch.CurrentIndex = _bShowLoadingBar ? 1 : 0;
                
                var anchorlabel = factory.Create<LabelProxy>(Name + "@lblNewsAnchorName");
                anchorlabel.Text = StoryManager.GetNewsAnchorName(m_NewsClip.NewsAnchor);

                var headlinelabel = factory.Create<LabelProxy>(Name + "@lblHeadline");
                headlinelabel.Text = StoryManager.FormatNewsMessage(m_NewsClip.LocalizedHeadline);

            });
        }
        
        /// <summary>
        /// Returns a uniform instant in [from, to): e.g. a 1000 ms range and NextDouble 0.25 give
        /// from plus 250 ms.
        /// </summary>
        public DateTime GetRandomDate (DateTime from, DateTime to)
        {
            var range = to - from;
            var randTimeSpan = new TimeSpan((long) (m_rng.NextDouble() * range.Ticks));
            return from + randTimeSpan;
        }

        /// <summary>
        /// Shared by all instances; null between ClearStaticFields and InitStaticFields, when
        /// GetRandomDate would fail.
        /// </summary>
        private static Random m_rng = new Random();

        protected virtual void SetCurrentMessage (int _iIndex)
        {
            m_iCurrentMessageIndex = _iIndex;
            m_sCurrentMessage = StoryManager.FormatNewsMessage(m_aMessages[_iIndex]);
            DateTime from = DateTime.Now;
            // 160 characters per second: an 80-character message spreads its reveals over 500 ms.
            DateTime to = from.AddMilliseconds(m_sCurrentMessage.Length / 160.0f * 1000.0f);
            m_qTypeTimesLeft = new Queue<DateTime>();
            m_iCurrentMessagePosition = 0;
            List<DateTime> times = new List<DateTime>();
            // One instant for every character, tag characters included, because OnNextFrame
            // dequeues one for each character it skips inside a tag.
            foreach (char c in m_sCurrentMessage)
            {
                times.Add(GetRandomDate(from, to));
            }
            // Sorting turns independent random draws into rising reveal instants with uneven gaps.
            times.Sort((DateTime a, DateTime b) => a.CompareTo(b));
            foreach (DateTime t in times)
            {
                m_qTypeTimesLeft.Enqueue(t);
            }
            // The first character appears once the clock passes the start time.
            m_iT0 = from;
            NuiManager.Instance.SendUpdate(factory =>
            {
                var switchNewsMessageOrEnd = factory.Create<SwitchProxy>(Name + "@swtNextMessageOrEnd");
                // Index 1 marks the last message: with 3 messages, index 2 selects 1.
                switchNewsMessageOrEnd.CurrentIndex = _iIndex < m_aMessages.Count - 1 ? 0 : 1;

            });
            if (NewsImageChanged != null)
            {
                IntVector2? vector2In = null;
                // The teaser is looked up by message index; the event fires only when one exists,
                // and carries a map point only when ShowMapMarker is set and the point of interest
                // is found.
                NewsClipTeaserImageTexture teaserImage = m_NewsClip.MDClip.Visuals.NewsClipTeaserImageTextures.GetById(_iIndex);
                if (teaserImage != null)
                {
                    if (teaserImage.ShowMapMarker)
                    {
                        MDPointOfInterest pointOfInterest = MDMain.Instance.PointsOfInterestsStatic.GetById(m_NewsClip.Event.MDPOIId);
                        if (pointOfInterest != null)
                        {
                            vector2In = new IntVector2?(new IntVector2(pointOfInterest.X, pointOfInterest.Y));
                        }
                    }
                    NewsImageChanged(teaserImage.Texture, vector2In);
                }
            }
        }

        public override void OnUIUpdateTick ()
        {
            // With UseOldVersion set, only the base tick runs and no tap hint is shown.
            if (Version.UseOldVersion)
            {
                base.OnUIUpdateTick();
                return;
            }
            {
                base.OnUIUpdateTick();
                // From the second message on, the tap hint animation starts once more than 8
                // seconds have passed since m_CheckTapInfoTime; the flag keeps it from starting
                // twice.
                if (m_iCurrentMessageIndex > 0)
                {
                    if ((DateTime.UtcNow - m_CheckTapInfoTime).TotalSeconds > 8.0 && !m_bTapInfoVisible)
                    {
                        m_bTapInfoVisible = true;
                        NuiManager.Instance.SendUpdate(factory => 
                        {
                            var aniTapInfo = factory.Create<AnimationProxy>(Name + "@aniTapInfo");
                            aniTapInfo.CurrentState = new Magma.NUI.Proxy.AnimationProxy.State 
                            { 
                                StartTrack = EAnimationTrack.Custom0Begin, 
                                NextTrack = EAnimationTrack.Custom0End
                            };
                        });
                    }
                }
            }
        }

        public static void ClearStaticFields()
        {
            m_rng = null;
        }

        public static void InitStaticFields()
        {
            m_rng = new Random();
        }

        /// <summary>
        /// These attributes keep the JIT from inlining or optimizing the method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public static void InitializeVersionStaticFieldsAt()
        {
            VersionManager.ResetCounter++;
        }

        protected virtual void OnButtonClicked(EventProperties _eventProperties)
        {
            if (!string.IsNullOrEmpty(_eventProperties.SourceName))
            {
                switch (_eventProperties.SourceName)
                {

                    case "btnClose":
                        Close();
                        break;

                    case "btnNextMessage":
                        // The first press while typing clears the queue and shows the full text,
                        // which also stops OnNextFrame; a later press advances, or closes after
                        // the last message.
                        if (m_qTypeTimesLeft.Count > 0)
                        {
                            m_qTypeTimesLeft.Clear();
                            NuiManager.Instance.SendUpdate(factory =>
                            {
                                var tmLabel = factory.Create<LabelProxy>(Name + "@lblNews");
                                tmLabel.Text = m_sCurrentMessage;
                            });
                        }
                        else if (m_iCurrentMessageIndex < m_aMessages.Count - 1)
                        {
                            SetCurrentMessage(m_iCurrentMessageIndex + 1);
                        }
                        else
                        {
                            Close();
                        }
                        break;
                }
            }
        }

        public override void OnNextFrame(float _deltaTime)
        {
            base.OnNextFrame(_deltaTime);
            DateTime now = DateTime.Now;
            // The loop can reveal several characters in one frame if several reveal instants have
            // passed.
            while (m_qTypeTimesLeft.Count > 0 && now > m_iT0)
            {
                // A tag is skipped whole: at '[', one instant is dequeued per character up to a
                // ']' at least two places on. For "[b]" at p, j=p+1 dequeues, j=p+2 matches, and
                // the position moves to p+3.
                if (m_sCurrentMessage[m_iCurrentMessagePosition] == '[')
                {
                    for (int j = m_iCurrentMessagePosition + 1; j < m_sCurrentMessage.Length; j++)
                    {
                        m_qTypeTimesLeft.Dequeue();
                        // The distance check means "[]" does not end the tag at once; the search
                        // runs on to a later ']'.
                        if (m_sCurrentMessage[j] == ']' && j - m_iCurrentMessagePosition > 1)
                        {
                            m_iCurrentMessagePosition = j;
                            break;
                        }
                    }
                    m_iCurrentMessagePosition++;
                }
                else
                {
                    m_iCurrentMessagePosition++;
                }
                m_iT0 = m_qTypeTimesLeft.Dequeue();
                string text = m_sCurrentMessage.Substring(m_iCurrentMessagePosition);
                // Tags in the hidden remainder are reduced to plain text before it is wrapped in
                // the transparent colour tag.
                if (text.Contains("["))
                {
                    text = Magma.NUI.BBcode.GetPlainText(Magma.NUI.BBcode.Parse(text));
                }
                // The label always holds the full message, with the unrevealed part transparent,
                // so the layout of the whole text is kept while typing.
                string s = m_sCurrentMessage.Substring(0, m_iCurrentMessagePosition) + "[c=ColTransparent]" + text + "[/c]";
                NuiManager.Instance.SendUpdate(delegate (ProxyFactory factory)
                {
                    var labelProxy = factory.Create<LabelProxy>(Name + "@lblNews");
                    labelProxy.Text = s;
                });
            }
        }

        internal static void VersionChangeReset()
        {
            // Version-change reset clears the shared Random; the restart hook below creates a new
            // one.
            ClearStaticFields();
        }

        internal static void VersionChangeRestart()
        {
            InitStaticFields();
        }

        internal static void VersionChangeInit()
        {
            InitializeVersionStaticFieldsAt();
        }
    }
}
