/*
 * Shows a system message with a title, text and an optional action button on the
 * system-information layer, and keeps input enabled while it is up. Each Open variant stores at
 * most one callback (a confirm callback that gets true or false, a plain callback, or none) before
 * Init wires the click handler, writes the labels and forces both input flags on. Changes to those
 * flags made elsewhere while the window is open are recorded and overridden, and Close restores
 * the recorded values, unsubscribes and clears the callbacks.
 */
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.UI;
using System;

namespace Frontend.UI.Windows
{
    public class SystemMessageWindow<T> : Window<T>
        where T : UI
    {
        /// <summary>
        /// Plain callback run on btnAction; the Open methods never set it together with
        /// m_CallbackConfirmed.
        /// </summary>
        private System.Action m_Callback = null;
        private Action<bool> m_CallbackConfirmed = null;

	    private bool m_InputEventsEnabled;
	    private bool m_NUIInputEventsEnabled;
	    /// <summary>
	    /// Guards the saved input flags so that a second Open before Close does not overwrite them
	    /// with the forced true values.
	    /// </summary>
	    private bool m_InputFlagsSaved;

        public SystemMessageWindow(T _UI)
            : base(_UI, "GUI/SystemMessageWindow.raw.nui", EWindowLayer.SystemInformation, "", true)
        {
        }

		public static void PreloadElements(SyraLin.Util.PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/SystemMessageWindow.raw.nui");
        }



        /// <summary>
        /// The confirm callback is stored before Init because UpdateUI reads it to pick the close
        /// button state.
        /// </summary>
        public void Open(string _title, string _message, string _buttonText, Action<bool> _callbackConfirmed)
        {
            m_CallbackConfirmed = _callbackConfirmed;
            m_Callback = null;

            Init(_title, _message, _buttonText);

            Open(false);
        }

        public void Open(string _title, string _message, string _buttonText, Action _callback)
        {
            m_Callback = _callback;
            m_CallbackConfirmed = null;

            Init(_title, _message, _buttonText);
            Open(false);
        }

        public void OpenMessageOnly(string _title, string _message)
        {
            m_Callback = null;
            m_CallbackConfirmed = null;

            // An empty button text makes UpdateUI set swtButton to index 1.
            Init(_title, _message, "");
            Open(false);
        }

        public void Close()
        {
            EventHandlers[EventType.ControlClicked] = null;
            Application.Instance.NUIInputEventsEnabledChanged -= OnNUIInputEventsEnabledChanged;
            Application.Instance.InputEventsEnabledChanged -= OnInputEventsEnabledChanged;

			// Restores the values captured at the first Init, or those last reported through the
			// change handlers.
			Application.Instance.        NUIInputEventsEnabled = m_NUIInputEventsEnabled;
			Application.Instance.InputEventsEnabled           = m_InputEventsEnabled;
			m_InputFlagsSaved = false;

            m_Callback = null;
            m_CallbackConfirmed = null;

            EventHandlers[EventType.ControlClicked] = null;
            Close(true);
        }

        private void Init(string _title, string _message, string _buttonText)
        {
            EventHandlers[EventType.ControlClicked] = OnButtonClicked;

            UpdateUI(_title, _message, _buttonText);

			// Captured once per open cycle; Close clears m_InputFlagsSaved again.
			if (!m_InputFlagsSaved)
			{
				m_InputEventsEnabled    = Application.Instance.        InputEventsEnabled;
				m_NUIInputEventsEnabled = Application.Instance.        NUIInputEventsEnabled;
				m_InputFlagsSaved = true;
			}

			Application.Instance.        InputEventsEnabled = true;
			Application.Instance.        NUIInputEventsEnabled = true;

            // Unsubscribing first keeps a repeated Init from registering the same handler twice.
            Application.Instance.NUIInputEventsEnabledChanged -= OnNUIInputEventsEnabledChanged;
			Application.Instance.NUIInputEventsEnabledChanged += OnNUIInputEventsEnabledChanged;

            Application.Instance.InputEventsEnabledChanged -= OnInputEventsEnabledChanged;
			Application.Instance.InputEventsEnabledChanged += OnInputEventsEnabledChanged;
        }

        private void OnNUIInputEventsEnabledChanged()
        {
			// Records the value just set elsewhere as the one Close restores, then forces the flag
			// back on.
			m_NUIInputEventsEnabled = Application.Instance.NUIInputEventsEnabled;
			Application.Instance.NUIInputEventsEnabled = true;
		}

		private void OnInputEventsEnabledChanged()
		{
			m_InputEventsEnabled = Application.Instance.InputEventsEnabled;
			Application.Instance.InputEventsEnabled = true;
		}

        private void OnButtonClicked(EventProperties _eventProperties)
        {
            // btnClose is handled only in the confirm variant, which calls back with false and
            // closes; otherwise the click is ignored.
            if (_eventProperties.SourceName == "btnClose")
            {
                if (m_CallbackConfirmed != null)
                {
                    m_CallbackConfirmed(false);
                    Close();
                }
            }
            else if (_eventProperties.SourceName == "btnAction")
            {
                if (m_CallbackConfirmed != null)
                {
                    // Callbacks run before Close because Close clears both fields.
                    m_CallbackConfirmed(true);
                }
                else if (m_Callback != null)
                {
                    m_Callback();
                }

                Close();
            }

        }


        private void UpdateUI(string _title, string _message, string _buttonText)
        {
            NuiManager.Instance.SendUpdate(
                (factory) =>
                {
                    LabelProxy proxyTitleLabel = factory.Create<LabelProxy>(Name + "@lblTitle");
                    proxyTitleLabel.Text = _title;

                    proxyTitleLabel = factory.Create<LabelProxy>(Name + "@lblMessage");
                    proxyTitleLabel.Text = _message;

                    proxyTitleLabel = factory.Create<LabelProxy>(Name + "@lblButton");
                    proxyTitleLabel.Text = _buttonText;

                    SwitchProxy switchProxy = factory.Create<SwitchProxy>(Name + ".swtButton@");
                    // Null, empty or whitespace-only button text selects index 1.
                    switchProxy.CurrentIndex = (string.IsNullOrWhiteSpace(_buttonText)) ? 1 : 0;

                    switchProxy = factory.Create<SwitchProxy>(Name + ".swtCloseButton@");
                    // Index 0 only when a confirm callback is set, the same case in which btnClose
                    // is handled.
                    switchProxy.CurrentIndex = (m_CallbackConfirmed != null) ? 0 : 1;
                });
        }
    }
}
