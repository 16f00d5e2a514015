/*
 * A frame overlay for combat replays with simple Open and Close wrappers. One switch shows the
 * spectate live or replay state, or empty texts outside spectate mode.
 */
using Frontend.View;
using Magma.NUI;
using Magma.NUI.Proxy;

namespace Frontend.UI.Windows.Combat
{
    public class ReplayFrameWindow : Window<CombatUI>
    {
        public ReplayFrameWindow (CombatUI _combatUI) : base(_combatUI, "GUI/Combat/ReplayFrameWindow.raw.nui", EWindowLayer.GameOverlay)
        {
        }

        public static void PreloadElements (SyraLin.Util.PreloadTracker _tracker)
        {
            AddTemplate (_tracker, "GUI/Combat/ReplayFrameWindow.raw.nui");
        }
        
        /// <summary>
        /// Spectate mode selects 0 when live and 1 when not; any other mode selects 2, whatever
        /// _bLiveMode is.
        /// </summary>
        public void SetSpectateLivemode (bool _bLiveMode, ECombatMode _eCombatMode)
        {
            NuiManager.Instance.SendUpdate((factory) =>
            {
                SwitchProxy swtSpectateLivemode = factory.Create<SwitchProxy>(Name + "@swtSpectateLivemode");

                //Do "ECombatMode" check here in code instead of IDs for easier handling
                if (_eCombatMode == ECombatMode.Spectate)
                {
                    swtSpectateLivemode.CurrentIndex = _bLiveMode ? 0 : 1;
                }
                else
                {
                    //Show empty texts
                    swtSpectateLivemode.CurrentIndex = 2;
                }
            });
        }
        
        public void Open()
        {
            Open(false);
        }
        
        public void Close()
        {
			Close(false);
        }
    }
}
