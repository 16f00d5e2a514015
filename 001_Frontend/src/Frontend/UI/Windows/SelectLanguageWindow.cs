/*
 * Shows a popup list of the application's supported locales, with the current one marked and
 * sorted first, and switches the client language once the user confirms a different choice. Open
 * installs the click and visible-items handlers, registers with the back-button controller,
 * rebuilds the entries through Init and then shows the window, while Close reverses those steps.
 * Locales are kept in hyphen form throughout so that list entries, the current locale and
 * ClientLanguages entries compare equal. A chosen entry is found through the locale stored in its
 * button Tag, and on confirmation the locale is written to client config in underscore form before
 * the application switches version.
 */
using Frontend.Data;
using Frontend.Helper;
using SyraLin.Config;
using SyraLin.Localization;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using System.Collections.Generic;
using System.Linq;

namespace Frontend.UI.Windows
{
    public class SelectLanguageWindow : Window<UI>, IBtnBackBehaviour
    {
        public SelectLanguageWindow(MainUI _UI)
            : base(_UI, "GUI/Options/SelectLanguageWindow.raw.nui", EWindowLayer.Popup1, "_main", true)
        {
        }

        public static void PreloadElements(SyraLin.Util.PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/Options/SelectLanguageWindow.raw.nui", false);
        }

        public void Open()
        {
            // Handlers are installed on each Open and cleared in Close, so the window reacts to
            // these events only while it is open.
            EventHandlers[EventType.VisibleItemsChanged] = OnVisibleItemsChanged;
            EventHandlers[EventType.ControlClicked] = OnButtonClicked;

            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);

            // Init runs on every Open, so a locale that changed since the last opening is picked
            // up before the window becomes visible.
            Init();

            Open(true);
        }

        public void Close()
        {
            Close(false);

            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);

            EventHandlers[EventType.ControlClicked] = null;
            EventHandlers[EventType.VisibleItemsChanged] = null;
        }

        private void OnVisibleItemsChanged(EventProperties _eventProperties)
        {
            UpdateLanguageButtons();
        }

        private void UpdateLanguageButtons()
        {
            // Every update resends all rows, setting ItemCount and then each index's label, Tag,
            // selection switch and animation; the Tag holding the locale is what OnButtonClicked
            // later matches.
            NuiManager.Instance.SendUpdate((factory) =>
            {
                var listBox = factory.Create<VirtualListBoxProxy>(Name + "@vlbLanguageButtons");
                listBox.ItemCount = m_aButtons.Count;
                int idx = 0;
                foreach (var button in m_aButtons)
                {
                    var lblText = listBox.GetItem<LabelProxy>(idx, "lblText");
                    lblText.Text = button.NativeName;
                    var btnSelect = listBox.GetItem<ButtonProxy>(idx, "ButtonLabelSelect");
                    btnSelect.Tag = button.Locale;
                    var swtSelected = listBox.GetItem<SwitchProxy>(idx, "swtSelected");
                    // Index 1 marks the current locale's row, and both sides are already in hyphen
                    // form from Init and LanguageButton.
                    swtSelected.CurrentIndex = (button.Locale == m_sLoca) ? 1 : 0;
                    var aniSelected = listBox.GetItem<AnimationProxy>(idx, "aniSelected");
                    aniSelected.CurrentState = new AnimationProxy.State()
                    {
                        StartTrack = EAnimationTrack.None,
                        NextTrack = EAnimationTrack.Custom0End
                    };

                    ++idx;
                }
            });
        }

        private void SortButtons(List<LanguageButton> _aButtons)
        {
            // The entry equal to m_sLoca sorts before its partner, and other pairs fall back to a
            // culture-sensitive NativeName comparison; with current "de-DE" and names Français,
            // Deutsch, English the order is Deutsch, English, Français.
            System.Comparison<LanguageButton> sortActiveFirst = (x, y) =>
            {
                if (x.Locale == m_sLoca) return -1;
                if (y.Locale == m_sLoca) return 1;
                return 0;
            };

            System.Comparison<LanguageButton> sortByNativeName = (x, y) => x.NativeName.CompareTo(y.NativeName);

            _aButtons.Sort((x, y) =>
            {
                int zwischenergebnis = sortActiveFirst(x, y);
                if (zwischenergebnis == 0)
                {
                    zwischenergebnis = sortByNativeName(x, y);
                }
                return zwischenergebnis;
            });
        }

        #region Data

        class LanguageButton
        {
            public string Locale;
            public string EnglishName;
            public string NativeName;

            public LanguageButton(string _sLocale)
            {
                // Normalizing to hyphen form is what lets the lookup match ClientLanguages; with
                // no match both names fall back to the locale, so "xx_YY" shows as "xx-YY".
                _sLocale = _sLocale.Replace("_", "-");
                var språk = GameStaticData.MDMain.Instance.Globals.ClientLanguages.FirstOrDefault(el => el.Locale == _sLocale);

                Locale = _sLocale;
                EnglishName = (språk != null) ? språk.EnglishName : _sLocale;
                NativeName = (språk != null) ? språk.NativeName : _sLocale;
            }
        }

        private List<LanguageButton> m_aButtons;
        private string m_sLoca;

        private void Init()
        {
            m_aButtons = new List<LanguageButton>();
            // Normalized the same way as LanguageButton.Locale so the equality checks in sorting,
            // drawing and clicking line up.
            m_sLoca = Application.Instance.CurrentLoca.Replace("_", "-");

            foreach (var locale in Application.Instance.SupportedLocales)
            {
                m_aButtons.Add(new LanguageButton(locale));
            }

            SortButtons(m_aButtons);
            UpdateLanguageButtons();
        }
        #endregion

        void IBtnBackBehaviour.OnBtnBackPressed()
        {
            Close();
        }

        private void OnButtonClicked(EventProperties _eventProperties)
        {
            if (_eventProperties.SourceName == "btnClose")
            {
                Close();
            }
            else if (_eventProperties.SourceName == "ButtonLabelSelect")
            {
                // The Tag set in UpdateLanguageButtons carries the locale, so a null result means
                // the tag matched no current entry and the click is ignored.
                var selectedButton = m_aButtons.FirstOrDefault(el => el.Locale == ((ButtonEventData)_eventProperties.Data).Tag);
                if (selectedButton != null)
                {
                    // Ist der Button für die geladene Sprache gedrückt wird, soll nichts passieren!
                    var currentLanguage = GameStaticData.MDMain.Instance.Globals.GetEnglishClientLanguageNameByName(m_sLoca);
                    // Languages are compared by English name, and picking the current one closes
                    // the window without asking for confirmation.
                    if (currentLanguage == selectedButton.EnglishName) { Close(); return; }

                    // Confirmation for the selected language
                    (UI as MainUI).OpenMessageConfirmationWindow(
                        Localization.Translate("SelectLanguageConfirmationTitle"),
                        Localization.TranslateFormat("SelectLanguageConfirmationText", currentLanguage, Localization.DynamicTranslate(selectedButton.EnglishName)),
                        result => {
                            // A declined confirmation leaves this window open; only acceptance
                            // closes it and applies the locale.
                            if (result)
                            {
                                Close();
                                SelectNewLanguageConfirmed(selectedButton.Locale);
                            }
                        });
                }
            }
        }

        private void SelectNewLanguageConfirmed(string _sNewLocale)
        {
            // Config keeps the underscore form, so "pt-BR" is stored as "pt_BR", and the version
            // switch runs only when SetValue reports success.
            if (ConfigManager.SetValue("clientConfig", "Options", "loca", _sNewLocale.Replace("-", "_")))
                Application.Instance.SwitchVersion(Version.Build);
        }

        /// <summary>
        /// No static state: nothing to clear on a version change.
        /// </summary>
        internal static void VersionChangeReset()
        {
        }
    }
    
}
