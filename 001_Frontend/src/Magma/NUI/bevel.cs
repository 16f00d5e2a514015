using SyraLin.Math;
using System;
using Magma.Shared.Attributes;
using Magma.NUI.Layout;

namespace Magma.NUI
{
	/// <summary>
	/// Defines a bevel, which copies parts of a bitmap using
	/// extra-ruler sizes.
	/// </summary>
	[Toolbox("pack://application:,,,/Magma.NUI;component/Images/Bevel.png", "Bevel", "NUI")]
	public class Bevel : BitmapBase
	{
		#region Variables
		/// <summary>
		/// Bottom split value.
		/// </summary>
		private int m_iBottomSplit;

		/// <summary>
		/// Top split value.
		/// </summary>
		private int m_iTopSplit;

		/// <summary>
		/// Left split value.
		/// </summary>
		private int m_iLeftSplit;

		/// <summary>
		/// Right split value.
		/// </summary>
		private int m_iRightSplit;

		/// <summary>
		/// Left split size.
		/// </summary>
		private Measure?			m_iLeftSize;

		/// <summary>
		/// Right split size.
		/// </summary>
		private Measure?			m_iRightSize;

		/// <summary>
		/// Top split size.
		/// </summary>
		private Measure?			m_iTopSize;

		/// <summary>
		/// Bottom split size.
		/// </summary>
		private Measure?			m_iBottomSize;
		#endregion

		#region Constructor
		/// <summary>
		/// Constructs a new bevel.
		/// </summary>
		public Bevel()
		{
			Type = NodeType.Bevel;
		}

		/// <summary>
		/// Gets or sets the width of bitmap to clip away on the left-hand side. These values
		/// will override the LeftSplit property.
		/// </summary>
		/// <seealso cref="LeftSplit"/>
		public Measure? LeftSize
		{
			get
			{
				return m_iLeftSize;
			}
			set
			{
				if (m_iLeftSize != value)
				{
					m_iLeftSize = value;
					InvalidateLayout(true, false);
				}
			}
		}

		/// <summary>
		/// Gets or sets the width of bitmap to clip away on the right-hand side. These values
		/// will override the RightSplit property.
		/// </summary>
		/// <seealso cref="RightSplit"/>
		public Measure? RightSize
		{
			get
			{
				return m_iRightSize;
			}
			set
			{
				if (m_iRightSize != value)
				{
					m_iRightSize = value;
					InvalidateLayout(true, false);
				}
			}
		}

		/// <summary>
		/// Gets or sets the width of bitmap to clip away on the top-hand side. These values
		/// will override the TopSplit property.
		/// </summary>
		/// <seealso cref="TopSplit"/>
		public Measure? TopSize
		{
			get
			{
				return m_iTopSize;
			}
			set
			{
				if (m_iTopSize != value)
				{
					m_iTopSize = value;
					InvalidateLayout(true, false);
				}
			}
		}

		/// <summary>
		/// Gets or sets the width of bitmap to clip away on the bottom-hand side. These values
		/// will override the BottomSplit property.
		/// </summary>
		/// <seealso cref="BottomSplit"/>
		public Measure? BottomSize
		{
			get
			{
				return m_iBottomSize;
			}
			set
			{
				if (m_iBottomSize != value)
				{
					m_iBottomSize = value;
					InvalidateLayout(true, false);
				}
			}
		}

		/// <summary>
		/// Gets or sets the width of bitmap to clip away on the left-hand side.
		/// </summary>
		public int LeftSplit
		{
			get
			{
				return m_iLeftSplit;
			}
			set
			{
				if (m_iLeftSplit != value)
				{
					m_iLeftSplit = value;
					InvalidateLayout(true, false);
				}
			}
		}

		/// <summary>
		/// Gets or sets the width of bitmap to clip away on the right-hand side.
		/// </summary>
		public int RightSplit
		{
			get
			{
				return m_iRightSplit;
			}
			set
			{
				if (m_iRightSplit != value)
				{
					m_iRightSplit = value;
					InvalidateLayout(true, false);
				}
			}
		}

		/// <summary>
		/// Gets or sets the width of bitmap to clip away on the top-hand side.
		/// </summary>
		public int TopSplit
		{
			get
			{
				return m_iTopSplit;
			}
			set
			{
				if (m_iTopSplit != value)
				{
					m_iTopSplit = value;
					InvalidateLayout(true, false);
				}
			}
		}

		/// <summary>
		/// Gets or sets the width of bitmap to clip away on the bottom-hand side.
		/// </summary>
		public int BottomSplit
		{
			get
			{
				return m_iBottomSplit;
			}
			set
			{
				if (m_iBottomSplit != value)
				{
					m_iBottomSplit = value;
					InvalidateLayout(true, false);
				}
			}
		}

		/// <summary>
		/// Gets or sets a boolean indicating if the center of the bevel repeats or stretches.
		/// </summary>
		public bool HorizontalRepeat
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a boolean indicating if the center of the bevel repeats or stretches.
		/// </summary>
		public bool VerticalRepeat
		{
			get;
			set;
		}
		#endregion

		#region Functions
		/// <summary>
		/// Computes the measuring of this element. The returned rect
		/// contains the desired size and offset, which should be considered
		/// for this node when arranging.
		/// </summary>
		/// <returns>A bounding rect with the desired measured size and offset.</returns>
		public override BoundingRect LayoutComputeMeasure()
		{
			// The brush is needed for the natural texture size used when no width, height or
			// splits are given.
			CheckCreateBrush();

			float totalwidth = 0.0f;
			// Pixel splits are the defaults; any Size that has a value replaces its split,
			// truncated to an int.
			int totalleft = m_iLeftSplit;
			int totalright = m_iRightSplit;
			int totaltop = m_iTopSplit;
			int totalbottom = m_iBottomSplit;

			if (m_iLeftSize.HasValue)
				totalleft = (int)Layouter.ConvertHorizontal(m_iLeftSize.Value);

			if (m_iRightSize.HasValue)
				totalright = (int)Layouter.ConvertHorizontal(m_iRightSize.Value);

			if (m_iTopSize.HasValue)
				totaltop = (int)Layouter.ConvertVertical(m_iTopSize.Value);

			if (m_iBottomSize.HasValue)
				totalbottom = (int)Layouter.ConvertVertical(m_iBottomSize.Value);

			// Width priority: explicit DesiredWidth, then left plus right edges, then brush width,
			// else 0. For example splits 8 and 12 with no DesiredWidth measure 20 wide.
			if (DesiredWidth.HasValue)
				totalwidth = Layouter.ConvertHorizontal(DesiredWidth.Value);
			else if ((totalleft + totalright) > 0)
				totalwidth = (totalleft + totalright);
			else if (IsReady && m_Brush != null)
				totalwidth = m_Brush.Width;

			float totalheight = 0.0f;

			// Height follows the same priority as width, using the top and bottom edges.
			if (DesiredHeight.HasValue)
				totalheight = Layouter.ConvertVertical(DesiredHeight.Value);
			else if ((totalbottom + totaltop) > 0)
				totalheight = (totalbottom + totaltop);
			else if (IsReady && m_Brush != null)
				totalheight = m_Brush.Height;

			var measuredRect = BoundingRect.Zero;
			// The rect grows from zero around the pivot, so its offset depends on
			// GrowthPivotAnimated.
			Layouter.GrowRectAroundPivot(ref measuredRect, GrowthPivotAnimated, (float)totalwidth, (float)totalheight);

			return measuredRect;
		}

		/// <summary>
		/// Overridden, draws the bevel.
		/// </summary>
		/// <param name="_color">Color to use.</param>
		/// <param name="_colorAdditive">Additive color to use, blended on top if set.</param>
		/// <param name="_context">The current drawing context.</param>
		/// <param name="_location">Transformed location matrix.</param>
		protected override void DrawInternal(Vector4 _color, Vector4 _colorAdditive, IDrawContext _context, Matrix _location)
		{
			// Both raw splits and converted Sizes are passed; a Size that has a value is meant to
			// override its split, and each is converted at draw time with the current layout.
			_context.DrawBevel(m_Brush, _location, _color, _colorAdditive,
				LayoutedRect.TopLeft.X,
				LayoutedRect.TopLeft.Y,
				LayoutedRect.Width,
				LayoutedRect.Height,
				TopSplit,
				LeftSplit,
				RightSplit,
				BottomSplit,
				LeftSize  != null ? (float?)Layouter.ConvertHorizontal(LeftSize.Value)   : null,
				RightSize != null ? (float?)Layouter.ConvertHorizontal(RightSize.Value)  : null,
				TopSize   != null ? (float?)Layouter.ConvertVertical (TopSize.Value)     : null,
				BottomSize!= null ? (float?)Layouter.ConvertVertical (BottomSize.Value)  : null);
		}

		/// <summary>
		/// Overridden, deserializes the object from a binary format.
		/// </summary>
		///
		/// <param name="reader">The binary reader that provides input to deserialize.</param>
		protected override void Deserialize(System.IO.BinaryReader reader)
		{
			base.Deserialize(reader);

			// Version
			reader.ReadInt32();
			// Field order must match the writer: version, four splits, two repeat flags, then each
			// optional Size behind a presence flag.
			LeftSplit			= reader.ReadInt32();
			RightSplit			= reader.ReadInt32();
			TopSplit			= reader.ReadInt32();
			BottomSplit			= reader.ReadInt32();
			HorizontalRepeat	= reader.ReadBoolean();
			VerticalRepeat		= reader.ReadBoolean();

			// A false flag leaves that Size as it was; it is not reset to null.
			if (reader.ReadBoolean())
				LeftSize	= Measure.Deserialize(reader);

			if (reader.ReadBoolean())
				RightSize	= Measure.Deserialize(reader);

			if (reader.ReadBoolean())
				TopSize		= Measure.Deserialize(reader);

			if (reader.ReadBoolean())
				BottomSize	= Measure.Deserialize(reader);
		}

		/// <summary>
		/// Overridden, shallow-copies this node instance.
		/// </summary>
		/// <returns>Node copy of this instance.</returns>
		public override Node ShallowCopy()
		{
			Bevel layout = new Bevel();

			CopyFields(layout);

			return layout;
		}

		/// <summary>
		/// Copies the fields from this instance into a target instance.
		/// </summary>
		///
		/// <param name="target">The target instance to receive the copies.</param>
		protected void CopyFields(Bevel target)
		{
			base.CopyFields(target);

			target.LeftSplit			= LeftSplit;
			target.RightSplit			= RightSplit;
			target.TopSplit				= TopSplit;
			target.BottomSplit			= BottomSplit;
			// The repeat flags are plain properties and do not trigger a relayout when copied.
			target.HorizontalRepeat		= HorizontalRepeat;
			target.VerticalRepeat		= VerticalRepeat;
			// Measure? values are assigned directly; each setter relayouts the target only if the
			// value differs.
			target.LeftSize				= LeftSize;
			target.RightSize			= RightSize;
			target.TopSize				= TopSize;
			target.BottomSize			= BottomSize;
		}

		/// <summary>
		/// Sets the object's data. If you want to add a new
		/// property that's better set separately from the ctor.
		/// </summary>
		///
		/// <param name="nodeData">Node data to be applied.</param>
		public override void SetData(NodeData nodeData)
		{
			base.SetData(nodeData);

			foreach (var data in nodeData.Data)
			{
				switch (data.Key)
				{
					case "LeftSplit":
						LeftSplit = GetNodeData<int>(data.Value);
						break;
					case "RightSplit":
						RightSplit = GetNodeData<int>(data.Value);
						break;
					case "TopSplit":
						TopSplit = GetNodeData<int>(data.Value);
						break;
					case "BottomSplit":
						BottomSplit = GetNodeData<int>(data.Value);
						break;
					case "LeftSize":
						LeftSize = GetNodeData<Measure?>(data.Value);
						break;
					case "RightSize":
						RightSize = GetNodeData<Measure?>(data.Value);
						break;
					case "TopSize":
						TopSize = GetNodeData<Measure?>(data.Value);
						break;
					case "BottomSize":
						BottomSize = GetNodeData<Measure?>(data.Value);
						break;
					case "HorizontalRepeat":
						HorizontalRepeat = GetNodeData<bool>(data.Value);
						break;
					case "VerticalRepeat":
						VerticalRepeat = GetNodeData<bool>(data.Value);
						break;
				}
			}
		}
		#endregion
	}
}
