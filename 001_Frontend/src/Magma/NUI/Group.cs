using SyraLin.Math;
using Magma.NUI.Layout;
using System.IO;
using System.Collections.Generic;
using System;
using Magma.Shared.Attributes;
using Magma.Shared;


namespace Magma.NUI
{
	/// <summary>
	/// A node that contains other Nodes.
	/// A group is a node and can thus be transformed.
	/// </summary>
	[Toolbox(@"pack://application:,,,/Magma.NUI;component/Images/Group.png", "Group", "NUI")]
	public class Group : Node
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the Group class.
		/// </summary>
		public Group()
                        : base()
                {
                      // Every childless group shares this one empty array. Children is always
                      // swapped for a new array, never edited in place, so the sharing stays
                      // unseen.
                      m_lChildren = s_lChildrenEmpty;
			Type = NodeType.Group;

			// Groups start unclipped. Older data without a clip flag keeps this default.
			ClipToBounds = false;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Initializes the node.
		/// </summary>
		protected override void InternalInitialize()
		{
			base.InternalInitialize();
			// Parent is set before Initialize so a child's own initialization can already reach
			// this group.
			foreach (Node child in Children)
			{
				child.Parent = this;
				child.Initialize();
			}
		}

		/// <summary>
		/// Called when the children have changed
		/// </summary>
		protected virtual void OnChildrenChanged()
		{
			// Both flags are passed to InvalidateLayout, and then the manager is notified. Every
			// Children assignment comes through here.
			InvalidateLayout(true, true);
			NuiManager.Instance.OnChildrenChanged(this);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets whether the children of the Node are clipped to its layouted rectangle when drawn.
		/// </summary>
		public bool ClipToBounds
		{
			// The flag lives in the shared node flag word, so setting it leaves the other flags as
			// they are.
			get { return (m_eNodeFlags & ENodeFlags.ClipToBounds) != 0; }
			set
			{
				if (value)
					m_eNodeFlags |= ENodeFlags.ClipToBounds;
				else
					m_eNodeFlags &= ~ENodeFlags.ClipToBounds;
			}
		}

		/// <summary>
		/// Gets or sets the Layouter of the Node.
		/// Layouts children inside in a certain way.
		/// </summary>
		public Layouter Layouter
		{
			set
			{
				// The layouter keeps a back reference to its group, which is re-pointed on every
				// assignment. Null simply removes layouting.
				layouter = value;
				if (layouter != null)
					layouter.Owner = this;
				InvalidateLayout(true, true);
			}
			get
			{
				return layouter;
			}
		}

		/// <summary>
		/// Gets or sets the children of the Node.
		/// </summary>
		public Node[] Children
		{
			set
			{
				m_lChildren = value;
				OnChildrenChanged();
			}
			get
			{
				return m_lChildren;
			}
		}

		/// <summary>
		/// Return the list of all visible children
		/// </summary>
		public virtual IList<Node> VisibleChildren
		{
			get { return Children; }
		}

		/// <summary>
		/// Layouter compute measure
		/// </summary>
		/// <returns></returns>
		public override BoundingRect LayoutComputeMeasure()
		{
			// When both desired sizes are fixed, the layouter's measure is never used.
			if (Layouter == null || (DesiredWidth != null && DesiredHeight != null))
				return base.LayoutComputeMeasure();

			BoundingRect measure = Layouter.Measure(this);
			float width = measure.Width;
			float height = measure.Height;

			// A fixed width overrides the measured one. The horizontal extent is reset to zero so
			// GrowRectAroundPivot builds it from the pivot alone.
			if (DesiredWidth != null)
			{
				width = Layouter.ConvertHorizontal((Measure)DesiredWidth);
				measure.Min.X = 0;
				measure.Max.X = 0;
			}

			if (DesiredHeight != null)
			{
				height = Layouter.ConvertVertical((Measure)DesiredHeight);
				measure.Min.Y = 0;
				measure.Max.Y = 0;
			}

			// Grows the (possibly zeroed) rect to width x height around the animated growth pivot.
			Layouter.GrowRectAroundPivot(ref measure, GrowthPivotAnimated, width, height);

			return measure;
		}

		/// <summary>
		/// Layouter update
		/// </summary>
		/// <param name="rect"></param>
		/// <param name="translation"></param>
		/// <param name="_bFullRun"></param>
		public override void LayoutUpdate(BoundingRect rect, Vector2 translation, bool _bFullRun)
		{
			// abort if a layout update is not required
			if ((m_eNodeFlags & ENodeFlags.LayoutDirty) == 0
				&& !_bFullRun && rect.Equals(LayoutedRect) && translation.Equals(Translation))
				return;

			// The early-out above skips the whole update unless a layout is forced, this is a full
			// run, or the rect or translation changed.
			base.LayoutUpdate(rect, translation, _bFullRun);

			// The IdentityTransformation flag is set only when the node has no
			// scale, rotation or translation, static or animated.
			// TranslationOnlyTransformation is set when only translation may be present.
			// DrawGroup and HitTest choose their paths from these two flags.
			bool animatedTransformationsScaleRotation = Scale.X == 1f && Scale.Y == 1f && Rotation == 0f &&
			        (ScaleAnimation == null || ScaleAnimation.Tracks.Count == 0) &&
			        (RotationAnimation == null || RotationAnimation.Tracks.Count == 0);
			bool animatedTransformationsTranslation = animatedTransformationsScaleRotation && Translation.X == 0f && Translation.Y == 0f &&
				(TranslationXAnimation == null || TranslationXAnimation.Tracks.Count == 0) &&
				(TranslationYAnimation == null || TranslationYAnimation.Tracks.Count == 0);

			if (animatedTransformationsTranslation)
				m_eNodeFlags |= ENodeFlags.IdentityTransformation;
			else
			    m_eNodeFlags &= ~ENodeFlags.IdentityTransformation;

			if (animatedTransformationsScaleRotation)
				m_eNodeFlags |= ENodeFlags.TranslationOnlyTransformation;
			else
				m_eNodeFlags &= ~ENodeFlags.TranslationOnlyTransformation;


			// With no layouter, each child keeps its preferred rect and its own converted
			// translation. A child in animation target mode gets zero translation.
			if (Layouter == null)
			{
				foreach (Node child in VisibleChildren)
				{
					Vector2 childTranslation = Vector2.Zero;
					if (!child.TranslationAnimationTargetMode)
						childTranslation = new Vector2(
							Layouter.ConvertHorizontal(child.TranslationX),
							Layouter.ConvertVertical(child.TranslationY)
							);

					child.LayoutUpdate(child.PreferedRect, childTranslation, _bFullRun);
				}
			}
			else
			{
				// With a layouter, child placement is handed over to it entirely.
				Layouter.Update(this, rect, _bFullRun);
			}
		}

		/// <summary>
		/// Update boundingbox
		/// </summary>
		/// <returns></returns>
		public override BoundingRect LayoutComputeBoundingBox()
		{
			// An empty group reports its preferred rect as its bounds.
			if (VisibleChildren.Count > 0)
			{
				// The box starts inverted (min = MaxValue, max = MinValue), so the first AddPoint
				// sets both corners.
				BoundingRect box = new BoundingRect(Vector2.MaxValue, Vector2.MinValue);

				foreach (Node child in VisibleChildren)
				{
					// All four corners are added because a scaled or rotated child's quad is not
					// axis-aligned.
					Quad childQuad = child.GetBoundingQuadTransformed(child.BoundingBoxRect, child.Translation);
					box.AddPoint(childQuad.TopLeft);
					box.AddPoint(childQuad.TopRight);
					box.AddPoint(childQuad.BottomLeft);
					box.AddPoint(childQuad.BottomRight);
				}

				return box;
			}

			return PreferedRect;
		}
		#region hit-testing

		internal override Node HitTest(Vector2 _mousePoint, ref Matrix3x2 _screenToNodeMatrixParent)
		{
			Matrix3x2 matrix = _screenToNodeMatrixParent;
			// The inverse transform is applied only when the node actually has a transform (the
			// flag is clear).
			if ((m_eNodeFlags & ENodeFlags.IdentityTransformation) == 0)
				matrix = matrix * GetTransformMatrixInverse(ScaleAnimated, RotationAnimated, TranslationAnimated);

			Vector2 lMousePoint = Matrix3x2.TransformPoint(matrix, _mousePoint);
			// A point outside this group's bounds skips all of its children.
			if (!BoundingBoxRect.IsPointInsideRect(lMousePoint))
				return null;

			return HitTestInternal(_mousePoint, ref matrix);
		}

		protected Node HitTestInternal(Vector2 _mousePoint, ref Matrix3x2 _screenToNodeMatrix)
		{
			Node hitTarget = null;
			int count = VisibleChildren.Count;

			// Children are tested last to first: the child drawn last is on top, so the first hit
			// found wins.
			for (int i = count - 1; i >= 0; --i)
			{
				Node child = VisibleChildren[i];
				hitTarget = child.HitTest(_mousePoint, ref _screenToNodeMatrix);
				if (hitTarget != null)
					break;
			}

			return hitTarget;
		}

		#endregion
		#region deserialization

		protected override void Deserialize(BinaryReader reader)
		{
			// The layouter and own fields come first, then the children, matching the stream
			// order.
			DeserializeWithoutChildren(reader);
			DeserializeChildren(reader);
		}

		internal void DeserializeChildren(BinaryReader reader)
		{
			// Children
			int count = reader.ReadInt32();
			// The count comes from the stream; zero yields an empty array.
			Node[] children = new Node[count];
			for (int i = 0; i < count; i++)
			{
				Node newNode = Node.Load(reader);
				newNode.Parent = this;
				children[i] = newNode;
			}

			// Assigned once through the setter so layout is invalidated a single time for the
			// whole batch.
			Children = children;
		}
		#endregion

                /// <summary>
                /// Makes a deep copy of the Node.
                /// </summary>
                /// <returns></returns>
                public override Node DeepCopy()
                {
                        Group copy = (Group)base.DeepCopy();

                        // Copy Layouter
                        if (Layouter != null)
                        {
                                copy.Layouter = Layouter.DeepCopy();
                                // Owner is set again after the setter to point at the copy, not
                                // the original.
                                copy.Layouter.Owner = copy;
                        }

                        // Copy Children
                        Node[] childrenCopy = new Node[m_lChildren.Length];
                        for (int i = 0; i < childrenCopy.Length; i++)
                        {
                                // Each child is deep-copied recursively and re-parented to the
                                // copy.
                                childrenCopy[i] = m_lChildren[i].DeepCopy();
                                childrenCopy[i].Parent = copy;
                        }
                        copy.Children = childrenCopy;

			return copy;
		}

                /// <summary>
                /// Clones the node.
                /// </summary>
                public override void CloneConstructor()
                {
                        base.CloneConstructor();

                        // Reference clone Layouter
                        if (Layouter != null)
                        {
                                // A reference clone shares resources but gets its own layouter
                                // instance owned by this node.
                                Layouter = Layouter.ReferenceClone();
                                Layouter.Owner = this;
                        }

                        // Reference clone Children
                        Node[] childrenClone = new Node[m_lChildren.Length];
                        for (int i = 0; i < childrenClone.Length; i++)
                        {
                                // The children are reference-cloned too, so the clone tree has its
                                // own node objects.
                                childrenClone[i] = m_lChildren[i].ReferenceClone();
                                childrenClone[i].Parent = this;
                        }
                        Children = childrenClone;
                }


		#region children manipulation

                /// <summary>
                /// Adds the child.
                /// </summary>
                /// <param name="_child">The child.</param>
                public void ChildAdd(Node _child)
                {
                        // A new array is built on every call, so earlier arrays, including the
                        // shared empty one, are never changed. Example: 3 children produce a
                        // 4-element array.
                        Node[] array = new Node[Children.Length + 1];
                        System.Array.Copy(Children, array, Children.Length);
                        _child.Parent = this;
                        array[Children.Length] = _child;

                        Children = array;
		}

                /// <summary>
                /// Inserts the child.
                /// </summary>
                /// <param name="_index">The index.</param>
                /// <param name="_child">The child.</param>
                public void ChildInsert(int _index, Node _child)
                {
                        // _index may range from 0 to Length. Example: inserting x at 1 into
                        // [a,b,c] gives [a,x,b,c].
                        Node[] array = new Node[Children.Length + 1];
                        System.Array.Copy(Children, array, _index);
                        _child.Parent = this;
                        array[_index] = _child;
                        System.Array.Copy(Children, _index, array, _index + 1, Children.Length - _index);

                        Children = array;
		}

                /// <summary>
                /// Removes the child at the given index.
                /// </summary>
                /// <param name="_index">The index.</param>
                public void ChildRemoveAt(int _index)
                {
			// _index must be a valid position. The removed child is detached before the array
			// shrinks.
			Children[_index].Parent = null;
                        Node[] array = new Node[Children.Length - 1];
                        System.Array.Copy(Children, array, _index);
                        System.Array.Copy(Children, _index + 1, array, _index, Children.Length - _index - 1);

                        Children = array;
		}

		#endregion
		#region serialize & deserialize

		internal void DeserializeWithoutChildren(BinaryReader reader)
		{
			// Stream order: the base node data, the group version, a layouter flag with its type
			// and data, then the clip flag when version >= 18.
			base.Deserialize(reader);

			// Layouter
			int version = reader.ReadInt32();

			bool has_Layouter = reader.ReadBoolean();
			if (has_Layouter)
			{
				LayouterType layouterType = (LayouterType)reader.ReadInt32();
				switch (layouterType)
				{
					case LayouterType.Canvas: Layouter = new Canvas(); break;
					case LayouterType.HBox: Layouter = new HBox(); break;
					case LayouterType.VBox: Layouter = new VBox(); break;
					case LayouterType.Radial: Layouter = new Radial(); break;
					case LayouterType.Grid: Layouter = new Grid(); break;
					// Stack uses one shared default instance rather than a new layouter.
					case LayouterType.Stack: Layouter = Stack.s_Default; break;
					case LayouterType.Flow: Layouter = new Flow(); break;
					case LayouterType.VFlow: Layouter = new VFlow(); break;
					default: break;
				}
				// Owner is set before Deserialize so the layouter can reach its group while
				// reading.
				Layouter.Owner = this;
				Layouter.Deserialize(reader);
			}
			else
			{
				Layouter = null;
			}

			// Data older than version 18 has no clip flag and keeps the constructor default.
			if (version >= 18)
			{
				ClipToBounds = reader.ReadBoolean();
			}
		}
		#endregion

                /// <summary>
                /// Shallow copy
                /// </summary>
                /// <returns></returns>
                public override Node ShallowCopy()
                {
                        Group copy = new Group();
                        // The layouter and children are left out here; DeepCopy and
                        // CloneConstructor fill them in.
                        CopyFields(copy);
                        return copy;
                }

                /// <summary>
                /// Copies the fields.
                /// </summary>
                /// <param name="target">The target.</param>
                protected void CopyFields(Group target)
                {
                        base.CopyFields(target);

                        // Copy fields
                        target.ClipToBounds = ClipToBounds;
                        // No need to copy Layouter as it will be properly set in DeepCopy
                        // No need to copy Children as it will be properly set in DeepCopy
		}

                /// <summary>
                /// Updates of Theme variables are done
                /// </summary>
                public override void ThemeUpdate()
                {
                        base.ThemeUpdate();
                        // Only HBox and VBox have a themed ReverseOrder value to refresh.
                        if (Layouter is HBox)
                                (Layouter as HBox).ReverseOrder.Update();
                        else if (Layouter is VBox)
                                (Layouter as VBox).ReverseOrder.Update();

                        // Update children
                        foreach (Node child in Children)
                        {
                                child.ThemeUpdate();
                        }
                }

                /// <summary>
                /// Disposes the object.
                /// </summary>
                public override void Dispose()
                {
                        base.Dispose();

                        // Dispose all children
                        foreach (Node child in Children)
                        {
                                child.Dispose();
                        }
                }

                #endregion

                #region variable declarations

                private Layouter layouter;
                protected Node[] m_lChildren;

                internal static Node[] s_lChildrenEmpty = new Node[0];

		#endregion

		#region draw

		/// <summary>
		/// A group draws its children through DrawGroup.
		/// </summary>
		public override bool Draw(ref Matrix3x2 _nodeToScreenMatrixParent, ref Vector4 _color, ref Vector4 _colorAdditive, ref Matrix3x2 _nodeToClipMatrixParent, ref Matrix3x2 _clipMatrix, ref BoundingRect _clipRect, IDrawContext _context)
		{
			return DrawGroup(ref _nodeToScreenMatrixParent, ref _color, ref _colorAdditive, ref _nodeToClipMatrixParent, ref _clipMatrix, ref _clipRect, _context);
		}

		/// <summary>
		/// Returns false when the node is culled against the parent clip rect, and true otherwise.
		/// </summary>
		public virtual bool DrawGroup(ref Matrix3x2 _nodeToScreenMatrixParent, ref Vector4 _color, ref Vector4 _colorAdditive, ref Matrix3x2 _nodeToClipMatrixParent, ref Matrix3x2 _clipMatrix, ref BoundingRect _clipRect, IDrawContext _context)
		{
			Vector4 color, colorAdditive;
			if (ComputeColor(_color, _colorAdditive, out color, out colorAdditive))
			{
				#region children test and draw

				// With no own transform, the parent matrices are passed to the children unchanged.
				if ((m_eNodeFlags & ENodeFlags.IdentityTransformation) != 0)
				{
					#region draw children normally without any transformations

					// draw children normally without any transformations
					if (ClipToBounds)
						_context.SetClipRect(_nodeToScreenMatrixParent, LayoutedRect);

					IList<Node> childrenToDraw = VisibleChildren;
					for (int i = 0; i < childrenToDraw.Count; i++)
						childrenToDraw[i].Draw(ref _nodeToScreenMatrixParent, ref color, ref colorAdditive, ref _nodeToClipMatrixParent, ref _clipMatrix, ref _clipRect, _context);

					#endregion
				}
				else if ((m_eNodeFlags & ENodeFlags.TranslationOnlyTransformation) != 0)
				{
					// fast-path for node that only have additional animated translation
					Vector2 translation = TranslationAnimated;

					#region test clipping rect and intersection
					// This path edits the ref matrices in place to avoid building new ones.
					// M31/M32 must be restored on every exit, including the culled return.
					float m31Old = _nodeToClipMatrixParent.M31;
					float m32Old = _nodeToClipMatrixParent.M32;
					// The node translation is mapped through the parent's linear part: M31 +=
					// tx*M11 + ty*M21 (and likewise for M32).
					_nodeToClipMatrixParent.M31 += translation.X * _nodeToClipMatrixParent.M11 + translation.Y * _nodeToClipMatrixParent.M21;
					_nodeToClipMatrixParent.M32 += translation.X * _nodeToClipMatrixParent.M12 + translation.Y * _nodeToClipMatrixParent.M22;

					// clip this node with the parent clip rectangle
					if (Node.IsRectClipped(_nodeToClipMatrixParent, BoundingBoxRect, _clipRect))
					{
						// node invisible stop the drawing here
						_nodeToClipMatrixParent.M31 = m31Old;
						_nodeToClipMatrixParent.M32 = m32Old;
						return false;
					}
					#endregion

					float m31Screen = _nodeToScreenMatrixParent.M31;
					float m32Screen = _nodeToScreenMatrixParent.M32;
					// The screen matrix gets the same translation as the clip matrix, so the
					// children see the same offset in both.
					_nodeToScreenMatrixParent.M31 += translation.X * _nodeToScreenMatrixParent.M11 + translation.Y * _nodeToScreenMatrixParent.M21;
					_nodeToScreenMatrixParent.M32 += translation.X * _nodeToScreenMatrixParent.M12 + translation.Y * _nodeToScreenMatrixParent.M22;

					if (ClipToBounds)
						_context.SetClipRect(_nodeToScreenMatrixParent, LayoutedRect);

					IList<Node> childrenToDraw = VisibleChildren;
					for (int i = 0; i < childrenToDraw.Count; i++)
						childrenToDraw[i].Draw(ref _nodeToScreenMatrixParent, ref color, ref colorAdditive, ref _nodeToClipMatrixParent, ref _clipMatrix, ref _clipRect, _context);

					// revert members to their old value
					_nodeToClipMatrixParent.M31 = m31Old;
					_nodeToClipMatrixParent.M32 = m32Old;
					_nodeToScreenMatrixParent.M31 = m31Screen;
					_nodeToScreenMatrixParent.M32 = m32Screen;
				}
				else
				{
					#region test clipping rect and intersection

					// compute the nodeToScreenMatrix
					Matrix3x2 nodeTransformMatrix = Node.GetTransformMatrix(ScaleAnimated, RotationAnimated, TranslationAnimated);
					// The node's own transform is applied before the parent's, giving a new matrix
					// and leaving the parent's untouched.
					Matrix3x2 nodeToClipMatrix = nodeTransformMatrix * _nodeToClipMatrixParent;

					// clip this node with the parent clip rectangle
					if (Node.IsRectClipped(nodeToClipMatrix, BoundingBoxRect, _clipRect))
					{
						// node invisible stop the draw
						return false;
					}

					#endregion

					Matrix3x2 nodeToScreenMatrix = nodeTransformMatrix * _nodeToScreenMatrixParent;

					#region children test and draw

					if (ClipToBounds)
						_context.SetClipRect(nodeToScreenMatrix, LayoutedRect);

					IList<Node> childrenToDraw = VisibleChildren;
					for (int i = 0; i < childrenToDraw.Count; i++)
						childrenToDraw[i].Draw(ref nodeToScreenMatrix, ref color, ref colorAdditive, ref nodeToClipMatrix, ref _clipMatrix, ref _clipRect, _context);

					#endregion
				}

				#endregion

				// This is tricky. We have changed the clip rectangle in the recursive call, above. Therefore, it needs
				// restoring to LayoutedRect *before* any more children of the same parent can be drawn.
				// The best place to do this is here, directly after the last child.
				if (ClipToBounds)
					_context.SetClipRect(_clipMatrix, _clipRect);
			}
			// The node was not culled.
			return true;
		}

		#endregion

		#region static state

		public static void ReleaseStatics()
		{
			// The shared empty array is dropped. ResetStatics must run before any new Group is
			// built.
			s_lChildrenEmpty = null;
		}

		public static void ResetStatics()
		{
			Group.s_lChildrenEmpty = new Node[0];
		}

		/// <summary>
		/// Called by Frontend.VersionManager on a build switch: back to the initial empty array.
		/// </summary>
		internal static void VersionChangeReset()
		{
			ResetStatics();
		}

		internal static void VersionChangeRestart()
		{
			ResetStatics();
		}

		internal static void VersionChangeInit()
		{
			ResetStatics();
		}

		/// <summary>
		/// NoInlining and NoOptimization keep this increment as a real call.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
		public static void IncrementResetCounter()
		{
			Frontend.VersionManager.ResetCounter++;
		}

		#endregion
	}
}
