using System;
using SyraLin.Math;
using Magma.NUI.Layout;

namespace Magma.NUI
{
	/// <summary>
	/// Base class for bitmapped nodes like cliprect, bevel,
	/// bitmap and others, which act like different bitmap
	/// shaping.
	/// </summary>
	public abstract class BitmapBase : Visual
	{
		#region Variables
		/// <summary>
		/// An internal drawer brush, which provides the actual
		/// drawing implementation of bitmap drawing.
		/// </summary>
		internal IBrush					m_Brush;

		/// <summary>
		/// The theme texture to be used, we're looking for a
		/// texture based on its lookup name.
		/// </summary>
		protected Magma.NUI.Theme.ThemeReferenceTexture			m_Texture;

		/// <summary>
		/// Defines how the bitmap states its aspect ratio
		/// when drawn. By default its unspecified, but if a
		/// different option is selected, different behaviour
		/// is observed.
		/// </summary>
		protected EAspectRatioMode		m_eMaintainAspectRatio;

		/// <summary>
		/// If the bitmap brush has become valid since the last
		/// painting, we need to update the layout again until
		/// the splits are actually valid.
		/// </summary>
		protected bool					m_bWasReady;
		#endregion

		#region Constructor
		/// <summary>
		/// Constructs a new bitmap base.
		/// </summary>
		public BitmapBase()
		{
			m_Brush		= null;
			Texture		= new Magma.NUI.Theme.ThemeReferenceTexture();
		}

		/// <summary>
		/// Sets the object's data. If you want to add a new
		/// property that's better set separately from the ctor.
		/// </summary>
		/// <param name="nodeData">Node data to be applied.</param>
		public override void SetData(NodeData nodeData)
		{
			base.SetData(nodeData);

			foreach (var data in nodeData.Data)
			{
				switch (data.Key)
				{
					case "Texture":
						Texture = new Theme.ThemeReferenceTexture();
						Texture.LookupName = GetNodeData<string>(data.Value);
						break;
				}
			}
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets the current bitmap texture.
		/// </summary>
		public Magma.NUI.Theme.ThemeReferenceTexture Texture
		{
			get
			{
				return m_Texture;
			}
			set
			{
				// Clearing the brush forces CheckCreateBrush to build one for the new texture
				// before the next draw.
				m_Brush     = null;
				// A null value is replaced by an empty reference, so Texture is never null for
				// IsReady and CheckCreateBrush.
				m_Texture   = value ?? new Theme.ThemeReferenceTexture();
			}
		}

		/// <summary>
		/// Indicates whether this image will cause the size for
		/// this node to be set so that it is always a factor
		/// of the bitmap's width and height.
		/// </summary>
		public EAspectRatioMode MaintainAspectRatio
		{
			get
			{
				return m_eMaintainAspectRatio;
			}
			set
			{
				if (value != m_eMaintainAspectRatio)
				{
					m_eMaintainAspectRatio = value;
					// Only relayouts when the mode really changes, avoiding repeated layout
					// passes.
					InvalidateLayout(true, false);
				}
			}
		}
		#endregion

		#region Functions
		/// <summary>
		/// Draws the internal bitmap object at the defined position.
		/// Creates the brush if needed and skips nodes that are
		/// hidden, not ready, without area or clipped away.
		/// </summary>
		/// <param name="_nodeToScreenMatrixParent">The parent's node-to-screen transform.</param>
		/// <param name="_color">Parent's color.</param>
		/// <param name="_colorAdditive">Parent's additive color.</param>
		/// <param name="_nodeToClipMatrixParent">The parent's node-to-clip transform.</param>
		/// <param name="_clipMatrix">The clipping transform.</param>
		/// <param name="_clipRect">The rect to limit the drawable area to.</param>
		/// <param name="_context">The current drawing context.</param>
		/// <returns>True if the node was drawn.</returns>
		public override bool Draw(ref Matrix3x2 _nodeToScreenMatrixParent, ref Vector4 _color, ref Vector4 _colorAdditive, ref Matrix3x2 _nodeToClipMatrixParent, ref Matrix3x2 _clipMatrix, ref BoundingRect _clipRect, IDrawContext _context)
		{
			// Make sure to create the brush
			// if it's not already initialized
			CheckCreateBrush();

			// A brush can finish loading after layout ran with no brush size; the first ready draw
			// relayouts once so splits and natural size use real texture dimensions.
			if (!m_bWasReady)
			{
				// Brush has become valid, layout again
				if (m_Brush != null && m_Brush.IsReady)
				{
					InvalidateLayout(true, true);
					m_bWasReady = true;
				}
			}

			// Don't draw unloaded textures
			if (Visible && IsReady && m_Brush != null)
			{
				Vector4 color;
				Vector4 colorAdditive;

				// Don't paint nodes with 0 area
				if (LayoutedRect.Width == 0.0f ||
					LayoutedRect.Height == 0.0f ||
					!ComputeColor(_color, _colorAdditive, out color, out colorAdditive))
				{
					return false;
				}

				Matrix3x2 theCombinedMatrixNode = GetTransformMatrix(ScaleAnimated, RotationAnimated, TranslationAnimated);
				// Clipping is tested in clip space while drawing uses screen space, so the node
				// transform is combined with each parent matrix separately.
				Matrix3x2 nodeToClip = theCombinedMatrixNode * _nodeToClipMatrixParent;

				if (IsRectClipped(nodeToClip, LayoutedRect, _clipRect))
					return false;

				Matrix3x2 nodeToScreen = theCombinedMatrixNode * _nodeToScreenMatrixParent;
				DrawInternal(color, colorAdditive, _context, (Matrix)nodeToScreen);

				return true;
			}

			return false;
		}

		/// <summary>
		/// Gets a value that determines if the content
		/// is ready to be rendered, and that all resources
		/// required are initialized and ready for draw.
		/// </summary>
		public bool IsReady
		{
			get
			{
				if (!Initialized)
					return false;

				// With no lookup name there is nothing to load, so the node counts as ready once
				// initialized.
				if (string.IsNullOrEmpty(Texture.LookupName))
					return true;

				if (m_Brush == null)
					return false;

				return m_Brush.IsReady;
			}
		}

		/// <summary>
		/// Draws the internal bitmap object at the defined position.
		/// Also does the drawing context checking internally to
		/// avoid constant state changes.
		/// </summary>
		/// <param name="_color">Color to use.</param>
		/// <param name="_colorAdditive">Additive color to use, blended on top if set.</param>
		/// <param name="_context">The current drawing context.</param>
		/// <param name="_location">Transformed location matrix.</param>
		protected abstract void DrawInternal(Vector4 _color, Vector4 _colorAdditive, IDrawContext _context, Matrix _location);

		/// <summary>
		/// Checks if the brush content has been updated
		/// and creates a new brush in that case.
		/// </summary>
		protected void CheckCreateBrush()
		{
			// Update drawing components - we have a brush to draw with
			if (m_Brush == null ||
				Texture.IsDirty)
			{
				// The old brush is dropped before the checks, so a texture that is not ready, has
				// no path, or has no draw context leaves the node with no brush.
				m_Brush = null;

				if (Texture.IsReady)
				{
					Texture.Update();
					// The dirty flag is cleared only after Update, so a texture that is not ready
					// stays dirty and is retried on the next call.
					Texture.IsDirty = false;

					var texturePath = Texture.TexturePath;

					if (!string.IsNullOrEmpty(texturePath))
					{
						// Only create the brush once a draw context exists
						if (NuiManager.Instance.DrawContext != null)
						{
							m_Brush = NuiManager.Instance.DrawContext.CreateImageBrush(texturePath);
							InvalidateLayout(true, true);
							// The new brush may not be loaded yet, so Draw must relayout again
							// once it reports ready.
							m_bWasReady = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// Deserializes the state that this node needs.
		/// </summary>
		/// <param name="reader">Buffer to read from.</param>
		protected override void Deserialize(System.IO.BinaryReader reader)
		{
			base.Deserialize(reader);

			int version	= reader.ReadInt32();
			// Versions below 13 are rejected outright, as older layouts cannot be read.
			if (version < 13)
				throw new NotSupportedException("The bitmap file format changed dramatically. Please rebuild all NUI files with the current asset pipeline.");

			// Setting Texture also clears any existing brush.
			Texture					= new Magma.NUI.Theme.ThemeReferenceTexture();
			Texture.Deserialize(reader);
			// The setter relayouts if the mode differs from the current value.
			MaintainAspectRatio		= (EAspectRatioMode)reader.ReadByte();
		}

		/// <summary>
		/// Overridden, creates a deep node copy of this instance.
		/// </summary>
		/// <returns>Deep node copy of this instance.</returns>
		public override Node DeepCopy()
		{
			BitmapBase ret	= (BitmapBase)base.DeepCopy();
			ret.Texture		= Texture.DeepCopy();
			return ret;
		}

		/// <summary>
		/// Overridden, reloads the themed texture when the theme changes.
		/// </summary>
		public override void ThemeUpdate()
		{
			base.ThemeUpdate();

			Texture.Update();
			InvalidateLayout(true, true);
			// A theme change can swap the texture, so readiness is reset and the next ready draw
			// relayouts.
			m_bWasReady = false;
		}

		/// <summary>
		/// Copies the fields from this instance into a target instance.
		/// </summary>
		/// <param name="target">The target instance to receive the copies.</param>
		protected void CopyFields(BitmapBase target)
		{
			base.CopyFields(target);

			target.MaintainAspectRatio = MaintainAspectRatio;
		}

		/// <summary>
		/// Overridden, called when the object needs initialization (supposedly
		/// after the whole tree is computed).
		/// </summary>
		protected override void InternalInitialize()
		{
			base.InternalInitialize();

			// Tries to create the brush as soon as the node is initialized rather than waiting for
			// the first draw.
			CheckCreateBrush();
		}
		#endregion
	}
}
