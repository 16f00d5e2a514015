/*
 * Maps a support strength onto one of seven button texture sets for the support button.
 * GetButtonTextureBySupportStrength turns the strength into a group index using the region display
 * thresholds from the loaded static data. It then passes that index to
 * GetButtonTextureBySupportGroup, which fills a ButtonIcon with texture names for the four button
 * states. Whether the player has already sent support picks between two texture families for
 * groups 1 to 6; group 0 is the same in both.
 */
namespace Frontend.UI.Windows.Support
{
    using GameStaticData;

    public static class SupportIcons
    {
        /// <summary>
        /// Callers pass the strength as a percentage. The result is the icon for the first
        /// threshold entry that the fraction does not exceed, falling back to the last entry.
        /// </summary>
        public static ButtonIcon GetButtonTextureBySupportStrength(float _fSupportStrength, bool _bPlayerHasSentSupport)
        {
            // Scales to a fraction so it can be compared with MinThreshold; 75 becomes 0.75.
            float fStrength = _fSupportStrength / 100f;
            MDRegionDisplaySupportData[] displaySupportData = MDMain.Instance.Region.DisplaySupportData;
            int length = displaySupportData.Length;
            for (int i = 0; i < length; i++)
            {
                // The first entry whose MinThreshold is at or above the fraction wins, so the
                // entries must rise in threshold for this to pick a band. With thresholds 0, 0.5
                // and 1.0, a strength of 60 gives 0.6, passes entries 0 and 1, and returns group
                // 2. Exactly 50 stops at entry 1, because equality also returns. A NaN strength
                // makes the comparison false and returns group 0.
                if (!(fStrength > displaySupportData[i].MinThreshold))
                {
                    return GetButtonTextureBySupportGroup(i, _bPlayerHasSentSupport);
                }
            }
            // Reached when the fraction exceeds every threshold, which clamps to the last group.
            // With an empty table this passes -1, which matches no case and yields an icon whose
            // names are all null.
            return GetButtonTextureBySupportGroup(length - 1, _bPlayerHasSentSupport);
        }

        /// <summary>
        /// Highlight and pressed always share one texture. Indexes outside 0 to 6 match no case and
        /// return the default struct, with all four names null.
        /// </summary>
        public static ButtonIcon GetButtonTextureBySupportGroup(int _iSupportStrengthGroup, bool _bPlayerHasSentSupport)
        {
            // ButtonIcon is a struct, so the caller receives its own copy of the filled-in names.
            ButtonIcon icon = new ButtonIcon();
            if (_bPlayerHasSentSupport)
            {
                switch (_iSupportStrengthGroup)
                {
                    case 0:
                        icon.BtnTextureNormal = "BtnIconSupportNormal";
                        icon.BtnTextureHighlight = icon.BtnTexturePressed = "BtnIconSupportPressed";
                        icon.BtnTextureDisabled = "BtnIconSupportDisabled";
                        break;

                    case 1:
                        icon.BtnTextureNormal = "IconSupportNoSupportSent";
                        icon.BtnTextureHighlight = icon.BtnTexturePressed = "IconSupportNoSupportSentHighlight";
                        icon.BtnTextureDisabled = "IconSupportNoSupportSentDisabled";
                        break;

                    case 2:
                        icon.BtnTextureNormal = "IconSupportSomeSupportSent";
                        icon.BtnTextureHighlight = icon.BtnTexturePressed = "IconSupportSomeSupportSentHighlight";
                        icon.BtnTextureDisabled = "IconSupportSomeSupportSentDisabled";
                        break;

                    case 3:
                        icon.BtnTextureNormal = "IconSupportFullNormal";
                        icon.BtnTextureHighlight = icon.BtnTexturePressed = "IconSupportFullPressed";
                        icon.BtnTextureDisabled = "IconSupportFullDisabled";
                        break;

                    case 4:
                        icon.BtnTextureNormal = "IconSupport150Normal";
                        icon.BtnTextureHighlight = icon.BtnTexturePressed = "IconSupport150Pressed";
                        icon.BtnTextureDisabled = "IconSupport150Disabled";
                        break;

                    case 5:
                        icon.BtnTextureNormal = "IconSupport200Normal";
                        icon.BtnTextureHighlight = icon.BtnTexturePressed = "IconSupport200Pressed";
                        icon.BtnTextureDisabled = "IconSupport200Disabled";
                        break;

                    case 6:
                        icon.BtnTextureNormal = "IconSupport300Normal";
                        icon.BtnTextureHighlight = icon.BtnTexturePressed = "IconSupport300Pressed";
                        icon.BtnTextureDisabled = "IconSupport300Disabled";
                        break;
                }
            }
            else
            {
                // Without sent support, groups 1 to 6 use the White variants of the same sets.
                switch (_iSupportStrengthGroup)
                {
                    case 0:
                        icon.BtnTextureNormal = "BtnIconSupportNormal";
                        icon.BtnTextureHighlight = icon.BtnTexturePressed = "BtnIconSupportPressed";
                        icon.BtnTextureDisabled = "BtnIconSupportDisabled";
                        break;

                    case 1:
                        icon.BtnTextureNormal = "IconSupportNoSupportNormalWhite";
                        icon.BtnTextureHighlight = icon.BtnTexturePressed = "IconSupportNoSupportPressedWhite";
                        icon.BtnTextureDisabled = "IconSupportNoSupportDisabledWhite";
                        break;

                    case 2:
                        icon.BtnTextureNormal = "IconSupportSomeSupportNormalWhite";
                        icon.BtnTextureHighlight = icon.BtnTexturePressed = "IconSupportSomeSupportPressedWhite";
                        icon.BtnTextureDisabled = "IconSupportSomeSupportDisabledWhite";
                        break;

                    case 3:
                        icon.BtnTextureNormal = "IconSupportFullSupportNormalWhite";
                        icon.BtnTextureHighlight = icon.BtnTexturePressed = "IconSupportFullSupportPressedWhite";
                        icon.BtnTextureDisabled = "IconSupportFullSupportDisabledWhite";
                        break;

                    case 4:
                        icon.BtnTextureNormal = "IconSupport150NormalWhite";
                        icon.BtnTextureHighlight = icon.BtnTexturePressed = "IconSupport150PressedWhite";
                        icon.BtnTextureDisabled = "IconSupport150DisabledWhite";
                        break;

                    case 5:
                        icon.BtnTextureNormal = "IconSupport200NormalWhite";
                        icon.BtnTextureHighlight = icon.BtnTexturePressed = "IconSupport200PressedWhite";
                        icon.BtnTextureDisabled = "IconSupport200DisabledWhite";
                        break;

                    case 6:
                        icon.BtnTextureNormal = "IconSupport300NormalWhite";
                        icon.BtnTextureHighlight = icon.BtnTexturePressed = "IconSupport300PressedWhite";
                        icon.BtnTextureDisabled = "IconSupport300DisabledWhite";
                        break;
                }
            }
            return icon;
        }

        /// <summary>
        /// Texture names for the four visual states of one button; any field left unset stays null.
        /// </summary>
        public struct ButtonIcon
        {
            public string BtnTextureNormal;
            public string BtnTextureHighlight;
            public string BtnTexturePressed;
            public string BtnTextureDisabled;
        }
    }
}
