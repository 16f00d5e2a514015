/*
 * Covers the switch from the current view to the next one with a topmost transition window. Open
 * deactivates the old view and opens the window. OnNextFrame then activates the next view once the
 * window is fully opened; for targets other than the intro view it waits until a connection
 * exists. It also shows a loading overlay if the transition takes too long and drives the next
 * view's frames. The window closes once that view has loaded and can close, and resources and
 * audio are ready; the finished callback runs after Close. ChangeTarget or ChangeTargetAndActivate
 * can swap the next view midway and move the load subscription over to it.
 */
using System;
using Frontend.View;
using Frontend.Sound;
using Magma.NUI;
using Magma.NUI.Proxy;
using SyraLin.Draw;
using SyraLin.Input;
using SyraLin.Util;
using Frontend.Data;

namespace Frontend.UI.Windows.Main{
    public class TransitionWindow : Window<MainUI>
    {
        #region - class members

        /// <summary>
        /// Set once the next view has been activated after the window opened. ChangeTarget uses it
        /// to decide whether to activate a new target at once.
        /// </summary>
        private bool m_WindowIsOpened;
        /// <summary>
        /// Set by OnNextViewLoaded; it is one of the conditions for closing.
        /// </summary>
        private bool m_ViewNextIsReady;
        private View.View m_ViewCurrent;
        private View.View m_ViewNext;
        private EViewType m_TargetType;
        private ViewParameter m_ViewNextParameter;
        private Action<EViewType> m_CallbackOnFinished;
        private Action m_CallbackOnOpened;

        private ResourceManager m_ResourceManager;
        /// <summary>
        /// Application timer time at Open. With s_LoadingDelay at 1.5, a start at 10.0 shows the
        /// overlay on the first frame at or after 11.5.
        /// </summary>
        private float m_StartTime;
        private bool m_bLoadingCirleShown;

        #endregion

        #region - public properties

        public EViewType CurrentTarget {
            get { return m_TargetType; }
        }

        #endregion

        #region - c'tors

        /// <summary>
        /// Kept per instance, so only the first transition to a non-intro target is reported.
        /// </summary>
        private bool m_FirstTransition = true;
        private float s_LoadingDelay = 1.5f;
        public TransitionWindow(MainUI _mainUI, ResourceManager resourceManager) : base(_mainUI, "GUI/TransitionWindow.raw.nui", EWindowLayer.TopMost, "", true){
            m_ResourceManager = resourceManager;
        }

        #endregion

        #region - public methods

        public static void PreloadElements(PreloadTracker _tracker) {
            AddTemplate(_tracker, "GUI/TransitionWindow.raw.nui");
        }

        public void Open(View.View _currView, View.View _nextView, ViewParameter _nexViewParameter, EViewType targetType, Action<EViewType> _callbackOnFinished, Action _callbackOnOpened){
            m_StartTime = Application.Instance.Timer.Time;
            m_bLoadingCirleShown = false;

            m_ViewCurrent = _currView;
            m_ViewNext = _nextView;
            m_ViewNextParameter = _nexViewParameter;
            m_TargetType = targetType;
            m_CallbackOnOpened = _callbackOnOpened;
            m_CallbackOnFinished = _callbackOnFinished;
            m_ViewNextIsReady = false;
            if(m_ViewCurrent != null){
                // A news transition is used when heading to NewsView or when a story event is
                // deferred. It selects switch index 1 and the news music.
                bool bNewsTransition = _nextView is NewsView || Application.Instance.StoryEventManager.DeferredStoryEvent != null;
                NuiManager.Instance.SendUpdate(factory => {
                    SwitchProxy switch_ = factory.Create<SwitchProxy>(Name + "@swtTransition");
                    switch_.CurrentIndex = bNewsTransition ? 1 : 0;
                });
                if(bNewsTransition && Application.Instance.MusicHandler != null) {
                    Application.Instance.MusicHandler.ViewType = BackgroundMusicHandler.EViewType.News;
                }
                m_WindowIsOpened = false;
                // The next view reports readiness through ViewLoaded, and OnNextViewLoaded removes
                // this handler after its first call.
                m_ViewNext.ViewLoaded += OnNextViewLoaded;
                Open(false);
                BringToFront();
                // The intro view stays active here and is deactivated in OnNextFrame once a
                // connection exists. A view transitioning to itself is not deactivated.
                if(m_ViewCurrent != Application.Instance.IntroView && m_ViewCurrent != m_ViewNext) {
                    m_ViewCurrent.Deactivate();
                }
            } else {
                // Without a current view no window is shown: the next view is activated and the
                // finished callback runs at once.
                m_ViewNext.Activate(m_ViewNextParameter);
                m_CallbackOnFinished(targetType);
            }
        }

        private void Close(){
            // The overlay is hidden only if this transition showed it.
            if (m_bLoadingCirleShown) {
                Application.Instance.LoadingOverlayWindow.HideForce();
            }

            Close(false);
            InputManager.RegisterUserAction();
            if(m_ViewNext != null){
                // The next view becomes visible only once the transition window has closed.
                m_ViewNext.BecomeVisible();
            }
            if (m_FirstTransition && m_TargetType != EViewType.Intro) {
                m_FirstTransition = false;
                UserTracking.ReportFirstGameTransition();
            }
        }

        public override void OnNextFrame(float _deltaTime) {
            if (!IsOpen)
                return;

            // The flag makes the overlay appear at most once per transition.
            if (m_StartTime + s_LoadingDelay <= Application.Instance.Timer.Time && !m_bLoadingCirleShown) {
                Application.Instance.LoadingOverlayWindow.ShowForce(); 
                m_bLoadingCirleShown = true;
            }

            if(WindowState == EWindowState.Opened && !m_WindowIsOpened) {
                // The intro view is activated without waiting for a connection; any other view
                // waits until DataManager.IsConnected.
                if(m_ViewNext == Application.Instance.IntroView) {
                    m_ViewNext.Activate(m_ViewNextParameter);
                    m_WindowIsOpened = true;
                } else if(DataManager.IsConnected) {
                    if(m_ViewCurrent == Application.Instance.IntroView) {
                        m_ViewCurrent.Deactivate();
                    }
                    m_ViewNext.Activate(m_ViewNextParameter);
                    m_WindowIsOpened = true;
                }
                if(m_CallbackOnOpened != null) {
                    m_CallbackOnOpened();
                }
            }

            // While the transition is open, this window drives the next view's frames.
            if(m_ViewNext.IsActive) {
                m_ViewNext.OnNextFrame(_deltaTime);
            }


            // All five conditions have to hold on the same frame. A forced, blocking full
            // collection then runs before Close, while the transition still covers the screen.
            if(WindowState == EWindowState.Opened && m_ViewNextIsReady && m_ViewNext.CanClose && m_ResourceManager.ResourceReady && Application.Instance.IsAudioReady) {
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, true);
                Close();
                // The finished callback gets the current target type, which ChangeTarget may have
                // changed.
                m_CallbackOnFinished(m_TargetType);
            }
        }

        /// <summary>
        /// Replaces the next view midway. The old view loses the load handler and is deactivated if
        /// active, and the new one starts as not ready. The new view is activated here only if the
        /// window has already reached the activation point; otherwise OnNextFrame activates it.
        /// With Version.UseOldVersion set, ChangeTargetAndActivate is used instead.
        /// </summary>
        internal void ChangeTarget(View.View view, EViewType _type, ViewParameter _nexViewParameter)
        {
            if (Version.UseOldVersion)
            {
                ChangeTargetAndActivate(view, _type, _nexViewParameter);
                return;
            }

            m_TargetType = _type;
            if(m_ViewNext != null) {
                m_ViewNext.ViewLoaded -= OnNextViewLoaded;
                if(m_ViewNext.IsActive) {
                    m_ViewNext.Deactivate();
                }
            }
            m_ViewNext = view;
            m_ViewNextParameter = _nexViewParameter;
            if(m_ViewNext != null) {
                m_ViewNextIsReady = false;
                m_ViewNext.ViewLoaded += OnNextViewLoaded;
                if(!m_ViewNext.IsActive && m_WindowIsOpened) {
                    m_ViewNext.Activate(m_ViewNextParameter);
                }
            }
        }

        #endregion

        #region - private methods

        private void OnNextViewLoaded() {
            m_ViewNext.ViewLoaded -= OnNextViewLoaded;
            m_ViewNextIsReady = true;
        }
        #endregion

        /// <summary>
        /// Performs the same swap as ChangeTarget but activates the new view at once, even before
        /// the window has fully opened.
        /// </summary>
        internal void ChangeTargetAndActivate(View.View view, EViewType _type, ViewParameter _nexViewParameter) {
            m_TargetType = _type;
            if(m_ViewNext != null) {
                m_ViewNext.ViewLoaded -= OnNextViewLoaded;
                if(m_ViewNext.IsActive) {
                    m_ViewNext.Deactivate();
                }
            }
            m_ViewNext = view;
            m_ViewNextParameter = _nexViewParameter;
            if(m_ViewNext != null) {
                m_ViewNextIsReady = false;
                m_ViewNext.ViewLoaded += OnNextViewLoaded;
                if(!m_ViewNext.IsActive) {
                    m_ViewNext.Activate(m_ViewNextParameter);
                }
            }
        }
    }
}
