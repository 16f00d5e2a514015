/*
 * Builds a combat unit-bar button from unit master data. The constructor looks up the unit type
 * from the button data's id and copies its enabled and disabled combat icons, command point cost
 * and id into base-class fields. UpdateLayout pushes the toggle switches and icon texture to UI
 * nodes named from the button's node path prefix, then hands over to the base layout.
 * OnLayoutCreated writes the cost label once and asks for the target marker's off state. A
 * nullable cache of the last marker state makes repeated SetPreferedTarget calls with the same
 * value send nothing.
 */
using GameStaticData;
using SyraLin.Util;
using Frontend.Data;
using Frontend.Helper;
using Frontend.UI;
using Frontend.UI.Windows;
using Frontend.UI.Windows.Combat;
using Frontend.View;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using AnimationProxy = Magma.NUI.Proxy.AnimationProxy;
using Frontend.Achievements;

namespace Frontend.UI.Windows.Combat.UnitBarWindow
{
    public class UnitButton : UnitBarButtonBaseClass
    {
        public UnitButton (ButtonInitializeData _buttonData) : base (_buttonData)
        {
            MDUnit mdUnitType = MDMain.Instance.Units.GetByKey((EUnitType)_buttonData.iMDId);
            // If the key matches no unit, the icon, cost and id fields keep whatever the base
            // constructor left in them.
            if(mdUnitType != null)
            {
                m_sTextureEnabled = mdUnitType.Visuals.IconCombat;
                m_sTextureDisabled = mdUnitType.Visuals.IconCombatDisabled;
                m_iPlayoutCost = mdUnitType.CommandPointCost;
                m_iMDId = (short)mdUnitType.Id;
            }
        }

        public override void Clear()
        {
            base.Clear();
        }

        public override void UpdateLayout (ProxyFactory _factory)
        {
            // Index 1 selects the toggled look and 0 the untoggled one.
            _factory.Create<SwitchProxy>(string.Format( "{0}swtToggledState", m_sNodePath)).CurrentIndex = IsToggled ? 1 : 0;

            if(IsToggled)
            {
                // This switch is only written while toggled, so when untoggled it keeps its last
                // index; 0 means the toggled-enabled state is shown.
                _factory.Create<SwitchProxy>(string.Format( "{0}swtToggledEnabledState", m_sNodePath)).CurrentIndex = ShowToggledEnabledState ? 0 : 1;
            }
            BitmapProxy unitIcon = _factory.Create<BitmapProxy>(string.Format( "{0}bmpIcon", m_sNodePath));
            // IconShownEnabled lets a disabled button still show the enabled icon.
            if (Enabled || IconShownEnabled)
            {
                unitIcon.Texture = m_sTextureEnabled;
            }
            else
            {
                unitIcon.Texture = m_sTextureDisabled;
            }
            base.UpdateLayout(_factory);
        }
        public override void OnLayoutCreated()
        {
            NuiManager.Instance.SendUpdate(factory =>
            {
                // The cost label is set once here and is not refreshed by UpdateLayout.
                factory.Create<Magma.NUI.Proxy.LabelProxy>(string.Format("{0}lblResourceCost", m_sNodePath)).Text = PlayoutCost.ToString();
            });
            
            SetPreferedTarget(false);
            base.OnLayoutCreated();
        }
        /// <summary>
        /// Hides a base member of the same name; null means no marker state has been sent yet, so
        /// the next SetPreferedTarget always sends an update.
        /// </summary>
        new private bool? m_bPreferedTarget = null;

        public void ResetPreferedTarget()
        {
            m_bPreferedTarget = null;
        }
        public override void SetPreferedTarget(bool _bValue)
        {
            // Skips only when a known state equals the request: after ResetPreferedTarget,
            // SetPreferedTarget(false) sends again even if false was the last value.
            if (m_bPreferedTarget == _bValue && m_bPreferedTarget != null) return;
            NuiManager.Instance.SendUpdate(factory =>
                                           {
                AnimationProxy targetMarker = factory.Create<AnimationProxy>(string.Format("{0}aniTargetMarker", m_sNodePath));
                // True plays from no track into Custom0Begin; false plays Custom0Begin and then
                // moves to Custom0End.
                if (_bValue)
                    targetMarker.CurrentState = new AnimationProxy.State
                                                {
                                                    StartTrack = EAnimationTrack.None,
                                                    NextTrack = EAnimationTrack.Custom0Begin,
                                                };
                else
                    targetMarker.CurrentState = new AnimationProxy.State
                                                {
                                                    StartTrack = EAnimationTrack.Custom0Begin,
                                                    NextTrack = EAnimationTrack.Custom0End,
                                                };
            });
        // The cache is updated as soon as the update is queued, so the next call with the same
        // value returns early.
        m_bPreferedTarget = _bValue;
        
        }
    }
}
