/*
 * Binds one card in a list box to static game data for a unit, tactical weapon or building, and
 * sets the card's widgets through proxies. Each widget is found by a path made of the list layout
 * path, the element node name, "@" and a child name, and every method creates a fresh proxy from
 * the factory it is given. Initialize looks up the data record for the card type and id, fills in
 * labels, icons and switch indices, and sets the defense flag. UpdateHeaderDecoration later reads
 * that flag, so Initialize should run before SetBackgroundEnabled changes anything.
 */
using System;
using Magma.NUI.Proxy;
using Magma.NUI;
using GameStaticData;
using Frontend.UI.Util;
using SyraLin.Localization;


namespace Frontend.UI.Windows.Base
{
    /// <summary>
    /// Holds no proxies between calls: the only UI state it keeps is the background flag and the
    /// lazily built list box child, and everything else is rebuilt from the node path on each call.
    /// </summary>
    public class UnitCardEntry
    {
        /// <summary>
        /// Chooses which static data table Initialize reads, and its name is written into the
        /// element node name, for example "Unit:5". None matches no case in Initialize, so every
        /// widget gets its default values.
        /// </summary>
        public enum EUnitCardType
        {
            None,
            Unit,
            TacticalWeapon,
            Building
        }

        private ListBoxChild m_UIElement = null;
        private EUnitCardType m_eUnitCardType = EUnitCardType.None;
        private string m_sListLayoutPath;
        private int m_iMDId;
        /// <summary>
        /// Stays false until Initialize runs, so a header update before then picks the offense
        /// header.
        /// </summary>
        private bool m_bIsDefense;
        /// <summary>
        /// A value of -1 means no override; any other value takes the place of the data id in the
        /// node name, which gives two cards with the same data id different nodes.
        /// </summary>
        private int m_iOverrideElementId = -1;
        private bool m_UIPreloaded = false;

        /// <summary>
        /// Starts as true, so SetBackgroundEnabled(true) does nothing until a call with false has
        /// been made.
        /// </summary>
        private bool m_bBackgroundEnabled = true;

        /// <summary>
        /// Only stores the arguments; no widget is touched until Initialize is called.
        /// </summary>
        public UnitCardEntry(EUnitCardType _eUnitCardType, int _iMDId, string _sListLayoutPath, int _iOverrideElementId = -1)
        {
            m_eUnitCardType = _eUnitCardType;
            m_iMDId = _iMDId;
            m_sListLayoutPath = _sListLayoutPath;
            m_iOverrideElementId = _iOverrideElementId;
        }

        public void Initialize(ProxyFactory _factory)
        {
            string sDisplayName = "";
            string sShortDescription = "";
            string sIcon = "";
            string sIconDisabled = "";

            int iPointCost = 0;
            int iSquadSize = 0;
            int iOffenseDefenseIndex = 0;
            bool bShowBuildLimit = false;

            // Starts as defense; only an Offense-side unit or a tactical weapon clears it, so
            // buildings always count as defense.
            m_bIsDefense = true;

            switch (m_eUnitCardType)
            {
                case EUnitCardType.Unit:
                    // The stored id is cast to the unit enum, so MDId must hold a valid unit key
                    // for this card type.
                    MDUnit mdUnit = MDMain.Instance.Units.GetByKey((EUnitType)MDId);
                    if (mdUnit.Side == ECombatSide.Offense)
                    {
                        m_bIsDefense = false;
                    }

                    sDisplayName = Localization.DynamicTranslate(mdUnit.Visuals.DisplayName);
                    sShortDescription = Localization.DynamicTranslate(mdUnit.Visuals.DescriptionShort);
                    // Defense units show their support point cost and every other side shows its
                    // command point cost.
                    iPointCost = mdUnit.Side == ECombatSide.Defense ? mdUnit.SupportPointCost : mdUnit.CommandPointCost;
                    sIcon = mdUnit.Visuals.Icon;
                    sIconDisabled = mdUnit.Visuals.IconDisabled;
                    // Infantry switches the squad display to index 1, while all other units keep
                    // 0. The image index maps infantry roles: against infantry 0, against vehicles
                    // 1, against structures 2, against air 3. Any infantry type not listed keeps
                    // 0.
                    if (mdUnit.UnitCategory == EUnitCategory.Infantry)
                    {
                        iSquadSize = 1;
                        switch (mdUnit.Type)
                        {
                            case EUnitType.OFFInfVsInf:
                            case EUnitType.DEFInfVsInfMobile:
                                iOffenseDefenseIndex = 0;
                                break;
                            case EUnitType.OFFInfVsStr:
                                iOffenseDefenseIndex = 2;
                                break;
                            case EUnitType.DEFInfVsVehMobile:
                            case EUnitType.OFFInfVsVeh:
                                iOffenseDefenseIndex = 1;
                                break;
                            case EUnitType.DEFInfVsAirMobile:
                                iOffenseDefenseIndex = 3;
                                break;
                        }
                    }
                    break;

                // Tactical weapons always count as offense and set no point cost, so the points
                // switch below ends on index 2 and hides them.
                case EUnitCardType.TacticalWeapon:
                    m_bIsDefense = false;
                    MDTacticalWeapon mdTacticalWeapon = MDMain.Instance.TacticalWeapons.GetByKey((ETacticalWeapon)MDId);
                    sDisplayName = Localization.DynamicTranslate(mdTacticalWeapon.Visuals.DisplayNameLocaTag);
                    sShortDescription = Localization.DynamicTranslate(mdTacticalWeapon.Visuals.DescriptionShort);
                    sIcon = mdTacticalWeapon.Visuals.Icon;
                    sIconDisabled = mdTacticalWeapon.Visuals.IconDisabled;
                    break;

                // Buildings are looked up with GetById on the raw id, not with an enum key. They
                // have no point cost and are the only type that shows the build limit.
                case EUnitCardType.Building:
                    MDBuilding mdBuilding = MDMain.Instance.Buildings.GetById(MDId);

                    sDisplayName = Localization.DynamicTranslate(mdBuilding.Visuals.DisplayName);
                    sShortDescription = Localization.DynamicTranslate(mdBuilding.Visuals.DescriptionShort);
                    sIcon = mdBuilding.Visuals.Icon;
                    sIconDisabled = mdBuilding.Visuals.IconDisabled;
                    bShowBuildLimit = true;
                    break;
            }

            // Computed once here because the property formats a new string on each access.
            string sNodeFullPath = NodeFullPath;
            SwitchProxy swtSquadUnitElement = _factory.Create<SwitchProxy>(string.Format("{0}@swtSquadUnit", sNodeFullPath));
            swtSquadUnitElement.CurrentIndex = iSquadSize;

            SwitchProxy swtSquadImageElement = _factory.Create<SwitchProxy>(string.Format("{0}@swtSquadImage", sNodeFullPath));
            swtSquadImageElement.CurrentIndex = iOffenseDefenseIndex;


            // set unit picture
            BitmapProxy bmpPortraitEnabled = _factory.Create<BitmapProxy>(string.Format("{0}@bmpPortraitEnabled", sNodeFullPath));
            bmpPortraitEnabled.Texture = sIcon;

            BitmapProxy bmpPortrait = _factory.Create<BitmapProxy>(string.Format("{0}@bmpPortraitDisabled", sNodeFullPath));
            bmpPortrait.Texture = sIconDisabled;

            LabelProxy lblUnitName = _factory.Create<LabelProxy>(string.Format("{0}@lblUnitName", sNodeFullPath));
            lblUnitName.Text = sDisplayName;

            LabelProxy lblUnitDescription = _factory.Create<LabelProxy>(string.Format("{0}@lblUnitDescription", sNodeFullPath));
            lblUnitDescription.Text = sShortDescription;

            SwitchProxy swtPointsVisible = _factory.Create<SwitchProxy>(string.Format("{0}@swtPoints", sNodeFullPath));
            // The points switch uses index 1 for the defense label, 0 for the offense label and 2
            // to hide both. For example, a defense unit with support cost 3 selects index 1 and
            // the label reads "3", while a cost of 0 selects index 2.
            if (iPointCost > 0)
            {
                if (m_bIsDefense == true)
                {
                    swtPointsVisible.CurrentIndex = 1; // show defense points label
                }
                else
                {
                    swtPointsVisible.CurrentIndex = 0; // show offence points label
                }

                // Set only when points are shown, so a hidden label keeps whatever text it had
                // before.
                LabelProxy lblPoints = _factory.Create<LabelProxy>(string.Format("{0}@lblPoints.lblText", sNodeFullPath));
                lblPoints.Text = iPointCost.ToString();
            }
            else
            {
                swtPointsVisible.CurrentIndex = 2; // hide all
            }

            SwitchProxy swtBuildLimitVisible = _factory.Create<SwitchProxy>(string.Format("{0}@swtBuildLimitVisible", sNodeFullPath));
            swtBuildLimitVisible.CurrentIndex = bShowBuildLimit ? 1 : 0;

            // store ui object information in button
            ButtonProxy btnTacticalWeapon = _factory.Create<ButtonProxy>(string.Format("{0}@btnUnitItemCard", sNodeFullPath));
            btnTacticalWeapon.Tag = ElementNodeName;

            ButtonProxy btnInfo = _factory.Create<ButtonProxy>(string.Format("{0}@btnInfo", sNodeFullPath));
            btnInfo.Tag = ElementNodeName;

            // Runs last so it sees the final value of m_bIsDefense for this card type.
            UpdateHeaderDecoration(_factory);
        }

        /// <summary>
        /// Like most visibility switches here, index 0 means visible and 1 means hidden; the lock
        /// icon, buff icon, complete tick and green description switches use the reverse order.
        /// </summary>
        public void SetUnitDescriptionVisible(bool _bVisible, ProxyFactory _factory)
        {
            SwitchProxy swtUnitDescription = _factory.Create<SwitchProxy>(string.Format("{0}@swtUnitDescriptionVisible", NodeFullPath));
            swtUnitDescription.CurrentIndex = _bVisible ? 0 : 1;
        }

        /// <summary>
        /// Changes only the main card button's enabled state; its visibility is set by a separate
        /// switch in SetButtonVisible.
        /// </summary>
        public void SetButtonEnabled(bool _bEnabled, ProxyFactory _factory)
        {
            ButtonProxy btnTacticalWeapon = _factory.Create<ButtonProxy>(string.Format("{0}@btnUnitItemCard", NodeFullPath));
            btnTacticalWeapon.Enabled = _bEnabled;
        }

        public void SetButtonVisible(bool _bVisible, ProxyFactory _factory)
        {
            SwitchProxy btnTacticalWeapon = _factory.Create<SwitchProxy>(string.Format("{0}@swtUnitButtonVisible", NodeFullPath));
            btnTacticalWeapon.CurrentIndex = _bVisible ? 0 : 1;
        }

        public void SetButtonText(string _sText, ProxyFactory _factory)
        {
            LabelProxy btnTacticalWeapon = _factory.Create<LabelProxy>(string.Format("{0}@btnUnitItemCard.lblText", NodeFullPath));
            btnTacticalWeapon.Text = _sText;
        }

        public void SetLevel(int _iLevel, ProxyFactory _factory)
        {
            LabelProxy lblLevel = _factory.Create<LabelProxy>(string.Format("{0}@lblLevel.lblTechLevel", NodeFullPath));
            lblLevel.Text = _iLevel.ToString();
        }

        public void SetTimeVisible(bool _bVisible, ProxyFactory _factory)
        {
            SwitchProxy swtTimeVisible = _factory.Create<SwitchProxy>(string.Format("{0}@swtTimeVisible", NodeFullPath));
            swtTimeVisible.CurrentIndex = _bVisible ? 0 : 1;
        }

        /// <summary>
        /// Both formatting flags are false here, unlike the progress bar's time-left label.
        /// </summary>
        public void SetTimeSeconds(int _iSeconds, ProxyFactory _factory)
        {
            LabelProxy lblTime = _factory.Create<LabelProxy>(string.Format("{0}@lblTime.lblText", NodeFullPath));
            lblTime.Text = Time.FormatSeconds(_iSeconds, false, false);
        }

        /// <summary>
        /// Reversed order: index 1 shows the lock icon.
        /// </summary>
        public void SetLockIconVisible(bool _bVisible, ProxyFactory _factory)
        {
            SwitchProxy swtLockIcon = _factory.Create<SwitchProxy>(string.Format("{0}@swtLockIconVisible", NodeFullPath));
            swtLockIcon.CurrentIndex = _bVisible ? 1 : 0;
        }

        public void SetBottomDescriptionText(string _sText, ProxyFactory _factory)
        {
            LabelProxy lblBottomDescription = _factory.Create<LabelProxy>(string.Format("{0}@lblBottomDescription", NodeFullPath));
            lblBottomDescription.Text = _sText;
        }

        public void SetBottomDescriptionVisible(bool _bVisible, ProxyFactory _factory)
        {
            SwitchProxy swtBottomDescriptionVisible = _factory.Create<SwitchProxy>(string.Format("{0}@swtBottomDecriptionVisible", NodeFullPath));
            swtBottomDescriptionVisible.CurrentIndex = _bVisible ? 0 : 1;
        }

        public void SetProgressBarVisible(bool _bVisible, ProxyFactory _factory)
        {
            SwitchProxy swtProgressBarVisible = _factory.Create<SwitchProxy>(string.Format("{0}@swtProgressBarVisibility", NodeFullPath));
            swtProgressBarVisible.CurrentIndex = _bVisible ? 0 : 1;
        }

        /// <summary>
        /// The slider shows elapsed time, which is the complete time minus the remaining time. For
        /// example, 600 complete and 150 remaining gives a value of 450 out of 600. A finish cost
        /// above 0 selects free speedup index 0, and a cost of 0 or less selects 1. The second
        /// formatting flag is true only from 60 remaining seconds up.
        /// </summary>
        public void SetProgressBarValues(int _iRemainingResearchSeconds, int _iCompleteResearchTimeSeconds, long _iFinishCosts, ProxyFactory _factory)
        {
            SliderProxy sliProgressBar = _factory.Create<SliderProxy>(string.Format("{0}@progressBar.sliderConstructionProgress", NodeFullPath));
            // Value is set before Maximum, so for a moment the value is checked against the old
            // maximum; whether the slider clamps it depends on the proxy.
            sliProgressBar.Value = _iCompleteResearchTimeSeconds - _iRemainingResearchSeconds;
            sliProgressBar.Maximum = _iCompleteResearchTimeSeconds;

            SwitchProxy swtFreeSpeedup = _factory.Create<SwitchProxy>(string.Format("{0}@swtFreeSpeedup", NodeFullPath));
            swtFreeSpeedup.CurrentIndex = (_iFinishCosts > 0) ? 0 : 1;

            LabelProxy lblTimeLeft = _factory.Create<LabelProxy>(string.Format("{0}@progressBar.lblTimeLeft", NodeFullPath));
            lblTimeLeft.Text = Time.FormatSeconds(_iRemainingResearchSeconds, _iRemainingResearchSeconds > 59, true);
        }

        public void SetResourceVisible(bool _bVisible, ProxyFactory _factory)
        {
            SwitchProxy swtResourceVisibility = _factory.Create<SwitchProxy>(string.Format("{0}@swtResourceVisible", NodeFullPath));
            swtResourceVisibility.CurrentIndex = _bVisible ? 0 : 1;
        }

        public void SetProgressionResourceVisible(bool _bVisible, ProxyFactory _factory)
        {
            SwitchProxy swtProgressionResourceVisibility = _factory.Create<SwitchProxy>(string.Format("{0}@swtProgressionResourceVisible", NodeFullPath));
            swtProgressionResourceVisibility.CurrentIndex = _bVisible ? 0 : 1;
        }

        public void SetPortraitEnabled(bool _bEnabled, ProxyFactory _factory)
        {
            SwitchProxy swtPortraitEnabled = _factory.Create<SwitchProxy>(string.Format("{0}@swtPortrait", NodeFullPath));
            swtPortraitEnabled.CurrentIndex = _bEnabled ? 0 : 1;
        }

        /// <summary>
        /// Returns early when nothing changed, which avoids creating proxies and redoing the
        /// header.
        /// </summary>
        public void SetBackgroundEnabled(bool _bEnabled, ProxyFactory _factory)
        {
            if (m_bBackgroundEnabled == _bEnabled)
            {
                return;
            }

            m_bBackgroundEnabled = _bEnabled;

            SwitchProxy swtBackgroundEnabled = _factory.Create<SwitchProxy>(string.Format("{0}@swtBackgroundDecoration", NodeFullPath));
            swtBackgroundEnabled.CurrentIndex = m_bBackgroundEnabled ? 0 : 1;

            // The header depends on the background flag, so it has to be chosen again whenever the
            // flag changes.
            UpdateHeaderDecoration(_factory);
        }

        /// <summary>
        /// Reversed order: index 1 shows the buff icon.
        /// </summary>
        public void SetBuffIconVisible(bool _bVisible, ProxyFactory _factory)
        {
            SwitchProxy swtBuffIconVisibility = _factory.Create<SwitchProxy>(string.Format("{0}@swtBuffIconVisibility", NodeFullPath));
            swtBuffIconVisibility.CurrentIndex = _bVisible ? 1 : 0;
        }

        public void SetBuildingLimitText(string _sText, ProxyFactory _factory)
        {
            LabelProxy lblBuildLimit = _factory.Create<LabelProxy>(string.Format("{0}@IconLabelBuildLimit.lblText", NodeFullPath));
            lblBuildLimit.Text = _sText;
        }

        /// <summary>
        /// Reversed order: index 1 shows the tick.
        /// </summary>
        public void SetCompleteTickVisible(bool _bVisible, ProxyFactory _factory)
        {
            SwitchProxy swtTickVisible = _factory.Create<SwitchProxy>(string.Format("{0}@swtCompleteTickVisible", NodeFullPath));
            swtTickVisible.CurrentIndex = _bVisible ? 1 : 0;
        }

        /// <summary>
        /// Reversed order: index 1 shows the green description.
        /// </summary>
        public void SetGreenDescriptionVisible(bool _bVisible, ProxyFactory _factory)
        {
            SwitchProxy swtGreenDescriptionVisible = _factory.Create<SwitchProxy>(string.Format("{0}@swtGreenDescriptionVisible", NodeFullPath));
            swtGreenDescriptionVisible.CurrentIndex = _bVisible ? 1 : 0;
        }

        public void SetGreenDescriptionText(string _sText, ProxyFactory _factory)
        {
            LabelProxy lblGreenDescription = _factory.Create<LabelProxy>(string.Format("{0}@lblGreenDescription", NodeFullPath));
            lblGreenDescription.Text = _sText;
        }

        public void SetInfoButtonEnabled(bool _bEnabled, ProxyFactory _factory)
        {
            ButtonProxy infoButton = _factory.Create<ButtonProxy>(string.Format("{0}@btnInfo", NodeFullPath));
            infoButton.Enabled = _bEnabled;
        }

        /// <summary>
        /// Picks the header child by name instead of by index. Buildings always get "grpEmpty"
        /// whatever the background setting. Other cards get the defense or offense header while the
        /// background is enabled, and the disabled header otherwise.
        /// </summary>
        private void UpdateHeaderDecoration(ProxyFactory _factory)
        {
            string sHeaderPath;

            if (m_eUnitCardType == EUnitCardType.Building)
            {
                sHeaderPath = "grpEmpty";
            }
            else if (m_bBackgroundEnabled)
            {
                sHeaderPath = m_bIsDefense ? "bmpHeaderDefense" : "bmpHeaderOffense";
            }
            else
            {
                sHeaderPath = "bmpHeaderDisabled";
            }

            SwitchProxy swtHeaderDecoration = _factory.Create<SwitchProxy>(string.Format("{0}@swtHeaderDecoration", NodeFullPath));
            swtHeaderDecoration.SetCurrentIndexByChildName(sHeaderPath);
        }

        /// <summary>
        /// Recomputed on every access, for example "layoutPath.Building:3", so changing MDId moves
        /// all later widget lookups to a different node.
        /// </summary>
        public string NodeFullPath
        {
            get
            {
                return string.Format("{0}.{1}", m_sListLayoutPath, ElementNodeName);
            }
        }

        /// <summary>
        /// string.Format writes the enum by its name, so a building card with id 3 and no override
        /// becomes "Building:3", and an override id of 9 would make it "Building:9".
        /// </summary>
        public string ElementNodeName
        {
            get
            {
                return string.Format("{0}:{1}", m_eUnitCardType, m_iOverrideElementId != -1 ? m_iOverrideElementId : m_iMDId);
            }
        }

        /// <summary>
        /// Built once, on first access, from the node name at that moment; a later change to MDId
        /// does not rename it.
        /// </summary>
        public ListBoxChild UIElement
        {
            get
            {
                if (m_UIElement == null)
                {
                    m_UIElement = new ListBoxChild("UnitItemCard", ElementNodeName);
                }

                return m_UIElement;
            }
        }

        public EUnitCardType CardType
        {
            get
            {
                return m_eUnitCardType;
            }
        }

        /// <summary>
        /// The setter changes the node path used by later calls, but it does not redo Initialize or
        /// change the cached list box child.
        /// </summary>
        public int MDId
        {
            get
            {
                return m_iMDId;
            }

            set
            {
                m_iMDId = value;
            }
        }

        /// <summary>
        /// Only stored and returned here, with no effect on the rest of this class.
        /// </summary>
        public bool UIPreloaded
        {
            get
            {
                return m_UIPreloaded;
            }

            set
            {
                m_UIPreloaded = value;
            }
        }
    }
}
