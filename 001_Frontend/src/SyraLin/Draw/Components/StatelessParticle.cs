/*
 * Draws a particle system whose motion is computed in a shader from a fixed pool of pre-generated
 * random vertices. The first instance that is constructed builds static vertex and index buffers
 * holding s_iMaxParticles quads, and every instance draws from those shared buffers. Each instance
 * owns its own material and passes its editable property values on to it. At draw time an instance
 * renders one contiguous window of quads from the pool, and the window's start is picked from its
 * seed and particle count. In Trails path mode each draw also pushes the current position into a
 * 32-sample history that is passed to the material. ResetStaticState and RestoreStaticState tear
 * down and re-arm the shared state, and the VersionChange hooks call them.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using SyraLin.Math;
using SyraLin.Display;
using System.Collections.Generic;
using SyraLin.Math.Base;
using SyraLin.Math.Attributes;
using SyraLin.Control;
using IxraNia.Shared.Attributes;
using SyraLin.Display.Pipeline;
using SyraLin.Base;
using SyraLin.Scene;
using System.ComponentModel;

namespace SyraLin.Draw.Components
{
	/// <summary>
	/// Renders a particle system using a vertex buffer and particle parameters that are predefined
	/// in the particle shader.
	/// </summary>
	public class StatelessParticle : Node, IDrawable
	{
		/// <summary>
		/// Clears every static field, including the shared buffers and the setter factory, so
		/// nothing from the previous state survives.
		/// </summary>
		[SyraLin.Base.MergerCustomReset]
		internal static void VersionChangeReset()
		{
			ResetStaticState();
		}

		/// <summary>
		/// Re-arms the static defaults without bumping the reset counter. The next constructor
		/// rebuilds the buffers because the registration flag is false again.
		/// </summary>
		internal static void VersionChangeRestart()
		{
			RestoreStaticState();
		}

		/// <summary>
		/// Bumps the shared reset counter first, then restores the static defaults.
		/// </summary>
		internal static void VersionChangeInit()
		{
			IncrementResetCounter();
			RestoreStaticState();
		}

		public enum EDistribution
		{
			Random = 0,
			Uniform = 1
		}

		public enum EEmitterSpreadMode
		{
			HollowCone = 0,
			SolidCone = 1,
			Sphere = 2
		}

		public enum EPathMode
		{
			Emitter = 0,
			Orbit = 1,
			Trails = 2
		}

		public enum EAlignMode
		{
			Camera = 0,
			LockEmitterYAxis = 1,
			LockWorldXEmitterYAxis = 2,
			Decal = 3
		}

		public enum EShape
		{
			Box = 0,
			SolidSphere = 1,
			HollowSphere = 2,
			Ring = 3
		}

		public enum EAnimationMode
		{
			None = 0,
			Loop = 1,
			Mirror = 2
		}

		/// <summary>
		/// Per-vertex layout uploaded to the GPU: 19 floats, 76 bytes. The field order must match
		/// the offsets in the data signature built in the constructor (A at 0, B at 16, C at 32, D
		/// at 48, offsets at 64, sequence index at 72).
		/// </summary>
		public struct Vertex
		{
			/// <summary>
			/// All four corners of a particle share the same sixteen random values and differ only
			/// in the corner offset.
			/// </summary>
			public float m_fRandomAX, m_fRandomAY, m_fRandomAZ, m_fRandomAW,
			m_fRandomBX, m_fRandomBY, m_fRandomBZ, m_fRandomBW,
			m_fRandomCX, m_fRandomCY, m_fRandomCZ, m_fRandomCW,
			m_fRandomDX, m_fRandomDY, m_fRandomDZ, m_fRandomDW, m_fOffsetX, m_fOffsetY, m_fSequenceIndex;
		}

		/// <summary>
		/// CPU-side copy of the vertex pool. It is kept after upload because the vertex buffer's
		/// auto-reset handler re-uploads it.
		/// </summary>
		private static Vertex[] s_VertexData;

		private static ControlSetterFactory s_SetterFactory = new ControlSetterFactory(typeof(StatelessParticle));
		/// <summary>
		/// Guards one-time creation of the static signatures and buffers. The constructor sets it,
		/// and both ResetStaticState and RestoreStaticState clear it.
		/// </summary>
		private static bool s_bPipelineIsRegistered = false;
		private static ushort[] s_IndexDataTwoSided;
		private static ushort[] s_IndexDataOneSided;
		private static IBuffer s_VertexBuffer;
		private static IBuffer s_IndexBufferTwoSided;
		private static IBuffer s_IndexBufferOneSided;
		/// <summary>
		/// Size of the shared quad pool. With 4 vertices per quad, 1024 particles use vertices 0 to
		/// 4095, and those indices fit in the 16-bit index format.
		/// </summary>
		private static int s_iMaxParticles = 1024;
		private static UInt32 s_WorldToViewTag = Crc32.FromString("WorldToView");
		private static IDataSignature s_ParticleVertexSignature;
		private static IDataSignature s_ParticleIndexSignature;

		/// <summary>
		/// Set when Shape changes. The next Trails draw then fills the whole history with the
		/// current position instead of shifting it.
		/// </summary>
		private bool m_bRefreshPath;
		/// <summary>
		/// The 128 floats (32 xyzw samples) handed to the material. Slot 0 holds the newest
		/// position.
		/// </summary>
		private float[] m_aMaterialPathData;
		/// <summary>
		/// Previous frame's history. Draw shifts it one sample into m_aMaterialPathData and copies
		/// the result back.
		/// </summary>
		private float[] m_aPathData;
		private global::StatelessParticle m_Material;
		private StatelessParticle.EPathMode m_ePathMode;
		private int m_iSeed;
		/// <summary>
		/// First quad of this instance's window into the shared pool. The Seed and ParticleCount
		/// setters recompute it.
		/// </summary>
		private int m_iStartIndex;
		private int m_iParticleCount;
		private ITimer m_PhaseTimer;
		private StatelessParticle.EShape m_eShape;
		private StatelessParticle.EEmitterSpreadMode m_eEmitterSpreadMode;
		private Node m_ReferenceNode;
		/// <summary>
		/// Mirrors EmitterScale so BoundingBox can be computed without reading back from the
		/// material.
		/// </summary>
		private Vector3 m_vEmitterScale = Vector3.One;

		public StatelessParticle(Scene _scene, INodeLink _nodeLink, ITimer _phaseTimer, bool _bFinalConstructor = true) : base(_scene, _nodeLink, false)
		{
			m_PhaseTimer = _phaseTimer;
			IDevice device = _scene.Device;

			// Only the first instance, or the first one after RestoreStaticState, creates the
			// shared device resources. Later instances reuse them.
			if (!s_bPipelineIsRegistered)
			{
				s_bPipelineIsRegistered = true;

				StatelessParticlePipelineActivator.Activte(device);

				DataSignatureElement[] signatureElements = new DataSignatureElement[]
				{
					new DataSignatureElement { Name = "RANDOMA", Format = Format.R32G32B32A32_Float, Offset = 0 },
					new DataSignatureElement { Name = "RANDOMB", Format = Format.R32G32B32A32_Float, Offset = 16 },
					new DataSignatureElement { Name = "RANDOMC", Format = Format.R32G32B32A32_Float, Offset = 32 },
					new DataSignatureElement { Name = "RANDOMD", Format = Format.R32G32B32A32_Float, Offset = 48 },
					new DataSignatureElement { Name = "POSITION", Format = Format.R32G32_Float, Offset = 64 },
					new DataSignatureElement { Name = "SEQINDEX", Format = Format.R32_Float, Offset = 72 }
				};

				// The stride comes from the marshalled Vertex size, so adding a field to Vertex
				// changes the stride but not the element offsets above.
				s_ParticleVertexSignature = device.CreateDataSignature(signatureElements, Marshal.SizeOf(typeof(Vertex)));

				DataSignatureElement[] indexSiganture = new DataSignatureElement[]
				{
										new DataSignatureElement
										{
											Name = "Index",
											Offset = 0,
											Format = Format.R16_UInt
										}
									};

				// Indices are 16-bit, so each index is 2 bytes wide.
				s_ParticleIndexSignature = device.CreateDataSignature(indexSiganture, 2);

				// Generate vertex buffer
				s_VertexData = new Vertex[s_iMaxParticles * 4];
				// Two-sided quads need 12 indices (both windings) and one-sided quads need 6,
				// giving 12288 and 6144 entries for 1024 particles.
				s_IndexDataTwoSided = new ushort[s_iMaxParticles * 12];
				s_IndexDataOneSided = new ushort[s_iMaxParticles * 6];
				// A fixed seed of 0 makes the random pool the same every time the buffers are
				// rebuilt.
				var rnd = new Random(0);
				// Counts particles, and is written to each vertex as its sequence index: particle
				// 0 gets 0, particle 1 gets 1, and so on.
				UInt32 i = 0;
				ushort iOtherSideIndex = 0, iOneSideIndex = 0;
				// p is the first vertex of the current quad and advances by 4 per particle.
				for (var p = 0; p < s_iMaxParticles * 4;)
				{
					Vertex v = new Vertex();

					// Each random component is mapped from [0, 1) to [-1, 1).
					v.m_fRandomAX = (float)rnd.NextDouble() * 2f - 1f;
					v.m_fRandomAY = (float)rnd.NextDouble() * 2f - 1f;
					v.m_fRandomAZ = (float)rnd.NextDouble() * 2f - 1f;
					v.m_fRandomAW = (float)rnd.NextDouble() * 2f - 1f;

					v.m_fRandomBX = (float)rnd.NextDouble() * 2f - 1f;
					v.m_fRandomBY = (float)rnd.NextDouble() * 2f - 1f;
					v.m_fRandomBZ = (float)rnd.NextDouble() * 2f - 1f;
					v.m_fRandomBW = (float)rnd.NextDouble() * 2f - 1f;

					v.m_fRandomCX = (float)rnd.NextDouble() * 2f - 1f;
					v.m_fRandomCY = (float)rnd.NextDouble() * 2f - 1f;
					v.m_fRandomCZ = (float)rnd.NextDouble() * 2f - 1f;
					v.m_fRandomCW = (float)rnd.NextDouble() * 2f - 1f;

					v.m_fRandomDX = (float)rnd.NextDouble() * 2f - 1f;
					v.m_fRandomDY = (float)rnd.NextDouble() * 2f - 1f;
					v.m_fRandomDZ = (float)rnd.NextDouble() * 2f - 1f;
					v.m_fRandomDW = (float)rnd.NextDouble() * 2f - 1f;

					v.m_fSequenceIndex = (float)i;

					// Vertex is a struct, so each assignment into the array stores a separate
					// copy. The corners go (0,0), (1,0), (1,1), (0,1) with the same random values.
					v.m_fOffsetX = 0;
					v.m_fOffsetY = 0;
					s_VertexData[0 + p] = v;

					v.m_fOffsetX = 1;
					v.m_fOffsetY = 0;
					s_VertexData[1 + p] = v;

					v.m_fOffsetX = 1;
					v.m_fOffsetY = 1;
					s_VertexData[2 + p] = v;

					v.m_fOffsetX = 0;
					v.m_fOffsetY = 1;
					s_VertexData[3 + p] = v;

					// The first six indices are triangles (0,1,2) and (0,2,3) of the quad, shared
					// by both index arrays. For p = 4 this gives 4,5,6,4,6,7.
					s_IndexDataTwoSided[iOtherSideIndex++] = s_IndexDataOneSided[iOneSideIndex++] = (ushort)p;
					s_IndexDataTwoSided[iOtherSideIndex++] = s_IndexDataOneSided[iOneSideIndex++] = (ushort)(1 + p);
					s_IndexDataTwoSided[iOtherSideIndex++] = s_IndexDataOneSided[iOneSideIndex++] = (ushort)(2 + p);
					s_IndexDataTwoSided[iOtherSideIndex++] = s_IndexDataOneSided[iOneSideIndex++] = (ushort)(p);
					s_IndexDataTwoSided[iOtherSideIndex++] = s_IndexDataOneSided[iOneSideIndex++] = (ushort)(2 + p);
					s_IndexDataTwoSided[iOtherSideIndex++] = s_IndexDataOneSided[iOneSideIndex++] = (ushort)(3 + p);
					// The two-sided array adds the same triangles with reversed winding, (0,2,1)
					// and (0,3,2), so the quad is seen from both faces.
					s_IndexDataTwoSided[iOtherSideIndex++] = (ushort)(p);
					s_IndexDataTwoSided[iOtherSideIndex++] = (ushort)(2 + p);
					s_IndexDataTwoSided[iOtherSideIndex++] = (ushort)(1 + p);
					s_IndexDataTwoSided[iOtherSideIndex++] = (ushort)(p);
					s_IndexDataTwoSided[iOtherSideIndex++] = (ushort)(3 + p);
					s_IndexDataTwoSided[iOtherSideIndex++] = (ushort)(2 + p);

					p += 4;
					++i;
				}

				// The byte width covers the whole pool: 76 × 1024 × 4 bytes.
				var bufferDesc = new BufferDescription
				{
					BindFlags = Bind.VertexBuffer,
					ByteWidth = Marshal.SizeOf(typeof(Vertex)) * s_iMaxParticles * 4,
					CPUAccessFlags = CPUAccess.None,
					MiscFlags = ResourceMisc.AutoReset,
					StructureByteStride = Marshal.SizeOf(typeof(Vertex)),
					Usage = Usage.Default
				};

				var indexBufferDescription = new BufferDescription()
				{
					BindFlags = Bind.IndexBuffer,
					CPUAccessFlags = CPUAccess.None,
					MiscFlags = ResourceMisc.AutoReset,
					StructureByteStride = 2, // Index data will consist of Ushorts
					Usage = Usage.Default
				};

				// The vertex buffer gets its data signature before its auto-reset handler is
				// installed.
				s_VertexBuffer = device.CreateBuffer<Vertex>(bufferDesc, s_VertexData);
				s_VertexBuffer.SetDataSiganture(s_ParticleVertexSignature);

				// The handler re-uploads the kept CPU copy into the buffer, so s_VertexData must
				// stay alive while the buffer is in use.
				s_VertexBuffer.SetAutoResetHandler((c) =>
				{
					c.UpdateResource(s_VertexBuffer, 0, s_VertexData.Length * Marshal.SizeOf(typeof(Vertex)), s_VertexData);
				});

				// The same description object is reused for both index buffers. Only ByteWidth
				// changes, from 2 × 1024 × 6 to 2 × 1024 × 12 bytes.
				indexBufferDescription.ByteWidth = 2 * s_iMaxParticles * 6;
				s_IndexBufferOneSided = device.CreateBuffer<ushort>(indexBufferDescription, s_IndexDataOneSided);
				s_IndexBufferOneSided.SetDataSiganture(s_ParticleIndexSignature);

				s_IndexBufferOneSided.SetAutoResetHandler((c) =>
				{
					c.UpdateResource(s_IndexBufferOneSided, 0, s_IndexDataOneSided.Length * sizeof(ushort), s_IndexDataOneSided);
				});

				indexBufferDescription.ByteWidth = 2 * s_iMaxParticles * 12;
				s_IndexBufferTwoSided = device.CreateBuffer<ushort>(indexBufferDescription, s_IndexDataTwoSided);
				s_IndexBufferTwoSided.SetDataSiganture(s_ParticleIndexSignature);

				s_IndexBufferTwoSided.SetAutoResetHandler((c) =>
				{
					c.UpdateResource(s_IndexBufferTwoSided, 0, s_IndexDataTwoSided.Length * sizeof(ushort), s_IndexDataTwoSided);
				});
			}

			// create temporary material that can have property modifications only done on the particle (not more)
			m_Material = new global::StatelessParticle(device);

			// 32 scale samples that all equal 1, so particle scale starts out constant.
			float[] aScaleSamples = new float[32];
			for (int i = 0; i < 32; ++i)
				aScaleSamples[i] = 1.0f;

			// Both path arrays hold 32 xyzw samples. Draw's Array.Copy calls assume exactly 128
			// floats.
			m_aMaterialPathData = new float[128];
			m_aPathData = new float[128];

			// set default values
			m_Material.PathData = m_aMaterialPathData;
			this.ScaleSamples = aScaleSamples;
			this.Size = Vector2.One;
			this.DepthWrite = false;
			// ParticleCount is set before Seed because the Seed setter reads m_iParticleCount to
			// pick the window start. At this point m_iSeed is still 0.
			this.ParticleCount = 100;
			this.LifeTime = 1;
			// A negative value picks a fresh random seed, so a new instance gets a different pool
			// window unless a seed is set later.
			this.Seed = -1;
			this.FramesPerSecond = 25;
			this.SpriteColumns = 1;
			this.SpriteRows = 1;
			this.TwoSided = true;
			this.Burst = 1.0f;
			this.Color = Vector4.One;
			this.EmitterScale = Vector3.One;
			this.SizeRandomnessKeepAspect = true;
			// A negative value here reaches the material as float.MaxValue.
			this.ClampMaxTime = -1.0f;

			// Passing false skips UpdatePositionAndVolume here.
			if (_bFinalConstructor)
				UpdatePositionAndVolume();
		}

		/// <summary>
		/// The emit area around the node, in local space.
		/// </summary>
		[Browsable(false)]
		public BoundingBox BoundingBox
		{
			// Centred on the node, extending half the emitter scale each way. A scale of (2,4,2)
			// gives (-1,-2,-1) to (1,2,1).
			get { return new BoundingBox(m_vEmitterScale * -0.5f, m_vEmitterScale * 0.5f); }
		}

		protected override void CollectNodeDrawables(NodeList list, int contextId)
		{
			list.AddDrawable(this, this, contextId, m_SortOrder);
		}

		/// <summary>
		/// Updates per-frame material values, advances the trail history if needed, applies the
		/// material, and issues one indexed draw over this instance's window of the shared pool.
		/// </summary>
		public void Draw(UInt32 renderPassKey, IDeviceContext deviceContext, IInstanceData[] instanceData, CoordinateSystem position)
		{
			// When the old version is active, all work goes to DrawPreviousVersion.
			if (Frontend.Version.UseOldVersion)
			{
				DrawPreviousVersion(renderPassKey, deviceContext, instanceData, position);
				return;
			}

			// instanceData[1] is expected to carry the WorldToView matrix. Only its third column
			// is forwarded to the material.
			int i = instanceData[1].GetSlotByTag(s_WorldToViewTag);
			Matrix view = (Matrix)(instanceData[1].GetValue(i));

			// Additive blending uses One as the destination factor. Otherwise ordinary alpha
			// blending with OneMinusSourceAlpha is used.
			m_Material.DestinationBlend = AdditiveBlend ? BlendSource.One : BlendSource.OneMinusSourceAlpha;
			// Blending toward a target is enabled only while a reference node is set, and then its
			// world position becomes the target.
			m_Material.IsBlendTargetEnabled = m_ReferenceNode != null;

			if (m_ReferenceNode != null)
				m_Material.TargetPosition = m_ReferenceNode.WorldCoordinates.Base;

			// The time base is the phase timer only when UsePhaseTime is set and a timer was
			// given, otherwise the scene timer. For example, scene time 10 with TimeBias 0.5 gives
			// 10.5.
			m_Material.PhaseTime = (UsePhaseTime && m_PhaseTimer != null ? m_PhaseTimer.Time : Scene.Timer.Time) + TimeBias;
			m_Material.WorldToViewZ = view.Column3;

			if (m_ePathMode == EPathMode.Trails)
			{
				var historyElement = new[] { position.Base.X, position.Base.Y, position.Base.Z, 1 };

				// After a Shape change, every sample is filled with the current position so the
				// trail does not stretch back to stale points.
				if (m_bRefreshPath)
				{
					for (var i2 = 0; i2 < 32; ++i2)
						historyElement.CopyTo(m_aPathData, i2 * 4);

					m_bRefreshPath = false;
				}

				// Shifts samples 0 to 30 into slots 1 to 31, dropping the oldest. The current
				// position then goes into slot 0, and the result is stored as next frame's
				// history.
				Array.Copy(m_aPathData, 0, m_aMaterialPathData, 4, 124);
				Array.Copy(historyElement, m_aMaterialPathData, 4);
				Array.Copy(m_aMaterialPathData, 0, m_aPathData, 0, 128);
			}

			// If the material cannot be applied for this pass, nothing is drawn. The trail history
			// has already advanced by then.
			if (!m_Material.Apply(renderPassKey, deviceContext, instanceData, position))
				return;

			deviceContext.SetPrimitiveTopology(PrimitiveTopology.TriangleList);
			deviceContext.SetVertexBuffer(0, s_VertexBuffer);

			// The index offset scales with the indices per quad. A start index of 50 with 100
			// two-sided particles draws indices 600 to 1799.
			if (TwoSided)
			{
				deviceContext.SetIndexBuffer(s_IndexBufferTwoSided);
				deviceContext.DrawIndexed(m_iParticleCount * 12, m_iStartIndex * 12, 0);
			}
			else
			{
				deviceContext.SetIndexBuffer(s_IndexBufferOneSided);
				deviceContext.DrawIndexed(m_iParticleCount * 6, m_iStartIndex * 6, 0);
			}
		}

		/// <summary>
		/// Same steps as Draw, but it never sets DestinationBlend, so AdditiveBlend has no effect
		/// on this path.
		/// </summary>
		public void DrawPreviousVersion(UInt32 renderPassKey, IDeviceContext deviceContext, IInstanceData[] instanceData, CoordinateSystem position)
		{
			int slot = instanceData[1].GetSlotByTag(s_WorldToViewTag);
			Matrix worldToView = (Matrix)(instanceData[1].GetValue(slot));

			m_Material.IsBlendTargetEnabled = m_ReferenceNode != null;

			if (m_ReferenceNode != null)
				m_Material.TargetPosition = m_ReferenceNode.WorldCoordinates.Base;

			m_Material.PhaseTime = (UsePhaseTime && m_PhaseTimer != null ? m_PhaseTimer.Time : Scene.Timer.Time) + TimeBias;
			m_Material.WorldToViewZ = worldToView.Column3;

			if (m_ePathMode == EPathMode.Trails)
			{
				var currentPosition = new[] { position.Base.X, position.Base.Y, position.Base.Z, 1 };

				if (m_bRefreshPath)
				{
					for (var sample = 0; sample < 32; ++sample)
						currentPosition.CopyTo(m_aPathData, sample * 4);

					m_bRefreshPath = false;
				}

				Array.Copy(m_aPathData, 0, m_aMaterialPathData, 4, 124);
				Array.Copy(currentPosition, m_aMaterialPathData, 4);
				Array.Copy(m_aMaterialPathData, 0, m_aPathData, 0, 128);
			}

			if (!m_Material.Apply(renderPassKey, deviceContext, instanceData, position))
				return;

			deviceContext.SetPrimitiveTopology(PrimitiveTopology.TriangleList);
			deviceContext.SetVertexBuffer(0, s_VertexBuffer);

			if (TwoSided)
			{
				deviceContext.SetIndexBuffer(s_IndexBufferTwoSided);
				deviceContext.DrawIndexed(m_iParticleCount * 12, m_iStartIndex * 12, 0);
			}
			else
			{
				deviceContext.SetIndexBuffer(s_IndexBufferOneSided);
				deviceContext.DrawIndexed(m_iParticleCount * 6, m_iStartIndex * 6, 0);
			}
		}

		#region Material parameters
		[Browsable(false)]
		public ITexture2D ParamTexture
		{
			set { m_Material.SetParamTexture(value); }
		}

		/// <summary>
		/// Negative values are mapped to float.MaxValue in the setter below.
		/// </summary>
		[DefaultValue(-1.0f)]
		[Description("Limits the time where a particle exists")]
		[StepHint(0.1f)]
		public float ClampMaxTime
		{
			set { m_Material.ClampMaxTime = value < 0.0f ? float.MaxValue : value; }
		}
		#endregion

		#region Setter attributes		
		/// <summary>
		/// Added to whichever timer Draw reads, phase or scene.
		/// </summary>
		[StepHint(0.1f)]
		[Description("Adds this constant to the time")]
		public float TimeBias { get; set; }

		[Description("Specifies if the particle system is synced to the phase time, instead of the scene time")]
		public bool UsePhaseTime { get; set; }

		[Description("Specifies if the particle system should render with additive blending")]
		public bool AdditiveBlend { get; set; }

		/// <summary>
		/// Loads the texture through the owning scene's resource manager.
		/// </summary>
		[Description("The diffuse texture")]
		public string Texture { set { m_Material.SetTexture(((Scene)m_Scene).ResourceManager, value); } }

		[DisplayName("Reference node")]
		[Browsable(false)]
		public Node ReferenceNode { set { m_ReferenceNode = value; } }

		[ExpandableObject]
		[FloatRange(0.0f, 1.0f)]
		[VectorDefaultValue(1.0f)]
		[StepHint(0.1f)]
		[CanAnimate]
		[CanInterpolate]
		public Vector4 Color { set { m_Material.Color = value; } }

		[DefaultValue(25)]
		[Description("Animation speed of the sprite sheet (frames per second)")]
		[CanAnimate]
		[CanInterpolate]
		public int FramesPerSecond { set { m_Material.FramesPerSecond = value; } }

		[Description("Spread amount when using the Y-Emitter path mode")]
		[StepHint(0.1f)]
		[FloatRange(0.0f, 1.0f)]
		[CanAnimate]
		[CanInterpolate]
		[DefaultValue(0.0f)]
		public float Spread { set { m_Material.Spread = value; } }

		[DefaultValue(EDistribution.Random)]
		[Description("Specifies the way particle ages are distributed")]
		public EDistribution Distribution { set { m_Material.Distribution = (int)value; } }

		[DefaultValue(1)]
		[Description("The number of columns in the sprite sheet")]
		public int SpriteColumns { set { m_Material.SpriteColumns = value; } }

		[DefaultValue(1)]
		[Description("The number of rows in the sprite sheet")]
		public int SpriteRows { set { m_Material.SpriteRows = value; } }

		[Description("The first frame to show for new particles")]
		[CanAnimate]
		public int InitialFrame { set { m_Material.InitialFrame = value; } }

		/// <summary>
		/// Kept locally for BoundingBox as well as forwarded to the material.
		/// </summary>
		[ExpandableObject]
		[VectorDefaultValue(1.0f)]
		[Description("The dimensions of the emit area")]
		[CanAnimate]
		[CanInterpolate]
		[StepHint(0.1f)]
		public Vector3 EmitterScale { set { m_vEmitterScale = value; m_Material.EmitterScale = value; } }

		[Description("The animation mode of the sprite sheet")]
		[CanAnimate]
		public EAnimationMode AnimationMode { set { m_Material.AnimationMode = (int)value; } }

		[Description("Let some particles mirror the texture horizontally")]
		[CanAnimate]
		public bool RanodmizeHorizontalFlip { set { m_Material.RandomFlipH = value; } }

		[Description("Let some particles mirror the texture vertically")]
		[CanAnimate]
		public bool RanodmizeVerticalFlip { set { m_Material.RandomFlipV = value; } }

		[Description("Control how the particle is oriented")]
		[CanAnimate]
		public EAlignMode AlignMode { set { m_Material.AlignMode = (int)value; } }

		[Browsable(false)]
		public float[] ScaleSamples { set { m_Material.ScaleSamples = value; } }

		[ExpandableObject]
		[Description("The aspect ratio and size of a particle")]
		[VectorDefaultValue(1.0f)]
		[StepHint(0.1f)]
		[CanAnimate]
		[CanInterpolate]
		public Vector2 Size { set { m_Material.Size = value; } }

		[DefaultValue(false)]
		[Description("Specify whether the particles write their depth into the depth buffer")]
		[CanAnimate]
		public bool DepthWrite { set { m_Material.DepthWrite = value; } }

		/// <summary>
		/// Values above s_iMaxParticles are clamped to it. The window start is redrawn from the
		/// current seed, uniformly in [0, s_iMaxParticles - count).
		/// </summary>
		[DefaultValue(100)]
		[IntegerRange(1, int.MaxValue)]
		[Description("The total amount of particles")]
		public int ParticleCount
		{
			set
			{
				m_iParticleCount = System.Math.Min(value, s_iMaxParticles);
				// For 100 particles the start falls in 0 to 923, so start + count stays within the
				// 1024-quad pool. At the maximum count, Next(0) returns 0.
				m_iStartIndex = new Random(m_iSeed).Next(s_iMaxParticles - m_iParticleCount);
				m_Material.ParticleCount = m_iParticleCount;
			}
		}

		[DefaultValue(1.0f)]
		[Description("The life time of a particle, in seconds")]
		[CanAnimate]
		[CanInterpolate]
		[StepHint(0.5f)]
		public float LifeTime { set { m_Material.LifeTime = value; } }

		[DefaultValue(1.0f)]
		[FloatRange(0, 1)]
		[Description("Specifies how similar the particle ages should be. 0 = all particles have the same age, 1 = maximum age spread")]
		[CanAnimate]
		[CanInterpolate]
		[StepHint(0.1f)]
		public float Burst { set { m_Material.Burst = value; } }

		[DefaultValue(0.0f)]
		[FloatRange(0, 1)]
		[Description("Controls the particle lifetime diversity. 0 = all particles have the same life time, 1 = particles' total life vary between 0 and LifeTime")]
		[CanAnimate]
		[CanInterpolate]
		[StepHint(0.1f)]
		public float LifeTimeRandomness { set { m_Material.LifeTimeRandomness = value; } }

		[VectorDefaultValue(0.0f)]
		[ExpandableObject]
		[Description("Controls the particle size diversity. 0 = all particles have the same size, 1 = particles' total size vary between 0 and Size")]
		[FloatRange(0, 1)]
		[CanAnimate]
		[CanInterpolate]
		[StepHint(0.1f)]
		public Vector2 SizeRandomness { set { m_Material.SizeRandomness = value; } }

		[DefaultValue(true)]
		[Description("Specifies if particle size randomness should preserve the particle's aspect ratio")]
		[CanAnimate]
		public bool SizeRandomnessKeepAspect { set { m_Material.SizeRandomnessKeepAspect = value; } }

		[VectorDefaultValue(0.0f)]
		[ExpandableObject]
		[Description("Defines how the position of a particle is influenced by the time")]
		[CanAnimate]
		[CanInterpolate]
		[StepHint(0.1f)]
		public Vector4 DeltaPosition { set { m_Material.DeltaPosition = value; } }

		[VectorDefaultValue(0.0f)]
		[ExpandableObject]
		[Description("Defines how the rotation angle of a particle is influenced by the time")]
		[CanAnimate]
		[CanInterpolate]
		public Vector4 DeltaAngle
		{
			// Angles are entered in degrees and X, Y and Z are converted to radians, so 180
			// becomes π. W is passed through unchanged.
			set { m_Material.DeltaAngle = new Vector4(MathTools.DegreesToRadians(value.X), MathTools.DegreesToRadians(value.Y), MathTools.DegreesToRadians(value.Z), value.W); }
		}

		[DefaultValue(0.0f)]
		[Description("Specify a transparency threshold for discarding pixels")]
		[CanAnimate]
		[CanInterpolate]
		[StepHint(0.1f)]
		public float AlphaTest { set { m_Material.AlphaTestRef = value; } }

		[DefaultValue(-1)]
		[IntegerRange(0, int.MaxValue)]
		[Description("Control the randomness of the particle system")]
		public int Seed
		{
			set
			{
				// Negative input draws a seed from a time-seeded Random in [0, int.MaxValue). Any
				// other value is used as is, so the same seed and count always select the same
				// window.
				if (value < 0)
					m_iSeed = new Random().Next(int.MaxValue);
				else
					m_iSeed = value;

				m_iStartIndex = new Random(m_iSeed).Next(s_iMaxParticles - m_iParticleCount);
			}
		}

		/// <summary>
		/// Read only by Draw, to choose between the 12-index and 6-index buffers.
		/// </summary>
		[DefaultValue(true)]
		[Description("Render both back and front faces of a particle")]
		[CanAnimate]
		public bool TwoSided { private get; set; }

		[DefaultValue(EShape.Box)]
		[Description("Define the shape of the emit area")]
		[CanAnimate]
		public EShape Shape
		{
			set
			{
				// Setting the same shape again is ignored and does not trigger a trail refresh.
				if (value == m_eShape)
					return;

				m_eShape = value;
				m_Material.Shape = (int)value;
				m_bRefreshPath = true;
			}
		}

		[DefaultValue(EEmitterSpreadMode.HollowCone)]
		[Description("Define the way how the spread affects the emit area")]
		[CanAnimate]
		public EEmitterSpreadMode EmitterSpreadMode
		{
			set
			{
				if (value == m_eEmitterSpreadMode)
					return;

				m_eEmitterSpreadMode = value;
				m_Material.EmitterSpreadMode = (int)value;
			}
		}

		[DefaultValue(EPathMode.Emitter)]
		[Description("Define the way how the particles move")]
		[CanAnimate]
		public EPathMode PathMode
		{
			set
			{
				// Stored locally too, because Draw checks it for Trails mode.
				m_Material.PathMode = (int)value;
				m_ePathMode = value;
			}
		}

		[StepHint(0.1f)]
		[CanInterpolate]
		[CanAnimate]
		[Description("A constant force in negative world Y-Axis")]
		public float Gravity { set { m_Material.Gravity = value; } }

		[DefaultValue(false)]
		[Description("Specify if the particles should stop if their velocity reaches zero by negative acceleration.")]
		public bool StopOnZeroVelocity { set { m_Material.StopOnZeroVelocity = value; } }

		[Description("The thickness of the ring shape")]
		[CanAnimate]
		[StepHint(0.1f)]
		[CanInterpolate]
		public float Thickness { set { m_Material.Thickness = value; } }
		#endregion

		/// <summary>
		/// Returns a specific coordinate-system setter for one tag. Every other tag goes to the
		/// static setter factory, which is null between ResetStaticState and RestoreStaticState.
		/// </summary>
		public override object GetSetDelegate(uint tag)
		{
			switch (tag)
			{
				case 3854117286: return new SetCoordinateSystem(SetLocalCoordinates);
				default:
					return s_SetterFactory.GetSetter(tag, this);
			}
		}

		public static void ResetStaticState()
		{
			s_ParticleIndexSignature = null;
			s_ParticleVertexSignature = null;
			s_IndexBufferOneSided = null;
			s_IndexBufferTwoSided = null;
			s_VertexBuffer = null;
			// The max particle count and tag are zeroed too. RestoreStaticState must run before
			// another instance is constructed, so the buffers are rebuilt at full size.
			s_WorldToViewTag = 0;
			s_iMaxParticles = 0;
			s_IndexDataOneSided = null;
			s_IndexDataTwoSided = null;
			s_VertexData = null;
			s_bPipelineIsRegistered = false;
			s_SetterFactory = null;
		}

		public static void RestoreStaticState()
		{
			s_SetterFactory = new ControlSetterFactory(typeof(StatelessParticle));
			s_bPipelineIsRegistered = false;
			// These values match the static field initializers, so a restored state behaves like a
			// fresh start.
			s_iMaxParticles = 1024;
			s_WorldToViewTag = Crc32.FromString("WorldToView");
		}

		/// <summary>
		/// Increments the shared reset counter on the version manager, which VersionChangeInit
		/// calls before restoring state.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
		public static void IncrementResetCounter()
		{
			Frontend.VersionManager.ResetCounter++;
		}
	}
}
