/*
 * Shows a popup with the stats of one unit type or one tactical weapon, chosen by an upgrade type
 * and a static-data id, in either a basic-info or a level-up form. Open stores the id and the
 * mode, snapshots the story event buff lists, builds the layout and subscribes to story event
 * changes; Close undoes the subscription and the back-button registration, so the two calls must
 * be paired. Each layout builder first gathers static data and the player's levels into locals,
 * then pushes labels, icons, the mesh and switch pages through NuiManager.SendUpdate proxies
 * addressed by this window's Name. While a buff applies, OnUIUpdateTick keeps the remaining-time
 * label current, and a release over a stat group opens a localized tooltip placed relative to the
 * window rectangle stored by OnSizeChanged. When Frontend.Version.UseOldVersion is set, both
 * builders hand over to their ...Old counterparts, which differ in the damage icon choice, two
 * icon paths and the tactical damage figure.
 */
namespace Frontend.UI.Windows.Base
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Frontend.DataExtensions;
    using Frontend.UI.Util;
    using Frontend.UI.Windows;
    using Frontend.UI.Windows.Main;
    using Magma.NUI;
    using Magma.NUI.Events;
    using Magma.NUI.Proxy;
    using SyraLin.Localization;
    using SyraLin.Math;
    using SyraLin.Util;

    using SimulationShared;

    /// <summary>
    /// Implements IBtnBackBehaviour so the back controller can close the popup; registration lasts
    /// from Open to Close.
    /// </summary>
    public class UnitInformationWindow : Window<BaseUI>, IBtnBackBehaviour
    {
        /// <summary>
        /// Read as bit flags with &amp; and HasFlag: BasicInfo is 1 and UpgradeInfo is 2, so they
        /// occupy separate bits. When both are set, every title and layout test checks UpgradeInfo
        /// first, so the level-up form wins. With None (0) neither title branch runs and the title
        /// stays empty.
        /// </summary>
        public enum EInformationType
        {
            None,
            BasicInfo,
            UpgradeInfo
        }

        /// <summary>
        /// Chosen in OnInputDeviceUp from the path of the released control. Each value other than
        /// None maps to a pair of "TT &lt;name&gt; Title" and "TT &lt;name&gt; Description"
        /// localization keys; None means the release was not over any stat group and no tooltip
        /// opens.
        /// </summary>
        public enum EToolTipType
        {
            None,
            UnitHealth,
            UnitDamagePrimary,
            UnitDamageRest,
            UnitRange,
            UnitSpeed,
            CommandPoints,
            SupportPoints,
            TacticalWeaponHealDuration,
            TacticalWeaponHeal,
            TacticalWeaponRange,
            TacticalWeaponDamage,
            TacticalWeaponDisable0,
            TacticalWeaponDisable1,
            TacticalWeaponDisable2
        }

        #region constructors and destructors

        /// <summary>
        /// Loads the same layout file that PreloadElements registers, on the InformationWindow
        /// layer. Touch end and mouse button up are both routed to OnInputDeviceUp, which casts the
        /// event data to MouseEventData, so both event kinds must carry that data type.
        /// </summary>
        public UnitInformationWindow(BaseUI _baseUI) : base(_baseUI, "GUI/Base/UnitInformationWindow.raw.nui", EWindowLayer.InformationWindow, "", true)
        {
            EventHandlers[EventType.ControlClicked] = OnButtonClicked;

            EventHandlers[EventType.SizeChanged] = OnSizeChanged;
            // Registering both release events lets a tap open a stat tooltip the same way a mouse
            // click does.
            EventHandlers[EventType.TouchEnd] = OnInputDeviceUp;
            EventHandlers[EventType.MouseButtonUp] = OnInputDeviceUp;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Adds this window's layout file to the preload tracker; the path must stay identical to
        /// the one passed to the base constructor for both to refer to the same template.
        /// </summary>
        public static void PreloadElements(PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/Base/UnitInformationWindow.raw.nui", false);
        }

        /// <summary>
        /// _eUpgradeType picks the layout: UnitLevel reads _iMDId as a unit type, TacticalWeapon
        /// reads it as a tactical weapon id, and any other value builds nothing but still opens the
        /// window. Each call adds one StoryEventChanged handler, so every Open needs a matching
        /// Close before the next Open, otherwise one story change triggers several rebuilds.
        /// </summary>
        public void Open(GameStaticData.EUpgradeType _eUpgradeType, int _iMDId, EInformationType _eInformationType)
        {
            Frontend.Helper.BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);

            m_iMDId = _iMDId;
            m_eInformationType = _eInformationType;
            m_eUpgradeType = _eUpgradeType;

            // Cleared before the builders run; they set it again only when the looked-up unit or
            // weapon exists, so an unknown id leaves the buff banner and the tick timer off.
            m_bBuffed = false;

            // These snapshots are refreshed only in OnStoryEventChanged; the builders read the
            // fields, not the story event manager, so both places must fill all three lists.
            m_aCurrentlyBuffedUnits = Application.Instance.StoryEventManager.CurrentlyBuffedUnits;

            m_aCurrentlyBuffedTacticalWeapons = Application.Instance.StoryEventManager.CurrentlyBuffedTacticalWeapons;

            m_aCurrentStoryModifiers = Application.Instance.StoryEventManager.CurrentStoryModifiers;

            // Must run before the subscription and before the window opens, so the first visible
            // frame already holds the chosen unit or weapon.
            switch (_eUpgradeType)
            {
                case GameStaticData.EUpgradeType.UnitLevel:
                    UpdateUnitLayout();
                    break;

                case GameStaticData.EUpgradeType.TacticalWeapon:
                    UpdateTacticalWeaponLayout();
                    break;
            }

            // Subscribed after the first layout is built, so the handler only ever rebuilds a
            // window that was already filled once.
            Application.Instance.StoryEventManager.StoryEventChanged += OnStoryEventChanged;

            // The window is shown only after the clearing and filling updates have been sent.
            Open(false);
        }

        /// <summary>
        /// Undoes Open: the back-button registration and the story event handler are removed before
        /// the base Close(true), so a story change can no longer rebuild the closing window. Both
        /// the close button and the back button come through here.
        /// </summary>
        public void Close()
        {
            Frontend.Helper.BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);

            Application.Instance.StoryEventManager.StoryEventChanged -= OnStoryEventChanged;

            Close(true);
        }

        #endregion

        #region private methods

        /// <summary>
        /// Takes the same path as btnClose, so deregistration and unsubscribing happen whichever
        /// way the popup is dismissed.
        /// </summary>
        void IBtnBackBehaviour.OnBtnBackPressed()
        {
            Close();
        }

        /// <summary>
        /// Runs every UI tick but works only while the shown unit or weapon is buffed. It rewrites
        /// the buff caption for the current layout type and appends the remaining time after a
        /// leading space; RemainingStoryEventSteps is cast to int and passed to FormatSeconds as it
        /// is. The caption matches what the builders write, so in practice this keeps the timer
        /// text current.
        /// </summary>
        public override void OnUIUpdateTick()
        {
            base.OnUIUpdateTick();

            if (m_bBuffed)
            {
                // Computed before the update lambda, so the label gets the value read on this
                // tick.
                string sRemainingTime = Frontend.UI.Util.Time.FormatSeconds((int)Application.Instance.StoryEventManager.RemainingStoryEventSteps, false, false);
                NuiManager.Instance.SendUpdate((factory) =>
                {
                    var lblStoryBuff = factory.Create<LabelProxy>(Name + "@lblStoryBuff");
                    switch (m_eUpgradeType)
                    {
                        case GameStaticData.EUpgradeType.UnitLevel:
                            lblStoryBuff.Text = Localization.Translate("StoryEvents_BuffedUnitNoTimer");
                            break;

                        case GameStaticData.EUpgradeType.TacticalWeapon:
                            lblStoryBuff.Text = Localization.Translate("StoryEvents_BuffedTWNoTimer");
                            break;
                    }

                    var lblStoryBuffRemainingTime = factory.Create<LabelProxy>(Name + "@lblStoryBuffRemainingTime");
                    lblStoryBuffRemainingTime.Text = " " + sRemainingTime;
                });
            }
        }

        #endregion

        #region private event handling methods

        void OnButtonClicked(EventProperties _eventProperties)
        {
            // Matches any control whose source path contains btnClose, so a close button nested
            // anywhere in the window also closes it.
            if (_eventProperties.SourcePath.Contains("btnClose"))
            {
                Close();
            }
        }

        /// <summary>
        /// Re-reads all three buff lists and rebuilds the current layout from scratch, so a story
        /// event that starts or ends while the popup is open shows at once. m_bBuffed is not
        /// cleared here; the builders overwrite it whenever their unit or weapon is found.
        /// </summary>
        private void OnStoryEventChanged()
        {
            m_aCurrentlyBuffedUnits = Application.Instance.StoryEventManager.CurrentlyBuffedUnits;

            m_aCurrentlyBuffedTacticalWeapons = Application.Instance.StoryEventManager.CurrentlyBuffedTacticalWeapons;

            m_aCurrentStoryModifiers = Application.Instance.StoryEventManager.CurrentStoryModifiers;

            switch (m_eUpgradeType)
            {
                case GameStaticData.EUpgradeType.UnitLevel:
                    UpdateUnitLayout();
                    break;

                case GameStaticData.EUpgradeType.TacticalWeapon:
                    UpdateTacticalWeaponLayout();
                    break;
            }
        }

        private void OnSizeChanged(EventProperties _eventProperties)
        {
            // Only size events of this window itself count; events from child controls are
            // ignored. The local bounding rectangle is mapped to screen space and kept for placing
            // tooltips, and until the first such event m_Rect keeps its default value.
            if (_eventProperties.SourceName == Name)
            {
                WindowSizeEventData data = (WindowSizeEventData)_eventProperties.Data;
                m_Rect = Matrix3x2.TransformRect(data.NodeToScreenMatrix, data.BoundingRectLocal);
            }
        }

        /// <summary>
        /// Maps the released control to a tooltip by searching its path for a group name wrapped in
        /// dots. The dots stop names from matching each other as prefixes:
        /// ".grpTacticalDisableUpToLevel." does not match a path holding
        /// ".grpTacticalDisableUpToLevel1.", and ".grpHeal." matches neither ".grpHealDuration."
        /// nor ".grpHealth.". The first match in this chain wins, so an outer group listed earlier
        /// takes precedence over an inner one.
        /// </summary>
        public void OnInputDeviceUp(EventProperties _eventProperties)
        {
            EToolTipType eToolTipType = EToolTipType.None;
            if (_eventProperties.SourcePath.Contains(".grpHealDuration."))
            {
                eToolTipType = EToolTipType.TacticalWeaponHealDuration;
            }
            else if (_eventProperties.SourcePath.Contains(".grpHeal."))
            {
                eToolTipType = EToolTipType.TacticalWeaponHeal;
            }
            else if (_eventProperties.SourcePath.Contains(".grpTacticalRange."))
            {
                eToolTipType = EToolTipType.TacticalWeaponRange;
            }
            else if (_eventProperties.SourcePath.Contains(".grpDamage."))
            {
                eToolTipType = EToolTipType.TacticalWeaponDamage;
            }
            else if (_eventProperties.SourcePath.Contains(".grpTacticalDisableUpToLevel."))
            {
                eToolTipType = EToolTipType.TacticalWeaponDisable0;
            }
            else if (_eventProperties.SourcePath.Contains(".grpTacticalDisableUpToLevel1."))
            {
                eToolTipType = EToolTipType.TacticalWeaponDisable1;
            }
            else if (_eventProperties.SourcePath.Contains(".grpTacticalDisableUpToLevel2."))
            {
                eToolTipType = EToolTipType.TacticalWeaponDisable2;
            }
            else if (_eventProperties.SourcePath.Contains(".grpHealth."))
            {
                eToolTipType = EToolTipType.UnitHealth;
            }
            else if (_eventProperties.SourcePath.Contains(".grpDamagePrimary."))
            {
                eToolTipType = EToolTipType.UnitDamagePrimary;
            }
            else if (_eventProperties.SourcePath.Contains(".grpDamageRest."))
            {
                eToolTipType = EToolTipType.UnitDamageRest;
            }
            else if (_eventProperties.SourcePath.Contains(".swtRange."))
            {
                eToolTipType = EToolTipType.UnitRange;
            }
            else if (_eventProperties.SourcePath.Contains(".swtSpeed."))
            {
                eToolTipType = EToolTipType.UnitSpeed;
            }
            else if (_eventProperties.SourcePath.Contains(".grpPoints."))
            {
                // The points tooltip depends on the unit's side: offense units get the
                // command-point text, every other side the support-point text. It reads m_iMDId as
                // a unit type, the same way UpdateUnitLayout does.
                var mdUnit = GameStaticData.MDMain.Instance.Units.GetByKey((GameStaticData.EUnitType)(short)m_iMDId);
                eToolTipType = mdUnit.Side == GameStaticData.ECombatSide.Offense ? EToolTipType.CommandPoints : EToolTipType.SupportPoints;
            }

            // No tooltip when the release was outside every listed group.
            if (eToolTipType != EToolTipType.None)
            {
                string sTitle = "";
                string sText = "";
                switch (eToolTipType)
                {
                    case EToolTipType.TacticalWeaponHealDuration:
                        sTitle = Localization.Translate("TT TacticalWeaponHealDuration Title");
                        sText = Localization.Translate("TT TacticalWeaponHealDuration Description");
                        break;

                    case EToolTipType.TacticalWeaponHeal:
                        sTitle = Localization.Translate("TT TacticalWeaponHeal Title");
                        sText = Localization.Translate("TT TacticalWeaponHeal Description");
                        break;

                    case EToolTipType.TacticalWeaponRange:
                        sTitle = Localization.Translate("TT TacticalWeaponRange Title");
                        sText = Localization.Translate("TT TacticalWeaponRange Description");
                        break;

                    case EToolTipType.TacticalWeaponDamage:
                        sTitle = Localization.Translate("TT TacticalWeaponDamage Title");
                        sText = Localization.Translate("TT TacticalWeaponDamage Description");
                        break;

                    case EToolTipType.TacticalWeaponDisable0:
                        sTitle = Localization.Translate("TT TacticalWeaponDisable0 Title");
                        sText = Localization.Translate("TT TacticalWeaponDisable0 Description");
                        break;

                    case EToolTipType.TacticalWeaponDisable1:
                        sTitle = Localization.Translate("TT TacticalWeaponDisable1 Title");
                        sText = Localization.Translate("TT TacticalWeaponDisable1 Description");
                        break;

                    case EToolTipType.TacticalWeaponDisable2:
                        sTitle = Localization.Translate("TT TacticalWeaponDisable2 Title");
                        sText = Localization.Translate("TT TacticalWeaponDisable2 Description");
                        break;

                    case EToolTipType.UnitHealth:
                        sTitle = Localization.Translate("TT UnitHealth Title");
                        sText = Localization.Translate("TT UnitHealth Description");
                        break;

                    case EToolTipType.UnitDamagePrimary:
                        sTitle = Localization.Translate("TT UnitDamagePrimary Title");
                        sText = Localization.Translate("TT UnitDamagePrimary Description");
                        break;

                    case EToolTipType.UnitDamageRest:
                        sTitle = Localization.Translate("TT UnitDamageRest Title");
                        sText = Localization.Translate("TT UnitDamageRest Description");
                        break;

                    case EToolTipType.UnitRange:
                        sTitle = Localization.Translate("TT UnitRange Title");
                        sText = Localization.Translate("TT UnitRange Description");
                        break;

                    case EToolTipType.UnitSpeed:
                        sTitle = Localization.Translate("TT UnitSpeed Title");
                        sText = Localization.Translate("TT UnitSpeed Description");
                        break;

                    case EToolTipType.CommandPoints:
                        sTitle = Localization.Translate("TT CommandPoints Title");
                        sText = Localization.Translate("TT CommandPoints Description");
                        break;

                    case EToolTipType.SupportPoints:
                        sTitle = Localization.Translate("TT SupportPoints Title");
                        sText = Localization.Translate("TT SupportPoints Description");
                        break;
                }

                // The data is cast to MouseEventData for touch releases too. The tooltip offset is
                // the pointer position relative to the centre of the rectangle saved by
                // OnSizeChanged; e.g. a release at (640, 300) with the centre at (600, 360) gives
                // (40, -60), and the tooltip is asked to sit on top of that point.
                var mouseData = (MouseEventData)_eventProperties.Data;
                float fX = (mouseData.X - m_Rect.Center.X);
                float fY = (mouseData.Y - m_Rect.Center.Y);
                Application.Instance.MainUI.OpenBasicToolTip(EBasicToolTipType.Description, fX, fY, sTitle, sText, EBasicToolTipPosition.Top);
            }
        }

        #endregion

        #region private utility methods

        /// <summary>
        /// Builds the unit view in two phases: it gathers every shown value into locals from the
        /// static unit data, the player's current upgrade level and the base's next researchable
        /// level, then sends them to the UI. If the unit id is not found, all values keep their
        /// empty or zero defaults. Damage is shown per second, and story buffs add a percentage on
        /// top of those per-second values.
        /// </summary>
        private void UpdateUnitLayout()
        {
      // With Frontend.Version.UseOldVersion set, UpdateUnitLayoutOld builds the whole view and
      // this method returns without sending anything.
      if (Frontend.Version.UseOldVersion)
      {
        UpdateUnitLayoutOld();
        return;
      }

            var player = Frontend.Data.DataManager.OwnPlayer;
            // Levels and research state come from the base currently open in the base view.
            var playerBase = player.GetBase(Application.Instance.BaseView.CurrentBaseId);

            string sWindowTitle = "";
            string sUnitIcon = "";
            string sUnitName = "";

            string sDmgPrimaryTexture = "";
            string sDmgSecondaryTexture0 = "";
            string sDmgSecondaryTexture1 = "";

            string sUnitDescription = "";

            double fAttackRangeMax = 0.0;
            double fMovementSpeed = 0.0;

            long iDmgPrimary = 0;
            long iDmgPrimaryUpgraded = 0;
            long iDmgSecondary = 0;
            long iDmgSecondaryUpgraded = 0;
            long iHitPointsCurrentLevel = 0;
            long iHitPointsNextLevel = 0;
            int iPoints = 0;
            bool bUnitHasReachedMaxLevel = false;
            long iDmgPrimaryBuff = 0;
            long iDmgSecondaryBuff = 0;

            GameStaticData.MDMeshInfo meshInfo = null;

            // m_iMDId is narrowed to short before it becomes a unit type, so only ids within the
            // short range map one to one.
            var mdUnit = GameStaticData.MDMain.Instance.Units.GetByKey((GameStaticData.EUnitType)(short)m_iMDId);
            if (mdUnit != null)
            {
                sUnitIcon = mdUnit.Visuals.Icon;

                // The current level selects both the stat values and the mesh; the UI asset type
                // is also passed to GetMeshUI.
                int unitUpgradeLevelCurrent = player.GetUnitUpgradeLevel(mdUnit);
                sUnitName = Localization.DynamicTranslate(mdUnit.Visuals.DisplayName);
                meshInfo = mdUnit.GetMeshUI(unitUpgradeLevelCurrent, this.UI.View.AssetType, GameStaticData.EMeshState.Default, 0);

                short unitNextResearchableLevel;
                short researchTime;
                // unitNextResearchableLevel feeds every next-level figure below; each of those
                // reads it only when the status is not UnitReachedMaxLevel.
                var unitLevelUpStatus = playerBase.GetUnitNextResearchableLevel(m_iMDId, out unitNextResearchableLevel, out researchTime);

                bUnitHasReachedMaxLevel = unitLevelUpStatus == EUnitLevelUpStatus.UnitReachedMaxLevel;

                var upgradeCosts = this.UI.View.GameBase.GetPlayerUnitConstructionCosts(new int[] { (short)mdUnit.Id }, new int[] { 1 });
                var costGrind = upgradeCosts.GetByKey(GameStaticData.EResourceType.GrindResource);
                long costGrindNextLevel = 0;
                if (costGrind != null)
                {
                    costGrindNextLevel = (long)costGrind.Amount;
                }

                if (!bUnitHasReachedMaxLevel)
                {
                    upgradeCosts = this.UI.View.GameBase.GetPlayerUnitConstructionCosts(new int[] { (short)mdUnit.Id }, new int[] { 1 }, 1);
                    costGrind = upgradeCosts.GetByKey(GameStaticData.EResourceType.GrindResource);
                    if (costGrind != null)
                    {
                        costGrindNextLevel = (long)costGrind.Amount;
                    }
                }

                // Buffed when the current buff list contains this unit type; a null list means no
                // unit is buffed.
                m_bBuffed = m_aCurrentlyBuffedUnits != null && m_aCurrentlyBuffedUnits.Contains(mdUnit.Type);

                // window title
                if ((m_eInformationType & EInformationType.UpgradeInfo) != 0)
                {
                    // In level-up mode the title names the target level, or the current level
                    // marked as max when nothing is left to research; e.g. a level 4 unit whose
                    // next researchable level is 5 gets the "Level up {0} to level {1}" text with
                    // 5. Basic mode always names the current level.
                    if (bUnitHasReachedMaxLevel)
                    {
                        sWindowTitle = Localization.TranslateFormat("{0} level {1} (max level)", sUnitName, unitUpgradeLevelCurrent);
                    }
                    else
                    {
                        sWindowTitle = Localization.TranslateFormat("Level up {0} to level {1}", sUnitName, unitNextResearchableLevel);
                    }
                }
                else if ((m_eInformationType & EInformationType.BasicInfo) != 0)
                {
                    sWindowTitle = Localization.TranslateFormat("{0} level {1}", sUnitName, unitUpgradeLevelCurrent);
                }

                // hit point
                iHitPointsCurrentLevel = mdUnit.GetHitpoints(unitUpgradeLevelCurrent);
                // At max level iHitPointsNextLevel stays 0, which makes the health delta further
                // down negative and shows "-".
                if (unitLevelUpStatus != EUnitLevelUpStatus.UnitReachedMaxLevel)
                {
                    iHitPointsNextLevel = mdUnit.GetHitpoints(unitNextResearchableLevel);
                }

                // damage
                if (mdUnit.Weapon != null)
                {
                    var weapon = mdUnit.Weapon;
                    var projectile = weapon.Projectile;

                    // Damage entries are looked up per target category; a category the projectile
                    // has no entry for keeps 0 at both levels.
                    var dmgInf = projectile.Damages.GetByKey(GameStaticData.EUnitCategory.Infantry);
                    var dmgVec = projectile.Damages.GetByKey(GameStaticData.EUnitCategory.Vehicle);
                    var dmgAir = projectile.Damages.GetByKey(GameStaticData.EUnitCategory.Air);
                    var dmgStr = projectile.Damages.GetByKey(GameStaticData.EUnitCategory.Structure);

                    long dmgInfCurrentLevel = 0;
                    long dmgInfNextLevel = 0;
                    long dmgVecCurrentLevel = 0;
                    long dmgVecNextLevel = 0;
                    long dmgAirCurrentLevel = 0;
                    long dmgAirNextLevel = 0;
                    long dmgStrCurrentLevel = 0;
                    long dmgStrNextLevel = 0;
                    if (dmgInf != null)
                    {
                        dmgInfCurrentLevel = dmgInf.GetDamageAmount(unitUpgradeLevelCurrent);
                        // Next-level damage is 0 at max level, so each damage delta later becomes
                        // negative and shows "-".
                        dmgInfNextLevel = (!bUnitHasReachedMaxLevel) ? dmgInf.GetDamageAmount(unitNextResearchableLevel) : 0;
                    }
                    if (dmgVec != null)
                    {
                        dmgVecCurrentLevel = dmgVec.GetDamageAmount(unitUpgradeLevelCurrent);
                        dmgVecNextLevel = (!bUnitHasReachedMaxLevel) ? dmgVec.GetDamageAmount(unitNextResearchableLevel) : 0;
                    }
                    if (dmgAir != null)
                    {
                        dmgAirCurrentLevel = dmgAir.GetDamageAmount(unitUpgradeLevelCurrent);
                        dmgAirNextLevel = (!bUnitHasReachedMaxLevel) ? dmgAir.GetDamageAmount(unitNextResearchableLevel) : 0;
                    }

                    if (dmgStr != null)
                    {
                        dmgStrCurrentLevel = dmgStr.GetDamageAmount(unitUpgradeLevelCurrent);
                        dmgStrNextLevel = (!bUnitHasReachedMaxLevel) ? dmgStr.GetDamageAmount(unitNextResearchableLevel) : 0;
                    }

                    {
                        // TargetUnitCategory picks the primary damage column; the other categories
                        // fill the two secondary icons and one secondary number. A category not
                        // listed leaves every damage texture empty and both damage figures at 0.
                        switch (mdUnit.TargetUnitCategory)
                        {
                            case GameStaticData.EUnitCategory.Infantry:
                                {
                                    sDmgPrimaryTexture = "IconUnitsVsInfantry";
                                    // Infantry target: the first secondary icon shows vehicle
                                    // damage, the second shows air damage or, failing that,
                                    // structure damage. The secondary number takes vehicle damage
                                    // when nonzero, otherwise air damage; e.g. vehicle 0, air 0,
                                    // structure 40 gives the building icon in the second slot
                                    // while the secondary number stays 0.
                                    sDmgSecondaryTexture0 = (dmgVecCurrentLevel > 0) ? "IconUnitsVsVehicle" : "";
                                    sDmgSecondaryTexture1 = (dmgAirCurrentLevel > 0) ? "IconUnitsVsAir" : (dmgStrCurrentLevel > 0) ? "IconUnitsVsBuilding" : "";

                                    iDmgPrimary = dmgInfCurrentLevel;
                                    iDmgPrimaryUpgraded = dmgInfNextLevel;
                                    iDmgSecondary = (dmgVecCurrentLevel != 0) ? dmgVecCurrentLevel : dmgAirCurrentLevel;
                                    iDmgSecondaryUpgraded = (dmgVecNextLevel != 0) ? dmgVecNextLevel : dmgAirNextLevel;

                                    break;
                                }

                            case GameStaticData.EUnitCategory.Vehicle:
                                {
                                    sDmgPrimaryTexture = "IconUnitsVsVehicle";
                                    // Vehicle target: infantry drives the first secondary icon and
                                    // air, then structure, the second; the secondary number
                                    // prefers air damage and falls back to infantry.
                                    sDmgSecondaryTexture0 = (dmgInfCurrentLevel > 0) ? "IconUnitsVsInfantry" : "";
                                    sDmgSecondaryTexture1 = (dmgAirCurrentLevel > 0) ? "IconUnitsVsAir" : (dmgStrCurrentLevel > 0) ? "IconUnitsVsBuilding" : "";

                                    iDmgPrimary = dmgVecCurrentLevel;
                                    iDmgPrimaryUpgraded = dmgVecNextLevel;
                                    iDmgSecondary = (dmgAirCurrentLevel != 0) ? dmgAirCurrentLevel : dmgInfCurrentLevel;
                                    iDmgSecondaryUpgraded = (dmgAirNextLevel != 0) ? dmgAirNextLevel : dmgInfNextLevel;

                                    break;
                                }

                            case GameStaticData.EUnitCategory.Air:
                                {
                                    sDmgPrimaryTexture = "IconUnitsVsAir";
                                    // Air target: infantry fills the first secondary icon and
                                    // vehicle, then structure, the second; the secondary number
                                    // prefers infantry and falls back to vehicle.
                                    sDmgSecondaryTexture0 = (dmgInfCurrentLevel > 0) ? "IconUnitsVsInfantry" : "";
                                    sDmgSecondaryTexture1 = (dmgVecCurrentLevel > 0) ? "IconUnitsVsVehicle" : (dmgStrCurrentLevel > 0) ? "IconUnitsVsBuilding" : "";

                                    iDmgPrimary = dmgAirCurrentLevel;
                                    iDmgPrimaryUpgraded = dmgAirNextLevel;
                                    iDmgSecondary = (dmgInfCurrentLevel != 0) ? dmgInfCurrentLevel : dmgVecCurrentLevel;
                                    iDmgSecondaryUpgraded = (dmgInfNextLevel != 0) ? dmgInfNextLevel : dmgVecNextLevel;

                                    break;
                                }

                            case GameStaticData.EUnitCategory.Structure:
                                {
                                    sDmgPrimaryTexture = "IconUnitsVsBuilding";
                                    // Structure target: infantry fills the first secondary icon
                                    // and vehicle, then air, the second; the secondary number
                                    // prefers infantry and falls back to vehicle.
                                    sDmgSecondaryTexture0 = (dmgInfCurrentLevel > 0) ? "IconUnitsVsInfantry" : "";
                                    sDmgSecondaryTexture1 = (dmgVecCurrentLevel > 0) ? "IconUnitsVsVehicle" : (dmgAirCurrentLevel > 0) ? "IconUnitsVsAir" : "";

                                    iDmgPrimary = dmgStrCurrentLevel;
                                    iDmgPrimaryUpgraded = dmgStrNextLevel;
                                    iDmgSecondary = (dmgInfCurrentLevel != 0) ? dmgInfCurrentLevel : dmgVecCurrentLevel;
                                    iDmgSecondaryUpgraded = (dmgInfNextLevel != 0) ? dmgInfNextLevel : dmgVecNextLevel;

                                    break;
                                }
                        }
                    }

                    fAttackRangeMax = mdUnit.Weapon.AttackRangeMax;
                    // Per-shot damage becomes damage per second by dividing by SecondPerShot and
                    // truncating to long; e.g. 60 per shot with SecondPerShot 2 gives 30, shown as
                    // "30/s". Next-level figures go through the same division, so the upgrade
                    // deltas are per second too.
                    iDmgPrimary = (long)(iDmgPrimary / mdUnit.Weapon.SecondPerShot);
                    iDmgPrimaryUpgraded = (long)(iDmgPrimaryUpgraded / mdUnit.Weapon.SecondPerShot);
                    iDmgSecondary = (long)(iDmgSecondary / mdUnit.Weapon.SecondPerShot);
                    iDmgSecondaryUpgraded = (long)(iDmgSecondaryUpgraded / mdUnit.Weapon.SecondPerShot);
                }

                // speed
                fMovementSpeed = mdUnit.MovementSpeed;

                // points
                if (mdUnit.Side == GameStaticData.ECombatSide.Offense)
                {
                    // Offense units cost command points, every other side support points; the same
                    // side test later picks the swtPoints page and the points tooltip text.
                    iPoints = mdUnit.CommandPointCost;
                }
                else
                {
                    iPoints = mdUnit.SupportPointCost;
                }

                // description
                sUnitDescription = Localization.DynamicTranslate(mdUnit.Visuals.Description);

                if (m_bBuffed)
                {
                    // Adds up every active UnitBuff modifier aimed at this unit type, each as a
                    // percentage of the per-second damage and truncated on its own; e.g. 30/s
                    // primary with a 25% and a 20% modifier gives 7 + 6 = 13. The Cast assumes
                    // every UnitBuff modifier is an MDStoryUnitModifier.
                    var units = m_aCurrentStoryModifiers.Where(mod => mod.ModifierType == GameStaticData.EStoryModifierType.UnitBuff).Cast<GameStaticData.MDStoryUnitModifier>().ToList();
                    foreach (var unit in units)
                    {
                        if (unit.UnitType == mdUnit.Id)
                        {
                            iDmgPrimaryBuff += (long)(iDmgPrimary * (unit.BonusProjectileDamagePercent / 100.0f));
                            iDmgSecondaryBuff += (long)(iDmgSecondary * (unit.BonusProjectileDamagePercent / 100.0f));
                        }
                    }
                }
            }

            // This first update blanks the icon and every mesh field, so nothing from an earlier
            // unit survives when the new one has no mesh or no skeleton; the second update then
            // fills only what applies.
            NuiManager.Instance.SendUpdate((factory) =>
            {
                var imgDisplayIcon = factory.Create<BitmapProxy>(Name + "@imgDisplayIcon");
                imgDisplayIcon.Texture = "";
                var mshUnitInformationWindow = factory.Create<MeshProxy>(Name + "@mshUnitInformationWindow");
                mshUnitInformationWindow.Path = "";
                mshUnitInformationWindow.EffectSetPath = "";
                mshUnitInformationWindow.SkeletonPath = "";
                mshUnitInformationWindow.Animation = "";
            });

            NuiManager.Instance.SendUpdate((factory) =>
            {
                var swtStoryBuff = factory.Create<SwitchProxy>(this.Name + "@swtStoryBuff");
                // Page 1 shows the story buff banner, page 0 hides it; the banner text and timer
                // are written only when buffed.
                swtStoryBuff.CurrentIndex = m_bBuffed ? 1 : 0;

                if (m_bBuffed)
                {
                    string sRemainingTime = Frontend.UI.Util.Time.FormatSeconds((int)Application.Instance.StoryEventManager.RemainingStoryEventSteps, false, false);

                    var lblStoryBuff = factory.Create<LabelProxy>(this.Name + "@lblStoryBuff");
                    lblStoryBuff.Text = Localization.Translate("StoryEvents_BuffedUnitNoTimer");

                    var lblStoryBuffRemainingTime = factory.Create<LabelProxy>(this.Name + "@lblStoryBuffRemainingTime");
                    lblStoryBuffRemainingTime.Text = " " + sRemainingTime;
                }

                // Every proxy is addressed by this window's Name plus a child path, which has to
                // match the layout file exactly.
                var lblTitle = factory.Create<LabelProxy>(this.Name + ".informationPopupWindow@lblTitle");
                lblTitle.Text = sWindowTitle;

                var imgDisplayIcon = factory.Create<BitmapProxy>(this.Name + "@imgDisplayIcon");
                var mshUnitInformationWindow = factory.Create<MeshProxy>(this.Name + "@mshUnitInformationWindow");

                var showMeshSwitch = factory.Create<SwitchProxy>(this.Name + "@swtBackdropVisible");

                var unitTypeSwitch = factory.Create<SwitchProxy>(this.Name + "@swtUnitType");
                // Page 0 is the default; only infantry shown by icon select another page below.
                unitTypeSwitch.CurrentIndex = 0;

                // A mesh is used when GetMeshUI returned a non-blank file name; otherwise the unit
                // icon is shown and the backdrop switch goes to page 1.
                if (meshInfo != null && !string.IsNullOrWhiteSpace(meshInfo.FileName))
                {
                    // Air units are raised by one along Y in the mesh view; every other category
                    // sits at the origin.
                    if (mdUnit.UnitCategory == GameStaticData.EUnitCategory.Air)
                    {
                        mshUnitInformationWindow.MeshTranslation = new Vector3(0, 1, 0);
                    }
                    else
                    {
                        mshUnitInformationWindow.MeshTranslation = new Vector3(0, 0, 0);
                    }
                    mshUnitInformationWindow.Path = meshInfo.FileName;
                    mshUnitInformationWindow.EffectSetPath = meshInfo.EffectSet;
                    // The idle animation is set only together with a skeleton; without one, both
                    // stay blank from the clearing update.
                    if (!string.IsNullOrEmpty(meshInfo.SkeletonFileName))
                    {
                        mshUnitInformationWindow.SkeletonPath = meshInfo.SkeletonFileName;
                        mshUnitInformationWindow.Animation = "idle_v00";
                    }

                    showMeshSwitch.CurrentIndex = 0;
                }
                else
                {
                    imgDisplayIcon.Texture = sUnitIcon;
                    showMeshSwitch.CurrentIndex = 1;

                    // Infantry shown by icon pick a swtUnitType page by unit type; types not
                    // listed keep page 0.
                    if (mdUnit.UnitCategory == GameStaticData.EUnitCategory.Infantry)
                    {
                        switch (mdUnit.Type)
                        {
                            case GameStaticData.EUnitType.OFFInfVsInf:
                                unitTypeSwitch.CurrentIndex = 3;
                                break;

                            case GameStaticData.EUnitType.OFFInfVsStr:
                                unitTypeSwitch.CurrentIndex = 1;
                                break;

                            case GameStaticData.EUnitType.DEFInfVsInfMobile:
                                unitTypeSwitch.CurrentIndex = 3;
                                break;

                            case GameStaticData.EUnitType.DEFInfVsAirMobile:
                                unitTypeSwitch.CurrentIndex = 2;
                                break;

                            case GameStaticData.EUnitType.DEFInfVsVehMobile:
                            case GameStaticData.EUnitType.OFFInfVsVeh:
                                unitTypeSwitch.CurrentIndex = 4;
                                break;
                        }
                    }
                }

                var lblHealth = factory.Create<LabelProxy>(this.Name + ".lblHealth@lblText");
                // Health shows the current level's hit points; story buffs in this view change
                // only damage.
                lblHealth.Text = Numbers.Format(iHitPointsCurrentLevel, Numbers.ERoundingMode.Floor);

                var imgDamagePrimaryIcon = factory.Create<BitmapProxy>(this.Name + ".lblDamagePrimary@imgIcon");
                imgDamagePrimaryIcon.Texture = sDmgPrimaryTexture;

                bool bHideSecondaryDamageIcon = false;

                // When at most one secondary texture is set, an empty second slot takes the first
                // slot's texture, the switch goes to page 1 and the margins widen to 4.5 left and
                // 9 right. E.g. vehicle damage only: texture0 is the vehicle icon and texture1
                // empty, so both become the vehicle icon on page 1. With both set, page 0 is used
                // with margins 0 and 4.5.
                if (string.IsNullOrEmpty(sDmgSecondaryTexture0) || string.IsNullOrEmpty(sDmgSecondaryTexture1))
                {
                    if (string.IsNullOrEmpty(sDmgSecondaryTexture1))
                    {
                        sDmgSecondaryTexture1 = sDmgSecondaryTexture0;
                    }

                    bHideSecondaryDamageIcon = true;
                }
                var swtSecondaryDamage = factory.Create<SwitchProxy>(this.Name + "@swtSecondaryDamage");
                swtSecondaryDamage.CurrentIndex = bHideSecondaryDamageIcon ? 1 : 0;

                var imgFirstDamageRestIcon = factory.Create<BitmapProxy>(this.Name + "@imgFirstDamageRestIcon");
                imgFirstDamageRestIcon.Texture = sDmgSecondaryTexture0;

                var imgDamageRestIcon = factory.Create<BitmapProxy>(this.Name + ".lblDamageRest@imgIcon");
                imgDamageRestIcon.Texture = sDmgSecondaryTexture1;
                imgDamageRestIcon.MarginRight = new Measure() { Unit = Unit.ScaledPoint, Count = (bHideSecondaryDamageIcon ? 9 : 4.5f) };
                imgDamageRestIcon.MarginLeft = new Measure() { Unit = Unit.ScaledPoint, Count = (bHideSecondaryDamageIcon ? 4.5f : 0) };

                var lblDamagePrimary = factory.Create<LabelProxy>(this.Name + "@lblDamagePrimary.lblText");

                var swtDamagePrimary = factory.Create<SwitchProxy>(this.Name + ".grpDamagePrimary@swtBasicOrBuffed");
                // In level-up mode a positive buff is added into the shown value and the buffed
                // style (page 1) is used; e.g. 30/s with a buff of 7 reads "37/s". In basic mode
                // the label keeps the unbuffed value and the buff gets its own label further down.
                if (iDmgPrimaryBuff > 0 && (m_eInformationType & EInformationType.UpgradeInfo) != 0)
                {
                    lblDamagePrimary.Text = Localization.TranslateFormat("{0}/s", Numbers.Format(iDmgPrimary + iDmgPrimaryBuff, Numbers.ERoundingMode.Floor));
                    swtDamagePrimary.CurrentIndex = 1;
                }
                else
                {
                    lblDamagePrimary.Text = Localization.TranslateFormat("{0}/s", Numbers.Format(iDmgPrimary, Numbers.ERoundingMode.Floor));
                    swtDamagePrimary.CurrentIndex = 0;
                }

                var swtDamageRest = factory.Create<SwitchProxy>(this.Name + ".grpDamageRest@swtBasicOrBuffed");
                var lblDamageIconText = factory.Create<LabelProxy>(this.Name + "@lblDamageRest.lblText");
                // Same rule as the primary figure, applied to the secondary damage.
                if (iDmgSecondaryBuff > 0 && (m_eInformationType & EInformationType.UpgradeInfo) != 0)
                {
                    lblDamageIconText.Text = Localization.TranslateFormat("{0}/s", Numbers.Format(iDmgSecondary + iDmgSecondaryBuff, Numbers.ERoundingMode.Floor));
                    swtDamageRest.CurrentIndex = 1;
                }
                else
                {
                    lblDamageIconText.Text = Localization.TranslateFormat("{0}/s", Numbers.Format(iDmgSecondary, Numbers.ERoundingMode.Floor));
                    swtDamageRest.CurrentIndex = 0;
                }

                var lblPoints = factory.Create<LabelProxy>(Name + "@lblPoints.lblText");
                lblPoints.Text = Numbers.Format(iPoints);

                var swtPoints = factory.Create<SwitchProxy>(Name + "@swtPoints");
                // Page 0 is the command-point style for offense units, page 1 the support-point
                // style for the rest.
                if (mdUnit.Side == GameStaticData.ECombatSide.Offense)
                {
                    swtPoints.CurrentIndex = 0;
                }
                else
                {
                    swtPoints.CurrentIndex = 1;
                }

                var lblDescription = factory.Create<LabelProxy>(Name + "@lblDescription");
                lblDescription.Text = sUnitDescription;

                // upgrade
                if ((m_eInformationType & EInformationType.UpgradeInfo) != 0)
                {
                    // Each delta is next level minus current level; zero or below shows "-". E.g.
                    // 1200 hit points now and 1350 next give 150 through the "plus x" text. At max
                    // level the next values are 0, so every delta shows "-".
                    long iDeltaHitpoints = iHitPointsNextLevel - iHitPointsCurrentLevel;
                    string sDeltaHitpoints = (iDeltaHitpoints <= 0) ? "-" : Localization.TranslateFormat("plus x", Numbers.Format(iDeltaHitpoints, Numbers.ERoundingMode.Floor));
                    var lblHealthUpgrade = factory.Create<LabelProxy>(Name + "@lblHealthUpgrade");
                    lblHealthUpgrade.Text = sDeltaHitpoints;

                    long iDeltaDamagePrimary = iDmgPrimaryUpgraded - iDmgPrimary;
                    string sDeltaDamagePrimary = (iDeltaDamagePrimary <= 0) ? "-" : Localization.TranslateFormat("plus x/s", Numbers.Format(iDeltaDamagePrimary, Numbers.ERoundingMode.Floor));
                    var lblDamagePrimaryPerSecondUpgrade = factory.Create<LabelProxy>(Name + "@lblDamagePrimaryPerSecondUpgrade");
                    lblDamagePrimaryPerSecondUpgrade.Text = sDeltaDamagePrimary;

                    long iDeltaDamageRest = iDmgSecondaryUpgraded - iDmgSecondary;
                    string sDeltaDamageRest = (iDeltaDamageRest <= 0) ? "-" : Localization.TranslateFormat("plus x/s", Numbers.Format(iDeltaDamageRest, Numbers.ERoundingMode.Floor));
                    var lblDamageRestPerSecondUpgrade = factory.Create<LabelProxy>(Name + "@lblDamageRestPerSecondUpgrade");
                    lblDamageRestPerSecondUpgrade.Text = sDeltaDamageRest;

                    // Page 1 shows the upgrade column, page 0 the plain info; at max level page 0
                    // is used even in level-up mode.
                    var swtInfoOrUpgrade = factory.Create<SwitchProxy>(Name + "@swtInfoOrUpgrade");
                    swtInfoOrUpgrade.CurrentIndex = bUnitHasReachedMaxLevel ? 0 : 1;
                }
                else if (m_bBuffed)
                {
                    // Basic mode with a buff uses the per-row switches instead of
                    // swtInfoOrUpgrade: health always takes page 0, and a damage row goes to page
                    // 2 with a "plus x" buff label only when its buff is positive.
                    var swtBuffedHealth = factory.Create<SwitchProxy>(Name + "@grpHealth.swtInfoOrUpgrade");
                    swtBuffedHealth.CurrentIndex = 0;

                    var swtBuffedDamagePrimary = factory.Create<SwitchProxy>(Name + "@grpDamagePrimary.swtInfoOrUpgrade");
                    if (iDmgPrimaryBuff > 0)
                    {
                        swtBuffedDamagePrimary.CurrentIndex = 2;

                        var lblBuffedDamagePrimary = factory.Create<LabelProxy>(Name + "@lblDamagePrimaryPerSecondBuffed");
                        lblBuffedDamagePrimary.Text = Localization.TranslateFormat("plus x", Numbers.Format(iDmgPrimaryBuff, Numbers.ERoundingMode.Floor));
                    }
                    else
                    {
                        swtBuffedDamagePrimary.CurrentIndex = 0;
                    }

                    var swtBuffedDamageRest = factory.Create<SwitchProxy>(Name + "@grpDamageRest.swtInfoOrUpgrade");
                    if (iDmgSecondaryBuff > 0)
                    {
                        swtBuffedDamageRest.CurrentIndex = 2;

                        var lblBuffedDamageRest = factory.Create<LabelProxy>(Name + "@lblDamageRestPerSecondBuffed");
                        lblBuffedDamageRest.Text = Localization.TranslateFormat("plus x", Numbers.Format(iDmgSecondaryBuff, Numbers.ERoundingMode.Floor));
                    }
                    else
                    {
                        swtBuffedDamageRest.CurrentIndex = 0;
                    }
                }
                else
                {
                    // Neither level-up nor buffed: the plain info page.
                    var swtInfoOrUpgrade = factory.Create<SwitchProxy>(Name + "@swtInfoOrUpgrade");
                    swtInfoOrUpgrade.CurrentIndex = 0;
                }

                // range
                var lblRange = factory.Create<LabelProxy>(Name + ".lblRange@lblText");
                // Range and speed are formatted without rounding; range stays 0 for a unit without
                // a weapon, and both stay 0 for an unknown id.
                lblRange.Text = Localization.TranslateFormat("{0} / fields", Numbers.Format((double)fAttackRangeMax, Numbers.ERoundingMode.None));

                // speed
                var lblSpeed = factory.Create<LabelProxy>(Name + ".lblSpeed@lblText");
                lblSpeed.Text = Localization.TranslateFormat("{0} fields / s", Numbers.Format((double)fMovementSpeed, Numbers.ERoundingMode.None));

                var swtInfoType = factory.Create<SwitchProxy>(Name + ".swtInfoType@");
                // The unit group of swtInfoType is picked by its child name, grpUnitInfo, rather
                // than by an index.
                swtInfoType.SetCurrentIndexByChildName("grpUnitInfo");
            });
        }

        /// <summary>
        /// Builds the tactical weapon view in the same two phases: values are gathered from the
        /// weapon's static data and the player's upgrade level, then sent in one update. The weapon
        /// type (heal, damage or disable) chooses the shown group of swtTacticalWeaponType and the
        /// values that are filled. Only damage weapons have their numbers changed by story buffs,
        /// and a weapon is always shown by its icon, never by a mesh.
        /// </summary>
        private void UpdateTacticalWeaponLayout()
        {
            // With Frontend.Version.UseOldVersion set, UpdateTacticalWeaponLayoutOld builds the
            // view and this method returns.
            if (Frontend.Version.UseOldVersion)
            {
                UpdateTacticalWeaponLayoutOld();
                return;
            }

            var player = Frontend.Data.DataManager.OwnPlayer;
            var playerBase = player.GetBase(Application.Instance.BaseView.CurrentBaseId);

            string sWindowTitle = "";
            string sIcon = "";
            string sTacticalWeaponName = "";
            string sDescription = "";
            GameStaticData.ETacticalWeaponType eTacticalWeaponType = GameStaticData.ETacticalWeaponType.None;
            double fRange = 0.0;
            long iHealAmount = 0;
            long iHealAmountUpgraded = 0;
            long iHealDurationSeconds = 0;
            long iDamageAmount = 0;
            long iDamageAmountUpgraded = 0;
            int iDisableDurationSecondsUpToWeaponLevel = 0;
            int iDisableDurationSecondsUpToWeaponLevel1 = 0;
            int iDisableDurationSecondsUpToWeaponLevel2 = 0;
            short iCurrentLevel = 1;
            bool bHasReachedMaxLevel = false;
            long iDamageAmountBuff = 0;

            var tw = GameStaticData.MDMain.Instance.TacticalWeapons.GetByKey((GameStaticData.ETacticalWeapon)m_iMDId);
            if (tw != null)
            {
                // The level comes through a LevelUpgradeId built from the weapon id and is
                // narrowed to short; its MDBId is used for the next researchable level, and its
                // display name and description feed the labels.
                var levelUpgrade = new LevelUpgradeId(GameStaticData.EUpgradeType.TacticalWeapon, m_iMDId);
                iCurrentLevel = (short)player.GetUpgradeLevel(levelUpgrade);

                short iNextLevel = 0;
                short iResearchTime = 0;
                var unitLevelUpStatus = playerBase.GetTacticalWeaponNextResearchableLevel(levelUpgrade.MDBId, out iNextLevel, out iResearchTime);
                bHasReachedMaxLevel = unitLevelUpStatus == EUnitLevelUpStatus.UnitReachedMaxLevel;

                sIcon = tw.Visuals.Icon;
                sTacticalWeaponName = Localization.DynamicTranslate(levelUpgrade.GetDisplayName());
                sDescription = Localization.DynamicTranslate(levelUpgrade.GetDescription());

                // window title
                if (m_eInformationType.HasFlag(EInformationType.UpgradeInfo))
                {
                    if (bHasReachedMaxLevel)
                    {
                        sWindowTitle = Localization.TranslateFormat("{0} level {1} (max level)", sTacticalWeaponName, iCurrentLevel);
                    }
                    else
                    {
                        sWindowTitle = Localization.TranslateFormat("Level up {0} to level {1}", sTacticalWeaponName, iNextLevel);
                    }
                }
                else if (m_eInformationType.HasFlag(EInformationType.BasicInfo))
                {
                    sWindowTitle = Localization.TranslateFormat("{0} level {1}", sTacticalWeaponName, iCurrentLevel);
                }

                fRange = tw.Range;

                // Buffed when the buffed weapon list contains this weapon; a null list means no
                // weapon is buffed.
                m_bBuffed = m_aCurrentlyBuffedTacticalWeapons != null && m_aCurrentlyBuffedTacticalWeapons.Contains(tw.Id);

                eTacticalWeaponType = tw.WeaponType;
                switch (eTacticalWeaponType)
                {
                    case GameStaticData.ETacticalWeaponType.Heal:
                        {
                            // Each as-cast relies on WeaponType matching the concrete static-data
                            // class of the weapon.
                            var twHeal = tw as GameStaticData.MDTacticalWeaponHeal;
                            iHealAmount = twHeal.GetHealAmount(iCurrentLevel);
                            iHealAmountUpgraded = (!bHasReachedMaxLevel) ? twHeal.GetHealAmount(iNextLevel) : 0;
                            // The heal lasts pulse count times pulse interval in steps, divided by
                            // steps per second in integer arithmetic; e.g. 5 pulses every 20 steps
                            // at 10 steps per second is 100 steps, 10 seconds, and 105 steps would
                            // also show 10 seconds because the remainder is dropped.
                            iHealDurationSeconds = (twHeal.AmountHealPulses * twHeal.PulseIntervalInSteps) / GameStaticData.MDMain.Instance.Combat.StepsPerSecond;

                            break;
                        }

                    case GameStaticData.ETacticalWeaponType.Damage:
                        {
                            var twDamage = tw as GameStaticData.MDTacticalWeaponDamage;
                            // The shown damage is the maximum at the current level; the next-level
                            // maximum is 0 at max level, which turns the delta into "-".
                            iDamageAmount = twDamage.GetDamageMax(iCurrentLevel);
                            iDamageAmountUpgraded = (!bHasReachedMaxLevel) ? twDamage.GetDamageMax(iNextLevel) : 0;

                            break;
                        }

                    case GameStaticData.ETacticalWeaponType.Disable:
                        {
                            var twDisable = tw as GameStaticData.MDTacticalWeaponDisable;
                            // Three disable durations in whole seconds: the full duration, the
                            // full duration less one diminishing step, and the minimum. E.g. 150,
                            // 50 and 30 steps at 10 steps per second give 15, 10 and 3 seconds.
                            // None of them depends on iCurrentLevel; the level only appears in the
                            // row labels.
                            iDisableDurationSecondsUpToWeaponLevel = twDisable.EffectDurationSteps / GameStaticData.MDMain.Instance.Combat.StepsPerSecond;
                            iDisableDurationSecondsUpToWeaponLevel1 = (twDisable.EffectDurationSteps - twDisable.EffectDurationStepsDiminishingPerLevel) / GameStaticData.MDMain.Instance.Combat.StepsPerSecond;
                            iDisableDurationSecondsUpToWeaponLevel2 = twDisable.EffectDurationStepsMinimum / GameStaticData.MDMain.Instance.Combat.StepsPerSecond;

                            break;
                        }
                }

                if (m_bBuffed)
                {
                    // Sums every TacticalWeaponBuff modifier aimed at this weapon, each truncated;
                    // e.g. 400 damage with 25% gives 100. Heal and disable weapons can still be
                    // flagged buffed and show the banner, but with iDamageAmount at 0 their buff
                    // stays 0.
                    var twBuffs = m_aCurrentStoryModifiers.Where(mod => mod.ModifierType == GameStaticData.EStoryModifierType.TacticalWeaponBuff).Cast<GameStaticData.MDStoryTacticalWeaponModifier>().ToList();
                    foreach (var twBuff in twBuffs)
                    {
                        if (twBuff.TacticalWeapon == tw.Id)
                        {
                            iDamageAmountBuff += (long)(iDamageAmount * (twBuff.BonusDamagePercent / 100.0f));
                        }
                    }
                }
            }

            NuiManager.Instance.SendUpdate((factory) =>
            {
                var swtStoryBuff = factory.Create<SwitchProxy>(this.Name + "@swtStoryBuff");
                // Page 1 shows the buff banner, page 0 hides it, as in the unit view.
                swtStoryBuff.CurrentIndex = m_bBuffed ? 1 : 0;

                if (m_bBuffed)
                {
                    string sRemainingTime = Frontend.UI.Util.Time.FormatSeconds((int)Application.Instance.StoryEventManager.RemainingStoryEventSteps, false, false);

                    var lblStoryBuff = factory.Create<LabelProxy>(this.Name + "@lblStoryBuff");
                    lblStoryBuff.Text = Localization.Translate("StoryEvents_BuffedTWNoTimer");

                    var lblStoryBuffRemainingTime = factory.Create<LabelProxy>(this.Name + "@lblStoryBuffRemainingTime");
                    lblStoryBuffRemainingTime.Text = " " + sRemainingTime;
                }

                var lblTitle = factory.Create<LabelProxy>(Name + ".informationPopupWindow@lblTitle");
                lblTitle.Text = sWindowTitle;

                var imgDisplayIcon = factory.Create<BitmapProxy>(Name + "@imgDisplayIcon");
                imgDisplayIcon.Texture = sIcon;

                var unitTypeSwitch = factory.Create<SwitchProxy>(Name + "@swtUnitType");
                // Page 5 of swtUnitType is used for every tactical weapon.
                unitTypeSwitch.CurrentIndex = 5;

                var lblDescription = factory.Create<LabelProxy>(Name + "@lblDescription");
                lblDescription.Text = sDescription;

                var swtInfoType = factory.Create<SwitchProxy>(Name + ".swtInfoType@");
                swtInfoType.SetCurrentIndexByChildName("grpTacticalWeaponInfo");

                var lblTacticalRangeValue = factory.Create<LabelProxy>(Name + ".lblTacticalRangeValue@lblText");
                // Range is shown as a bare number without rounding.
                lblTacticalRangeValue.Text = Numbers.Format(fRange, Numbers.ERoundingMode.None);

                var swtTacticalWeaponType = factory.Create<SwitchProxy>(Name + ".swtTacticalWeaponType@");

                switch (eTacticalWeaponType)
                {
                    case GameStaticData.ETacticalWeaponType.Heal:
                        {
                            swtTacticalWeaponType.SetCurrentIndexByChildName("grpHeal");

                            var lblHealAmount = factory.Create<LabelProxy>(Name + ".lblHeal@lblText");
                            lblHealAmount.Text = Numbers.Format(iHealAmount, Numbers.ERoundingMode.Floor);

                            var lblHealDuration = factory.Create<LabelProxy>(Name + ".lblHealDuration@lblText");
                            // The heal duration goes through the same seconds formatter as the
                            // buff timer.
                            lblHealDuration.Text = Frontend.UI.Util.Time.FormatSeconds((int)iHealDurationSeconds, false, false);

                            // The heal delta is written only in level-up mode; at max level the
                            // upgraded amount is 0, so it reads "-", and the switch below stays on
                            // page 0 anyway.
                            if (m_eInformationType.HasFlag(EInformationType.UpgradeInfo))
                            {
                                long iDeltaHealAmount = iHealAmountUpgraded - iHealAmount;
                                string sDeltaDamagePrimary = (iDeltaHealAmount <= 0) ? "-" : Localization.TranslateFormat("plus x", Numbers.Format(iDeltaHealAmount, Numbers.ERoundingMode.Floor));
                                var lblHealUpgrade = factory.Create<LabelProxy>(Name + "@lblHealUpgrade");
                                lblHealUpgrade.Text = sDeltaDamagePrimary;
                            }

                            var swtInfoOrUpgrade = factory.Create<SwitchProxy>(Name + "@swtInfoOrUpgrade");
                            // The upgrade column shows only in level-up mode below max level.
                            swtInfoOrUpgrade.CurrentIndex = (m_eInformationType.HasFlag(EInformationType.UpgradeInfo) && !bHasReachedMaxLevel) ? 1 : 0;

                            break;
                        }

                    case GameStaticData.ETacticalWeaponType.Damage:
                        {
                            swtTacticalWeaponType.SetCurrentIndexByChildName("grpDamage");

                            var lblDamageAmount = factory.Create<LabelProxy>(Name + "@lblTacticalDamage.lblText");

                            var swtDamage = factory.Create<SwitchProxy>(Name + ".grpDamage@swtBasicOrBuffed");
                            // As with unit damage, a positive buff is added into the shown damage
                            // only in level-up mode, with the buffed style on page 1.
                            if (iDamageAmountBuff > 0 && m_eInformationType.HasFlag(EInformationType.UpgradeInfo))
                            {
                                lblDamageAmount.Text = Numbers.Format(iDamageAmount + iDamageAmountBuff, Numbers.ERoundingMode.Floor);
                                swtDamage.CurrentIndex = 1;
                            }
                            else
                            {
                                lblDamageAmount.Text = Numbers.Format(iDamageAmount, Numbers.ERoundingMode.Floor);
                                swtDamage.CurrentIndex = 0;
                            }

                            // Level-up mode shows the next-level delta; basic mode with a buff
                            // uses the grpDamage switch, page 2 with a "plus x" label when the
                            // buff is positive; otherwise the plain page.
                            if (m_eInformationType.HasFlag(EInformationType.UpgradeInfo))
                            {
                                var swtInfoOrUpgrade = factory.Create<SwitchProxy>(Name + "@swtInfoOrUpgrade");
                                swtInfoOrUpgrade.CurrentIndex = (m_eInformationType.HasFlag(EInformationType.UpgradeInfo) && !bHasReachedMaxLevel) ? 1 : 0;

                                long iDeltaDamageAmount = iDamageAmountUpgraded - iDamageAmount;
                                string sDeltaDamagePrimary = (iDeltaDamageAmount <= 0) ? "-" : Localization.TranslateFormat("plus x", Numbers.Format(iDeltaDamageAmount, Numbers.ERoundingMode.Floor));
                                var lblDamageAmountUpgrade = factory.Create<LabelProxy>(Name + "@lblTacticalDamageUpgrade");
                                lblDamageAmountUpgrade.Text = sDeltaDamagePrimary;
                            }
                            else if (m_bBuffed)
                            {
                                var swtBuffedDamage = factory.Create<SwitchProxy>(Name + "@grpDamage.swtInfoOrUpgrade");
                                if (iDamageAmountBuff > 0)
                                {
                                    swtBuffedDamage.CurrentIndex = 2;

                                    var lblBuffedDamagePrimary = factory.Create<LabelProxy>(Name + "@lblTacticalDamageBuff");
                                    lblBuffedDamagePrimary.Text = Localization.TranslateFormat("plus x", Numbers.Format(iDamageAmountBuff, Numbers.ERoundingMode.Floor));
                                }
                                else
                                {
                                    swtBuffedDamage.CurrentIndex = 0;
                                }
                            }
                            else
                            {
                                var swtInfoOrUpgrade = factory.Create<SwitchProxy>(Name + "@swtInfoOrUpgrade");
                                swtInfoOrUpgrade.CurrentIndex = 0;
                            }

                            break;
                        }

                    case GameStaticData.ETacticalWeaponType.Disable:
                        {
                            swtTacticalWeaponType.SetCurrentIndexByChildName("grpDisable");

                            var lblDisableUpToLevel = factory.Create<LabelProxy>(Name + ".lblTacticalDisableUpToLevel@");
                            // The three rows name the level bands the three durations belong to:
                            // up to the current level, exactly one level above, and anything
                            // higher. E.g. at weapon level 3 the rows read up to level 3, level 4,
                            // and higher.
                            lblDisableUpToLevel.Text = Localization.TranslateFormat("Targets up to level {0}", iCurrentLevel);

                            var lblDisableUpToLevelDuration = factory.Create<LabelProxy>(Name + ".lblTacticalDisableUpToLevelDuration@lblText");
                            lblDisableUpToLevelDuration.Text = Frontend.UI.Util.Time.FormatSeconds((int)iDisableDurationSecondsUpToWeaponLevel, false, false);

                            var lblDisableUpToLevel1 = factory.Create<LabelProxy>(Name + ".lblTacticalDisableUpToLevel1@");
                            lblDisableUpToLevel1.Text = Localization.TranslateFormat("Targets at level {0}", iCurrentLevel + 1);

                            var lblDisableUpToLevel1Duration = factory.Create<LabelProxy>(Name + ".lblTacticalDisableUpToLevel1Duration@lblText");
                            lblDisableUpToLevel1Duration.Text = Frontend.UI.Util.Time.FormatSeconds((int)iDisableDurationSecondsUpToWeaponLevel1, false, false);

                            var lblDisableUpToLevel2 = factory.Create<LabelProxy>(Name + ".lblTacticalDisableUpToLevel2@");
                            lblDisableUpToLevel2.Text = Localization.Translate("Targets at higher level");

                            var lblDisableUpToLevel2Duration = factory.Create<LabelProxy>(Name + ".lblTacticalDisableUpToLevel2Duration@lblText");
                            lblDisableUpToLevel2Duration.Text = Frontend.UI.Util.Time.FormatSeconds((int)iDisableDurationSecondsUpToWeaponLevel2, false, false);

                            var swtInfoOrUpgrade = factory.Create<SwitchProxy>(Name + "@swtInfoOrUpgrade");
                            // The upgrade column shows only in level-up mode below max level.
                            swtInfoOrUpgrade.CurrentIndex = (m_eInformationType.HasFlag(EInformationType.UpgradeInfo) && !bHasReachedMaxLevel) ? 1 : 0;

                            break;
                        }
                }

                // The mesh path and effect set are blanked and the backdrop switch shows the icon
                // page (1).
                var mshUnitInformationWindow = factory.Create<MeshProxy>(Name + "@mshUnitInformationWindow");
                mshUnitInformationWindow.Path = "";
                mshUnitInformationWindow.EffectSetPath = "";

                var showMeshSwitch = factory.Create<SwitchProxy>(Name + "@swtBackdropVisible");
                showMeshSwitch.CurrentIndex = 1;
            });
        }

    #endregion

    #region private members

    /// <summary>
    /// Unit types buffed by the running story event, refreshed by Open and by each story change;
    /// null is treated as no buffs.
    /// </summary>
    private System.Collections.Generic.List<GameStaticData.EUnitType> m_aCurrentlyBuffedUnits;
    /// <summary>
    /// Tactical weapons buffed by the running story event, refreshed like the unit list; null is
    /// treated as no buffs.
    /// </summary>
    private System.Collections.Generic.List<GameStaticData.ETacticalWeapon> m_aCurrentlyBuffedTacticalWeapons;
    /// <summary>
    /// All current story modifiers; the builders filter it by modifier type to sum damage buff
    /// percentages, and only read it while the shown unit or weapon is buffed.
    /// </summary>
    private System.Collections.Generic.List<GameStaticData.MDStoryModifier> m_aCurrentStoryModifiers;

    /// <summary>
    /// Basic or level-up mode, set by Open and tested as flags by titles, switch pages and the buff
    /// display rules.
    /// </summary>
    private EInformationType m_eInformationType;
    /// <summary>
    /// Chooses which builder Open and OnStoryEventChanged call and which caption OnUIUpdateTick
    /// writes.
    /// </summary>
    private GameStaticData.EUpgradeType m_eUpgradeType;

    /// <summary>
    /// Window bounds in screen coordinates from the window's last own size event; its centre is the
    /// origin for tooltip offsets.
    /// </summary>
    private BoundingRect m_Rect;

    /// <summary>
    /// True when the shown unit or weapon is in the current buff list; set by the builders and read
    /// by OnUIUpdateTick to keep the timer running.
    /// </summary>
    private bool m_bBuffed;

    /// <summary>
    /// Static-data id, read as a unit type or a tactical weapon depending on m_eUpgradeType; the
    /// points tooltip always reads it as a unit type.
    /// </summary>
    private int m_iMDId;

    #endregion



        // OLD
        #region private utility methods

        private void UpdateUnitLayoutOld()
        {
            // UpdateUnitLayoutOld gathers and sends the same values as UpdateUnitLayout; it
            // differs in which categories fill the secondary damage icons, with no building
            // fallback for the second slot, and in the paths of the primary and secondary damage
            // icons.
            var player = Frontend.Data.DataManager.OwnPlayer;
            var playerBase = player.GetBase(Application.Instance.BaseView.CurrentBaseId);

            string sWindowTitle = "";
            string sUnitIcon = "";
            string sUnitName = "";

            string sDmgPrimaryTexture = "";
            string sDmgSecondaryTexture0 = "";
            string sDmgSecondaryTexture1 = "";

            string sUnitDescription = "";

            double fAttackRangeMax = 0.0;
            double fMovementSpeed = 0.0;

            long iDmgPrimary = 0;
            long iDmgPrimaryUpgraded = 0;
            long iDmgSecondary = 0;
            long iDmgSecondaryUpgraded = 0;
            long iHitPointsCurrentLevel = 0;
            long iHitPointsNextLevel = 0;
            int iPoints = 0;
            bool bUnitHasReachedMaxLevel = false;
            long iDmgPrimaryBuff = 0;
            long iDmgSecondaryBuff = 0;

            GameStaticData.MDMeshInfo meshInfo = null;

            var mdUnit = GameStaticData.MDMain.Instance.Units.GetByKey((GameStaticData.EUnitType)(short)m_iMDId);
            if (mdUnit != null)
            {
                sUnitIcon = mdUnit.Visuals.Icon;

                int unitUpgradeLevelCurrent = player.GetUnitUpgradeLevel(mdUnit);
                sUnitName = Localization.DynamicTranslate(mdUnit.Visuals.DisplayName);
                meshInfo = mdUnit.GetMeshUI(unitUpgradeLevelCurrent, this.UI.View.AssetType, GameStaticData.EMeshState.Default, 0);

                short unitNextResearchableLevel;
                short researchTime;
                var unitLevelUpStatus = playerBase.GetUnitNextResearchableLevel(m_iMDId, out unitNextResearchableLevel, out researchTime);

                bUnitHasReachedMaxLevel = unitLevelUpStatus == EUnitLevelUpStatus.UnitReachedMaxLevel;

                var upgradeCosts = this.UI.View.GameBase.GetPlayerUnitConstructionCosts(new int[] { (short)mdUnit.Id }, new int[] { 1 });
                var costGrind = upgradeCosts.GetByKey(GameStaticData.EResourceType.GrindResource);
                long costGrindNextLevel = 0;
                if (costGrind != null)
                {
                    costGrindNextLevel = (long)costGrind.Amount;
                }

                if (!bUnitHasReachedMaxLevel)
                {
                    upgradeCosts = this.UI.View.GameBase.GetPlayerUnitConstructionCosts(new int[] { (short)mdUnit.Id }, new int[] { 1 }, 1);
                    costGrind = upgradeCosts.GetByKey(GameStaticData.EResourceType.GrindResource);
                    if (costGrind != null)
                    {
                        costGrindNextLevel = (long)costGrind.Amount;
                    }
                }

                // Buffed when the unit buff list contains this unit type; null counts as not
                // buffed.
                m_bBuffed = m_aCurrentlyBuffedUnits != null && m_aCurrentlyBuffedUnits.Contains(mdUnit.Type);

                // window title
                if ((m_eInformationType & EInformationType.UpgradeInfo) != 0)
                {
                    if (bUnitHasReachedMaxLevel)
                    {
                        sWindowTitle = Localization.TranslateFormat("{0} level {1} (max level)", sUnitName, unitUpgradeLevelCurrent);
                    }
                    else
                    {
                        sWindowTitle = Localization.TranslateFormat("Level up {0} to level {1}", sUnitName, unitNextResearchableLevel);
                    }
                }
                else if ((m_eInformationType & EInformationType.BasicInfo) != 0)
                {
                    sWindowTitle = Localization.TranslateFormat("{0} level {1}", sUnitName, unitUpgradeLevelCurrent);
                }

                // hit point
                iHitPointsCurrentLevel = mdUnit.GetHitpoints(unitUpgradeLevelCurrent);
                // Without a next level, next-level hit points stay 0 and the health delta shows
                // "-".
                if (unitLevelUpStatus != EUnitLevelUpStatus.UnitReachedMaxLevel)
                {
                    iHitPointsNextLevel = mdUnit.GetHitpoints(unitNextResearchableLevel);
                }

                // damage
                if (mdUnit.Weapon != null)
                {
                    var weapon = mdUnit.Weapon;
                    var projectile = weapon.Projectile;

                    var dmgInf = projectile.Damages.GetByKey(GameStaticData.EUnitCategory.Infantry);
                    var dmgVec = projectile.Damages.GetByKey(GameStaticData.EUnitCategory.Vehicle);
                    var dmgAir = projectile.Damages.GetByKey(GameStaticData.EUnitCategory.Air);
                    var dmgStr = projectile.Damages.GetByKey(GameStaticData.EUnitCategory.Structure);

                    long dmgInfCurrentLevel = 0;
                    long dmgInfNextLevel = 0;
                    long dmgVecCurrentLevel = 0;
                    long dmgVecNextLevel = 0;
                    long dmgAirCurrentLevel = 0;
                    long dmgAirNextLevel = 0;
                    long dmgStrCurrentLevel = 0;
                    long dmgStrNextLevel = 0;
                    if (dmgInf != null)
                    {
                        dmgInfCurrentLevel = dmgInf.GetDamageAmount(unitUpgradeLevelCurrent);
                        dmgInfNextLevel = (!bUnitHasReachedMaxLevel) ? dmgInf.GetDamageAmount(unitNextResearchableLevel) : 0;
                    }
                    if (dmgVec != null)
                    {
                        dmgVecCurrentLevel = dmgVec.GetDamageAmount(unitUpgradeLevelCurrent);
                        dmgVecNextLevel = (!bUnitHasReachedMaxLevel) ? dmgVec.GetDamageAmount(unitNextResearchableLevel) : 0;
                    }
                    if (dmgAir != null)
                    {
                        dmgAirCurrentLevel = dmgAir.GetDamageAmount(unitUpgradeLevelCurrent);
                        dmgAirNextLevel = (!bUnitHasReachedMaxLevel) ? dmgAir.GetDamageAmount(unitNextResearchableLevel) : 0;
                    }
                    if (dmgStr != null)
                    {
                        dmgStrCurrentLevel = dmgStr.GetDamageAmount(unitUpgradeLevelCurrent);
                        dmgStrNextLevel = (!bUnitHasReachedMaxLevel) ? dmgStr.GetDamageAmount(unitNextResearchableLevel) : 0;
                    }

                    {
                        switch (mdUnit.TargetUnitCategory)
                        {
                            case GameStaticData.EUnitCategory.Infantry:
                                {
                                    sDmgPrimaryTexture = "IconUnitsVsInfantry";
                                    sDmgSecondaryTexture0 = (dmgVecCurrentLevel > 0) ? "IconUnitsVsVehicle" : "";
                                    // Infantry target: vehicle damage fills the first slot and air
                                    // damage the second; structure damage gets no icon here.
                                    sDmgSecondaryTexture1 = (dmgAirCurrentLevel > 0) ? "IconUnitsVsAir" : "";

                                    iDmgPrimary = dmgInfCurrentLevel;
                                    iDmgPrimaryUpgraded = dmgInfNextLevel;
                                    iDmgSecondary = (dmgVecCurrentLevel != 0) ? dmgVecCurrentLevel : dmgAirCurrentLevel;
                                    iDmgSecondaryUpgraded = (dmgVecNextLevel != 0) ? dmgVecNextLevel : dmgAirNextLevel;

                                    break;
                                }

                            case GameStaticData.EUnitCategory.Vehicle:
                                {
                                    sDmgPrimaryTexture = "IconUnitsVsVehicle";
                    // Vehicle target: air damage fills the first slot and infantry the second, the
                    // same order the secondary number's fallback uses.
                    sDmgSecondaryTexture0 = (dmgAirCurrentLevel > 0) ? "IconUnitsVsAir" : "";
                    sDmgSecondaryTexture1 = (dmgInfCurrentLevel > 0) ? "IconUnitsVsInfantry" : "";

                                    iDmgPrimary = dmgVecCurrentLevel;
                                    iDmgPrimaryUpgraded = dmgVecNextLevel;
                                    iDmgSecondary = (dmgAirCurrentLevel != 0) ? dmgAirCurrentLevel : dmgInfCurrentLevel;
                                    iDmgSecondaryUpgraded = (dmgAirNextLevel != 0) ? dmgAirNextLevel : dmgInfNextLevel;

                                    break;
                                }

                            case GameStaticData.EUnitCategory.Air:
                                {
                                    sDmgPrimaryTexture = "IconUnitsVsAir";
                                    // Air target: infantry fills the first slot and vehicle the
                                    // second; structure damage gets no icon.
                                    sDmgSecondaryTexture0 = (dmgInfCurrentLevel > 0) ? "IconUnitsVsInfantry" : "";
                                    sDmgSecondaryTexture1 = (dmgVecCurrentLevel > 0) ? "IconUnitsVsVehicle" : "";

                                    iDmgPrimary = dmgAirCurrentLevel;
                                    iDmgPrimaryUpgraded = dmgAirNextLevel;
                                    iDmgSecondary = (dmgInfCurrentLevel != 0) ? dmgInfCurrentLevel : dmgVecCurrentLevel;
                                    iDmgSecondaryUpgraded = (dmgInfNextLevel != 0) ? dmgInfNextLevel : dmgVecNextLevel;

                                    break;
                                }

                            case GameStaticData.EUnitCategory.Structure:
                                {
                                    sDmgPrimaryTexture = "IconUnitsVsBuilding";
                                    // Structure target: infantry fills the first slot and vehicle
                                    // the second; air damage gets no icon.
                                    sDmgSecondaryTexture0 = (dmgInfCurrentLevel > 0) ? "IconUnitsVsInfantry" : "";
                                    sDmgSecondaryTexture1 = (dmgVecCurrentLevel > 0) ? "IconUnitsVsVehicle" : "";

                                    iDmgPrimary = dmgStrCurrentLevel;
                                    iDmgPrimaryUpgraded = dmgStrNextLevel;
                                    iDmgSecondary = (dmgInfCurrentLevel != 0) ? dmgInfCurrentLevel : dmgVecCurrentLevel;
                                    iDmgSecondaryUpgraded = (dmgInfNextLevel != 0) ? dmgInfNextLevel : dmgVecNextLevel;

                                    break;
                                }
                        }
                    }

                    fAttackRangeMax = mdUnit.Weapon.AttackRangeMax;
                    // Same per-second conversion, truncated to long; e.g. 90 per shot with
                    // SecondPerShot 3 gives 30.
                    iDmgPrimary = (long)(iDmgPrimary / mdUnit.Weapon.SecondPerShot);
                    iDmgPrimaryUpgraded = (long)(iDmgPrimaryUpgraded / mdUnit.Weapon.SecondPerShot);
                    iDmgSecondary = (long)(iDmgSecondary / mdUnit.Weapon.SecondPerShot);
                    iDmgSecondaryUpgraded = (long)(iDmgSecondaryUpgraded / mdUnit.Weapon.SecondPerShot);
                }

                // speed
                fMovementSpeed = mdUnit.MovementSpeed;

                // points
                if (mdUnit.Side == GameStaticData.ECombatSide.Offense)
                {
                    iPoints = mdUnit.CommandPointCost;
                }
                else
                {
                    iPoints = mdUnit.SupportPointCost;
                }

                // description
                sUnitDescription = Localization.DynamicTranslate(mdUnit.Visuals.Description);

                if (m_bBuffed)
                {
                    // Each matching UnitBuff modifier adds its own truncated share of the
                    // per-second damage; e.g. 50/s with one 10% modifier adds 5.
                    var units = m_aCurrentStoryModifiers.Where(mod => mod.ModifierType == GameStaticData.EStoryModifierType.UnitBuff).Cast<GameStaticData.MDStoryUnitModifier>().ToList();
                    foreach (var unit in units)
                    {
                        if (unit.UnitType == mdUnit.Id)
                        {
                            iDmgPrimaryBuff += (long)(iDmgPrimary * (unit.BonusProjectileDamagePercent / 100.0f));
                            iDmgSecondaryBuff += (long)(iDmgSecondary * (unit.BonusProjectileDamagePercent / 100.0f));
                        }
                    }
                }
            }

            // Blanks the icon and mesh fields first so no earlier unit's mesh, skeleton or
            // animation stays visible.
            NuiManager.Instance.SendUpdate((factory) =>
            {
                var imgDisplayIcon = factory.Create<BitmapProxy>(Name + "@imgDisplayIcon");
                imgDisplayIcon.Texture = "";
                var mshUnitInformationWindow = factory.Create<MeshProxy>(Name + "@mshUnitInformationWindow");
                mshUnitInformationWindow.Path = "";
                mshUnitInformationWindow.EffectSetPath = "";
                mshUnitInformationWindow.SkeletonPath = "";
                mshUnitInformationWindow.Animation = "";
            });

            NuiManager.Instance.SendUpdate((factory) =>
            {
                var swtStoryBuff = factory.Create<SwitchProxy>(this.Name + "@swtStoryBuff");
                swtStoryBuff.CurrentIndex = m_bBuffed ? 1 : 0;

                if (m_bBuffed)
                {
                    string sRemainingTime = Frontend.UI.Util.Time.FormatSeconds((int)Application.Instance.StoryEventManager.RemainingStoryEventSteps, false, false);

                    var lblStoryBuff = factory.Create<LabelProxy>(this.Name + "@lblStoryBuff");
                    lblStoryBuff.Text = Localization.Translate("StoryEvents_BuffedUnitNoTimer");

                    var lblStoryBuffRemainingTime = factory.Create<LabelProxy>(this.Name + "@lblStoryBuffRemainingTime");
                    lblStoryBuffRemainingTime.Text = " " + sRemainingTime;
                }

                var lblTitle = factory.Create<LabelProxy>(this.Name + ".informationPopupWindow@lblTitle");
                lblTitle.Text = sWindowTitle;

                var imgDisplayIcon = factory.Create<BitmapProxy>(this.Name + "@imgDisplayIcon");
                var mshUnitInformationWindow = factory.Create<MeshProxy>(this.Name + "@mshUnitInformationWindow");

                var showMeshSwitch = factory.Create<SwitchProxy>(this.Name + "@swtBackdropVisible");

                var unitTypeSwitch = factory.Create<SwitchProxy>(this.Name + "@swtUnitType");
                unitTypeSwitch.CurrentIndex = 0;

                // Mesh when a non-blank file name is known, raised by one for air units; otherwise
                // the icon with backdrop page 1.
                if (meshInfo != null && !string.IsNullOrWhiteSpace(meshInfo.FileName))
                {
                    if (mdUnit.UnitCategory == GameStaticData.EUnitCategory.Air)
                    {
                        mshUnitInformationWindow.MeshTranslation = new Vector3(0, 1, 0);
                    }
                    else
                    {
                        mshUnitInformationWindow.MeshTranslation = new Vector3(0, 0, 0);
                    }
                    mshUnitInformationWindow.Path = meshInfo.FileName;
                    mshUnitInformationWindow.EffectSetPath = meshInfo.EffectSet;
                    if (!string.IsNullOrEmpty(meshInfo.SkeletonFileName))
                    {
                        mshUnitInformationWindow.SkeletonPath = meshInfo.SkeletonFileName;
                        mshUnitInformationWindow.Animation = "idle_v00";
                    }

                    showMeshSwitch.CurrentIndex = 0;
                }
                else
                {
                    imgDisplayIcon.Texture = sUnitIcon;
                    showMeshSwitch.CurrentIndex = 1;

                    if (mdUnit.UnitCategory == GameStaticData.EUnitCategory.Infantry)
                    {
                        switch (mdUnit.Type)
                        {
                            case GameStaticData.EUnitType.OFFInfVsInf:
                                unitTypeSwitch.CurrentIndex = 3;
                                break;

                            case GameStaticData.EUnitType.OFFInfVsStr:
                                unitTypeSwitch.CurrentIndex = 1;
                                break;

                            case GameStaticData.EUnitType.DEFInfVsInfMobile:
                                unitTypeSwitch.CurrentIndex = 3;
                                break;

                            case GameStaticData.EUnitType.DEFInfVsAirMobile:
                                unitTypeSwitch.CurrentIndex = 2;
                                break;

                            case GameStaticData.EUnitType.DEFInfVsVehMobile:
                            case GameStaticData.EUnitType.OFFInfVsVeh:
                                unitTypeSwitch.CurrentIndex = 4;
                                break;
                        }
                    }
                }

                var lblHealth = factory.Create<LabelProxy>(this.Name + ".lblHealth@lblText");
                lblHealth.Text = Numbers.Format(iHitPointsCurrentLevel, Numbers.ERoundingMode.Floor);

                // Here the primary icon is addressed as "@lblDamagePrimary.imgIcon", where
                // UpdateUnitLayout uses ".lblDamagePrimary@imgIcon"; each path must match the
                // layout in use.
                var imgDamagePrimaryIcon = factory.Create<BitmapProxy>(this.Name + "@lblDamagePrimary.imgIcon");
                imgDamagePrimaryIcon.Texture = sDmgPrimaryTexture;

                bool bHideSecondaryDamageIcon = false;

                // At most one secondary texture set: the empty second slot copies the first, page
                // 1 is chosen and the margins widen, as in UpdateUnitLayout.
                if (string.IsNullOrEmpty(sDmgSecondaryTexture0) || string.IsNullOrEmpty(sDmgSecondaryTexture1))
                {
                    if (string.IsNullOrEmpty(sDmgSecondaryTexture1))
                    {
                        sDmgSecondaryTexture1 = sDmgSecondaryTexture0;
                    }

                    bHideSecondaryDamageIcon = true;
                }
                var swtSecondaryDamage = factory.Create<SwitchProxy>(this.Name + "@swtSecondaryDamage");
                swtSecondaryDamage.CurrentIndex = bHideSecondaryDamageIcon ? 1 : 0;

                var imgFirstDamageRestIcon = factory.Create<BitmapProxy>(this.Name + "@imgFirstDamageRestIcon");
                imgFirstDamageRestIcon.Texture = sDmgSecondaryTexture0;

                // The secondary icon is addressed as "@lblDamageRest.imgIcon" here.
                var imgDamageRestIcon = factory.Create<BitmapProxy>(this.Name + "@lblDamageRest.imgIcon");
                imgDamageRestIcon.Texture = sDmgSecondaryTexture1;
                imgDamageRestIcon.MarginRight = new Measure() { Unit = Unit.ScaledPoint, Count = (bHideSecondaryDamageIcon ? 9 : 4.5f) };
                imgDamageRestIcon.MarginLeft = new Measure() { Unit = Unit.ScaledPoint, Count = (bHideSecondaryDamageIcon ? 4.5f : 0) };

                var lblDamagePrimary = factory.Create<LabelProxy>(this.Name + "@lblDamagePrimary.lblText");

                var swtDamagePrimary = factory.Create<SwitchProxy>(this.Name + ".grpDamagePrimary@swtBasicOrBuffed");
                // Buff added into the shown figure only in level-up mode; e.g. 40/s with a 10 buff
                // reads "50/s" on page 1.
                if (iDmgPrimaryBuff > 0 && (m_eInformationType & EInformationType.UpgradeInfo) != 0)
                {
                    lblDamagePrimary.Text = Localization.TranslateFormat("{0}/s", Numbers.Format(iDmgPrimary + iDmgPrimaryBuff, Numbers.ERoundingMode.Floor));
                    swtDamagePrimary.CurrentIndex = 1;
                }
                else
                {
                    lblDamagePrimary.Text = Localization.TranslateFormat("{0}/s", Numbers.Format(iDmgPrimary, Numbers.ERoundingMode.Floor));
                    swtDamagePrimary.CurrentIndex = 0;
                }

                var swtDamageRest = factory.Create<SwitchProxy>(this.Name + ".grpDamageRest@swtBasicOrBuffed");
                var lblDamageIconText = factory.Create<LabelProxy>(this.Name + "@lblDamageRest.lblText");
                if (iDmgSecondaryBuff > 0 && (m_eInformationType & EInformationType.UpgradeInfo) != 0)
                {
                    lblDamageIconText.Text = Localization.TranslateFormat("{0}/s", Numbers.Format(iDmgSecondary + iDmgSecondaryBuff, Numbers.ERoundingMode.Floor));
                    swtDamageRest.CurrentIndex = 1;
                }
                else
                {
                    lblDamageIconText.Text = Localization.TranslateFormat("{0}/s", Numbers.Format(iDmgSecondary, Numbers.ERoundingMode.Floor));
                    swtDamageRest.CurrentIndex = 0;
                }

                var lblPoints = factory.Create<LabelProxy>(Name + "@lblPoints.lblText");
                lblPoints.Text = Numbers.Format(iPoints);

                var swtPoints = factory.Create<SwitchProxy>(Name + "@swtPoints");
                if (mdUnit.Side == GameStaticData.ECombatSide.Offense)
                {
                    swtPoints.CurrentIndex = 0;
                }
                else
                {
                    swtPoints.CurrentIndex = 1;
                }

                var lblDescription = factory.Create<LabelProxy>(Name + "@lblDescription");
                lblDescription.Text = sUnitDescription;

                // upgrade
                if ((m_eInformationType & EInformationType.UpgradeInfo) != 0)
                {
                    // Next minus current, "-" when zero or below; e.g. 800 to 900 hit points shows
                    // 100.
                    long iDeltaHitpoints = iHitPointsNextLevel - iHitPointsCurrentLevel;
                    string sDeltaHitpoints = (iDeltaHitpoints <= 0) ? "-" : Localization.TranslateFormat("plus x", Numbers.Format(iDeltaHitpoints, Numbers.ERoundingMode.Floor));
                    var lblHealthUpgrade = factory.Create<LabelProxy>(Name + "@lblHealthUpgrade");
                    lblHealthUpgrade.Text = sDeltaHitpoints;

                    long iDeltaDamagePrimary = iDmgPrimaryUpgraded - iDmgPrimary;
                    string sDeltaDamagePrimary = (iDeltaDamagePrimary <= 0) ? "-" : Localization.TranslateFormat("plus x/s", Numbers.Format(iDeltaDamagePrimary, Numbers.ERoundingMode.Floor));
                    var lblDamagePrimaryPerSecondUpgrade = factory.Create<LabelProxy>(Name + "@lblDamagePrimaryPerSecondUpgrade");
                    lblDamagePrimaryPerSecondUpgrade.Text = sDeltaDamagePrimary;

                    long iDeltaDamageRest = iDmgSecondaryUpgraded - iDmgSecondary;
                    string sDeltaDamageRest = (iDeltaDamageRest <= 0) ? "-" : Localization.TranslateFormat("plus x/s", Numbers.Format(iDeltaDamageRest, Numbers.ERoundingMode.Floor));
                    var lblDamageRestPerSecondUpgrade = factory.Create<LabelProxy>(Name + "@lblDamageRestPerSecondUpgrade");
                    lblDamageRestPerSecondUpgrade.Text = sDeltaDamageRest;

                    var swtInfoOrUpgrade = factory.Create<SwitchProxy>(Name + "@swtInfoOrUpgrade");
                    swtInfoOrUpgrade.CurrentIndex = bUnitHasReachedMaxLevel ? 0 : 1;
                }
                else if (m_bBuffed)
                {
                    // Basic mode with a buff: health row on page 0, damage rows on page 2 with
                    // their "plus x" label when the buff is positive.
                    var swtBuffedHealth = factory.Create<SwitchProxy>(Name + "@grpHealth.swtInfoOrUpgrade");
                    swtBuffedHealth.CurrentIndex = 0;

                    var swtBuffedDamagePrimary = factory.Create<SwitchProxy>(Name + "@grpDamagePrimary.swtInfoOrUpgrade");
                    if (iDmgPrimaryBuff > 0)
                    {
                        swtBuffedDamagePrimary.CurrentIndex = 2;

                        var lblBuffedDamagePrimary = factory.Create<LabelProxy>(Name + "@lblDamagePrimaryPerSecondBuffed");
                        lblBuffedDamagePrimary.Text = Localization.TranslateFormat("plus x", Numbers.Format(iDmgPrimaryBuff, Numbers.ERoundingMode.Floor));
                    }
                    else
                    {
                        swtBuffedDamagePrimary.CurrentIndex = 0;
                    }

                    var swtBuffedDamageRest = factory.Create<SwitchProxy>(Name + "@grpDamageRest.swtInfoOrUpgrade");
                    if (iDmgSecondaryBuff > 0)
                    {
                        swtBuffedDamageRest.CurrentIndex = 2;

                        var lblBuffedDamageRest = factory.Create<LabelProxy>(Name + "@lblDamageRestPerSecondBuffed");
                        lblBuffedDamageRest.Text = Localization.TranslateFormat("plus x", Numbers.Format(iDmgSecondaryBuff, Numbers.ERoundingMode.Floor));
                    }
                    else
                    {
                        swtBuffedDamageRest.CurrentIndex = 0;
                    }
                }
                else
                {
                    var swtInfoOrUpgrade = factory.Create<SwitchProxy>(Name + "@swtInfoOrUpgrade");
                    swtInfoOrUpgrade.CurrentIndex = 0;
                }

                // range
                var lblRange = factory.Create<LabelProxy>(Name + ".lblRange@lblText");
                // Range and speed unrounded; 0 when there is no weapon or no unit.
                lblRange.Text = Localization.TranslateFormat("{0} / fields", Numbers.Format((double)fAttackRangeMax, Numbers.ERoundingMode.None));

                // speed
                var lblSpeed = factory.Create<LabelProxy>(Name + ".lblSpeed@lblText");
                lblSpeed.Text = Localization.TranslateFormat("{0} fields / s", Numbers.Format((double)fMovementSpeed, Numbers.ERoundingMode.None));

                var swtInfoType = factory.Create<SwitchProxy>(Name + ".swtInfoType@");
                swtInfoType.SetCurrentIndexByChildName("grpUnitInfo");
            });
        }

        /// <summary>
        /// Matches UpdateTacticalWeaponLayout except that a damage weapon shows GetDamageMin
        /// instead of GetDamageMax at both levels, so its buff and its upgrade delta are also based
        /// on the minimum.
        /// </summary>
        private void UpdateTacticalWeaponLayoutOld()
        {
            var player = Frontend.Data.DataManager.OwnPlayer;
            var playerBase = player.GetBase(Application.Instance.BaseView.CurrentBaseId);

            string sWindowTitle = "";
            string sIcon = "";
            string sTacticalWeaponName = "";
            string sDescription = "";
            GameStaticData.ETacticalWeaponType eTacticalWeaponType = GameStaticData.ETacticalWeaponType.None;
            double fRange = 0.0;
            long iHealAmount = 0;
            long iHealAmountUpgraded = 0;
            long iHealDurationSeconds = 0;
            long iDamageAmount = 0;
            long iDamageAmountUpgraded = 0;
            int iDisableDurationSecondsUpToWeaponLevel = 0;
            int iDisableDurationSecondsUpToWeaponLevel1 = 0;
            int iDisableDurationSecondsUpToWeaponLevel2 = 0;
            short iCurrentLevel = 1;
            bool bHasReachedMaxLevel = false;
            long iDamageAmountBuff = 0;

            var tw = GameStaticData.MDMain.Instance.TacticalWeapons.GetByKey((GameStaticData.ETacticalWeapon)m_iMDId);
            if (tw != null)
            {
                var levelUpgrade = new LevelUpgradeId(GameStaticData.EUpgradeType.TacticalWeapon, m_iMDId);
                iCurrentLevel = (short)player.GetUpgradeLevel(levelUpgrade);

                short iNextLevel = 0;
                short iResearchTime = 0;
                var unitLevelUpStatus = playerBase.GetTacticalWeaponNextResearchableLevel(levelUpgrade.MDBId, out iNextLevel, out iResearchTime);
                // Max level means the next-level amounts below stay 0 and their deltas show "-".
                bHasReachedMaxLevel = unitLevelUpStatus == EUnitLevelUpStatus.UnitReachedMaxLevel;

                sIcon = tw.Visuals.Icon;
                sTacticalWeaponName = Localization.DynamicTranslate(levelUpgrade.GetDisplayName());
                sDescription = Localization.DynamicTranslate(levelUpgrade.GetDescription());

                // window title
                if (m_eInformationType.HasFlag(EInformationType.UpgradeInfo))
                {
                    if (bHasReachedMaxLevel)
                    {
                        sWindowTitle = Localization.TranslateFormat("{0} level {1} (max level)", sTacticalWeaponName, iCurrentLevel);
                    }
                    else
                    {
                        sWindowTitle = Localization.TranslateFormat("Level up {0} to level {1}", sTacticalWeaponName, iNextLevel);
                    }
                }
                else if (m_eInformationType.HasFlag(EInformationType.BasicInfo))
                {
                    sWindowTitle = Localization.TranslateFormat("{0} level {1}", sTacticalWeaponName, iCurrentLevel);
                }

                fRange = tw.Range;

                // Buffed when the weapon list contains this weapon; null counts as not buffed.
                m_bBuffed = m_aCurrentlyBuffedTacticalWeapons != null && m_aCurrentlyBuffedTacticalWeapons.Contains(tw.Id);

                eTacticalWeaponType = tw.WeaponType;
                switch (eTacticalWeaponType)
                {
                    case GameStaticData.ETacticalWeaponType.Heal:
                        {
                            var twHeal = tw as GameStaticData.MDTacticalWeaponHeal;
                            iHealAmount = twHeal.GetHealAmount(iCurrentLevel);
                            iHealAmountUpgraded = (!bHasReachedMaxLevel) ? twHeal.GetHealAmount(iNextLevel) : 0;
                            // Integer heal duration in seconds; e.g. 4 pulses every 15 steps at 10
                            // steps per second is 60 steps, 6 seconds.
                            iHealDurationSeconds = (twHeal.AmountHealPulses * twHeal.PulseIntervalInSteps) / GameStaticData.MDMain.Instance.Combat.StepsPerSecond;

                            break;
                        }

                    case GameStaticData.ETacticalWeaponType.Damage:
                        {
                            var twDamage = tw as GameStaticData.MDTacticalWeaponDamage;
                            // The shown damage here is the minimum at the current level; the
                            // next-level minimum is 0 at max level.
                            iDamageAmount = twDamage.GetDamageMin(iCurrentLevel);
                            iDamageAmountUpgraded = (!bHasReachedMaxLevel) ? twDamage.GetDamageMin(iNextLevel) : 0;

                            break;
                        }

                    case GameStaticData.ETacticalWeaponType.Disable:
                        {
                            var twDisable = tw as GameStaticData.MDTacticalWeaponDisable;
                            // Full, one-step-reduced and minimum disable durations in whole
                            // seconds; e.g. 200, 40 and 60 steps at 20 steps per second give 10, 8
                            // and 3.
                            iDisableDurationSecondsUpToWeaponLevel = twDisable.EffectDurationSteps / GameStaticData.MDMain.Instance.Combat.StepsPerSecond;
                            iDisableDurationSecondsUpToWeaponLevel1 = (twDisable.EffectDurationSteps - twDisable.EffectDurationStepsDiminishingPerLevel) / GameStaticData.MDMain.Instance.Combat.StepsPerSecond;
                            iDisableDurationSecondsUpToWeaponLevel2 = twDisable.EffectDurationStepsMinimum / GameStaticData.MDMain.Instance.Combat.StepsPerSecond;

                            break;
                        }
                }

                if (m_bBuffed)
                {
                    // Each matching TacticalWeaponBuff adds its truncated percentage of the
                    // minimum damage; e.g. 300 with 10% adds 30.
                    var twBuffs = m_aCurrentStoryModifiers.Where(mod => mod.ModifierType == GameStaticData.EStoryModifierType.TacticalWeaponBuff).Cast<GameStaticData.MDStoryTacticalWeaponModifier>().ToList();
                    foreach (var twBuff in twBuffs)
                    {
                        if (twBuff.TacticalWeapon == tw.Id)
                        {
                            iDamageAmountBuff += (long)(iDamageAmount * (twBuff.BonusDamagePercent / 100.0f));
                        }
                    }
                }
            }

            NuiManager.Instance.SendUpdate((factory) =>
            {
                var swtStoryBuff = factory.Create<SwitchProxy>(this.Name + "@swtStoryBuff");
                swtStoryBuff.CurrentIndex = m_bBuffed ? 1 : 0;

                if (m_bBuffed)
                {
                    string sRemainingTime = Frontend.UI.Util.Time.FormatSeconds((int)Application.Instance.StoryEventManager.RemainingStoryEventSteps, false, false);

                    var lblStoryBuff = factory.Create<LabelProxy>(this.Name + "@lblStoryBuff");
                    lblStoryBuff.Text = Localization.Translate("StoryEvents_BuffedTWNoTimer");

                    var lblStoryBuffRemainingTime = factory.Create<LabelProxy>(this.Name + "@lblStoryBuffRemainingTime");
                    lblStoryBuffRemainingTime.Text = " " + sRemainingTime;
                }

                var lblTitle = factory.Create<LabelProxy>(this.Name + ".informationPopupWindow@lblTitle");
                lblTitle.Text = sWindowTitle;

                var imgDisplayIcon = factory.Create<BitmapProxy>(this.Name + "@imgDisplayIcon");
                imgDisplayIcon.Texture = sIcon;

                var unitTypeSwitch = factory.Create<SwitchProxy>(this.Name + "@swtUnitType");
                unitTypeSwitch.CurrentIndex = 5;

                var lblDescription = factory.Create<LabelProxy>(this.Name + "@lblDescription");
                lblDescription.Text = sDescription;

                var swtInfoType = factory.Create<SwitchProxy>(this.Name + ".swtInfoType@");
                swtInfoType.SetCurrentIndexByChildName("grpTacticalWeaponInfo");

                var lblTacticalRangeValue = factory.Create<LabelProxy>(this.Name + ".lblTacticalRangeValue@lblText");
                lblTacticalRangeValue.Text = Numbers.Format(fRange, Numbers.ERoundingMode.None);

                var swtTacticalWeaponType = factory.Create<SwitchProxy>(this.Name + ".swtTacticalWeaponType@");

                switch (eTacticalWeaponType)
                {
                    case GameStaticData.ETacticalWeaponType.Heal:
                        {
                            swtTacticalWeaponType.SetCurrentIndexByChildName("grpHeal");

                            var lblHealAmount = factory.Create<LabelProxy>(this.Name + ".lblHeal@lblText");
                            lblHealAmount.Text = Numbers.Format(iHealAmount, Numbers.ERoundingMode.Floor);

                            var lblHealDuration = factory.Create<LabelProxy>(this.Name + ".lblHealDuration@lblText");
                            lblHealDuration.Text = Frontend.UI.Util.Time.FormatSeconds((int)iHealDurationSeconds, false, false);

                            if (m_eInformationType.HasFlag(EInformationType.UpgradeInfo))
                            {
                                long iDeltaHealAmount = iHealAmountUpgraded - iHealAmount;
                                string sDeltaDamagePrimary = (iDeltaHealAmount <= 0) ? "-" : Localization.TranslateFormat("plus x", Numbers.Format(iDeltaHealAmount, Numbers.ERoundingMode.Floor));
                                var lblHealUpgrade = factory.Create<LabelProxy>(this.Name + "@lblHealUpgrade");
                                lblHealUpgrade.Text = sDeltaDamagePrimary;
                            }

                            var swtInfoOrUpgrade = factory.Create<SwitchProxy>(this.Name + "@swtInfoOrUpgrade");
                            swtInfoOrUpgrade.CurrentIndex = (m_eInformationType.HasFlag(EInformationType.UpgradeInfo) && !bHasReachedMaxLevel) ? 1 : 0;

                            break;
                        }

                    case GameStaticData.ETacticalWeaponType.Damage:
                        {
                            swtTacticalWeaponType.SetCurrentIndexByChildName("grpDamage");

                            var lblDamageAmount = factory.Create<LabelProxy>(this.Name + "@lblTacticalDamage.lblText");

                            var swtDamage = factory.Create<SwitchProxy>(this.Name + ".grpDamage@swtBasicOrBuffed");
                            if (iDamageAmountBuff > 0 && m_eInformationType.HasFlag(EInformationType.UpgradeInfo))
                            {
                                // In level-up mode a positive buff is added into the shown minimum
                                // damage and page 1 is used.
                                lblDamageAmount.Text = Numbers.Format(iDamageAmount + iDamageAmountBuff, Numbers.ERoundingMode.Floor);
                                swtDamage.CurrentIndex = 1;
                            }
                            else
                            {
                                lblDamageAmount.Text = Numbers.Format(iDamageAmount, Numbers.ERoundingMode.Floor);
                                swtDamage.CurrentIndex = 0;
                            }

                            if (m_eInformationType.HasFlag(EInformationType.UpgradeInfo))
                            {
                                var swtInfoOrUpgrade = factory.Create<SwitchProxy>(this.Name + "@swtInfoOrUpgrade");
                                swtInfoOrUpgrade.CurrentIndex = (m_eInformationType.HasFlag(EInformationType.UpgradeInfo) && !bHasReachedMaxLevel) ? 1 : 0;

                                long iDeltaDamageAmount = iDamageAmountUpgraded - iDamageAmount;
                                string sDeltaDamagePrimary = (iDeltaDamageAmount <= 0) ? "-" : Localization.TranslateFormat("plus x", Numbers.Format(iDeltaDamageAmount, Numbers.ERoundingMode.Floor));
                                var lblDamageAmountUpgrade = factory.Create<LabelProxy>(this.Name + "@lblTacticalDamageUpgrade");
                                lblDamageAmountUpgrade.Text = sDeltaDamagePrimary;
                            }
                            else if (m_bBuffed)
                            {
                                var swtBuffedDamage = factory.Create<SwitchProxy>(this.Name + "@grpDamage.swtInfoOrUpgrade");
                                if (iDamageAmountBuff > 0)
                                {
                                    swtBuffedDamage.CurrentIndex = 2;

                                    var lblBuffedDamagePrimary = factory.Create<LabelProxy>(this.Name + "@lblTacticalDamageBuff");
                                    lblBuffedDamagePrimary.Text = Localization.TranslateFormat("plus x", Numbers.Format(iDamageAmountBuff, Numbers.ERoundingMode.Floor));
                                }
                                else
                                {
                                    swtBuffedDamage.CurrentIndex = 0;
                                }
                            }
                            else
                            {
                                var swtInfoOrUpgrade = factory.Create<SwitchProxy>(this.Name + "@swtInfoOrUpgrade");
                                swtInfoOrUpgrade.CurrentIndex = 0;
                            }

                            break;
                        }

                    case GameStaticData.ETacticalWeaponType.Disable:
                        {
                            swtTacticalWeaponType.SetCurrentIndexByChildName("grpDisable");

                            var lblDisableUpToLevel = factory.Create<LabelProxy>(this.Name + ".lblTacticalDisableUpToLevel@");
                            // Rows cover the current level and below, the next level up, and
                            // anything higher.
                            lblDisableUpToLevel.Text = Localization.TranslateFormat("Targets up to level {0}", iCurrentLevel);

                            var lblDisableUpToLevelDuration = factory.Create<LabelProxy>(this.Name + ".lblTacticalDisableUpToLevelDuration@lblText");
                            lblDisableUpToLevelDuration.Text = Frontend.UI.Util.Time.FormatSeconds((int)iDisableDurationSecondsUpToWeaponLevel, false, false);

                            var lblDisableUpToLevel1 = factory.Create<LabelProxy>(this.Name + ".lblTacticalDisableUpToLevel1@");
                            lblDisableUpToLevel1.Text = Localization.TranslateFormat("Targets at level {0}", iCurrentLevel + 1);

                            var lblDisableUpToLevel1Duration = factory.Create<LabelProxy>(this.Name + ".lblTacticalDisableUpToLevel1Duration@lblText");
                            lblDisableUpToLevel1Duration.Text = Frontend.UI.Util.Time.FormatSeconds((int)iDisableDurationSecondsUpToWeaponLevel1, false, false);

                            var lblDisableUpToLevel2 = factory.Create<LabelProxy>(this.Name + ".lblTacticalDisableUpToLevel2@");
                            lblDisableUpToLevel2.Text = Localization.Translate("Targets at higher level");

                            var lblDisableUpToLevel2Duration = factory.Create<LabelProxy>(this.Name + ".lblTacticalDisableUpToLevel2Duration@lblText");
                            lblDisableUpToLevel2Duration.Text = Frontend.UI.Util.Time.FormatSeconds((int)iDisableDurationSecondsUpToWeaponLevel2, false, false);

                            var swtInfoOrUpgrade = factory.Create<SwitchProxy>(this.Name + "@swtInfoOrUpgrade");
                            swtInfoOrUpgrade.CurrentIndex = (m_eInformationType.HasFlag(EInformationType.UpgradeInfo) && !bHasReachedMaxLevel) ? 1 : 0;

                            break;
                        }
                }

                // No mesh for tactical weapons: path and effect set are blanked and the icon page
                // is shown.
                var mshUnitInformationWindow = factory.Create<MeshProxy>(this.Name + "@mshUnitInformationWindow");
                mshUnitInformationWindow.Path = "";
                mshUnitInformationWindow.EffectSetPath = "";

                var showMeshSwitch = factory.Create<SwitchProxy>(this.Name + "@swtBackdropVisible");
                showMeshSwitch.CurrentIndex = 1;
            });
        }

        #endregion

        /// <summary>
        /// No static state: nothing to clear on a version change.
        /// </summary>
        internal static void VersionChangeReset()
        {
        }
    }
}
