/*
 * A unit bar button for a tactical weapon. The constructor looks up the weapon's static data by
 * the button's id to get its enabled icon, its disabled icon and its cost. UpdateLayout writes the
 * toggle switches, the cost label and the icon to this button's nodes, then calls the base layout
 * for the shared button state.
 */
using GameStaticData;
using Magma.NUI.Proxy;

namespace Frontend.UI.Windows.Combat.UnitBarWindow
{
    class TacticalWeaponButton : UnitBarButtonBaseClass
    {
        public TacticalWeaponButton(ButtonInitializeData _buttonData)
            : base(_buttonData)
        {
            m_iMDId = _buttonData.iMDId;
            // The cast assumes iMDId holds an ETacticalWeapon value; the lookup result is used
            // without a null check.
            MDTacticalWeapon tw = MDMain.Instance.TacticalWeapons.GetByKey((GameStaticData.ETacticalWeapon)m_iMDId);
            m_sTextureEnabled = tw.Visuals.IconCombat;
            m_sTextureDisabled = tw.Visuals.IconCombatDisabled;
            m_iPlayoutCost = tw.GetActivationEnergyCost(0);
        }

        public override void UpdateLayout(ProxyFactory _factory)
        {
            SwitchProxy swtToggledState = _factory.Create<SwitchProxy>(string.Format("{0}swtToggledState", m_sNodePath));
            swtToggledState.CurrentIndex = IsToggled ? 1 : 0;

            // The toggled-enabled switch is written only while toggled, so when untoggled it keeps
            // the last index it was given.
            if (IsToggled)
            {
                SwitchProxy swtToggledEnabledState = _factory.Create<SwitchProxy>(string.Format("{0}swtToggledEnabledState", m_sNodePath));
                swtToggledEnabledState.CurrentIndex = ShowToggledEnabledState ? 0 : 1;
            }

            LabelProxy lbl = _factory.Create<LabelProxy>(string.Format("{0}lblResourceCost", m_sNodePath));
            lbl.Text = m_iPlayoutCost.ToString();

            BitmapProxy bmp = _factory.Create<BitmapProxy>(string.Format("{0}bmpIcon", m_sNodePath));

            // IconShownEnabled lets a disabled button still show the enabled icon, for example a
            // button with Enabled false but IconShownEnabled true shows m_sTextureEnabled.
            if (Enabled || IconShownEnabled)
                bmp.Texture = m_sTextureEnabled;
            else
                bmp.Texture = m_sTextureDisabled;

            base.UpdateLayout(_factory);
        }
    }
}
