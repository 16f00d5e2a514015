/*
 * Shows the static world map across the viewport, with markers for the player's main base,
 * Washington and a chosen view cell, plus distance labels. Open takes the grid cell at the screen
 * centre as both the start view and the current view. Map clicks and double-taps then move the
 * current view. On closing, the region view refocuses only if the view moved. Grid and screen
 * positions are converted with one scale, viewport width over map width, with Y flipped and the
 * map centre at the origin.
 */
using System;
using System.Linq;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.Helper;
using Frontend.UI.Util;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Math;
using SyraLin.Util;
using GameStaticData;
using GameState;

namespace Frontend.UI.Windows.Region
{
    public class OverviewMapWindow : Window<RegionUI>, IBtnBackBehaviour
    {
        /// <summary>
        /// The cell picked on the overview. Close compares it with m_StartViewGridPosition to
        /// decide whether to refocus.
        /// </summary>
        private IntVector2 m_ViewGridPosition;
        /// <summary>
        /// Read once in the constructor. It is the fixed end of the distance line and the target of
        /// btnWashington.
        /// </summary>
        private IntVector2 m_WashingtonGridPosition;
        /// <summary>
        /// Captured in Open, so it reflects the region camera when the window was opened.
        /// </summary>
        private IntVector2 m_StartViewGridPosition;

        public OverviewMapWindow(RegionUI _UI) : base(_UI, "GUI/Region/OverviewMapWindow.raw.nui", EWindowLayer.TopMost, "", true)
        {
            MDPointOfInterest washington = MDMain.Instance.Washington;
            m_WashingtonGridPosition = new IntVector2(washington.X, washington.Y);
        }

        /// <summary>
        /// Registers this window's layout template with the preload tracker; new hides the base
        /// static of the same name.
        /// </summary>
        public new static void PreloadElements(PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/Region/OverviewMapWindow.raw.nui", false);
        }

        public void Open()
        {
            // Handlers are attached here and cleared in Close, so they only respond between the
            // two calls.
            EventHandlers[EventType.ControlClicked] = OnControlClicked;
            EventHandlers[EventType.TouchDoubleTap] = OnDoubleTap;
            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);
            base.Open(false);
            UpdateDistanceScreen();
            // Casts a ray through the viewport centre and takes the first cell hit as the current
            // view; First throws if the ray hits no cell.
            Vector3 pointingAtCenter = UI.View.GetCellsFromRay(UI.View.GetScreenToWorldRay(Application.Instance.ViewportWidth / 2, Application.Instance.ViewportHeight / 2, false)).First();
            m_StartViewGridPosition = UI.View.ConvertToGridPosition(pointingAtCenter);
            // Start and current view begin equal, so closing without a pick leaves the region
            // camera where it was.
            m_ViewGridPosition = m_StartViewGridPosition;
            SetViewPosition(m_StartViewGridPosition);
        }

        private void Close()
        {
            EventHandlers[EventType.ControlClicked] = null;
            EventHandlers[EventType.TouchDoubleTap] = null;
            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
            Close(false);
        }

        void IBtnBackBehaviour.OnBtnBackPressed()
        {
            // Back behaves like btnClose: it refocuses only when a different cell was chosen.
            if(m_StartViewGridPosition != m_ViewGridPosition)
            {
                UI.View.FocusGridPosition(m_ViewGridPosition, true);
            }
            Close();
        }

        private void OnControlClicked(EventProperties eventProperties)
        {
            switch(eventProperties.SourceName)
            {
                case "btnClose":
                    if(m_StartViewGridPosition != m_ViewGridPosition)
                    {
                        UI.View.FocusGridPosition(m_ViewGridPosition, true);
                    }
                    Close();
                    break;

                case "btnMap":
                    ButtonEventData buttonEventData = (ButtonEventData)eventProperties.Data;
                    // Shifts the click so the viewport centre is the origin, matching the centred
                    // screen space of the conversion helpers.
                    Vector2 screenPos = new Vector2(buttonEventData.X, buttonEventData.Y) - new Vector2(Application.Instance.ViewportWidth / 2, 
                                                                                                        Application.Instance.ViewportHeight / 2);
                    // Clamping keeps clicks beyond the map area on the map edge before the marker
                    // moves.
                    m_ViewGridPosition = ClampGridPosition(ConvertScreenPositionToGridPosition(screenPos));

                    SetViewPosition(m_ViewGridPosition);
                    break;

                case "btnWashington":

                    // Jumps straight to Washington and ignores any chosen view cell.
                    Close();
                    UI.View.FocusGridPosition(m_WashingtonGridPosition, true);
                    break;
            }
        }

        private void OnDoubleTap(EventProperties eventProperties)
        {
            // Other event data types are ignored, and the window stays open.
            if(eventProperties.Data is MouseEventData)
            {
                MouseEventData buttonEventData = (MouseEventData)eventProperties.Data;
                Vector2 screenPos = new Vector2(buttonEventData.X, buttonEventData.Y) - new Vector2(Application.Instance.ViewportWidth / 2, Application.Instance.ViewportHeight / 2);
                m_ViewGridPosition = ClampGridPosition(ConvertScreenPositionToGridPosition(screenPos));

                SetViewPosition(m_ViewGridPosition);
                // Unlike a single click, a double-tap commits at once: the region view focuses the
                // cell and the window closes.
                UI.View.FocusGridPosition(m_ViewGridPosition, true);

                Close();
            }
        }

        private void UpdateDistanceScreen()
        {
            // Places the base and Washington markers, sizes and rotates the line between them, and
            // writes the base-to-Washington distance. It is called only from Open.
            NuiManager.Instance.SendUpdate(f =>
            {
                IBase mainBase = DataManager.OwnPlayer.GetMainBase();
                IntVector2 mainBaseGridPosition = new IntVector2(mainBase.Position);

                // The label shows world-map distance from StaticWorldMap, while the line length
                // below uses pixel distance on the overview.
                float gridDistance = DataManager.StaticWorldMap.GetDistance(mainBaseGridPosition, m_WashingtonGridPosition);
                Vector2 washingtonScreenPosition = ConvertGridPositionToScreenPosition(m_WashingtonGridPosition);
                Vector2 playerBaseScreenPosition = ConvertGridPositionToScreenPosition(mainBaseGridPosition);
                float distanceInPixel = Vector2.Distance(playerBaseScreenPosition, washingtonScreenPosition);
                Vector2 direction = (playerBaseScreenPosition - washingtonScreenPosition).Normalized;
                // Atan2 is given (X, Y), so the angle is measured from the Y axis. For example,
                // direction (1, 0) gives pi/2, which is negated to -90 degrees, and the line
                // rotation becomes -180.
                float angle = (float)System.Math.Atan2(direction.X, direction.Y);
                float angleDegrees = MathTools.RadiansToDegrees(-angle);

                GroupProxy group = f.Create<GroupProxy>(Name + ".grpPlayerLocation@");
                group.TranslationX = new Measure { Count = playerBaseScreenPosition.X, Unit = Unit.Pixel };
                group.TranslationY = new Measure { Count = playerBaseScreenPosition.Y, Unit = Unit.Pixel };

                group = f.Create<GroupProxy>(Name + ".grpWashington@");
                group.TranslationX = new Measure { Count = washingtonScreenPosition.X, Unit = Unit.Pixel };
                group.TranslationY = new Measure { Count = washingtonScreenPosition.Y, Unit = Unit.Pixel };

                BitmapProxy bitmap = f.Create<BitmapProxy>(Name + ".imgLine@");
                // The line is as long as the pixel distance between the two markers and is
                // anchored at the base position.
                bitmap.DesiredWidth = new Measure { Unit = Unit.Pixel, Count = distanceInPixel };
                bitmap.TextureWidth = new TextureMeasure { Unit = TextureUnit.Pixel, Count = distanceInPixel };
                bitmap.TranslationX = new Measure { Count = playerBaseScreenPosition.X, Unit = Unit.Pixel };
                bitmap.TranslationY = new Measure { Count = playerBaseScreenPosition.Y, Unit = Unit.Pixel };
                bitmap.Rotation = angleDegrees - 90;// offset from the angle between the X axes

                LabelProxy lblBaseDistance = f.Create<LabelProxy>(Name + "@lblBaseDistance");
                lblBaseDistance.Text = Numbers.FormatDistance(gridDistance, false);
            });
        }

        /// <summary>
        /// Moves the view marker and relabels it with the distance from that cell to Washington.
        /// </summary>
        private void SetViewPosition(IntVector2 _gridPosition)
        {
            NuiManager.Instance.SendUpdate(f =>
            {
                Vector2 screenPosition = ConvertGridPositionToScreenPosition(_gridPosition);

                GroupProxy group = f.Create<GroupProxy>(Name + ".grpViewLocation@");
                group.TranslationX = new Measure { Count = screenPosition.X, Unit = Unit.Pixel };
                group.TranslationY = new Measure { Count = screenPosition.Y, Unit = Unit.Pixel };

                float gridDistance = DataManager.StaticWorldMap.GetDistance(_gridPosition, m_WashingtonGridPosition);
                LabelProxy lblDistance = f.Create<LabelProxy>(Name + ".lblViewDistance@");
                lblDistance.Text = Numbers.FormatDistance(gridDistance, false);
            });
        }

        /// <summary>
        /// Scales both axes by viewport width over map width, flips Y and centres on the map
        /// middle. For example, with a 1000x800 map and a 2000 px viewport the ratio is 2; cell (0,
        /// 800) flips to Y 0 and maps to (-1000, -800), and cell (500, 400) maps to (0, 0).
        /// </summary>
        private Vector2 ConvertGridPositionToScreenPosition(IntVector2 _gridPosition)
        {
            Vector2 worldMapSize = new Vector2(DataManager.StaticWorldMap.Width, DataManager.StaticWorldMap.Height);
            float ratio = Application.Instance.ViewportWidth / worldMapSize.X;
            _gridPosition.Y = (int) worldMapSize.Y - _gridPosition.Y;

            return new Vector2((_gridPosition.X - worldMapSize.X / 2) * ratio, (_gridPosition.Y - worldMapSize.Y / 2) * ratio);
        }

        /// <summary>
        /// Inverse of ConvertGridPositionToScreenPosition with the same ratio; the int casts
        /// truncate toward zero. With the numbers above, screen (0, 0) gives (500, 400) and screen
        /// (-1000, -800) gives (0, 800).
        /// </summary>
        private IntVector2 ConvertScreenPositionToGridPosition(Vector2 _screenPosition)
        {
            Vector2 worldMapSize = new Vector2(DataManager.StaticWorldMap.Width, DataManager.StaticWorldMap.Height);
            float ratio = Application.Instance.ViewportWidth / worldMapSize.X;

            return new IntVector2((int)(_screenPosition.X / ratio + worldMapSize.X / 2), -(int)(_screenPosition.Y / ratio + worldMapSize.Y / 2) + (int)worldMapSize.Y);
        }

        /// <summary>
        /// Limits X to between 0 and Width and Y to between 0 and Height of the static world map.
        /// </summary>
        private IntVector2 ClampGridPosition(IntVector2 _gridPosition)
        {
            _gridPosition.X = MathTools.Clamp(_gridPosition.X, 0, DataManager.StaticWorldMap.Width);
            _gridPosition.Y = MathTools.Clamp(_gridPosition.Y, 0, DataManager.StaticWorldMap.Height);

            return _gridPosition;
        }
    }
}
