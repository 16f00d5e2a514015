using System;
using SyraLin.Math;

namespace Magma.NUI
{
	/// <summary>
	/// Base class for all visible nodes. This means every
	/// node that can be displayed on-screen as a separate
	/// object with a size of its own.
	/// </summary>
	public abstract class Visual : Node
	{
		#region Constructor
		/// <summary>
		/// Constructs a new visual.
		/// </summary>
		protected Visual()
		{
			// Nodes are hit-testable and drawn by default; SetData or Deserialize may override
			// both.
			Type				= NodeType.Visual;
			IsHitTestVisible	= true;
			Visible				= true;
		}

		/// <summary>
		/// Overridden, reads the hit-test and visibility settings.
		/// </summary>
		/// <param name="nodeData">The node data to set.</param>
		public override void SetData(NodeData nodeData)
		{
			// The base data is applied first, so keys handled here win over anything the base sets
			// from the same data.
			base.SetData(nodeData);

			foreach (var data in nodeData.Data)
			{
				switch (data.Key)
				{
					case "IsHitTestVisible":
						IsHitTestVisible	= GetNodeData<bool>(data.Value);
						break;
					case "Visible":
						Visible				= GetNodeData<bool>(data.Value);
						break;
				}
			}
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets a boolean value that controls whether the image
		/// is visible when hit-testing occurs. Hit-testing is used to find objects at a
		/// particular input. If this value is false, hit-tests will ignore input
		/// located in the screen coordinates of this image.
		/// </summary>
		public bool IsHitTestVisible
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a boolean value that controls if the node
		/// should be drawn or not.
		/// </summary>
		public bool Visible
		{
			get;
			set;
		}
		#endregion

		#region Functions
		/// <summary>
		/// Returns this node if the given point is a hit.
		/// </summary>
		/// <param name="_mousePoint">Point input measured in screen coordinates.</param>
		/// <param name="_screenToNodeMatrixParent">This node's parent, transform the
		/// screen coordinates into the local node coordinates.</param>
		/// <returns>The node that has been hit by the provided input.</returns>
		internal override Node HitTest(Vector2 _mousePoint, ref Matrix3x2 _screenToNodeMatrixParent)
		{
			// A node that ignores hit-tests also hides itself from this test, so input passes to
			// whatever is tested next.
			if (!IsHitTestVisible)
				return null;

			// With the transform override flag the node's own scale, rotation and translation are
			// not applied, so the point stays in the parent's space.
			Matrix3x2 screenToNode = ((m_eNodeFlags & ENodeFlags.IdentityTransformation) != 0) ?
				_screenToNodeMatrixParent :
				_screenToNodeMatrixParent * GetTransformMatrixInverse(ScaleAnimated, RotationAnimated, TranslationAnimated);

			Vector2 transformedPoint = Matrix3x2.TransformPoint(screenToNode, _mousePoint);

			// The layouted rect is in local coordinates, which is why the point is transformed
			// before testing.
			if (LayoutedRect.IsPointInsideRect(transformedPoint))
				return this;

			return null;
		}

		/// <summary>
		/// Deserializes the object from a binary format.
		/// </summary>
		/// <param name="reader">The binary reader that provides input to deserialize.</param>
		protected override void Deserialize(System.IO.BinaryReader reader)
		{
			// The field order must match the writer: base data, a version int, then hit-test and
			// visibility flags.
			base.Deserialize(reader);

			// Version
			reader.ReadInt32();

			// Load disk data
			IsHitTestVisible = reader.ReadBoolean();
			Visible          = reader.ReadBoolean();
		}

		/// <summary>
		/// Copies the fields from this instance into a target instance.
		/// </summary>
		///
		/// <param name="target">The target instance to receive the copies.</param>
		protected void CopyFields(Visual target)
		{
			base.CopyFields(target);

			target.IsHitTestVisible = IsHitTestVisible;
			target.Visible          = Visible;
		}
		#endregion
	}
}
