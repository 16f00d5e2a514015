/*
 * Shows a modal confirmation popup before a super weapon launch and reports the player's choice
 * through one callback. Open sets three warning switches, registers the window with the
 * back-button controller, stores the callback and opens the window modally. Each way out (OK,
 * close button, back button, ForceClose) deregisters the window, closes it and then invokes the
 * callback. Only the OK button passes true.
 */
using System;
using Frontend.Data;
using Frontend.Helper;
using Frontend.View.Region;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Localization;
using SyraLin.Util;

namespace Frontend.UI.Windows.Region
{
    public class SuperWeaponLaunchConfirmationWindow : Window<RegionUI>, IBtnBackBehaviour
    {
        //----------------------------------------------------------------------
        private Action<bool> m_Callback;


        //----------------------------------------------------------------------
        public SuperWeaponLaunchConfirmationWindow(RegionUI _ui)
            : base(_ui, "GUI/Region/SuperWeaponConfirmationWindow.raw.nui",
            EWindowLayer.Popup2)
        {
            // Every control click in the window goes to OnButtonClicked, which dispatches on the
            // clicked control's name.
            EventHandlers[Magma.NUI.Events.EventType.ControlClicked] = OnButtonClicked;
        }

        public static void PreloadElements(PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/Region/SuperWeaponConfirmationWindow.raw.nui");
        }


        //----------------------------------------------------------------------
        public void Open(bool _showOwnAllianceWarning, bool _showAlliedAllianceWarning,
            bool _protected, Action<bool> _callback)
        {
            // Registration lets the back button reach OnBtnBackPressed; every exit path
            // deregisters again before closing.
            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);

            Magma.NUI.NuiManager.Instance.SendUpdate((_factory) =>
                {
                    SwitchProxy switchProxy = _factory.Create<SwitchProxy>(
                        Name + "@swtOwnAllianceFriendlyFire");
                    switchProxy.CurrentIndex = _showOwnAllianceWarning ? 1 : 0;

                    switchProxy = _factory.Create<SwitchProxy>(
                        Name + "@swtAlliedAllianceFriendlyFire");
                    // The own-alliance warning takes precedence: with both flags true this switch
                    // stays at 0, and it shows index 1 only when own is false and allied is true.
                    switchProxy.CurrentIndex
                        = _showOwnAllianceWarning ? 0 : _showAlliedAllianceWarning ? 1 : 0;

                    switchProxy = _factory.Create<SwitchProxy>(
                        Name + "@swtProtection");
                    switchProxy.CurrentIndex = _protected ? 1 : 0;
                });

            m_Callback = _callback;
            OpenModal();
        }

        public void ForceClose()
        {
            // Returns without invoking the callback when the window is not open, so a window that
            // is not showing reports nothing.
            if (IsOpen == false)
                return;

            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);

            Close();

            m_Callback(false);
        }

        //----------------------------------------------------------------------
        void IBtnBackBehaviour.OnBtnBackPressed()
        {
            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);

            Close();

            m_Callback(false);
        }


        //----------------------------------------------------------------------
        private void OnButtonClicked(EventProperties _eventProperties)
        {
            switch (_eventProperties.SourceName)
            {
                case "btnOk":
                    {
                        BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);

                        Close();

                        // Only this branch confirms; the close button, back button and ForceClose
                        // all pass false.
                        m_Callback(true);
                    }
                    break;

                case "btnClose":
                    {
                        BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);

                        Close();

                        m_Callback(false);
                    }
                    break;
            }
        }
    }
}
