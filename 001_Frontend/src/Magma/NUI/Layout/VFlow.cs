/*
 * Arranges a group's visible children top to bottom in columns that wrap when the next child would
 * pass the maximum height, then sets the columns side by side from left to right. Within a column
 * children are separated by LineSpacing and columns by Spacing, both converted vertically. Measure
 * reports the summed column widths and the tallest column. Update repeats the same wrapping walk
 * and collects each column as LayoutEntry values for UpdateRow, which stacks them and grows the
 * children marked to grow. When the owner grows vertically with a desired height but no desired
 * width, Measure stores the wrap height in m_fMeasuredHeight and Update checks the assigned rect
 * against it, so Measure must run first.
 */
using SyraLin.Math;

using System;
using System.Collections.Generic;
using System.IO;

namespace Magma.NUI.Layout
{
    public class VFlow : Layouter
    {
        #region MEMBER VARIABLES
        /// <summary>
        /// Gap between neighbouring columns.
        /// </summary>
        Measure m_Spacing;
        /// <summary>
        /// Gap between children stacked within one column.
        /// </summary>
        Measure m_LineSpacing;
        /// <summary>
        /// Wrap height chosen by Measure in the growing case; Update compares the assigned rect
        /// height with it.
        /// </summary>
        float m_fMeasuredHeight;
        #endregion






        #region CONSTRUCTION

        /// <summary>Constructor.</summary>
        public VFlow()
        {
        }
        #endregion
        #region PROPERTIES

        /// <summary>Spacing between child nodes.</summary>
        public Measure Spacing
        {
            get
            {
                return m_Spacing;
            }
            set
            {
                // Only a changed value is stored, and it triggers relayout only when an owner
                // exists.
                if (m_Spacing != value)
                {
                    m_Spacing = value;

                    if (Owner != null)
                        Owner.InvalidateLayout(true, true);
                }
            }
        }

        /// <summary>Spacing between child node lines.</summary>
        public Measure LineSpacing
        {
            get
            {
                return m_LineSpacing;
            }
            set
            {
                // As with Spacing, a change invalidates the owner's layout only when an owner is
                // set.
                if (m_LineSpacing != value)
                {
                    m_LineSpacing = value;

                    if (Owner != null)
                        Owner.InvalidateLayout(true, true);
                }
            }
        }
        #endregion




        #region OVERRIDABLES

        /// <summary>Called when the owner changed.</summary>
        protected override void OnOwnerChanged()
        {
            base.OnOwnerChanged();
        }

        /// <summary>Measure the given nodes prefered bounding box (in parent space).</summary>
        public override BoundingRect Measure(Group group)
        {
            // Without a desired height on the owner the limit stays at int.MaxValue, so only a
            // child with GridWeight above zero starts a new column.
            float fMaxHeight = int.MaxValue;

            if (Owner != null)
            {
                if (Owner.DesiredHeight != null)
                {
                    fMaxHeight = ConvertVertical(Owner.DesiredHeight.Value);

                    if (Owner.GrowVertical)
                    {
                        if (Owner.DesiredWidth == null)
                        {//this will cause wrapping on parent axis - the node will be arranged so that the parent height has the given fMaxHeight
                            // The wrap height is the larger of the desired height and the owner's
                            // current layouted height; for example desired 150 with layouted 180
                            // wraps at 180.
                            m_fMeasuredHeight = System.Math.Max(fMaxHeight, Owner.LayoutedRect.Height);
                            fMaxHeight = m_fMeasuredHeight;
                        }
                    }
                }
            }

            float fCurrentLineHeight = 0;
            float fNodeWidth = 0;
            float fRectWidth = 0;
            float fSpacing = ConvertVertical(Spacing);
            float fLineSpacing = ConvertVertical(LineSpacing);
            int iLineCount = 0;
            float fMaxLineHeight = 0;

            bool bFirst = true;
            foreach (Node child in group.VisibleChildren)
            {
                BoundingRect margins = child.GetMargins();
                BoundingRect rectPrefered = child.PreferedRect;
                ApplyMargins(ref rectPrefered, margins);
                BoundingRect rectTransformed = child.GetBoundingRectTransformed(rectPrefered, Vector2.Zero);

                // Line spacing is added before each child after the first, so a column never ends
                // in trailing spacing.
                if (!bFirst)
                    fCurrentLineHeight += fLineSpacing;

                // A break needs the column to have height already, so the first child of every
                // column stays on it even when it is taller than the limit.
                if (fCurrentLineHeight > 0)
                {//we already have a line
                    // Example with limit 100, line spacing 10 and heights 60 and 50: the column
                    // reaches 70 after spacing, and 70 + 50 = 120 exceeds 100, so the second child
                    // starts a new column.
                    if (fCurrentLineHeight + rectTransformed.Height > fMaxHeight || child.GridWeight > 0)
                    {//exceeding max height - it's time for another line
                        if (iLineCount > 0)//add spacing after first line
                            fRectWidth += fSpacing;
                        // A closed column adds its widest child, preceded by Spacing for every
                        // column but the first; widths 40 and 30 with spacing 5 give 40 + 5 + 30 =
                        // 75.
                        fRectWidth += fNodeWidth;

                        // The closed column's height still holds the line spacing added for the
                        // child that moved on, so it is subtracted before comparing with the
                        // tallest column so far.
                        fMaxLineHeight = System.Math.Max(fMaxLineHeight, fCurrentLineHeight - fLineSpacing);
                        fCurrentLineHeight = 0;
                        fNodeWidth = 0;

                        ++iLineCount;
                    }
                }


                fNodeWidth = System.Math.Max(fNodeWidth, rectTransformed.Width);
                fCurrentLineHeight += rectTransformed.Height;

                bFirst = false;
            }//end for each node


            // The last column is still open, so its width and preceding spacing are added here;
            // with no visible children the result stays zero.
            if (iLineCount > 0)//add spacing after first line
                fRectWidth += fSpacing;
            fRectWidth += fNodeWidth;


            BoundingRect rect = BoundingRect.Zero;
            // The height reported is that of the tallest column, measured including its line
            // spacing.
            GrowRectAroundPivot(ref rect, group.GrowthPivotAnimated, fRectWidth, System.Math.Max(fMaxLineHeight, fCurrentLineHeight));
            return rect;
        }

        /// <summary>Update the given nodes following this layout (in local space).</summary>
        public override void Update(Group group, BoundingRect rect, bool _bFullRun)
        {
            // Update wraps against the height it was given unless the growing case below matches.
            float fMaxHeight = rect.Height;

            if (Owner != null)
            {
                if (Owner.GrowVertical)
                {
                    if (Owner.DesiredHeight != null)
                    {
                        if (Owner.DesiredWidth == null)
                        {//this will cause wrapping on parent axis - the node will be arranged so that the parent height has the given fMaxHeight
                            //If the layout came up with an other size than m_fMeasuredHeight, we need to cause a new layout run.
                            if (System.Math.Abs(m_fMeasuredHeight - rect.Height) > 0.01f)
                            {
                                // A difference of more than 0.01 requests another layout run; this
                                // pass still wraps at rect.Height.
                                Owner.InvalidateLayout(true, false);
                            }
                            else
                                fMaxHeight = m_fMeasuredHeight;
                        }
                    }
                }
            }

            float fCurrentLineHeight = 0;
            float fNodeWidth = 0;
            float fRectWidth = 0;
            float fSpacing = ConvertVertical(Spacing);
            float fLineSpacing = ConvertVertical(LineSpacing);
            int iLineCount = 0;

            bool bFirst = true;

            // Free space of the current column: the rect height minus child heights and the line
            // spacing between them, passed on to UpdateRow.
            float fRemainingLegth = rect.Height;
            float fNumGrowing = 0;

            // Holds the children of the column being built; it is cleared after each column is
            // laid out and reused.
            List<LayoutEntry> lChildrenLine = new List<LayoutEntry>(group.VisibleChildren.Count);

            foreach (Node child in group.VisibleChildren)
            {
                BoundingRect margins = child.GetMargins();
                BoundingRect rectPrefered = child.PreferedRect;
                ApplyMargins(ref rectPrefered, margins);

                BoundingRect rectTransformed = child.GetBoundingRectTransformed(rectPrefered, Vector2.Zero);

                float fWidth = rectTransformed.Width;
                float fHeight = rectTransformed.Height;

                if (!bFirst)
                    fCurrentLineHeight += fLineSpacing;

                if (fCurrentLineHeight > 0)
                {//we already have a line
                    // The break test matches the one in Measure, so columns split at the same
                    // children as long as fMaxHeight equals the height Measure wrapped at.
                    if (fCurrentLineHeight + fHeight > fMaxHeight || child.GridWeight > 0)
                    {//exceeding max height - it's time for another line
                        if (iLineCount > 0)//add spacing after first line
                            fRectWidth += fSpacing;

                        
                        // The column rect spans the full height of rect, starts right of earlier
                        // columns plus the spacing just added, and is as wide as its widest child.
                        BoundingRect rectLine = rect;
                        rectLine.Min.X += fRectWidth;
                        rectLine.Max.X = rectLine.Min.X + fNodeWidth;
                        UpdateRow(rectLine, fRemainingLegth, fNumGrowing, lChildrenLine, fLineSpacing, _bFullRun);
                        lChildrenLine.Clear();
                        
                        fRectWidth += fNodeWidth;

                        fCurrentLineHeight = 0;
                        fNodeWidth = 0;
                        fRemainingLegth = rect.Height;
                        fNumGrowing = 0;

                        // bFirst is reset so the first child of the new column has no line spacing
                        // deducted from that column's free space.
                        bFirst = true;

                        ++iLineCount;
                    }
                }

                if (child.GrowVertical)
                    fNumGrowing += 1;

                // Keeps the margin-adjusted preferred rect and its transformed bounds so UpdateRow
                // can place the child without measuring it again.
                lChildrenLine.Add(new LayoutEntry(child, rectPrefered, rectTransformed, margins));

                fNodeWidth = System.Math.Max(fNodeWidth, fWidth);
                fRemainingLegth -= fHeight;

                if (!bFirst)
                    fRemainingLegth -= fLineSpacing;

                fCurrentLineHeight += fHeight;
                bFirst = false;
            }//end for each node

            if (iLineCount > 0)//add spacing after first line
                fRectWidth += fSpacing;

            // The final column is laid out after the loop, even when it holds no children.
            BoundingRect rectLast = rect;
            rectLast.Min.X += fRectWidth;
            rectLast.Max.X = rectLast.Min.X + fNodeWidth;
            UpdateRow(rectLast, fRemainingLegth, fNumGrowing, lChildrenLine, fLineSpacing, _bFullRun);
        }

        /// <summary>
        /// Layout the given group of children into the given target bounding box (parent space).
        /// </summary>
        private void UpdateRow(BoundingRect _rect, float _growableHeight, float _numGrowing, List<LayoutEntry> _lChildrenLine, float _spacing, bool _bFullRun)
        {
            // Children are stacked downward from the column's top edge, with no alignment shift or
            // mirroring.
            float fCurrentLength = _rect.Min.Y;

            foreach (LayoutEntry e in _lChildrenLine)
            {
                Node child = e.m_child;
                
                BoundingRect rectPrefered = e.m_layoutedRect;
                BoundingRect rectTransformed = e.m_rectTransformed;
                float fHeight = rectTransformed.Height;

                if (child.GrowHorizontal || child.GrowVertical)
                {
                    float fWidth = rectPrefered.Width;
                    float fHeighChild = rectPrefered.Height;

                    Matrix3x2 mtxInverseTransform = Node.GetTransformMatrixInverse(child.Scale, child.Rotation, Vector2.Zero);
                    // Growing children fill the column width and their own measured height in
                    // untransformed space; the vertical case swaps axes and adds a 270 degree
                    // rotation so GrowRectX serves both.
                    BoundingRect rectTargetTransformed = new BoundingRect(_rect.Width, fHeight);

                    if (child.GrowHorizontal)
                    {
                        BoundingRect rectChild = new BoundingRect(fWidth, fHeighChild);
                        GrowRectX(ref rectChild, 0.5f, rectTargetTransformed, mtxInverseTransform);
                        fWidth = rectChild.Width;
                    }
                    if (child.GrowVertical)
                    {
                        BoundingRect rectChild = new BoundingRect(fHeighChild, fWidth);
                        mtxInverseTransform = mtxInverseTransform * Matrix3x2.Rotation270deg;
                        GrowRectX(ref rectChild, 0.5f, rectTargetTransformed, mtxInverseTransform);
                        fHeighChild = rectChild.Width;
                    }

                    GrowRectAroundPivot(ref rectPrefered, child.GrowthPivotAnimated, fWidth, fHeighChild);
                    rectTransformed = child.GetBoundingRectTransformed(rectPrefered, Vector2.Zero);
                }

                // Each slot is as wide as the column and as tall as the child's measured height;
                // the child's alignment anchor places it inside.
                BoundingRect newTargetRect = new BoundingRect(new Vector2(_rect.Min.X, fCurrentLength), new Vector2(_rect.Max.X, fCurrentLength + fHeight));
                Vector2 v2RectPosition = LayoutRectInRect(rectTransformed, child.AlignmentAnchorAnimated, newTargetRect);

                // Margins are removed before LayoutUpdate, so the child receives its own rect
                // while its position came from the margin-adjusted one.
                RemoveMargins(ref rectPrefered, e.m_margins);
                child.LayoutUpdate(rectPrefered, v2RectPosition, _bFullRun);

                // _spacing carries the LineSpacing value that Update passes in.
                fCurrentLength += fHeight + _spacing;
            }//end for lines
        }
        #endregion



        #region INTERFACE

        /// <summary>Create a deep copy of this layouter.</summary>
        public override Layouter DeepCopy()
        {
            // Nothing is set on the copy beyond what base.DeepCopy returns.
            VFlow copy = (VFlow)base.DeepCopy();
            

            return copy;
        }

        /// <summary>Deserialize this layouter from the given stream.</summary>
        public override void Deserialize(BinaryReader reader)
        {
            // Stream order: version number, Spacing, then LineSpacing; assigning through the
            // properties may invalidate the owner's layout.
            int iVersion = reader.ReadInt32();

            Spacing = Magma.NUI.Measure.Deserialize(reader);
            LineSpacing = Magma.NUI.Measure.Deserialize(reader);
        }
        #endregion
        #region INTERNALS

        /// <summary>A child node of a line together with its measured rects and margins.</summary>
        private struct LayoutEntry
        {
            public LayoutEntry(Node _child, BoundingRect _layoutedRect, BoundingRect _rectTransformed, BoundingRect _margins)
            {
                m_child = _child;
                m_layoutedRect = _layoutedRect;
                m_rectTransformed = _rectTransformed;
                m_margins = _margins;
            }

            public Node m_child;
            /// <summary>
            /// Preferred rect with margins applied; UpdateRow removes them again before
            /// LayoutUpdate.
            /// </summary>
            public BoundingRect m_layoutedRect;
            public BoundingRect m_rectTransformed;
            public BoundingRect m_margins;
        }

        #endregion
    }//end class
}//end namespace
