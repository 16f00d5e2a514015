/*
 * Places a group's visible children in a near-square grid, filling each row left to right before
 * moving down. A row holds the rounded-up square root of the child count. Measure sums the tallest
 * child of each row and takes the widest row. Update gives each row an equal share of the assigned
 * height and each cell at least an equal share of the width, with no spacing between cells.
 */
using System;
using SyraLin.Math;
using System.IO;

namespace Magma.NUI.Layout
{
    /// <summary>
    /// Grid layouter - layouting nodes in a squared grid.
    /// </summary>
    public class Grid : Layouter
    {
        #region CONSTRUCTION

        /// <summary>Measure the given nodes prefered bounding box (in parent space).</summary>
        public override BoundingRect Measure(Group group)
        {
            // An empty group measures as zero and skips the slot arithmetic below.
            if (group.VisibleChildren.Count == 0)
                return BoundingRect.Zero;


            // Example: 5 children give iHSlots = ceil(sqrt 5) = 3 children per row and iVSlots =
            // ceil(5 / 3) = 2 rows, the last holding 2.
            int iHSlots = (int)System.Math.Ceiling(System.Math.Sqrt(group.VisibleChildren.Count));
            int iVSlots = (int)System.Math.Ceiling((float)group.VisibleChildren.Count / (float)iHSlots);
            float[] aRowHeights = new float[iVSlots];
            float[] aRowWidths = new float[iVSlots];


            int iRowCount = 0;
            int iColumn = 0;

            foreach (Node child in group.VisibleChildren)
            {
                BoundingRect margins = child.GetMargins();
                BoundingRect rect = child.PreferedRect;
                ApplyMargins(ref rect, margins);
                BoundingRect rectTransformed = child.GetBoundingRectTransformed(rect, Vector2.Zero);

                // iColumn indexes the row here: it advances after every iHSlots children, while
                // iRowCount counts the position within the current row.
                aRowHeights[iColumn] = System.Math.Max(aRowHeights[iColumn], rectTransformed.Height);
                aRowWidths[iColumn] += rectTransformed.Width;

                iRowCount++;
                if (iRowCount == iHSlots)
                {
                    iRowCount = 0;
                    iColumn++;
                }
            }//end for each node

            BoundingRect rectOut = BoundingRect.Zero;
            float fMaxWidth = 0;
            float fMaxHeight = 0;

            // Total height is the sum of the row heights and the width is the widest row, with no
            // spacing added.
            foreach (float rowHeight in aRowHeights)
            {
                fMaxHeight += rowHeight;
            }

            foreach (float rowWidth in aRowWidths)
            {
                fMaxWidth = System.Math.Max(rowWidth, fMaxWidth);
            }

            GrowRectAroundPivot(ref rectOut, group.GrowthPivotAnimated, fMaxWidth, fMaxHeight);

            return rectOut;
        }

        public override void Update(Group group, BoundingRect rect, bool _bFullRun)
        {
            if (group.VisibleChildren.Count == 0)
                return;

            int iHSlots = (int)System.Math.Ceiling(System.Math.Sqrt(group.VisibleChildren.Count));
            int iVSlots = (int)System.Math.Ceiling((float)group.VisibleChildren.Count / (float)iHSlots);

            // Every row gets the same height, rect.Height / iVSlots, whatever its children's
            // heights.
            float fHSlotSize = rect.Width;
            float fVSlotSize = rect.Height / iVSlots;

            float fCurrentX = rect.Min.X;
            float fCurrentY = rect.Min.Y;
            int iRowCount = 0;
            int iColumn = 0;

            foreach (Node child in group.VisibleChildren)
            {
                BoundingRect rectPrefered = child.PreferedRect;
                BoundingRect margins = child.GetMargins();
                ApplyMargins(ref rectPrefered, margins);
                BoundingRect rectTransformed = child.GetBoundingRectTransformed(rectPrefered, Vector2.Zero);
                float fWidth = rectTransformed.Width;
                float fHeight = rectTransformed.Height;
                
                // A cell is at least rect.Width / iHSlots wide; a wider child keeps its width and
                // pushes the rest of its row to the right. Example: a 300 wide rect with 3
                // children per row gives cells at least 100 wide.
                fWidth = System.Math.Max(fWidth, fHSlotSize / iHSlots);

                if (child.GrowHorizontal || child.GrowVertical)
                {
                    float fChildWidth = rectPrefered.Width;
                    float fChildHeight = rectPrefered.Height;

                    // Growing children fill their cell in untransformed space; the vertical case
                    // swaps axes and adds a 270 degree rotation so GrowRectX serves both.
                    Matrix3x2 mtxInverseTransform = Node.GetTransformMatrixInverse(child.Scale, child.Rotation, Vector2.Zero);
                    BoundingRect rectTargetTransformed = new BoundingRect(fWidth, fVSlotSize);

                    if (child.GrowHorizontal)
                    {
                        BoundingRect rectChild = new BoundingRect(fChildWidth, fChildHeight);
                        GrowRectX(ref rectChild, 0.5f, rectTargetTransformed, mtxInverseTransform);
                        fChildWidth = rectChild.Width;
                    }
                    if (child.GrowVertical)
                    {
                        BoundingRect rectChild = new BoundingRect(fChildHeight, fChildWidth);
                        mtxInverseTransform = mtxInverseTransform * Matrix3x2.Rotation270deg;
                        GrowRectX(ref rectChild, 0.5f, rectTargetTransformed, mtxInverseTransform);
                        fChildHeight = rectChild.Width;
                    }

                    GrowRectAroundPivot(ref rectPrefered, child.GrowthPivotAnimated, fChildWidth, fChildHeight);
                    rectTransformed = child.GetBoundingRectTransformed(rectPrefered, Vector2.Zero);
                    fHeight = rectTransformed.Height;
                }

                


                BoundingRect newTargetRect = new BoundingRect(new Vector2(fCurrentX, fCurrentY), new Vector2(fCurrentX + fWidth, fCurrentY + fVSlotSize));
                Vector2 v2RectPosition = LayoutRectInRect(rectTransformed, child.AlignmentAnchorAnimated, newTargetRect);

                // Margins are removed before LayoutUpdate, so the child receives its own rect
                // while its position came from the margin-adjusted bounds.
                RemoveMargins(ref rectPrefered, margins);
                child.LayoutUpdate(rectPrefered, v2RectPosition, _bFullRun);

                fCurrentX += fWidth;
                iRowCount ++;
                // After iHSlots children the cursor returns to the left edge and moves down one
                // row height.
                if (iRowCount == iHSlots)
                {
                    iRowCount = 0;
                    iColumn ++;

                    fCurrentX = rect.Min.X;
                    fCurrentY += fVSlotSize;
                }
            }
        }

        /// <summary>Deserialize this layouter from the given stream.</summary>
        public override void Deserialize(BinaryReader reader)
        {
            // Only a version number is stored for this layouter.
            int iVersion = reader.ReadInt32();
        }
        #endregion
    }//end class
}//end namespace
