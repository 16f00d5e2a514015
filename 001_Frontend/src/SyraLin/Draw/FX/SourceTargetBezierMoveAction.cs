/*
 * Places a node on a cubic Bezier curve that runs from a source node to a target node, and turns
 * it to face along the curve. Each call to Execute reads both endpoints' world positions. It
 * builds two control points from axes in the endpoints' local frames, scaled by the distance
 * between them. It then evaluates the curve at the clamped blend factor and writes the result to
 * the driven node. The blend factor comes in through BlendFactor or the delegate returned by
 * GetSetDelegate. AddToNode must run before RemoveFromNode, because it creates the RangeNode and
 * registers the action on both endpoints.
 */
using System;

using SyraLin.Control;
using SyraLin.Math;
using SyraLin.Scene;
using SyraLin.Math.Attributes;

namespace SyraLin.Draw.FX
{
    using Node = SyraLin.Scene.Node;

    /// <summary>
    /// Keeps the last matrix it computed, so a step that yields no usable direction reuses the
    /// previous pose instead of producing a degenerate rotation.
    /// </summary>
    public class SourceTargetBezierMoveAction : INodeAction, INodePropertyAccess, INodeAttachment
    {
        #region Nested classes

        /// <summary>
        /// Node linked to the driven node whose volume is the merge of the source and target
        /// volumes, so its bounds cover both endpoints.
        /// </summary>
        internal class RangeNode : SyraLin.Draw.Node
        {
            #region Variables

            private SourceTargetBezierMoveAction m_Action;
            #endregion

            #region Constructor

            public RangeNode(SourceTargetBezierMoveAction action, SyraLin.Scene.Scene scene, INodeLink link)
                : base((Scene)scene, link, false)
            {
                m_Action = action;
                // Runs after m_Action is assigned, so the first computed volume already merges the
                // source and target volumes.
                UpdatePositionAndVolume();
            }
            #endregion

            #region Volume

            protected override BoundingBox CalculateNodeVolume()
            {
                // Until the constructor body sets m_Action, any volume request gets the base
                // volume instead.
                if (m_Action != null)
                {
                    return BoundingBox.Merged(m_Action.m_Source.Volume, m_Action.m_Target.Volume);
                }
                return base.CalculateNodeVolume();
            }
            #endregion
        }
        #endregion

        #region Variables

        private Node m_Source;
        private Node m_Target;
        private float m_BlendFactor;
        private RangeNode m_RangeNode;
        private EAxis m_RotationAxis;
        /// <summary>
        /// Multiplied by the source-to-target distance, this gives how far the source-side control
        /// point lies along m_ControlPointSourceDirection in the source's local frame.
        /// </summary>
        private float m_ControlPointSourceDistanceFactor;
        private Vector3 m_ControlPointSourceDirection;
        private float m_ControlPointTargetDistanceFactor;
        private Vector3 m_ControlPointTargetDirection;
        /// <summary>
        /// Starts as identity and then holds the last pose Execute computed, position included.
        /// </summary>
        private Matrix? m_Matrix = Matrix.Identity;
        #endregion

        #region Constructor

        public SourceTargetBezierMoveAction(Node source, Node target, EAxis _rotationAxis,
                                            float _cpSourceDistanceFactor, EAxis _sourceAxis,
                                            float _cpTargetDistanceFactor, EAxis _targetAxis)
        {
            m_Source = source;
            m_Target = target;
            m_RotationAxis = _rotationAxis;
            m_ControlPointSourceDistanceFactor = _cpSourceDistanceFactor;
            m_ControlPointTargetDistanceFactor = _cpTargetDistanceFactor;
            // An axis other than X, Y or Z leaves the direction at zero, so that control point
            // gets no axis offset.
            switch (_sourceAxis)
            {
                case EAxis.X:
                    m_ControlPointSourceDirection = Vector3.UnitX;
                    break;
                case EAxis.Y:
                    m_ControlPointSourceDirection = Vector3.UnitY;
                    break;
                case EAxis.Z:
                    m_ControlPointSourceDirection = Vector3.UnitZ;
                    break;
            }
            switch (_targetAxis)
            {
                case EAxis.X:
                    m_ControlPointTargetDirection = Vector3.UnitX;
                    break;
                case EAxis.Y:
                    m_ControlPointTargetDirection = Vector3.UnitY;
                    break;
                case EAxis.Z:
                    m_ControlPointTargetDirection = Vector3.UnitZ;
                    break;
            }
        }
        #endregion

        #region Methods

        public void AddToNode(Node node)
        {
            // The range node is linked to the driven node, and the action then registers on both
            // endpoints so their moves reach OnMasterPositionChanged.
            m_RangeNode = new RangeNode(this, node.Scene, new DefaultNodeLink(node));
            m_Source.AddAttachment(this);
            m_Target.AddAttachment(this);

            // Runs once right away so the node has a pose as soon as the action is attached.
            Execute(node);
        }

        /// <summary>
        /// m_RangeNode is only created by AddToNode, so this must not run before it.
        /// </summary>
        public void RemoveFromNode(Node node)
        {
            m_Source.RemoveAttachment(this);
            m_Target.RemoveAttachment(this);
            m_RangeNode.RemoveFromScene();
            m_RangeNode = null;
        }

        #endregion

        #region INodeAction Members

        public ActionResult Execute(Node node)
        {
            Vector3 start = m_Source.WorldCoordinates.Base;
            Vector3 end = m_Target.WorldCoordinates.Base;

            // Coinciding endpoints give zero distance and no direction, so in that case the node
            // is not touched at all.
            if (start != end)
            {
                if (!m_Matrix.HasValue)
                {
                    m_Matrix = Matrix.FromTranslation(start);
                }
                // Clamped here because the setter stores any value, e.g. 1.7 becomes 1 and -0.2
                // becomes 0.
                float blend = System.Math.Min(1f, System.Math.Max(0f, m_BlendFactor));
                float distance = Vector3.Distance(start, end);

                // Example: endpoints 10 apart, source factor 0.5 and direction X give an offset of
                // (5,0,0) in the source's local frame, which the source world matrix carries into
                // world space; scaling by distance keeps the curve's shape as the endpoints move
                // apart.
                Vector3 controlSource = Vector3.Transform(m_ControlPointSourceDirection * (distance * m_ControlPointSourceDistanceFactor), m_Source.WorldCoordinates.Matrix);
                Vector3 controlTarget = Vector3.Transform(m_ControlPointTargetDirection * (distance * m_ControlPointTargetDistanceFactor), m_Target.WorldCoordinates.Matrix);

                Vector3 current, currentDeriv;
                // At blend 0 there is no earlier point, so the tangent is taken forward to 0.01;
                // otherwise it is the step back from blend minus 0.01, clamped at 0, so blend
                // 0.005 is compared with the curve start.
                if (blend == 0f)
                {
                    Vector3 next = (MathTools.CalculateBezierPoint((blend + 0.01f), start, controlSource, controlTarget, end));
                    current = (MathTools.CalculateBezierPoint(blend, start, controlSource, controlTarget, end));
                    currentDeriv = next - current;
                }
                else
                {
                    Vector3 prev = (MathTools.CalculateBezierPoint(System.Math.Max(blend - 0.01f, 0f), start, controlSource, controlTarget, end));
                    current = (MathTools.CalculateBezierPoint(blend, start, controlSource, controlTarget, end));
                    currentDeriv = current - prev;
                }

                // A zero-length step keeps the previous matrix, old position included, and that
                // matrix is still written to the node below.
                if (currentDeriv.LengthSquared() > 0)
                {
                    // The chosen local axis is turned to the direction of travel and the node is
                    // then moved to the curve point; an axis value not listed leaves the matrix
                    // unchanged.
                    switch (m_RotationAxis)
                    {
                        case EAxis.X:
                            m_Matrix = Matrix.RotationXToDirection(currentDeriv.Normalized) * Matrix.FromTranslation(current);
                            break;
                        case EAxis.Y:
                            m_Matrix = Matrix.RotationYToDirection(currentDeriv.Normalized) * Matrix.FromTranslation(current);
                            break;
                        case EAxis.Z:
                            m_Matrix = Matrix.RotationZToDirection(currentDeriv.Normalized) * Matrix.FromTranslation(current);
                            break;
                        case EAxis.None:
                            m_Matrix = Matrix.FromTranslation(current);
                            break;
                        default:
                            break;
                    }
                }

                node.SetWorldCoordinates(new CoordinateSystem(m_Matrix.Value));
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
        /// Write-only; the value is stored unclamped and is clamped only when Execute uses it.
        /// </summary>
        [CanInterpolate]
        [CanAnimate]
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
        /// Returns a setter for the blend factor for the one tag listed, and null for any other
        /// tag.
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
        /// Endpoints call this through their attachment list when they move, so the range node
        /// recomputes its position and merged volume; the field is null outside the span between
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
