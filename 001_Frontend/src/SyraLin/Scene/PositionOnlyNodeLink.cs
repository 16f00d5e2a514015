/*
 * Links a child to its parent by position only: the child's local matrix is followed by a pure
 * translation to the parent's world base point, so the parent's rotation and scale never reach the
 * child.
 */
using SyraLin.Math;

namespace SyraLin.Scene
{
    public class PositionOnlyNodeLink : INodeLink
    {
        protected Node m_Parent;

        public PositionOnlyNodeLink(Node parent)
        {
            m_Parent = parent;
        }

        public Node Parent
        {
            get { return m_Parent; }
        }

        public CoordinateSystem CalculateChildCoordinates(CoordinateSystem childLocal)
        {
            var m = childLocal.Matrix * Matrix.FromTranslation(m_Parent.WorldCoordinates.Base);
            return new CoordinateSystem(m);
        }

        public void Reset()
        {
        }
    }
}
