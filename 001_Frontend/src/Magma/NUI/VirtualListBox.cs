/*
 * Shows a long list of items while only a small window of item nodes exists. A template node built
 * from a theme reference sits in child slot 0, and the items around the visible area are realized
 * in the following slots as clones of it or as nodes reused from a pool. Measurement sizes the
 * whole list as if every item had the template's size, and layout places the realized items at
 * their virtual slots. Each frame, Draw works out which items are visible, moves items beyond the
 * look-ahead window into the pool, and appends or prepends new ones, drawing each new slot with
 * the moved template in the same frame. When a parent ScrollGroup is found, one visible item and
 * its offset are remembered, so that layout can hold it in place and ScrollToItem can center a
 * requested item. SetData pushes content in, and VisibleItemsChanged reports the realized index
 * range whenever it reaches past the range last reported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Magma.NUI.Events;
using Magma.NUI.Layout;
using Magma.NUI.Theme;
using Magma.Shared.Attributes;
using SyraLin.Math;

namespace Magma.NUI
{
    [Toolbox(@"pack://application:,,,/Magma.NUI;component/Images/VirtualListBox.png", "VirtualListBox", "NUI")]
    public class VirtualListBox : Group
    {
        #region Fields

        /// <summary>
        /// Total number of virtual items; only a window of them exists as nodes.
        /// </summary>
        private int m_iItemCount;
        /// <summary>
        /// Start index and count last sent with VisibleItemsChanged; Draw compares the current
        /// realized range against these to decide whether to fire again.
        /// </summary>
        private int m_iLastEventStartIndex;
        private int m_iLastEventCount;
        /// <summary>
        /// Number of realized items Draw keeps before the first and after the last visible item;
        /// the setter raises anything below 1 to 1.
        /// </summary>
        private int m_iLookAheadItemCount = 1;

        /// <summary>
        /// Detached item nodes kept for reuse. Draw and the ItemCount setter push trimmed items
        /// onto the end, and GetItemFromPool takes from the end, so the most recently removed node
        /// is reused first.
        /// </summary>
        private List<Node> m_ItemReferencePool = new List<Node>();

        /// <summary>
        /// Gap between neighbouring items; it is converted per axis through Layouter before each
        /// use.
        /// </summary>
        private Measure m_Spacing;

        /// <summary>
        /// Backing field for Orientation. Deserialize writes it directly, which skips the
        /// UpdateData reset that the property setter would run.
        /// </summary>
        private Orientation orientation;

        /// <summary>
        /// Virtual index of the item in m_DynamicChildren[1]. Slot k ≥ 1 holds item
        /// m_iFirstChildIndex + k - 1, so with m_iFirstChildIndex 5 and four entries, slots 1..3
        /// hold items 5, 6 and 7.
        /// </summary>
        private int m_iFirstChildIndex;
        /// <summary>
        /// dynamic elements: 0: template, 1: top, ..., n: bottom
        /// </summary>
        internal List<Node> m_DynamicChildren = new List<Node>();

        /// <summary>
        /// Data from the Items entry with a negative key. It is applied to the template and again
        /// to every node taken from the pool, so reused nodes get these values back for those keys.
        /// </summary>
        private Dictionary<string, NodeData> m_DefaultItemData;

        /// <summary>
        /// Data used to get the same layout metric for all elements (allows fast bounding box computation)
        /// </summary>
        private float m_fElementStandardSize;

        /// <summary>
        /// Index of the item that was fully visible latest
        /// </summary>
        private int m_iFixedElementIndex;

        /// <summary>
        /// Offset of the item that was fully visible latest (relative to scrollgroup)
        /// </summary>
        private float m_fFixedElementOffset;

        /// <summary>
        /// If parent scrollgroup exists jump to current fixed element to prevent
        /// resizing shitfts after screen orientation change.
        /// </summary>
        private ScrollGroup m_ParentScrollGroup;

        /// <summary>
        /// Item index requested through SetData's ScrollToItem, where -1 means no request is
        /// pending. Draw applies it once on a frame without child changes and then resets it.
        /// </summary>
        private int m_iScrollToItem = -1;

        private string m_sTag = string.Empty;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Hooks the item theme reference to UpdateData, so the template is rebuilt whenever that
        /// reference raises OnUpdate. ParentScrollGroup starts empty, so UpdateData looks for a
        /// ScrollGroup parent without a name filter.
        /// </summary>
        public VirtualListBox()
        {
            Type = NodeType.VirtualListBox;

            ItemNodeRef = new ThemeReferenceNode();
            ItemNodeRef.OnUpdate += NodeRef_OnUpdate;
            ItemNodeRef.Owner = this;

            ReverseOrder = new ThemeReferenceFlag();

            ParentScrollGroup = string.Empty;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Theme reference naming the node each item is built from; UpdateData copies its lookup
        /// name into the template.
        /// </summary>
        public ThemeReferenceNode ItemNodeRef { get; private set; }

        public int ItemCount
        {
            get { return m_iItemCount; }
            set
            {
                if(m_iItemCount != value)
                {
                    // On change, realized items whose index is now out of range are pooled from
                    // the end. With m_iFirstChildIndex 5 and slots 1..5 holding items 5..9,
                    // setting 7 pools items 9, 8 and 7 and keeps 5 and 6. The template in slot 0
                    // is never removed.
                    m_iItemCount = value;

                    // remove unnecessary children
                    while(m_iFirstChildIndex + m_DynamicChildren.Count - 2 >= ItemCount && m_DynamicChildren.Count > 1)
                    {
                        m_ItemReferencePool.Add(m_DynamicChildren[m_DynamicChildren.Count - 1]);
                        m_DynamicChildren.RemoveAt(m_DynamicChildren.Count - 1);
                    }

                    // Children is reassigned only when the loop removed something, so the node
                    // tree matches the realized list.
                    if(Children.Length != m_DynamicChildren.Count)
                    {
                        Children = m_DynamicChildren.ToArray();
                    }

                    // reset event monitor
                    m_iLastEventStartIndex = 0;
                    // With the last range zeroed, the next Draw fires VisibleItemsChanged whenever
                    // any item is realized, because 0 + 0 is below the end of any non-empty range.
                    m_iLastEventCount = 0;

                    // The total extent depends on ItemCount, so layout has to be measured again.
                    InvalidateLayout(true, true);
                }
            }
        }

        /// <summary>
        /// Determines how preload window: elements = count +- count
        /// </summary>
        public int LookAheadItemCount
        {
            get { return m_iLookAheadItemCount; }
            set { m_iLookAheadItemCount = System.Math.Max(value, 1); }
        }

        #endregion

        #region Methods

        protected override void InternalInitialize()
        {
            base.InternalInitialize();

            // Only in Tool mode does the ReverseOrder flag get this node as owner; UpdateData then
            // builds the template and resolves the scroll group.
            if(NuiManager.s_eMode == NuiManager.EMode.Tool)
            {
                ReverseOrder.Owner = this;
            }

            UpdateData();
        }

        /// <summary>
        /// Rebuilds the template and resets all virtual state whenever the item theme reference
        /// reports an update.
        /// </summary>
        private void NodeRef_OnUpdate(object obSender, EventArgs e)
        {
            UpdateData();
        }

        #endregion

        #region Dynamic Children

        /// <summary>
        /// Measures through the orientation-specific routine. On any axis that has a desired size,
        /// the measured extent is zeroed and replaced by the converted DesiredWidth or
        /// DesiredHeight. The rect is then regrown around the animated growth pivot.
        /// </summary>
        public override BoundingRect LayoutComputeMeasure()
        {
            // pre measure
            BoundingRect resultingRect;
            if(Orientation == Orientation.Horizontal)
            {
                resultingRect = LayoutComputeMeasureHBox();
            }
            else
            {
                resultingRect = LayoutComputeMeasureVBox();
            }

            // set absolute size if growth specified
            float width = resultingRect.Width;
            float height = resultingRect.Height;
            if(DesiredWidth != null)
            {
                width = Layouter.ConvertHorizontal(DesiredWidth.Value);

                // clear results horizontal
                resultingRect.Min.X = 0;
                resultingRect.Max.X = 0;
            }

            if(DesiredHeight != null)
            {
                height = Layouter.ConvertVertical(DesiredHeight.Value);

                // clear results vertical
                resultingRect.Min.Y = 0;
                resultingRect.Max.Y = 0;
            }

            // fit size to growth pivot
            Layouter.GrowRectAroundPivot(ref resultingRect, GrowthPivotAnimated, width, height);

            return resultingRect;
        }

        /// <summary>
        /// Measures the full virtual width without laying out every item. The template in slot 0
        /// sets m_fElementStandardSize, which stands in for every unrealized item. The other
        /// realized items add their real margined, transformed widths, and the height is the
        /// largest among all slots.
        /// </summary>
        private BoundingRect LayoutComputeMeasureHBox()
        {
            float maxHeight = 0;
            float maxWidth = 0;
            for(int i = 0; i < m_DynamicChildren.Count; i++)
            {
                // apply margins
                BoundingRect margins = m_DynamicChildren[i].GetMargins();
                BoundingRect measure = m_DynamicChildren[i].PreferedRect;
                Layouter.ApplyMargins(ref measure, margins);

                BoundingRect bounding = m_DynamicChildren[i].GetBoundingRectTransformed(measure, Vector2.Zero);
                maxHeight = System.Math.Max(maxHeight, bounding.Height);
                if(i == 0)
                {
                    m_fElementStandardSize = bounding.Width;
                }
                else
                {
                    maxWidth += bounding.Width;
                }
            }
            maxWidth = System.Math.Max(maxWidth, m_fElementStandardSize);

            BoundingRect resultingRect = BoundingRect.Zero;
            // always grow full size in virtual growth direction
            Vector2 growthPivot = GrowthPivotAnimated;
            // Pivot X is forced to 0 so the width grows from the left edge along the scroll axis,
            // while the cross axis still follows the node's growth pivot.
            growthPivot.X = 0;

            // Each unrealized item counts at the standard width. Example: standard 40, three
            // realized items of 40 (sum 120), ItemCount 10 and four slots give 120 + (10 - 4 + 1)
            // * 40 = 400, plus spacing 10 * 9 for a total of 490.
            maxWidth += (ItemCount - m_DynamicChildren.Count + 1) * m_fElementStandardSize;
            if(ItemCount > 1)
            {
                maxWidth += Layouter.ConvertHorizontal(Spacing) * (ItemCount - 1);
            }

            // move measure pivot
            Layouter.GrowRectAroundPivot(ref resultingRect, growthPivot, maxWidth, maxHeight);

            // The X range is pinned to start at 0, whatever offset the pivot produced.
            resultingRect.Min.X = 0;
            resultingRect.Max.X = resultingRect.Min.X + maxWidth;

            return resultingRect;
        }

        /// <summary>
        /// Same computation as LayoutComputeMeasureHBox with the axes swapped. The template height
        /// becomes the standard size, realized heights are summed, and unrealized items plus
        /// spacing extend the height.
        /// </summary>
        private BoundingRect LayoutComputeMeasureVBox()
        {
            float maxWidth = 0;
            float maxHeight = 0;
            for(int i = 0; i < m_DynamicChildren.Count; i++)
            {
                // apply margins
                BoundingRect margins = m_DynamicChildren[i].GetMargins();
                BoundingRect measure = m_DynamicChildren[i].PreferedRect;
                Layouter.ApplyMargins(ref measure, margins);

                BoundingRect bounding = m_DynamicChildren[i].GetBoundingRectTransformed(measure, Vector2.Zero);
                maxWidth = System.Math.Max(maxWidth, bounding.Width);
                if(i == 0)
                {
                    m_fElementStandardSize = bounding.Height;
                }
                else
                {
                    maxHeight += bounding.Height;
                }
            }
            maxHeight = System.Math.Max(maxHeight, m_fElementStandardSize);

            BoundingRect resultingRect = BoundingRect.Zero;
            // always grow full size in virtual growth direction
            Vector2 growthPivot = GrowthPivotAnimated;
            // Pivot Y is forced to 0 so the height grows downward from the top along the scroll
            // axis.
            growthPivot.Y = 0;

            maxHeight += (ItemCount - m_DynamicChildren.Count + 1) * m_fElementStandardSize;
            if(ItemCount > 1)
            {
                maxHeight += Layouter.ConvertVertical(Spacing) * (ItemCount - 1);
            }

            // move measure pivot
            Layouter.GrowRectAroundPivot(ref resultingRect, growthPivot, maxWidth, maxHeight);

            // The Y range is pinned to start at 0, whatever offset the pivot produced.
            resultingRect.Min.Y = 0;
            resultingRect.Max.Y = resultingRect.Min.Y + maxHeight;

            return resultingRect;
        }

        /// <summary>
        /// Returns the rect from the last layout pass rather than combining child boxes, so the box
        /// does not depend on which items happen to be realized.
        /// </summary>
        public override BoundingRect LayoutComputeBoundingBox()
        {
            return LayoutedRect;
        }

        #endregion

        #region Layout

        public override void LayoutUpdate(BoundingRect _rect, Vector2 _translation, bool _bFullRun)
        {
            // early out if no full run necessary and no virtual items changed and no movement
            if(!m_eNodeFlags.HasFlag(ENodeFlags.LayoutDirty) && !_bFullRun
               && _rect.Equals(LayoutedRect) && _translation.Equals(Translation))
            {
                return;
            }

            base.LayoutUpdate(_rect, _translation, _bFullRun);
            if(Orientation == Orientation.Horizontal)
            {
                LayoutUpdateHBox(_rect, _bFullRun);
            }
            else
            {
                LayoutUpdateVBox(_rect, _bFullRun);
            }
        }

        /// <summary>
        /// Places slots left to right along X. Each slot is as wide as its node's transformed size
        /// and as tall as the whole rect. The template is laid out at the rect start, and the
        /// realized items begin at their virtual slot.
        /// </summary>
        private void LayoutUpdateHBox(BoundingRect _rect, bool _bFullRun)
        {
            float left = _rect.Min.X;
            float spacing = Layouter.ConvertHorizontal(Spacing);
            for(int i = 0; i < m_DynamicChildren.Count; i++)
            {
                Node node = m_DynamicChildren[i];
                BoundingRect measure = node.PreferedRect;
                BoundingRect margins = node.GetMargins();
                Layouter.ApplyMargins(ref measure, margins);

                BoundingRect prefBounding = node.GetBoundingRectTransformed(measure, Vector2.Zero);
                float width = prefBounding.Width;
                float height = prefBounding.Height;

                // apply growth
                if(node.GrowHorizontal || node.GrowVertical)
                {
                    // Growth stretches a node into its slot. The destination is the node's own
                    // width by the full rect height, and GrowRectX grows centered (0.5) in the
                    // node's inverse-transformed space.
                    float newWidth = measure.Width;
                    float newHeight = measure.Height;
                    Matrix3x2 localTransform = Node.GetTransformMatrixInverse(
                        node.Scale, node.Rotation, Vector2.Zero);
                    BoundingRect dstAreaRotated = new BoundingRect(width, _rect.Height);
                    if(node.GrowHorizontal)
                    {
                        var boundingRect = new BoundingRect(newWidth, newHeight);
                        Layouter.GrowRectX(ref boundingRect, 0.5f, dstAreaRotated, localTransform);
                        newWidth = boundingRect.Width;
                    }
                    if(node.GrowVertical)
                    {
                        // Vertical growth reuses the X routine by swapping width and height and
                        // appending a 270-degree rotation; the grown length is then read back from
                        // Width.
                        var boundingRect = new BoundingRect(newHeight, newWidth);
                        localTransform *= Matrix3x2.Rotation270deg;
                        Layouter.GrowRectX(ref boundingRect, 0.5f, dstAreaRotated, localTransform);
                        newHeight = boundingRect.Width;
                    }
                    Layouter.GrowRectAroundPivot(ref measure, node.GrowthPivotAnimated, newWidth, newHeight);
                    // The transformed size is recomputed because growth changed the measure.
                    prefBounding = node.GetBoundingRectTransformed(measure, Vector2.Zero);
                    width = prefBounding.Width;
                    height = prefBounding.Height;
                }

                Vector2 borderMin, borderMax;
                // Reverse order mirrors the slot across the rect: with the rect spanning 0..500,
                // left 0 and width 40, the slot becomes 460..500.
                if(ReverseOrder.Value)
                {
                    borderMin = new Vector2(_rect.Max.X + _rect.Min.X - left - width, _rect.Min.Y);
                    borderMax = new Vector2(_rect.Max.X + _rect.Min.X - left, _rect.Max.Y);
                }
                else
                {
                    borderMin = new Vector2(left, _rect.Min.Y);
                    borderMax = new Vector2(left + width, _rect.Max.Y);
                }

                Vector2 layoutPos =
                    Layouter.LayoutRectInRect(prefBounding, node.AlignmentAnchorAnimated,
                        new BoundingRect(borderMin, borderMax));
                // The template's X position is made relative to the rect's left edge instead of
                // absolute.
                if(node == m_DynamicChildren[0])
                {
                    layoutPos.X -= _rect.Min.X;
                }

                // remove margins
                Layouter.RemoveMargins(ref measure, margins);

                // The child receives its margin-free measure together with the aligned position.
                node.LayoutUpdate(measure, layoutPos, _bFullRun);

                // handle fixed element offsets for devices that support different pixel densities
                if(i > 0)
                {
                    // i + m_iFirstChildIndex - 1 is this child's virtual index. For the fixed
                    // element, the scroll offset shifts by how far the item moved in scroll-group
                    // space since it was recorded, so it stays put on screen. For example,
                    // recorded at 300 and now at 330, the offset grows by 30.
                    if(i + m_iFirstChildIndex - 1 == m_iFixedElementIndex && m_ParentScrollGroup != null)
                    {
                        Vector2 fixedElementPos = TransformToScrollGroup(node, measure.Min);
                        float deltaOffset = fixedElementPos.X - m_fFixedElementOffset;
                        m_ParentScrollGroup.ScrollToOffset(m_ParentScrollGroup.OffsetRaw + deltaOffset);
                        m_fFixedElementOffset = fixedElementPos.X;
                    }
                    // Realized items are packed one after another, each advancing by its real
                    // width plus spacing.
                    left += width + spacing;
                }
                else
                {
                    // After the template, left jumps to the first realized item's virtual slot:
                    // m_iFirstChildIndex 5, standard 40 and spacing 10 give _rect.Min.X + 250. The
                    // template's own width is not added.
                    left = _rect.Min.X + m_iFirstChildIndex * (m_fElementStandardSize + spacing);
                }
            }
        }

        /// <summary>
        /// Vertical counterpart of LayoutUpdateHBox. Slots are stacked top to bottom along Y, each
        /// as tall as its node and as wide as the rect. Growth, reverse-order mirroring,
        /// fixed-element correction and template handling work the same way.
        /// </summary>
        private void LayoutUpdateVBox(BoundingRect _rect, bool _bFullRun)
        {
            float top = _rect.Min.Y;
            float spacing = Layouter.ConvertVertical(Spacing);
            for(int i = 0; i < m_DynamicChildren.Count; i++)
            {
                Node node = m_DynamicChildren[i];
                BoundingRect measure = node.PreferedRect;
                BoundingRect margins = node.GetMargins();
                Layouter.ApplyMargins(ref measure, margins);
                // NOTE: transformboundingbox(preferedrect) moved on top to make it faster

                BoundingRect prefBounding = node.GetBoundingRectTransformed(measure, Vector2.Zero);
                float width = prefBounding.Width;
                float height = prefBounding.Height;

                // apply growth
                if(node.GrowHorizontal || node.GrowVertical)
                {
                    float newWidth = measure.Width;
                    float newHeight = measure.Height;
                    Matrix3x2 localTransform = Node.GetTransformMatrixInverse(
                        node.Scale, node.Rotation, Vector2.Zero);
                    // The growth destination is the full rect width by this node's own height.
                    BoundingRect dstAreaRotated = new BoundingRect(_rect.Width, height);
                    if(node.GrowHorizontal)
                    {
                        var boundingRect = new BoundingRect(newWidth, newHeight);
                        Layouter.GrowRectX(ref boundingRect, 0.5f, dstAreaRotated, localTransform);
                        newWidth = boundingRect.Width;
                    }
                    if(node.GrowVertical)
                    {
                        var boundingRect = new BoundingRect(newHeight, newWidth);
                        localTransform *= Matrix3x2.Rotation270deg;
                        Layouter.GrowRectX(ref boundingRect, 0.5f, dstAreaRotated, localTransform);
                        newHeight = boundingRect.Width;
                    }
                    Layouter.GrowRectAroundPivot(ref measure, node.GrowthPivotAnimated, newWidth, newHeight);
                    prefBounding = node.GetBoundingRectTransformed(measure, Vector2.Zero);
                    width = prefBounding.Width;
                    height = prefBounding.Height;
                }

                Vector2 borderMin, borderMax;
                if(ReverseOrder.Value)
                {
                    // Mirrors the slot vertically: with the rect spanning 0..800, top 100 and
                    // height 50, the slot becomes 650..700.
                    borderMin = new Vector2(_rect.Min.X, _rect.Max.Y + _rect.Min.Y - top - height);
                    borderMax = new Vector2(_rect.Max.X, _rect.Max.Y + _rect.Min.Y - top);
                }
                else
                {
                    borderMin = new Vector2(_rect.Min.X, top);
                    borderMax = new Vector2(_rect.Max.X, top + height);
                }

                Vector2 layoutPos =
                    Layouter.LayoutRectInRect(prefBounding, node.AlignmentAnchorAnimated,
                        new BoundingRect(borderMin, borderMax));
                if(node == m_DynamicChildren[0])
                {
                    // The template's Y position is made relative to the rect's top edge instead of
                    // absolute.
                    layoutPos.Y -= _rect.Min.Y;
                }

                // remove margins
                Layouter.RemoveMargins(ref measure, margins);

                node.LayoutUpdate(measure, layoutPos, _bFullRun);

                // handle fixed element offsets for devices that support different pixel densities
                if(i > 0)
                {
                    // When this child is the fixed element, the scroll offset shifts by the item's
                    // movement along Y in scroll-group space, and that new position is recorded.
                    if(i + m_iFirstChildIndex - 1 == m_iFixedElementIndex && m_ParentScrollGroup != null)
                    {
                        Vector2 fixedElementPos = TransformToScrollGroup(node, measure.Min);
                        float deltaOffset = fixedElementPos.Y - m_fFixedElementOffset;
                        m_ParentScrollGroup.ScrollToOffset(m_ParentScrollGroup.OffsetRaw + deltaOffset);
                        m_fFixedElementOffset = fixedElementPos.Y;
                    }
                    top += height + spacing;
                }
                else
                {
                    // Realized items start at the first item's virtual slot: m_iFirstChildIndex 3,
                    // standard 60 and spacing 4 give _rect.Min.Y + 192.
                    top = _rect.Min.Y + m_iFirstChildIndex * (m_fElementStandardSize + spacing);
                }
            }
        }

        /// <summary>
        /// Converts a point in _node's local space into the parent scroll group's space. It applies
        /// each node's scale, rotation and translation while walking up the Parent chain. With a
        /// scroll group, _node must lie below it; with none, the walk climbs until Parent is null
        /// and yields the space of the topmost ancestor.
        /// </summary>
        private Vector2 TransformToScrollGroup(Node _node, Vector2 _pos)
        {
            while(_node != m_ParentScrollGroup)
            {
                Matrix3x2 nodeToNodeParent = Node.GetTransformMatrix(
                    _node.Scale, _node.Rotation, _node.Translation);
                _pos = Matrix3x2.TransformPoint(nodeToNodeParent, _pos);
                // go one level up and add local node matrix to get transform
                _node = _node.Parent;
            }
            return _pos;
        }

        #endregion

        #region HitTest

        internal override Node HitTest(Vector2 _mousePoint, ref Matrix3x2 _screenToNodeMatrixParent)
        {
            Matrix3x2 parentToNodeMatrixLocal;
            // With an identity transformation flag, the parent matrix is reused unchanged instead
            // of multiplying in this node's inverse transform.
            if(m_eNodeFlags.HasFlag(ENodeFlags.IdentityTransformation))
            {
                parentToNodeMatrixLocal = _screenToNodeMatrixParent;
            }
            else
            {
                parentToNodeMatrixLocal = _screenToNodeMatrixParent *
                                          Node.GetTransformMatrixInverse(
                                              ScaleAnimated, RotationAnimated, TranslationAnimated);
            }

            Vector2 mousePoint = Matrix3x2.TransformPoint(parentToNodeMatrixLocal, _mousePoint);

            // Points outside BoundingBoxRect reject the whole list before any child is tested.
            if(!BoundingBoxRect.IsPointInsideRect(mousePoint))
            {
                return null;
            }
            Node node = null;
            int childrenCount = VisibleChildren.Count;

            //NOTE: ignore first item because its the template
            for(int i = childrenCount - 1; i >= 1; i--)
            {
                // Children are tested from last to first, and the first hit wins. Each child
                // receives the original point and this node's matrix, and it transforms the point
                // itself.
                Node child = VisibleChildren[i];
                node = child.HitTest(_mousePoint, ref parentToNodeMatrixLocal);
                if(node != null)
                {
                    // found something => return
                    break;
                }
            }

            return node;
        }

        #endregion

        #region Draw

        /// <summary>
        /// Draws the realized items, then adjusts the realized window for the next frame. Returns
        /// false when there are no items, ComputeColor declines, the box is clipped, or no item can
        /// be located; otherwise it returns true.
        /// </summary>
        public override bool Draw(ref Matrix3x2 _nodeToScreenMatrixParent, ref Vector4 _color,
            ref Vector4 _colorAdditive, ref Matrix3x2 _nodeToClipMatrixParent,
            ref Matrix3x2 _clipMatrix, ref BoundingRect _clipRect, IDrawContext _context)
        {
            if(ItemCount <= 0)
            {
                return false;
            }

            // compute color
            Vector4 resultColor, resultColorAdditive;
            if(!ComputeColor(_color, _colorAdditive, out resultColor, out resultColorAdditive))
            {
                return false;
            }

            // compute own node to Gui matrix
            Matrix3x2 localTransform = Node.GetTransformMatrix(ScaleAnimated, RotationAnimated, TranslationAnimated);

            Matrix3x2 nodeToClipMatrixLocal = localTransform * _nodeToClipMatrixParent;

            if(Node.IsRectClipped(nodeToClipMatrixLocal, BoundingBoxRect, _clipRect))
            {
                return false;
            }

            // compute own node to Gui model view matrix
            Matrix3x2 nodeToScreenMatrixLocal = localTransform * _nodeToScreenMatrixParent;

            // Indices of the first and last realized items whose Draw returned true, relative to
            // slot 1 (slot k maps to k - 1); -1 means none.
            int iFirstVisibleItem = -1;
            int iLastVisibleItem = -1;

            // draw children
            for(int i = 1; i < m_DynamicChildren.Count; i++)
            {
                if(m_DynamicChildren[i].Draw(ref nodeToScreenMatrixLocal, ref resultColor, ref resultColorAdditive,
                    ref nodeToClipMatrixLocal, ref _clipMatrix, ref _clipRect, _context))
                {
                    if(iFirstVisibleItem < 0)
                    {
                        iFirstVisibleItem = i - 1;
                    }
                    iLastVisibleItem = i - 1;
                }
            }

            bool bChildChanged = false;
            // Nothing realized was drawn. Unless the scroll group is overscrolling with the window
            // still inside the item range, the window is rebuilt around the item nearest the clip
            // center. Otherwise the current items are kept, and the append loops below extend
            // them.
            if(iFirstVisibleItem < 0)
            {
                // scrollgroup probably out of bounds => keep current elements and only append around them
                if(m_ParentScrollGroup == null || !m_ParentScrollGroup.IsInOverscroll ||
                   m_iFirstChildIndex >= ItemCount)
                {
                    // clean up display buffer
                    while(m_DynamicChildren.Count > 1)
                    {
                        // Every realized item goes back to the pool, leaving only the template.
                        m_ItemReferencePool.Add(m_DynamicChildren[m_DynamicChildren.Count - 1]);
                        m_DynamicChildren.RemoveAt(m_DynamicChildren.Count - 1);
                        bChildChanged = true;
                    }

                    // GetVisibleItem maps the clip center to an item index. A result of -1 (no
                    // items or zero extent) resets the state and ends drawing for this frame.
                    m_iFixedElementIndex = GetVisibleItem(nodeToClipMatrixLocal, _clipRect);
                    if(m_iFixedElementIndex < 0)
                    {
                        // can't init
                        m_iFixedElementIndex = 0;
                        m_fFixedElementOffset = 0;
                        m_iFirstChildIndex = 0;
                        m_iLastEventStartIndex = 0;
                        m_iLastEventCount = 0;
                        return false;
                    }

                    // The fixed element's offset is the template's laid-out position plus index *
                    // (standard size + spacing), converted into scroll-group space. Later layout
                    // passes hold that item in place using this offset.
                    Vector2 pos = m_DynamicChildren[0].LayoutedRect.Min;
                    if(Orientation == Orientation.Horizontal)
                    {
                        pos.X += (m_fElementStandardSize +
                                  Layouter.ConvertHorizontal(Spacing))
                                 * m_iFixedElementIndex;
                        pos = TransformToScrollGroup(m_DynamicChildren[0], pos);
                        m_fFixedElementOffset = pos.X;
                    }
                    else
                    {
                        pos.Y += (m_fElementStandardSize +
                                  Layouter.ConvertVertical(Spacing))
                                 * m_iFixedElementIndex;
                        pos = TransformToScrollGroup(m_DynamicChildren[0], pos);
                        m_fFixedElementOffset = pos.Y;
                    }

                    // The template is drawn at that item's position for this frame, then a real
                    // node for it is added. Only the template remains when GetItemFromPool runs,
                    // so the translation comes from the fixed-offset branch of
                    // GetVirtualItemTranslation.
                    DrawVirtualItem(m_iFixedElementIndex, ref nodeToScreenMatrixLocal, ref resultColor,
                        ref resultColorAdditive, ref nodeToClipMatrixLocal, ref _clipMatrix, ref _clipRect,
                        _context);
                    m_DynamicChildren.Add(GetItemFromPool(m_iFixedElementIndex));
                    bChildChanged = true;
                    m_iFirstChildIndex = m_iFixedElementIndex;

                    // The new item counts as both first and last visible for the append loops
                    // below.
                    iFirstVisibleItem = 0;
                    iLastVisibleItem = 0;
                }
            }
            else
            {
                // Delete invisible bottom
                while(m_DynamicChildren.Count - iLastVisibleItem - 2 > LookAheadItemCount)
                {
                    // Items after the last visible one number (Count - 2) - iLastVisibleItem, and
                    // they are pooled from the end until that equals LookAheadItemCount. With six
                    // slots, last visible 1 and look-ahead 1, three items follow, so two are
                    // removed.
                    m_ItemReferencePool.Add(m_DynamicChildren[m_DynamicChildren.Count - 1]);
                    m_DynamicChildren.RemoveAt(m_DynamicChildren.Count - 1);
                    bChildChanged = true;
                }
                // Delete invisible top
                while(iFirstVisibleItem > LookAheadItemCount)
                {
                    // Items before the first visible one are pooled from the front down to
                    // LookAheadItemCount. The visible indices shift down and m_iFirstChildIndex
                    // up, so every slot keeps its virtual index.
                    m_ItemReferencePool.Add(m_DynamicChildren[1]);
                    m_DynamicChildren.RemoveAt(1);
                    bChildChanged = true;
                    iFirstVisibleItem--;
                    iLastVisibleItem--;
                    m_iFirstChildIndex++;
                }

                // compare visible element with last known fixed element
                if(m_ParentScrollGroup != null && iFirstVisibleItem + m_iFirstChildIndex != m_iFixedElementIndex) 
                {
                    // elements differ
                    m_iFixedElementIndex = iFirstVisibleItem + m_iFirstChildIndex;
                    // The first visible item becomes the new fixed element. Its laid-out position
                    // in scroll-group space is the offset that layout will keep stable.
                    Vector2 pos = TransformToScrollGroup(m_DynamicChildren[iFirstVisibleItem+1], 
                        m_DynamicChildren[iFirstVisibleItem + 1].LayoutedRect.Min);
                    m_fFixedElementOffset = Orientation == Orientation.Horizontal ? pos.X : pos.Y;
                }
            }

            // append container top down
            while(m_DynamicChildren.Count - iLastVisibleItem - 2 < LookAheadItemCount)
            {
                // check if virtual item is visible and save data
                if(m_iFirstChildIndex + m_DynamicChildren.Count <= ItemCount)
                {
                    // The next index after the window is m_iFirstChildIndex + Count - 1, and it
                    // exists while m_iFirstChildIndex + Count <= ItemCount. The template first
                    // draws in its place. If that draw is visible, iLastVisibleItem becomes the
                    // slot index the new node will take, which keeps the loop going until
                    // LookAheadItemCount items follow it.
                    if(DrawVirtualItem(m_iFirstChildIndex + m_DynamicChildren.Count - 1, ref nodeToScreenMatrixLocal,
                        ref resultColor, ref resultColorAdditive, ref nodeToClipMatrixLocal, ref _clipMatrix,
                        ref _clipRect, _context))
                    {
                        iLastVisibleItem = m_DynamicChildren.Count - 1;
                    }

                    // GetItemFromPool runs before Add, so GetVirtualItemTranslation still sees the
                    // old last slot and places the item one step after it.
                    m_DynamicChildren.Add(GetItemFromPool(m_iFirstChildIndex + m_DynamicChildren.Count - 1));
                    bChildChanged = true;
                }
                else
                {
                    break;
                }
            }
            // append container from bottom up
            while(iFirstVisibleItem < LookAheadItemCount)
            {
                // check if virtual item is visible and save data
                if(m_iFirstChildIndex > 0)
                {
                    // Prepends item m_iFirstChildIndex - 1 while fewer than LookAheadItemCount
                    // items precede the first visible one. A visible template draw makes the new
                    // item the first visible (0); otherwise the old first visible moves one slot
                    // down. The last visible moves one slot in both cases.
                    if(DrawVirtualItem(m_iFirstChildIndex - 1, ref nodeToScreenMatrixLocal,
                        ref resultColor, ref resultColorAdditive, ref nodeToClipMatrixLocal, ref _clipMatrix,
                        ref _clipRect, _context))
                    {
                        iFirstVisibleItem = 0;
                    }
                    else
                    {
                        iFirstVisibleItem++;
                    }
                    iLastVisibleItem++;

                    // The pool call computes the translation with the old m_iFirstChildIndex (iPos
                    // -1), one step before slot 1, and the index is decremented only after the
                    // insert.
                    m_DynamicChildren.Insert(1, GetItemFromPool(m_iFirstChildIndex - 1));
                    bChildChanged = true;
                    m_iFirstChildIndex--;
                }
                else
                {
                    break;
                }
            }

            // Children is reassigned only on a change. A pending ScrollToItem request waits for
            // the first frame in which the window did not change, then runs once and is cleared.
            if(bChildChanged)
            {
                Children = m_DynamicChildren.ToArray();
            }
            else if(m_iScrollToItem >= 0)
            {
                ScrollToItem(m_iScrollToItem);
                m_iScrollToItem = -1;
            }

            // fire down event if items on top or bottom have changed
            if(m_iLastEventStartIndex > m_iFirstChildIndex
               || m_iLastEventStartIndex + m_iLastEventCount < m_iFirstChildIndex + m_DynamicChildren.Count - 1)
            {
                // Fires only when the realized range reaches before or past the last reported one;
                // a pure shrink does not fire. Example: last reported start 5 with count 5 (items
                // 5..9), now 4..8, fires because 5 > 4.
                var eventData = new ListBoxVisibleItemsEventData
                {
                    StartIndex = m_iFirstChildIndex,
                    Count = m_DynamicChildren.Count - 1
                };
                NuiManager.Instance.FireEvent(this, EventType.VisibleItemsChanged, EventPropagation.Bubble, eventData);
            }
            // The reported range is updated on every frame that gets here, even without firing, so
            // a later shrink followed by regrowth is reported again.
            m_iLastEventStartIndex = m_iFirstChildIndex;
            m_iLastEventCount = m_DynamicChildren.Count - 1;

            return true;
        }

        /// <summary>
        /// Sets item data and takes elements of the pool if available
        /// </summary>
        /// <param name="_iItemIndex"></param>
        /// <returns></returns>
        private Node GetItemFromPool(int _iItemIndex)
        {
            // This code changes a pooled node's data only through the default item data. A new
            // node is a ReferenceClone of the template and is initialized once.
            Node newItem;
            if(m_ItemReferencePool.Count > 0)
            {
                newItem = m_ItemReferencePool[m_ItemReferencePool.Count - 1];
                m_ItemReferencePool.RemoveAt(m_ItemReferencePool.Count - 1);
                newItem.Name = string.Format("Item{0}", _iItemIndex);
                if(m_DefaultItemData != null)
                {
                    SetItemData(newItem, m_DefaultItemData);
                }
            }
            else
            {
                newItem = m_DynamicChildren[0].ReferenceClone();
                newItem.Name = string.Format("Item{0}", _iItemIndex);
                newItem.Initialize();
            }
            // The translation is computed from the realized items as they are before the caller
            // inserts the new node, and the node is parented to this box.
            newItem.Translation = GetVirtualItemTranslation(_iItemIndex);
            newItem.Parent = this;
            return newItem;
        }

        /// <summary>
        /// Each key names nodes inside _node, looked up through NuiManager.GetNodesNoCache, and
        /// every matching node receives that key's data.
        /// </summary>
        private void SetItemData(Node _node, Dictionary<string, NodeData> _ItemData)
        {
            foreach(KeyValuePair<string, NodeData> data in _ItemData)
            {
                List<Node> nodes = NuiManager.GetNodesNoCache(_node, data.Key);
                foreach(Node node in nodes)
                {
                    node.SetData(data.Value);
                }
            }
        }

        /// <summary>
        /// Calculate offset of an element by index
        /// </summary>
        /// <param name="_iItemIndex"></param>
        /// <returns></returns>
        private Vector2 GetVirtualItemTranslation(int _iItemIndex)
        {
            // calc pos
            int iPos = _iItemIndex - m_iFirstChildIndex;
            // An index inside the realized window returns that item's current translation.
            if(iPos >= 0 && iPos < m_DynamicChildren.Count - 1)
            {
                return m_DynamicChildren[iPos + 1].Translation;
            }

            // The step between neighbouring items is standard size plus spacing, negated for
            // reverse order.
            float size = m_fElementStandardSize;
            size += (Orientation == Orientation.Horizontal)
                ? Layouter.ConvertHorizontal(Spacing)
                : Layouter.ConvertVertical(Spacing);
            if(ReverseOrder.Value)
            {
                size = -size;
            }
            // With only the template, the position is the template translation, plus the fixed
            // offset, plus the distance from the fixed index. Fixed index 5, offset 120 and step
            // 50 place item 7 at +220.
            if(m_DynamicChildren.Count <= 1)
            {
                // Item count down, but fixed element index is still on top => move backwards
                Vector2 pos = m_DynamicChildren[0].Translation;
                float addPos = m_fFixedElementOffset + (_iItemIndex - m_iFixedElementIndex) * size;
                if(Orientation == Orientation.Horizontal)
                {
                    pos.X += addPos;
                }
                else
                {
                    pos.Y += addPos;
                }
                return pos;
            }

            if(iPos < 0)
            {
                // Before the window, the position steps back from slot 1: iPos -2 lands two steps
                // before the first realized item.
                Vector2 pos = m_DynamicChildren[1].Translation;
                float addPos = iPos * size;
                if(Orientation == Orientation.Horizontal)
                {
                    pos.X += addPos;
                }
                else
                {
                    pos.Y += addPos;
                }
                return pos;
            }
            else
            {
                Vector2 pos = m_DynamicChildren[m_DynamicChildren.Count - 1].Translation;
                // After the window, the last slot has iPos Count - 2, so with four slots iPos 4
                // lands two steps past it.
                float addPos = (iPos - m_DynamicChildren.Count + 2) * size;
                if(Orientation == Orientation.Horizontal)
                {
                    pos.X += addPos;
                }
                else
                {
                    pos.Y += addPos;
                }
                return pos;
            }
        }

        /// <summary>
        /// Sets absolute position for draw, uses child 0 to draw, 
        /// because data is set on demand.
        /// </summary>
        /// <param name="_iItemIndex"></param>
        /// <param name="_nodeToScreenMatrixParent"></param>
        /// <param name="_color"></param>
        /// <param name="_colorAdditive"></param>
        /// <param name="_nodeToClipMatrixParent"></param>
        /// <param name="_clipMatrix"></param>
        /// <param name="_clipRect"></param>
        /// <param name="_context"></param>
        /// <returns></returns>
        private bool DrawVirtualItem(int _iItemIndex, ref Matrix3x2 _nodeToScreenMatrixParent, ref Vector4 _color,
            ref Vector4 _colorAdditive, ref Matrix3x2 _nodeToClipMatrixParent,
            ref Matrix3x2 _clipMatrix, ref BoundingRect _clipRect, IDrawContext _context)
        {
            // save position
            Vector2 pos = m_DynamicChildren[0].Translation;

            // set new position
            m_DynamicChildren[0].Translation = GetVirtualItemTranslation(_iItemIndex);

            // drawing virtual childrenarray
            bool bDrawn = m_DynamicChildren[0].Draw(ref _nodeToScreenMatrixParent, ref _color,
                ref _colorAdditive, ref _nodeToClipMatrixParent,
                ref _clipMatrix, ref _clipRect, _context);

            // restore pos
            m_DynamicChildren[0].Translation = pos;

            // The result is the template's Draw result at the virtual position; Draw treats it as
            // the item's visibility before a real node exists.
            return bDrawn;
        }

        /// <summary>
        /// Calculates raw gesture positions and from this the virtual item to return
        /// </summary>
        /// <param name="_nodeToClipMatrix"></param>
        /// <param name="_clipRect"></param>
        /// <returns></returns>
        private int GetVisibleItem(Matrix3x2 _nodeToClipMatrix, BoundingRect _clipRect)
        {
            // The total extent along the scroll axis is ItemCount * standard size plus the spacing
            // between items; a zero or negative extent returns -1.
            float min = 0;
            float max = ItemCount * m_fElementStandardSize;
            float spacing = (Orientation == Orientation.Horizontal)
                ? Layouter.ConvertHorizontal(Spacing)
                : Layouter.ConvertVertical(Spacing);
            if(ItemCount > 1)
            {
                max += spacing * (ItemCount - 1);
            }
            if(ItemCount <= 0 || max - min <= 0)
            {
                return -1;
            }

            // The clip rect's four corners are moved into local space through the inverted
            // node-to-clip matrix and boxed. The box starts inverted (MaxValue to MinValue) so the
            // first point sets both bounds.
            BoundingRect localClip = new BoundingRect(Vector2.MaxValue, Vector2.MinValue);
            Matrix3x2 nodeToClipMatrixInverse = Matrix3x2.Invert(_nodeToClipMatrix);
            localClip.AddPoint(Matrix3x2.TransformPoint(nodeToClipMatrixInverse, _clipRect.TopLeft));
            localClip.AddPoint(Matrix3x2.TransformPoint(nodeToClipMatrixInverse, _clipRect.TopRight));
            localClip.AddPoint(Matrix3x2.TransformPoint(nodeToClipMatrixInverse, _clipRect.BottomLeft));
            localClip.AddPoint(Matrix3x2.TransformPoint(nodeToClipMatrixInverse, _clipRect.BottomRight));

            float fCenter = Orientation == Orientation.Horizontal
                ? localClip.Center.X : localClip.Center.Y;
            // The clip center is mapped proportionally onto the item range. ItemCount 10, standard
            // 40 and spacing 10 give an extent of 490, so a center at 250 yields item 5. Reverse
            // order flips the index, and the result is clamped to 0..ItemCount-1.
            int iCenterItem = (int)(((fCenter - min) / (max - min)) * ItemCount);
            if(ReverseOrder.Value)
            {
                iCenterItem = ItemCount - iCenterItem - 1;
            }
            return System.Math.Max(System.Math.Min(iCenterItem, ItemCount - 1), 0);
        }

        #endregion

        #region Serialization

        protected override void Deserialize(BinaryReader reader)
        {
            // Reads in a fixed order that must match the stored stream. The order is: base data
            // without children, one Int32 that is read and discarded, the item reference, counts,
            // orientation, reverse flag, scroll group name, and spacing as a value plus a unit
            // byte.
            DeserializeWithoutChildren(reader);
            reader.ReadInt32();

            ItemNodeRef.Deserialize(reader);

            ItemCount = reader.ReadInt32();
            LookAheadItemCount = reader.ReadInt32();
            // The field is set directly, so no UpdateData reset happens while reading.
            orientation = (Orientation)reader.ReadInt32();
            ReverseOrder.Deserialize(reader);
            ParentScrollGroup = reader.ReadString();

            Spacing = new Measure
            {
                Count = reader.ReadSingle(),
                Unit = (Unit)reader.ReadByte()
            };
        }

        #endregion

        #region Theme Handling

        public override void ThemeUpdate()
        {
            // Refreshes the item reference, or rebuilds the template directly when there is none,
            // before the base theme update runs.
            if(ItemNodeRef != null)
            {
                ItemNodeRef.Update(false);
            }
            else
            {
                UpdateData();
            }

            base.ThemeUpdate();

            // HACK: Apply grows to virtual item container
            if(Children.Length >= 1)
            {
                // Slot 0 is the Reference built by UpdateData. It takes its first child's grow
                // flags, so the template container grows like its themed content, which in turn
                // affects the standard size taken during measurement.
                var virtualContainer = (Reference)Children[0];
                if(virtualContainer.Children.Length > 0)
                {
                    virtualContainer.GrowHorizontal = virtualContainer.Children[0].GrowHorizontal;
                    virtualContainer.GrowVertical = virtualContainer.Children[0].GrowVertical;
                }
                InvalidateLayout(true, true);
            }
        }

        /// <summary>
        /// Creates a clean item and hooks it to the reference node
        /// </summary>
        public void UpdateData()
        {
            // Drops the realized window and the pool without reusing them and resets every index
            // and offset, leaving one new template as the only child.
            m_DynamicChildren = new List<Node>(1);
            m_ItemReferencePool.Clear();
            m_iLastEventStartIndex = 0;
            m_iLastEventCount = 0;
            m_iFirstChildIndex = 0;
            m_fFixedElementOffset = 0f;
            m_iFixedElementIndex = 0;

            var itemNode = new Reference();
            itemNode.Name = "DefaultItem";
            itemNode.Layouter = Stack.s_Default;

            // The template follows the item theme reference by lookup name and uses the default
            // stack layouter.
            itemNode.NodeRef.SetLookupNameSilent(ItemNodeRef.LookupName);
            itemNode.Initialize();
            itemNode.Parent = this;

            m_DynamicChildren.Add(itemNode);
            Children = m_DynamicChildren.ToArray();

            // An empty or whitespace ParentScrollGroup looks for a ScrollGroup parent without a
            // name filter; otherwise the name is passed to the lookup. With no result, every
            // scroll-offset adjustment in this class is skipped.
            if(string.IsNullOrWhiteSpace(ParentScrollGroup))
            {
                m_ParentScrollGroup = NuiManager.GetParent<ScrollGroup>(this);
            }
            else
            {
                m_ParentScrollGroup = NuiManager.GetParent<ScrollGroup>(this, ParentScrollGroup);
            }

            InvalidateLayout(true, true);
        }

        #endregion

        #region SetData

        public override void SetData(NodeData nodeData)
        {
            base.SetData(nodeData);

            foreach(var attr in nodeData.Data)
            {
                switch(attr.Key)
                {
                case "Tag":
                    m_sTag = GetNodeData<string>(attr.Value);
                    break;

                case "ItemCount":
                    ItemCount = GetNodeData<int>(attr.Value);
                    break;

                case "Items":
                    // Items maps an item index to data keyed by node name. A negative index sets
                    // the default data, applied to the template now and to pooled nodes later.
                    // Other indices apply only if that item is currently realized, and data for
                    // any other item is not kept.
                    var itemSets = GetNodeData<Dictionary<int, Dictionary<string, NodeData>>>(attr.Value);

                    // ReSharper disable once ForeachCanBePartlyConvertedToQueryUsingAnotherGetEnumerator
                    foreach(KeyValuePair<int, Dictionary<string, NodeData>> itemSet in itemSets)
                    {
                        if(itemSet.Key < 0)
                        {
                            // index == -1 frame item
                            m_DefaultItemData = itemSet.Value;
                            SetItemData(m_DynamicChildren[0], m_DefaultItemData);
                            continue;
                        }
                        int iRelPos = itemSet.Key - m_iFirstChildIndex;
                        if(iRelPos >= 0 && iRelPos < m_DynamicChildren.Count - 1)
                        {
                            SetItemData(m_DynamicChildren[iRelPos + 1], itemSet.Value);
                        }
                    }
                    break;

                case "ScrollToItem":
                    // The request is stored as well as applied now, because Draw repeats it once
                    // the realized window has settled.
                    m_iScrollToItem = GetNodeData<int>(attr.Value);
                    ScrollToItem(m_iScrollToItem);
                    break;
                }
            }
        }

        /// <summary>
        /// Adjusts scroll offset to position item in viewport center
        /// </summary>
        /// <param name="_iItemIndex"></param>
        public void ScrollToItem(int _iItemIndex)
        {
            // Moves the template to the item's virtual translation just long enough to read its
            // layout center in scroll-group space, then puts it back.
            if(m_ParentScrollGroup != null)
            {
                Vector2 translation = m_DynamicChildren[0].Translation;
                m_DynamicChildren[0].Translation = GetVirtualItemTranslation(_iItemIndex);
                Vector2 virtItemPos = TransformToScrollGroup(
                    m_DynamicChildren[0], m_DynamicChildren[0].LayoutedRect.Center);
                m_DynamicChildren[0].Translation = translation;

                // The offset centers the item in the scroll group's viewport: an item center at
                // 900 with a 400-high viewport gives 700, which is then clamped into
                // OffsetMin..OffsetMax.
                float newOffset = Orientation == Orientation.Horizontal
                ? virtItemPos.X - (m_ParentScrollGroup.LayoutedRect.Width * 0.5f)
                : virtItemPos.Y - (m_ParentScrollGroup.LayoutedRect.Height * 0.5f);

                if(newOffset > m_ParentScrollGroup.OffsetMax)
                {
                    newOffset = m_ParentScrollGroup.OffsetMax;
                }
                if(newOffset < m_ParentScrollGroup.OffsetMin)
                {
                    newOffset = m_ParentScrollGroup.OffsetMin;
                }
                m_ParentScrollGroup.ReleaseHomeEnd();
                m_ParentScrollGroup.ScrollToOffset(newOffset);
            }
        }

        #endregion

        #region Copy

        protected void CopyFields(VirtualListBox target)
        {
            // Copies configuration only; the setters run their side effects on the target, and no
            // realized items are carried over.
            base.CopyFields(target);
            target.ItemCount = ItemCount;
            target.LookAheadItemCount = LookAheadItemCount;
            target.Orientation = Orientation;
            target.ParentScrollGroup = ParentScrollGroup;
            target.Spacing = Spacing;
        }

        public override Node ShallowCopy()
        {
            var target = new VirtualListBox();
            CopyFields(target);
            return target;
        }

        public override Node DeepCopy()
        {
            // The copy's handler is detached from the item reference that base.DeepCopy produced
            // and attached to a deep copy of this one. The copy therefore rebuilds on updates of
            // its own reference.
            var target = (VirtualListBox)base.DeepCopy();
            target.ItemNodeRef.OnUpdate -= target.NodeRef_OnUpdate;
            target.ItemNodeRef = ItemNodeRef.DeepCopy();
            target.ItemNodeRef.OnUpdate += target.NodeRef_OnUpdate;
            target.ItemNodeRef.Owner = target;
            target.ReverseOrder = ReverseOrder.DeepCopy();
            target.ReverseOrder.Owner = target;
            // A fresh pool and UpdateData give the copy its own template and empty virtual state.
            target.m_ItemReferencePool = new List<Node>();
            target.UpdateData();
            return target;
        }

        public override void CloneConstructor()
        {
            base.CloneConstructor();
            // This instance gets its own ReferenceClone of the item reference, with its own
            // handler and owner, and a new pool list.
            ItemNodeRef = ItemNodeRef.ReferenceClone();
            ItemNodeRef.OnUpdate += NodeRef_OnUpdate;
            ItemNodeRef.Owner = this;
            m_ItemReferencePool = new List<Node>();
        }

        #endregion

        #region Properties

        public Orientation Orientation
        {
            get { return orientation; }
            set
            {
                // Changing orientation rebuilds the template and resets all virtual state through
                // UpdateData, because the standard size and the offsets are tied to one axis.
                if(orientation != value)
                {
                    orientation = value;
                    UpdateData();
                }
            }
        }

        public ThemeReferenceFlag ReverseOrder { get; set; }

        public Measure Spacing
        {
            get { return m_Spacing; }
            set
            {
                // Only a real change invalidates layout; spacing feeds measurement, slot positions
                // and the index mapping.
                if(m_Spacing != value)
                {
                    m_Spacing = value;
                    InvalidateLayout(true, true);
                }
            }
        }

        /// <summary>
        /// Name of the ScrollGroup to bind to; it is resolved in UpdateData, so a change takes
        /// effect on the next rebuild.
        /// </summary>
        public string ParentScrollGroup { get; set; }

        #endregion

        #region Dispose

        public override void Dispose()
        {
            base.Dispose();

            // Detaches the handler so the item reference no longer calls UpdateData on this box
            // after disposal.
            ItemNodeRef.OnUpdate -= NodeRef_OnUpdate;
        }

        #endregion

    }
}
