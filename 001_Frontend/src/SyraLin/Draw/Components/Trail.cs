/*
 * Draws a ribbon-like trail from a reference source node to this node's own world position, and
 * hands all rendering state to a TrailDrawable it owns. Position changes reported through
 * OnMasterPositionChanged only mark the path dirty, and so do the setters that change geometry.
 * BeginUpdate then rebuilds the path once, sampling points along the straight line with a
 * sine-shaped vertical lift. After each rebuild the node volume is recalculated from the
 * drawable's bounding box. Most properties are write-only and forward to the drawable, and
 * tag-based setters come from a static factory that the VersionChange hooks clear and recreate.
 */
using System;
using System.ComponentModel;
using IxraNia.Shared.Attributes;
using SyraLin.Display;
using SyraLin.Math;
using SyraLin.Math.Attributes;
using SyraLin.Scene;

namespace SyraLin.Draw.Components
{
	public class Trail : Node, INodeAttachment
	{
		/// <summary>
		/// Clears the static setter factory. GetSetDelegate dereferences it, so one of the init
		/// hooks below must run before any tag lookup falls through to it.
		/// </summary>
		[SyraLin.Base.MergerCustomReset]
		internal static void VersionChangeReset()
		{
			CompilerReflectionInit();
		}

		internal static void VersionChangeRestart()
		{
			CompilerInit();
		}

		internal static void VersionChangeInit()
		{
			CompilerInit();
		}

		/// <summary>
		/// The base constructor always receives true, and only this constructor's flag decides
		/// whether position and volume are computed here. A derived constructor can pass false and
		/// do it after its own setup.
		/// </summary>
		public Trail(Scene _scene, INodeLink _link = null, bool _bFinalConstructor = true)
			: base(_scene, _link, true)
		{
			// The drawable must exist before UpdatePositionAndVolume, since CalculateNodeVolume
			// reads its bounding box. The null check there covers any call that arrives before
			// this assignment.
			m_TrailDrawable = new TrailDrawable(_scene.Device);

			AddAttachment(this);

			if(_bFinalConstructor)
				UpdatePositionAndVolume();
		}

		protected override void BeginUpdate()
		{
			base.BeginUpdate();

			// Rebuilding here means that several dirtying setters or moves within one update cost
			// a single path rebuild.
			if(m_bPathDirty)
				UpdatePath();
		}

		protected override BoundingBox CalculateNodeVolume()
		{
			if(m_TrailDrawable == null)
				return base.CalculateNodeVolume();

			return m_TrailDrawable.BoundingBox;
		}

		protected override void CollectNodeDrawables(NodeList list, int contextId)
		{
			base.CollectNodeDrawables(list, contextId);

			list.AddDrawable(this, m_TrailDrawable, contextId, m_SortOrder);
		}

		/// <summary>
		/// Compares the source's and this node's world positions with the last values seen, and
		/// marks the path dirty only on an actual change, so notifications without movement trigger
		/// no rebuild. The drawable's local coordinates are synced on every call regardless.
		/// </summary>
		public void OnMasterPositionChanged()
		{
			if(m_ReferenceSource != null)
			{
				var newPosition = m_ReferenceSource.WorldCoordinates.Base;

				m_bPathDirty |= m_OldSource != newPosition;

				m_OldSource = newPosition;
			}

			var currPosition = WorldCoordinates.Base;

			m_bPathDirty |= m_OldTarget != currPosition;

			m_OldTarget = currPosition;

			m_TrailDrawable.LocalCoordinates = LocalCoordinates;
		}

		private void UpdatePath()
		{
			// The flag is cleared first. The volume is updated even with no reference source, and
			// then the drawable keeps whatever path it last had.
			m_bPathDirty = false;

			if(m_ReferenceSource != null)
			{
				var posSource = m_ReferenceSource.WorldCoordinates.Base;
				var posTarget = WorldCoordinates.Base;
				// With Tessellation 2 there are 4 points and step is 1/3, so f runs 0, 1/3, 2/3, 1
				// and Sin(f*pi) is 0, about 0.87, about 0.87, about 0. Both ends sit on the
				// straight line and the middle rises by up to OffsetY. With Tessellation 0 only
				// the two end points are made.
				var nmbPoints = 2 + m_iTessellationAmount;
				var step = 1.0f / (nmbPoints - 1);
				var f = 0.0f;
				var path = new Vector3[nmbPoints];
				for(var i = 0; i < nmbPoints; i++)
				{
					var lerp = Vector3.Lerp(posSource, posTarget, f);
					var offY = (float)System.Math.Sin(f * System.Math.PI) * m_fOffsetY;

					lerp.Y += offY;

					path[i] = lerp;

					f += step;
				}

				m_TrailDrawable.SetPath(path);
			}

			// So bounding box and visibility gets updated.
			UpdatePositionAndVolume();
		}

		public override object GetSetDelegate(uint tag)
		{
			// Base node tags take priority, and only unknown tags fall through to the setter
			// factory built for Trail.
			var res = base.GetSetDelegate(tag);
			if(res != null)
				return res;

			return s_TrailSetterFactory.GetSetter(tag, this);
		}

		public void SetTexture(string path, ResourceManager resManager = null)
		{
			// Without an explicit manager, the owning scene's resource manager loads the texture.
			if(resManager == null)
				resManager = ((Scene)m_Scene).ResourceManager;

			m_TrailDrawable.SetTexture(path, resManager);
		}

		public void SetNormalTexture(string path, ResourceManager resManager = null)
		{
			if(resManager == null)
				resManager = ((Scene)m_Scene).ResourceManager;

			m_TrailDrawable.SetNormalTexture(path, resManager);
		}


		[Browsable(false)]
		public string TexturePath
		{
			set
			{
				// Null or empty paths are ignored, so the current texture stays in place.
				if(!string.IsNullOrEmpty(value))
					SetTexture(value);
			}
		}

		[Browsable(false)]
		public string NormalTexturePath
		{
			set
			{
				if(!string.IsNullOrEmpty(value))
					SetNormalTexture(value);
			}
		}

		[Browsable(false)]
		public ITexture2D ParamTexture
		{
			set { m_TrailDrawable.ParamTexture = value; }
		}

		[Browsable(false)]
		public float[] ScaleSamples
		{
			set
			{
				m_TrailDrawable.ScaleSamples = value;
				// Scale samples, thickness, alignment and rotations change the generated geometry,
				// so these setters dirty the path, while the purely visual setters only forward
				// their value.
				m_bPathDirty = true;
			}
		}

		[DefaultValue(false)]
		public bool EnableLight
		{
			set { m_TrailDrawable.EnableLight = value; }
		}

		[DefaultValue(true)]
		public bool DepthWrite
		{
			set { m_TrailDrawable.DepthWrite = value; }
		}

		[DefaultValue(true)]
		public bool DepthTestEnabled
		{
			set { m_TrailDrawable.DepthTestEnabled = value; }
		}

		[DefaultValue(true)]
		public bool TwoSided
		{
			set { m_TrailDrawable.TwoSided = value; }
		}

		[CanInterpolate,
		 CanAnimate]
		[StepHint(0.1f)]
		[DefaultValue(1f)]
		public float Thickness
		{
			set
			{
				m_TrailDrawable.Thickness = value;
				m_bPathDirty = true;
			}
		}

		[DefaultValue(TrailDrawable.EAlignMode.WorldXZ)]
		public TrailDrawable.EAlignMode AlignMode
		{
			set
			{
				m_TrailDrawable.AlignMode = value;
				m_bPathDirty = true;
			}
		}

		[DefaultValue(TrailDrawable.ETextureMapping.Stretch)]
		public TrailDrawable.ETextureMapping TextureMapping
		{
			set { m_TrailDrawable.TextureMapping = value; }
		}

		[DefaultValue(TrailDrawable.ETextureClipMode.Clip)]
		public TrailDrawable.ETextureClipMode TextureClipMode
		{
			set { m_TrailDrawable.TextureClipMode = value; }
		}

		public TrailDrawable.EBlendMode BlendMode
		{
			set { m_TrailDrawable.BlendMode = value; }
		}

		[ExpandableObject]
		[CanInterpolate,
		 CanAnimate]
		[VectorDefaultValue(1f)]
		public Vector4 Color
		{
			set { m_TrailDrawable.Color = value; }
		}

		[ExpandableObject]
		[StepHint(0.1f)]
		[CanInterpolate,
		 CanAnimate]
		public Vector4 TextureSplits
		{
			set { m_TrailDrawable.TextureSplits = value; }
		}

		[CanInterpolate,
		 CanAnimate]
		[StepHint(0.1f)]
		public float TextureOffset
		{
			set { m_TrailDrawable.TextureOffset = value; }
		}

		[CanInterpolate,
		 CanAnimate]
		[StepHint(0.1f)]
		public float RangeStart
		{
			set { m_TrailDrawable.RangeStart = value; }
		}

		[CanInterpolate,
		 CanAnimate]
		[StepHint(0.1f)]
		public float RangeEnd
		{
			set { m_TrailDrawable.RangeEnd = value; }
		}

		[CanInterpolate,
		 CanAnimate]
		[StepHint(0.1f)]
		public float FadeStart
		{
			set { m_TrailDrawable.FadeStart = value; }
		}

		[CanInterpolate,
		 CanAnimate]
		[StepHint(0.1f)]
		public float FadeEnd
		{
			set { m_TrailDrawable.FadeEnd = value; }
		}

		[CanInterpolate,
		 CanAnimate]
		[StepHint(0.1f)]
		public float AlphaTest
		{
			set { m_TrailDrawable.AlphaTest = value; }
		}

		[ExpandableObject]
		[CanInterpolate,
		 CanAnimate]
		public float RotationAngle
		{
			set
			{
				// The value is given in degrees and stored on the drawable in radians.
				m_TrailDrawable.RotationAngle = MathTools.DegreesToRadians(value);
				m_bPathDirty = true;
			}
		}

		[ExpandableObject]
		[CanInterpolate,
		 CanAnimate]
		public float OuterRotationAngle
		{
			set
			{
				m_TrailDrawable.OuterRotationAngle = MathTools.DegreesToRadians(value);
				m_bPathDirty = true;
			}
		}

		[CanInterpolate,
		 CanAnimate]
		public int Tessellation
		{
			set
			{
				// This is the number of extra points between the two ends, so the path has this
				// value plus two points.
				m_iTessellationAmount = value;

				m_bPathDirty = true;
			}
		}

		[Browsable(false)]
		public Node ReferenceSource
		{
			set
			{
				// Detaches from the previous source before attaching to the new one, so this
				// setter leaves the trail registered with at most one source.
				if(m_ReferenceSource != null)
					m_ReferenceSource.RemoveAttachment(this);

				m_ReferenceSource = value;

				if(m_ReferenceSource != null)
					m_ReferenceSource.AddAttachment(this);

				// With an empty bounding box the path is built at once, so bounds and visibility
				// are valid right away. Otherwise the rebuild waits for the next BeginUpdate.
				if(m_TrailDrawable.BoundingBox == SyraLin.Math.BoundingBox.Empty)
					UpdatePath();
				else
					m_bPathDirty = true;
			}
		}

		[CanInterpolate,
		 CanAnimate]
		[StepHint(0.1f)]
		public float OffsetY
		{
			set
			{
				m_fOffsetY = value;

				// UpdatePath lifts the arc by OffsetY in every align mode, so the path is rebuilt.
				m_bPathDirty = true;
			}
		}

		private static SyraLin.Control.ControlSetterFactory s_TrailSetterFactory = new SyraLin.Control.ControlSetterFactory(typeof(Trail));

		TrailDrawable m_TrailDrawable;

		int m_iTessellationAmount;

		Node m_ReferenceSource;
		float m_fOffsetY;

		bool m_bPathDirty;
		/// <summary>
		/// These are the last positions seen by OnMasterPositionChanged and are used only to detect
		/// movement.
		/// </summary>
		Vector3 m_OldSource = new Vector3();
		Vector3 m_OldTarget = new Vector3();

		public static void CompilerReflectionInit() { s_TrailSetterFactory = null; }
		public static void CompilerInit() { s_TrailSetterFactory = new SyraLin.Control.ControlSetterFactory(typeof(Trail)); }
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
		public static void CompilerOnVersionChange () { Frontend.VersionManager.ResetCounter++; }
	}
}
