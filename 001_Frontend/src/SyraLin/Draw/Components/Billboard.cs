/*
 * Draws a textured quad that faces the camera, or follows another axis, through a material object.
 * Most property setters either store a field that Draw reads or push a value into the material.
 * Draw runs for each render pass and does the per-frame work in order: it finds the camera
 * direction, picks the sprite-sheet frame from the timer, derives the UV offsets, rebuilds the
 * vertex data, sets the orientation from the alignment mode, then applies the material and draws.
 * The vertex signature, the pipeline flag, the camera tag and the setter factory are static and
 * shared by every instance. The first constructor run after the statics are reset registers the
 * pipeline again.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using IxraNia.Shared.Attributes;
using SyraLin.Base;
using SyraLin.Control;
using SyraLin.Display;
using SyraLin.Math;
using SyraLin.Math.Attributes;
using SyraLin.Scene;

namespace SyraLin.Draw.Components
{
	public class Billboard : Node, IDrawable
	{
		/// <summary>
		/// Clears the shared static state; VersionChangeRestart or VersionChangeInit must run
		/// afterwards to rebuild the tag and the setter factory.
		/// </summary>
		[SyraLin.Base.MergerCustomReset]
		internal static void VersionChangeReset()
		{
			// This leaves s_PipelineIsRegistered false, so the next Billboard constructed
			// activates the pipeline again and recreates the vertex signature.
			ResetStatics();
		}

		internal static void VersionChangeRestart()
		{
			InitializeStatics();
		}

		internal static void VersionChangeInit()
		{
			IncrementResetCounter();
			InitializeStatics();
		}

		public enum AlignMode
		{
			Camera = 0,
			LockWorldYAxis = 1,
			LockObjectXAxis = 2,
			Arbitrary = 3,
			ReferenceNode = 4,
			LockParentYAxis = 5,
		}

		public enum OffsetMode
		{
			Relative = 0,
			AbsoluteObject = 1,
			AbsoluteCamera = 2,
		}

		public enum EAnimationMode
		{
			Loop = 0,
			Mirror = 1,
			Clamp = 2,
			Shuffle = 3,
		}

		public enum ETimeSyncMode
		{
			Scene = 0,
			Phase = 1,
		}


		/// <summary>
		/// The value is only stored here and takes effect in the alignment switch of the next Draw.
		/// </summary>
		[DefaultValue(0)]
		[CategoryAttribute("Billboard"), DisplayNameAttribute("Alignment mode"), CanAnimate]
		public AlignMode BillboardAlignMode
		{
			set { m_AlignMode = value; }
		}

		/// <summary>
		/// The cast is not range-checked; a value outside 0 to 5 matches no case in Draw, so the
		/// material keeps its previous orientation settings.
		/// </summary>
		public void SetBillboardAlignMode(Int32 value)
		{
			this.BillboardAlignMode = (AlignMode) value;
		}

		[CategoryAttribute("Billboard"), DisplayNameAttribute("Offset mode"), CanAnimate, DefaultValue(0)]
		public OffsetMode BillboardOffsetMode
		{
			set
			{
				m_OffsetMode = value;

				// The material's CameraOffsetMode is 0 when there is no offset, otherwise the
				// OffsetMode plus one: Relative gives 1, AbsoluteObject gives 2 and AbsoluteCamera
				// gives 3.
				if (m_OffsetTowardsCamera == 0.0f)
				{
					m_Material.CameraOffsetMode = 0;
				}
				else
				{
					m_Material.CameraOffsetMode = (int)value + 1;
				}

				m_Material.OffsetToCamera = m_OffsetTowardsCamera;
			}
		}

		public void SetBillboardOffsetMode(Int32 value)
		{
			this.BillboardOffsetMode = (OffsetMode) value;
		}


		[DisplayName("Offset towards camera"), Category("Billboard"), CanAnimate, CanInterpolate]
		public float OffsetTowardsCamera
		{
			set
			{
				m_OffsetTowardsCamera = value;

				// Uses the same rule as BillboardOffsetMode, so the material stays consistent
				// whichever of the two properties is set last.
				if (m_OffsetTowardsCamera == 0.0f)
				{
					m_Material.CameraOffsetMode = 0;
				}
				else
				{
					m_Material.CameraOffsetMode = (int)m_OffsetMode + 1;
				}

				m_Material.OffsetToCamera = m_OffsetTowardsCamera;
			}
		}



		[Category("Billboard"), VectorDefaultValue(1.0f), FloatRange(0.0f, 1.0f), StepHint(0.1f), ExpandableObject, CanAnimate, CanInterpolate]
		public Vector4 Color
		{
			set
			{
				m_Material.Color = value;
				// An alpha of exactly zero hides the node: CollectNodeDrawables then skips it, so
				// Draw is not called at all.
				m_Invisible = (value.W == 0.0f);
			}
		}


		/// <summary>
		/// When resManager is null, the resource manager of the node's scene is used instead.
		/// </summary>
		public void SetTexture(String path, ResourceManager resManager = null)
		{
			if (resManager == null)
			{
				resManager = ((Scene)m_Scene).ResourceManager;
			}

			m_Material.SetTexture(resManager, path);
		}

		public void SetMaskTexture(String path, ResourceManager resManager = null)
		{
			if (resManager == null)
			{
				resManager = ((Scene)m_Scene).ResourceManager;
			}

			m_Material.SetMaskTexture(resManager, path);
		}

        [Browsable(false)]
		public String TexturePath
		{
			set
			{
                // A null or empty path is ignored and the current texture is kept.
                if (!string.IsNullOrEmpty(value))
                    SetTexture(value);
			}
		}


		[Category("Billboard"), DisplayName("Size"),
		 VectorDefaultValue(1.0f), FloatRange(0.0f, 1.0f), StepHint(0.10f),
		 ExpandableObject, CanAnimate, CanInterpolate]
		public Vector2 Scale
		{
			set
			{
				m_Scale = value;
				// m_Scale is kept as well because BoundingBox and the ReferenceNode alignment in
				// Draw read it.
				m_Material.Scale = new Vector4(value, 0.0f, 0.0f);
			}
		}

		[Browsable(false)]
		public Single GlowAlpha
		{
			set { }
		}


		[Category("Billboard"), Browsable(false), DisplayName("Reference node")]
		public Node ReferenceNode
		{
			set { m_ReferenceNode = value; }
		}


		[DefaultValue(0.0f), Category("Billboard"), DisplayName("Alpha test value"), StepHint(0.1f), FloatRange(0.0f, 1.0f), CanAnimate, CanInterpolate]
		public float AlphaTest
		{
			set { m_Material.AlphaTestRef = value; }
		}


		[Category("Billboard"), VectorDefaultValue(0.0f), FloatRange(0.0f, 1.0f), StepHint(0.1f), ExpandableObject, CanAnimate, CanInterpolate]
		public Vector3 Pivot { set { m_Material.Pivot = new Vector4(value, 0.0f); } }

		[Category("Billboard"), DefaultValue(false), DisplayName("Two sided"), CanAnimate]
		public Boolean TwoSided
		{
			set { m_TwoSided = value; }
		}

		[Browsable(false)]
		public float HardnessModifier
		{
			set { }
		}

		[Browsable(false), ExpandableObject]
		public SyraLin.Math.Vector3 DistortionallOff
		{
			set { }
		}

		[Category("Billboard"), DisplayName("LOD bias"), FloatRange(0.0f, 1.0f), StepHint(0.1f), DefaultValue(0.0f), CanAnimate, CanInterpolate]
		public float LodBias
		{
			set { m_Material.LodBias = value; }
		}


		/// <summary>
		/// m_Invisible is true while the color alpha is zero.
		/// </summary>
		private bool m_TwoSided;
		private bool m_NoYAlign;
		private bool m_Invisible;

		private AlignMode m_AlignMode;
		private OffsetMode m_OffsetMode;
		private float m_OffsetTowardsCamera;

		/// <summary>
		/// Holds the shader values for this billboard; Draw writes the per-frame values into it and
		/// then calls Apply.
		/// </summary>
		private global::Billboard m_Material;
		/// <summary>
		/// Describes a 16-byte vertex made of a float2 position and a float2 texcoord; all
		/// instances share it.
		/// </summary>
		private static IDataSignature s_BillboardVertexSignature;
		private static bool s_PipelineIsRegistered = false;
		/// <summary>
		/// Holds 16 bytes per vertex and 4 vertices per quad; ResizeBufferIfNecessary allocates it
		/// and UpdateBillboardVertices fills it.
		/// </summary>
		private byte[] m_BillboardVertexData;
		/// <summary>
		/// A CRC32 tag that Draw uses to find the camera-position slot in instanceData[1];
		/// InitializeStatics computes it again.
		/// </summary>
		private static UInt32 s_CamerBaseTag = SyraLin.Math.Base.Crc32.FromString("CameraPosition");
		private Node m_ReferenceNode;
		/// <summary>
		/// Resolves animation tags to this class's property setters for GetSetDelegate.
		/// </summary>
		static ControlSetterFactory s_BillboardSetterFactory = new ControlSetterFactory(typeof(Billboard));


		/// <summary>
		/// -1 means that no animation is running, and Draw then shows InitialFrame.
		/// </summary>
		private Int32 m_iCurrentFrame;
		/// <summary>
		/// The phase time at which playback started; Draw counts frames from this moment.
		/// </summary>
		private float m_LastTime;
		private System.Random m_Random;
		private SyraLin.Base.ITimer m_PhaseTimer;
		/// <summary>
		/// In Shuffle mode this holds the last unshuffled frame count, so a new random frame is
		/// picked only when that count advances.
		/// </summary>
		private Int32 m_iPreviousFrame;
		/// <summary>
		/// Written by UpdateUV and read by UpdateBillboardVertices; the 0.5 it includes cancels the
		/// -0.5 applied there.
		/// </summary>
		private Vector2 m_TextureOffset;

		/// <summary>
		/// Passing finalConstructor as false defers UpdatePositionAndVolume to a derived
		/// constructor.
		/// </summary>
		public Billboard(Scene scene, INodeLink link, SyraLin.Base.ITimer _phaseTimer = null, bool finalConstructor = true)
			: base(scene, link, true)
		{
			m_PhaseTimer = _phaseTimer;
			IDevice device = scene.Device;

			// Pipeline activation
			if (!s_PipelineIsRegistered)
			{
				// The flag is set before activation, so only the first constructor after a static
				// reset activates the pipeline and builds the signature.
				s_PipelineIsRegistered = true;
				BillboardPipelineActivator.Activte(device);

				// TEXCOORD sits at byte 8 and the stride is 16 bytes, which matches the four
				// floats per vertex written in UpdateBillboardVertices.
				s_BillboardVertexSignature = device.CreateDataSignature(new DataSignatureElement[]
				{
					new DataSignatureElement{Name = "POSITION", Format = Format.R32G32_Float, Offset = 0},
					new DataSignatureElement{Name = "TEXCOORD", Format = Format.R32G32_Float, Offset = 2 * 4},
				}, 4 * (2 + 2));
			}


			m_Material = new global::Billboard(device);

			// The field initializer has already set m_Scale to (1,1), so the material starts with
			// a 1×1 size.
			m_Material.Scale = new Vector4(m_Scale, 0.0f, 0.0f);
			m_Material.AdditionalTransform = Matrix.Identity;
			m_Material.Color = Vector4.One;

			// Rows and columns start at 1, so the frame arithmetic in Draw never divides by zero
			// with the defaults.
			SpriteRows = 1;
			SpriteColumns = 1;
			m_iCurrentFrame = -1;
            AnimationFramesPerSecond = 25;
			// The seed is the clock tick count truncated to int and drives only the Shuffle frame
			// choice.
			m_Random = new Random((int)DateTime.Now.Ticks);
			// This runs the UVSize quad-limit check and CheckForTessellation; with size 1 and zero
			// position and speed, the billboard is not tessellated.
			UVSize = new Vector2(1.0f, 1.0f);
			UVZoom = new Vector2(1.0f, 1.0f);

			if (finalConstructor)
			{
				UpdatePositionAndVolume();
			}
		}

		private Boolean m_bTessellateBillboard;
		
		/// <summary>
		/// The buffer needs vertices × 4 floats × 4 bytes. It is reallocated only when that size
		/// changes, and UpdateBillboardVertices overwrites it completely otherwise.
		/// </summary>
		private void ResizeBufferIfNecessary(Int32 _iVertexCount)
		{
			Int32 i;
			
			i = _iVertexCount * 4 * 4;
			
			if ((m_BillboardVertexData == null) || (m_BillboardVertexData.Length != i))
			{
				m_BillboardVertexData = new Byte[i];
			}
		}
        
        
		/// <summary>
		/// Setters of the base Node take priority; the factory is consulted only for tags the base
		/// does not handle.
		/// </summary>
		public override object GetSetDelegate(uint tag)
		{
			object result = base.GetSetDelegate(tag);

			if (result != null)
				return result;

			return s_BillboardSetterFactory.GetSetter(tag, this);
		}


		private Vector3 m_Rotate = Vector3.Zero;

        private Vector2 m_Scale = new Vector2(1f, 1f);

        /// <summary>
        /// Draw uses at least 1 frame per second, so a value of 0 does not divide by zero.
        /// </summary>
        [Category("Texture coordinates"), DisplayName("FPS"),
         DefaultValue((0x19)), IntegerRange(1, 0x3c)]
        public Int32 AnimationFramesPerSecond { private get; set; }

        [CanAnimate, Category("Texture coordinates"), DisplayName("Play animation")]
        public Boolean PlayAnimation { private get; set; }

        [Category("Texture coordinates"), DisplayName("Reverse animation"), CanAnimate]
        public Boolean ReverseAnimation { private get; set; }

        /// <summary>
        /// Shown while the animation is not playing; during playback, frames are counted forward
        /// from it.
        /// </summary>
        [DisplayName("Initial frame"), CanAnimate, Category("Texture coordinates"),
         IntegerRange(0, Int32.MaxValue)]
        public Int32 InitialFrame { private get; set; }

        [Category("Texture coordinates"), DisplayName("Animation mode")]
        public EAnimationMode AnimationMode { private get; set; }

        public void SetAnimationMode(Int32 value)
        {
            this.AnimationMode = (EAnimationMode) value;
        }

        /// <summary>
        /// Must stay at least 1, together with SpriteColumns: Draw takes frame indices modulo rows
        /// × columns and divides by the column count.
        /// </summary>
        [DisplayName("Sprite rows"), Category("Texture coordinates"), IntegerRange(1, Int32.MaxValue),
         DefaultValue(1)]
        public Int32 SpriteRows { private get; set; }

        [DisplayName("Sprite columns"), Category("Texture coordinates"), DefaultValue(1),
         IntegerRange(1, Int32.MaxValue)]
        public Int32 SpriteColumns { private get; set; }

        /// <summary>
        /// Phase uses the timer passed to the constructor, and falls back to the scene timer when
        /// there is none.
        /// </summary>
        [Category("Texture coordinates"), DisplayName("Time syncronization mode")]
        public ETimeSyncMode TimeSyncMode { private get; set; }
        
        [Category("Texture coordinates")]
        public Single HorizontalOffset { private get; set; }

        [Category("Texture coordinates")]
        public Single HorizontalSpeed { private get; set; }

        [Category("Texture coordinates")]
        public Single VerticalOffset { private get; set; }

        [Category("Texture coordinates")]
        public Single VerticalSpeed { private get; set; }

        /// <summary>
        /// A single quad can only show texcoords inside one tile, so a repeating, shifted or
        /// scrolling texture is split at the tile borders.
        /// </summary>
        private void CheckForTessellation()
        {
            m_bTessellateBillboard = (((UVSize.X > 1.0f) || (UVSize.Y > 1.0f)) ||
                (UVPosition.X != 0.0f) || (UVPosition.Y != 0.0f) || (UVSpeed.X != 0.0f) || (UVSpeed.Y != 0.0f));
        }
        
        private Vector2 m_UVPosition;
        
        /// <summary>
        /// The number of quads from the last vertex build, which is passed to DrawQuads.
        /// </summary>
        private Int32 m_iQuadCount;
        
        private Vector2 m_UVSize;
        
        [CanInterpolate, ExpandableObject, Category("Billboard"),
         CanAnimate, StepHint(0.1f)]
        public Vector2 UVPosition
        {
            private get { return m_UVPosition; }

            set
            {
                m_UVPosition = value;

                CheckForTessellation();
            }
        }

        [CanAnimate, Category("Billboard"), StepHint(0.1f),
         VectorDefaultValue(1.0f), CanInterpolate, FloatRange(0.01f, Single.MaxValue), ExpandableObject]
        public Vector2 UVSize
        {
            private get { return m_UVSize; }

            set
            {
                // Each axis is allowed a margin of 3 quads, so a size of (2, 1.5) gives ceil(5) ×
                // ceil(4.5) = 5 × 5 = 25 quads.
                Int32 iCalculatedQuads = (Int32)(System.Math.Ceiling((double)(value.X + 3.0f)) * System.Math.Ceiling((double)(value.Y + 3.0f)));

                if (iCalculatedQuads > Main.MaxQuadsPerDrawCall)
                    throw new ArgumentOutOfRangeException(String.Format("Zoom.\nToo many quads in the billboard. The amount of quads may not exceed {0}. Calculated amount of quads = {1}", Main.MaxQuadsPerDrawCall, iCalculatedQuads));

                // Stored only after the check passes, so a rejected size leaves the previous value
                // in place.
                m_UVSize = value; CheckForTessellation();
            }
        }
        
        private Vector2 m_UVSpeed;
        
        [Category("Billboard"), StepHint(0.10f), ExpandableObject, CanInterpolate, CanAnimate]
        public Vector2 UVSpeed
        {
            private get { return m_UVSpeed; }

            set
            {
                m_UVSpeed = value;

                CheckForTessellation();
            }
        }

        /// <summary>
        /// Draw overwrites this and UVOffset every frame with the current sprite cell, so values
        /// set from outside do not persist.
        /// </summary>
        [StepHint(0.1f), ExpandableObject, Category("Billboard"), CanAnimate, Browsable(false),
         VectorDefaultValue(1.0f), CanInterpolate]
        public Vector2 UVZoom { private get; set; }

        [CanInterpolate, ExpandableObject, Category("Billboard"),
         CanAnimate, StepHint(0.1f), Browsable(false)]
        public Vector2 UVOffset { private get; set; }

        [DisplayName("Depth Write"), Category("Billboard"), DefaultValue(false)]
        public Boolean DepthWrite
        {
            set
            {
                m_Material.DepthWrite = value;
            }
        }

		/// <summary>
		/// Only a visible billboard is queued, with the node itself as the drawable.
		/// </summary>
		protected override void CollectNodeDrawables(NodeList list, int contextId)
		{
			if (m_Invisible)
				return;

			list.AddDrawable(this, this, contextId, m_SortOrder);
		}

		/// <summary>
		/// Fills the vertex data: one quad from -0.5 to 0.5, or, when the texture tiles or scrolls,
		/// one quad per texture tile, cut where the texture coordinate
		/// (x + m_TextureOffset - 0.5) * UVSize crosses a whole number. Vertices are float2
		/// position and float2 texcoord, in the order (0,0) (1,0) (1,1) (0,1) of each quad.
		/// </summary>
		private void UpdateBillboardVertices()
		{
			// When not tessellated, the cuts are just 0 and 1, so a single quad maps texcoords
			// straight from 0 to 1.
			Single[] xCuts = m_bTessellateBillboard ? GetTileCuts(m_TextureOffset.X, UVSize.X) : new Single[] { 0.0f, 1.0f };
			Single[] yCuts = m_bTessellateBillboard ? GetTileCuts(m_TextureOffset.Y, UVSize.Y) : new Single[] { 0.0f, 1.0f };
			// The texture coordinate at the billboard's left or top edge; UpdateUV makes it equal
			// to speed × time + UVPosition × UVSize.
			Single xStart = m_bTessellateBillboard ? (m_TextureOffset.X - 0.5f) * UVSize.X : 0.0f;
			Single yStart = m_bTessellateBillboard ? (m_TextureOffset.Y - 0.5f) * UVSize.Y : 0.0f;
			Single xSize = m_bTessellateBillboard ? UVSize.X : 1.0f;
			Single ySize = m_bTessellateBillboard ? UVSize.Y : 1.0f;

			// There is one quad per cell between adjacent cuts, so 3 x-cuts and 2 y-cuts give 2
			// quads.
			m_iQuadCount = (xCuts.Length - 1) * (yCuts.Length - 1);
			ResizeBufferIfNecessary(m_iQuadCount * 4);
			Single[] vertices = new Single[m_iQuadCount * 16];
			Int32 v = 0;
			for (Int32 j = 0; j < yCuts.Length - 1; ++j)
			{
				// The tile is the one holding the cell's middle, so both cell edges map into [0, 1].
				Single yTile = (Single)System.Math.Floor(yStart + (yCuts[j] + yCuts[j + 1]) * 0.5f * ySize);
				for (Int32 i = 0; i < xCuts.Length - 1; ++i)
				{
					Single xTile = (Single)System.Math.Floor(xStart + (xCuts[i] + xCuts[i + 1]) * 0.5f * xSize);
					for (Int32 corner = 0; corner < 4; ++corner)
					{
						Single x = (corner == 1 || corner == 2) ? xCuts[i + 1] : xCuts[i];
						Single y = (corner >= 2) ? yCuts[j + 1] : yCuts[j];
						vertices[v++] = x - 0.5f;
						vertices[v++] = y - 0.5f;
						// Subtracting the tile index maps the quad into a single texture tile; the
						// V coordinate on the next line is also flipped.
						vertices[v++] = xStart + x * xSize - xTile;
						vertices[v++] = 1.0f - (yStart + y * ySize - yTile);
					}
				}
			}
			// The byte buffer was sized from the same quad count, so the 16 floats per quad (4
			// bytes each) fill it exactly.
			Buffer.BlockCopy(vertices, 0, m_BillboardVertexData, 0, vertices.Length * 4);
		}

		/// <summary>
		/// Returns the fractions of the billboard's extent at which the texture coordinate crosses
		/// a whole number, with 0 and 1 as the ends. For an offset of 0.75 and a size of 1, start
		/// is 0.25, and the only crossing is at 1, which gives {0, 0.75, 1}.
		/// </summary>
		private static Single[] GetTileCuts(Single _offset, Single _size)
		{
			System.Collections.Generic.List<Single> cuts = new System.Collections.Generic.List<Single>();
			cuts.Add(0.0f);
			Single start = (_offset - 0.5f) * _size;
			// The loop starts at the first whole number above start, so an integer start does not
			// add a duplicate cut at 0.
			for (Single k = (Single)System.Math.Floor(start) + 1.0f; k < start + _size; k += 1.0f)
			{
				cuts.Add((k - start) / _size);
			}
			cuts.Add(1.0f);
			return cuts.ToArray();
		}

		/// <summary>
		/// With speed 0.1, time 10, size 2 and position 0, the offset is 0.5 + 0.5 = 1.0, and
		/// UpdateBillboardVertices then gets xStart = (1.0 − 0.5) × 2 = 1.0.
		/// </summary>
		private void UpdateUV(Single _time)
		{
			m_TextureOffset = new Vector2((((this.UVSpeed.X * _time) / this.UVSize.X) + this.UVPosition.X) + 0.5f,
                (((this.UVSpeed.Y * _time) / this.UVSize.Y) + this.UVPosition.Y) + 0.5f);
			m_Material.TextureOffsetZoom = new Vector4(this.UVOffset.X, this.UVOffset.Y, this.UVZoom.X, this.UVZoom.Y);
		}


		//
		//	Draw
		//


		public void Draw(UInt32 renderPassKey, IDeviceContext deviceContext, IInstanceData[] instanceData, CoordinateSystem position)
		{
			// instanceData[1] carries the camera position, which is looked up by its CRC32 tag.
			Int32 iSlotCameraBase = instanceData[1].GetSlotByTag(s_CamerBaseTag);
			Vector3 v0 = (Vector3)instanceData[1].GetValue(iSlotCameraBase);

			CoordinateSystem thisCS = this.WorldCoordinates;
			// The camera position is moved into the node's object space; its length is the
			// distance to the camera.
			Vector3 v1 = thisCS.GetTransformedDirectionReverse(v0 - thisCS.Base);
			Single fDistanceFromCamera = v1.Length();

			// When the camera sits exactly on the node origin, the previous ObjectToCamera is
			// kept, which avoids normalizing a zero vector.
			if (v1.LengthSquared() > 0)
			{
				v1.Normalize();

				m_Material.ObjectToCamera = new Vector4(v1, fDistanceFromCamera);
			}

			
		Int32 iTotalSprites;
        Single SpriteDuration;
        Single PhaseTime;
        Int32 LocalCurrentFrame;
        Int32 LocalInitialFrame;
        Int32 iSpriteColumn;
        Int32 iSpriteRow;


        iTotalSprites = this.SpriteRows * this.SpriteColumns;
        SpriteDuration = 1.0f / (System.Math.Max(1, this.AnimationFramesPerSecond));


        if (this.TimeSyncMode == ETimeSyncMode.Scene || m_PhaseTimer == null)
            PhaseTime = this.Scene.Timer.Time;
        else
            PhaseTime = m_PhaseTimer.Time;


        // Records the start time on the first frame of playback; because frame 558 resets the
        // frame to -1 when playback stops, enabling it again restarts from InitialFrame.
        if (m_iCurrentFrame == -1 && PlayAnimation)
        {
            m_LastTime = PhaseTime;
        }

        if (m_iCurrentFrame != -1 && !PlayAnimation)
            m_iCurrentFrame = -1;

        if (PlayAnimation)
        {
            // With InitialFrame 2, 25 frames per second and 0.5 s elapsed, this gives 2 + 12 = 14.
            LocalInitialFrame = this.InitialFrame + (int)((PhaseTime - m_LastTime) / SpriteDuration);


            switch (this.AnimationMode)
            {
                case EAnimationMode.Loop:
                    // With 4 sprites, 14 wraps to 2.
                    m_iCurrentFrame = LocalInitialFrame % iTotalSprites;
                    break;

                case EAnimationMode.Mirror:
                    // The period is (n − 1) × 2, so 4 sprites play 0 1 2 3 2 1; a single sprite
                    // stays at 0.
                    m_iCurrentFrame = iTotalSprites > 1 ? LocalInitialFrame % ((iTotalSprites - 1) * 2) : 0;

                    // Maps the descending half back onto the sheet; with 4 sprites, index 4
                    // becomes 2*4-4-2 = 2.
                    if (m_iCurrentFrame >= iTotalSprites)
                        m_iCurrentFrame = (2 * iTotalSprites) - m_iCurrentFrame - 2;
                    break;

                case EAnimationMode.Clamp:
                    // Playback stops on the last sprite and stays there.
                    m_iCurrentFrame = System.Math.Min(LocalInitialFrame, iTotalSprites - 1);
                    break;

                case EAnimationMode.Shuffle:
                    // A new random frame is chosen only when the frame count advances, so each
                    // random frame lasts one SpriteDuration.
                    if (LocalInitialFrame != m_iPreviousFrame || m_iCurrentFrame == -1)
                        m_iCurrentFrame = m_Random.Next(iTotalSprites);
                    break;
            }


            switch (this.AnimationMode)
            {
                case EAnimationMode.Loop: case EAnimationMode.Mirror: case EAnimationMode.Clamp:
                    m_iPreviousFrame = m_iCurrentFrame;
                    break;

                case EAnimationMode.Shuffle:
                    m_iPreviousFrame = LocalInitialFrame;
                    break;
            }
        }


        // Wraps InitialFrame as well, so an initial frame beyond the sheet still selects a valid
        // sprite.
        LocalCurrentFrame = (m_iCurrentFrame == -1 ? this.InitialFrame : m_iCurrentFrame) % iTotalSprites;

        // Mirrors the index, so with 4 sprites frame 1 becomes 2.
        if (this.ReverseAnimation)
            LocalCurrentFrame = iTotalSprites - LocalCurrentFrame - 1;

        // Sprites are read row by row; with 3 columns, frame 4 is in column 1 of row 1.
        iSpriteColumn = LocalCurrentFrame % this.SpriteColumns;
        iSpriteRow = LocalCurrentFrame / this.SpriteColumns;

        // For a 3×2 sheet at frame 4, the offset is (1/3, 1/2) and the zoom is (1/3, 1/2).
        this.UVOffset = new Vector2(((float)iSpriteColumn) / ((float)this.SpriteColumns), (float)iSpriteRow / (float)this.SpriteRows);
        this.UVZoom = new Vector2(1.0f / this.SpriteColumns, 1.0f / this.SpriteRows);

		// Must run after UVOffset and UVZoom are set, so that the material receives this frame's
		// cell.
		UpdateUV(PhaseTime);
			
			
			// Rebuilt on every draw because m_TextureOffset changes over time while UVSpeed is
			// nonzero.
			UpdateBillboardVertices();

			switch (m_AlignMode)
			{
				case AlignMode.Camera:
					// The axes passed to the material are in object space, which is why the world
					// axis is transformed in reverse.
					m_Material.BillboardObjectYAxis = thisCS.GetTransformedDirectionReverse(new Vector3(0, 1, 0));
					m_Material.OrientationMode = m_NoYAlign ? 1 : 4;
					break;

				case AlignMode.LockWorldYAxis:
					m_Material.BillboardObjectYAxis = thisCS.GetTransformedDirectionReverse(new Vector3(0, 1, 0));
					m_Material.OrientationMode = 1;
					break;

				case AlignMode.LockObjectXAxis:
					m_Material.BillboardObjectXAxis = thisCS.GetTransformedDirectionReverse(new Vector3(1, 0, 0));
					m_Material.OrientationMode = 3;
					break;

				case AlignMode.Arbitrary:
					// The fixed unit axes are used as they are, without deriving them from the
					// node's world transform.
					m_Material.BillboardObjectXAxis = new Vector3(1, 0, 0);
					m_Material.BillboardObjectYAxis = new Vector3(0, 1, 0);
					m_Material.OrientationMode = 0;
					break;

				// The Y axis points from this node to the reference node; without a reference, or
				// when both positions coincide, it stays at (0,1,0).
				case AlignMode.ReferenceNode:
					Vector3 v2 = thisCS.Base;
					Vector3 v3 = new Vector3(0, 1, 0);

					if (m_ReferenceNode != null)
					{
						Vector3 v4 = m_ReferenceNode.WorldCoordinates.Base;
						Vector3 v5 = v4 - v2;

						if (v5.Length() != 0)
						{
							v3 = v5;
						}
					}

					// Returning here skips Apply and the draw call for this pass.
					if (v3.LengthSquared() <= Single.Epsilon)
						return;

					m_Material.BillboardObjectYAxis = thisCS.GetTransformedDirectionReverse(Vector3.Normalize(v3));
					m_Material.OrientationMode = 1;

					// The height becomes the distance to the reference node and the width keeps
					// the aspect ratio: a scale of (2,1) at a distance of 5 gives (10,5). The
					// material keeps this size until the Scale setter runs again.
					Vector2 v6 = m_Scale / m_Scale.Y;
					v6 = v6 * v3.Length();
					m_Material.Scale = new Vector4(v6, 0.0f, 0.0f);
					break;

				case AlignMode.LockParentYAxis:
					Vector3 v7 = new Vector3(0, 1, 0);
					// The up vector is transformed by the coordinate system passed to Draw and its
					// origin is removed, which leaves only the direction.
					v7 = Vector3.Transform(v7, position.Matrix) - position.Base;

					if (v7.LengthSquared() <= Single.Epsilon)
						return;
					m_Material.BillboardObjectYAxis = thisCS.GetTransformedDirectionReverse(Vector3.Normalize(v7));
					m_Material.OrientationMode = 1;
					break;
			}

			// When Apply returns false, nothing is drawn, although the material values set above
			// remain.
			if (!m_Material.Apply(renderPassKey, deviceContext, instanceData, position))
				return;

			deviceContext.SetPrimitiveTopology(PrimitiveTopology.TriangleList);
			// Draws m_iQuadCount quads from the buffer built this frame, using the shared vertex
			// signature.
			deviceContext.DrawQuads(s_BillboardVertexSignature, m_iQuadCount, m_BillboardVertexData, m_TwoSided);
		}

		//
		//	Volume
		//

		protected override BoundingBox CalculateNodeVolume()
		{
			// Transforms the local cube from BoundingBox by the world matrix.
			return BoundingBox.Transform(m_WorldCoordinates.Matrix);
		}



		[Browsable(false)]
		public BoundingBox BoundingBox
		{
			get
			{
				// A cube with a side equal to the larger scale component covers the quad whichever
				// way it is turned; a scale of (2,1) gives a cube from -1 to 1.
				Single fMaxScale = System.Math.Max(m_Scale.X, m_Scale.Y);
				return new BoundingBox(new Vector3(-0.5f * fMaxScale, -0.5f * fMaxScale, -0.5f * fMaxScale), new Vector3(0.5f * fMaxScale, 0.5f * fMaxScale, 0.5f * fMaxScale));
			}
		}

		public static void ResetStatics()
		{
			s_BillboardSetterFactory = null;
			s_CamerBaseTag = 0u;
			s_BillboardVertexSignature = null;
			s_PipelineIsRegistered = false;
		}

		/// <summary>
		/// The vertex signature is not rebuilt here; the cleared pipeline flag makes the next
		/// constructor create it.
		/// </summary>
		public static void InitializeStatics()
		{
			s_PipelineIsRegistered = false;
			s_CamerBaseTag = SyraLin.Math.Base.Crc32.FromString("CameraPosition");
			s_BillboardSetterFactory = new ControlSetterFactory(typeof(Billboard));
		}

		/// <summary>
		/// The attribute keeps the JIT from inlining or optimizing away this method.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
		public static void IncrementResetCounter()
		{
			Frontend.VersionManager.ResetCounter++;
		}
	}
}
