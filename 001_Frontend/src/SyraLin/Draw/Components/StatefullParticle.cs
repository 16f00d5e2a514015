/*
 * Draws a particle system as camera-facing or axis-locked textured quads, with optional
 * sprite-sheet animation and depth sorting. A scene update action advances the ParticleSystem each
 * time it runs and grows the node's bounding box to fit the particles. Draw then fills a vertex
 * buffer shared by all instances with four vertices per live particle and submits them as quads.
 * The vertex layout, vertex buffer, sort scratch array and pipeline-registration flag are static,
 * so every instance shares them. The version-change hooks rebuild that static state.
 */
using System;
using System.ComponentModel;
using IxraNia.Shared.Attributes;
using SyraLin.Display;
using SyraLin.Math;
using SyraLin.Math.Attributes;
using SyraLin.Math.Base;
using SyraLin.StatefullParticle;
using SyraLin.Scene;
using Frontend;

namespace SyraLin.Draw.Components
{
  public class StatefullParticle : Node, IDrawable
  {
      [SyraLin.Base.MergerCustomReset]
      internal static void VersionChangeReset()
      {
          // Clears every static field, including the registration flag, so the next constructor
          // registers the pipeline and vertex signature again.
          ResetStaticState();
      }

      internal static void VersionChangeRestart()
      {
          // Unlike ResetStaticState, this keeps the vertex signature and the registration flag and
          // only rebuilds the tag and scratch buffers.
          InitializeStaticState();
      }

      internal static void VersionChangeInit()
      {
          IncrementResetCounter();
          InitializeStaticState();
      }

    /// <summary>
    /// Each value maps to an OrientationMode number in Draw (0, 1, 2) and selects how
    /// SetParticleParameter2 fills the PARAM2 xyz components.
    /// </summary>
    public enum ParticleAlignMode
    {
      Camera,
      LockEmitterYAxis,
      LockWorldXEmitterYAxis
    }

    /// <summary>
    /// Scene action whose only work is to call UpdateSystem on the owning node each time it
    /// executes; the add, remove, include and exclude hooks do nothing.
    /// </summary>
    private class UpdateAction : INodeAction
    {
      void INodeAction.AddToNode(SyraLin.Scene.Node node)
      {
      }

      void INodeAction.RemoveFromNode(SyraLin.Scene.Node node)
      {
      }

      ActionResult INodeAction.Execute(SyraLin.Scene.Node node)
      {
        ((global::SyraLin.Draw.Components.StatefullParticle) node).UpdateSystem();
        return ActionResult.None;
      }

      void INodeAction.NodeIncluded(SyraLin.Scene.Node node)
      {
      }

      void INodeAction.NodeExcluded(SyraLin.Scene.Node node)
      {
      }
    }

    public enum EAnimationMode
    {
      Loop,
      Mirror,
      Clamp,
      Shuffle
    }

    /// <summary>
    /// Must match the 48-byte layout declared in the constructor: position 12 bytes, PARAM1 4,
    /// DIFFUSE 4, EMISSIVE 4, TEXCOORD 8, PARAM2 16. Draw writes this struct straight into the raw
    /// byte buffer through a pointer.
    /// </summary>
    private struct ParticleVertex
    {
      public float x;
      public float y;
      public float z;
      /// <summary>
      /// PARAM1 bytes; Draw sets p1a and p1b to 0 or 255 to mark which quad corner a vertex is, and
      /// leaves p1c and p1d at zero.
      /// </summary>
      public byte p1a;
      public byte p1b;
      public byte p1c;
      public byte p1d;
      public uint dc;
      public uint ec;
      public float tu;
      public float tv;
      public float p2x;
      public float p2y;
      public float p2z;
      /// <summary>
      /// Holds the particle size; p2x to p2z come from SetParticleParameter2.
      /// </summary>
      public float p2w;
    }

    private ParticleSystem m_System;
    /// <summary>
    /// Draw order of particles. It holds the identity order until depth sorting reorders it.
    /// </summary>
    private int[] m_ParticleSortIndices;
    private global::StatefullParticle m_Material;
    protected bool m_DepthSort;
    protected uint m_MaxParticles;
    private BoundingBox m_BoundingBox = BoundingBox.Empty;
    private static uint s_WorldToViewTag = Crc32.FromString("WorldToView");
    /// <summary>
    /// Scratch array of view-space Z values shared by all instances; it only ever grows.
    /// </summary>
    private static float[] s_SortHelper = null;
    /// <summary>
    /// Vertex buffer shared by all instances; MaxParticles grows it, and it never shrinks.
    /// </summary>
    private static byte[] s_VertexData = null;
    private static bool s_PipelineIsRegistered;
    private static IDataSignature s_ParticleVertexSignature;
    private int m_ParticleByteSize;
    private ParticleAlignMode m_AlignMode;
    private Random m_Random;

    /// <summary>
    /// When finalConstructor is false, the final UpdatePositionAndVolume call is skipped.
    /// </summary>
    public StatefullParticle(Scene scene, bool finalConstructor = true) : base(scene, null, true)
    {
      // Byte stride of one ParticleVertex; it is used for the signature and for the buffer size in
      // MaxParticles.
      m_ParticleByteSize = 48;
      m_Random = new Random((int) DateTime.Now.Ticks);
      IDevice device = scene.Device;
      // The pipeline and vertex signature are registered once per static lifetime, by whichever
      // instance is constructed first.
      if (!s_PipelineIsRegistered)
      {
        s_PipelineIsRegistered = true;
        StatefullParticlePipelineActivator.Activte(device);
        DataSignatureElement[] dataSignatureElementArray = new DataSignatureElement[6];
        dataSignatureElementArray[0].Name = "POSITION";
        dataSignatureElementArray[0].Format = Format.R32G32B32_Float;
        dataSignatureElementArray[0].Offset = 0;
        dataSignatureElementArray[1].Name = "PARAM1";
        dataSignatureElementArray[1].Format = Format.R8G8B8A8_UNorm;
        dataSignatureElementArray[1].Offset = 12;
        dataSignatureElementArray[2].Name = "DIFFUSE";
        dataSignatureElementArray[2].Format = Format.R8G8B8A8_UNorm;
        dataSignatureElementArray[2].Offset = 16;
        dataSignatureElementArray[3].Name = "EMISSIVE";
        dataSignatureElementArray[3].Format = Format.R8G8B8A8_UNorm;
        dataSignatureElementArray[3].Offset = 20;
        dataSignatureElementArray[4].Name = "TEXCOORD";
        dataSignatureElementArray[4].Format = Format.R32G32_Float;
        dataSignatureElementArray[4].Offset = 24;
        dataSignatureElementArray[5].Name = "PARAM2";
        dataSignatureElementArray[5].Format = Format.R32G32B32A32_Float;
        dataSignatureElementArray[5].Offset = 32;
        s_ParticleVertexSignature = device.CreateDataSignature(dataSignatureElementArray, m_ParticleByteSize);
      }
      m_Material = new global::StatefullParticle(device);
      m_Material.Color = new Vector4(1f, 1f, 1f, 1f);
      SpriteRows = 1;
      SpriteColumns = 1;
      AnimationFramesPerSecond = 25;
      m_System = new ParticleSystem();
      // The system starts at the scene's current time, and UpdateSystem later advances it with the
      // same timer.
      m_System.Start(m_Scene.Timer.Time);
      AddAction(new UpdateAction());
      // Sets the sort indices to an empty array and allocates s_VertexData if it is still null, so
      // the DepthSort setter and Draw have arrays to index.
      MaxParticles = 0u;
      ForceUpdate = true;
      if (!finalConstructor)
        return;
      UpdatePositionAndVolume();
    }

    [Browsable(false)]
    public uint MaxParticles
    {
      set
      {
        // Four vertices per particle at 48 bytes each; for example, 100 particles need 48 * 100 *
        // 4 = 19200 bytes.
        int vertexByteCount = (int) (this.m_ParticleByteSize * (long) value * 4L);
        // Returns early only when the count is unchanged and the shared buffer is already large
        // enough.
        if (this.m_MaxParticles == value && s_VertexData != null && s_VertexData.Length >= vertexByteCount)
          return;
        this.m_MaxParticles = value;
        // The shared buffer is replaced only by a larger one, so an instance with fewer particles
        // reuses the buffer a larger instance already allocated.
        if (s_VertexData == null || s_VertexData.Length < vertexByteCount)
          s_VertexData = new byte[vertexByteCount];
        this.m_System.MaxParticles = this.m_MaxParticles;
        // A count change rebuilds the indices in identity order, which drops any previous
        // depth-sort order.
        this.m_ParticleSortIndices = new int[(long) this.m_MaxParticles];
        for (int index = 0; index < this.m_ParticleSortIndices.Length; ++index)
          this.m_ParticleSortIndices[index] = index;
      }
    }

    [Browsable(false)]
    public uint[] EmissiveGlowSamples
    {
      set
      {
        this.m_System.EmissiveGlowSamples = value;
      }
    }

    [Browsable(false)]
    public uint[] ColorSamples
    {
      set
      {
        this.m_System.ColorSamples = value;
      }
    }

    [Browsable(false)]
    public float[] ScaleSamples
    {
      set
      {
        this.m_System.ScaleSamples = value;
      }
    }

    [Description("Alignment mode for emitted particles")]
    [Category("Particle system")]
    [DisplayName("Alignment mode")]
    public StatefullParticle.ParticleAlignMode AlignMode
    {
      set
      {
        this.m_AlignMode = value;
      }
    }

    /// <summary>
    /// A constant force that applies to every particle in negative Y direction
    /// </summary>
    [Description("A constant force that applies to every particle in negative Y direction")]
    [Category("Particle system")]
    public float Gravity
    {
      set
      {
        this.m_System.Gravity = value;
      }
    }

    /// <summary>
    /// A constant breaking force that applies to every particle
    /// </summary>
    [Description("A constant breaking force that applies to every particle")]
    [Category("Particle system")]
    public float Dampening
    {
      set
      {
        this.m_System.Dampening = value;
      }
    }

    [IntegerRange(1, 60)]
    [Category("Texture coordinates")]
    [DefaultValue(25)]
    [DisplayName("FPS")]
    public int AnimationFramesPerSecond { internal get; set; }

    [CanAnimate]
    [Category("Texture coordinates")]
    [DisplayName("Play animation")]
    public bool PlayAnimation { internal get; set; }

    [IntegerRange(0, int.MaxValue)]
    [Category("Texture coordinates")]
    [DisplayName("Initial frame")]
    [CanAnimate]
    public int InitialFrame { internal get; set; }

    [Category("Texture coordinates")]
    [DisplayName("Randomize initial frame")]
    public bool RandomizeInitialFrame { internal get; set; }

    [Category("Texture coordinates")]
    [DisplayName("Animation mode")]
    public StatefullParticle.EAnimationMode AnimationMode { internal get; set; }

    [DisplayName("Sprite rows")]
    [IntegerRange(1, int.MaxValue)]
    [DefaultValue(1)]
    [Category("Texture coordinates")]
    public int SpriteRows { internal get; set; }

    [Category("Texture coordinates")]
    [IntegerRange(1, int.MaxValue)]
    [DisplayName("Sprite columns")]
    [DefaultValue(1)]
    public int SpriteColumns { internal get; set; }

    [Category("Texture coordinates")]
    [DisplayName("Randomize horizontal flip")]
    public bool RanodmizeHorizontalFlip { internal get; set; }

    [Category("Texture coordinates")]
    [DisplayName("Randomize vertical flip")]
    public bool RanodmizeVerticalFlip { internal get; set; }

    [Category("Texture coordinates")]
    [DisplayName("Sync FPS to particle lifetime")]
    public bool SyncFpsToParticleLifetime { internal get; set; }

    public void SetTexture(string _path, bool _compressed = true, ResourceManager _resourceManager = null)
    {
      // A null resource manager falls back to the scene's own.
      if(_resourceManager == null)
        _resourceManager = ((Scene)base.m_Scene).ResourceManager;
      m_Material.SetTexture(_resourceManager, _path);
    }

    /// <summary>
    /// Perform depth-sorting of particles for alpha blending
    /// </summary>
    [Category("Particle system")]
    [DisplayName("Depth sorting")]
    public bool DepthSort
    {
      set
      {
        if(m_DepthSort == value)
        {
          return;
        }
        m_DepthSort = value;
        // Turning sorting off restores identity order so that Draw walks particles in array order
        // again; turning it on takes effect at the next Draw.
        if(!m_DepthSort)
        {
          for(var i = 0; i < m_ParticleSortIndices.Length; i++)
          {
            m_ParticleSortIndices[i] = i;
          }
        }
      }
    }

    /// <summary>
    /// Write particle's Z position into a depth buffer.
    /// </summary>
    [Category("Particle system")]
    [DisplayName("Depth write")]
    public bool DepthWrite
    {
      set
      {
        m_Material.DepthWrite = value;
      }
    }

    internal ParticleSystem ParticleSystem
    {
      get
      {
        return m_System;
      }
    }

    protected void UpdateSystem()
    {
      // Advances the simulation to the scene timer's current time before the bounds are checked.
      m_System.Update(m_Scene.Timer.Time);
      if(!m_System.HasParticles)
      {
        return;
      }
      BoundingBox bb = m_System.BoundingBox;
      // The node box is kept while the particle box lies strictly inside it on all three axes;
      // touching any face counts as outside.
      if(bb.Min.X > m_BoundingBox.Min.X && bb.Min.Y > m_BoundingBox.Min.Y && bb.Min.Z > m_BoundingBox.Min.Z
          && bb.Max.X < m_BoundingBox.Max.X && bb.Max.Y < m_BoundingBox.Max.Y && bb.Max.Z < m_BoundingBox.Max.Z)
      {
        return;
      }
      // The padding is 5% of the old box's extent per axis; for example, an old width of 10 adds
      // 0.5 on each side in X. The new box is the particle box plus this padding, so on axes that
      // did not overflow it can shrink.
      const float padding = 0.05f;
      const int factor = 1;
      float paddingx = m_BoundingBox.Width * padding * factor,
            paddingy = m_BoundingBox.Height * padding * factor,
            paddingz = m_BoundingBox.Depth * padding * factor;
      Vector3 padding3 = new Vector3(paddingx, paddingy, paddingz);
      m_BoundingBox = new BoundingBox(bb.Min - padding3, bb.Max + padding3);
      // Called after the box changes; CalculateNodeVolume returns this box.
      UpdatePositionAndVolume();
    }

    protected override void CollectNodeDrawables(NodeList list, int contextId)
    {
      // Nodes without particles are not added to the draw list.
      if(!m_System.HasParticles)
      {
        return;
      }
      list.AddDrawable(this, this, contextId, m_SortOrder);
    }

    public void Draw(uint renderPassKey, IDeviceContext deviceContext, IInstanceData[] instanceData,
      CoordinateSystem position)
    {
      // With no particle capacity there is no vertex data to write, so nothing is drawn.
      if(m_MaxParticles == 0)
      {
        return;
      }
      // The world-to-view matrix is read from the second instance-data entry, using the slot
      // tagged with the CRC of "WorldToView".
      int worldToViewIdx = instanceData[1].GetSlotByTag(s_WorldToViewTag);
      Matrix worldToView = (Matrix) instanceData[1].GetValue(worldToViewIdx);
      m_Material.WorldToViewZ = worldToView.Column3;
      switch (m_AlignMode)
      {
        case global::SyraLin.Draw.Components.StatefullParticle.ParticleAlignMode.Camera:
          m_Material.OrientationMode = 0;
          break;
        case global::SyraLin.Draw.Components.StatefullParticle.ParticleAlignMode.LockEmitterYAxis:
          m_Material.OrientationMode = 1;
          break;
        case global::SyraLin.Draw.Components.StatefullParticle.ParticleAlignMode.LockWorldXEmitterYAxis:
          m_Material.OrientationMode = 2;
          break;
        default:
          throw new InvalidOperationException();
      }
      // If the material cannot be applied for this pass, no vertices are built.
      if(!m_Material.Apply(renderPassKey, deviceContext, instanceData, position))
      {
        return;
      }
      unsafe
      {
        uint renderedParticles = 0;
        int vertexDataOffset = 0;
        // Both arrays are pinned so that particles can be updated in place and vertices written
        // through raw pointers for the whole loop.
        fixed(Particle* particlesPtr = &m_System.Particles[0])
        {
          fixed(byte* pinnedVertexData = &s_VertexData[0])
          {
            StatefullParticle.ParticleVertex* vData =
              (StatefullParticle.ParticleVertex*)pinnedVertexData;
            Particle[] particles = m_System.Particles;
            //Resort particles according to their Z coordinate in view space
            if(m_DepthSort)
            {
              if(s_SortHelper == null)
                s_SortHelper = new float[particles.Length];
              else if(s_SortHelper.Length < particles.Length)
              {
                Array.Resize(ref s_SortHelper, particles.Length);
              }
              for(int i = 0; i < particles.Length; i++)
              {
                // Each particle's Z after transformation to view space; the comparer below then
                // orders indices from largest Z to smallest.
                s_SortHelper[i] = Vector3.Transform(particlesPtr[i].Position, worldToView).Z;
              }
              Array.Sort(m_ParticleSortIndices, (a, b) => s_SortHelper[b].CompareTo(s_SortHelper[a]));
            }
            // Size of one sprite cell in texture space; a 4-column, 2-row sheet gives (0.25, 0.5).
            Vector2 step = new Vector2(1.0f / SpriteColumns, 1.0f / SpriteRows);
            for (int i = 0; i < particles.Length; i++)
            {
              int particleIdx = m_ParticleSortIndices[i];
              Particle* p = &particlesPtr[particleIdx];
              if(p->State == 0)
              {
                //Particle is free, we're done here
                continue;
              }
              // Total frames in the sheet; for example, 4 columns by 2 rows gives 8.
              Int32 maxFrame = SpriteRows * SpriteColumns;
              // Seconds per frame: the lifetime split over all frames when synced, otherwise 1/FPS
              // with FPS clamped to at least 1. A 2 s lifetime over 8 frames gives 0.25 s; 25 FPS
              // gives 0.04 s.
              Single intervalLength = SyncFpsToParticleLifetime
                                  ? p->LifeTime / maxFrame : 1.0f / System.Math.Max(1, AnimationFramesPerSecond);
              Byte initialFrame = p->InitialFrame;
              if(PlayAnimation)
              {
                // The frame is the start frame plus the elapsed intervals, in byte arithmetic, so
                // it wraps past 255. With start 2 and age 1.0 s at 0.25 s per frame, it is 6.
                initialFrame += (Byte)(p->Age / intervalLength);
                switch (AnimationMode)
                {
                  case global::SyraLin.Draw.Components.StatefullParticle.EAnimationMode.Loop:
                    // The frame wraps within the sheet: with 8 frames, 2 + 6 = 8 becomes 0.
                    particlesPtr[particleIdx].CurrentFrame = (Byte)(initialFrame % maxFrame);
                    break;
                  case global::SyraLin.Draw.Components.StatefullParticle.EAnimationMode.Mirror:
                    // Ping-pong over a period of 2*(n-1). With 4 frames the sequence runs
                    // 0,1,2,3,2,1,0. A sheet with a single frame uses a period of 1 and stays on frame 0.
                    particlesPtr[particleIdx].CurrentFrame = (Byte)(initialFrame % System.Math.Max(1, (maxFrame - 1) * 2));
                    // Tracing 4 frames: the period is 6, so a value of 4 reflects to 2 * 3 - 4 =
                    // 2.
                    if (p->CurrentFrame >= (maxFrame - 1))
                      p->CurrentFrame = (Byte)(2 * (maxFrame - 1) - p->CurrentFrame);
                    break;
                  case global::SyraLin.Draw.Components.StatefullParticle.EAnimationMode.Clamp:
                    // Stops on the last frame once the sequence passes it.
                    particlesPtr[particleIdx].CurrentFrame = (Byte)System.Math.Min(initialFrame, maxFrame - 1);
                    break;
                  case global::SyraLin.Draw.Components.StatefullParticle.EAnimationMode.Shuffle:
                    // A new random frame is picked only when the frame index moves to a new
                    // interval, so each shuffled frame lasts one interval.
                    if(initialFrame != p->PreviousFrame)
                    {
                      particlesPtr[particleIdx].CurrentFrame = (Byte)m_Random.Next(maxFrame);
                    }
                    break;
                }
                switch (AnimationMode)
                {
                  case global::SyraLin.Draw.Components.StatefullParticle.EAnimationMode.Loop:
                  case global::SyraLin.Draw.Components.StatefullParticle.EAnimationMode.Mirror:
                  case global::SyraLin.Draw.Components.StatefullParticle.EAnimationMode.Clamp:
                    // These modes remember the displayed frame.
                    particlesPtr[particleIdx].PreviousFrame = particlesPtr[particleIdx].CurrentFrame;
                    break;
                  case global::SyraLin.Draw.Components.StatefullParticle.EAnimationMode.Shuffle:
                    // Shuffle remembers the unshuffled index instead, because the change test
                    // above compares against that index.
                    particlesPtr[particleIdx].PreviousFrame = initialFrame;
                    break;
                }
                // When animation is off, this step is skipped and the particle's stored initial
                // frame is shown unchanged.
                initialFrame = particlesPtr[particleIdx].CurrentFrame;
              }
              // The frame is mapped to a sheet cell row by row: with 4 columns, frame 5 is column
              // 1, row 1.
              Int32 column = initialFrame % SpriteColumns;
              Int32 row = initialFrame / SpriteColumns;
              // State bit 0 flips U and bit 1 flips V; state 0, meaning a free particle, was
              // skipped above.
              Single signu = ((p->State & 1) == 0) ? 1.0f : -1.0f;
              Single signv = ((p->State & 2) == 0) ? 1.0f : -1.0f;
              Vector2 texOffset = new Vector2((Single)column / (Single)SpriteColumns,
                (Single)row / (Single)SpriteRows);
              // A flipped axis starts at the far edge of the cell, and the later vertices step
              // back by one cell, so the texture is mirrored within the cell.
              texOffset += step * new Vector2(signu < 0.0f ? 1 : 0,
                signv < 0.0f ? 1 : 0);
              // Age normalized by lifetime, used to sample the color, size and emissive curves.
              var normAge = p->Age * p->InvLifeTime;
              Int32 particleColor = (Int32)m_System.GetParticleColor(normAge);
              Single particleSize = p->InitialSize * m_System.GetParticleSize(normAge);
              UInt32 emissiveGlow = m_System.GetParticleEmissiveColor(normAge);
              ParticleVertex* vertexPtr;
              // All four vertices share the particle position. They differ only in the PARAM1
              // corner bytes, giving corners (0,0), (255,0), (255,255) and (0,255), and in the
              // matching texture coordinates.
              vertexPtr = &vData[vertexDataOffset];
              vertexPtr->x = p->Position.X;
              vertexPtr->y = p->Position.Y;
              vertexPtr->z = p->Position.Z;
              vertexPtr->p1a = 0;
              vertexPtr->p1b = 0;
              vertexPtr->p1c = 0;
              vertexPtr->p1d = 0;
              vertexPtr->dc = (UInt32)particleColor;
              vertexPtr->ec = emissiveGlow;
              vertexPtr->tu = texOffset.X;
              vertexPtr->tv = texOffset.Y;
              vertexPtr->p2w = particleSize;
              SetParticleParameter2(vertexPtr, p);
              vertexDataOffset++;
              vertexPtr = &vData[vertexDataOffset];
              vertexPtr->x = p->Position.X;
              vertexPtr->y = p->Position.Y;
              vertexPtr->z = p->Position.Z;
              vertexPtr->p1a = 255;
              vertexPtr->p1b = 0;
              vertexPtr->p1c = 0;
              vertexPtr->p1d = 0;
              vertexPtr->dc = (UInt32)particleColor;
              vertexPtr->ec = emissiveGlow;
              vertexPtr->tu = texOffset.X + step.X * signu;
              vertexPtr->tv = texOffset.Y;
              vertexPtr->p2w = particleSize;
              SetParticleParameter2(vertexPtr, p);
              vertexDataOffset++;
              vertexPtr = &vData[vertexDataOffset];
              vertexPtr->x = p->Position.X;
              vertexPtr->y = p->Position.Y;
              vertexPtr->z = p->Position.Z;
              vertexPtr->p1a = 255;
              vertexPtr->p1b = 255;
              vertexPtr->p1c = 0;
              vertexPtr->p1d = 0;
              vertexPtr->dc = (UInt32)particleColor;
              vertexPtr->ec = emissiveGlow;
              vertexPtr->tu = texOffset.X + step.X * signu;
              vertexPtr->tv = texOffset.Y + step.Y * signv;
              vertexPtr->p2w = particleSize;
              SetParticleParameter2(vertexPtr, p);
              vertexDataOffset++;
              vertexPtr = &vData[vertexDataOffset];
              vertexPtr->x = p->Position.X;
              vertexPtr->y = p->Position.Y;
              vertexPtr->z = p->Position.Z;
              vertexPtr->p1a = 0;
              vertexPtr->p1b = 255;
              vertexPtr->p1c = 0;
              vertexPtr->p1d = 0;
              vertexPtr->dc = (UInt32)particleColor;
              vertexPtr->ec = emissiveGlow;
              vertexPtr->tu = texOffset.X;
              vertexPtr->tv = texOffset.Y + step.Y * signv;
              vertexPtr->p2w = particleSize;
              SetParticleParameter2(vertexPtr, p);
              vertexDataOffset++;

              // Counts only live particles, so the draw call covers exactly the vertices written.
              renderedParticles++;
            }
          }
        }
        if (renderedParticles > 0)
        {
          deviceContext.SetPrimitiveTopology(PrimitiveTopology.TriangleList);
          // Draws renderedParticles quads from the front of the shared buffer, which now holds 4 *
          // renderedParticles vertices.
          deviceContext.DrawQuads(s_ParticleVertexSignature, (Int32)renderedParticles, s_VertexData, false);
        }
      }
    }

    private unsafe void SetParticleParameter2(StatefullParticle.ParticleVertex* vData, Particle* particle)
	{
		// PARAM2 xyz hold either a rotation angle in x or a direction, depending on the alignment
		// mode.
		switch (this.m_AlignMode)
		{
		case ParticleAlignMode.Camera:
			vData->p2x = particle->Rotation;
			vData->p2y = 0f;
			vData->p2z = 0f;
			break;
		case ParticleAlignMode.LockEmitterYAxis:
			// The emit direction is negated into PARAM2.
			vData->p2x = -particle->EmitDirection.X;
			vData->p2y = -particle->EmitDirection.Y;
			vData->p2z = -particle->EmitDirection.Z;
			break;
		case ParticleAlignMode.LockWorldXEmitterYAxis:
		{
			// The emit direction is projected onto the XZ plane, and the yaw angle is taken from
			// it.
			Vector3 emitDirection = particle->EmitDirection;
			emitDirection.Y = 0f;
			// This yaw is used when the projected direction has zero length, such as for
			// straight-up emission: it gives p2x = -π/2 - π/2 + Rotation = -π + Rotation.
			float yaw = -MathHelper.PiOver2;
			if (emitDirection.Length() != 0f)
			{
				emitDirection.Normalize();
				// Example: direction (1,0,0) gives yaw 0, so p2x becomes -π/2 + Rotation.
				yaw = (float)(-System.Math.Atan2(emitDirection.Z, emitDirection.X));
			}
			vData->p2x = yaw - MathHelper.PiOver2 + particle->Rotation;
			vData->p2y = 0f;
			vData->p2z = 0f;
			break;
		}
	default:
		throw new InvalidOperationException();
    }
    }

    protected override BoundingBox CalculateNodeVolume()
    {
      // The node volume is the padded box maintained by UpdateSystem.
      return BoundingBox;
    }

    [Browsable(false)]
    public BoundingBox BoundingBox
    {
      get { return m_BoundingBox; }
    }

    public static void ResetStaticState()
    {
      s_VertexData = null;
      s_SortHelper = null;
      // Zeroing the tag means InitializeStaticState must run before Draw can look up the matrix
      // slot again.
      s_WorldToViewTag = 0u;
      s_ParticleVertexSignature = null;
      // Clearing this flag makes the next constructed instance register the pipeline and vertex
      // signature again.
      s_PipelineIsRegistered = false;
    }

    public static void InitializeStaticState()
    {
      // Restores the tag that ResetStaticState zeroed. The scratch and vertex buffers are dropped
      // here and reallocated on demand by MaxParticles and Draw.
      s_WorldToViewTag = Crc32.FromString("WorldToView");
      s_SortHelper = null;
      s_VertexData = null;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
    public static void IncrementResetCounter()
    {
      // Increments the shared counter on VersionManager; VersionChangeInit calls this before
      // rebuilding static state.
      Frontend.VersionManager.ResetCounter++;
    }
  }
}
