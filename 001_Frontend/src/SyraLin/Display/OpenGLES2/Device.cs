/*
 * Implements the OpenGL ES 2.0 device. It probes the driver in Init and CheckCaps, creates
 * buffers, textures, samplers, data signatures and shader programs, and mirrors GL state so that
 * redundant GL calls are skipped. Setters such as SetVertexBuffer, SetDeviceState, SetRenderTarget
 * and SetPipelineConfiguration mostly record values and raise dirty flags. PrepareDraw later binds
 * the framebuffer, updates the pipeline and activates a vertex input layout from
 * VertexShaderInputStorage. The caches in m_CurrentState, the slot arrays and the bound-buffer ids
 * must match the live context, so ResetCurrentState re-pushes or clears them.
 */
using System;
using System.Collections.Generic;
using OpenTK.Graphics.ES20;
using System.Text;
using System.Runtime.InteropServices;
using System.Linq;
using System.Globalization;

using ErrorCode = OpenTK.Graphics.ES20.ErrorCode;

namespace SyraLin.Display.OpenGLES2
{
    /// <summary>
    /// OpenGL device.
    /// </summary>
	public abstract partial class Device : IDevice
    {
        /// <summary>
        /// Raised by BeforeReset, after every tracked buffer has been invalidated, and by
        /// FireAfterReset; both raisers check for null, so having no subscribers is allowed.
        /// </summary>
        public event DeviceEvent OnBeforeReset;
        public event DeviceEvent OnAfterReset;

        /// <summary>Registered pipeline factories by name.</summary>
        protected Dictionary<string, PipelineConfig.Factory> m_PipelineFactories = new Dictionary<string, PipelineConfig.Factory>();

        /// <summary>The current device state.</summary>
        protected DeviceState m_CurrentState = new DeviceState();

        /// <summary>External device context.</summary>
        private DeviceContext m_Context;

        /// <summary>Optional driver meta information.</summary>
        public string m_DriverInfo = string.Empty;

        /// <summary>Optional device meta information.</summary>
        public string m_DeviceInfo = string.Empty;

        /// <summary>Current pipeline configuration.</summary>
        protected PipelineConfig.Instance m_PipelineConfiguration;
        /// <summary>Determines, if the current pipeline configuration has been changed and not updated.</summary>
        protected bool m_PipelineConfigurationDirty;

        /// <summary>
        /// Starts true so the first PrepareDraw activates a layout. It is set again whenever a
        /// slot's data source changes or a context is entered, and PrepareDraw clears it only after
        /// InputLayout.Activate succeeds.
        /// </summary>
        private bool m_VertexInputsDirty = true;
        /// <summary>
        /// Sixteen vertex input slots. The count must not exceed the 16 entries of
        /// VertexShaderInputStorage's shared compare array, because CalculateInputLayout copies one
        /// signature id per slot into it.
        /// </summary>
        private VertexBufferSlot[] m_VertexBufferSlots = new VertexBufferSlot[16];
        /// <summary>
        /// One cached attribute record per location, exposed through ActiveVertexAttributSetup;
        /// Init and ResetCurrentState clear all sixteen.
        /// </summary>
        private VertexAttributSetup[] m_VertexAttributSetup = new VertexAttributSetup[16];
        /// <summary>Currently used input layout.</summary>
        private InputLayout m_VertexInputLayout;
        /// <summary>Currently used index buffer.</summary>
        private Buffer m_IndexBuffer;
        /// <summary>
        /// Bound texture id per unit. CheckCaps replaces this array with one sized to
        /// MaxTextureImageUnits, and ResetCurrentState fills it with -1.
        /// </summary>
        protected int[] m_TextureSlots = new int[8];

        /// <summary>Dynamic created vertex shader input layouts.</summary>
        protected Dictionary<int, VertexShaderInputStorage> m_VertexShaderInputStorages = new Dictionary<int, VertexShaderInputStorage>();
        /// <summary>All created data signatures.</summary>
        protected List<DataSignature> m_DataSignatures = new List<DataSignature>();

        /// <summary>New rendertarget.</summary>
        protected ITexture m_RenderTarget;
        /// <summary>New rendertarget subresource.</summary>
        protected int m_RenderTargetSubResource;
        /// <summary>New depthstencil target.</summary>
        protected ITexture m_DepthStencil;
        /// <summary>New depthstencil subresource.</summary>
        protected int m_DepthStencilSubResource;
        /// <summary>RenderTarget width.</summary>
        protected int m_RenderTargetWidth;
        /// <summary>RenderTarget height.</summary>
        protected int m_RenderTargetHeight;
        /// <summary>Determines if something changed in the framebuffer.</summary>
        protected bool m_FrameBufferDirty = true;
        /// <summary>Id of the frame buffer.</summary>
        protected int m_FrameBufferId;
        /// <summary>Id of the default frame buffer.</summary>
        protected int m_DefaultFrameBufferId;

        /// <summary>A quad index buffer for Main.MaxQuadsPerDrawCall quads.</summary>
        private Buffer m_QuadIndexBuffer;
        /// <summary>A quad index buffer for Main.MaxQuadsPerDrawCall two-side quads.</summary>
        private Buffer m_TwoSideQuadIndexBuffer;

        /// <summary>Stores all registered reset events on buffers.</summary>
        private Dictionary<Buffer, BufferDescription> m_AutoResetBuffer = new Dictionary<Buffer, BufferDescription>();
        /// <summary>Stores all registered reset events on textures.</summary>
        private Dictionary<Texture2D, Texture2DDescription> m_AutoResetTexture2D = new Dictionary<Texture2D, Texture2DDescription>();
        /// <summary>Determines if glMapBuffer extension is available.</summary>
        private bool m_SupportsBufferMap;
        /// <summary>Current feature level.</summary>
        private FeatureLevel m_FeatureLevel;
        /// <summary>Current device caps.</summary>
        private DeviceCaps m_Caps;
        /// <summary>The maximum size of an texture.</summary>
        private int m_MaxTextureSize;
        /// <summary>The maximum number of available textures.</summary>
        private int m_MaxTextureCount;
        /// <summary>Determines if this device supports position invariance in VertexShader.</summary>
        private bool m_SupportsPositionInvariance;

        /// <summary>The current active arraybuffer, because they are not tracked per device.</summary>
		protected int m_CurrentArrayBuffer;
        /// <summary>The current active element arraybuffer, because they are not tracked per device.</summary>
		protected int m_CurrentElementArrayBuffer;
        /// <summary>Currently active texture slot.</summary>
        protected int m_CurrentActiveTexture; 
        /// <summary>All ids of texture resources.</summary>
        private HashSet<int> m_TextureResourceIds = new HashSet<int>();
        /// <summary>All buffer resources.</summary>
        private HashSet<Buffer> m_BufferResource = new HashSet<Buffer>();

        /// <summary>
        /// Determines if we need to mirror the ClipSpace.
        /// This is neccessary due to we will use a directx FrameBuffer (BottomLeft Origine)
        /// The default FB has a Left Top origin
        /// </summary>
        private bool m_FlipClipSpace;

        /// <summary>
        /// Returns a new disposable resource creation context.
        /// </summary>
        /// <remarks>You should only dispose this inside one thread.</remarks>
        internal abstract IDisposable GetResourceCreationContext();

        /// <summary>
        /// Constructor.
        /// </summary>
		public Device()
		{
            // Only managed helpers are created here; every GL query happens in Init, which
            // therefore needs a current GL context.
            m_Context = new DeviceContext(this);
            m_Caps = new DeviceCaps(this);
		}

        /// <summary>
        /// Initializes the device.
        /// </summary>
        internal void Init()
        {
            // The old path skips the ES 3 probe and, in its caps check, the link-status test; see
            // Init_Old and CheckCaps_Old.
            if (Frontend.Version.UseOldVersion)
            {
                Init_Old();
                return;
            }

            // -1 is never a GL object name or texture unit, so the first BindBuffer and SetTexture
            // after Init always reach GL. It also covers ValidateOpenGLES3, which binds and
            // unbinds an array buffer directly without updating these caches.
            m_CurrentArrayBuffer = -1;
            m_CurrentElementArrayBuffer = -1;
            m_CurrentActiveTexture = -1;

            // Example: "OpenGL ES 3.0 build" splits into OpenGL, ES and 3.0, parses to 3.0 and
            // triggers the ES 3 probe. A string whose second token is not exactly ES, or whose
            // third token does not parse, leaves m_FeatureLevel unchanged.
            string version = OpenTK.Graphics.ES20.GL.GetString(All.Version);
            if (!string.IsNullOrEmpty(version))
            {
                string[] split = version.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if ((split.Length >= 3) && (split[0] == "OpenGL") && (split[1] == "ES"))
                {
                    float versionNumber = 0.0f;
                    // The invariant culture keeps the dot as the decimal separator whatever the
                    // device locale is; a token such as 3.0.1 fails to parse and leaves the level
                    // unchanged.
                    if (float.TryParse(split[2], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out versionNumber))
                    {
                        if (versionNumber >= 3.0f)
                        {
                            // The version string alone is not enough: ES3_0 is set only when the
                            // buffer-mapping probe succeeds.
                            if (ValidateOpenGLES3())
                            {
                                m_FeatureLevel = FeatureLevel.ES3_0;
                            }
                        }
                    }
                }
            }

            // Must follow the feature-level detection, because CheckCaps writes m_FeatureLevel
            // into m_DriverInfo; it also resizes m_TextureSlots.
            CheckCaps();

            // A fresh default state plus reset factories discards any earlier cached state before
            // the defaults are rebuilt.
            m_CurrentState = new DeviceState();
            foreach (PipelineConfig.Factory factory in m_PipelineFactories.Values)
            {
                factory.Reset();
            }

            // Setup default signatures
            for (int i = 0; i < m_VertexBufferSlots.Length; ++i)
            {
                // Pinned handles are freed before the slot drops its data; an allocated GCHandle
                // that is never freed keeps its array pinned.
                m_VertexBufferSlots[i].m_Buffer = null;
                m_VertexBufferSlots[i].m_DirectData = null;
                m_VertexBufferSlots[i].m_Signature = null;
                if (m_VertexBufferSlots[i].m_DirectDataHandle.IsAllocated)
                    m_VertexBufferSlots[i].m_DirectDataHandle.Free();
                m_VertexBufferSlots[i].m_DirectDataPtr = IntPtr.Zero;
            }

            for (int i = 0; i < m_VertexAttributSetup.Length; ++i)
            {
                // BufferId is set to -1, a value no GL buffer name takes.
                m_VertexAttributSetup[i].m_Active = false;
                m_VertexAttributSetup[i].m_BufferId = -1;
                m_VertexAttributSetup[i].m_DataType = 0;
                m_VertexAttributSetup[i].m_Normalized = false;
                m_VertexAttributSetup[i].m_Offset = IntPtr.Zero;
                m_VertexAttributSetup[i].m_Size = 0;
                m_VertexAttributSetup[i].m_Stride = 0;
            }

            // Create our quads index buffers
            int id;
            // Sizes are in bytes: six 16-bit indices per quad give quads × 6 × 2, and the
            // two-sided buffer holds twelve indices per quad, so it is twice as large.
            GL.GenBuffers(1, out id);
            m_QuadIndexBuffer = new Buffer(this, id, All.ElementArrayBuffer, All.StaticDraw, Main.MaxQuadsPerDrawCall * 6 * 2);

            GL.GenBuffers(1, out id);
            m_TwoSideQuadIndexBuffer = new Buffer(this, id, All.ElementArrayBuffer, All.StaticDraw, Main.MaxQuadsPerDrawCall * 6 * 2 * 2);

            // Both quad buffers share one R16_UInt signature with a 2-byte stride.
            // CreateDataSignature returns an existing matching signature when one exists, so
            // repeated Init calls reuse it.
            DataSignatureElement[] indexSignatureElements = new DataSignatureElement[1];
            indexSignatureElements[0].Name = "Index";
            indexSignatureElements[0].Offset = 0;
            indexSignatureElements[0].Format = Format.R16_UInt;

            IDataSignature indexSignature = CreateDataSignature(indexSignatureElements, 2);

            m_QuadIndexBuffer.SetDataSiganture(indexSignature);
            m_TwoSideQuadIndexBuffer.SetDataSiganture(indexSignature);

            // The array has quads × 12 entries, enough for the two-sided layout; the one-sided
            // fill writes only the first half. Example for quad 1: vertices 4..7 become triangles
            // 4,5,6 and 4,6,7. Vertex numbers are cast to ushort, so i*4+3 must stay below 65536,
            // which holds for up to 16384 quads.
            ushort[] indexData = new ushort[Main.MaxQuadsPerDrawCall * 6 * 2];
            for (int i = 0; i < Main.MaxQuadsPerDrawCall; ++i)
            {
                indexData[i * 6 + 0] = (ushort)(i * 4 + 0);
                indexData[i * 6 + 1] = (ushort)(i * 4 + 1);
                indexData[i * 6 + 2] = (ushort)(i * 4 + 2);
                indexData[i * 6 + 3] = (ushort)(i * 4 + 0);
                indexData[i * 6 + 4] = (ushort)(i * 4 + 2);
                indexData[i * 6 + 5] = (ushort)(i * 4 + 3);
            }
            // Uploaded before the next loop overwrites the same array with the two-sided pattern;
            // swapping these steps would upload the wrong indices into the one-sided buffer.
            m_Context.UpdateResource(m_QuadIndexBuffer, 0, Main.MaxQuadsPerDrawCall * 6 * 2, indexData, 0);

            // Each quad gets its two front triangles and then the same triangles with reversed
            // winding (0,2,1 and 0,3,2 relative to the quad's first vertex). With culling enabled,
            // one triangle of each pair survives whichever way the quad faces.
            for (int i = 0; i < Main.MaxQuadsPerDrawCall; ++i)
            {
                indexData[i * 12 + 0] = (ushort)(i * 4 + 0);
                indexData[i * 12 + 1] = (ushort)(i * 4 + 1);
                indexData[i * 12 + 2] = (ushort)(i * 4 + 2);
                indexData[i * 12 + 3] = (ushort)(i * 4 + 0);
                indexData[i * 12 + 4] = (ushort)(i * 4 + 2);
                indexData[i * 12 + 5] = (ushort)(i * 4 + 3);
                indexData[i * 12 + 6] = (ushort)(i * 4 + 0);
                indexData[i * 12 + 7] = (ushort)(i * 4 + 2);
                indexData[i * 12 + 8] = (ushort)(i * 4 + 1);
                indexData[i * 12 + 9] = (ushort)(i * 4 + 0);
                indexData[i * 12 + 10] = (ushort)(i * 4 + 3);
                indexData[i * 12 + 11] = (ushort)(i * 4 + 2);
            }
            m_Context.UpdateResource(m_TwoSideQuadIndexBuffer, 0, Main.MaxQuadsPerDrawCall * 6 * 2 * 2, indexData, 0);

            // Offscreen framebuffer that PrepareFrameBuffer binds whenever the targets are not the
            // default render buffers.
            GL.GenFramebuffers(1, out m_FrameBufferId);
        }

        /// <summary>
        /// Validates if this driver really support OpenGL ES 3
        /// </summary>
        private bool ValidateOpenGLES3()
        {
            // The probe creates a 1024-byte buffer, maps and unmaps it through the ES 3.0 entry
            // points, then deletes it. A GL error afterwards, or any exception thrown by those
            // calls, means the ES 3 interface is treated as unusable.
            try
            {
                // I know a device that claims to be OpenGL ES and OpenGL ES driver version 3.0
                // But the driver is just using the ES 2.0 Interface

                int id;
                // Binds through GL directly rather than through BindBuffer. Init has set
                // m_CurrentArrayBuffer to -1 beforehand, so the cache does not claim a stale
                // binding afterwards.
                GL.GenBuffers(1, out id);
                GL.BindBuffer(BufferTarget.ArrayBuffer, id);
                GL.BufferData(BufferTarget.ArrayBuffer, (IntPtr)1024, IntPtr.Zero, BufferUsage.DynamicDraw);
                OpenTK.Graphics.ES30.GL.MapBufferRange(OpenTK.Graphics.ES30.BufferTarget.ArrayBuffer, IntPtr.Zero, (IntPtr)1024, OpenTK.Graphics.ES30.BufferAccessMask.MapWriteBit);
                OpenTK.Graphics.ES30.GL.UnmapBuffer(OpenTK.Graphics.ES30.BufferTarget.ArrayBuffer);
                GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
                GL.DeleteBuffers(1, ref id);

                var err = GL.GetErrorCode();
                if (err != ErrorCode.NoError)
                    return false;

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Loads the current device caps for the activated GL context.
        /// </summary>
        private void CheckCaps()
        {
            if (Frontend.Version.UseOldVersion)
            {
                CheckCaps_Old();
                return;
            }

            string vendor = GL.GetString(All.Vendor);
            string renderer = GL.GetString(All.Renderer);
            string shadingLanguageVersion = GL.GetString(All.ShadingLanguageVersion);
            string driverName = GL.GetString(All.Version);

            // Example: m_DriverInfo becomes version/GLSL version/level, such as "OpenGL ES 3.0
            // build/GLSL text/ES3_0", and m_DeviceInfo becomes renderer(vendor).
            m_DriverInfo = driverName + '/' + shadingLanguageVersion + '/' + m_FeatureLevel.ToString();
            m_DeviceInfo = renderer + '(' + vendor + ')';

            // Extensions are matched as whole space-separated tokens, so a longer name that merely
            // starts with GL_OES_mapbuffer does not count. The flag is only ever set to true,
            // never cleared.
            string[] ext = GL.GetString(All.Extensions).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (Array.IndexOf<string>(ext, "GL_OES_mapbuffer") != -1)
                m_SupportsBufferMap = true;

            GL.GetInteger(GetPName.MaxTextureSize, out m_MaxTextureSize);
            GL.GetInteger(GetPName.MaxTextureImageUnits, out m_MaxTextureCount);
            // The slot array is rebuilt with one zero-filled entry per texture image unit, so any
            // earlier bindings are forgotten.
            m_TextureSlots = new int[m_MaxTextureCount];
            // Vendor and renderer are lowercased and matched as substrings, so differences in case
            // in the driver strings do not matter.
            if (vendor.ToLower().Contains("qualcomm") && renderer.ToLower().Contains("adreno"))
            {
                // gl_Position is not smoothly generated during Shader pass (one vertex is moving a bit due to precision)
                m_SupportsPositionInvariance = false;
            }
            else
            {
                // Check if PositionInvariance is supported
                try
                {
                    // The probe compiles a minimal program that declares gl_Position invariant. A
                    // successfully linked program sets the flag, and any exception clears it.
                    int programId = CreateProgramm(
                        "attribute vec4 POSITION;\n\r"+
                        "invariant gl_Position;\n\r"+
                        "void main()\n\r"+
                        "{\n\r"+
                        "gl_Position = POSITION;\n\r"+
                        "}",
                        "precision mediump float;\n\r"+
                        "void main()\n\r"+
                        "{\n\r"+
                        "gl_FragColor = vec4(1.0,1.0,1.0,1.0);\n\r"+
                        "}"
                        );
                    // CreateProgramm returns the program even when linking failed, so the link
                    // status decides, and the program is deleted either way. CreateProgramm throws
                    // when GL cannot create a shader or program, and the catch turns that into
                    // false.
                    if (programId > 0)
                    {
                        int linked = 0;
                        GL.GetProgram(programId, All.LinkStatus, out linked);
                        GL.DeleteProgram(programId);
                        m_SupportsPositionInvariance = linked != 0;
                    }
                }
                catch (Exception )
                {
                    m_SupportsPositionInvariance = false;
                }
            }
        }

        /// <summary>
        /// Resets the whole device into default state.
        /// </summary>
        public virtual void Reset()
        {
        }

        /// <summary>
        /// Determines if the device supports buffer map instead of buffer data.
        /// </summary>
        internal bool SupportsBufferMap
        {
            get { return m_SupportsBufferMap; }
        }

        /// <summary>
        /// Returns the current feature level.
        /// </summary>
        internal FeatureLevel FeatureLevel
        {
            get { return m_FeatureLevel; }
        }

        /// <summary>
        /// Gets the rendertarget height.
        /// </summary>
        internal int RenderTargetHeight
        {
            get { return m_RenderTargetHeight; }
        }

        /// <summary>
        /// Creates a swap-chains instance.
        /// </summary>
        /// <param name="description">The swap chains description.</param>
        /// <returns>An implementation specific swap-chains instance.</returns>
        public virtual Display.ISwapChain CreateSwapChain(SwapChainDescription description)
        {
            // Returns null unless a derived device overrides it.
            return null;
        }

        /// <summary>
        /// Creates a new buffer.
        /// </summary>
        /// <param name="description">The buffer description.</param>
        public Display.IBuffer CreateBuffer(BufferDescription description)
        {
            // Delegates with no initial data, so the buffer is created from the description alone.
            return CreateBuffer<byte>(description, null, 0);
        }

        /// <summary>
        /// Creates a new buffer.
        /// </summary>
        /// <typeparam name="T">The type of the data.</typeparam>
        /// <param name="description">The buffer description.</param>
        /// <param name="data">The data used to initialize the buffer</param>
        /// <param name="dataOffset">The offset into the data array</param>
        public IBuffer CreateBuffer<T>(BufferDescription description, T[] data = null, int dataOffset = 0) where T : struct
        {
            // The array is pinned only for the duration of this call, so the buffer has to take
            // its contents during CreateBuffer. dataOffset counts elements, not bytes: for a float
            // array, an offset of 3 yields a pointer 12 bytes in.
            if (data != null)
            {
                GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
                try
                {
                    IntPtr pointer = Marshal.UnsafeAddrOfPinnedArrayElement(data, dataOffset);
                    return CreateBuffer(description, pointer);
                }
                finally
                {
                    // Freed in finally so the pin is released even when buffer creation throws.
                    handle.Free();
                }
            }
            else
            {
                return CreateBuffer(description, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Creates a new buffer.
        /// </summary>
        /// <param name="description">The buffer description.</param>
        /// <param name="data">Pointer to the data used to initialize the buffer</param>
        public IBuffer CreateBuffer(BufferDescription description, IntPtr data)
        {
            // IntPtr.Zero means no initial contents; Reset receives both the description and the
            // data pointer.
            Buffer result = new Buffer(this);
            result.Reset(description, data);
            return result;
        }

        /// <summary>
        /// Creates a new 2D texture resource.
        /// </summary>
        /// <param name="description">The description of the texture resource.</param>
        public virtual Display.ITexture2D CreateTexture2D(Texture2DDescription description)
        {
            Texture2D result = new Texture2D(this);
            result.Reset(description);
            return result;
        }

        /// <summary>
        /// Creates an empty texture object.
        /// </summary>
        public virtual ITexture2D CreateTexture2D()
        {
            Texture2D result = new Texture2D(this);
            return result;
        }

        /// <summary>
        /// Generates a new texture (OpenGL only).
        /// </summary>
        internal int GenerateTexture(All format, int width, int height)
        {
            // The new id is registered in m_TextureResourceIds and bound on whichever texture unit
            // is currently active.
            int id = GL.GenTexture();
            AddTextureId(id);

            GL.BindTexture(All.Texture2D, id);

            // ETC1 storage is allocated as a compressed image with no data and an image size of 0.
            // Every other format, including the 0 that ConvertTextureFormat returns for unknown
            // formats, goes through TexImage2D with the same enum as both internal and pixel
            // format and unsigned-byte data.
            switch (format)
            {
                case All.Etc1Rgb8Oes:
                    GL.CompressedTexImage2D(All.Texture2D,
                        0, format, width, height, 0, 0, IntPtr.Zero);
                    break;
                default:
                    GL.TexImage2D(All.Texture2D,
                        0, (int)format, width, height, 0, format, All.UnsignedByte, IntPtr.Zero);
                    break;
            }
            return id;
        }

        /// <summary>
        /// Creates a new sampler.
        /// </summary>
        /// <param name="description">The sampler description</param>
        public ISampler CreateSampler(SamplerDescription description)
        {
            return new Sampler(description);
        }

        /// <summary>
        /// Registers a new pipeline factory.
        /// </summary>
        /// <param name="pipeline">The pipeline to register.</param>
        /// <returns>True if it was successfully registered or false</returns>
        public bool RegisterPipelineConfiguration(IPipelineFactory pipeline)
        {
            ((PipelineConfig.Factory)pipeline).Init(this);
            // Init runs before the name is added, so a duplicate name makes Dictionary.Add throw
            // after Init has already run on the new factory. A factory that is not a
            // PipelineConfig.Factory fails the cast.
            m_PipelineFactories.Add(pipeline.Name, (PipelineConfig.Factory)pipeline);
            return true;
        }

        /// <summary>
        /// Determines if a pipeline factory with that name is already registered.
        /// </summary>
        /// <param name="name">The name to search for.</param>
        public bool HasPipeline(string name)
        {
            return m_PipelineFactories.ContainsKey(name);
        }

        public bool PipelinesReady
        {
            get
            {
                // Always reports ready.
                return true;
            }
        }

        public string DriverInfo
        {
            get { return m_DriverInfo; }
        }

        public string DeviceInfo
        {
            get { return m_DeviceInfo; }
        }

        /// <summary>
        /// Gets the base API.
        /// </summary>
        public DeviceAPI DeviceAPI
        {
            get { return DeviceAPI.OpenGLES; }
        }

        public IDeviceCaps Caps
        {
            get { return m_Caps; }
        }

        /// <summary>
        /// Determines if the compression is supported by name.
        /// </summary>
        /// <param name="name">Name of the compression type.</param>
        /// <returns>True if the compression is supported.</returns>
        public bool IsCompressionSupported(string name)
        {
            // Case-insensitive; only etc1 is reported, matching the ETC1 formats handled in
            // ConvertTextureFormat and GenerateTexture.
            switch (name.ToLower())
            {
                case "etc1":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Creates a new pipeline configuration.
        /// </summary>
        /// <param name="name">The name of the configuration.</param>
        /// <returns>An implementation specific pipeline configuration instance.</returns>
        public IPipelineConfiguration CreatePipelineConfiguration(string name)
        {
            PipelineConfig.Factory factory;
            // Returns null for an unregistered name instead of throwing.
            if (m_PipelineFactories.TryGetValue(name, out factory))
            {
                return factory.CreateInstance();
            }
            return null;
        }

        /// <summary>
        /// Creates a new data signature object.
        /// </summary>
        /// <param name="elements">The elements of the data signature.</param>
        /// <param name="stride">The stride between two data signatures.</param>
        /// <returns>An instance to the new data signature.</returns>
        public IDataSignature CreateDataSignature(DataSignatureElement[] elements, int stride)
        {
            // Linear search: the first existing signature that Check accepts for these elements is
            // returned, and the stride argument is then not used.
            foreach (DataSignature signatureElement in m_DataSignatures)
            {
                if (signatureElement.Check(elements))
                    return signatureElement;
            }

            // Ids start at 1 and grow with the list, which only grows here, so they stay unique.
            // Id 0 is left free, and VertexShaderInputStorage uses it for a slot without a
            // signature.
            DataSignature result = new DataSignature(m_DataSignatures.Count + 1, elements, stride);
            m_DataSignatures.Add(result);
            return result;
        }

        /// <summary>
        /// Gets the contexto of this device.
        /// </summary>
        public IDeviceContext DirectContext
        {
            get { return m_Context; }
        }

        /// <summary>
        /// Gets the current device context.
        /// </summary>
        internal DeviceContext Context
        {
            get { return m_Context; }
        }

        internal VertexBufferSlot[] VertexBufferSlots
        {
            get { return m_VertexBufferSlots; }
        }

        public VertexAttributSetup[] ActiveVertexAttributSetup
        {
            get { return m_VertexAttributSetup; }
        }

        public int[] TextureSlots
        {
            get { return m_TextureSlots; }
        }

        /// <summary>
        /// A slot is fed by a Buffer, a managed byte array with its GCHandle, or a raw pointer. The
        /// setters clear the other sources when they assign one, and m_Signature is what the layout
        /// cache key is built from.
        /// </summary>
        internal struct VertexBufferSlot
        {
            public Buffer m_Buffer;
            public DataSignature m_Signature;

            public byte[] m_DirectData;
            public GCHandle m_DirectDataHandle;
            public IntPtr m_DirectDataPtr;
        };
        /// <summary>
        /// Holds the arguments of a vertex attribute pointer call, plus whether the array is
        /// enabled, for one attribute location.
        /// </summary>
        public struct VertexAttributSetup
        {
            public int m_BufferId;
            public int m_Size;
            public All m_DataType;
            public bool m_Normalized;
            public IntPtr m_Offset;
            public int m_Stride;
            public bool m_Active;
        };

        /// <summary>
        /// Sets the current pipeline state.
        /// </summary>
        /// <param name="configuration">The configuration to set.</param>
        public void SetPipelineConfiguration(PipelineConfig.Instance configuration)
        {
            // Reference comparison: setting the same instance again leaves the dirty flag as it
            // is, while a different instance is applied by PrepareDraw through Update.
            if (m_PipelineConfiguration == configuration)
                return;
            m_PipelineConfiguration = configuration;
            m_PipelineConfigurationDirty = true;
        }

        /// <summary>
        /// Sets the vertex buffer.
        /// </summary>
        /// <param name="slot">The slot.</param>
        /// <param name="buffer">The buffer.</param>
        public void SetVertexBuffer(Int32 slot, IBuffer buffer)
        {
            // Out-of-range slots are ignored silently. Setting the same buffer again returns
            // before anything is touched, which leaves m_VertexInputsDirty unchanged.
            if (slot < 0 || slot >= m_VertexBufferSlots.Length)
                return;
            if (m_VertexBufferSlots[slot].m_Buffer == (Buffer)buffer)
                return;

            // Assigning a buffer, null included, replaces any streamed data in the slot and
            // releases its pin.
            m_VertexBufferSlots[slot].m_Buffer = (Buffer)buffer;
            m_VertexBufferSlots[slot].m_DirectData = null;
            m_VertexBufferSlots[slot].m_DirectDataPtr = IntPtr.Zero;
            if (m_VertexBufferSlots[slot].m_DirectDataHandle.IsAllocated)
                m_VertexBufferSlots[slot].m_DirectDataHandle.Free();

            // The layout is dropped only when the slot's signature changes. Example: swapping
            // between two buffers that share signature 5 keeps the cached layout and only
            // re-activates it, while a buffer with signature 6 forces a new lookup in PrepareDraw.
            DataSignature signature = m_VertexBufferSlots[slot].m_Buffer != null ? m_VertexBufferSlots[slot].m_Buffer.Signature : null;
            if (m_VertexBufferSlots[slot].m_Signature != signature)
            {
                m_VertexBufferSlots[slot].m_Signature = signature;
                m_VertexInputLayout = null;
            }

            m_VertexInputsDirty = true;
        }

        /// <summary>
        /// Sets the index buffer.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        public void SetIndexBuffer(IBuffer buffer)
        {
            // Only records the buffer; the GL binding happens in the parameterless SetIndexBuffer
            // or in SetQuadIndexBuffer.
            m_IndexBuffer = (Buffer)buffer;
        }

        /// <summary>
        /// Sets the index buffer.
        /// </summary>
        /// <returns>The format to use.</returns>
        public Format SetIndexBuffer()
        {
            // Returns Format.Unknown without binding anything when there is no buffer or its
            // signature has no elements. Otherwise it binds through the cache and reports the
            // first element's format, R16_UInt for the quad buffers.
            if (m_IndexBuffer == null)
                return Format.Unknown;
            if (m_IndexBuffer.Signature == null || m_IndexBuffer.Signature.Elements == null || m_IndexBuffer.Signature.Elements.Length == 0)
                return Format.Unknown;
            BindBuffer(All.ElementArrayBuffer, m_IndexBuffer.Id);
            return m_IndexBuffer.Signature.Elements[0].Format;
        }

        /// <summary>
        /// Sets the texture.
        /// </summary>
        /// <param name="slot">The slot.</param>
        /// <param name="texture">The texture.</param>
        public void SetTexture(Int32 slot, Display.ITexture texture)
        {
            // Out-of-range units are ignored. A texture with a secondary layer also occupies slot
            // + 1, so slot + 1 must lie inside m_TextureSlots for such textures.
            if (slot < 0 || slot >= m_TextureSlots.Length)
                return;

            bool secondarySlot = false;
            if (texture != null)
            {
                Texture2D tex = (Texture2D)texture;
                // An unchanged primary id returns before the secondary layer is looked at.
                if (m_TextureSlots[slot] == tex.Id)
                    return;

                m_TextureSlots[slot] = tex.Id;
                int secondaryId = tex.GetSecondaryLayerObjectId();

                // -1 means no secondary layer; the second unit is rebound only when its id
                // actually changes.
                if (secondaryId != -1)
                {
                    if (m_TextureSlots[slot + 1] != secondaryId)
                    {
                        m_TextureSlots[slot + 1] = secondaryId;
                        secondarySlot = true;
                    }
                }
                // no disable, because the slot is always 0xTexture2D
            }
            else
            {
                // Null unbinds by binding 0, unless the unit already holds 0.
                if (m_TextureSlots[slot] == 0)
                    return;

                m_TextureSlots[slot] = 0;
            }

            // The active unit is cached so that ActiveTexture is skipped when consecutive binds
            // target the same unit. After a secondary bind the active unit is slot + 1, and the
            // cache records that.
            if (m_CurrentActiveTexture != slot)
            {
                m_CurrentActiveTexture = slot;
                GL.ActiveTexture(All.Texture0 + slot);
            }
            GL.BindTexture(All.Texture2D, m_TextureSlots[slot]);

            if (secondarySlot)
            {
                m_CurrentActiveTexture = slot + 1;
                GL.ActiveTexture(All.Texture0 + slot + 1);
                GL.BindTexture(All.Texture2D, m_TextureSlots[slot + 1]);
            }
        }

        /// <summary>
        /// Sets the state of the device.
        /// </summary>
        public void SetDeviceState(DeviceState state)
        {
            // Each field is compared with the cached m_CurrentState, and only differing fields
            // reach GL, with the cache updated first. The cache must therefore match GL, which is
            // why NextFrame, EnsureZWrite, SetFlipClipSpace and ResetCurrentState keep it in step.
            if (m_CurrentState.m_Program != state.m_Program)
            {
                m_CurrentState.m_Program = state.m_Program;
                GL.UseProgram(m_CurrentState.m_Program);
            }
            if (m_CurrentState.m_VertexInputSignature != state.m_VertexInputSignature)
            {
                // No GL call here: a new shader input signature only drops the layout, so that
                // PrepareDraw looks one up for the new inputs.
                m_CurrentState.m_VertexInputSignature = state.m_VertexInputSignature;
                m_VertexInputLayout = null;
            }

            if (m_CurrentState.m_ScissorTestEnabled != state.m_ScissorTestEnabled)
            {
                m_CurrentState.m_ScissorTestEnabled = state.m_ScissorTestEnabled;
                if (m_CurrentState.m_ScissorTestEnabled)
                    GL.Enable(All.ScissorTest);
                else
                    GL.Disable(All.ScissorTest);
            }
            if (m_CurrentState.m_DepthTestEnabled != state.m_DepthTestEnabled)
            {
                m_CurrentState.m_DepthTestEnabled = state.m_DepthTestEnabled;
                if (m_CurrentState.m_DepthTestEnabled)
                    GL.Enable(All.DepthTest);
                else
                    GL.Disable(All.DepthTest);
            }
            if (m_CurrentState.m_DepthMask != state.m_DepthMask)
            {
                m_CurrentState.m_DepthMask = state.m_DepthMask;
                GL.DepthMask(m_CurrentState.m_DepthMask);
            }
            if (m_CurrentState.m_DepthFunc != state.m_DepthFunc)
            {
                m_CurrentState.m_DepthFunc = state.m_DepthFunc;
                GL.DepthFunc(m_CurrentState.m_DepthFunc);
            }
            if (m_CurrentState.m_CullFaceEnabled != state.m_CullFaceEnabled)
            {
                m_CurrentState.m_CullFaceEnabled = state.m_CullFaceEnabled;
                if (m_CurrentState.m_CullFaceEnabled)
                    GL.Enable(All.CullFace);
                else
                    GL.Disable(All.CullFace);
            }
            if (m_CurrentState.m_CullFace != state.m_CullFace)
            {
                m_CurrentState.m_CullFace = state.m_CullFace;
                GL.CullFace(m_CurrentState.m_CullFace);
            }
            // With the clip space flipped, winding is mirrored: a requested Cw is sent as Ccw, and
            // anything else as Cw. The cache stores the value actually sent, so the comparison
            // below is against what GL holds.
            All frontFace;
            if (m_FlipClipSpace)
                frontFace = (state.m_FrontFace == All.Cw) ? All.Ccw : All.Cw;
            else
                frontFace = state.m_FrontFace;

            if (m_CurrentState.m_FrontFace != frontFace)
            {
                m_CurrentState.m_FrontFace = frontFace;
                GL.FrontFace(m_CurrentState.m_FrontFace);
            }

            if (m_CurrentState.m_BlendEnabled != state.m_BlendEnabled)
            {
                m_CurrentState.m_BlendEnabled = state.m_BlendEnabled;
                if (m_CurrentState.m_BlendEnabled)
                    GL.Enable(All.Blend);
                else
                    GL.Disable(All.Blend);
            }
            // The four blend factors are applied by one call, so a change in any of them resends
            // all four.
            if (m_CurrentState.m_BlendSourceRGB != state.m_BlendSourceRGB ||
                m_CurrentState.m_BlendDestinationRGB != state.m_BlendDestinationRGB ||
                m_CurrentState.m_BlendSourceAlpha != state.m_BlendSourceAlpha ||
                m_CurrentState.m_BlendDestinationAlpha != state.m_BlendDestinationAlpha)
            {
                m_CurrentState.m_BlendSourceRGB = state.m_BlendSourceRGB;
                m_CurrentState.m_BlendDestinationRGB = state.m_BlendDestinationRGB;
                m_CurrentState.m_BlendSourceAlpha = state.m_BlendSourceAlpha;
                m_CurrentState.m_BlendDestinationAlpha = state.m_BlendDestinationAlpha;
                GL.BlendFuncSeparate(m_CurrentState.m_BlendSourceRGB, m_CurrentState.m_BlendDestinationRGB, m_CurrentState.m_BlendSourceAlpha, m_CurrentState.m_BlendDestinationAlpha);
            }
            if (state.m_BlendEquationRGB != m_CurrentState.m_BlendEquationRGB ||
                state.m_BlendEquationAlpha != m_CurrentState.m_BlendEquationAlpha)
            {
                m_CurrentState.m_BlendEquationRGB = state.m_BlendEquationRGB;
                m_CurrentState.m_BlendEquationAlpha = state.m_BlendEquationAlpha;
                GL.BlendEquationSeparate(m_CurrentState.m_BlendEquationRGB, m_CurrentState.m_BlendEquationAlpha);
            }
            if (state.m_BlendColor != m_CurrentState.m_BlendColor)
            {
                m_CurrentState.m_BlendColor = state.m_BlendColor;
                GL.BlendColor(m_CurrentState.m_BlendColor.X, m_CurrentState.m_BlendColor.Y, m_CurrentState.m_BlendColor.Z, m_CurrentState.m_BlendColor.W);
            }

            if (m_CurrentState.m_LineWidth != state.m_LineWidth)
            {
                m_CurrentState.m_LineWidth = state.m_LineWidth;
                GL.LineWidth(m_CurrentState.m_LineWidth);
            }
            if (m_CurrentState.m_PolygonOffsetFactor != state.m_PolygonOffsetFactor ||
                m_CurrentState.m_PolygonOffsetUnits != state.m_PolygonOffsetUnits)
            {
                m_CurrentState.m_PolygonOffsetFactor = state.m_PolygonOffsetFactor;
                m_CurrentState.m_PolygonOffsetUnits = state.m_PolygonOffsetUnits;
                GL.PolygonOffset(m_CurrentState.m_PolygonOffsetFactor, m_CurrentState.m_PolygonOffsetUnits);
            }
            if (m_CurrentState.m_PolyonOffsetEnabled != state.m_PolyonOffsetEnabled)
            {
                m_CurrentState.m_PolyonOffsetEnabled = state.m_PolyonOffsetEnabled;
                if (m_CurrentState.m_PolyonOffsetEnabled)
                    GL.Enable(All.PolygonOffsetFill);
                else
                    GL.Disable(All.PolygonOffsetFill);
            }

            // Front and back stencil settings are tracked separately; a change in the function,
            // reference or mask of one face resends all three for that face.
            if (m_CurrentState.m_StencilFrontFaceFunction != state.m_StencilFrontFaceFunction ||
                m_CurrentState.m_StencilFrontFaceReference != state.m_StencilFrontFaceReference ||
                m_CurrentState.m_StencilFrontFaceMask != state.m_StencilFrontFaceMask)
            {
                m_CurrentState.m_StencilFrontFaceFunction = state.m_StencilFrontFaceFunction;
                m_CurrentState.m_StencilFrontFaceReference = state.m_StencilFrontFaceReference;
                m_CurrentState.m_StencilFrontFaceMask = state.m_StencilFrontFaceMask;
                GL.StencilFuncSeparate(All.Front, m_CurrentState.m_StencilFrontFaceFunction, m_CurrentState.m_StencilFrontFaceReference, m_CurrentState.m_StencilFrontFaceMask);
            }
            if (m_CurrentState.m_StencilFrontFaceOPerationStencilFail != state.m_StencilFrontFaceOPerationStencilFail ||
                m_CurrentState.m_StencilFrontFaceOPerationDepthFail != state.m_StencilFrontFaceOPerationDepthFail ||
                state.m_StencilFrontFaceOPerationDeptPass != m_CurrentState.m_StencilFrontFaceOPerationDeptPass)
            {
                m_CurrentState.m_StencilFrontFaceOPerationStencilFail = state.m_StencilFrontFaceOPerationStencilFail;
                m_CurrentState.m_StencilFrontFaceOPerationDepthFail = state.m_StencilFrontFaceOPerationDepthFail;
                m_CurrentState.m_StencilFrontFaceOPerationDeptPass = state.m_StencilFrontFaceOPerationDeptPass;
                GL.StencilOpSeparate(All.Front, m_CurrentState.m_StencilFrontFaceOPerationStencilFail, m_CurrentState.m_StencilFrontFaceOPerationDepthFail, m_CurrentState.m_StencilFrontFaceOPerationDeptPass);
            }
            if (m_CurrentState.m_StencilBackFaceFunction != state.m_StencilBackFaceFunction ||
                m_CurrentState.m_StencilBackFaceReference != state.m_StencilBackFaceReference ||
                m_CurrentState.m_StencilBackFaceMask != state.m_StencilBackFaceMask)
            {
                m_CurrentState.m_StencilBackFaceFunction = state.m_StencilBackFaceFunction;
                m_CurrentState.m_StencilBackFaceReference = state.m_StencilBackFaceReference;
                m_CurrentState.m_StencilBackFaceMask = state.m_StencilBackFaceMask;
                GL.StencilFuncSeparate(All.Back, m_CurrentState.m_StencilBackFaceFunction, m_CurrentState.m_StencilBackFaceReference, m_CurrentState.m_StencilBackFaceMask);
            }
            if (m_CurrentState.m_StencilBackFaceOPerationStencilFail != state.m_StencilBackFaceOPerationStencilFail ||
                m_CurrentState.m_StencilBackFaceOPerationDepthFail != state.m_StencilBackFaceOPerationDepthFail ||
                state.m_StencilBackFaceOPerationDeptPass != m_CurrentState.m_StencilBackFaceOPerationDeptPass)
            {
                m_CurrentState.m_StencilBackFaceOPerationStencilFail = state.m_StencilBackFaceOPerationStencilFail;
                m_CurrentState.m_StencilBackFaceOPerationDepthFail = state.m_StencilBackFaceOPerationDepthFail;
                m_CurrentState.m_StencilBackFaceOPerationDeptPass = state.m_StencilBackFaceOPerationDeptPass;
                GL.StencilOpSeparate(All.Back, m_CurrentState.m_StencilBackFaceOPerationStencilFail, m_CurrentState.m_StencilBackFaceOPerationDepthFail, m_CurrentState.m_StencilBackFaceOPerationDeptPass);
            }
            if (m_CurrentState.m_DitheringEnabled != state.m_DitheringEnabled)
            {
                m_CurrentState.m_DitheringEnabled = state.m_DitheringEnabled;
                if (m_CurrentState.m_DitheringEnabled)
                    GL.Enable(All.Dither);
                else
                    GL.Disable(All.Dither);
            }
            if (m_CurrentState.m_ColorMask != state.m_ColorMask)
            {
                m_CurrentState.m_ColorMask = state.m_ColorMask;
                // Bit value 8 is red, 4 green, 2 blue and 1 alpha: 15 enables every channel, and 9
                // enables only red and alpha.
                GL.ColorMask((m_CurrentState.m_ColorMask & 8) != 0, (m_CurrentState.m_ColorMask & 4) != 0, (m_CurrentState.m_ColorMask & 2) != 0, (m_CurrentState.m_ColorMask & 1) != 0);
            }
            if (m_CurrentState.m_StencilWriteFrontFaceMask != state.m_StencilWriteFrontFaceMask)
            {
                m_CurrentState.m_StencilWriteFrontFaceMask = state.m_StencilWriteFrontFaceMask;
                GL.StencilMaskSeparate(All.Front, m_CurrentState.m_StencilWriteFrontFaceMask);
            }
            if (m_CurrentState.m_StencilWriteBackFaceMask != state.m_StencilWriteBackFaceMask)
            {
                m_CurrentState.m_StencilWriteBackFaceMask = state.m_StencilWriteBackFaceMask;
                GL.StencilMaskSeparate(All.Back, m_CurrentState.m_StencilWriteBackFaceMask);
            }
        }

        /// <summary>
        /// Each device has to be prepared for the next frame.
        /// </summary>
        public virtual void NextFrame()
        {
            // After ReleaseBackBuffer or ClearDepthTarget device state can break.
            m_CurrentState.m_DepthMask = true;
            // These writes change only the cache, not GL, so they must equal what GL actually
            // holds at this point; otherwise SetDeviceState would skip a needed call. Mask 15
            // means all four channels are writable.
            m_CurrentState.m_ColorMask = 15;
            m_CurrentState.m_ScissorTestEnabled = false;
        }

        /// <summary>
        /// Resets the current device state.
        /// This is used to reset the device if a new context is entered.
        /// </summary>
        public void ResetCurrentState()
        {
            // Every cached value is pushed to GL without comparison, since SetDeviceState's
            // comparisons assume GL already holds them. The layout and the input flag are reset so
            // that the next PrepareDraw activates the vertex inputs again.
            GL.UseProgram(m_CurrentState.m_Program);
            m_VertexInputLayout = null;
            m_VertexInputsDirty = true;

            if (m_CurrentState.m_ScissorTestEnabled)
                GL.Enable(All.ScissorTest);
            else
                GL.Disable(All.ScissorTest);

            if (m_CurrentState.m_DepthTestEnabled)
                GL.Enable(All.DepthTest);
            else
                GL.Disable(All.DepthTest);
            GL.DepthMask(m_CurrentState.m_DepthMask);
            GL.DepthFunc(m_CurrentState.m_DepthFunc);

            if (m_CurrentState.m_CullFaceEnabled)
                GL.Enable(All.CullFace);
            else
                GL.Disable(All.CullFace);
            GL.CullFace(m_CurrentState.m_CullFace);
            GL.FrontFace(m_CurrentState.m_FrontFace);

            if (m_CurrentState.m_BlendEnabled)
                GL.Enable(All.Blend);
            else
                GL.Disable(All.Blend);
            GL.BlendFuncSeparate(m_CurrentState.m_BlendSourceRGB, m_CurrentState.m_BlendDestinationRGB, m_CurrentState.m_BlendSourceAlpha, m_CurrentState.m_BlendDestinationAlpha);
            GL.BlendEquationSeparate(m_CurrentState.m_BlendEquationRGB, m_CurrentState.m_BlendEquationAlpha);
            GL.BlendColor(m_CurrentState.m_BlendColor.X, m_CurrentState.m_BlendColor.Y, m_CurrentState.m_BlendColor.Z, m_CurrentState.m_BlendColor.W);

            GL.LineWidth(m_CurrentState.m_LineWidth);
            GL.PolygonOffset(m_CurrentState.m_PolygonOffsetFactor, m_CurrentState.m_PolygonOffsetUnits);
            if (m_CurrentState.m_PolyonOffsetEnabled)
                GL.Enable(All.PolygonOffsetFill);
            else
                GL.Disable(All.PolygonOffsetFill);
            GL.StencilFuncSeparate(All.Front, m_CurrentState.m_StencilFrontFaceFunction, m_CurrentState.m_StencilFrontFaceReference, m_CurrentState.m_StencilFrontFaceMask);
            GL.StencilOpSeparate(All.Front, m_CurrentState.m_StencilFrontFaceOPerationStencilFail, m_CurrentState.m_StencilFrontFaceOPerationDepthFail, m_CurrentState.m_StencilFrontFaceOPerationDeptPass);
            GL.StencilFuncSeparate(All.Back, m_CurrentState.m_StencilBackFaceFunction, m_CurrentState.m_StencilBackFaceReference, m_CurrentState.m_StencilBackFaceMask);
            GL.StencilOpSeparate(All.Back, m_CurrentState.m_StencilBackFaceOPerationStencilFail, m_CurrentState.m_StencilBackFaceOPerationDepthFail, m_CurrentState.m_StencilBackFaceOPerationDeptPass);
            if (m_CurrentState.m_DitheringEnabled)
                GL.Enable(All.Dither);
            else
                GL.Disable(All.Dither);

            GL.ColorMask((m_CurrentState.m_ColorMask & 8) != 0, (m_CurrentState.m_ColorMask & 4) != 0, (m_CurrentState.m_ColorMask & 2) != 0, (m_CurrentState.m_ColorMask & 1) != 0);
            GL.StencilMaskSeparate(All.Front, m_CurrentState.m_StencilWriteFrontFaceMask);
            GL.StencilMaskSeparate(All.Back, m_CurrentState.m_StencilWriteBackFaceMask);

            // Slot sources are cleared and pinned arrays released, so callers must set vertex
            // buffers again after entering a context.
            for (int i = 0; i < m_VertexBufferSlots.Length; ++i)
            {
                m_VertexBufferSlots[i].m_Buffer = null;
                m_VertexBufferSlots[i].m_DirectData = null;
                m_VertexBufferSlots[i].m_Signature = null;
                if (m_VertexBufferSlots[i].m_DirectDataHandle.IsAllocated)
                    m_VertexBufferSlots[i].m_DirectDataHandle.Free();
                m_VertexBufferSlots[i].m_DirectDataPtr = IntPtr.Zero;
            }

            for (int i = 0; i < m_VertexAttributSetup.Length; ++i)
            {
                // All sixteen attribute arrays are disabled in GL, and their records are zeroed to
                // match.
                GL.DisableVertexAttribArray(i);
                m_VertexAttributSetup[i].m_Active = false;
                m_VertexAttributSetup[i].m_BufferId = 0;
                m_VertexAttributSetup[i].m_Size = 0;
                m_VertexAttributSetup[i].m_DataType = 0;
                m_VertexAttributSetup[i].m_Normalized = false;
                m_VertexAttributSetup[i].m_Stride = 0;
                m_VertexAttributSetup[i].m_Offset = IntPtr.Zero;
            }

            // -1 matches no GL texture name, so the next SetTexture on each unit always issues a
            // bind.
            for (int i = 0; i < m_TextureSlots.Length; ++i)
            {
                m_TextureSlots[i] = -1;
            }

            // The new context holds its own bindings, so the cached ones are discarded.
            m_CurrentArrayBuffer = -1;
            m_CurrentElementArrayBuffer = -1;
            m_CurrentActiveTexture = -1;
        }

        /// <summary>
        /// Sets a new frame buffer targets.
        /// </summary>
        /// <remarks>
        /// !!!Only call this method in the SetTarget method!!!
        /// </remarks>
        internal void SetRenderTarget(int slot, ITexture target, int subResource)
        {
            // Only slot 0 is handled; other slots return without marking the framebuffer dirty.
            if (slot != 0)
                return;

            m_RenderTarget = target;
            m_RenderTargetSubResource = subResource;

            if (m_RenderTarget != null)
            {
                // The size is cached here and exposed through RenderTargetHeight; a null target
                // reports 0 × 0.
                Resource resource = (Resource)m_RenderTarget;
                m_RenderTargetHeight = resource.Height;
                m_RenderTargetWidth = resource.Width;
            }
            else
            {
                m_RenderTargetWidth = 0;
                m_RenderTargetHeight = 0;
            }

            m_FrameBufferDirty = true;
        }

        /// <summary>
        /// Sets a new frame buffer targets.
        /// </summary>
        /// <remarks>
        /// !!!Only call this method in the SetTarget method!!!
        /// </remarks>
        internal void SetDepthStencil(ITexture depthStencil, int subResource)
        {
            m_DepthStencil = depthStencil;
            m_DepthStencilSubResource = subResource;
            m_FrameBufferDirty = true;
        }

        /// <summary>
        /// Prepares the framebuffer for the next render call.
        /// </summary>
        internal void PrepareFrameBuffer()
        {
            // Work happens only after a target changed. The dirty flag is cleared first, so after
            // the NotSupportedException below, later calls return at once until a target is set
            // again.
            if (!m_FrameBufferDirty)
                return;
            m_FrameBufferDirty = false;

            // The default render buffer can only serve colour and depth-stencil together: if both
            // are default, the default framebuffer is bound without a flip; if exactly one is, the
            // call throws.
            bool validColor = m_RenderTarget != null && ((Resource)m_RenderTarget).Type == Resource.ResourceType.DefaultRenderBuffer;
            bool validDepthStencil = m_DepthStencil != null && ((Resource)m_DepthStencil).Type == Resource.ResourceType.DefaultRenderBuffer;
            if (validColor && validDepthStencil)
            {
                // This uses the default render buffer
                GL.BindFramebuffer(All.Framebuffer, m_DefaultFrameBufferId);
                SetFlipClipSpace(false);
                return;
            }
            else if (validColor || validDepthStencil)
            {
                // One is from default RenderBuffer the other is not
                throw new NotSupportedException();
            }


            // Every other combination, null targets included, uses the offscreen framebuffer; a
            // null target is detached by attaching renderbuffer 0.
            GL.BindFramebuffer(All.Framebuffer, m_FrameBufferId);

            if (m_RenderTarget == null)
            {
                GL.FramebufferRenderbuffer(All.Framebuffer, All.ColorAttachment0, All.Renderbuffer, 0);
            }
            else
            {
                Resource resource = (Resource)m_RenderTarget;
                switch (resource.Type)
                {
                    case Resource.ResourceType.Texture:
                        // The subresource is passed as the mip level of the attached texture.
                        GL.FramebufferTexture2D(All.Framebuffer, All.ColorAttachment0, All.Texture2D, resource.GetPrimaryObjectId(), m_RenderTargetSubResource);
                        break;
                    case Resource.ResourceType.RenderBuffer:
                        GL.FramebufferRenderbuffer(All.Framebuffer, All.ColorAttachment0, All.Renderbuffer, resource.GetPrimaryObjectId());
                        break;
                }
            }
            if (m_DepthStencil == null)
            {
                GL.FramebufferRenderbuffer(All.Framebuffer, All.DepthAttachment, All.Renderbuffer, 0);
                GL.FramebufferRenderbuffer(All.Framebuffer, All.StencilAttachment, All.Renderbuffer, 0);
            }
            else
            {
                // Depth and stencil come from the primary and secondary object ids of a single
                // resource; a resource type other than Texture or RenderBuffer attaches nothing.
                Resource resource = (Resource)m_DepthStencil;
                switch (resource.Type)
                {
                    case Resource.ResourceType.Texture:
                        GL.FramebufferTexture2D(All.Framebuffer, All.DepthAttachment, All.Texture2D, resource.GetPrimaryObjectId(), m_RenderTargetSubResource);
                        GL.FramebufferTexture2D(All.Framebuffer, All.StencilAttachment, All.Texture2D, resource.GetSecondaryObjectId(), m_RenderTargetSubResource);
                        break;
                    case Resource.ResourceType.RenderBuffer:
                        GL.FramebufferRenderbuffer(All.Framebuffer, All.DepthAttachment, All.Renderbuffer, resource.GetPrimaryObjectId());
                        GL.FramebufferRenderbuffer(All.Framebuffer, All.StencilAttachment, All.Renderbuffer, resource.GetSecondaryObjectId());
                        break;
                }
            }

            GL.CheckFramebufferStatus(All.Framebuffer);
            // Offscreen targets render with the clip space flipped; see SetFlipClipSpace.
            SetFlipClipSpace(true);
        }

        /// <summary>
        /// Sets the flag to flip the clip space.
        /// </summary>
        /// <param name="flip">True to flip, false otherwise.</param>
        private void SetFlipClipSpace(bool flip)
        {
            // Nothing happens when the flag is unchanged. Otherwise the cached front face is
            // inverted and sent at once, so GL and cache agree with the mirrored comparison in
            // SetDeviceState. Example: a cached Cw becomes Ccw, and any other value becomes Cw.
            if (m_FlipClipSpace == flip)
                return;

            m_FlipClipSpace = flip;

            // Forces the device to set the new windings
            m_CurrentState.m_FrontFace = (m_CurrentState.m_FrontFace == All.Cw) ? All.Ccw : All.Cw;
            GL.FrontFace(m_CurrentState.m_FrontFace);
        }

        /// <summary>
        /// Prepare the next render operation.
        /// </summary>
        /// <returns>True if the device is prepared, otherwise false.</returns>
        /// <remarks>This function updates the device state.</remarks>
        public bool PrepareDraw()
        {
            // Without a pipeline configuration nothing is prepared, and the framebuffer is left
            // untouched.
            if (m_PipelineConfiguration == null)
                return false;

            // The framebuffer is resolved before the pipeline and inputs; it throws
            // NotSupportedException for a mix of default and offscreen targets.
            PrepareFrameBuffer();

            if (m_PipelineConfigurationDirty || m_PipelineConfiguration.IsDirty)
            {
                // The local flag is cleared before Update, so a failed Update is retried only
                // while the configuration itself reports IsDirty or a different one is set.
                m_PipelineConfigurationDirty = false;
                if (!m_PipelineConfiguration.Update())
                    return false;
            }

            if (m_VertexInputLayout == null)
            {
                // A null layout means a slot signature or the shader input signature changed. If
                // Activate fails, the new layout is still kept, and m_VertexInputsDirty is left as
                // it was.
                m_VertexInputLayout = CalculateInputLayout();
                if (!m_VertexInputLayout.Activate(this))
                    return false;
                m_VertexInputsDirty = false;
            }
            else if (m_VertexInputsDirty)
            {
                // Same layout but changed slot data: only re-activation is needed, not a new
                // lookup.
                if (!m_VertexInputLayout.Activate(this))
                    return false;
                m_VertexInputsDirty = false;
            }
            return true;
        }

        /// <summary>
        /// Ensures that the device is in a writeable depth state.
        /// </summary>
        internal void EnsureZWrite()
        {
            // Goes through the cache, so later SetDeviceState comparisons see the depth mask GL
            // actually holds.
            if (!m_CurrentState.m_DepthMask)
            {
                m_CurrentState.m_DepthMask = true;
                GL.DepthMask(m_CurrentState.m_DepthMask);
            }
        }

        /// <summary>
        /// Creates and compiles a shader.
        /// </summary>
        public int CreateShader(All type, string source, string defines = null)
        {
            // GL returns 0 when it cannot create a shader, and that becomes an
            // InvalidOperationException.
            int shader = GL.CreateShader(type);
            if (shader == 0)
                throw new System.InvalidOperationException("Unable to create shader");

            int length = 0;

            string[] strings;
            int[] lengths;
            // Defines are passed as a separate first source string, and GL concatenates the
            // strings in order, so they come before the shader source. Lengths are the character
            // counts of each string.
            if (string.IsNullOrEmpty(defines))
            {
                strings = new string[] { source };
                lengths = new int[1];
                defines = string.Empty;
            }
            else
            {
                strings = new string[] { defines, source };
                lengths = new int[2];
            }
            for (int i = 0; i < strings.Length; ++i)
                lengths[i] = strings[i].Length;

            GL.ShaderSource(shader, strings.Length, strings, lengths);
            GL.CompileShader(shader);

            int status = 0;
            // The compile status is read, but it does not affect the result: the shader id is
            // returned either way, and the info log is printed whenever it is non-empty.
            GL.GetShader(shader, All.CompileStatus, out status);

            length = 0;
            GL.GetShader(shader, All.InfoLogLength, out length);
            string text = string.Empty;
            if (length > 0)
            {
                StringBuilder sb = new StringBuilder(length);
                GL.GetShaderInfoLog(shader, length, out length, sb);
                text = sb.ToString();
                Console.WriteLine("Shader error: {0}", text);
            }
            return shader;
        }
        /// <summary>
        /// Creates a program from vertex and pixel shader sources.
        /// </summary>
        public int CreateProgramm(string vertexSource, string pixelSource)
        {
            // Create shaders
            int vertexShader = CreateShader(All.VertexShader, vertexSource);
            // Both shaders are compiled and then linked; a compile failure only shows up in the
            // link status of the returned program.
            int pixelShader = CreateShader(All.FragmentShader, pixelSource);

            return CreateProgramm(vertexShader, pixelShader);
        }
        /// <summary>
        /// Creates a program and links the given shaders.
        /// </summary>
        public int CreateProgramm(int vertexShader, int fragmentShader)
        {
            // Create program and link shaders
            int shaderProgram = GL.CreateProgram();
            // As with shaders, a zero name becomes an InvalidOperationException. The link status
            // and log are read, but the program id is returned regardless, so callers such as
            // CheckCaps query LinkStatus themselves.
            if (shaderProgram == 0)
                throw new System.InvalidOperationException("Unable to create program");

            GL.AttachShader(shaderProgram, vertexShader);
            GL.AttachShader(shaderProgram, fragmentShader);
            GL.LinkProgram(shaderProgram);

            int compiled = 0;
            GL.GetProgram(shaderProgram, All.LinkStatus, out compiled);

            // Check for linker errors
            int length = 0;
            GL.GetProgram(shaderProgram, All.InfoLogLength, out length);

            string text = string.Empty;
            if (length > 0)
            {
                StringBuilder sb = new StringBuilder(length);
                GL.GetProgramInfoLog(shaderProgram, length, out length, sb);
                text = sb.ToString();
            }
            return shaderProgram;
        }
        /// <summary>
        /// Determines the location of an uniform variable inside a program.
        /// </summary>
        /// <param name="program">The program.</param>
        /// <param name="name">The name of the uniform variable.</param>
        /// <returns>location of the uniform variable inside the program. -1 on failure.</returns>
        public int GetUniformLocation(int program, string name)
        {
            // Wraps the name in a StringBuilder for the GL binding overload used here; GL returns
            // -1 when the name is not an active uniform.
            StringBuilder sb = new StringBuilder(50);
            sb.Append(name);
            return GL.GetUniformLocation(program, sb);
        }

        /// <summary>
        /// Gets the elements of the input signature.
        /// </summary>
        /// <param name="program">The program.</param>
        /// <returns>The input signature elements.</returns>
        public DataSignatureElement[] GetProgramInputSignature(int program)
        {
            // One element per active attribute: Name comes from GetActiveAttrib through a
            // 40-character buffer, and Offset holds the attribute location, not a byte offset.
            // VertexShaderInputStorage indexes its mappings by that location. Format keeps its
            // default value.
            int attributeCount = 0;
            GL.GetProgram(program, All.ActiveAttributes, out attributeCount);
            DataSignatureElement[] elements = new DataSignatureElement[attributeCount];

            for (int i = 0; i < attributeCount; ++i)
            {
                int length, size;
                All type;
                System.Text.StringBuilder builder = new System.Text.StringBuilder(50);
                GL.GetActiveAttrib(program, i, 40, out length, out size, out type, builder);

                elements[i].Name = builder.ToString();
                elements[i].Offset = GL.GetAttribLocation(program, builder);
            }

            return elements;
        }

        /// <summary>
        /// Returns the input layout for the current vertex shader input and buffer slots.
        /// </summary>
        private InputLayout CalculateInputLayout()
        {
            // Storages are created lazily, one per shader input signature id, and each caches its
            // own layouts per combination of slot signature ids.
            // m_CurrentState.m_VertexInputSignature must be set, since its Id is read directly.
            VertexShaderInputStorage storage;
            if (!m_VertexShaderInputStorages.TryGetValue(m_CurrentState.m_VertexInputSignature.Id, out storage))
            {
                storage = new VertexShaderInputStorage(m_CurrentState.m_VertexInputSignature);
                m_VertexShaderInputStorages.Add(m_CurrentState.m_VertexInputSignature.Id, storage);
            }

            return storage.CalculateInputLayout(m_VertexBufferSlots);
        }

        /// <summary>
        /// Is a hack to use the buffer 0 for streaming.
        /// </summary>
        internal void SetVertexStreaming(DataSignature signature, int vertexCount, byte[] data)
        {
            // Free old memory
            if (m_VertexBufferSlots[0].m_Signature != signature)
            {
                // A signature change drops the layout; a new data array releases the old pin and
                // detaches any buffer from slot 0, the only slot used for streamed data.
                m_VertexBufferSlots[0].m_Signature = signature;
                m_VertexInputLayout = null;
            }
            if (m_VertexBufferSlots[0].m_DirectData != data)
            {
                if (m_VertexBufferSlots[0].m_DirectDataHandle.IsAllocated)
                    m_VertexBufferSlots[0].m_DirectDataHandle.Free();
                m_VertexBufferSlots[0].m_DirectDataPtr = IntPtr.Zero;
                m_VertexBufferSlots[0].m_DirectData = data;
                m_VertexBufferSlots[0].m_Buffer = null;
            }

            // Marked dirty even when nothing changed, so every call re-activates the inputs on the
            // next draw.
            m_VertexInputsDirty = true;
        }

        /// <summary>
        /// Is a hack to use the buffer 0 for streaming.
        /// </summary>
        internal void SetDynamicVertexData(DataSignature signature, IntPtr vertexData)
        {
            // Free old memory
            if (m_VertexBufferSlots[0].m_Signature != signature)
            {
                // Follows the same signature rule as SetVertexStreaming, but the data is a raw
                // pointer stored as it is; the memory it points to must stay valid until the draw
                // that uses it.
                m_VertexBufferSlots[0].m_Signature = signature;
                m_VertexInputLayout = null;
            }
            if (m_VertexBufferSlots[0].m_DirectDataHandle.IsAllocated)
                m_VertexBufferSlots[0].m_DirectDataHandle.Free();
            m_VertexBufferSlots[0].m_DirectData = null;
            m_VertexBufferSlots[0].m_Buffer = null;
            m_VertexBufferSlots[0].m_DirectDataPtr = vertexData;

            m_VertexInputsDirty = true;
            // The index buffer is cleared, so SetIndexBuffer() returns Format.Unknown until
            // another index buffer is set.
            SetIndexBuffer(null);
        }

        /// <summary>
        /// Converts a texture format to a device specific texture format.
        /// </summary>
        internal All ConvertTextureFormat(Format format)
        {
            // Both ETC1 variants map to the same ETC1 RGB format; unknown formats return 0, which
            // GenerateTexture then sends to TexImage2D.
            switch (format)
            {
                case Format.R8G8B8A8_UNorm:
                    return All.Rgba;
                case Format.R8G8B8_UNorm:
                    return All.Rgb;
                case Format.ETC1:
                    return All.Etc1Rgb8Oes;
                case Format.ETC1_ALPHA:
                    return All.Etc1Rgb8Oes;
                default:
                    return 0;
            }
        }

        internal static int ConvertAddressMode(AddressMode addressMode)
        {
            // Unknown address modes throw NotSupportedException instead of falling back to a
            // default.
            switch (addressMode)
            {
                case AddressMode.Clamp:
                    return (int)All.ClampToEdge;
                case AddressMode.Mirror:
                    return (int)All.MirroredRepeat;
                case AddressMode.Wrap:
                    return (int)All.Repeat;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Sets a quad index buffer. This buffer can handle up to Main.MaxQuadsPerDrawCall quads. If you need more, use another call to this method.
        /// </summary>
        /// <param name="twoSide">False if the default quad triangle direction should be used, otherwise true.</param>
        internal void SetQuadIndexBuffer(bool twoSide)
        {
            // Unlike SetIndexBuffer(IBuffer), this also binds the chosen buffer at once, through
            // the element-array cache.
            if (twoSide)
                SetIndexBuffer(m_TwoSideQuadIndexBuffer);
            else
                SetIndexBuffer(m_QuadIndexBuffer);

            BindBuffer(All.ElementArrayBuffer, m_IndexBuffer.Id);
        }

        /// <summary>
        /// Fires the before reset event.
        /// </summary>
        internal void BeforeReset()
        {
            // Invalidate all buffer resources
            foreach(Buffer buffer in m_BufferResource)
            {
                // Buffers are invalidated before subscribers run, so handlers already see them
                // invalid.
                buffer.Invalidate();
            }

            if (OnBeforeReset != null)
                OnBeforeReset(this);
        }

        /// <summary>
        /// Fires the after reset event.
        /// </summary>
        internal void FireAfterReset()
        {
            if (OnAfterReset != null)
                OnAfterReset(this);
        }
        
        /// <summary>
        /// Creates a secure buffer deletion mecanism. 
        /// </summary>
        internal void DeleteBuffer(int id)
        {
			// Deleting a bound buffer resets that GL binding to 0, so the cache is set to 0 to
			// match instead of keeping the deleted id.
			if (id == m_CurrentArrayBuffer)
	            m_CurrentArrayBuffer = 0;
			if (id == m_CurrentElementArrayBuffer)
	            m_CurrentElementArrayBuffer = 0;
			GL.DeleteBuffers (1, ref id);
        }
        
        /// <summary>
        /// Creates a secure buffer binding mecanism. 
        /// </summary>
		internal void BindBuffer(All type, int id)
        {
		// Only array and element-array buffers are cached; any other target returns without a GL
		// call and binds nothing.
		switch (type)
		{
		default:
			return;
		case All.ArrayBuffer:
			if (m_CurrentArrayBuffer != id)
			{
				m_CurrentArrayBuffer = id;
				GL.BindBuffer(type, id);
			}
			break;
		case All.ElementArrayBuffer:
			if (m_CurrentElementArrayBuffer != id)
			{
				m_CurrentElementArrayBuffer = id;
				GL.BindBuffer(type, id);
			}
			break;
		}
        }
        
        /// <summary>
        /// Adds an auto reset buffer.
        /// </summary>
        internal void AddAutoResetBuffer(Buffer buffer, BufferDescription desc)
        {
            // Indexer assignment replaces the stored description of a buffer that is already
            // registered instead of throwing.
            m_AutoResetBuffer[buffer] = desc;
        }

        internal void RemoveAutoResetBuffer(Buffer buffer)
        {
            m_AutoResetBuffer.Remove(buffer);
        }

        internal void AddAutoResetTexture(Texture2D texture, Texture2DDescription desc)
        {
            m_AutoResetTexture2D[texture] = desc;
        }

        internal void RemoveAutoResetTexture(Texture2D texture)
        {
            m_AutoResetTexture2D.Remove(texture);
        }

        /// <summary>
        /// Recreates all automatic resources.
        /// </summary>
        internal void RecreateAutoResources()
        {
            // Iterates over snapshots, so Reset or FireReset handlers may add or remove auto-reset
            // entries without breaking the loop. Buffers are recreated before textures.
            foreach (var pair in m_AutoResetBuffer.ToArray())
            {
                pair.Key.Reset(pair.Value);
                pair.Key.FireReset(m_Context);
            }
            foreach (var pair in m_AutoResetTexture2D.ToArray())
            {
                pair.Key.Reset(pair.Value);
                pair.Key.FireReset(m_Context);
            }
        }

        /// <summary>
        /// Stores a new texture id.
        /// </summary>
        internal void AddTextureId(int id)
        {
            m_TextureResourceIds.Add(id);
        }

        /// <summary>
        /// Removes a new texture id.
        /// </summary>
        internal void RemoveTextureId(int id)
        {
            m_TextureResourceIds.Remove(id);
        }

        /// <summary>
        /// Stores a new buffer.
        /// </summary>
        internal void AddBuffer(Buffer buffer)
        {
            m_BufferResource.Add(buffer);
        }

        /// <summary>
        /// Removes a buffer.
        /// </summary>
        internal void RemoveBuffer(Buffer buffer)
        {
            m_BufferResource.Remove(buffer);
        }

        /// <summary>
        /// Determines if to allways flip the clip space.
        /// For example inside View, which uses a DirectX FrameBuffer which is BottomLeft.
        /// </summary>
        public bool FlipClipSpace
        {
            get { return m_FlipClipSpace; }
        }

        /// <summary>
        /// Stores the maximum size of texture that can be handle.
        /// </summary>
        public int MaxTextureSize { get { return m_MaxTextureSize; } }

        /// <summary>
        /// Gets the maximum number of texture objects.
        /// </summary>
        public int MaxTextureCount { get { return m_MaxTextureCount; } }

        /// <summary>
        /// Determines if this device supports position invariance in VertexShader.
        /// </summary>
        public bool SupportsPositionInvariance
        {
            get { return m_SupportsPositionInvariance; }
        }

        internal void Init_Old()
        {
            // Follows the same sequence as Init, except that any parsed version of 3.0 or more
            // sets ES3_0 without the ValidateOpenGLES3 probe.
            m_CurrentArrayBuffer = -1;
            m_CurrentElementArrayBuffer = -1;
            m_CurrentActiveTexture = -1;

            string version = OpenTK.Graphics.ES20.GL.GetString(All.Version);
            if (!string.IsNullOrEmpty(version))
            {
                string[] split = version.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if ((split.Length >= 3) && (split[0] == "OpenGL") && (split[1] == "ES"))
                {
                    float versionNumber = 0.0f;
                    if (float.TryParse(split[2], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out versionNumber))
                    {
                        if (versionNumber >= 3.0f)
                            m_FeatureLevel = FeatureLevel.ES3_0;
                    }
                }
            }

            // CheckCaps itself dispatches to CheckCaps_Old while UseOldVersion is set.
            CheckCaps();

            m_CurrentState = new DeviceState();
            foreach (PipelineConfig.Factory factory in m_PipelineFactories.Values)
            {
                factory.Reset();
            }

            // Setup default signatures
            for (int i = 0; i < m_VertexBufferSlots.Length; ++i)
            {
                m_VertexBufferSlots[i].m_Buffer = null;
                m_VertexBufferSlots[i].m_DirectData = null;
                m_VertexBufferSlots[i].m_Signature = null;
                if (m_VertexBufferSlots[i].m_DirectDataHandle.IsAllocated)
                    m_VertexBufferSlots[i].m_DirectDataHandle.Free();
                m_VertexBufferSlots[i].m_DirectDataPtr = IntPtr.Zero;
            }

            for (int i = 0; i < m_VertexAttributSetup.Length; ++i)
            {
                m_VertexAttributSetup[i].m_Active = false;
                m_VertexAttributSetup[i].m_BufferId = -1;
                m_VertexAttributSetup[i].m_DataType = 0;
                m_VertexAttributSetup[i].m_Normalized = false;
                m_VertexAttributSetup[i].m_Offset = IntPtr.Zero;
                m_VertexAttributSetup[i].m_Size = 0;
                m_VertexAttributSetup[i].m_Stride = 0;
            }

            // Create our quads index buffers
            int id;
            GL.GenBuffers(1, out id);
            m_QuadIndexBuffer = new Buffer(this, id, All.ElementArrayBuffer, All.StaticDraw, Main.MaxQuadsPerDrawCall * 6 * 2);

            GL.GenBuffers(1, out id);
            m_TwoSideQuadIndexBuffer = new Buffer(this, id, All.ElementArrayBuffer, All.StaticDraw, Main.MaxQuadsPerDrawCall * 6 * 2 * 2);

            DataSignatureElement[] indexSignatureElements = new DataSignatureElement[1];
            indexSignatureElements[0].Name = "Index";
            indexSignatureElements[0].Offset = 0;
            indexSignatureElements[0].Format = Format.R16_UInt;

            IDataSignature indexSignature = CreateDataSignature(indexSignatureElements, 2);

            m_QuadIndexBuffer.SetDataSiganture(indexSignature);
            m_TwoSideQuadIndexBuffer.SetDataSiganture(indexSignature);

            ushort[] indexData = new ushort[Main.MaxQuadsPerDrawCall * 6 * 2];
            for (int i = 0; i < Main.MaxQuadsPerDrawCall; ++i)
            {
                indexData[i * 6 + 0] = (ushort)(i * 4 + 0);
                indexData[i * 6 + 1] = (ushort)(i * 4 + 1);
                indexData[i * 6 + 2] = (ushort)(i * 4 + 2);
                indexData[i * 6 + 3] = (ushort)(i * 4 + 0);
                indexData[i * 6 + 4] = (ushort)(i * 4 + 2);
                indexData[i * 6 + 5] = (ushort)(i * 4 + 3);
            }
            m_Context.UpdateResource(m_QuadIndexBuffer, 0, Main.MaxQuadsPerDrawCall * 6 * 2, indexData, 0);

            for (int i = 0; i < Main.MaxQuadsPerDrawCall; ++i)
            {
                indexData[i * 12 + 0] = (ushort)(i * 4 + 0);
                indexData[i * 12 + 1] = (ushort)(i * 4 + 1);
                indexData[i * 12 + 2] = (ushort)(i * 4 + 2);
                indexData[i * 12 + 3] = (ushort)(i * 4 + 0);
                indexData[i * 12 + 4] = (ushort)(i * 4 + 2);
                indexData[i * 12 + 5] = (ushort)(i * 4 + 3);
                indexData[i * 12 + 6] = (ushort)(i * 4 + 0);
                indexData[i * 12 + 7] = (ushort)(i * 4 + 2);
                indexData[i * 12 + 8] = (ushort)(i * 4 + 1);
                indexData[i * 12 + 9] = (ushort)(i * 4 + 0);
                indexData[i * 12 + 10] = (ushort)(i * 4 + 3);
                indexData[i * 12 + 11] = (ushort)(i * 4 + 2);
            }
            m_Context.UpdateResource(m_TwoSideQuadIndexBuffer, 0, Main.MaxQuadsPerDrawCall * 6 * 2 * 2, indexData, 0);

            GL.GenFramebuffers(1, out m_FrameBufferId);
        }

        private void CheckCaps_Old()
        {
            string vendor = GL.GetString(All.Vendor);
            string renderer = GL.GetString(All.Renderer);
            string shadingLanguageVersion = GL.GetString(All.ShadingLanguageVersion);
            string driverName = GL.GetString(All.Version);

            // Unlike CheckCaps, the feature level is not appended to the driver info.
            m_DriverInfo = driverName + '/' + shadingLanguageVersion;
            m_DeviceInfo = renderer + '(' + vendor + ')';

            string[] ext = GL.GetString(All.Extensions).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (Array.IndexOf<string>(ext, "GL_OES_mapbuffer") != -1)
                m_SupportsBufferMap = true;

            GL.GetInteger(GetPName.MaxTextureSize, out m_MaxTextureSize);
            GL.GetInteger(GetPName.MaxTextureImageUnits, out m_MaxTextureCount);
            m_TextureSlots = new int[m_MaxTextureCount];
            if (vendor.ToLower().Contains("qualcomm") && renderer.ToLower().Contains("adreno"))
            {
                // gl_Position is not smoothly generated during Shader pass (one vertex is moving a bit due to precision)
                m_SupportsPositionInvariance = false;
            }
            else
            {
                // Check if PositionInvariance is supported
                try
                {
                    int programId = CreateProgramm(
                        "attribute vec4 POSITION;\n\r" +
                        "invariant gl_Position;\n\r" +
                        "void main()\n\r" +
                        "{\n\r" +
                        "gl_Position = POSITION;\n\r" +
                        "}",
                        "precision mediump float;\n\r" +
                        "void main()\n\r" +
                        "{\n\r" +
                        "gl_FragColor = vec4(1.0,1.0,1.0,1.0);\n\r" +
                        "}"
                        );
                    if (programId > 0)
                    {
                        // Here any created program counts as support; its link status is not read
                        // before it is deleted.
                        GL.DeleteProgram(programId);
                        m_SupportsPositionInvariance = true;
                    }
                }
                catch (Exception)
                {
                    m_SupportsPositionInvariance = false;
                }
            }
        }
    }
}
