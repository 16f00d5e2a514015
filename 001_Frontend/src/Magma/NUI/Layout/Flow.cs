/*
 * Arranges a group's visible children left to right in rows that wrap when the next child would
 * pass the maximum width, then stacks the rows downward. Measure walks the children once to find
 * the widest row and the summed row heights. Update repeats the same wrapping walk against the
 * assigned rect, collects each row as LayoutEntry values and hands it to UpdateLine. UpdateLine
 * applies horizontal alignment, justification, right-to-left mirroring and child growth, then
 * positions each child. When the owner grows horizontally with a desired width but no desired
 * height, Measure stores the wrap width in m_fMeasuredWidth and Update reads it, so Measure must
 * run before Update in a layout pass.
 */
using SyraLin.Math;

using Magma.NUI.Theme;

using System;
using System.Collections.Generic;
using System.IO;

namespace Magma.NUI.Layout
{
    public class Flow : Layouter
    {
        ///// NODE REFERENCES

        /// <summary>Is the flow right to left.</summary>
        public ThemeReferenceFlag RightToLeft { get; set; }
        /// <summary>The horizontal alignment of the written text.</summary>
        public ThemeReferenceTextAlignment HorizontalAlignment { get; set; }


        



        #region MEMBER VARIABLES

        /// <summary>
        /// Gap between neighbouring children within one row, converted with ConvertHorizontal
        /// wherever it is used.
        /// </summary>
        Measure m_Spacing;
        /// <summary>
        /// Gap between rows; it is added only between rows, never above the first or below the
        /// last.
        /// </summary>
        Measure m_LineSpacing;

        /// <summary>
        /// Wrap width chosen by Measure when the owner grows horizontally with a desired width and
        /// no desired height; Update compares the rect it receives against this value to tell
        /// whether the measured and assigned widths agree.
        /// </summary>
        float m_fMeasuredWidth;
        #endregion








        #region CONSTRUCTION

        /// <summary>Constructor.</summary>
        public Flow()
        {
            // Both theme references are created here so that OnOwnerChanged, UpdateLine, DeepCopy
            // and Deserialize always find an instance to use.
            RightToLeft = new ThemeReferenceFlag();
            HorizontalAlignment = new ThemeReferenceTextAlignment();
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
                // The owner's layout is invalidated only when the value actually changes, so
                // assigning the same spacing again causes no relayout; with no owner the value is
                // just stored.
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
                if (m_LineSpacing != value)
                {
                    // As with Spacing, only a changed value is stored and triggers relayout, and
                    // only when an owner is set.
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

            // The theme references receive the owner only in tool mode; in any other mode their
            // Owner is left as it was.
            if (NuiManager.s_eMode == NuiManager.EMode.Tool)
            {
                RightToLeft.Owner = Owner;
                HorizontalAlignment.Owner = Owner;

                
            }
        }

        /// <summary>Measure the given nodes prefered bounding box (in parent space).</summary>
        public override BoundingRect Measure(Group group)
        {
            // Without a desired width on the owner the limit stays at int.MaxValue, so no row
            // wraps because of width and only a child with GridWeight above zero starts a new row.
            float fMaxWidth = int.MaxValue;

            if (Owner != null)
            {
                if (Owner.DesiredWidth != null)
                {
                    fMaxWidth = ConvertHorizontal(Owner.DesiredWidth.Value);

                    if (Owner.GrowHorizontal)
                    {
                        if (Owner.DesiredHeight == null)
                        {
                            // In the growing case the wrap width is the larger of the desired
                            // width and the owner's current layouted width, so rows never wrap
                            // narrower than the owner already is; for example a desired width of
                            // 200 with a layouted width of 260 wraps at 260.
                            m_fMeasuredWidth = System.Math.Max(fMaxWidth, Owner.LayoutedRect.Width);
                            fMaxWidth = m_fMeasuredWidth;
                        }
                    }
                }
            }

            float fCurrentLineWidth = 0;
            float fMaxLineWidth = 0;
            float fNodeHeight = 0;
            float fRectHeight = 0;
            float fSpacing = ConvertHorizontal(Spacing);
            float fLineSpacing = ConvertHorizontal(LineSpacing);
            int iLineCount = 0;

            bool bFirst = true;
            foreach (Node child in group.VisibleChildren)
            {
                BoundingRect margins = child.GetMargins();
                BoundingRect rectPrefered = child.PreferedRect;
                // Each child is measured by its margin-adjusted preferred rect transformed by its
                // scale and rotation, so wrapping works on the space it covers in parent space.
                ApplyMargins(ref rectPrefered, margins);
                BoundingRect rectTransformed = child.GetBoundingRectTransformed(rectPrefered, Vector2.Zero);

                // Spacing is added before a child rather than after, so a row never ends in
                // trailing spacing; if the child then wraps, the row total including this spacing
                // is dropped.
                if (!bFirst)
                    fCurrentLineWidth += fSpacing;

                // A break needs the row to have width already, so the first child of every row
                // stays on it even when it alone is wider than the limit.
                if (fCurrentLineWidth > 0)
                {//we already have a line
                    // A child with GridWeight above zero always starts a new row. Example with
                    // limit 100, spacing 10 and widths 60 and 50: the row is 60, spacing makes it
                    // 70, and 70 + 50 = 120 exceeds 100, so the second child opens a new row.
                    if (fCurrentLineWidth + rectTransformed.Width > fMaxWidth || child.GridWeight > 0)
                    {//exceeding max width - it's time for another line
                        if (iLineCount > 0)//add spacing after first line
                            fRectHeight += fLineSpacing;
                        // A closed row contributes its tallest child, preceded by line spacing for
                        // every row but the first; row heights 20 and 30 with line spacing 5 give
                        // 20 + 5 + 30 = 55.
                        fRectHeight += fNodeHeight;

                        fCurrentLineWidth = 0;
                        fNodeHeight = 0;

                        ++iLineCount;
                    }
                }


                fNodeHeight = System.Math.Max(fNodeHeight, rectTransformed.Height);
                fCurrentLineWidth += rectTransformed.Width;
                // The widest row is tracked including its inner spacing, and that is the width
                // Measure reports.
                fMaxLineWidth = System.Math.Max(fMaxLineWidth, fCurrentLineWidth);

                bFirst = false;
            }//end for each node


            // The last row is still open after the loop, so its spacing and height are added here;
            // with no visible children both stay zero and the rect has zero size.
            if (iLineCount > 0)//add spacing after first line
                fRectHeight += fLineSpacing;
            fRectHeight += fNodeHeight;


            BoundingRect rect = BoundingRect.Zero;
            // The reported width is that of the widest row, so Update wraps the rows as measured here.
            GrowRectAroundPivot(ref rect, group.GrowthPivotAnimated, fMaxLineWidth, fRectHeight);
            return rect;
        }

        /// <summary>Update the given nodes following this layout (in local space).</summary>
        public override void Update(Group group, BoundingRect rect, bool _bFullRun)
        {
            // Update wraps against the width it was given unless the growing case below matches.
            float fMaxWidth = rect.Width;

            if (Owner != null)
            {
                if (Owner.GrowHorizontal)
                {
                    if (Owner.DesiredHeight == null)
                    {
                        if (Owner.DesiredWidth != null)
                        {
                            //If the layout came up with an other size than m_fMeasuredWidth, we need to cause a new layout run.
                            if (System.Math.Abs(m_fMeasuredWidth - rect.Width) > 0.01f)
                            {
                                // A difference of more than 0.01 requests another layout run; this
                                // pass still wraps at rect.Width.
                                Owner.InvalidateLayout(true, false);
                            }
                            else
                                fMaxWidth = m_fMeasuredWidth;
                        }
                    }
                }
            }

            float fCurrentLineWidth = 0;
            float fNodeHeight = 0;
            float fRectHeight = 0;
            float fSpacing = ConvertHorizontal(Spacing);
            float fLineSpacing = ConvertHorizontal(LineSpacing);
            int iLineCount = 0;

            bool bFirst = true;

            // Free space of the current row: the full rect width minus each child's width and the
            // spacing between children. UpdateLine spends it on alignment or justification.
            float fRemainingLegth = rect.Width;
            // Counts GrowHorizontal children in the current row, one each regardless of
            // GridWeight.
            float fNumGrowing = 0;

            // Holds the children of the row being built; it is cleared after each row is laid out
            // and reused.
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
                    fCurrentLineWidth += fSpacing;

                if (fCurrentLineWidth > 0)
                {//we already have a line
                    // The break test matches the one in Measure, so rows split at the same
                    // children as long as fMaxWidth equals the width Measure wrapped at.
                    if (fCurrentLineWidth + fWidth > fMaxWidth || child.GridWeight > 0)
                    {//exceeding max width - it's time for another line
                        if (iLineCount > 0)//add spacing after first line
                            fRectHeight += fLineSpacing;

                        
                        // The row rect spans the full width of rect and starts below all earlier
                        // rows plus the line spacing just added; its height is the row's tallest
                        // child.
                        BoundingRect rectLine = rect;
                        rectLine.Min.Y += fRectHeight;
                        rectLine.Max.Y = rectLine.Min.Y + fNodeHeight;
                        UpdateLine(rectLine, fRemainingLegth, fNumGrowing, lChildrenLine, fSpacing, _bFullRun);
                        lChildrenLine.Clear();
                        
                        fRectHeight += fNodeHeight;

                        fCurrentLineWidth = 0;
                        fNodeHeight = 0;
                        fRemainingLegth = rect.Width;
                        fNumGrowing = 0;

                        // bFirst is reset so the child opening the new row has no spacing deducted
                        // from that row's free space.
                        bFirst = true;

                        ++iLineCount;
                    }
                }

                if (child.GrowHorizontal)
                    fNumGrowing += 1;

                // Keeps the margin-adjusted preferred rect and its transformed bounds so
                // UpdateLine can place the child without measuring it again.
                lChildrenLine.Add(new LayoutEntry(child, rectPrefered, rectTransformed, margins));

                fNodeHeight = System.Math.Max(fNodeHeight, fHeight);
                fRemainingLegth -= fWidth;

                if (!bFirst)
                    fRemainingLegth -= fSpacing;

                fCurrentLineWidth += fWidth;
                bFirst = false;
            }//end for each node

            // The final row is laid out after the loop; UpdateLine is called even when the list is
            // empty, and then places nothing.
            if (iLineCount > 0)//add spacing after first line
                fRectHeight += fLineSpacing;

            BoundingRect rectLast = rect;
            rectLast.Min.Y += fRectHeight;
            rectLast.Max.Y = rectLast.Min.Y + fNodeHeight;
            UpdateLine(rectLast, fRemainingLegth, fNumGrowing, lChildrenLine, fSpacing, _bFullRun);
        }

        /// <summary>
        /// Layout the given group of children into the given target bounding box (parent space).
        /// </summary>
        private void UpdateLine(BoundingRect _rect, float _growableWidth, float _numGrowing, List<LayoutEntry> _lChildrenLine, float _spacing, bool _bFullRun)
        {
            // Children are placed from the row's left edge; the running position is mirrored later
            // when RightToLeft is set.
            float fCurrentLength = _rect.Min.X;

            ETextAlignment eAlignment = HorizontalAlignment.Value;

            
            // A justified row with at most one child and no growing child has no gap to spread, so
            // it falls back to plain left or right alignment; this also keeps the division by
            // Count - 1 below from reaching zero.
            if (eAlignment == ETextAlignment.JustifyLeft && _lChildrenLine.Count <= 1 && _numGrowing <= 0)
            {
                eAlignment = ETextAlignment.Left;
            }
            if (eAlignment == ETextAlignment.JustifyRight && _lChildrenLine.Count <= 1 && _numGrowing <= 0)
            {
                eAlignment = ETextAlignment.Right;
            }

            if (eAlignment == ETextAlignment.JustifyLeft || eAlignment == ETextAlignment.JustifyRight)
            {
                // With no growing children the free space becomes an equal gap between neighbours;
                // otherwise it becomes extra width for each growing child. Example: row width 100,
                // two children of 30 and spacing 10 leave 30, so the second child lands at 30 + 10
                // + 30 = 70 and ends at 100.
                if (_numGrowing <= 0)
                    _growableWidth /= (_lChildrenLine.Count - 1);
                else
                    _growableWidth /= _numGrowing;
            }
            else if (eAlignment == ETextAlignment.Center)
            {
                // Centering shifts the row start by half the free space.
                fCurrentLength += _growableWidth * 0.5f;
            }
            else if (eAlignment == ETextAlignment.Right && !RightToLeft.Value || eAlignment == ETextAlignment.Left && RightToLeft.Value)
            {
                // Shifting by the full free space pushes the row to the right edge; with
                // RightToLeft the mirroring below turns that into the left edge, which is why Left
                // in right-to-left mode takes the same branch.
                fCurrentLength += _growableWidth;
            }


            foreach (LayoutEntry e in _lChildrenLine)
            {
                Node child = e.m_child;
                
                BoundingRect rectPrefered = e.m_layoutedRect;
                BoundingRect rectTransformed = e.m_rectTransformed;
                float fWidth = rectTransformed.Width;

                if (eAlignment == ETextAlignment.JustifyLeft || eAlignment == ETextAlignment.JustifyRight)
                {
                    // Under justification each growing child widens its slot by its share of the
                    // free space.
                    if (child.GrowHorizontal)
                    { 
                        fWidth +=_growableWidth;
                    }
                }

                // Growing children are resized to fill their slot, which is expressed in the
                // child's untransformed space through the inverse of its scale and rotation; the
                // height case swaps width and height and adds a 270 degree rotation so the same
                // GrowRectX call handles the vertical axis.
                if (child.GrowHorizontal || child.GrowVertical)
                {
                    float fWidthChild = rectPrefered.Width;
                    float fHeighChild = rectPrefered.Height;

                    Matrix3x2 mtxInverseTransform = Node.GetTransformMatrixInverse(child.Scale, child.Rotation, Vector2.Zero);
                    BoundingRect rectTargetTransformed = new BoundingRect(fWidth, _rect.Height);

                    if (child.GrowHorizontal)
                    {
                        BoundingRect rectChild = new BoundingRect(fWidthChild, fHeighChild);
                        GrowRectX(ref rectChild, 0.5f, rectTargetTransformed, mtxInverseTransform);
                        fWidthChild = rectChild.Width;
                    }
                    if (child.GrowVertical)
                    {
                        BoundingRect rectChild = new BoundingRect(fHeighChild, fWidthChild);
                        mtxInverseTransform = mtxInverseTransform * Matrix3x2.Rotation270deg;
                        GrowRectX(ref rectChild, 0.5f, rectTargetTransformed, mtxInverseTransform);
                        fHeighChild = rectChild.Width;
                    }

                    GrowRectAroundPivot(ref rectPrefered, child.GrowthPivotAnimated, fWidthChild, fHeighChild);
                    // The transformed bounds are recomputed because the grown rect changes what
                    // LayoutRectInRect has to fit.
                    rectTransformed = child.GetBoundingRectTransformed(rectPrefered, Vector2.Zero);
                }

                BoundingRect newTargetRect;

                if (RightToLeft.Value)
                {
                    // Mirrors the slot across the row: in a row from 0 to 100, position 0 and
                    // width 30 give the slot 70..100.
                    newTargetRect = new BoundingRect(new Vector2(_rect.Max.X + _rect.Min.X - fCurrentLength - fWidth, _rect.Min.Y), new Vector2(_rect.Max.X + _rect.Min.X - fCurrentLength, _rect.Max.Y));
                }
                else
                {
                    newTargetRect = new BoundingRect(new Vector2(fCurrentLength, _rect.Min.Y), new Vector2(fCurrentLength + fWidth, _rect.Max.Y));
                }

                // The child's alignment anchor decides where it sits inside a slot that may be
                // larger than the child.
                Vector2 v2RectPosition = LayoutRectInRect(rectTransformed, child.AlignmentAnchorAnimated, newTargetRect);

                // Margins are removed before LayoutUpdate, so the child receives its own rect
                // while its position came from the margin-adjusted one.
                RemoveMargins(ref rectPrefered, e.m_margins);
                child.LayoutUpdate(rectPrefered, v2RectPosition, _bFullRun);

                fCurrentLength += fWidth + _spacing;

                // Without growing children the justified gap follows every child; the gap after
                // the last child falls outside the row and has no effect.
                if (eAlignment == ETextAlignment.JustifyLeft || eAlignment == ETextAlignment.JustifyRight)
                {
                    if (_numGrowing <= 0)
                        fCurrentLength += _growableWidth;
                }
                

            }//end for lines
        }
        #endregion



        #region INTERFACE

        /// <summary>Create a deep copy of this layouter.</summary>
        public override Layouter DeepCopy()
        {
            // Each theme reference on the copy is replaced with the result of its own DeepCopy.
            Flow copy = (Flow)base.DeepCopy();
            copy.RightToLeft = RightToLeft.DeepCopy();
            copy.HorizontalAlignment = HorizontalAlignment.DeepCopy();

            return copy;
        }
            

        /// <summary>Deserialize this layouter from the given stream.</summary>
        public override void Deserialize(BinaryReader reader)
        {
            // The stream holds a version number, the two theme references, then Spacing and
            // LineSpacing, read in exactly that order; assigning through the properties may
            // invalidate the owner's layout.
            int iVersion = reader.ReadInt32();


            RightToLeft.Deserialize(reader);
            HorizontalAlignment.Deserialize(reader);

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
            /// Preferred rect with margins applied; UpdateLine removes them again before
            /// LayoutUpdate.
            /// </summary>
            public BoundingRect m_layoutedRect;
            public BoundingRect m_rectTransformed;
            public BoundingRect m_margins;
        }

        #endregion
    }//end class
}//end namespace
