/*
 * Shows an OK/Cancel popup on the context-menu layer that follows a world position on screen. Open
 * wires click and back-button handling, stores the callbacks, picks the plain or warning layout
 * and subscribes to position changes of the tracked object. Screen placement is recomputed on that
 * event and on camera zoom or movement. Each frame, optional check functions enable or disable the
 * OK and Cancel buttons. The callback receives true for OK and false for Cancel or back, and its
 * return value decides whether the popup closes. When a warning action is given, OK runs that
 * action instead of the callback and the OK check is skipped.
 */
using Frontend.Data;
using Frontend.Helper;
using GameStaticData;
using SyraLin.Util;
using Frontend.Achievements;
using Frontend.UI;
using Frontend.View;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using ButtonProxy = Magma.NUI.Proxy.ButtonProxy;
using GroupProxy = Magma.NUI.Proxy.GroupProxy;
using Vector2 = SyraLin.Math.Vector2;
using Vector3 = SyraLin.Math.Vector3;

namespace Frontend.UI.Windows
{
    public class ConfirmationContextWindow<T> : Window<T>, IBtnBackBehaviour where T : UI
    {
        public ConfirmationContextWindow (T _UI) : base (_UI, @"GUI/ConfirmationContextWindow.raw.nui", EWindowLayer.ContextMenu, string.Empty, true)
        {
        }

        public static void PreloadElements (PreloadTracker _tracker)
        {
            AddTemplate(_tracker, @"GUI/ConfirmationContextWindow.raw.nui");
        }
        
        /// <summary>
        /// _iPositionWorld must not be null, since it is read right away to place the popup;
        /// _positionOffset is added to its world position before projection.
        /// </summary>
        public void Open(Frontend.View.IPositionWorld _iPositionWorld, Vector3 _positionOffset, System.Func<bool, bool> _callback, System.Func<bool> _checkOk = null, System.Func<bool> _checkCancel = null, System.Action _warningOk = null)
        {
            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);
            EventHandlers[EventType.ControlClicked] = OnButtonClicked;
            // Drops the subscription on a previous target so calling Open again without Close
            // leaves no stale handler.
            if (m_IPositionWorld != null) m_IPositionWorld.PositionWorldChanged -= OnPositionWorldChanged;
            m_IPositionWorld = _iPositionWorld;
            m_PositionOffset = _positionOffset;
            m_Callback = _callback;
            m_CheckOk = _checkOk;
            m_CheckCancel = _checkCancel;
            m_WarningOk = _warningOk;
            NuiManager.Instance.SendUpdate(factory =>
            {
                // Index 1 selects the warning layout, used whenever a warning action is supplied.
                factory.Create<SwitchProxy>(Name + "@swtState").CurrentIndex = m_WarningOk == null ? 0 : 1; 
            });
            // Places the popup once now, so it starts in the right spot before any movement event
            // arrives.
            OnPositionWorldChanged();
            // This subscription is removed again when the popup closes.
            m_IPositionWorld.PositionWorldChanged += OnPositionWorldChanged;
            Open(false);
        }
        
        /// <summary>
        /// Closes without calling the callback, and removes the click handler, position
        /// subscription and back-button registration that Open added.
        /// </summary>
        public void Close()
        {
            EventHandlers[EventType.ControlClicked] = null;
            if (m_IPositionWorld != null) m_IPositionWorld.PositionWorldChanged -= OnPositionWorldChanged;
            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
            Close(false);
        }

        public override void OnNextFrame (float _deltaTime)
        {
            base.OnNextFrame(_deltaTime);
            NuiManager.Instance.SendUpdate(factory =>
            {
                // The OK check is skipped in warning mode, where OK only runs the warning action.
                if (m_CheckOk != null && m_WarningOk == null)
                {
                    var ok_button = factory.Create<ButtonProxy>(Name + ".btnOk@");
                    // Both checks run on every frame, so the buttons follow their conditions while
                    // the popup is open.
                    ok_button.Enabled = m_CheckOk.Invoke();
                }
                if (m_CheckCancel != null)
                {
                    var cancel_button = factory.Create<ButtonProxy>(Name + ".btnCancel@");
                    cancel_button.Enabled = m_CheckCancel.Invoke();
                }
            });
        }

        /// <summary>
        /// Empty override, so no work happens on UI update ticks.
        /// </summary>
        public override void OnUIUpdateTick()
        {}

        public override void OnCameraZoomFactorChanged()
        {
            base.OnCameraZoomFactorChanged();
            UpdatePosition();
        }
        public override void OnCameraPositionChanged()
        {
            base.OnCameraPositionChanged();
            UpdatePosition();
        }

        void IBtnBackBehaviour.OnBtnBackPressed()
        {
            // Back behaves like Cancel: the callback gets false, and the popup closes only if the
            // callback returns true.
            if (m_Callback(false))
            {
                m_IPositionWorld.PositionWorldChanged -= OnPositionWorldChanged;
                BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
                Close(true);
            }
        }

        private void OnButtonClicked(EventProperties _eventProperties)
        {
            switch (_eventProperties.SourceName)
            {
                case "btnOk":
                    // Plain mode: the callback gets true, and a false result keeps the popup open.
                    if (m_WarningOk == null)
                    {
                        if (m_Callback(true))
                        {
                            m_IPositionWorld.PositionWorldChanged -= OnPositionWorldChanged;
                            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
                            Close(true);
                        }
                    }
                    else
                    {
                        // In warning mode the popup stays open and the callback is not called.
                        m_WarningOk();
                    }
                    break;
                case "btnCancel":
                    if (m_Callback(false))
                    {
                        m_IPositionWorld.PositionWorldChanged -= OnPositionWorldChanged;
                        BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
                        Close(true);
                    }
                    break;
            }

            // Runs after every click event, including clicks that leave the popup open.
            AchievementController.Instance.UpdateCurrentAchievement(false);
        }
        
        private void OnPositionWorldChanged ()
        {
            UpdatePosition();
        }

        private void UpdatePosition ()
        {
            // The offset is applied in world coordinates, and the sum is then converted to screen
            // pixels.
            Vector2 position = Application.Instance.CurrentView.ConvertWorldToScreen(m_IPositionWorld.PositionWorld + m_PositionOffset);
            NuiManager.Instance.SendUpdate(factory =>
            {
                var group = factory.Create<GroupProxy>(Name + ".grpConfirmationContextWindow@");
                // Both axes are set as pixel translations of the popup's root group.
                group.TranslationX = new Magma.NUI.Measure { Count = position.X, Unit = Unit.Pixel };
                group.TranslationY = new Magma.NUI.Measure { Count = position.Y, Unit = Unit.Pixel };
            });
        }

        private Frontend.View.IPositionWorld m_IPositionWorld;
        /// <summary>
        /// Decides whether to close: receives true for OK and false for Cancel or back.
        /// </summary>
        private System.Func<bool,bool> m_Callback;
        private System.Func<bool> m_CheckCancel;
        private System.Func<bool> m_CheckOk;
        /// <summary>
        /// When set, selects the warning layout and replaces the OK action.
        /// </summary>
        private System.Action m_WarningOk;
        private Vector3 m_PositionOffset;
    }
}
