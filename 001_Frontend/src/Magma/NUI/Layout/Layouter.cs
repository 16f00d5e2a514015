/*
 * Abstract base for group layout strategies, plus static geometry helpers used by layouters and
 * nodes. Subclasses implement Measure for a group's desired rect and Update to give children their
 * rects. Owner reports changes through OnOwnerChanged. The helpers convert Measure values to
 * pixels, grow a rect toward an outer rect seen through a transform, grow a rect around a pivot,
 * align a rect within another, and add or remove margins.
 */
using System.IO;
using SyraLin.Math;
using Vector2 = SyraLin.Math.Vector2;

namespace Magma.NUI.Layout
{
    public abstract class Layouter
    {
        private Group owner = null;

        public abstract BoundingRect Measure(Group group);

        public abstract void Update(Group group, BoundingRect rect, bool _bFullRun);

        public abstract void Deserialize(BinaryReader reader);

        internal Group Owner
        {
            get { return owner; }
            set
            {
                // Reassigning the same group does not call OnOwnerChanged.
                if (owner == value)
                    return;
                owner = value;
                OnOwnerChanged();
            }
        }

        protected virtual void OnOwnerChanged()
        {
        }

        /// <summary>
        /// For example, 96 DPI gives 96/72, about 1.333 pixels per point.
        /// </summary>
        public static float GetPointToPixelFactor(float _fDpi)
        {
            return _fDpi / 72.0f;  // 72 points per inch
        }

        /// <summary>
        /// Pixel values pass through unchanged. Points are scaled by the horizontal DPI factor, and
        /// ScaledPoint also by PointScaleFactor. For example, 12 pt at 144 DPI is 24 px. Any other
        /// unit is a fraction of the device width, so 0.5 on a 1920-wide device is 960.
        /// </summary>
        public static float ConvertHorizontal(Measure measure)
        {
            if (measure.Unit == Unit.Pixel)
            {
                return measure.Count;
            }
            if (measure.Unit == Unit.Point)
            {
                return measure.Count * GetPointToPixelFactor(NuiManager.Instance.HorizontalDPI);
            }
            if (measure.Unit == Unit.ScaledPoint)
            {
                return measure.Count * GetPointToPixelFactor(NuiManager.Instance.HorizontalDPI) * NuiManager.Instance.PointScaleFactor;
            }
            return measure.Count * NuiManager.Instance.DeviceWidth;
        }

        /// <summary>
        /// Same rules as ConvertHorizontal, using the vertical DPI and the device height.
        /// </summary>
        public static float ConvertVertical(Measure measure)
        {
            if (measure.Unit == Unit.Pixel)
            {
                return measure.Count;
            }

            if (measure.Unit == Unit.Point)
            {
                return measure.Count * GetPointToPixelFactor(NuiManager.Instance.VerticalDPI);
            }

            if (measure.Unit == Unit.ScaledPoint)
            {
                return measure.Count * GetPointToPixelFactor(NuiManager.Instance.VerticalDPI) * NuiManager.Instance.PointScaleFactor;
            }

            return measure.Count * NuiManager.Instance.DeviceHeight;
        }

        /// <summary>
        /// Widens rect along X until it reaches the nearest edge of outerRect, as seen through
        /// invTransform. Pivot sets the share of growth on each side; a pivot of 0 skips left-edge
        /// candidates and a pivot of 1 skips right-edge candidates, which avoids dividing by zero.
        /// </summary>
        public static void GrowRectX(ref BoundingRect rect, float pivot, BoundingRect outerRect, Matrix3x2 invTransform)
        {
            const float eps = 0.00000001f;

            var points = new Vector2[5];
            // Repeating the first corner closes the polygon, so the loop visits all four edges
            // through i and i + 1.
            points[4] = points[0] = Matrix3x2.TransformPoint(invTransform, outerRect.TopLeft);
            points[1] = Matrix3x2.TransformPoint(invTransform, outerRect.TopRight);
            points[2] = Matrix3x2.TransformPoint(invTransform, outerRect.BottomRight);
            points[3] = Matrix3x2.TransformPoint(invTransform, outerRect.BottomLeft);

            float minAdditionalWidth = float.MaxValue;
            float minAdditionalRightWidth = float.MaxValue;
            bool found = false;
            for (int i = 0; i < 4; i++)
            {
                // Edges with no extent along local Y never cross the rect's rows and are skipped.
                if (System.Math.Abs(points[i].Y - points[i + 1].Y) > eps)
                {
                    // Each edge line is intersected with the rect's top and bottom Y, giving the X
                    // span the edge covers across the rect's height.
                    float xLeft = (rect.Min.Y - points[i].Y) * (points[i + 1].X - points[i].X) /
                                  (points[i + 1].Y - points[i].Y) + points[i].X;

                    float xRight = (rect.Max.Y - points[i].Y) * (points[i + 1].X - points[i].X) /
                                           (points[i + 1].Y - points[i].Y) + points[i].X;


                    float xMin, xMax;
                    if (xLeft > xRight)
                    {
                        xMin = xRight;
                        xMax = xLeft;
                    }
                    else
                    {
                        xMin = xLeft;
                        xMax = xRight;
                    }

                    if (xMin <= rect.Min.X && pivot >= eps)
                    {
                        // Room between the rect and an edge on its left. If the edge already
                        // touches or overlaps the rect, the method returns without growing it at
                        // all.
                        float additionalWidth = rect.Min.X - xMax;
                        if (additionalWidth <= eps)
                        {
                            return;
                        }

                        // The right side grows in proportion to the pivot. For example, pivot 0.5
                        // with 30 px of room on the left adds 30 on each side.
                        float additionalRightWidth = additionalWidth * (1 - pivot) / pivot;

                        // Among all edges the smallest growth wins, so the rect stops at the first
                        // edge it would reach.
                        if (additionalWidth <= minAdditionalWidth && additionalRightWidth <= minAdditionalRightWidth)
                        {
                            minAdditionalWidth = additionalWidth;
                            minAdditionalRightWidth = additionalRightWidth;
                            found = true;
                        }
                    }
                    else if (xMax >= rect.Max.X && pivot < 1)
                    {
                        float additionalRightWidth = xMin - rect.Max.X;
                        if (additionalRightWidth <= eps)
                        {
                            return;
                        }

                        float additionalWidth = additionalRightWidth * pivot / (1 - pivot);

                        if (additionalWidth <= minAdditionalWidth && additionalRightWidth <= minAdditionalRightWidth)
                        {
                            minAdditionalWidth = additionalWidth;
                            minAdditionalRightWidth = additionalRightWidth;
                            found = true;
                        }
                    }
                }
            }

            if (found)
            {
                rect.Min.X -= minAdditionalWidth;
                rect.Max.X += minAdditionalRightWidth;
            }
        }

        /// <summary>
        /// Returns the translation that places rect inside outerRect at the alignment fraction,
        /// where 0 aligns the min edges and 1 the max edges. For example, outer 0..200, rect 0..50
        /// and alignment 0.5 give 0 - 0 + 150*0.5 = 75.
        /// </summary>
        public static Vector2 LayoutRectInRect(BoundingRect rect, Vector2 alignment, BoundingRect outerRect)
        {
            var width = (outerRect.Width - rect.Width) * alignment.X;
            var height = (outerRect.Height - rect.Height) * alignment.Y;
            return new Vector2(outerRect.Min.X - rect.Min.X + width, outerRect.Min.Y - rect.Min.Y + height);
        }

        /// <summary>
        /// Only grows: a target smaller than the current size leaves that axis unchanged. A pivot
        /// share of the extra size goes to the min side. For example, width 40 to 100 with pivot
        /// 0.25 moves Min.X by -15 and Max.X by +45.
        /// </summary>
        public static void GrowRectAroundPivot(ref BoundingRect rect, Vector2 pivot, float width, float height)
        {
            var additionalWidth = width - rect.Width;
            var additionalHeight = height - rect.Height;
            if (additionalWidth > 0)
            {
                rect.Min.X -= additionalWidth * pivot.X;
                rect.Max.X += additionalWidth * (1 - pivot.X);
            }

            if (additionalHeight > 0)
            {
                rect.Min.Y -= additionalHeight * pivot.Y;
                rect.Max.Y += additionalHeight * (1 - pivot.Y);
            }
        }

        /// <summary>
        /// Expands by the margins. A negative margin can invert an axis, and that axis is then
        /// collapsed to its midpoint instead of being left with Min greater than Max.
        /// </summary>
        public static void ApplyMargins(ref BoundingRect rect, BoundingRect margins)
        {
            rect.Min = rect.Min - margins.Min;
            rect.Max = rect.Max + margins.Max;


            if (rect.Min.X > rect.Max.X)
            {
                rect.Min.X = rect.Max.X = (rect.Min.X + rect.Max.X) * 0.5f;
            }

            if (rect.Min.Y > rect.Max.Y)
            {
                rect.Min.Y = rect.Max.Y = (rect.Min.Y + rect.Max.Y) * 0.5f;
            }
        }

        /// <summary>
        /// Inverse of ApplyMargins, with the same midpoint collapse when an axis inverts.
        /// </summary>
        public static void RemoveMargins(ref BoundingRect rect, BoundingRect margins)
        {
            rect.Min = rect.Min + margins.Min;
            rect.Max = rect.Max - margins.Max;


            if (rect.Min.X > rect.Max.X)
            {
                rect.Min.X = rect.Max.X = (rect.Min.X + rect.Max.X) * 0.5f;
            }

            if (rect.Min.Y > rect.Max.Y)
            {
                rect.Min.Y = rect.Max.Y = (rect.Min.Y + rect.Max.Y) * 0.5f;
            }
        }

        /// <summary>
        /// MemberwiseClone copies fields shallowly, so the copy shares the owner group. It is
        /// virtual so that subclasses can extend it.
        /// </summary>
        public virtual Layouter DeepCopy()
        {
            var result = (Layouter)MemberwiseClone();
            return result;
        }

        /// <summary>
        /// Performs the same shallow clone as the base DeepCopy, but cannot be overridden.
        /// </summary>
        public Layouter ReferenceClone()
        {
            var result = (Layouter)MemberwiseClone();
            return result;
        }
    }
}
