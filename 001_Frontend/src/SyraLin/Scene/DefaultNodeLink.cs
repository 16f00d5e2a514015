/*
 * Links a child to its parent by full transform: the child's world matrix is its local matrix
 * times the parent's world matrix, so the parent's translation, rotation and scale all apply.
 */
using SyraLin.Math;

namespace SyraLin.Scene
{
    public class DefaultNodeLink : INodeLink
    {
        protected Node m_Parent;

        public DefaultNodeLink(Node parent)
        {
            m_Parent = parent;
        }

        public Node Parent
        {
            get { return m_Parent; }
        }

        public CoordinateSystem CalculateChildCoordinates(CoordinateSystem childLocal)
        {
            var m = childLocal.Matrix * m_Parent.WorldCoordinates.Matrix;
            return new CoordinateSystem(m);
        }

        public void Reset()
        {
        }
    }
}
