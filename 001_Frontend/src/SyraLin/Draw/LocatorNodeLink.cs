using System.Collections.Generic;

using SyraLin.Math;
using SyraLin.Scene;

namespace SyraLin.Draw
{
    /// <summary>
    /// Links a child to a locator of its parent's mesh: a static locator of the mesh or an
    /// animated joint. Until the parent's mesh knows the locator the child follows the parent
    /// itself; Reset (on a new mesh) looks the locator up again.
    /// </summary>
    public class LocatorNodeLink : INodeLink
    {
        protected Node m_Parent;
        protected uint m_Locator;
        protected int m_Slot = -1;
        protected bool m_StaticLocator;

        public LocatorNodeLink(Node parent, uint locator)
        {
            m_Parent = parent;
            m_Locator = locator;
        }

        public SyraLin.Scene.Node Parent
        {
            get { return m_Parent; }
        }

        public uint Locator
        {
            get { return m_Locator; }
        }

        public CoordinateSystem CalculateChildCoordinates(CoordinateSystem childLocal)
        {
            if (m_Slot == -1)
            {
                m_Slot = m_Parent.GetLocatorSlot(m_Locator, out m_StaticLocator);
            }

            // Row-vector convention as DefaultNodeLink: child local, then locator, then parent.
            Matrix m = childLocal.Matrix;
            if (m_Slot != -1)
            {
                m = m * (m_StaticLocator ? m_Parent.GetStaticLocatorPosition(m_Slot) : m_Parent.GetDynamicLocatorPosition(m_Slot));
            }
            return new CoordinateSystem(m * m_Parent.WorldCoordinates.Matrix);
        }

        public void Reset()
        {
            m_Slot = -1;
        }

        /// <summary>
        /// Link to the locator of node nearest to position, or null when the node's mesh knows
        /// none of the locators (yet).
        /// </summary>
        public static INodeLink GetNearestLocator(Vector3 position, Node node, List<uint> locators)
        {
            LocatorNodeLink nearest = null;
            float nearestDistance = float.MaxValue;
            foreach (uint locator in locators)
            {
                LocatorNodeLink link = new LocatorNodeLink(node, locator);
                Vector3 locatorPosition = link.CalculateChildCoordinates(CoordinateSystem.Origin).Base;
                float distance = Vector3.DistanceSquared(position, locatorPosition);
                if (link.m_Slot != -1 && distance < nearestDistance)
                {
                    nearest = link;
                    nearestDistance = distance;
                }
            }
            return nearest;
        }
    }
}
