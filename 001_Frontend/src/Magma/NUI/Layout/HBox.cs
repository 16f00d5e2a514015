/*
 * Lays a group's visible children side by side in one row, left to right or mirrored when
 * ReverseOrder is set, with Spacing between neighbours. Measure reports the summed widths plus
 * spacing and the tallest child. Update first totals the width left over after the unweighted
 * children and the spacing. It then walks the children again, sharing that leftover among children
 * with a positive GridWeightAnimated in proportion to their weights, and grows GrowHorizontal or
 * GrowVertical children to fill their slots.
 */
using System;
using SyraLin.Math;
using System.IO;

using Magma.NUI.Theme;

namespace Magma.NUI.Layout
{
    /// <summary>
    /// HBox layouter - layouting nodes in a horizontal box.
    /// </summary>
    public class HBox : Layouter
    {
        //NODE REFS
        /// <summary>Layout the items in reverse order.</summary>
        public ThemeReferenceFlag ReverseOrder { get; set; }


        //LAYOUT PROPERTIES
        Measure m_Spacing;


        #region CONSTRUCTION

        /// <summary>Constructor.</summary>
        public HBox()
        {
            ReverseOrder = new ThemeReferenceFlag();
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
        #endregion



        #region OVERRIDABLES

        /// <summary>Called when the owner changed.</summary>
        protected override void OnOwnerChanged()
        {
            base.OnOwnerChanged();

            // The theme reference receives the owner only in tool mode.
            if (NuiManager.s_eMode == NuiManager.EMode.Tool)
            {
                ReverseOrder.Owner = Owner;


            }
        }

        /// <summary>Measure the given nodes prefered bounding box (in parent space).</summary>
        public override BoundingRect Measure(Group group)
        {
            float fHeight = 0;
            float fWidth = 0;

            foreach (Node child in group.VisibleChildren)
            {
                BoundingRect margins = child.GetMargins();
                BoundingRect rect = child.PreferedRect;
                ApplyMargins(ref rect, margins);
                BoundingRect rectTransformed = child.GetBoundingRectTransformed(rect, Vector2.Zero);

                fHeight = System.Math.Max(fHeight, rectTransformed.Height);
                fWidth += rectTransformed.Width;
            }


            // Spacing counts only between children: n children add n - 1 gaps, so one or zero
            // children add none.
            if (group.VisibleChildren.Count > 1)
                fWidth += ConvertHorizontal(Spacing) * (group.VisibleChildren.Count - 1);


            BoundingRect rectOut = BoundingRect.Zero;
            GrowRectAroundPivot(ref rectOut, group.GrowthPivotAnimated, fWidth, fHeight);

            return rectOut;
        }

        /// <summary>Update the given nodes following this layout (in local space).</summary>
        public override void Update(Group group, BoundingRect rect, bool _bFullRun)
        {
            float fRemainingLegth = rect.Width;
            float fNumGrowing = 0;
            float fSpacing = ConvertHorizontal(Spacing);
            foreach (Node child in group.VisibleChildren)
            {
                // Weighted children add their weight to the total and are not deducted from the
                // leftover; every other child's transformed, margin-adjusted width is.
                float fGridWeight = child.GridWeightAnimated;
                if (fGridWeight > 0)
                {
                    fNumGrowing += fGridWeight;
                }
                else
                {
                    BoundingRect rectPrefered = child.PreferedRect;
                    BoundingRect margins = child.GetMargins();
                    ApplyMargins(ref rectPrefered, margins);
                    fRemainingLegth -= child.GetBoundingRectTransformed(rectPrefered, Vector2.Zero).Width;
                }
            }

            // The gaps between children also come out of the leftover.
            if (group.VisibleChildren.Count > 1)
                fRemainingLegth -= fSpacing * (group.VisibleChildren.Count - 1);

            float fCurrentLength = rect.Min.X;

            foreach (Node child in group.VisibleChildren)
            {
                BoundingRect rectPrefered = child.PreferedRect;
                BoundingRect margins = child.GetMargins();
                ApplyMargins(ref rectPrefered, margins); 
                BoundingRect rectTransformed = child.GetBoundingRectTransformed(rectPrefered, Vector2.Zero);

                float fWidth = rectTransformed.Width;
                float fHeight = rectTransformed.Height;

                float fGridWeight = child.GridWeightAnimated;
                if (fGridWeight > 0)
                { 
                    // Each weighted child takes its weight's share of what is still left, never
                    // less than its own width, and leaves the rest to later weighted children.
                    // Example: width 200, one fixed child of 50, two gaps of 10 and weights 1 and
                    // 3 leave 130; the first takes 130 * 1 / 4 = 32.5 and the second takes the
                    // remaining 97.5.
                    fWidth = System.Math.Max(fWidth, fRemainingLegth * fGridWeight / fNumGrowing);
                    fRemainingLegth -= fWidth;
                    fNumGrowing -= fGridWeight;
                }


                if (child.GrowHorizontal || child.GrowVertical)
                {
                    float fWidthChild = rectPrefered.Width;
                    float fHeighChild = rectPrefered.Height;

                    // Growing children fill the slot width and the full rect height in
                    // untransformed space; the vertical case swaps axes and adds a 270 degree
                    // rotation so GrowRectX serves both.
                    Matrix3x2 mtxInverseTransform = Node.GetTransformMatrixInverse(child.Scale, child.Rotation, Vector2.Zero);
                    BoundingRect rectTargetTransformed = new BoundingRect(fWidth, rect.Height);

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
                    rectTransformed = child.GetBoundingRectTransformed(rectPrefered, Vector2.Zero);
                    fHeight = rectTransformed.Height;
                }



                BoundingRect newTargetRect;

                if (ReverseOrder.Value)
                {
                    // Reverse order mirrors each slot across the rect: in a rect from 0 to 200,
                    // the first slot of width 50 becomes 150..200.
                    newTargetRect = new BoundingRect(new Vector2(rect.Max.X + rect.Min.X - fCurrentLength - fWidth, rect.Min.Y), new Vector2(rect.Max.X + rect.Min.X - fCurrentLength, rect.Max.Y));
                }
                else
                {
                    newTargetRect = new BoundingRect(new Vector2(fCurrentLength, rect.Min.Y), new Vector2(fCurrentLength + fWidth, rect.Max.Y));
                }

                // The child's alignment anchor decides where it sits inside its slot.
                Vector2 v2RectPosition = LayoutRectInRect(rectTransformed, child.AlignmentAnchorAnimated, newTargetRect);

                // Margins are removed before LayoutUpdate, so the child receives its own rect
                // while its position came from the margin-adjusted one.
                RemoveMargins(ref rectPrefered, margins);
                child.LayoutUpdate(rectPrefered, v2RectPosition, _bFullRun);

                fCurrentLength += fWidth + fSpacing;                
            }
        }

        /// <summary>Create a deep copy of this layouter.</summary>
        public override Layouter DeepCopy()
        {
            // The copy receives a deep copy of ReverseOrder and this instance's Spacing.
            HBox copy = (HBox)base.DeepCopy();

            //NODE REFS
            copy.ReverseOrder = this.ReverseOrder.DeepCopy();

            //LAYOUTER properties
            copy.Spacing = this.Spacing;

            return copy;
        }

        /// <summary>Deserialize this layouter from the given stream.</summary>
        public override void Deserialize(BinaryReader reader)
        {
            // Stream order: version number, ReverseOrder, then Spacing as a single for Count
            // followed by a byte for Unit; assigning Spacing through the property may invalidate
            // the owner's layout.
            int iVersion = reader.ReadInt32();

            ReverseOrder.Deserialize(reader);
            Spacing = new Measure() { Count = reader.ReadSingle(), Unit = (Unit)reader.ReadByte() };
        }
        #endregion
    }//end class
}//end namespace
