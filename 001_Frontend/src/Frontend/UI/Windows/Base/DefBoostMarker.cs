/*
 * Shows a floating label with a boost percentage above one visual entity and keeps it pinned there
 * on screen. Open writes the text, subscribes to the entity's world moves, opens the window and
 * places it. Camera zoom, camera moves and entity moves all lead to UpdatePosition, which projects
 * the world point to screen pixels.
 */
using Frontend.View.Base.VisEntities;
using Magma.NUI;
using Magma.NUI.Proxy;
using SyraLin.Localization;
using SyraLin.Util;

namespace Frontend.UI.Windows.Base
{
    public class DefBoostMarker : Window<BaseUI>
    {
        private VisEntity m_VisEntity;

        #region Constructor
        public DefBoostMarker(BaseUI _baseUI, string _sPostfix)
            : base(
                _baseUI,
                "GUI/Base/DefBoostEntityMarker.raw.nui",
                EWindowLayer.GameOverlay,
                _sPostfix,
                true
                )
        {
        }

        public static void PreloadElements(PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/Base/DefBoostEntityMarker.raw.nui", true);
        }
        #endregion

        #region FunctionCalls
        public void Open(VisEntity _entity, int _iBoostValue)
        {
            
            NuiManager.Instance.SendUpdate(factory =>
                {
                    LabelProxy value = factory.Create<LabelProxy>(Name + "@lblValue");
                    // A boost of 15 gives the text "+15%".
                    value.Text = string.Format("+{0}%",_iBoostValue);
                }
                                           );

            m_VisEntity = _entity;
            m_VisEntity.PositionWorldChanged += OnPositionWorldChanged;

            // The window must be open before UpdatePosition runs, because that method returns at
            // once while IsOpen is false.
            Open(false);

            UpdatePosition();
        }
        #endregion

        #region Event handlers : Camera

        public override void OnCameraZoomFactorChanged()
        {
            base.OnCameraZoomFactorChanged();
            UpdatePosition();
        }

        public override void OnCameraPositionChanged()
        {
            base.OnCameraPositionChanged();
            UpdatePosition();
        }

        private void OnPositionWorldChanged()
        {
            UpdatePosition();
        }
        #endregion

        #region Update functions
        public void UpdatePosition()
        {
            // Camera and move events that arrive while the window is closed are ignored here.
            if (IsOpen == false)
            {
                return;
            }
            // The anchor is the entity's world position moved one grid step along Y, then
            // projected to screen pixels that become the window's translation.
            var screen = UI.View.ConvertWorldToScreen(m_VisEntity.PositionWorld + new SyraLin.Math.Vector3(0, UI.View.GridResolution.Y, 0), false);

            NuiManager.Instance.SendUpdate(factory =>
            {
                WindowProxy parent = factory.Create<WindowProxy>(Name + "@");
                parent.TranslationX = new Measure { Count = screen.X, Unit = Unit.Pixel };
                parent.TranslationY = new Measure { Count = screen.Y, Unit = Unit.Pixel };
            }
                                           );
        }
        #endregion
    }

}
