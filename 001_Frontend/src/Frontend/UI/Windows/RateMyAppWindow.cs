/*
 * Asks the player to rate the app in a modal window and reports the choice. Open installs the
 * click handler, registers for the back button and fills the title and message. Every way out
 * closes the window, which undoes both of those steps. It also sends a BI event naming the choice
 * and calls the callback, with true only for rating now.
 */
using System;
using System.Collections.Generic;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Util;
using UI = Frontend.UI.UI;
using Frontend.Helper;
using Frontend.Data;

namespace Frontend.UI.Windows {
    public class RateMyAppWindow<T> : Window<T>, IBtnBackBehaviour where T : UI {

        /// <summary>
        /// The member names are sent as the selection value via ToString, so renaming one changes
        /// the reported data.
        /// </summary>
        private enum ECloseButton
        {
            Close = 0,
            Later = 1,
            Rate = 2,
        }

        #region - class members

        private Action<bool> m_Callback;

        #endregion

        #region - public methods

        public RateMyAppWindow(T _UI) : base(_UI, "GUI/Main/RateMyAppWindow.raw.nui", EWindowLayer.SystemInformation, "", true) {}
        public static void PreloadElements(PreloadTracker _tracker) {
            AddTemplate(_tracker, "GUI/Main/RateMyAppWindow.raw.nui");
        }

        public void Open(string _title, string _message, Action<bool> _callback) {
            // Set on each Open because Close clears it.
            EventHandlers[EventType.ControlClicked] = OnButtonClicked;
            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);

            NuiManager.Instance.SendUpdate(factory => {
                LabelProxy labelTitle = factory.Create<LabelProxy>(Name + "@lblTitle");
                labelTitle.Text = _title;
                labelTitle = factory.Create<LabelProxy>(Name + "@lblMessage");
                labelTitle.Text = _message;
            });

            m_Callback = _callback;
            OpenModal(false);
        }

        /// <summary>
        /// Pressing back counts as the close button.
        /// </summary>
        void IBtnBackBehaviour.OnBtnBackPressed() {
            Close();
            GenerateRateEvent(ECloseButton.Close);
            m_Callback(false);
        }

        #endregion

        #region - private methods

        private void OnButtonClicked(EventProperties _eventProperties) {
            switch (_eventProperties.SourceName) {
                    case "btnLater":
                        Close();
                        GenerateRateEvent(ECloseButton.Later);
                        m_Callback.Invoke(false);
                        break;

                    case "btnRateNow":
                        Close();
                        GenerateRateEvent(ECloseButton.Rate);
                        // ShowRateMyApp runs before the callback receives true.
                        Application.Instance.ShowRateMyApp();
                        m_Callback.Invoke(true);
                        break;

                    case "btnClose":
                        Close();
                        GenerateRateEvent(ECloseButton.Close);
                        m_Callback.Invoke(false);
                        break;
            }
        }

        private void Close() {
            EventHandlers[EventType.ControlClicked] = null;
            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
            Close(false);
        }

        /// <summary>
        /// The list alternates keys and values for event, type and selection.
        /// </summary>
        private void GenerateRateEvent(ECloseButton _eCloseButton) {
            DataManager.GenerateBIEvent(new List<string> {
                "event", "misc_metrics"
                , "type", "rate_app"
                , "selection", _eCloseButton.ToString()
            });
        }

        #endregion
    }
}
