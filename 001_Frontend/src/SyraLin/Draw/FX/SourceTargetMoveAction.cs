/*
 * Moves a node along the straight line between a source node and a target node, and can turn one
 * of its local axes toward the direction it just moved. Execute lerps between the endpoints' world
 * positions by the clamped blend factor. It compares the result with the position it wrote on the
 * previous call to get that direction. The blend factor is set through BlendFactor or the delegate
 * from GetSetDelegate. AddToNode creates a RangeNode that spans both endpoints and registers for
 * endpoint moves; either endpoint may be null.
 */
using System;

using SyraLin.Control;
using SyraLin.Math;
using SyraLin.Scene;
using SyraLin.Math.Attributes;

namespace SyraLin.Draw.FX
{
    using Node = SyraLin.Scene.Node;

    public class SourceTargetMoveAction : INodeAction, INodePropertyAccess, INodeAttachment
    {
        #region Nested classes

        internal class RangeNode : SyraLin.Draw.Node
        {
            #region Variables

            private SourceTargetMoveAction m_Action;
            #endregion

            #region Constructor

            public RangeNode(SourceTargetMoveAction action, SyraLin.Scene.Scene scene, INodeLink link)
                : base((Scene)scene, link, false)
            {
                m_Action = action;
                UpdatePositionAndVolume();
            }
            #endregion

            #region Volume

            protected override BoundingBox CalculateNodeVolume()
            {
                // Falls back to the base volume while m_Action is unset or either endpoint is
                // null, since there is then nothing to merge.
                if (m_Action != null && m_Action.m_Source != null && m_Action.m_Target != null)
                {
                    return BoundingBox.Merged(m_Action.m_Source.Volume, m_Action.m_Target.Volume);
                }
                return base.CalculateNodeVolume();
            }
            #endregion
        }
        #endregion

        #region Variables

        /// <summary>
        /// Null until the first Execute with distinct endpoints; after that it holds the last pose,
        /// whose translation is the reference point for the next movement direction.
        /// </summary>
        private Matrix? m_Matrix;
        private Node m_Source;
        private Node m_Target;
        private float m_BlendFactor;
        private RangeNode m_RangeNode;
        private EAxis m_RotationAxis;
        #endregion

        #region Constructor

        public SourceTargetMoveAction(Node source, Node target, EAxis _rotationAxis)
        {
            m_Source = source;
            m_Target = target;
            m_RotationAxis = _rotationAxis;
        }
        #endregion

        #region Methods

        public void AddToNode(Node node)
        {
            m_RangeNode = new RangeNode(this, node.Scene, new DefaultNodeLink(node));
            // The endpoints are optional here; without a source Execute leaves the node as it is.
            if (m_Source != null)
            {
                m_Source.AddAttachment(this);
            }
            if (m_Target != null)
            {
                m_Target.AddAttachment(this);
            }

            // Places the node immediately, so it has a pose as soon as the action is attached.
            Execute(node);
        }

        public void RemoveFromNode(Node node)
        {
            // Only endpoints that exist were registered in AddToNode, so only those are detached.
            if (m_Source != null)
            {
                m_Source.RemoveAttachment(this);
            }
            if (m_Target != null)
            {
                m_Target.RemoveAttachment(this);
            }
            m_RangeNode.RemoveFromScene();
            m_RangeNode = null;
        }

        #endregion

        #region INodeAction Members

        public ActionResult Execute(Node node)
        {
            if (m_Source == null)
            {
                return ActionResult.None;
            }
            Vector3 start = m_Source.WorldCoordinates.Base;
            if (m_Target != null)
            {

                Vector3 end = m_Target.WorldCoordinates.Base;

                if (start != end)
                {
                    // The first use seeds the last position at the start, so at blend 0 the
                    // movement is zero and the node gets a pure translation.
                    if (!m_Matrix.HasValue)
                    {
                        m_Matrix = Matrix.FromTranslation(start);
                    }

                    // Example: start (0,0,0), end (10,0,0) and blend 0.3 give (3,0,0); values
                    // outside 0 to 1 are clamped first.
                    Vector3 lerped = Vector3.Lerp(start, end, System.Math.Min(1f, System.Math.Max(0f, m_BlendFactor)));

                    // The direction is the movement since the last Execute, not the direction of
                    // the line: going from (3,0,0) back to (2,0,0) points along -X.
                    Vector3 inDirection = lerped - m_Matrix.Value.Row4.XYZ;

                    // An unchanged blend with unchanged endpoints gives zero movement, so the
                    // previous matrix and its orientation are kept.
                    if (inDirection.LengthSquared() > 0)
                    {
                        // An axis value not listed leaves m_Matrix as it was, so the node keeps
                        // its old pose even when lerped has changed.
                        switch (m_RotationAxis)
                        {
                            case EAxis.X:
                                m_Matrix = Matrix.RotationXToDirection(inDirection.Normalized) * Matrix.FromTranslation(lerped);
                                break;
                            case EAxis.Y:
                                m_Matrix = Matrix.RotationYToDirection(inDirection.Normalized) * Matrix.FromTranslation(lerped);
                                break;
                            case EAxis.Z:
                                m_Matrix = Matrix.RotationZToDirection(inDirection.Normalized) * Matrix.FromTranslation(lerped);
                                break;
                            case EAxis.None:
                                m_Matrix = Matrix.FromTranslation(lerped);
                                break;
                            default:
                                break;
                        }
                    }

                    node.SetWorldCoordinates(new CoordinateSystem(m_Matrix.Value));
                }
                else
                {
                    // Coinciding endpoints give no line to move along, so the node sits at the
                    // start without rotation and m_Matrix is not updated.
                    node.SetWorldCoordinates(new CoordinateSystem(Matrix.FromTranslation(start)));
                }
            }
            else
            {
                // Without a target the node sits at the source position without rotation.
                node.SetWorldCoordinates(new CoordinateSystem(Matrix.FromTranslation(start)));
            }
            return ActionResult.None;
        }

        public void NodeExcluded(Node node)
        {
        }

        public void NodeIncluded(Node node)
        {
        }

        #endregion

        #region Properties
        /// <summary>
        /// Write-only; the value is stored unclamped and is clamped only inside Execute.
        /// </summary>
        [CanAnimate]
        [CanInterpolate]
        public float BlendFactor
        {
            set
            {
                m_BlendFactor = value;
            }
        }
        #endregion

        #region INodePropertyAccess Memebers

        public void SetBlendFactor(float value)
        {
            BlendFactor = value;
        }

        /// <summary>
        /// Hands out the blend-factor setter for the one tag listed and null for any other tag.
        /// </summary>
        public object GetSetDelegate(uint tag)
        {
            switch (tag)
            {
                case 0xd942a33du:
                    return new SetSingle(SetBlendFactor);
                default:
                    break;
            }
            return null;
        }

        #endregion

        #region INodeAttachment Members

        /// <summary>
        /// Endpoint moves trigger this through the attachment; the range node exists only between
        /// AddToNode and RemoveFromNode.
        /// </summary>
        public void OnMasterPositionChanged()
        {
            if (m_RangeNode != null)
            {
                m_RangeNode.UpdatePositionAndVolume();
            }
        }

        #endregion
    }
}
