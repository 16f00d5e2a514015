/*
 * Places each visible child of a group by its own translation, alignment anchor, scale, rotation
 * and margins, independently of its siblings. Measure merges the four transformed corners of every
 * child's anchored, margin-expanded preferred rect into one bounding rect. Update starts from each
 * child's preferred rect and can grow it to reach the group's rect with Layouter.GrowRectX. It
 * turns the anchor into an extra translation and passes the rect, without margins, to the child's
 * LayoutUpdate.
 */
using System.IO;
using SyraLin.Math;

namespace Magma.NUI.Layout
{
    public class Canvas : Layouter
    {
        public Canvas()
        {
        }

        public override BoundingRect Measure(Group group)
        {
            if (group.VisibleChildren.Count == 0)
            {
                return BoundingRect.Zero;
            }

            // Starts as an inverted rect (Min at MaxValue, Max at MinValue), so the first AddPoint
            // sets both bounds.
            var rect = new BoundingRect(Vector2.MaxValue, Vector2.MinValue);
            foreach (var child in group.VisibleChildren)
            {
                rect = MeasureNode(rect, child);
            }

            return rect;
        }

        /// <summary>
        /// Children in translation-animation-target mode are measured at zero translation.
        /// </summary>
        static BoundingRect MeasureNode(BoundingRect rect, Node child)
        {
            var translation = Vector2.Zero;
            if (!child.TranslationAnimationTargetMode)
            {
                translation = new Vector2(ConvertHorizontal(child.TranslationX), ConvertVertical(child.TranslationY));
            }
            var nodeRect = child.PreferedRect;
            var alignmentAnchor = child.AlignmentAnchorAnimated;

            // An anchor component of 0 or more places that fraction of the width left of the
            // origin; a negative component keeps the preferred rect's own placement. For example,
            // width 100 with anchor.X 0.25 gives Min.X -25 and Max.X 75.
            if (alignmentAnchor.X >= 0)
            {
                nodeRect.Min.X = -child.PreferedRect.Width * alignmentAnchor.X;
                nodeRect.Max.X = child.PreferedRect.Width * (1 - alignmentAnchor.X);
            }

            if (alignmentAnchor.Y >= 0)
            {
                nodeRect.Min.Y = -child.PreferedRect.Height * alignmentAnchor.Y;
                nodeRect.Max.Y = child.PreferedRect.Height * (1 - alignmentAnchor.Y);
            }

            var margins = child.GetMargins();

            ApplyMargins(ref nodeRect, margins);

            var childQuad = child.GetBoundingQuadTransformed(nodeRect, translation);
            
            rect.AddPoint(childQuad.TopLeft);
            rect.AddPoint(childQuad.TopRight);
            rect.AddPoint(childQuad.BottomLeft);
            rect.AddPoint(childQuad.BottomRight);
            return rect;
        }

        public override void Update(Group group, BoundingRect rect, bool _bFullRun)
        {
            foreach (var child in group.VisibleChildren)
            {
                BoundingRect nodeRect = new BoundingRect(child.PreferedRect);
                var translation = Vector2.Zero;
                if (!child.TranslationAnimationTargetMode)
                {
                    translation = new Vector2(ConvertHorizontal(child.TranslationX), ConvertVertical(child.TranslationY));
                }

                var margins = child.GetMargins();
                ApplyMargins(ref nodeRect, margins);
                Vector2 alignmentAnchor = child.AlignmentAnchorAnimated;
                var transform = Node.GetTransformMatrix(child.Scale, child.Rotation, translation);


                // The inverse transform maps the group rect into the child's local space, so the
                // growth limit is checked there.
                if (child.GrowHorizontal || child.GrowVertical)
                {
                    Matrix3x2 invTransform = transform;
                    invTransform.Invert();

                    var availableRect = nodeRect;
                    var horWidth = nodeRect.Width;
                    var vertWidth = nodeRect.Height;

                    if (alignmentAnchor.X >= 0)
                    {
                        availableRect.Min.X = -nodeRect.Width * alignmentAnchor.X;
                        availableRect.Max.X = nodeRect.Width * (1 - alignmentAnchor.X);
                    }
                    if (alignmentAnchor.Y >= 0)
                    {
                        availableRect.Min.Y = -nodeRect.Height * alignmentAnchor.Y;
                        availableRect.Max.Y = nodeRect.Height * (1 - alignmentAnchor.Y);
                    }

                    if (child.GrowHorizontal)
                    {
                        GrowRectX(ref availableRect, alignmentAnchor.X, rect, invTransform);
                        horWidth = availableRect.Width;
                    }

                    if (child.GrowVertical)
                    {
                        // Vertical growth reuses the horizontal routine: the rect's axes are
                        // swapped as (y, -x), and the inverse transform is composed with a
                        // 270-degree rotation to match.
                        var vertRect = new BoundingRect(
                                new Vector2(availableRect.Min.Y, -availableRect.Max.X),
                                new Vector2(availableRect.Max.Y, -availableRect.Min.X)
                        );
                        invTransform = invTransform * Matrix3x2.Rotation270deg;
                        GrowRectX(ref vertRect, alignmentAnchor.Y, rect, invTransform);
                        vertWidth = vertRect.Width;
                    }

                    // The computed widths are applied around the child's growth pivot;
                    // GrowRectAroundPivot never shrinks the rect.
                    GrowRectAroundPivot(ref nodeRect, child.GrowthPivotAnimated, horWidth, vertWidth);
                }

                // The translation is cleared so that only scale and rotation act on the anchor
                // offset below.
                transform.TranslationVector = Vector2.Zero;
            
                // The offset moves the anchor point onto the child's translation. For example,
                // Min.X 0, Max.X 100 and anchor 0.5 give 0*(-0.5) - 100*0.5 = -50, which centers
                // the rect.
                if (alignmentAnchor.X >= 0)
                {
                    translation += Matrix3x2.TransformPoint(transform,
                        new Vector2(nodeRect.Min.X * (alignmentAnchor.X - 1) - nodeRect.Max.X * alignmentAnchor.X, 0));
                }

                if (alignmentAnchor.Y >= 0)
                {
                    translation += Matrix3x2.TransformPoint(transform,
                        new Vector2(0, nodeRect.Min.Y * (alignmentAnchor.Y - 1) - nodeRect.Max.Y * alignmentAnchor.Y));
                }

                // Margins are taken off again, so the child receives its inner rect.
                RemoveMargins(ref nodeRect, margins);

                child.LayoutUpdate(nodeRect, translation, _bFullRun);
            }
        }

        public override void Deserialize(BinaryReader reader)
        {
            // The stream holds one Int32 for a canvas, which is read and discarded.
            reader.ReadInt32();
        }
    }
}
