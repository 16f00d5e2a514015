/*
 * Scrollable control group that shifts its visible children along one axis (horizontal or
 * vertical) by a scroll offset and feeds that offset to an optional peer Slider used as a scroll
 * bar. Pointer and touch events are turned into coordinates on the scroll axis and passed to a
 * ScrollDragHelper, which is also advanced on every frame tick. LayoutUpdate measures the
 * children's extent, which sets OffsetMin and OffsetMax and the overscroll rule. Drawing, hit
 * testing and event handling all apply the same -OffsetDraw translation along the scroll axis, so
 * they must stay consistent when any one of them changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyraLin.Math;
using Magma.Shared.Attributes;
using Magma.NUI.Events;
using Magma.NUI.Layout;
using Magma.NUI.Theme;
using Magma.NUI.Helpers;
using System.IO;

namespace Magma.NUI
{
	[Toolbox("pack://application:,,,/Magma.NUI;component/Images/ScrollGroup.png","ScrollGroup","NUI")]
	public class ScrollGroup : ControlGroup, IScrollDragBody
	{
        #region ENUMS
        /// <summary>
        /// Chooses when the drag helper may overscroll; applied in LayoutUpdate, where Always
        /// leaves it allowed and the other two values can turn it off.
        /// </summary>
        public enum EOverscrollBehavior
        {
            Always,
            WhenScrollPossible,
            Never,
        };

        /// <summary>
        /// Chooses when UpdateScrollBar enables the peer scroll bar; Never leaves it disabled at
        /// all times.
        /// </summary>
        public enum EScrollBarShowBehavior
        {
            Never,
            WhenScrolling,
            WhenScrollPossible,
            Always,
        };
        #endregion
    
        #region FIELDS
		private Orientation orientation;
		private Vector2 m_StartDragPosition;
        private ScrollDragHelper scrollDragHelper;
		private bool dragging;
		/// <summary>
		/// m_fOffsetStart and m_fOffsetEnd hold the children's extent along the scroll axis, taken
		/// from their margin-adjusted transformed rects in LayoutUpdate. m_fOffsetDraw is the base
		/// subtracted from Offset to give OffsetDraw.
		/// </summary>
		private float m_fOffset, m_fOffsetStart, m_fOffsetEnd, m_fOffsetDraw;
        private string m_sPeerScrollBarName;
        private Slider m_PeerScrollBar;
        /// <summary>
        /// Set once the peer lookup has run, even if nothing was found, so GetPeerScrollBar
        /// searches only once until the name changes or the group is initialized or cloned again.
        /// </summary>
        private bool m_bPeerScrollBarInitialized;
        private EOverscrollBehavior m_eOverscrollBehavior;
        private EScrollBarShowBehavior m_eScrollBarShowBehavior;
		#endregion

		#region CONSTRUCTORS
        
        public ScrollGroup()
		{
            Type = NodeType.ScrollGroup;

            // Subscribed here and again in CloneConstructor; Dispose removes the handler so the
            // manager's event does not keep a disposed group alive.
            NuiManager.Instance.OnFrameTick += Instance_OnFrameTick;
            
			PeerScrollBar = string.Empty;
            scrollDragHelper = new ScrollDragHelper(this);
            ReverseHome = new ThemeReferenceFlag();
            ClipToBounds = true;
		}

        /// <summary>
        /// Restores the ReverseHome start position and clears the cached peer scroll bar so it is
        /// looked up again against the current tree.
        /// </summary>
        protected override void InternalInitialize()
		{
			base.InternalInitialize();
			if(NuiManager.s_eMode == NuiManager.EMode.Tool)
            {
                ReverseHome.Owner = this;
            }
            if(ReverseHome.Value)
            {
                // With ReverseHome set, the home position is the helper's end, so the group starts
                // there (Home() makes the same swap).
                scrollDragHelper.End();
            }

            m_bPeerScrollBarInitialized = false;
            m_PeerScrollBar = null;
		}
        #endregion
        #region METHODS

        /// <summary>
        /// Advances the drag helper once per frame. When an automated move finishes during this
        /// tick, the scroll bar is refreshed once, which matters for the WhenScrolling show mode
        /// that only shows the bar while moving.
        /// </summary>
        void Instance_OnFrameTick(object sender, EventArgs e)
        {
            bool wasAtomatedMove = scrollDragHelper.CameraAutoMove;
            scrollDragHelper.Update();
            if (wasAtomatedMove && !scrollDragHelper.CameraAutoMove)
            {
                UpdateScrollBar();
            }
        }

		/// <summary>
		/// Turns pointer and touch events into drag-helper calls along the scroll axis. Each point
		/// is mapped into node space and shifted by -OffsetDraw on that axis. The base handler
		/// always runs afterwards, and the event counts as handled if either this code or the base
		/// handled it.
		/// </summary>
		internal override bool HandleEvent(EventProperties eventProperties)
		{
            bool handled = false;

            Vector2 offset;
            if (Orientation == Orientation.Horizontal)
            {
                offset = new Vector2(-OffsetDraw, 0f);
            }
            else
            {
                offset = new Vector2(0f, -OffsetDraw);
            }

            switch (eventProperties.EventType)
            {
                case EventType.MouseButtonDown:
                case EventType.TouchStart:
                    // A press during an automated move stops that move and starts a new drag at
                    // the pressed point: the helper is put down, lifted and put down again at the
                    // same coordinate.
                    if (scrollDragHelper.CameraAutoMove)
                    {
                        Vector2 mousePoint = new Vector2(((MouseEventData)eventProperties.Data).X, ((MouseEventData)eventProperties.Data).Y);
                        Vector2 transformedPoint = (Matrix3x2.TransformPoint(GetScreenToNodeMatrixAnimated(), mousePoint) + offset);

                        BeginDrag(transformedPoint);
                        EndDrag();
                        BeginDrag(transformedPoint);

                        handled = true;
                    }
                    break;

                case EventType.MouseMove:
                case EventType.TouchMove:
                    // Moves are only forwarded while a drag is active; without one they fall
                    // through to the base handler.
                    if (dragging)
                    {
                        Vector2 mousePoint = new Vector2(((MouseEventData)eventProperties.Data).X, ((MouseEventData)eventProperties.Data).Y);
                        Vector2 transformedPoint = (Matrix3x2.TransformPoint(GetScreenToNodeMatrixAnimated(), mousePoint) + offset);

                        if (Orientation == Orientation.Horizontal)
                        {
                            scrollDragHelper.Move(transformedPoint.X);
                        }
                        else
                        {
                            scrollDragHelper.Move(transformedPoint.Y);
                        }

                        handled = true;
                    }
                    break;

                case EventType.BeginDrag:
                    // Records where a potential drag starts; the real drag begins only in the
                    // Dragged case, once the pointer has moved far enough.
                    if (!dragging)
                    {
                        Vector2 mousePoint = new Vector2(((MouseEventData)eventProperties.Data).X, ((MouseEventData)eventProperties.Data).Y);
                        Vector2 transformedPoint = (Matrix3x2.TransformPoint(GetScreenToNodeMatrixAnimated(), mousePoint) + offset);
                        m_StartDragPosition = transformedPoint;
                    }
                    handled = true;
                    break;

                case EventType.Dragged:
                    if (!dragging)
                    {
                        Vector2 mousePoint = new Vector2(((MouseEventData)eventProperties.Data).X, ((MouseEventData)eventProperties.Data).Y);
                        Vector2 transformedPoint = (Matrix3x2.TransformPoint(GetScreenToNodeMatrixAnimated(), mousePoint) + offset);
                        
                        // The axis delta is divided by the point-to-pixel factor for the current
                        // DPI, so the threshold below does not depend on screen density. Example:
                        // factor 2 and a 14-unit delta give 7, and 49 > 40 starts the drag; a
                        // 12-unit delta gives 6, and 36 does not.
                        float distance = 0f;
                        if (Orientation == Orientation.Horizontal)
                        {
                            distance = ((m_StartDragPosition.X - transformedPoint.X) / Layouter.GetPointToPixelFactor(NuiManager.Instance.HorizontalDPI));
                        }
                        else
                        {
                            distance = ((m_StartDragPosition.Y - transformedPoint.Y) / Layouter.GetPointToPixelFactor(NuiManager.Instance.VerticalDPI));
                        }
                        
                        // only when real change we take the point
                        if (distance * distance > 40f)
                        {
                            BeginDrag(transformedPoint);
                        }
                    }
                    handled = true;
                    break;

                case EventType.MouseButtonUp:
                case EventType.TouchEnd:
                case EventType.EndDrag:
                    // Only the group holding the mouse capture finishes a drag: it sends the final
                    // position to the helper and then releases the capture.
                    if (NuiManager.Instance.MouseCaptureControlGroup == this)
                    {
                        Vector2 mousePoint = new Vector2(((MouseEventData)eventProperties.Data).X, ((MouseEventData)eventProperties.Data).Y);
                        Vector2 transformedPoint = (Matrix3x2.TransformPoint(GetScreenToNodeMatrixAnimated(), mousePoint) + offset);

                        if (Orientation == Orientation.Horizontal)
                        {
                            scrollDragHelper.Move(transformedPoint.X);
                        }
                        else
                        {
                            scrollDragHelper.Move(transformedPoint.Y);
                        }

                        NuiManager.Instance.MouseCaptureControlGroup = null;
                        handled = true;
                    }
                    break;

                case EventType.MouseButtonClick:
                    break;

                case EventType.MouseButtonDoubleClick:
                    break;

                case EventType.TouchCancel:
                    break;

                case EventType.TouchLeave_Unused:
                    break;

                default:
                    break;
            }

			if(base.HandleEvent(eventProperties))
			{
				return true;
			}

			return handled;
		}

		/// <summary>
		/// Starts a drag at the given point and takes the mouse capture. When overscroll is off and
		/// the content fits (OffsetMax - OffsetMin &lt;= 0), it returns without capturing, so a
		/// group with nothing to scroll never claims the pointer.
		/// </summary>
		private void BeginDrag(Vector2 transformedPoint)
		{
            if (!scrollDragHelper.AllowOverscroll)
            {
                if (OffsetMax - OffsetMin <= 0f)
                {
                    return;
                }
            }
			this.dragging = true;
			NuiManager.Instance.MouseCaptureControlGroup = this;
			if(Orientation == Orientation.Horizontal)
			{
                scrollDragHelper.Down(transformedPoint.X);
			}
			else
			{
                scrollDragHelper.Down(transformedPoint.Y);
			}

            UpdateScrollBar();
		}

		/// <summary>
		/// Releases the helper and clears the dragging flag; it runs from OnLostCapture and in the
		/// restart sequence of HandleEvent.
		/// </summary>
		private void EndDrag()
		{
            scrollDragHelper.Up();
			this.dragging = false;

            UpdateScrollBar();
		}

        /// <summary>
        /// Copies the scroll state to the peer Slider: knob size as a fraction, value and range as
        /// truncated ints, and enabled state from ScrollBarShowBehavior. Returns early when no peer
        /// is found.
        /// </summary>
        private void UpdateScrollBar()
        {
            Slider peerScrollBar = GetPeerScrollBar();
            if (peerScrollBar == null)
            {
                return;
            }

            float extendSize;
            if (Orientation != Orientation.Horizontal)
            {
                BoundingRect layoutRect = LayoutedRect;
                extendSize = layoutRect.Height;
            }
            else
            {
                extendSize = LayoutedRect.Width;
            }
            
            // The knob shrinks by the overscroll distance. Example: view 200, content 0..600,
            // Offset -50 with OffsetMin 0 gives knob 150 and KnobSize 150/600 = 0.25. The branch
            // condition keeps the divisor positive, because either the content range or the view
            // size is greater than zero.
            float knobSize = extendSize;
            if((m_fOffsetEnd - m_fOffsetStart > 0) || (extendSize > 0))
            {
                if(Offset < OffsetMin)
                {
                    knobSize -= OffsetMin - Offset;
                }
                else if(Offset > OffsetMax)
                {
                    knobSize -= Offset - OffsetMax;
                }

                peerScrollBar.KnobSize = knobSize / System.Math.Max(m_fOffsetEnd - m_fOffsetStart, extendSize);
            }
            else
            {
                peerScrollBar.KnobSize = 1;
            }

            peerScrollBar.Value = (int)Offset;
            peerScrollBar.Minimum = (int)OffsetMin;
            peerScrollBar.Maximum = (int)OffsetMax;

            bool bShow = false;
            if (ScrollBarShowBehavior == EScrollBarShowBehavior.Always)
            {
                bShow = true;
            }
            else if (ScrollBarShowBehavior == EScrollBarShowBehavior.WhenScrolling)
            {
                bShow = dragging || scrollDragHelper.CameraAutoMove;
            }
            else if(ScrollBarShowBehavior == EScrollBarShowBehavior.WhenScrollPossible)
            {
                // Shows the bar when there is range to scroll, or while a drag or an automated
                // move is running, even if the range is zero.
                bShow = (OffsetMax - OffsetMin > 0) || dragging || scrollDragHelper.CameraAutoMove;
            }
            peerScrollBar.Enabled = bShow;
        }

        internal override void OnLostCapture()
		{
			base.OnLostCapture();

			this.EndDrag();
		}

		/// <summary>
		/// Prepends the scroll translation to the node transform so that the screen mapping of this
		/// group's content includes the current scroll position.
		/// </summary>
		protected override Matrix3x2 GetNodeToScreenMatrixSelf()
		{
            Matrix3x2 transform;
			if(Orientation == Orientation.Horizontal)
			{
				transform = Matrix3x2.Translation(-OffsetDraw, 0f);
			}
			else
			{
				transform = Matrix3x2.Translation(0f, -OffsetDraw);
			}
            return transform * Node.GetTransformMatrix(Scale, Rotation, Translation);
		}

        /// <summary>
        /// Same as GetNodeToScreenMatrixSelf but built from the animated scale, rotation and
        /// translation.
        /// </summary>
        protected override Matrix3x2 GetNodeToScreenMatrixAnimatedSelf()
		{
            Matrix3x2 transform;
			if(Orientation == Orientation.Horizontal)
			{
				transform = Matrix3x2.Translation(-OffsetDraw, 0f);
			}
			else
			{
				transform = Matrix3x2.Translation(0f, -OffsetDraw);
			}
            return transform * Node.GetTransformMatrix(ScaleAnimated, RotationAnimated, TranslationAnimated);
		}

		/// <summary>
		/// Rejects points outside LayoutedRect. While a drag or an automated move runs, it returns
		/// this group, so children receive no hits. Otherwise it adds the inverse scroll
		/// translation (+OffsetDraw) before testing the children, and falls back to this group when
		/// no child is hit.
		/// </summary>
		internal override Node HitTest(Vector2 _mousePoint, ref Matrix3x2 _screenToNodeMatrixParent)
		{
            Matrix3x2 screenToNodeMatrix;
            if ((m_eNodeFlags & ENodeFlags.IdentityTransformation) != 0)
            {
                screenToNodeMatrix = _screenToNodeMatrixParent;
            }
            else
            {
                screenToNodeMatrix = _screenToNodeMatrixParent * Node.GetTransformMatrixInverse(ScaleAnimated, RotationAnimated, TranslationAnimated);
            }

            Vector2 transformedPointI = Matrix3x2.TransformPoint(screenToNodeMatrix, _mousePoint);
            if (!LayoutedRect.IsPointInsideRect(transformedPointI))
            {
                return null;
            }
            
			if(dragging || scrollDragHelper.CameraAutoMove)
			{
				return this;
			}

			Matrix3x2 transform;

			if(Orientation == Orientation.Horizontal)
			{
				transform = Matrix3x2.Translation(OffsetDraw, 0f);
			}
			else
			{
				transform = Matrix3x2.Translation(0f, OffsetDraw);
			}

			screenToNodeMatrix = screenToNodeMatrix * transform;
            return HitTestInternal(_mousePoint, ref screenToNodeMatrix) ?? this;
		}

		/// <summary>
		/// Reports only the group's own layouted rect, so children scrolled outside it do not widen
		/// the bounds.
		/// </summary>
		public override BoundingRect LayoutComputeBoundingBox()
		{
			return LayoutedRect;
		}

        /// <summary>
        /// Returns false without drawing when ComputeColor rejects the node or when the group's
        /// rect is fully clipped. Otherwise it draws each visible child under the scroll
        /// translation, and narrows the clip to the group's own rect while ClipToBounds is set.
        /// </summary>
        public override bool Draw(ref Matrix3x2 _nodeToScreenMatrixParent, ref Vector4 _color, ref Vector4 _colorAdditive, ref Matrix3x2 _nodeToClipMatrixParent, ref Matrix3x2 _clipMatrix, ref BoundingRect _clipRect, IDrawContext _context)
		{
            Vector4 color;
            Vector4 additiveColor;
            if (ComputeColor(_color, _colorAdditive, out color, out additiveColor))
            {
                Matrix3x2 nodeTransform = Node.GetTransformMatrix(ScaleAnimated, RotationAnimated, TranslationAnimated);
                Matrix3x2 nodeToClipMatrixOurs = nodeTransform * _nodeToClipMatrixParent;
                if (IsRectClipped(nodeToClipMatrixOurs, LayoutedRect, _clipRect))
                {
                    return false;
                }

                Matrix3x2 nodeToScreenMatrixOurs = nodeTransform * _nodeToScreenMatrixParent;

                BoundingRect childClipRect;
                Matrix3x2 childClipMatrix;
                if (ClipToBounds)
                {
                    // store new clip rect
                    childClipRect = LayoutedRect;
                    childClipMatrix = nodeToScreenMatrixOurs;

                    // set new clip rect
                    _context.SetClipRect(nodeToScreenMatrixOurs, LayoutedRect);
                }
                else
                {
                    childClipRect = _clipRect;
                    childClipMatrix = _clipMatrix;
                }

                Matrix3x2 transform;
                if (Orientation == Orientation.Horizontal)
                {
                    transform = Matrix3x2.Translation(-OffsetDraw, 0f);
                }
                else
                {
                    transform = Matrix3x2.Translation(0f, -OffsetDraw);
                }

                Matrix3x2 childNodeToScreenMatrix = transform * nodeToScreenMatrixOurs;
                
                Matrix3x2 nodeToClipMatrixNextRange;
                if (ClipToBounds)
                {
                    // With the clip reset to this node's rect, children need only the scroll
                    // translation to reach clip space; otherwise they go through the parent clip
                    // mapping as well.
                    nodeToClipMatrixNextRange = transform;
                }
                else
                {
                    nodeToClipMatrixNextRange = transform * nodeToClipMatrixOurs;
                }

                foreach (Node child in VisibleChildren)
                {
                    child.Draw(ref childNodeToScreenMatrix, ref color, ref additiveColor, ref nodeToClipMatrixNextRange, ref childClipMatrix, ref childClipRect, _context);
                }

                // restore old clip rect
                if (ClipToBounds)
                {
                    // Restores the parent's clip so siblings drawn after this group are not
                    // clipped to it.
                    _context.SetClipRect(_clipMatrix, _clipRect);
                }

                return true;
            }
            return false;
		}

		/// <summary>
		/// Zeroes the scroll-axis extent of the layouter's measure, so content length along that
		/// axis does not grow the group; only DesiredWidth or DesiredHeight can size that axis.
		/// Each desired size replaces its axis size and resets that axis before the rect is grown
		/// around the animated pivot.
		/// </summary>
		public override BoundingRect LayoutComputeMeasure()
		{
			if (Layouter == null)
			{
				return base.LayoutComputeMeasure();
			}

			BoundingRect measure = Layouter.Measure(this);

			if (Orientation == Orientation.Horizontal)
			{
				measure.Min.X = 0f;
				measure.Max.X = 0f;
			}
			else
			{
				measure.Min.Y = 0f;
				measure.Max.Y = 0f; 
			}

			float width = measure.Width;
			float height = measure.Height;

			if (DesiredWidth != null)
			{
				width = Layouter.ConvertHorizontal((Measure)DesiredWidth);
				measure.Min.X = 0f;
				measure.Max.X = 0f;
			}

			if (DesiredHeight != null)
			{
				height = Layouter.ConvertVertical((Measure)DesiredHeight);
				measure.Min.Y = 0f;
				measure.Max.Y = 0f;
			}
            Layouter.GrowRectAroundPivot(ref measure, GrowthPivotAnimated, width, height);

			return measure;
		}
		/// <summary>
		/// Skips all work when the layout is clean, this is not a full run, and neither the rect
		/// nor the translation changed. Otherwise it recomputes the content extent, the draw base
		/// and the overscroll rule, then tells the helper that the range changed and refreshes the
		/// scroll bar.
		/// </summary>
		public override void LayoutUpdate(BoundingRect rect, Vector2 translation, bool _bFullRun)
		{
            if (((m_eNodeFlags & ENodeFlags.LayoutDirty) == 0) && !_bFullRun)
            {
                if (rect.Equals(LayoutedRect))
                {
                    if (translation.Equals(Translation))
                    {
                        return;
                    }
                }
            }
			base.LayoutUpdate(rect, translation, _bFullRun);

			m_fOffsetStart = 0f;
			m_fOffsetEnd = 0f;
			// The first visible child seeds both bounds. With no visible children both stay 0, so
			// OffsetMax becomes max(0, -viewSize) = 0.
			bool first = true;
            foreach(Node child in VisibleChildren)
			{
				BoundingRect r = child.LayoutedRect;
                BoundingRect margins = child.GetMargins();
				Layouter.ApplyMargins(ref r, margins);
				BoundingRect br = child.GetBoundingRectTransformed(r, child.Translation);

                if (Orientation == Orientation.Horizontal)
				{
					if(first || m_fOffsetStart > br.Min.X)
					{
						m_fOffsetStart = br.Min.X;
					}

					if(first || m_fOffsetEnd < br.Max.X)
					{
						m_fOffsetEnd = br.Max.X;
					}
				}
				else
				{
					if(first || m_fOffsetStart > br.Min.Y)
					{
						m_fOffsetStart = br.Min.Y;
					}

					if(first || m_fOffsetEnd < br.Max.Y)
					{
						m_fOffsetEnd = br.Max.Y;
					}
				}

				first = false;
			}

            scrollDragHelper.AllowOverscroll = true;
			if(Orientation == Orientation.Horizontal)
			{
                m_fOffsetDraw = LayoutedRect.Min.X;
				if(m_fOffsetEnd - m_fOffsetStart < LayoutedRect.Width)
				{
                    if(OverscrollBehavior == EOverscrollBehavior.WhenScrollPossible)
                    {
                        scrollDragHelper.AllowOverscroll = false;
                    }
                    if(ReverseHome.Value)
					{
						// ReverseHome pushes content that is shorter than the view to the far end.
						// Example: Min 0, view 200, content 0..150 gives base 50; at Offset 0,
						// OffsetDraw is -50, so the content is drawn at 50..200.
						m_fOffsetDraw += LayoutedRect.Width - m_fOffsetEnd + m_fOffsetStart;
					}
				}
			}
			else
			{
                m_fOffsetDraw = LayoutedRect.Min.Y;
				if(m_fOffsetEnd - m_fOffsetStart < LayoutedRect.Height)
				{
                    if(OverscrollBehavior == EOverscrollBehavior.WhenScrollPossible)
                    {
                        scrollDragHelper.AllowOverscroll = false;
                    }
                    if(ReverseHome.Value)
					{
						m_fOffsetDraw += LayoutedRect.Height - m_fOffsetEnd + m_fOffsetStart;
					}
				}
			}
            // Never overrides the WhenScrollPossible result above, so overscroll ends up disabled
            // whatever the content size.
            if (OverscrollBehavior == EOverscrollBehavior.Never)
            {
                scrollDragHelper.AllowOverscroll = false;
            }
		    scrollDragHelper.OnRangeChanged();
            UpdateScrollBar();
		}

		/// <summary>
		/// Applies runtime data keys. A negative ScrollToBound goes Home and zero or above goes
		/// End. ReverseHome replaces the flag with a new object holding the given value and
		/// invalidates the layout.
		/// </summary>
		public override void SetData(NodeData nodeData)
		{ 
			base.SetData(nodeData);
            foreach (var d in nodeData.Data)
            {
                string _szName = d.Key;
                switch (_szName)
                {
                    case "ScrollToBound":
                        {
                            int _iValue = GetNodeData<int>(d.Value);
                            if (_iValue < 0)
                                this.Home();
                            else
                                this.End();
                        }
                        break;
                    case "ReverseHome":
                        {
                            this.ReverseHome = new ThemeReferenceFlag();
                            this.ReverseHome.Value = GetNodeData<bool>(d.Value);
                            this.InvalidateLayout(false, true);
                        }
                        break;
                }
            }
		}

        /// <summary>
        /// Reads in the fixed order the stream was written: format version, orientation,
        /// ReverseHome, overscroll mode, scroll-bar mode, peer name. ClipToBounds is stored only
        /// for versions up to 17; later streams keep the value set in the constructor.
        /// </summary>
        protected override void Deserialize(BinaryReader reader)
        {
            base.Deserialize(reader);
            int _iVersion = reader.ReadInt32();
            this.Orientation = (Orientation)reader.ReadInt32();
			ReverseHome.Deserialize(reader);
            this.OverscrollBehavior = (EOverscrollBehavior)reader.ReadInt32();
            this.ScrollBarShowBehavior = (EScrollBarShowBehavior)reader.ReadInt32();
            this.PeerScrollBar = reader.ReadString();
            if (_iVersion <= 17)
            {
                ClipToBounds = reader.ReadBoolean();
            }
        }


        /// <summary>
        /// Copies orientation, both behavior modes and the peer name to the target. The target's
        /// peer cache is reset through the PeerScrollBar setter.
        /// </summary>
        protected void CopyFields(ScrollGroup target)
		{
			base.CopyFields(target);
			target.Orientation = Orientation;
            target.OverscrollBehavior = OverscrollBehavior;
            target.ScrollBarShowBehavior = ScrollBarShowBehavior;
			target.PeerScrollBar = PeerScrollBar;
		}

		public override Node ShallowCopy()
		{
			ScrollGroup copy = new ScrollGroup();
			CopyFields(copy);
			return copy;
		}

		/// <summary>
		/// Gives the copy its own ReverseHome object and points its Owner at the copy, so the two
		/// nodes do not share the flag.
		/// </summary>
		public override Node DeepCopy()
		{
			ScrollGroup deepCopy = (ScrollGroup)base.DeepCopy();
			deepCopy.ReverseHome = ReverseHome.DeepCopy();
            deepCopy.ReverseHome.Owner = deepCopy;
			return deepCopy;
		}

        /// <summary>
        /// Gives the clone its own drag helper bound to the clone and its own frame-tick
        /// subscription, and clears the peer cache inherited from the source.
        /// </summary>
        public override void CloneConstructor()
        {
            base.CloneConstructor();

            m_PeerScrollBar = null;
            m_bPeerScrollBarInitialized = false;

            scrollDragHelper = new ScrollDragHelper(this);
            NuiManager.Instance.OnFrameTick += Instance_OnFrameTick;
        }
        #endregion

        #region PUBLIC METHODS
		/// <summary>
		/// Scrolls to the home position; with ReverseHome set, that is the helper's end.
		/// </summary>
		public void Home()
		{
            if (ReverseHome.Value)
            {
                scrollDragHelper.End();
            }
            else
            {
                scrollDragHelper.Home();
            }
		}
        /// <summary>
        /// Mirror of Home: with ReverseHome set, End goes to the helper's home.
        /// </summary>
        public void End()
        {
            if (ReverseHome.Value)
            {
                scrollDragHelper.Home();
            }
            else
            {
                scrollDragHelper.End();
            }
        }
        public void ReleaseHomeEnd()
        {
            scrollDragHelper.ReleaseHomeEnd();
        }

        /// <summary>
        /// Finds the peer scroll bar from PeerScrollBar, written as "Group" or "Group.Element" and
        /// split at the first dot. Example: "Panel.VScroll" looks up parent group "Panel" and takes
        /// the first Slider among its nodes matching "VScroll". The result, null included, is
        /// cached.
        /// </summary>
        private Slider GetPeerScrollBar()
        {
            if (m_bPeerScrollBarInitialized)
            {
                return m_PeerScrollBar;
            }
            m_bPeerScrollBarInitialized = true;

            string _peerScrollBar = PeerScrollBar;
            string _peerScrollBarElement = string.Empty;
            int _iPointIndex = PeerScrollBar.IndexOf('.');
            if (_iPointIndex >= 0)
            {
                _peerScrollBar = PeerScrollBar.Substring(0, _iPointIndex);
                _peerScrollBarElement = PeerScrollBar.Substring(_iPointIndex + 1);
            }
            if (!string.IsNullOrEmpty(_peerScrollBar))
            {
                Group parentGroup = NuiManager.GetParent<Group>(this, _peerScrollBar);
                if (parentGroup != null)
                {
                    List<Node> list = new List<Node>();
                    parentGroup.GetNodes(_peerScrollBarElement, list);
                    m_PeerScrollBar = (Slider)list.FirstOrDefault(el => el.Type == NodeType.Slider);
                }
            }
            return m_PeerScrollBar;
        }
        #endregion

        #region PROPERTIES
        /// <summary>
        /// Changing the axis invalidates layout, because the content extent, the measure and the
        /// draw translation all depend on it.
        /// </summary>
        public Orientation Orientation
		{
			get { return this.orientation; }
			set
			{
				if (this.orientation != value)
				{
					this.orientation = value;
					this.InvalidateLayout(true, true);
				}
			}
		}

		public ThemeReferenceFlag ReverseHome
		{
			get; set;
		}

        public EOverscrollBehavior OverscrollBehavior
        {
            get { return m_eOverscrollBehavior; }
            set
            {
                if (m_eOverscrollBehavior != value)
                {
                    m_eOverscrollBehavior = value;
                    this.InvalidateLayout(false, true);
                }
            }
        }

        public EScrollBarShowBehavior ScrollBarShowBehavior
        {
            get { return m_eScrollBarShowBehavior; }
            set
            {
                if (m_eScrollBarShowBehavior != value)
                {
                    m_eScrollBarShowBehavior = value;
                    UpdateScrollBar();
                }
            }
        }

        /// <summary>
        /// A new name clears the cached Slider and the lookup flag, so the next UpdateScrollBar
        /// searches again.
        /// </summary>
        public string PeerScrollBar
        {
            get { return m_sPeerScrollBarName; }
            set 
            {
                if (m_sPeerScrollBarName != value)
                {
                    m_sPeerScrollBarName = value;
                    m_PeerScrollBar = null;
                    m_bPeerScrollBarInitialized = false;
                }
            }
        }
        /// <summary>
        /// Sets the helper's drag offset directly; Offset itself does not change in this method.
        /// </summary>
        public void ScrollToOffset(float _fOffset)
        {
           scrollDragHelper.DragOffset = _fOffset;
        }

        /// <summary>
        /// The helper's offset, which can differ from Offset.
        /// </summary>
        internal float OffsetRaw
        {
            get { return scrollDragHelper.DragOffset; }
        }

		/// <summary>
		/// The setter refreshes the scroll bar only when the value actually changes.
		/// </summary>
		public float Offset
		{
            get { return m_fOffset; }
            set 
            {
                if (m_fOffset != value)
                {
                    m_fOffset = value;
                    UpdateScrollBar();
                }
            }
		}

		/// <summary>
		/// Offset relative to the draw base; HandleEvent, HitTest and Draw all translate by it
		/// along the scroll axis.
		/// </summary>
		public float OffsetDraw
		{
			get { return Offset - m_fOffsetDraw; }
		}

		public float OffsetMin
		{
			get { return m_fOffsetStart; }
		}

		/// <summary>
		/// Largest scroll offset: content end minus view size, never below OffsetMin. Example:
		/// content 0..600 in a 200 view gives 400; content 0..150 gives max(0, -50) = 0.
		/// </summary>
		public float OffsetMax
		{
			get
			{
                float offsetEnd = m_fOffsetEnd;
				if(Orientation == Orientation.Horizontal)
				{
                    offsetEnd -= LayoutedRect.Width;
				}
				else
				{
                    offsetEnd -= LayoutedRect.Height;
				}
                return System.Math.Max(m_fOffsetStart, offsetEnd);
			}
		}

        public bool IsInOverscroll
        {
            get { return scrollDragHelper.IsInOverscroll; }
        }

        public override void Dispose()
        {
            base.Dispose();
            NuiManager.Instance.OnFrameTick -= Instance_OnFrameTick;
        }
      
        #endregion

        /// <summary>
        /// Called by Frontend.VersionManager on a build switch. ScrollGroup keeps no static
        /// state, so there is nothing to reset.
        /// </summary>
        internal static void VersionChangeReset()
        {
        }
    }
}
