/*
 * Draws an edge-of-screen arrow toward a target that lies off screen. The target is either a fixed
 * screen position or a world position that the view converts on every update. When both are set,
 * the screen position wins. Update checks visibility. If the target is off screen, it intersects
 * the line from the screen center to the target with the screen border, then places and rotates
 * the marker there, optionally with a distance label. Otherwise it hides the window. Camera moves
 * and zooms update at once. UI screen manager changes set a dirty flag that is handled on the next
 * frame. Each Open subscribes to that change event and Close unsubscribes.
 */
using System;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Math;
using SyraLin.Localization;
using Frontend.View;
using Frontend.UI.Util;
using Frontend.Helper;

namespace Frontend.UI.Windows
{
    /// <summary>
    /// T is the UI whose view U converts between world and screen. Subclasses can override
    /// visibility, border hit, marker drawing and distance.
    /// </summary>
    public abstract class DistanceMarkerWindow<T, U> : Window<T>
        where T : UI<U>
        where U : View.View
    {
        /// <summary>
        /// Set by OnUIScreenManagerChanged and cleared in OnNextFrame, so several screen changes
        /// within one frame lead to a single Update.
        /// </summary>
        private bool m_bIsDirty;

        protected bool m_bShowDistance;
        /// <summary>
        /// Each Open variant sets one of these two fields and clears the other. Update reads the
        /// screen position first.
        /// </summary>
        protected Vector3? m_WorldPosition;
        protected Vector2? m_TargetScreenPosition;

        public DistanceMarkerWindow(T _ui, string _file, EWindowLayer _eLayer, string _postFix = "")
            : base(_ui, _file, _eLayer, _postFix, true)
        {
            this.EventHandlers[Magma.NUI.Events.EventType.ControlClicked] = OnButtonClicked;
        }

        /// <summary>
        /// Points direction marker at the screen position of a certain target
        /// </summary>
        public virtual void Open(Vector2 _targetScreenPosition, bool bShowDistanceLabel = true)
        {
            m_WorldPosition = null;
            m_TargetScreenPosition = _targetScreenPosition;
            m_bShowDistance = bShowDistanceLabel;

            NuiManager.Instance.SendUpdate(proxyFactory =>
            {
                SwitchProxy swtDistance = proxyFactory.Create<SwitchProxy>(Name + "@swtLblVisible");
                // Index 1 shows the distance label and 0 hides it. OpenIcon uses index 2 instead.
                swtDistance.CurrentIndex = m_bShowDistance ? 1 : 0;
            });

            base.Open(true);
            // Placing the marker right after opening avoids waiting for a camera or screen change.
            Update();

            Application.Instance.UIScreenManager.Changed += OnUIScreenManagerChanged;
        }

        /// <summary>
        /// Points direction marker to the world position of a certain target. <para />
        /// Will be converted to screen position by camera. <para />
        /// Not possible for targets not connected to the map.
        /// </summary>
        public virtual void Open(Vector3 _worldPosition, bool bShowDistanceLabel = true)
        {
            m_WorldPosition = _worldPosition;
            m_TargetScreenPosition = null;
            m_bShowDistance = bShowDistanceLabel;

            NuiManager.Instance.SendUpdate(proxyFactory =>
            {
                SwitchProxy swtDistance = proxyFactory.Create<SwitchProxy>(Name + "@swtLblVisible");
                swtDistance.CurrentIndex = m_bShowDistance ? 1 : 0;
            });

            base.Open(true);
            Update();

            Application.Instance.UIScreenManager.Changed += OnUIScreenManagerChanged;
        }

        /// <summary>
        /// Shows the given icon texture instead of a distance. Index 2 on the switch and
        /// m_bShowDistance = false keep the distance text from being written.
        /// </summary>
        public void OpenIcon(Vector3 _worldPosition, string _iconTexture)
        {
            // m_TargetScreenPosition is cleared here so a screen position left from an earlier
            // Open(Vector2) does not take priority over this world position.
            m_WorldPosition = _worldPosition;
            m_TargetScreenPosition = null;
            m_bShowDistance = false;

            NuiManager.Instance.SendUpdate(proxyFactory =>
            {
                BitmapProxy img = proxyFactory.Create<BitmapProxy>(Name + "@img");
                img.Texture = _iconTexture;

                SwitchProxy swtDistance = proxyFactory.Create<SwitchProxy>(Name + "@swtLblVisible");
                swtDistance.CurrentIndex = 2;
            });

            base.Open(true);
            Update();

            Application.Instance.UIScreenManager.Changed += OnUIScreenManagerChanged;
        }

        public virtual void Close()
        {
            // Unsubscribing first stops later screen changes from marking this closed window
            // dirty.
            Application.Instance.UIScreenManager.Changed -= OnUIScreenManagerChanged;

            Close(true);
        }

        public override void OnCameraPositionChanged()
        {
            base.OnCameraPositionChanged();
            Update();
        }

        public override void OnCameraZoomFactorChanged()
        {
            base.OnCameraZoomFactorChanged();
            Update();
        }

        /// <summary>
        /// Dirty changes are applied here once per frame instead of inside the change event.
        /// </summary>
        public override void OnNextFrame(float _deltaTime)
        {
            base.OnNextFrame(_deltaTime);

            if (m_bIsDirty)
            {
                Update();
                m_bIsDirty = false;
            }
        }

        /// <summary>
        /// Runs on open, on camera move or zoom, and on the first frame after a screen change.
        /// </summary>
        public void Update()
        {
            // If neither position is set, the target stays at (0, 0).
            Vector2 targetScreenPosition = Vector2.Zero;
            if (m_TargetScreenPosition.HasValue)
            {
                targetScreenPosition = m_TargetScreenPosition.Value;
            }
            else if (m_WorldPosition.HasValue)
            {
                // ConvertWorldToScreen is offset by half the viewport. Example: a 1920x1080
                // viewport and a converted point of (-100, 50) give a target at (860, 590).
                Vector2 viewPort = new Vector2(Application.Instance.ViewportWidth, Application.Instance.ViewportHeight) 
                    / 2f;
                targetScreenPosition = UI.View.ConvertWorldToScreen(m_WorldPosition.Value, false) + viewPort;
            }

            if (!IsVisible(targetScreenPosition))
            {
                // get intersect with screen border
                Vector2 screenCenter = Application.Instance.UIScreenManager.ScreenCenter;
                // A null hit, meaning no border crossing was found, hides the marker.
                Vector2? hit = GetHit(screenCenter, targetScreenPosition);
                if (hit != null)
                {
                    // calculate marker position

                    // calculate angle from target position direction
                    float angle = (float)Math.Atan2(targetScreenPosition.X - hit.Value.X,
                              targetScreenPosition.Y - hit.Value.Y);

                    float finalRotation = MathTools.RadiansToDegrees(-angle);

                    NuiManager.Instance.SendUpdate(proxyFactory =>
                        UpdateMarker(proxyFactory, hit.Value, finalRotation)
                    );

                    Show(false, true);
                }
                else
                {
                    Hide(true);
                }
            }
            else
            {
                Hide(true);
            }
        }

        /// <summary>
        /// Positions the button by its offset from the viewport center. Example: a hit at (1900,
        /// 540) in a 1920x1080 viewport gives a translation of (940, 0) pixels.
        /// </summary>
        protected virtual void UpdateMarker(ProxyFactory _factory, Vector2 _position, float _angle)
        {
            Vector2 viewPort = new Vector2(Application.Instance.ViewportWidth, Application.Instance.ViewportHeight) / 2f;

            ButtonProxy buttonProxy = _factory.Create<ButtonProxy>(Name + ".Button@");
            buttonProxy.TranslationX = new Measure()
            {
                Count = _position.X - viewPort.X,
                Unit = Unit.Pixel
            };
            buttonProxy.TranslationY = new Measure()
            {
                Count = _position.Y - viewPort.Y,
                Unit = Unit.Pixel
            };

            if (m_bShowDistance)
            {
                // update distance label
                float dist = GetDistance(_position);
                // The converted distance is floored when formatted, and the unit label is set next
                // to it.
                float displayDist = Numbers.ConvertDistance(dist);

                LabelProxy distanceLabel = _factory.Create<LabelProxy>(Name + "@lblDistance");
                distanceLabel.Text = Numbers.Format(displayDist, Numbers.ERoundingMode.Floor);

                LabelProxy lblUnit = _factory.Create<LabelProxy>(Name + "@lblUnit");
                lblUnit.Text = Numbers.GetUnit(true);
            }            

            // rotate group
            GroupProxy distanceGrp = _factory.Create<GroupProxy>(Name + "@grpDistance");
            // The distance and icon groups get the opposite rotation of the button.
            distanceGrp.Rotation = -_angle;

            GroupProxy iconGrp = _factory.Create<GroupProxy>(Name + "@grpIcon");
            iconGrp.Rotation = -_angle;
            buttonProxy.Rotation = _angle;
        }

        /// <summary>
        /// Casts a ray from the given screen position onto the plane at the target's height. It
        /// rounds both that point and the target to grid positions and returns the distance between
        /// them. It returns 0 when only a screen target is set. UpdateMarker always passes a value,
        /// so _screenPos is never null here.
        /// </summary>
        protected virtual float GetDistance(Vector2? _screenPos)
        {
            if (m_WorldPosition.HasValue)
            {
                /// get world position from given screen position
                Vector3 targetPos = UI.View.GetWorldPositionFromRay(
                    UI.View.GetScreenToWorldRay(_screenPos.Value.X, _screenPos.Value.Y, false),
                    m_WorldPosition.Value.Y //point on world map
                );

                Vector3 roundedTargetPos = UI.View.ConvertToRoundedGridPosition(targetPos);

                // distance between world position and grid position
                return Vector3.Distance(roundedTargetPos, UI.View.ConvertToRoundedGridPosition(m_WorldPosition.Value));
            }

            return 0f;
        }

        protected virtual bool IsVisible(Vector2 _targetScreenPosition)
        {
            return Application.Instance.UIScreenManager.IsVisible(_targetScreenPosition);
        }

        /// <summary>
        /// Returns the border crossing reported by the UI screen manager, or null if it reports
        /// none.
        /// </summary>
        protected virtual Vector2? GetHit(Vector2 _middleScreen, Vector2 _targetScreenPosition)
        {
            Vector2? hit;
            Application.Instance.UIScreenManager.Intersects(_middleScreen, _targetScreenPosition, out hit, null);
            return hit;
        }

        /// <summary>
        /// A click moves the view to the grid cell of the world target. For screen-only targets it
        /// does nothing.
        /// </summary>
        protected virtual void OnButtonClicked(EventProperties eventProperties)
        {
            if (m_WorldPosition.HasValue)
            {
                UI.View.FocusGridPosition(UI.View.ConvertToGridPosition(m_WorldPosition.Value), true);
            }
        }

        // EVENTS /////////////////////////////////////////////////////////////

        private void OnUIScreenManagerChanged()
        {
            m_bIsDirty = true;
        }
    }
}
