/*
 * Shows a short floating label with an amount and a resource icon at a projected world position.
 * The window closes itself with an animation once it is open, then removes itself. Open queues the
 * text, colour, icon and translation, subscribes to state changes and opens. The Opening-to-Opened
 * transition sets a flag, and the next frame starts the animated close. The Closing-to-Closed
 * transition asks the UI to remove this window.
 */
using Magma.NUI;
using Magma.NUI.Proxy;
using SyraLin.Math;
using SimulationShared.Combat;
using Frontend.UI.Util;
using Frontend.View;
using Frontend.View.Combat.VisEntities;

namespace Frontend.UI.Windows.Combat
{
    public class PlayoutCostsWindow : Window<CombatUI>
    {
        public PlayoutCostsWindow(CombatUI _ui, string _sPostfix) : base(_ui, "GUI/Combat/PlayoutCostsWindow.raw.nui", EWindowLayer.GameOverlay, _sPostfix)
        {
        }

        public static void PreloadElements(SyraLin.Util.PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/Combat/PlayoutCostsWindow.raw.nui", true);
        }

        public void Open(Vector3 _position, float _fAmount, CombatSceneManager.EUnitChangeReason _eReason, GameStaticData.EResourceType _type)
        {
            // The point is projected once, so the label does not follow later camera moves.
            Vector2 screen = UI.View.ConvertWorldToScreen(_position);

            NuiManager.Instance.SendUpdate((_factory) =>
            {
                LabelProxy lblText = _factory.Create<LabelProxy>(Name + "@lblText");
                // The amount is floored before formatting, so 12.7 becomes 12.
                lblText.Text = Numbers.Format(_fAmount, Numbers.ERoundingMode.Floor);

                // Destroyed units get red text; every other reason gets white.
                if (_eReason == CombatSceneManager.EUnitChangeReason.Destroyed)
                {
                    lblText.Color = "CodeRed";
                }
                else
                {
                    lblText.Color = "CodeWhite";
                }

                BitmapProxy imgIcon = _factory.Create<BitmapProxy>(Name, "@imgIcon");
                imgIcon.Texture = GameStaticData.MDResourceType.GetIconSmall(_type);
                
                WindowProxy wndCost = _factory.Create <WindowProxy>(Name + "@");
                wndCost.TranslationX = new Measure() { Count = screen.X, Unit = Unit.Pixel };
                wndCost.TranslationY = new Measure() { Count =  screen.Y, Unit = Unit.Pixel };
            });

            //The NUI windows are closed after animation ends. Like any animations we have to wait for window to be opened
            WindowStateChanged += OnWindowStateChanged;
            // Cleared before opening, so a flag left over from earlier cannot trigger an immediate
            // close.
            m_bIsOpened = false;
            Open(false);
        }

        public override void OnNextFrame(float _deltaTime)
        {
            base.OnNextFrame(_deltaTime);

            //if window is openened, start close animation: (Window opening in terms of NUI, not based on magma event)
            if(m_bIsOpened)
            {
                // The flag is reset at once so the close starts only once per open.
                Close(true);
                m_bIsOpened = false;
            }
        }

        private void OnWindowStateChanged(EWindowState _old, EWindowState _new)
        {
            if (_old == EWindowState.Opening && _new == EWindowState.Opened)
            {
                m_bIsOpened = true;
            }
            else if (_old == EWindowState.Closing && _new == EWindowState.Closed)
            {
                // The window is removed only after its close animation has finished.
                UI.RemovePlayoutCostsWindow(this);
            }
        }

        bool m_bIsOpened;
    }
}
