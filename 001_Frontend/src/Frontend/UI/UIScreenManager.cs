/*
 * Keeps a screen rectangle anchored at the origin, plus a set of providers that each supply named
 * restricted rectangles. It answers two questions: whether a point is usable, and where a segment
 * first meets the screen border or a restricted area. Registering or deregistering a provider,
 * changing the screen size, or any provider reporting new areas raises Changed, so listeners can
 * recompute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyraLin.Math;

namespace Frontend.UI
{
    public class UIScreenManager
    {
        private List<BoundingRect> m_Rects = new List<BoundingRect>();
        private BoundingRect m_ScreenRect;

        private List<IUIScreenRestrictionProvider> m_Provider = new List<IUIScreenRestrictionProvider>();

        public event Changed Changed;

        public UIScreenManager(float _screenWidth, float _screenHeight)
        {
            SetScreenSize(_screenWidth, _screenHeight);
        }

        public void RegisterProvider(IUIScreenRestrictionProvider _provider)
        {
            // A provider that is already registered is ignored, so it is never subscribed twice
            // and raises no extra Changed.
            if (!m_Provider.Contains(_provider))
            {
                m_Provider.Add(_provider);
                _provider.UIScreenRestrictionAreasChanged += OnProviderUIScreenRestrictionAreasChanged;
                if (Changed != null) Changed();
            }
        }

        public void DeregisterProvider(IUIScreenRestrictionProvider _provider)
        {
            // Remove returns false for an unknown provider, so nothing is unsubscribed and no
            // event fires.
            if (m_Provider.Remove(_provider))
            {
                _provider.UIScreenRestrictionAreasChanged -= OnProviderUIScreenRestrictionAreasChanged;
                if (Changed != null) Changed();
            }
        }

        public void SetScreenSize(float _screenWidth, float _screenHeight)
        {
            // Only a real size change rebuilds the rectangle and notifies. When called from the
            // constructor, Changed has no subscribers yet.
            if (m_ScreenRect.Width != _screenWidth || m_ScreenRect.Height != _screenHeight)
            {
                m_ScreenRect = new BoundingRect(Vector2.Zero, _screenWidth, _screenHeight);
                if (Changed != null) Changed();
            }
        }

        public bool IsVisible(Vector2 _vector)
        {
            // A point counts as visible only if it is inside the screen and outside every
            // restricted area of every provider, whatever its group name.
            if (m_ScreenRect.Contains(_vector))
            {
                foreach (IUIScreenRestrictionProvider provider in m_Provider)
                {
                    foreach (Tuple<string, BoundingRect> restrictedArea in provider.GetRestrictedAreas())
                    {
                        if (restrictedArea.Item2.Contains(_vector)) return false;
                    }
                }
                return true;
            }
            else return false;
        }

        public Vector2 ScreenCenter { get { return m_ScreenRect.Center; } }


        /// <summary>
        /// Finds the place closest to the line's beginning where it intersects the screen or any UI restriction area
        /// </summary>
        /// <param name="_a1">Start point</param>
        /// <param name="_a2">End Point</param>
        /// <param name="_hit">Intersection point closest to _a1, or null if there is none</param>
        public void Intersects(Vector2 _a1, Vector2 _a2, out Vector2? _hit, List<string> _lGroupNamesFilter = null)
        {
            List<Vector2> points = new List<Vector2>();

            Vector2? _hit1, _hit2;
            // The screen border can add up to two hit points.
            m_ScreenRect.Intersects(_a1, _a2, out _hit1, out _hit2);
            if (_hit1.HasValue) points.Add(_hit1.Value);
            if (_hit2.HasValue) points.Add(_hit2.Value);

            List<Tuple<string, BoundingRect>> lRestrictedAreas = new List<Tuple<string, BoundingRect>>();
            foreach (IUIScreenRestrictionProvider provider in m_Provider)
            {
                lRestrictedAreas = provider.GetRestrictedAreas();
                // The group filter applies only to restricted areas; screen border hits are always
                // kept.
                if (_lGroupNamesFilter != null)
                    lRestrictedAreas = lRestrictedAreas.FindAll(x => _lGroupNamesFilter.Contains(x.Item1));

                foreach (Tuple<string, BoundingRect> restrictedArea in lRestrictedAreas)
                {
                    restrictedArea.Item2.Intersects(_a1, _a2, out _hit1, out _hit2);
                    if (_hit1.HasValue) points.Add(_hit1.Value);
                    if (_hit2.HasValue) points.Add(_hit2.Value);
                }
            }

            _hit = null;
            {
                // Squared distances avoid a square root. For example, from (0,0), hits at (3,4)
                // and (6,8) give 25 and 100, so (3,4) wins. Because the test is strict, the
                // earlier point in the list wins a tie, and screen hits come first.
                float min = float.MaxValue;
                foreach (Vector2 vector in points)
                {
                    float dist = Vector2.DistanceSquared(vector, _a1);
                    if (dist < min)
                    {
                        min = dist;
                        _hit = vector;
                    }
                }
            }
        }


        /// <summary>
        /// Any provider's area change is passed on unchanged as Changed.
        /// </summary>
        private void OnProviderUIScreenRestrictionAreasChanged()
        {
            if (Changed != null) Changed();
        }
    }
}
