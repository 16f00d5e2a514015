/*
 * An achievement marker on a fixed template that keeps its target current through events. An
 * optional world-position object copies its position into m_WorldPosition whenever it moves. The
 * context menu window copies its screen position into m_TargetScreenPosition; that is the building
 * context menu for BaseUI and the context menu for RegionUI. The handlers only store values, and
 * the marker moves on the next Update from the base class. Close removes every subscription and
 * drops the world-position object.
 */
using Frontend.View;
using SyraLin.Math;

namespace Frontend.UI.Windows.Region
{
    public class AchievementDistanceMarkerWindow<T, U> : DistanceMarkerWindow<T, U>
        where T : UI<U>
        where U : View.View
    {
        private IPositionWorld m_WorldPositionObject;

        /// <summary>
        /// Subscribes right away, so the object's moves are tracked even before the first Open.
        /// </summary>
        public AchievementDistanceMarkerWindow(T _ui, string _postFix, IPositionWorld _WorldPositionObject = null)
            : base(_ui, "GUI/Achievements/AchievementDirectionMarkerWindow.raw.nui", EWindowLayer.Marker2, _postFix)
        {
            m_WorldPositionObject = _WorldPositionObject;
            if(m_WorldPositionObject!=null)
            {
                m_WorldPositionObject.PositionWorldChanged += OnPositionWorldChanged;
            }
        }

        public override void Open(Vector2 _targetScreenPosition, bool bShowDistanceLabel = true)
        {
            if(m_WorldPositionObject!=null)
            {
                // Removing before adding keeps exactly one subscription, whether or not the
                // constructor or an earlier Open already added one.
                m_WorldPositionObject.PositionWorldChanged -= OnPositionWorldChanged;
                m_WorldPositionObject.PositionWorldChanged += OnPositionWorldChanged;
            }

            // BaseUI is checked first. If the UI is neither type, no context-menu subscription is
            // made.
            BaseUI ui = this.UI as BaseUI;
            RegionUI worldUI = this.UI as RegionUI;

            if(ui!=null)
            {
                ui.BuildingContextMenuWindow.ScreenPositionChanged -= OnScreenPositionChanged;
                ui.BuildingContextMenuWindow.ScreenPositionChanged += OnScreenPositionChanged;
            }
            else if(worldUI!=null)
            {
                worldUI.ContextMenuWindow.ScreenPositionChanged -= OnScreenPositionChanged;
                worldUI.ContextMenuWindow.ScreenPositionChanged += OnScreenPositionChanged;
            }

            base.Open(_targetScreenPosition, bShowDistanceLabel);
        }

        public override void Open(Vector3 _worldPosition, bool bShowDistanceLabel = true)
        {
            if(m_WorldPositionObject!=null)
            {
                m_WorldPositionObject.PositionWorldChanged -= OnPositionWorldChanged;
                m_WorldPositionObject.PositionWorldChanged += OnPositionWorldChanged;
            }

            // This overload does not subscribe to context-menu screen positions.
            base.Open(_worldPosition, bShowDistanceLabel);
        }

        public override void Close()
        {
            //unregister events
            BaseUI ui = this.UI as BaseUI;
            RegionUI worldUI = this.UI as RegionUI;

            if (ui != null)
            {
                ui.BuildingContextMenuWindow.ScreenPositionChanged -= OnScreenPositionChanged;
            }
            else if (worldUI != null)
            {
                worldUI.ContextMenuWindow.ScreenPositionChanged -= OnScreenPositionChanged;
            }

            if (m_WorldPositionObject != null)
            {
                m_WorldPositionObject.PositionWorldChanged -= OnPositionWorldChanged;
            }
            // With the object cleared, later Open calls cannot resubscribe to it, so its moves are
            // no longer tracked.
            m_WorldPositionObject = null;

            //close window
            base.Close();
        }

        protected void OnScreenPositionChanged(Vector2 _screenPosition)
        {
            // Because Update prefers the screen position, once this fires the marker follows it
            // even when a world position is set.
            m_TargetScreenPosition = _screenPosition;
        }

        private void OnPositionWorldChanged()
        {
            // Only attached while m_WorldPositionObject is non-null, and detached before Close
            // clears it.
            m_WorldPosition = m_WorldPositionObject.PositionWorld;
        }

        public static void PreloadElements(SyraLin.Util.PreloadTracker _tracker)
        {
            Window<T>.AddTemplate(_tracker, "GUI/Achievements/AchievementDirectionMarkerWindow.raw.nui", true);
        }

        protected override bool IsVisible(Vector2 _targetScreenPosition)
        {
            return Application.Instance.UIScreenManager.IsVisible(_targetScreenPosition);
        }
    }
}
