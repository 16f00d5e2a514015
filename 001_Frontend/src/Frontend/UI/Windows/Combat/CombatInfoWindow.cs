/*
 * Shows a combat overlay that displays one of three states on a switch element: a defense-boost
 * label with the base name, a protection notice, or neither. Each Open overload first calls
 * OnWindowOpened so the window is showing, then stores the defender values in fields. It then
 * queues a UI change through NuiManager.SendUpdate, whose delegate addresses proxies by the window
 * name plus an element path. One overload reads its data from a combat controller; the other takes
 * explicit defender values and stores them through UpdateDefenderInfo inside that delegate.
 */
namespace Frontend.UI.Windows.Combat
{
    using Magma.NUI;
    using Magma.NUI.Proxy;
    using SyraLin.Localization;
    using SyraLin.Util;
    using System;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// The fields keep the values from the most recent Open call; each overload overwrites the
    /// boost and protection fields it sets.
    /// </summary>
    public class CombatInfoWindow<T> : Window<T> where T: UI
    {
        private long m_iAttackerBaseId;
        private long m_iDefenderBaseId;
        private int m_iHPBoost;
        private int m_iHPBoostMin;
        private SimulationShared.Combat.CombatSetup.ETargetType m_eTargetType;
        private long m_iAttackerPlayerId;
        private short m_iAttackerTechLevel;
        private bool m_bTargetProtected;
        private long m_iTargetProtectionEndStep;
        private string m_sAttackerPlayerName;

        /// <summary>
        /// Uses the same layout path that PreloadElements registers.
        /// </summary>
        public CombatInfoWindow(T _ui) : base(_ui, @"GUI/Combat/CombatInfoWindow.raw.nui", EWindowLayer.GameOverlay, "", true)
        {
        }

        public static void PreloadElements(PreloadTracker _tracker)
        {
            AddTemplate(_tracker, @"GUI/Combat/CombatInfoWindow.raw.nui", false);
        }

        public void Open(Frontend.Data.CombatController _combatController)
        {
            this.OnWindowOpened();
            this.m_sAttackerPlayerName = _combatController.AttackerPlayerName;
            this.m_iAttackerBaseId = _combatController.Simulation.Setup.AttackerBaseId;
            this.m_iAttackerPlayerId = _combatController.AttackerPlayerId;
            this.m_iAttackerTechLevel = _combatController.Simulation.Setup.AttackerTechLevel;
            this.m_iDefenderBaseId = _combatController.Simulation.Setup.DefenderBaseId;
            this.m_iHPBoost = _combatController.Simulation.Setup.DefenderBoostPercent;
            // This overload receives no minimum boost or protection data, so it resets them to
            // stop values from an earlier explicit-value Open carrying over.
            this.m_iHPBoostMin = 0;
            this.m_bTargetProtected = false;
            this.m_iTargetProtectionEndStep = 0L;
            // Picks the defender label. A positive player id gives "You" when it matches the own
            // player, otherwise that player's name. Failing that, a positive owner id gives the
            // owner's fort text. Otherwise the NPC base type from the setup gives the display
            // name.
            bool bDefenderIsOwnPlayer = _combatController.DefenderPlayerId == Frontend.Data.DataManager.OwnPlayer.PlayerId;
            string sPlayerNameDefender = "";
            if (_combatController.DefenderPlayerId > 0L)
            {
                sPlayerNameDefender = bDefenderIsOwnPlayer ? Localization.Translate("You") : _combatController.DefenderPlayerName;
            }
            else if (_combatController.DefenderOwnerPlayerId > 0L)
            {
                sPlayerNameDefender = Localization.TranslateFormat("XsFort", new object[] { _combatController.DefenderOwnerPlayerName });
            }
            else
            {
                sPlayerNameDefender = Frontend.Data.CombatReport.GetTranslatedNPCBaseDisplayName((GameStaticData.ENPCBaseType) _combatController.Simulation.Setup.NpcBaseType);
            }
            bool bShowDefenseBoostOverlay = false;
            Frontend.View.CombatView combatView = Application.Instance.CombatView;
            Frontend.View.ECombatMode combatMode = combatView.CombatMode;
            // The boost overlay shows only while spectating with a positive boost. For example, a
            // boost of 15 in Spectate gives index 0 with "+15% Hitpoints", while a boost of 0 or
            // any other mode gives index 2. Index 1 is never chosen here.
            if ((combatMode == Frontend.View.ECombatMode.Spectate) && (this.m_iHPBoost > 0))
            {
                bShowDefenseBoostOverlay = true;
            }
            NuiManager.Instance.SendUpdate(delegate (ProxyFactory factory) {
                SwitchProxy proxy3 = factory.Create<SwitchProxy>(base.Name + "@swtDefenseBoostOrProtectionOverlay");
                if (bShowDefenseBoostOverlay)
                {
                    proxy3.CurrentIndex = 0;
                    factory.Create<LabelProxy>(base.Name + ".grpDefenseBoostOverlay@lblDefenseBoostOverlay").Text = Localization.TranslateFormat("+{0}% Hitpoints", new object[] { this.m_iHPBoost });
                    LabelProxy proxy = factory.Create<LabelProxy>(base.Name + "@lblBaseName");
                    proxy.Text = sPlayerNameDefender;
                }
                else
                {
                    proxy3.CurrentIndex = 2;
                }
            });
        }

        public void Open(long _iDefenderBaseId, string _sPlayerNameDefender, short _iTechLevelDefender, double _fHPBoost, double _fMinBoost, SimulationShared.Combat.CombatSetup.ETargetType _eTargetType, bool _bProtected, long _iProtectionEndStep, bool _bSuppressProtectionOverlay = false)
        {
            this.OnWindowOpened();
            this.m_iDefenderBaseId = _iDefenderBaseId;
            this.m_eTargetType = _eTargetType;
            // Math.Round uses banker's rounding, so 12.5 becomes 12 and 13.5 becomes 14.
            this.m_iHPBoost = (int) Math.Round(_fHPBoost);
            this.m_iHPBoostMin = (int) Math.Round(_fMinBoost);
            this.m_bTargetProtected = _bProtected;
            this.m_iTargetProtectionEndStep = _iProtectionEndStep;
            // The server step is read once, before the update is queued, and the delegate compares
            // against that captured value.
            long currentServerStep = Frontend.Data.DataManager.GetCurrentServerStep();
            NuiManager.Instance.SendUpdate(delegate (ProxyFactory factory) {
                this.UpdateDefenderInfo(factory, _fHPBoost, _fMinBoost, _bProtected, _iProtectionEndStep);
                // Protection takes precedence over the boost. A protection end step of 500 against
                // a current step of 400 selects index 1 even when _bProtected is false. Setting
                // _bSuppressProtectionOverlay forces index 2 whatever the other values are.
                if (!_bSuppressProtectionOverlay && (_bProtected || (_iProtectionEndStep > currentServerStep)))
                {
                    factory.Create<SwitchProxy>(base.Name + "@swtDefenseBoostOrProtectionOverlay").CurrentIndex = 1;
                    factory.Create<LabelProxy>(base.Name + ".grpProtectionOverlay@lblProtectionOverlay").Text = Localization.Translate("ProtectedFromAttacks");
                }
                else if (!_bSuppressProtectionOverlay && (this.m_iHPBoost > 0))
                {
                    factory.Create<SwitchProxy>(base.Name + "@swtDefenseBoostOrProtectionOverlay").CurrentIndex = 0;
                    factory.Create<LabelProxy>(base.Name + ".grpDefenseBoostOverlay@lblDefenseBoostOverlay").Text = Localization.TranslateFormat("+{0}% Hitpoints", new object[] { this.m_iHPBoost });
                    LabelProxy proxy = factory.Create<LabelProxy>(base.Name + "@lblBaseName");
                    proxy.Text = _sPlayerNameDefender;
                }
                else
                {
                    factory.Create<SwitchProxy>(base.Name + "@swtDefenseBoostOrProtectionOverlay").CurrentIndex = 2;
                }
            });
        }

        /// <summary>
        /// Rounds and stores the defender values the same way Open does; it sets no proxies itself.
        /// </summary>
        public void UpdateDefenderInfo(ProxyFactory _factory, double _fHPBoost, double _fMinBoost, bool _bProtected, long _iProtectionEndStep)
        {
            this.m_iHPBoost = (int) Math.Round(_fHPBoost);
            this.m_iHPBoostMin = (int) Math.Round(_fMinBoost);
            this.m_bTargetProtected = _bProtected;
            this.m_iTargetProtectionEndStep = _iProtectionEndStep;
        }

        public void Close()
        {
            base.Close(false);
        }

        private void OnWindowOpened()
        {
            // An already open window is neither reopened nor brought to the front again.
            if (!base.IsOpen)
            {
                base.Open(false);
                base.BringToFront();
            }
        }
    }
}
