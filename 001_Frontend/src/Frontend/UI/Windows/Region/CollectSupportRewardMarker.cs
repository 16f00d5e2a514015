/*
 * Places one clickable overlay marker on the region map for the support reward at an integer grid
 * coordinate. The constructor turns the coordinate into a grid position and a world position at
 * the cell centre and terrain height, hooks the click handler and sets the pin state. Open
 * projects that world position to the screen and sends the marker to the back, and camera zoom or
 * position changes project it again while it is open. A click asks the region UI to collect the
 * reward at this coordinate, and PlayCollectEffect spawns a collect effect at the same world
 * position.
 */
using Frontend.UI.Windows.Main;
using GameStaticData;
using SyraLin.Localization;
using SyraLin.Math;
using SyraLin.Util;
using Magma.NUI;
using Magma.NUI.Events;
using Frontend.View.ViewEffects;
using Magma.NUI.Proxy;

namespace Frontend.UI.Windows.Region
{
    public class CollectSupportRewardMarker : Window<RegionUI>
    {
        private Vector3 m_PositionWorld;
        private IntVector2 m_GridPosition;
        /// <summary>
        /// Raw integer coordinate as passed in; the controller matches collected rewards to markers
        /// through Position.
        /// </summary>
        private int m_iPosition;

        private bool m_showPin;

        #region Preloading

        public static void PreloadElements(PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/Region/CollectSupportRewardMarker.raw.nui",true);
        }

        #endregion Preloading

        private bool PlayingEffect { set; get; }

        #region Construction and Destruction

        /// <summary>
        /// The coordinate string becomes the window name postfix, so Name differs per coordinate
        /// and the proxy paths built from Name reach only this marker.
        /// </summary>
        public CollectSupportRewardMarker(RegionUI _regionUI, int _iCoord, bool _showPin) : base(_regionUI, "GUI/Region/CollectSupportRewardMarker.raw.nui", EWindowLayer.GameOverlay,
            _iCoord.ToString()) //So that no Windows overlay collection markers
        {
            m_iPosition = _iCoord;
            m_GridPosition = new IntVector2(_iCoord);
            var terrainLevel = Frontend.Data.DataManager.StaticWorldMap.GetTerrainLayer(m_GridPosition.X, m_GridPosition.Y);
            // Build world position now.
            m_PositionWorld = new Vector3((m_GridPosition.X + 0.5f) * UI.View.GridResolution.X, terrainLevel * UI.View.Generator.HeightStep, (m_GridPosition.Y + 0.5f) * UI.View.GridResolution.Z);

            EventHandlers[EventType.ControlClicked] = OnButtonClicked;
            UpdateUI(_showPin);
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        #endregion


        /// <summary>
        /// UpdatePosition returns early on a closed window, so it must come after Open.
        /// </summary>
        public void Open()
        {
            Open(false);
            UpdatePosition();
            SendToBack();
        }

        public void Close()
        {
            Close(true);
        }

        #region Event handlers

        public override void OnNextFrame(float _fDeltaTime)
        {
            base.OnNextFrame(_fDeltaTime);
        }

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

        #endregion
        /// <summary>
        /// The amount is shown as a Premium resource effect anchored at the marker's world
        /// position.
        /// </summary>
        public void PlayCollectEffect(int _iAmount)
        {
            PlayingEffect = true;
            UI.View.AddViewEffect(new CollectEffect<Frontend.View.RegionView>(UI.View, _iAmount, EResourceType.Premium, m_PositionWorld, null));
        }

        /// <summary>
        /// Stores the flag and sets swtKind to 1 when the pin is shown and to 0 otherwise.
        /// </summary>
        public void UpdateUI(bool _showPin)
        {
            m_showPin = _showPin;

            NuiManager.Instance.SendUpdate(delegate (ProxyFactory factory)
            {
                var kind = factory.Create<SwitchProxy>(Name + "@swtKind");
                kind.CurrentIndex = m_showPin == false ? 0 : 1;
            });
        }

        #region Properties

        public IntVector2 GridPosition
        {
            get { return m_GridPosition; }
        }

        //Coordinate as an Integer
        public int Position
        {
            get { return m_iPosition; }
        }
        #endregion Properties

        /// <summary>
        /// Converts the grid position back to its integer form for the region UI's collect call.
        /// </summary>
        private void OnButtonClicked(EventProperties _eventProperties)
        {
            UI.CollectSingleSupportReward(m_GridPosition.ToInt());
        }

        /// <summary>
        /// Projects a point half a grid cell's Y resolution above the stored world position and
        /// moves the window by that many pixels.
        /// </summary>
        private void UpdatePosition()
        {
            if (IsOpen == false)
            {
                return;
            }

            Vector2 screen = UI.View.ConvertWorldToScreen(m_PositionWorld + new Vector3(0, UI.View.GridResolution.Y / 2.0f, 0), false);

            NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
                {
                    var group = factory.Create<WindowProxy>(Name + "@");
                    group.TranslationX = new Magma.NUI.Measure { Count = screen.X, Unit = Magma.NUI.Unit.Pixel };
                    group.TranslationY = new Magma.NUI.Measure { Count = screen.Y, Unit = Magma.NUI.Unit.Pixel };
                });
        }
    }
}
