/*
 * Shows a popup for a looted item, filling the icon, translated name and description from the item
 * master data, and plays a level-up jingle each time it opens. When opened with a combat
 * controller, closing the popup opens that controller's combat result window once and then drops
 * the reference. Click handling is attached only while the popup is open, through ListenForEvents.
 * The debug buttons step to the previous or next item by index and reopen the popup without a
 * controller.
 */
using Frontend.Data;
using Frontend.Helper;
using Frontend.MDExtensions;
using Frontend.Sound;
using GameStaticData;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Util;

namespace Frontend.UI.Windows.Main
{
    public class BossUnlockWindow : Window<MainUI>, IBtnBackBehaviour
    {
        private CombatController m_CombatController;
        private short m_iLootedItemId;

        public BossUnlockWindow(MainUI _mainUI)
            : base(_mainUI, "GUI/Main/BossUnlockWindow.raw.nui", EWindowLayer.Popup2, "", true)
        {
        }

        /// <summary>
        /// Add static elements of the class to the preload list
        /// </summary>
        public static void PreloadElements(PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/Main/BossUnlockWindow.raw.nui");
        }

        /// <summary>
        /// Stores the item id and optional controller before UpdateLayout reads them; _bDebug
        /// selects index 1 of swtDebug.
        /// </summary>
        public void Open(short _iLootedItemId, CombatController _CombatController, bool _bDebug = false)
        {
            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);

            m_iLootedItemId = _iLootedItemId;
            m_CombatController = _CombatController;
            ListenForEvents = true;

            UpdateLayout(_bDebug);
            Open(false);

            Application.Instance.PlaySoundOnce(AudioEvents.ui_jingle_level_up);
        }

        public void Close()
        {
            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
            ListenForEvents = false;
            Close(false);

            // Cleared after use so a repeated Close does not open the combat result window a
            // second time.
            if (m_CombatController != null)
            {
                Application.Instance.CombatView.UI.OpenCombatResultWindow(m_CombatController);
                m_CombatController = null;
            }
        }

        void IBtnBackBehaviour.OnBtnBackPressed()
        {
            Close();
        }

        private void OnControlClicked(EventProperties _eventProperties)
        {
            ButtonEventData data = (ButtonEventData)_eventProperties.Data;
            switch (_eventProperties.SourceName)
            {
                case "btnClose":
                    Close();
                    break;
                case "btnDebugPrevItem":
                    OnBtnDebugClicked(false);
                    break;
                case "btnDebugNextItem":
                    OnBtnDebugClicked(true);
                    break;
            }
        }

        /// <summary>
        /// Finds the current item's index by a linear scan, then steps one beyond it. Going
        /// forward, i ends one above the match; with 5 items and the match at index 4, i becomes 5
        /// and wraps to 0. Going backward, i ends one below; a match at 0 gives -1, which wraps to
        /// 4.
        /// </summary>
        private void OnBtnDebugClicked(bool _bNext)
        {
            var items = MDMain.Instance.Items;

            MDItem mdItem = items.GetById(m_iLootedItemId);
            MDItem mdItemIter = null;

            int i;
            if (_bNext)
            {
                i = 0;
                while (mdItemIter != mdItem)
                {
                    mdItemIter = items.GetByIndex(i);
                    i++;
                }
                if (i >= items.Count)
                {
                    i = 0;
                }
            }
            else
            {
                i = items.Count - 1;
                while (mdItemIter != mdItem)
                {
                    mdItemIter = items.GetByIndex(i);
                    i--;
                }
                if (i < 0)
                {
                    i = items.Count - 1;
                }
            }

            mdItem = items.GetByIndex(i);
            m_iLootedItemId = (short)mdItem.Id;
            // Reopens with a null controller, which replaces any controller passed earlier, so
            // closing after debug browsing opens no combat result window.
            Open(m_iLootedItemId, null, true);
        }

        private void UpdateLayout(bool _bDebug = false)
        {
            string sCaption = "";
            string sIcon = "";
            string sDescription = "";

            // An unknown id leaves the caption, icon and description empty instead of failing.
            MDItem mdItem = GameStaticData.MDMain.Instance.Items.GetById(m_iLootedItemId);
            if (mdItem != null)
            {
                sCaption = mdItem.GetTranslatedDisplayName();
                sIcon = mdItem.GetIconReference();
                sDescription = mdItem.GetTranslatedDescription();
            }

            NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
               {
                   BitmapProxy bmpUnlockImage = factory.Create<BitmapProxy>(Name + "@bmpUnlockImage");
                   bmpUnlockImage.Texture = sIcon;

                   LabelProxy lblCaption = factory.Create<LabelProxy>(Name + "@lblCaption");
                   lblCaption.Text = sCaption;

                   LabelProxy lblInfo = factory.Create<LabelProxy>(Name + "@lblInfo");
                   lblInfo.Text = sDescription;

                   SwitchProxy swtDebug = factory.Create<SwitchProxy>(string.Format("{0}@swtDebug", Name));
                   swtDebug.CurrentIndex = _bDebug ? 1 : 0;
               });
        }

        /// <summary>
        /// Write-only switch for click handling: true routes ControlClicked to OnControlClicked,
        /// and false removes the handler so a closed window ignores clicks.
        /// </summary>
        private bool ListenForEvents
        {
            set
            {
                if (value)
                {
                    EventHandlers[EventType.ControlClicked] = OnControlClicked;
                }
                else
                {
                    EventHandlers[EventType.ControlClicked] = null;
                }
            }
        }
    }
}
