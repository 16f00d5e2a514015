/*
 * Batches 2D user-interface drawing into one pinned CPU vertex array and draws it through the
 * BATCHUI pipeline: colour, image and sub-image rectangles, nine-slice bevels, pie slices and
 * text. It also draws queued 3D meshes and effects between 2D layers. The 2D draw methods reserve
 * vertices with BeginJob, write 36-byte vertices through a raw pointer, and commit them with
 * EndJob. BeginJob flushes the batch first whenever the bound image texture, glyph atlas, topology
 * or buffer size would change. Glyphs are rasterized on demand into shared atlas textures packed
 * in fixed-width columns; their pixel uploads are queued and only written to the GPU when Update
 * runs. A frame runs Begin, then the draw calls (SwitchToLayer flushes the 2D batch and draws
 * pending 3D jobs after it), then End, and the class also relays platform text-input dialogs to
 * the caller's delegates.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

using SyraLin.Math;
using SyraLin.Display;
using SyraLin.Storage;
using SyraLin.Draw;
using SyraLin.Sound;
using SyraLin.Base;
using SyraLin.Camera;
using SyraLin.Math.Base;
using SyraLin.Application;
using SyraLin.Draw.FX;
using SyraLin.Input;

namespace SyraLin.UI
{
    public partial class UIRender : Magma.NUI.IDrawContext, Magma.NUI.ITextInput, IInputResult
    {
        #region Private and protected datatypes

        private byte[] noGlyph = new byte[4];

        /// <summary>
        /// Device used to create textures, samplers, the vertex signature and the pipeline
        /// configuration; the constructor subscribes to its reset events and Dispose unsubscribes
        /// from them.
        /// </summary>
        protected IDevice m_Device;
        /// <summary>
        /// The device's direct context, used by this class for state changes, glyph uploads,
        /// viewport and scissor changes and the batched draw.
        /// </summary>
        protected IDeviceContext m_Context;
        /// <summary>
        /// BATCHUI pipeline configuration. BeginJob rebinds its ColorTexture, AlphaTexture and
        /// GlyphTexture slots, and FlushCache applies it to the context right before each draw.
        /// </summary>
        protected IBATCHUI m_Pipeline;
        /// <summary>
        /// Vertex layout built in the constructor; m_VertexStride is its byte size, 36, and must
        /// equal the size of VertexData because vertices are written through a VertexData pointer
        /// into the raw byte buffer.
        /// </summary>
        protected IDataSignature m_VertexSignature;
        protected int m_VertexStride;

        /// <summary>
        /// Linear sampler shared by every glyph atlas; AddGlyphToCache creates it lazily, and
        /// BeforeDeviceReset drops it so the next atlas gets a new one on the reset device.
        /// </summary>
        private ISampler m_GlyphSampler;

        private ImageCache m_ImageCache = new ImageCache();
        /// <summary>
        /// Rasterizes glyphs, loads font files and reports font heights; all font and glyph work in
        /// this class goes through it.
        /// </summary>
        private GlyphRasterEngine m_RasterGlyphEngine;
        /// <summary>
        /// Image brushes keyed by the normalized path without the texture-format suffix, so
        /// repeated CreateImageBrush calls for one image return the same brush object.
        /// </summary>
        private Dictionary<string, IBrush> m_BrushCache = new Dictionary<string, IBrush>();

        /// <summary>
        /// Batch state: the image texture and glyph atlas currently bound, the topology set on the
        /// context, and how many vertices of m_Buffer are written but not yet drawn. BeginJob
        /// compares each new request against these to decide whether to flush.
        /// </summary>
        private UITexture m_CurrentTexture;
        private ITexture m_CurrentGlyphTexture;
        private PrimitiveTopology m_CurrentTopology;
        private int m_CurrentVertexCount;

        /// <summary>
        /// Target size from Begin, used for full-screen 3D viewports and screen-to-world rays;
        /// m_iCurrentLayer is the last layer passed to SwitchToLayer and is set to -1 by Begin.
        /// </summary>
        private int m_iWidth;
        private int m_iHeight;
        private int m_iCurrentLayer;

        /// <summary>
        /// CPU-side image of one vertex, matching the constructor's signature field for field:
        /// position at byte 0, texture coordinate at 12, four packed colours at 20, 24, 28 and 32,
        /// 36 bytes in all. Changing field order or types requires changing that signature too.
        /// </summary>
        private struct VertexData
        {
            public float X;
            public float Y;
            public float Z;
            public float S;
            public float T;

            /// <summary>
            /// Packed colours with red in the lowest byte, as ConvertColor builds them; which word
            /// carries which part of the colour depends on the draw method, see ConvertImageColor,
            /// ConvertFontColor and DrawColorRectangle.
            /// </summary>
            public uint Color1;
            public uint Color2;
            public uint Color3;
            public uint Color4;
        }

        /// <summary>
        /// One glyph atlas texture, packed as vertical stripes. Each stripe has a fixed width, a
        /// multiple of m_Padding, and glyphs are stacked down it; a glyph goes into the first
        /// stripe of its rounded width that still has room, otherwise a new stripe is opened to the
        /// right of the last one.
        /// </summary>
        private class GlyphTexture
        {
            /// <summary>
            /// One column of the atlas: its x position, its width, and OffsetY, the next free row,
            /// which grows by each stored glyph's height plus one.
            /// </summary>
            private class GlyphStripe
            {
                public int Width;
                public int OffsetY;
                public int OffsetX;
            }

            private ITexture m_Texture;
            private List<GlyphStripe> m_Stripes = new List<GlyphStripe>();
            private int m_Width;
            private int m_Height;
            /// <summary>
            /// X where the next new stripe starts; stripes are only ever added, so this value only
            /// grows and the atlas eventually fills.
            /// </summary>
            private int m_NextStripeOffsetX;
            /// <summary>
            /// Stripe widths are rounded up to a multiple of this value, so glyphs of similar width
            /// share a column instead of each opening a new one.
            /// </summary>
            private int m_Padding = 8;

            public GlyphTexture(ITexture texture, int width, int height)
            {
                this.m_Texture = texture;
                this.m_Width = width;
                this.m_Height = height;
            }

            /// <summary>
            /// Reserves space for one glyph, writes its normalized UV rectangle and atlas texture
            /// into glyph, and queues the pixel upload on render.m_GlyphJobs. Returns false,
            /// leaving glyph untouched, when no existing stripe has room and a new stripe would not
            /// fit.
            /// </summary>
            public bool AddGlyph(UIRender render, Font.GlyphInfo glyph, Font.RawGlyphData rawData)
            {
                // The extra pixel in each direction leaves an empty row and column between
                // neighbouring glyphs in the atlas.
                int stripeWidth = rawData.Width + 1;
                int stripeHeight = rawData.Height + 1;

                // Rounds up to the stripe granularity: raw width 13 becomes 14, and 14 % 8 = 6, so
                // (1 + 14 / 8) * 8 = 16; raw width 15 becomes 16, already a multiple, and stays
                // 16.
                if (stripeWidth % m_Padding != 0)
                    stripeWidth = (1 + stripeWidth / m_Padding) * m_Padding;

                GlyphStripe stripe = null;
                // A stripe is reused only for an exact width match and only while the glyph's
                // bottom stays strictly above the texture height.
                if (m_Stripes.Count > 0)
                    foreach (var s in m_Stripes)
                        if (s.Width == stripeWidth && s.OffsetY + stripeHeight < m_Height)
                        {
                            stripe = s;
                            break;
                        }
                if (stripe == null)
                {
                    // A new stripe must end strictly inside the texture width; with width 1024 and
                    // 1008 already used, a 16-wide stripe (1008 + 16 = 1024) is refused and the
                    // caller tries another atlas.
                    if (m_NextStripeOffsetX + stripeWidth >= m_Width)
                        return false;

                    stripe = new GlyphStripe();
                    stripe.Width = stripeWidth;
                    stripe.OffsetX = m_NextStripeOffsetX;

                    m_NextStripeOffsetX += stripeWidth;

                    m_Stripes.Add(stripe);
                }

                // Position is read before OffsetY advances, so this glyph occupies rows OffsetY up
                // to OffsetY + height and the next glyph starts one pixel below it.
                int offsetX = stripe.OffsetX;
                int offsetY = stripe.OffsetY;
                stripe.OffsetY += stripeHeight;

                glyph.m_Texture = m_Texture;
                // UVs span only the raw glyph size, not the rounded stripe width; a 13-pixel-wide
                // glyph at x 32 in a 1024 atlas gets X1 = 32/1024 = 0.03125 and X2 = 45/1024.
                glyph.m_X1 = (float)offsetX / m_Width;
                glyph.m_Y1 = (float)offsetY / m_Height;
                glyph.m_X2 = (float)(offsetX + rawData.Width) / m_Width;
                glyph.m_Y2 = (float)(offsetY + rawData.Height) / m_Height;

                // Only the placement happens here; the pixels are written into the texture when
                // UIRender.Update runs the queued job.
                render.m_GlyphJobs.Enqueue(new GlyphJob(glyph, rawData));

                return true;
            }
        }

        /// <summary>
        /// Side length in pixels of each glyph atlas created by AddGlyphToCache; GlyphJob.Execute
        /// converts UVs back to pixel rectangles with this same value.
        /// </summary>
        protected int m_GlyphTextureSize = 1024;
        protected Format m_GlyphTextureFormat = Format.R8G8B8A8_UNorm;
        /// <summary>
        /// Suffix appended to image paths by CreateImageBrush and LoadBrushSheet; the constructor
        /// replaces it when texture compression is requested and supported.
        /// </summary>
        protected string m_DefaultTextureFormat = ".raw.texture";
        /// <summary>
        /// Glyph atlases in creation order; AddGlyphToCache tries them first to last before
        /// creating another.
        /// </summary>
        private List<GlyphTexture> m_GlyphCache = new List<GlyphTexture>();
        /// <summary>
        /// 1x1 opaque white texture bound where no real texture is wanted: the initial value of
        /// both pipeline slots, the glyph texture of colour rectangles, and the colour texture for
        /// an image whose Texture is null.
        /// </summary>
        private ITexture m_WhitePixel;

        /// <summary>
        /// Every font created by CreateFont, searched linearly to reuse an existing match;
        /// CreateFont locks this list while searching and adding, and device resets notify each
        /// entry.
        /// </summary>
        private List<Font> m_Fonts = new List<Font>();
        
        /// <summary>
        /// Fallback font names, with a sys: prefix for system fonts, tried by CreateGlyph in the
        /// order they were added.
        /// </summary>
        private List<string> m_FallbackFonts = new List<string>();

        /// <summary>
        /// Orthographic pixel-to-clip matrix built by Begin; the clip matrix and rectangle below
        /// are stored as given by SetClipRect.
        /// </summary>
        protected Matrix m_WorldToClip;
        protected Matrix m_ClipRectMatrix = Matrix.Identity;
        protected BoundingRect m_ClipRect = BoundingRect.Zero;

        #endregion

        #region NEW 3D

        /// <summary>
        /// Pinned CPU vertex buffer shared by all 2D batching, 10240 bytes at first; BeginJob grows
        /// it and FlushCache draws from it.
        /// </summary>
        protected byte[] m_Buffer;

        /// <summary>
        /// Temporary job for rendering 3d data
        /// </summary>
        protected List<Magma.NUI.Job3D> m_Queued3dDrawCalls = new List<Magma.NUI.Job3D>();

        /// <summary>
        /// At the beginning of each job frame, we must reset all Z-values. Set to true on Begin by default.
        /// </summary>
        private bool m_b3dNeedsDepthClear;

        /// <summary>
        /// Instance data for new 3D
        /// </summary>
        protected IInstanceData m_InstanceData;

        /// <summary>
        /// 3D scene for new 3D
        /// </summary>
        private SyraLin.Draw.Scene m_Scene;

        /// <summary>
        /// A collection of sounds played by 3D objects in this scene
        /// </summary>
        private SyraLin.Sound.Scene m_SoundScene;

        /// <summary>
        /// The main camera for 3d in this scene
        /// </summary>
        protected BaseCamera m_Camera;
        
        /// <summary>
        /// Address of the pinned m_Buffer; BeginJob derives every vertex pointer from it, so it and
        /// m_BufferHandle must be renewed together whenever the array is replaced.
        /// </summary>
        private IntPtr m_BufferPtr;

        private GCHandle m_BufferHandle;
        #endregion

        #region Constructors

        /// <summary>
        /// Builds the white pixel, ensures the BATCHUI pipeline exists, chooses the texture-file
        /// suffix, sets up the vertex layout and pinned buffer, hooks device reset, and creates the
        /// camera, instance data, 3D scene and sound scene used by DrawQueued3D.
        /// </summary>
        public UIRender(IDevice device, bool useTextureCompression, ResourceManager _resourceManager = null)
        {
            // Runs before the pipeline is created because the pipeline's texture slots are set to
            // m_WhitePixel a few lines below.
            CreateWhitePixel(device);

            if (!device.HasPipeline("BATCHUI"))
                BatchUIPipelineActivator.Activte(device);

            // The checks run in the order PVR1, ETC1, DXT and each supported one overwrites the
            // previous choice, so DXT wins when several are supported; without compression, or
            // with none supported, .raw.texture stays.
            if (useTextureCompression)
            {
                if (device.IsCompressionSupported("PVR1"))
                    m_DefaultTextureFormat = ".pvr1.texture";
                if (device.IsCompressionSupported("ETC1"))
                    m_DefaultTextureFormat = ".etc1.texture";
                if (device.IsCompressionSupported("DXT"))
                    m_DefaultTextureFormat = ".dxt.texture";
            }

            m_Device = device;
            m_Context = m_Device.DirectContext;
            m_Pipeline = (IBATCHUI)device.CreatePipelineConfiguration("BATCHUI");
            // Both texture slots start on the white pixel so neither is empty before the first
            // BeginJob binds a real texture.
            m_Pipeline.GlyphTexture = m_WhitePixel;
            m_Pipeline.ColorTexture = m_WhitePixel;

            // Offsets accumulate to POSITION 0, TEXCOORD 12, COLOR1 20, COLOR2 24, COLOR3 28 and
            // COLOR4 32, and the final total of 36 becomes both the signature size and the stride.
            var elements = new DataSignatureElement[6];
            int offset = 0;
            elements[0].Name = "POSITION";
            elements[0].Format = Format.R32G32B32_Float;
            elements[0].Offset = offset;
            offset += 12;
            elements[1].Name = "TEXCOORD";
            elements[1].Format = Format.R32G32_Float;
            elements[1].Offset = offset;
            offset += 8;
            elements[2].Name = "COLOR1";
            elements[2].Format = Format.R8G8B8A8_UNorm;
            elements[2].Offset = offset;
            offset += 4;
            elements[3].Name = "COLOR2";
            elements[3].Format = Format.R8G8B8A8_UNorm;
            elements[3].Offset = offset;
            offset += 4;
            elements[4].Name = "COLOR3";
            elements[4].Format = Format.R8G8B8A8_UNorm;
            elements[4].Offset = offset;
            offset += 4;
            elements[5].Name = "COLOR4";
            elements[5].Format = Format.R8G8B8A8_UNorm;
            elements[5].Offset = offset;
            offset += 4;
            m_VertexSignature = device.CreateDataSignature(elements, offset);
            m_VertexStride = offset;

            // 10240 bytes hold 284 vertices of 36 bytes. Pinning keeps the array from moving, so
            // raw VertexData pointers into it stay valid until BeginJob replaces the array.
            m_Buffer = new byte[1024 * 10];
            m_BufferHandle = GCHandle.Alloc(m_Buffer, GCHandleType.Pinned);
            m_BufferPtr = m_BufferHandle.AddrOfPinnedObject();

            m_RasterGlyphEngine = new GlyphRasterEngine(m_Device);
            // On reset, glyph atlases and the sampler are dropped and fonts notified before the
            // device resets; the image cache is told before and after.
            m_Device.OnBeforeReset += BeforeDeviceReset;
            m_Device.OnAfterReset += AfterDeviceReset;

            m_Camera = new BaseCamera();
            // Near plane 0.1 and far plane 100 bound the depth range of the camera used for every
            // queued 3D job.
            m_Camera.FarZ = 100.0f;
            m_Camera.NearZ = 0.1f;

            // Create a instance data for 3d rendering
            m_InstanceData = new InstanceData(new InstanceDataLayout(new InstanceDataLayout.Entry[] {
                new InstanceDataLayout.Entry(Crc32.FromString("WorldToClip"), false, null, InstanceDataLayout.ForwardUpdate.None, null, typeof(Matrix)),
                new InstanceDataLayout.Entry(Crc32.FromString("CameraPosition"), false, null, InstanceDataLayout.ForwardUpdate.None, null, typeof(Vector3)),
                new InstanceDataLayout.Entry(Crc32.FromString("WorldToView"), false, null, InstanceDataLayout.ForwardUpdate.None, null, typeof(Matrix)),
                new InstanceDataLayout.Entry(Crc32.FromString("Color"), false, Vector4.One, InstanceDataLayout.ForwardUpdate.None, null, typeof(Vector4)),
                new InstanceDataLayout.Entry(Crc32.FromString("ColorAdditive"), false, Vector4.Zero, InstanceDataLayout.ForwardUpdate.None, null, typeof(Vector4)),
                new InstanceDataLayout.Entry(Crc32.FromString("ColorFaction"), false, Vector3.Zero, InstanceDataLayout.ForwardUpdate.None, null, typeof(Vector3)),
                new InstanceDataLayout.Entry(Crc32.FromString("EnableFactionColor"), false, false, InstanceDataLayout.ForwardUpdate.None, null, typeof(bool)),
                new InstanceDataLayout.Entry(Crc32.FromString("SKBones"), false, null, InstanceDataLayout.ForwardUpdate.None, null, typeof(float[])),
                new InstanceDataLayout.Entry(Crc32.FromString("AmbientLightColor"), false, Vector3.Zero, InstanceDataLayout.ForwardUpdate.None, null, typeof(Vector3)),
                new InstanceDataLayout.Entry(Crc32.FromString("DiffuseLightColor"), false, Vector3.One, InstanceDataLayout.ForwardUpdate.None, null, typeof(Vector3)),
                new InstanceDataLayout.Entry(Crc32.FromString("DiffuseLightDirection"), false, Vector3.One.Normalized, InstanceDataLayout.ForwardUpdate.None, null, typeof(Vector3)) }));

            // The instance-data entries above are addressed by position in DrawQueued3D (0
            // WorldToClip through 10 DiffuseLightDirection), so their order must be kept. The
            // scene receives the optional resource manager passed to the constructor.
            m_Scene = CreateScene(_resourceManager);

            // Sound scene with the same ±1000 bounds as the draw scene; meshes and effects created
            // here share it.
            m_SoundScene = new SyraLin.Sound.Scene(
                new BoundingBox(new Vector3(-1000.0f, -1000.0f, -1000.0f), new Vector3(1000.0f, 1000.0f, 1000.0f)),
                6);

            m_SoundScene.Force2d = true;
        }

        /// <summary>
        /// Creates m_WhitePixel, a 1x1 R8G8B8A8 texture with all four channels at 255, either here
        /// or through Create_Old depending on Frontend.Version.UseOldVersion.
        /// </summary>
        private void CreateWhitePixel(IDevice device)
        {
            if (Frontend.Version.UseOldVersion)
            {
                Create_Old(device);
                return;
            }

            var whiteData = new byte[] { 255, 255, 255, 255 };
            var desc = new Texture2DDescription();
            desc.BindFlags = Bind.ShaderResource;
            desc.Height = 1;
            desc.Width = 1;
            desc.ArraySize = 1;
            desc.MipLevels = 1;
            desc.Usage = Usage.Default;
            desc.Format = Format.R8G8B8A8_UNorm;
            var whitePixel = device.CreateTexture2D(desc);
            // The four bytes 255, 255, 255, 255 fill the single RGBA texel.
            device.DirectContext.UpdateResource<byte>(whitePixel, 0, 4, whiteData, 0);

            m_WhitePixel = whitePixel;
        }

        /// <summary>
        /// The older build's white pixel: the same 1x1 texture, filled with one packed RGBA word.
        /// </summary>
        private void Create_Old(IDevice device)
        {
            var desc = new Texture2DDescription();
            desc.BindFlags = Bind.ShaderResource;
            desc.Height = 1;
            desc.Width = 1;
            desc.ArraySize = 1;
            desc.MipLevels = 1;
            desc.Usage = Usage.Default;
            desc.Format = Format.R8G8B8A8_UNorm;
            var whitePixel = device.CreateTexture2D(desc);
            // 0xFFFFFFFF sets every byte of the one 32-bit texel to 255, the same texel the
            // byte-array path writes.
            device.DirectContext.UpdateResource(whitePixel, 0, 1, new uint[] { 0xFFFFFFFF });

            m_WhitePixel = whitePixel;
        }

        #endregion

        #region Getters and setters

        /// <summary>
        /// Write-only; the value is forwarded to the image cache unchanged.
        /// </summary>
        public int SkipMipMaps
        {
            set
            {
                m_ImageCache.SkipMipMaps = value;
            }
        }

        #endregion

        #region Render

        /// <summary>
        /// Unhooks the reset handlers and disposes the glyph raster engine.
        /// </summary>
        public void Dispose()
        {
            m_Device.OnBeforeReset -= BeforeDeviceReset;
            m_Device.OnAfterReset -= AfterDeviceReset;
            m_RasterGlyphEngine.Dispose();
        }

        /// <summary>
        /// Clearing m_GlyphCache and m_GlyphSampler makes AddGlyphToCache create fresh atlases and
        /// a fresh sampler after the reset. Each font's OnDeviceReset is called too, since its
        /// cached glyphs point into atlas textures this class no longer tracks.
        /// </summary>
        protected void BeforeDeviceReset(IDevice device)
        {
            m_ImageCache.BeforeDeviceReset();
            m_GlyphCache.Clear();
            m_GlyphSampler = null;
            foreach (var font in m_Fonts)
                font.OnDeviceReset();
        }

        /// <summary>
        /// Only the image cache needs work here; glyph atlases are rebuilt lazily as glyphs are
        /// requested again.
        /// </summary>
        protected void AfterDeviceReset(IDevice device)
        {
            m_ImageCache.AfterDeviceReset();
        }

        /// <summary>
        /// Returns the image cache's load progress.
        /// </summary>
        public float ResetProgress()
        {
            return m_ImageCache.GetLoadProgress();
        }

        #endregion

        #region Loading resources

        /// <summary>
        /// Asynchronous: the raster engine reports success or failure through onComplete.
        /// </summary>
        public void LoadFont(string path, Action<bool> onComplete)
        {
            m_RasterGlyphEngine.LoadFont(path, onComplete);
        }

        public void LoadSystemFont(string name, Action<bool> onComplete)
        {
            m_RasterGlyphEngine.LoadSystemFont(name, onComplete);
        }

        /// <summary>
        /// Passed to the raster engine, vertical resolution first and horizontal second.
        /// </summary>
        public void SetFontResolution(uint vdpi, uint hdpi)
        {
            m_RasterGlyphEngine.SetResolution(vdpi, hdpi);
        }

        /// <summary>
        /// Read when a new atlas is created and when a queued glyph upload converts UVs back to
        /// pixels.
        /// </summary>
        public void SetGlyphTextureSize(int size)
        {
            m_GlyphTextureSize = size;
        }

        internal void ConvertPointToPixel(ref float x, ref float y)
        {
            m_RasterGlyphEngine.ConvertPointToPixel(ref x, ref y);
        }

        public float GetFontLoadProgress()
        {
            return m_RasterGlyphEngine.GetLoadProgress();
        }

        /// <summary>
        /// Loads a brush-sheet file asynchronously, then builds the sheet on the application
        /// thread; the directory of path is passed to the sheet as its root, together with the
        /// current texture suffix and the drive name.
        /// </summary>
        public void LoadBrushSheet(string path, Action<bool> complete, String _sDrive = "DATA:")
        {
            String rootPath = Path.GetDirectoryName(path);
            Storage.Manager.Load(path, (source, data) =>
            {
                Application.Application.Current.ExecuteOnAppThread(() => 
                {
                    // A failed read reports false through complete and builds nothing; on success
                    // complete is passed on to BrushSheet.Load, which reports later.
                    if (data == null)
                    {
                        complete.Invoke(false);
                        return;
                    }
                    var sheet = new BrushSheet(m_ImageCache, data);
                    sheet.Load(rootPath, m_DefaultTextureFormat, complete, _sDrive);
                }, false);
            });
        }

        /// <summary>
        /// Normalizes the path through the storage manager first, so different spellings of one
        /// path share a single cached brush.
        /// </summary>
        public IBrush CreateImageBrush(string imagePath)
        {
            imagePath = Storage.Manager.Normalize(imagePath);

            IBrush brush;
            if (!m_BrushCache.TryGetValue(imagePath, out brush))
            {
                // The suffix is appended only here, so the cache key stays the bare normalized
                // path.
                brush = new ImageBrush(this, imagePath + m_DefaultTextureFormat);
                m_BrushCache.Add(imagePath, brush);
            }
            return brush;
        }

        /// <summary>
        /// brush must be an ImageBrush; any other brush type fails the cast with
        /// InvalidCastException.
        /// </summary>
        public IBrush CreateSubImageBrush(IBrush brush, float x, float y, float width, float height)
        {
            return new SubImageBrush((ImageBrush)brush, x, y, width, height);
        }

        /// <summary>
        /// Meshes and effects are created in this renderer's shared scene and sound scene, which
        /// DrawQueued3D draws.
        /// </summary>
        public IMesh CreateMesh(String _sMeshPath, String _sSkeletonPath, String _sAnimationName, String _sEffectSetPath)
        {
            return new Mesh(_sMeshPath, m_Scene, m_SoundScene, _sSkeletonPath, _sAnimationName, _sEffectSetPath);
        }

        public IEffect CreateEffect(string effectPath)
        {
            return new Effect(effectPath, m_Scene, m_SoundScene);
        }

        /// <summary>
        /// Hands back through onLoaded, synchronously and while holding the m_Fonts lock, either an
        /// existing font with equal rounded size, effect and path, or a new one whose height comes
        /// from the raster engine.
        /// </summary>
        public void CreateFont(bool systemFont, string path, float size, FontEffect effect, Action<IFont> onLoaded)
        {
            // System.Math.Round rounds halves to even: 12.5 becomes 12 and 13.5 becomes 14, so
            // nearby requested sizes can share one font.
            size = (float)System.Math.Round(size);
            // The sys: prefix keeps a system font and a font file with the same name apart in the
            // match below.
            if (systemFont)
                path = "sys:" + path;
            lock (m_Fonts)
            {
                foreach (var f in m_Fonts)
                {
                    // FontEffect is a struct, so Equals compares its field values rather than
                    // identity.
                    if (f.Size == size && f.Effect.Equals(effect) && f.Path == path)
                    {
                        if (onLoaded != null)
                            onLoaded.Invoke(f);
                        return;
                    }
                }

                var font = new Font(this, path, size, effect);
                // The height comes from the raster engine at creation; the single-line DrawText
                // adds it to y when placing glyphs.
                font.Height = m_RasterGlyphEngine.GetFontHeight(font);

                m_Fonts.Add(font);
                if (onLoaded != null)
                    onLoaded.Invoke(font);
            }
        }

        /// <summary>
        /// Appends without checking for duplicates; the order of calls is the order in which
        /// CreateGlyph tries these fonts.
        /// </summary>
        public void AddFallbackFont(bool system, string name)
        {
            if (system)
                name = "sys:" + name;

            m_FallbackFonts.Add(name);
        }

        /// <summary>
        /// Name of the emoji font, with a sys: prefix for a system font; null until SetEmojiFont is
        /// called, and while null CreateEmoji returns null.
        /// </summary>
        private string m_EmojoFont = null;

        /// <summary>
        /// Starts loading the font with no completion callback and records its name immediately,
        /// without waiting for the load to finish.
        /// </summary>
        public void SetEmojiFont(bool system, string name)
        {
            if (system)
            {
                // The font is loaded by its plain name but stored with the sys: prefix, like other
                // system fonts.
                LoadSystemFont(name, null);
                name = "sys:" + name;
            }
            else
                LoadFont(name, null);
            m_EmojoFont = name;
        }

        #endregion

        #region Draw

        /// <summary>
        /// Pending glyph uploads, filled by GlyphTexture.AddGlyph and drained completely by Update.
        /// </summary>
        private Queue<GlyphJob> m_GlyphJobs = new Queue<GlyphJob>();

        /// <summary>
        /// One queued upload: rasterizes a glyph's raw data into a shared static scratch pad and
        /// copies the result into the glyph's reserved atlas region.
        /// </summary>
        internal class GlyphJob
        {
            /// <summary>
            /// Sets the scratch pad to null; Execute cannot run again until ResetScratchPad
            /// allocates a new array, as VersionChangeRestart and VersionChangeInit both do.
            /// </summary>
            [SyraLin.Base.MergerCustomReset]
            internal static void VersionChangeReset()
            {
                ReleaseScratchPad();
            }

            internal static void VersionChangeRestart()
            {
                ResetScratchPad();
            }

            internal static void VersionChangeInit()
            {
                // Increments the shared reset counter before giving the scratch pad a fresh
                // 1600-byte array.
                IncrementResetCounter();
                ResetScratchPad();
            }

            public GlyphJob(Font.GlyphInfo glyph, Font.RawGlyphData raw)
            {
                this.m_Glyph = glyph;
                this.m_Raw = raw;
            }

            /// <summary>
            /// Computes the atlas pixel rectangle from the glyph's UVs, rasterizes into the scratch
            /// pad, then uploads dataSize bytes of it into that rectangle.
            /// </summary>
            public void Execute(UIRender renderer, IDeviceContext context)
            {
                // Width x height x 4 bytes is the size of a 32-bit-per-pixel copy; when the pad is
                // too small it is resized to twice that, so a 30x30 glyph needs 3600 bytes and
                // gets 7200.
                int headerSize = m_Raw.Width * m_Raw.Height * 4;
                if (headerSize > s_ScratchPad.Length)
                    Array.Resize(ref s_ScratchPad, headerSize * 2);

                // UVs times the atlas size give back the reserved pixel rectangle: X1 = 0.03125 in
                // a 1024 atlas gives Left 32. The (int) casts truncate toward zero.
                Box destRegion = new Box();
                destRegion.Left = (int)(m_Glyph.m_X1 * renderer.m_GlyphTextureSize);
                destRegion.Top = (int)(m_Glyph.m_Y1 * renderer.m_GlyphTextureSize);
                destRegion.Right = (int)(m_Glyph.m_X2 * renderer.m_GlyphTextureSize);
                destRegion.Bottom = (int)(m_Glyph.m_Y2 * renderer.m_GlyphTextureSize);
                destRegion.Near = 0;
                destRegion.Far = 1;

                int dataSize;
                // The pad is passed by ref, so the engine can replace it; dataSize is the number
                // of bytes uploaded next.
                renderer.m_RasterGlyphEngine.RasterGlyph(m_Raw, ref s_ScratchPad, out dataSize);

                context.UpdateResource<byte>(m_Glyph.m_Texture, 0, destRegion, dataSize, s_ScratchPad, 0);
            }

            /// <summary>
            /// Shared by every job and reused between them; 1600 bytes at first, enough for a 20x20
            /// glyph at four bytes per pixel.
            /// </summary>
            private static Byte[] s_ScratchPad = new Byte[40 * 40];

            public static void ReleaseScratchPad()
            {
                s_ScratchPad = null;
            }

            public static void ResetScratchPad()
            {
                s_ScratchPad = new Byte[40 * 40];
            }

            /// <summary>
            /// The attributes keep the JIT from inlining or optimizing this method.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
            public static void IncrementResetCounter()
            {
                Frontend.VersionManager.ResetCounter++;
            }

            private Font.GlyphInfo m_Glyph;
            private Font.RawGlyphData m_Raw;
        }

        /// <summary>
        /// Runs per-frame work in a fixed order: the scene resource manager's updates, the scene's
        /// next frame, pending image-cache jobs, then every queued glyph upload. Glyph UVs are
        /// assigned when a glyph is created, but its pixels only reach the atlas once this loop
        /// runs.
        /// </summary>
        public void Update()
        {
            m_Scene.ResourceManager.ExecuteUpdates(50);
            m_Scene.NextFrame();
            m_ImageCache.ExecuteJobs(m_Device);
            // Drains the queue completely, including jobs queued by text drawn since the previous
            // Update.
            while (m_GlyphJobs.Count > 0)
                m_GlyphJobs.Dequeue().Execute(this, m_Context);
        }

        /// <summary>
        /// Resets per-frame state for a width x height target: full-target scissor, pixel
        /// orthographic projection, a pending depth clear, no current layer and no bound textures,
        /// so the first draw of the frame rebinds its texture.
        /// </summary>
        public void Begin(int _iWidth, int _iHeight)
        {
            // Arguments are top, left, bottom, right, the same order SetClipRect uses; the
            // one-pixel margin on each side covers the whole target.
            m_Context.SetScissor(-1, -1, _iHeight + 1, _iWidth + 1);
            // Maps x 0..width to clip -1..1 and y 0..height to clip +1..-1, so (0, 0) is the
            // top-left pixel and y grows downward; z 0..1 passes through.
            m_WorldToClip = Matrix.OrthoOffCenterLH(0.0f, _iWidth, _iHeight, 0.0f, 0.0f, 1.0f);
            m_iWidth = _iWidth;
            m_iHeight = _iHeight;
            m_b3dNeedsDepthClear = true;
            // Unless the first SwitchToLayer call of the frame also passes -1, that call goes
            // ahead.
            m_iCurrentLayer = -1;
            m_Pipeline.WorldToClip = m_WorldToClip;
            m_CurrentTexture = null;
            m_CurrentGlyphTexture = null;
        }

        /// <summary>
        /// Draws whatever 2D vertices remain. Queued 3D jobs are not drawn here; only DrawQueued3D,
        /// reached through SwitchToLayer or called directly, draws them.
        /// </summary>
        public void End()
        {
            FlushCache();
        }

        /// <summary>
        /// Draws and then clears every queued mesh and effect job. Each job gets its own viewport,
        /// camera matrix and instance data; its nodes are detached, placed at the job's local
        /// transform, drawn alone through a NodeList and removed from the scene again.
        /// </summary>
        public void DrawQueued3D()
        {
            // Depth is cleared once per frame, at the first call after Begin, so 3D drawn for
            // several layers in one frame shares one depth buffer.
            if (m_b3dNeedsDepthClear)
            {
                m_Context.ClearDepthStencil(1.0f, -1);
                m_b3dNeedsDepthClear = false;
            }

            foreach (var job in m_Queued3dDrawCalls)
            {
                Vector3 scale, translation;
                Quaternion rotation;
                // job.Position is the job's 2D placement matrix; only its scale, rotation and
                // translation components are used below.
                Matrix.Decompose(job.Position, out scale, out rotation, out translation);

                // A new viewport has all fields zero, so MinDepth is 0 and MaxDepth 1 gives the
                // full depth range.
                var viewport = new Viewport();
                viewport.MaxDepth = 1.0f;

                m_Camera.Position = job.CameraPosition;
                m_Camera.Direction = job.CameraDirection;
                m_Camera.Up = job.CameraUp;
                m_Camera.FOV = job.CameraFov;

                var cameraMatrix = Matrix.Identity;
                var viewMatrix = m_Camera.GetViewMatrix();
                // The job's size in screen pixels after scaling, e.g. 100x50 at scale 2 gives
                // 200x100.
                float scaledWidth = scale.X * job.Width;
                float scaledHeight = scale.Y * job.Height;

                // ClipToBounds confines drawing to a viewport over the job's own rectangle;
                // otherwise the viewport covers the whole target and the projection is adjusted so
                // the scene is sized for the job and centred on its translation, and may spill
                // outside the rectangle.
                if (job.ClipToBounds)
                {
                    // The viewport origin is the job rectangle's (X, Y), scaled and then offset by
                    // the translation.
                    viewport.TopLeftX = translation.X + scale.X * job.X;
                    viewport.TopLeftY = translation.Y + scale.Y * job.Y;
                    viewport.Width = scaledWidth;
                    viewport.Height = scaledHeight;
                    // The camera matrix is built for the viewport's own size, so the scene is
                    // fitted into the job rectangle.
                    cameraMatrix = m_Camera.GetCameraMatrix(viewport.Width, viewport.Height);
                }
                else
                {
                    viewport.TopLeftX = 0.0f;
                    viewport.TopLeftY = 0.0f;
                    viewport.Width = m_iWidth;
                    viewport.Height = m_iHeight;

                    // M11 and M22 are scaled by the job's share of the target: 200 pixels on an
                    // 800-wide target multiplies M11 by 0.25, giving the size the image would have
                    // in a 200-wide viewport.
                    float invWidth = 1.0f / m_iWidth;
                    float invHeight = 1.0f / m_iHeight;
                    var projection = m_Camera.GetProjMatrix(scaledWidth, scaledHeight);
                    projection.M11 = projection.M11 * (scaledWidth * invWidth);
                    projection.M22 = projection.M22 * (scaledHeight * invHeight);
                    // M31 and M32 move the projected centre to the translation in clip space:
                    // translation.X 0 gives -1 (left edge) and m_iWidth / 2 gives 0; translation.Y
                    // 0 gives +1 (top edge) because clip y points up.
                    projection.M31 = 2.0f * translation.X * invWidth - 1.0f;
                    projection.M32 = -(2.0f * translation.Y) * invHeight + 1.0f;
                    cameraMatrix = viewMatrix * projection;
                }

                // Slots follow the entry order of the layout built in the constructor; WorldToClip
                // also folds in the inverse of the job's 2D rotation. Slot 7, SKBones, is not set
                // here.
                m_InstanceData.SetValue(0, cameraMatrix * Matrix.FromQuaternion(Quaternion.Inverse(rotation)));
                m_InstanceData.SetValue(1, m_Camera.GetCameraPosition());
                m_InstanceData.SetValue(2, viewMatrix);
                m_InstanceData.SetValue(3, job.Color);
                m_InstanceData.SetValue(4, job.ColorAdditive);
                // Without a faction colour, the colour slot gets zero and EnableFactionColor is
                // false.
                m_InstanceData.SetValue(5, job.ColorFaction.HasValue ? job.ColorFaction.Value : Vector3.Zero);
                m_InstanceData.SetValue(6, job.ColorFaction.HasValue);
                m_InstanceData.SetValue(8, job.AmbientLightColor);
                m_InstanceData.SetValue(9, job.DiffuseLightColor);
                m_InstanceData.SetValue(10, job.DiffuseLightDirection);

                m_Context.SetViewport(viewport);

                // A fresh NodeList per job, bound to the scene and to the instance data in slot 1,
                // so only the nodes added below are collected and drawn.
                var nodes = new NodeList();
                nodes.SetInstanceData(1, m_InstanceData);
                nodes.SetScene(m_Scene);

                var meshJob = job as Magma.NUI.MeshJob;
                var effectJob = job as Magma.NUI.EffectJob;

                if (meshJob != null)
                {
                    // The mesh node is detached from any parent so SetLocalCoordinates alone
                    // decides its placement, and the scene is updated before the node is added to
                    // the list.
                    var meshNode = ((Mesh)meshJob.Mesh).m_MeshNode;
                    meshNode.ReparentNode(null);
                    meshNode.SetLocalCoordinates(new CoordinateSystem(job.LocalTransform));
                    m_Scene.UpdateSceneElements((NodeList)null);
                    nodes.AddNode(meshNode);
                }
                else if (effectJob != null)
                {
                    // The effect's main node and its two reference nodes are all detached and
                    // drawn together; the reference nodes are only moved when the job supplies
                    // positions.
                    var effect = (Effect)effectJob.Effect;
                    effect.m_Node.ReparentNode(null);
                    effect.m_ReferenceSourceNode.ReparentNode(null);
                    effect.m_ReferenceTargetNode.ReparentNode(null);
                    effect.m_Node.SetLocalCoordinates(new CoordinateSystem(job.LocalTransform));

                    // A screen-space source point becomes a world point on the ray through that
                    // pixel, at a distance equal to the camera's distance from the world origin.
                    if (effectJob.SourcePosition.HasValue)
                    {
                        var sourceRay = GetScreenToWorldRay(cameraMatrix, m_iWidth, m_iHeight, effectJob.SourcePosition.Value.X, effectJob.SourcePosition.Value.Y);
                        var sourcePoint = sourceRay.Origin + sourceRay.Direction * m_Camera.Position.Length();
                        effect.m_ReferenceSourceNode.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(sourcePoint.XYZ)));
                    }

                    if (effectJob.TargetPosition.HasValue)
                    {
                        var targetRay = GetScreenToWorldRay(cameraMatrix, m_iWidth, m_iHeight, effectJob.TargetPosition.Value.X, effectJob.TargetPosition.Value.Y);
                        var targetPoint = targetRay.Origin + targetRay.Direction * m_Camera.Position.Length();
                        effect.m_ReferenceTargetNode.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(targetPoint.XYZ)));
                    }

                    // The phase is scheduled every time this job is processed with ScheduledPhase
                    // set; when it ends, PhaseEndedAction receives the phase name.
                    if (!string.IsNullOrEmpty(effectJob.ScheduledPhase))
                    {
                        effect.m_Action.SchedulePhase(Crc32.FromString(effectJob.ScheduledPhase), effectJob.PhaseLoopCount, 0.0f, 0.0f, ended =>
                        {
                            effectJob.PhaseEndedAction.Invoke(effectJob.ScheduledPhase);
                        });
                    }

                    m_Scene.UpdateSceneElements((NodeList)null);
                    nodes.AddNode(effect.m_Node);
                    nodes.AddNode(effect.m_ReferenceSourceNode);
                    nodes.AddNode(effect.m_ReferenceTargetNode);
                }

                // Collects and draws only the nodes added to this list, with the viewport and
                // instance data set above.
                nodes.CollectDrawables();
                nodes.DrawAll(m_Context, int.MaxValue);

                // The nodes are removed from the scene after drawing, so a mesh or effect is drawn
                // here only while a job for it is queued.
                if (meshJob != null)
                {
                    ((Mesh)meshJob.Mesh).m_MeshNode.RemoveFromScene();
                }
                else if (effectJob != null)
                {
                    var effect = (Effect)effectJob.Effect;
                    effect.m_Node.RemoveFromScene();
                    effect.m_ReferenceSourceNode.RemoveFromScene();
                    effect.m_ReferenceTargetNode.RemoveFromScene();
                }
            }

            // Cleared after drawing, so each job is drawn once and must be queued again for the
            // next frame.
            m_Queued3dDrawCalls.Clear();
        }

        /// <summary>
        /// Unprojects a pixel: converts it to clip x and y, takes the points at depth 0 and 1, maps
        /// both through the inverse camera matrix with a perspective divide, and returns a ray from
        /// the near point toward the far point. On 800x600, pixel (400, 300) becomes clip (0, 0)
        /// and pixel (0, 0) becomes (-1, +1).
        /// </summary>
        private static Ray GetScreenToWorldRay(Matrix _cameraMatrix, float _fWidth, float _fHeight, float _x, float _y)
        {
            var inverse = Matrix.Inverse(_cameraMatrix);
            var nearPoint = new Vector4(2.0f * _x / _fWidth - 1.0f, 1.0f - 2.0f * _y / _fHeight, 0.0f, 1.0f);
            var farPoint = new Vector4(2.0f * _x / _fWidth - 1.0f, 1.0f - 2.0f * _y / _fHeight, 1.0f, 1.0f);
            nearPoint = Vector4.Transform(nearPoint, inverse);
            farPoint = Vector4.Transform(farPoint, inverse);
            // Dividing by W turns the homogeneous results back into ordinary 3D points before the
            // direction is taken.
            nearPoint /= nearPoint.W;
            farPoint /= farPoint.W;

            var ray = new Ray();
            var direction = farPoint - nearPoint;
            ray.Direction = direction.Normalized.XYZ;
            ray.Origin = nearPoint.XYZ;
            return ray;
        }

        /// <summary>
        /// Creates the 3D scene for UI meshes and effects, bounded to ±1000 on each axis, with one
        /// COLOR render pass at index 0 and its own timer with SyncTimer set.
        /// </summary>
        private SyraLin.Draw.Scene CreateScene(ResourceManager _resourceManager)
        {
            var scene = new SyraLin.Draw.Scene(m_Device,
                new BoundingBox(new Vector3(-1000.0f, -1000.0f, -1000.0f), new Vector3(1000.0f, 1000.0f, 1000.0f)),
                6, _resourceManager);
            scene.RegisterRenderPass(0, "COLOR", true);
            scene.Timer = new Timer();
            scene.SyncTimer = true;
            return scene;
        }

        /// <summary>
        /// Only queues the job; it is drawn when SwitchToLayer changes layer or when DrawQueued3D
        /// is called directly.
        /// </summary>
        public void DrawMesh(Magma.NUI.MeshJob mesh)
        {
            m_Queued3dDrawCalls.Add(mesh);
        }

        public void DrawEffect(Magma.NUI.EffectJob effect)
        {
            m_Queued3dDrawCalls.Add(effect);
        }

        /// <summary>
        /// Changing layer draws pending 3D jobs after the 2D drawn so far. The 2D batch is flushed
        /// first so its vertices are drawn before the 3D rather than after it.
        /// </summary>
        public void SwitchToLayer(int _iLayer)
        {
            // The same layer again does nothing, and 3D jobs keep accumulating.
            if (m_iCurrentLayer == _iLayer)
                return;

            if (m_Queued3dDrawCalls.Count != 0)
            {
                FlushCache();
                DrawQueued3D();
            }
            m_iCurrentLayer = _iLayer;
        }

        /// <summary>
        /// Dispatches by brush type. Colour brushes ignore color, additiveColor and the flip flags;
        /// brush types other than the three listed draw nothing.
        /// </summary>
        public void DrawRectangle(IBrush brush, Matrix location, Vector4 color, Vector4 additiveColor, float x, float y, float width, float height, bool _bFlipX, bool _bFlipY)
        {
            var brush2 = (Brush)brush;
            switch (brush2.Type)
            {
                case BrushType.Color:
                    DrawColorRectangle((ColorBrush)brush2, location, x, y, width, height);
                    break;
                case BrushType.Image:
                    DrawImageRectangle((ImageBrush)brush2, location, color, additiveColor, x, y, width, height, _bFlipX, _bFlipY);
                    break;
                case BrushType.SubImage:
                    DrawSubImageRectangle((SubImageBrush)brush2, location, color, additiveColor, x, y, width, height, _bFlipX, _bFlipY);
                    break;
            }
        }

        public enum TextAlign
        {
            Left,
            Center,
            Right
        }

        /// <summary>
        /// Draws one line of text glyph by glyph, creating and caching any glyph the font lacks,
        /// and emits six vertices per glyph as two triangles. Each glyph is placed at its bearings
        /// below the line top plus the font height, then the pen advances by hAdvance; a new batch
        /// job starts when the next glyph lives in a different atlas.
        /// </summary>
        public unsafe void DrawText(IFont font, String text, uint color1, uint color2, Matrix location, float x, float y, TextAlign align = TextAlign.Left)
        {
            // Discard alpha channel
            color1 &= 0xFFFFFF;
            // color2 is used unchanged; Color3 and Color4 are zero for every vertex this overload
            // writes.
            var _color1 = color1;
            var _color2 = color2;
            var _color3 = 0u;
            var _color4 = 0u;

            // font must be the Font type created by CreateFont; any other IFont fails the cast.
            var fnt = (Font)font;

            var drawCounter = 0;
            // Flooring puts the pen on a whole pixel: 10.7 becomes 10 and -0.3 becomes -1.
            x = (float)System.Math.Floor(x);
            y = (float)System.Math.Floor(y);

            ITexture lastTexture = null;

            VertexData* vertexData = null;
            int counter = 0;
            float totalWidth = 0f;

            // The text is measured before any vertex is written, as a glyph from another atlas
            // commits the vertices before it, which can then no longer be shifted.
            if (align != TextAlign.Left)
                foreach (var c in text)
                {
                    // Characters that produce no glyph add no width, matching the main loop, which
                    // skips them.
                    var glyph = fnt.GetGlyph(c);
                    if (glyph == null && (glyph = CreateGlyph(fnt, c)) != null)
                        fnt.AddGlyph(c, glyph);
                    if (glyph != null)
                        totalWidth += glyph.hAdvance;
                }

            // Apply aligment
            float diffX = 0;
            // The offset is rounded to keep glyphs on whole pixels. For example, totalWidth
            // 101 centred gives System.Math.Round(-50.5) = -50, since .NET rounds halves to even.
            switch (align)
            {
                case TextAlign.Center:
                    diffX = (float)System.Math.Round(-totalWidth / 2);
                    break;
                case TextAlign.Right:
                    diffX = (float)System.Math.Round(-totalWidth);
                    break;
            }
            x += diffX;
            
			for (var i = 0; i < text.Length; i++)
			{
				var c = text[i];
				var glyph = fnt.GetGlyph(c);
				if (glyph == null)
				{
					glyph = CreateGlyph(fnt, c);
					if (glyph != null)
						fnt.AddGlyph(c, glyph);
				}

				// A character with no glyph from any font is skipped and does not advance the pen.
				if (glyph == null)
					continue;

				// BeginJob reserves room for every remaining character at six vertices each, so
				// the buffer cannot overflow even if all of them yield glyphs; EndJob commits only
				// the drawCounter vertices actually written.
				if (lastTexture == null)
				{
					// Begin new
					lastTexture = glyph.m_Texture;
					vertexData = BeginJob((text.Length - i) * 6, null, lastTexture);
				}
				else if (lastTexture != glyph.m_Texture)
				{
					// Flush
					lastTexture = glyph.m_Texture;
					// The vertices written so far are committed before BeginJob binds the new
					// atlas, because BeginJob flushes the batch when the glyph texture changes.
					if (drawCounter > 0)
					{
                        EndJob(drawCounter);

						// Begin new
						vertexData = BeginJob((text.Length - i) * 6, null, lastTexture);
						counter = 0;
						drawCounter = 0;
					}
				}

                // Corners are v1 top-left, v2 top-right, v3 bottom-right and v4 bottom-left; z is
                // 1 before the location transform.
                var v1 = Vector3.Transform(new Vector3(x + glyph.hBearingX, y + glyph.hBearingY + fnt.Height, 1), location);
                var v2 = Vector3.Transform(new Vector3(x + glyph.width + glyph.hBearingX, y + glyph.hBearingY + fnt.Height, 1), location);
                var v3 = Vector3.Transform(new Vector3(x + glyph.width + glyph.hBearingX, y + glyph.hBearingY + glyph.height + fnt.Height, 1), location);
                var v4 = Vector3.Transform(new Vector3(x + glyph.hBearingX, y + glyph.hBearingY + glyph.height + fnt.Height, 1), location);
                // Triangles are (v1, v2, v3) and (v1, v3, v4), with UVs from the glyph's atlas
                // rectangle.
                vertexData[counter].X = v1.X;
                vertexData[counter].Y = v1.Y;
                vertexData[counter].Z = v1.Z;
                vertexData[counter].S = glyph.m_X1;
                vertexData[counter].T = glyph.m_Y1;
                vertexData[counter].Color1 = _color1;
                vertexData[counter].Color2 = _color2;
                vertexData[counter].Color3 = _color3;
                vertexData[counter].Color4 = _color4;
                counter++;

                vertexData[counter].X = v2.X;
                vertexData[counter].Y = v2.Y;
                vertexData[counter].Z = v2.Z;
                vertexData[counter].S = glyph.m_X2;
                vertexData[counter].T = glyph.m_Y1;
                vertexData[counter].Color1 = _color1;
                vertexData[counter].Color2 = _color2;
                vertexData[counter].Color3 = _color3;
                vertexData[counter].Color4 = _color4;
                counter++;

                vertexData[counter].X = v3.X;
                vertexData[counter].Y = v3.Y;
                vertexData[counter].Z = v3.Z;
                vertexData[counter].S = glyph.m_X2;
                vertexData[counter].T = glyph.m_Y2;
                vertexData[counter].Color1 = _color1;
                vertexData[counter].Color2 = _color2;
                vertexData[counter].Color3 = _color3;
                vertexData[counter].Color4 = _color4;
                counter++;

                vertexData[counter].X = v1.X;
                vertexData[counter].Y = v1.Y;
                vertexData[counter].Z = v1.Z;
                vertexData[counter].S = glyph.m_X1;
                vertexData[counter].T = glyph.m_Y1;
                vertexData[counter].Color1 = _color1;
                vertexData[counter].Color2 = _color2;
                vertexData[counter].Color3 = _color3;
                vertexData[counter].Color4 = _color4;
				
                counter++;
                vertexData[counter].X = v3.X;
				vertexData[counter].Y = v3.Y;
				vertexData[counter].Z = v3.Z;
				vertexData[counter].S = glyph.m_X2;
				vertexData[counter].T = glyph.m_Y2;
				vertexData[counter].Color1 = _color1;
				vertexData[counter].Color2 = _color2;
				vertexData[counter].Color3 = _color3;
                vertexData[counter].Color4 = _color4;
				
                counter++;
                vertexData[counter].X = v4.X;
                vertexData[counter].Y = v4.Y;
                vertexData[counter].Z = v4.Z;
				vertexData[counter].S = glyph.m_X1;
				vertexData[counter].T = glyph.m_Y2;
				vertexData[counter].Color1 = _color1;
				vertexData[counter].Color2 = _color2;
				vertexData[counter].Color3 = _color3;
                vertexData[counter].Color4 = _color4;
				
                counter++;

                // drawCounter counts vertices for EndJob, while counter indexes into the pointer
                // returned by the current BeginJob.
                x += glyph.hAdvance;
                drawCounter += 6;
            }

            // Text with no drawable glyph commits nothing, and the space reserved for it is reused
            // by the next job.
            if (drawCounter > 0)
            {
				EndJob(drawCounter);
            }
        }

        /// <summary>
        /// Draws text laid out in advance: background block brushes first, so the glyphs land on
        /// top, then one batch job per glyph block, each bound to that block's atlas with exactly
        /// six vertices per glyph.
        /// </summary>
        public unsafe void DrawText(ILayoutedText text, Matrix location, Vector4 multiplyColor, Vector4 additiveColor, float x, float y)
        {
            // _color1 multiplies each glyph's own colours; _color2, the additive colour, goes into
            // Color4 of every glyph vertex.
            var _color1 = ConvertColor(multiplyColor);
            var _color2 = ConvertColor(additiveColor);

            // The x, y offset is folded into the matrix once, so every corner below is transformed
            // by that single matrix.
            location *= Matrix.FromTranslation(x, y, 0);

            var layoutedText = (LayoutedText)text;
            var layoutBlocksBrush = layoutedText.BlocksBrush;
            if (layoutBlocksBrush != null)
                foreach (var block in layoutBlocksBrush)
                {
                    if (block.m_Brush != null)
                        DrawRectangle(block.m_Brush, location, multiplyColor, additiveColor, block.m_X, block.m_Y, block.m_Width, block.m_Height, false, false);
                }

            VertexData* vertexData;
            var blocks = layoutedText.Blocks;
            if (blocks != null)
                foreach (var block in blocks)
                {
                    int vertexCount = block.m_Buffer.Length * 6;
                    vertexData = BeginJob(vertexCount, null, block.m_Texture);

                    uint _col1c, _col2c, _col3c;
                    foreach (var l in block.m_Buffer)
                    {
                        // Multi-colour glyphs get white RGB with only alpha taken from
                        // multiplyColor, through ConvertFontColor; other glyphs multiply their two
                        // stored colours channel by channel with the multiply colour.
                        if (l.GylphInfo.m_MultiColor)
                            ConvertFontColor(multiplyColor, out _col1c, out _col2c, out _col3c);
                        else
                        {
                            _col1c = MultiplyColor(l.Color1, _color1);
                            _col2c = MultiplyColor(l.Color2, _color1);
                            _col3c = 0;
                        }

                        // The glyph origin is the laid-out position plus its bearings; unlike the
                        // single-line overload, no font height is added here.
                        float charX = l.X + l.GylphInfo.hBearingX;
                        float charY = l.Y + l.GylphInfo.hBearingY;

                        var tv1 = Vector3.Transform(new Vector3(charX, charY, 1), location);
                        var tv2 = Vector3.Transform(new Vector3(charX + l.GylphInfo.width, charY, 1), location);
                        var tv3 = Vector3.Transform(new Vector3(charX + l.GylphInfo.width, charY + l.GylphInfo.height, 1), location);
                        var tv4 = Vector3.Transform(new Vector3(charX, charY + l.GylphInfo.height, 1), location);

                        vertexData->X = tv1.X;
                        vertexData->Y = tv1.Y;
                        vertexData->Z = tv1.Z;
                        vertexData->S = l.GylphInfo.m_X1;
                        vertexData->T = l.GylphInfo.m_Y1;
                        vertexData->Color1 = _col1c;
                        vertexData->Color2 = _col2c;
                        vertexData->Color3 = _col3c;
                        vertexData->Color4 = _color2;
                        vertexData++;

                        vertexData->X = tv2.X;
                        vertexData->Y = tv2.Y;
                        vertexData->Z = tv2.Z;
                        vertexData->S = l.GylphInfo.m_X2;
                        vertexData->T = l.GylphInfo.m_Y1;
                        vertexData->Color1 = _col1c;
                        vertexData->Color2 = _col2c;
                        vertexData->Color3 = _col3c;
                        vertexData->Color4 = _color2;
                        vertexData++;

                        vertexData->X = tv3.X;
                        vertexData->Y = tv3.Y;
                        vertexData->Z = tv3.Z;
                        vertexData->S = l.GylphInfo.m_X2;
                        vertexData->T = l.GylphInfo.m_Y2;
                        vertexData->Color1 = _col1c;
                        vertexData->Color2 = _col2c;
                        vertexData->Color3 = _col3c;
                        vertexData->Color4 = _color2;
                        vertexData++;

                        vertexData->X = tv1.X;
                        vertexData->Y = tv1.Y;
                        vertexData->Z = tv1.Z;
                        vertexData->S = l.GylphInfo.m_X1;
                        vertexData->T = l.GylphInfo.m_Y1;
                        vertexData->Color1 = _col1c;
                        vertexData->Color2 = _col2c;
                        vertexData->Color3 = _col3c;
                        vertexData->Color4 = _color2;
                        vertexData++;

                        vertexData->X = tv3.X;
                        vertexData->Y = tv3.Y;
                        vertexData->Z = tv3.Z;
                        vertexData->S = l.GylphInfo.m_X2;
                        vertexData->T = l.GylphInfo.m_Y2;
                        vertexData->Color1 = _col1c;
                        vertexData->Color2 = _col2c;
                        vertexData->Color3 = _col3c;
                        vertexData->Color4 = _color2;
                        vertexData++;

                        vertexData->X = tv4.X;
                        vertexData->Y = tv4.Y;
                        vertexData->Z = tv4.Z;
                        vertexData->S = l.GylphInfo.m_X1;
                        vertexData->T = l.GylphInfo.m_Y2;
                        vertexData->Color1 = _col1c;
                        vertexData->Color2 = _col2c;
                        vertexData->Color3 = _col3c;
                        vertexData->Color4 = _color2;
                        vertexData++;
                    }

                    // Commits exactly the count reserved for this block.
                    EndJob(vertexCount);
                }
        }

        /// <summary>
        /// Multiplies two packed colours channel by channel, treating each byte as a fraction of
        /// 255. Each byte c is widened to c * 257 (c | c &lt;&lt; 8), the two are multiplied and
        /// the top 8 of 32 bits kept: 255 and 255 give 255, 128 and 255 give 128, 0 and anything
        /// give 0. The largest product, 65535 x 65535, still fits in a uint.
        /// </summary>
        private uint MultiplyColor(uint col1, uint col2)
		{
			uint x = 0;
			uint c1 = (col1 & 0x000000FF);
			uint c2 = (col2 & 0x000000FF);
			x |= ((((c1 | (c1 << 8)) * (c2 | (c2 << 8))) >> 24));
			c1 = ((col1 & 0x0000FF00) >> 8);
			c2 = ((col2 & 0x0000FF00) >> 8);
			x |= ((((c1 | (c1 << 8)) * (c2 | (c2 << 8))) >> 24) << 8);
			c1 = ((col1 & 0x00FF0000) >> 16);
			c2 = ((col2 & 0x00FF0000) >> 16);
			x |= ((((c1 | (c1 << 8)) * (c2 | (c2 << 8))) >> 24) << 16);
			c1 = ((col1 & 0xFF000000) >> 24);
			c2 = ((col2 & 0xFF000000) >> 24);
			x |= ((((c1 | (c1 << 8)) * (c2 | (c2 << 8))) >> 24) << 24);
            return x;
        }

        /// <summary>
        /// Forwards the first codeCount code points to the raster engine's MergeEmojis.
        /// </summary>
        internal void MergeUnicode(Font uiFont, uint[] unicode, int codeCount)
        {
            m_RasterGlyphEngine.MergeEmojis(unicode, codeCount);
        }

        /// <summary>
        /// Tries, in order, the font itself, the emoji font, each fallback font in registration
        /// order, and finally the font itself with a placeholder allowed. The first success is
        /// placed in an atlas and returned; null means every attempt failed. DrawText stores the
        /// result in its own font.
        /// </summary>
        internal Font.GlyphInfo CreateGlyph(Font font, uint c)
        {
            var glyph = new Font.GlyphInfo();
            // The first attempt passes false for allowPlaceholder; only the last attempt, after
            // every other font, passes true.
            Font.RawGlyphData rawData = RasterGlyph(font, c, glyph, false);
            if (rawData != null)
            {
                AddGlyphToCache(glyph, rawData);
                return glyph;
            }

            // An emoji glyph is already placed in an atlas and cached in the emoji font by
            // CreateEmoji, so it is returned as is.
            glyph = CreateEmoji(font, c);
            if (glyph != null)
                return glyph;

            glyph = new Font.GlyphInfo();

            Dictionary<float, Font> sizes;
            Font fallbackFont;

            // Fallback Font objects are cached per path and then per size, so each path and size
            // pair is created once; they are built with the requesting font's effect.
            foreach (var path in m_FallbackFonts)
            {
                if (!m_FallbackFontCache.TryGetValue(path, out sizes))
                {
                    sizes = new Dictionary<float, Font>();
                    m_FallbackFontCache.Add(path, sizes);
                }

                if (!sizes.TryGetValue(font.Size, out fallbackFont))
                {
                    fallbackFont = new Font(this, path, font.Size, font.Effect);
                    sizes.Add(font.Size, fallbackFont);
                }

                // Outlined or spaced fonts use the outlined rasterizer with an outline of at least
                // one pixel: Outline 0.4 rounds to 0 and is raised to 1, and 2.6 becomes 3.
                if (font.Effect.Outline > 0.0f || font.Effect.Spacing != 0.0f)
                    rawData = m_RasterGlyphEngine.RasterGlyphOutlined(fallbackFont, c, System.Math.Max(1, (int)System.Math.Round(font.Effect.Outline)), font.Effect.Spacing, glyph, false);
                else rawData = m_RasterGlyphEngine.RasterGlyph(fallbackFont, c, glyph, false);
                if (rawData != null)
                {
                    AddGlyphToCache(glyph, rawData);
                    return glyph;
                }
            }

            // Last resort: the requesting font again, now allowing a placeholder glyph.
            rawData = RasterGlyph(font, c, glyph, true);
            if (rawData != null)
            {
                AddGlyphToCache(glyph, rawData);
                return glyph;
            }
            return null;
        }

        /// <summary>
        /// Emoji fonts keyed by floored size, each created with a default FontEffect.
        /// </summary>
        private Dictionary<float, Font> m_EmojiFontCache = new Dictionary<float, Font>();

        /// <summary>
        /// Fallback fonts keyed first by name, then by size.
        /// </summary>
        private Dictionary<String, Dictionary<float, Font>> m_FallbackFontCache = new Dictionary<String, Dictionary<float, Font>>();

        /// <summary>
        /// Returns the emoji font's glyph for c, creating the emoji font for the floored size and
        /// rasterizing the glyph on first use; null when no emoji font is set or the engine
        /// produces no glyph for c.
        /// </summary>
        internal Font.GlyphInfo CreateEmoji(Font font, uint c)
        {
            if (m_EmojoFont == null)
                return null;

            // Floored, so sizes 13 and 13.7 share one emoji font.
            var emojiSize = (float)System.Math.Floor(font.Size);

            Font emojiFont;
            if (!m_EmojiFontCache.TryGetValue(emojiSize, out emojiFont))
            {
                emojiFont = new Font(this, m_EmojoFont, emojiSize, new FontEffect());
                emojiFont.Height = m_RasterGlyphEngine.GetFontHeight(emojiFont);

                m_EmojiFontCache.Add(emojiSize, emojiFont);
            }

            // A glyph already rasterized for this emoji font is returned without using more atlas
            // space.
            var glyph = emojiFont.GetGlyph(c);
            if (glyph != null)
                return glyph;
            glyph = new Font.GlyphInfo();
            var rawData = m_RasterGlyphEngine.RasterEmojiGlyph(emojiFont, c, glyph, false);
            if (rawData == null)
                return null;
            AddGlyphToCache(glyph, rawData);
            emojiFont.AddGlyph(c, glyph);
            return glyph;
        }

        /// <summary>
        /// First fit: existing atlases are tried oldest first, and only if none has room is a new
        /// square atlas of m_GlyphTextureSize created, given the shared sampler, appended to the
        /// list and used.
        /// </summary>
        private void AddGlyphToCache(Font.GlyphInfo glyph, Font.RawGlyphData rawData)
        {
            foreach (var g in m_GlyphCache)
                if (g.AddGlyph(this, glyph, rawData))
                    return;

            var texDesc = new Texture2DDescription();
            texDesc.ArraySize = 1;
            texDesc.BindFlags = Bind.ShaderResource;
            texDesc.CPUAccessFlags = CPUAccess.None;
            texDesc.Format = m_GlyphTextureFormat;
            texDesc.Height = m_GlyphTextureSize;
            texDesc.Width = m_GlyphTextureSize;
            texDesc.MipLevels = 1;
            texDesc.MiscFlags = ResourceMisc.None;
            texDesc.Usage = Usage.Default;

            var texture = m_Device.CreateTexture2D(texDesc);

            // The sampler is created once and shared by every atlas until a device reset clears
            // it.
            if (m_GlyphSampler == null)
            {
                var samplerDesc = SamplerDescription.CreateDefault();
                // Linear minification and magnification with point mip selection; each atlas has a
                // single mip level.
                samplerDesc.Filter = Filter.MinMagLinearMipPoint;
                m_GlyphSampler = m_Device.CreateSampler(samplerDesc);
            }

            texture.Sampler = m_GlyphSampler;

            var glyphTexture = new GlyphTexture(texture, m_GlyphTextureSize, m_GlyphTextureSize);
            m_GlyphCache.Add(glyphTexture);
            glyphTexture.AddGlyph(this, glyph, rawData);
        }

        /// <summary>
        /// Chooses the outlined rasterizer when the font has an outline or non-zero spacing, with
        /// the outline rounded and raised to at least 1, and the plain rasterizer otherwise.
        /// </summary>
        private Font.RawGlyphData RasterGlyph(Font font, uint c, Font.GlyphInfo glyph, bool allowPlaceholder)
        {
            if (font.Effect.Outline > 0.0f || font.Effect.Spacing != 0.0f)
                return m_RasterGlyphEngine.RasterGlyphOutlined(font, c, System.Math.Max(1, (int)System.Math.Round(font.Effect.Outline)), font.Effect.Spacing, glyph, allowPlaceholder);
            return m_RasterGlyphEngine.RasterGlyph(font, c, glyph, allowPlaceholder);
        }

        /// <summary>
        /// Forwards to the image cache, which reports through loaded.
        /// </summary>
        internal void LoadImage(string path, ImageLoaded loaded)
        {
            m_ImageCache.Load(path, loaded);
        }

        /// <summary>
        /// Packs a 0..1 RGBA vector into a uint with red in the lowest byte and alpha in the
        /// highest. The float-to-byte cast truncates: 0.5 gives 127 and 1.0 gives 255, so (1, 0, 0,
        /// 1) packs to 0xFF0000FF.
        /// </summary>
        public uint ConvertColor(Vector4 color)
        {
            var cR = (byte)(color.X * 255);
            var cG = (byte)(color.Y * 255);
            var cB = (byte)(color.Z * 255);
            var cA = (byte)(color.W * 255);
            return (uint)cR | ((uint)cG << 8) | ((uint)cB << 16) | ((uint)cA << 24);
        }

        /// <summary>
        /// Splits the multiply colour across three words, each channel in its usual byte position:
        /// c1 holds red plus 0xFF in the alpha byte, c2 holds green and alpha, c3 holds blue. (1,
        /// 0.5, 0, 1) gives c1 0xFF0000FF, c2 0xFF007F00 and c3 0.
        /// </summary>
        public void ConvertImageColor(Vector4 color, out uint c1, out uint c2, out uint c3)
        {
            var cR = (byte)(color.X * 255);
            var cG = (byte)(color.Y * 255);
            var cB = (byte)(color.Z * 255);
            var cA = (byte)(color.W * 255);
            c1 = (uint)cR | 0xFF000000;
            c2 = ((uint)cG << 8) | ((uint)cA << 24);
            c3 = ((uint)cB << 16);
        }

        /// <summary>
        /// Same three-word layout, with red, green and blue fixed at 255 and only alpha taken from
        /// color; unlike ConvertImageColor, c1 has no alpha byte set. Alpha 0.5 gives c1 0xFF, c2
        /// 0x7F00FF00 and c3 0xFF0000.
        /// </summary>
        public void ConvertFontColor(Vector4 color, out uint c1, out uint c2, out uint c3)
        {
            var cR = (byte)(255);
            var cG = (byte)(255);
            var cB = (byte)(255);
            var cA = (byte)(color.W * 255);
            c1 = (uint)cR;
            c2 = ((uint)cG << 8) | ((uint)cA << 24);
            c3 = ((uint)cB << 16);
        }

        /// <summary>
        /// Reserves vertexCount vertices at the end of the batch and returns a pointer to the
        /// first. It flushes when the texture, atlas or topology differs or the batch would reach
        /// Main.StreamingVertexBufferSize bytes, binds, grows the pinned array if needed, and
        /// points into it. Callers must report their writes through EndJob before the next
        /// BeginJob, because growth replaces the array and invalidates older pointers.
        /// </summary>
        private unsafe VertexData* BeginJob(int vertexCount, UITexture imageTexture, ITexture glyphTexture, PrimitiveTopology topology = PrimitiveTopology.TriangleList)
        {
            int vertexSize = (m_CurrentVertexCount + vertexCount) * m_VertexStride;

            // A null texture argument never forces a flush and leaves that binding in place: an
            // image draw passes a null glyph atlas and keeps the last atlas bound.
            bool flushRequired = (imageTexture != null && m_CurrentTexture != imageTexture) ||   // Flush required by already different image texture
                (glyphTexture != null && m_CurrentGlyphTexture != glyphTexture) ||              // Flush required by already different glyph texture
                (m_CurrentTopology != topology) ||                                              // Flush required by different primitive topology
                vertexSize >= Main.StreamingVertexBufferSize;                                   // Flush required by not enough space in vertex buffer?

            if (flushRequired)
                FlushCache();

            // The topology is set on the context on every call, even when it has not changed.
            m_Context.SetPrimitiveTopology(topology);
            m_CurrentTopology = topology;

            if (imageTexture != null)
            {
                m_CurrentTexture = imageTexture;          
                if (imageTexture.Texture != null)
                    m_Pipeline.ColorTexture = imageTexture.Texture;
                else
                    m_Pipeline.ColorTexture = m_WhitePixel;
                m_Pipeline.AlphaTexture = imageTexture.AlphaTexture;
            }
            if (glyphTexture != null)
            {
                m_CurrentGlyphTexture = glyphTexture;
                m_Pipeline.GlyphTexture = glyphTexture != null ? glyphTexture : m_WhitePixel;
            }

            // Recomputed because a flush above resets m_CurrentVertexCount to zero.
            vertexSize = (m_CurrentVertexCount + vertexCount) * m_VertexStride;
            if (vertexSize > m_Buffer.Length)
            {
                // The old pinned handle is freed before the array is replaced, and the new array
                // is pinned and its address stored. The size at least doubles, so 10240 bytes grow
                // to 20480 unless more is needed.
                m_BufferHandle.Free();
                Array.Resize(ref m_Buffer, System.Math.Max(vertexSize, m_Buffer.Length * 2));
                m_BufferHandle = GCHandle.Alloc(m_Buffer, GCHandleType.Pinned);
                m_BufferPtr = m_BufferHandle.AddrOfPinnedObject();
            }

            // The offset skips the vertices already written in this batch.
            return ((VertexData*)(void*)(m_BufferPtr + m_CurrentVertexCount * m_VertexStride));
        }

        /// <summary>
        /// Commits the vertices written since BeginJob; they are drawn at the next flush.
        /// </summary>
        private void EndJob(int vertexCount)
        {
            m_CurrentVertexCount += vertexCount;
        }

        /// <summary>
        /// Draws all committed vertices in one call with the pipeline's current bindings, then
        /// empties the batch. Scissor, texture and topology changes must come after a flush,
        /// because they apply to the whole batch at draw time.
        /// </summary>
        private void FlushCache()
        {
            if (m_CurrentVertexCount == 0)
                return;

            // The pipeline carries the textures bound by the BeginJob calls that filled this
            // batch.
            m_Context.SetPipelineConfiguration(m_Pipeline);
            m_Context.Draw(m_VertexSignature, m_CurrentVertexCount, m_Buffer);
            m_CurrentVertexCount = 0;
        }

        /// <summary>
        /// These Magma.NUI.IDrawContext members forward to the public methods, casting the
        /// interface types to this renderer's own types.
        /// </summary>
        Magma.NUI.IBrush Magma.NUI.IDrawContext.CreateImageBrush(string imagePath)
        {
            return CreateImageBrush(imagePath);
        }

        Magma.NUI.IBrush Magma.NUI.IDrawContext.CreateSubImageBrush(Magma.NUI.IBrush brush, float x, float y, float width, float height)
        {
            return CreateSubImageBrush((IBrush)brush, x, y, width, height);
        }

        Magma.NUI.IMesh Magma.NUI.IDrawContext.CreateMesh(String _sMeshPath, String _sSkeletonPath, String _sAnimationName, String _sEffectSetPath)
        {
            return (Magma.NUI.IMesh)CreateMesh(_sMeshPath, _sSkeletonPath, _sAnimationName, _sEffectSetPath);
        }

        Magma.NUI.IEffect Magma.NUI.IDrawContext.CreateEffect(String effectPath)
        {
            return (Magma.NUI.IEffect)CreateEffect(effectPath);
        }

        /// <summary>
        /// Only Outline and Spacing are copied into the local effect; onComplete may be null, and
        /// the font is handed back as a Magma.NUI.IFont.
        /// </summary>
        void Magma.NUI.IDrawContext.CreateFont(bool systemFont, string path, float size, Magma.NUI.FontEffect effect, Action<Magma.NUI.IFont> onComplete)
        {
            FontEffect fx;
            fx.Outline = effect.Outline;
            fx.Spacing = effect.Spacing;

            CreateFont(systemFont, path, size, fx, font => 
            {
                if (onComplete != null)
                    onComplete((Magma.NUI.IFont)font);
            });
        }

        Magma.NUI.ITextLayouter Magma.NUI.IDrawContext.CreateTextLayouter()
        {
            return new TextLayouter(this);
        }

        /// <summary>
        /// Text-input query state: whether this renderer has a dialog open, and the delegates for
        /// completion, content changes and keyboard slide-in. The completion delegate is cleared
        /// once it has fired.
        /// </summary>
        protected bool m_QueryActive;
        protected Magma.NUI.OnEditCompleteDelegate m_QueryAction;
        protected Magma.NUI.OnEditContentChangedDelegate m_OnEditContentChangedDelegate;
        protected Magma.NUI.OnKeyboardSlideInDelegate m_OnKeyboardSlideInDelegate;

        void Magma.NUI.IDrawContext.DrawPie(Magma.NUI.IBrush brush, Matrix location, Vector4 color, Vector4 additiveColor, float x, float y, float width, float height, float startAngle, float endAngle)
        {
            DrawPie((IBrush)brush, location, color, additiveColor, x, y, width, height, startAngle, endAngle);
        }

        void Magma.NUI.IDrawContext.DrawRectangle(Magma.NUI.IBrush brush, Matrix location, Vector4 color, Vector4 additiveColor, float x, float y, float width, float height, bool _bFlipX, bool _bFlipY)
        {
            DrawRectangle((IBrush)brush, location, color, additiveColor, x, y, width, height, _bFlipX, _bFlipY);
        }

        void Magma.NUI.IDrawContext.DrawText(Magma.NUI.ILayoutedText text, Matrix location, Vector4 color, Vector4 additiveColor, float x, float y)
        {
            DrawText((ILayoutedText)text, location, color, additiveColor, x, y);
        }

        void Magma.NUI.IDrawContext.DrawBevel(Magma.NUI.IBrush brush, Matrix location, Vector4 color, Vector4 additiveColor, float x, float y, float width, float height, int top, int left, int right, int bottom, float? leftSize, float? rightSize, float? topSize, float? bottomSize)
        {
            DrawBevel((IBrush)brush, location, color, additiveColor, x, y, width, height, top, left, right, bottom, leftSize, rightSize, topSize, bottomSize);
        }

        void Magma.NUI.IDrawContext.DrawMesh(Magma.NUI.MeshJob mesh)
        {
            DrawMesh(mesh);
        }

        void Magma.NUI.IDrawContext.DrawEffect(Magma.NUI.EffectJob effect)
        {
            DrawEffect(effect);
        }

        /// <summary>
        /// Sets the scissor to the axis-aligned pixel bounds of the rectangle's four corners after
        /// _clipRectMatrix, so a rotated rectangle clips to its bounding box. The batch is flushed
        /// first so vertices already queued keep the previous scissor.
        /// </summary>
        public void SetClipRect(Matrix _clipRectMatrix, BoundingRect _rect)
        {
            m_ClipRectMatrix = _clipRectMatrix;
            m_ClipRect = _rect;

            // The bounds start at the transformed top-left corner and grow to include the other
            // three.
            var rect = new BoundingRect(Vector2.Transform(_rect.TopLeft, _clipRectMatrix));
            rect.AddPoint(Vector2.Transform(_rect.TopRight, _clipRectMatrix));
            rect.AddPoint(Vector2.Transform(_rect.BottomLeft, _clipRectMatrix));
            rect.AddPoint(Vector2.Transform(_rect.BottomRight, _clipRectMatrix));

            FlushCache();
            // The order is top, left, bottom, right; (int) truncates fractional bounds toward
            // zero.
            m_Context.SetScissor((int)rect.TopLeft.Y, (int)rect.TopLeft.X, (int)rect.BottomRight.Y, (int)rect.BottomRight.X);
        }

        /// <summary>
        /// Matches by value, not reference: a font counts as loaded if the list holds one with the
        /// same size, path, effect and height. A null argument returns false; a non-Font argument
        /// fails the cast.
        /// </summary>
        public bool IsFontLoaded(Magma.NUI.IFont _font)
        {
            Font font = (Font)_font;

            if (font == null)
                return false;

            foreach (var f in m_Fonts)
            {
                if (f.Size == font.Size && f.Path == font.Path && f.Effect.Equals(font.Effect) && f.Height == font.Height)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Cancels the platform dialog only if this renderer opened a query; the stored delegates
        /// are not cleared here.
        /// </summary>
        public void FinishInputQuery()
        {
            if (!m_QueryActive)
                return;
            
            if (InputManager.HasInputDialog)
            {
                InputManager.CancelInputDialog();
            }

            m_QueryActive = false;
        }

        /// <summary>
        /// Opens the platform input dialog with this renderer as the result receiver and stores the
        /// delegates. Without a dialog, completes at once with actualValue unchanged and false.
        /// </summary>
        public void InputQuery(String actualValue, bool multiline, int maxTextLength, Magma.NUI.KeyboardType keyboardType, Magma.NUI.KeyboardActionButtonType buttonType, String buttonText, Magma.NUI.UiLocationHint uiLocationHint, Magma.NUI.OnEditCompleteDelegate onEditCompleteDelegate, Magma.NUI.OnEditContentChangedDelegate onEditContentChangedDelegate, Magma.NUI.OnKeyboardSlideInDelegate onKeyboardSlideInDelegate)
        {
            if (InputManager.HasInputDialog)
            {
                m_QueryActive = true;
                m_QueryAction = onEditCompleteDelegate;
                m_OnEditContentChangedDelegate = onEditContentChangedDelegate;
                m_OnKeyboardSlideInDelegate = onKeyboardSlideInDelegate;

                // The two empty strings fill the dialog's first two text arguments, and !multiline
                // is passed, so the dialog receives a single-line flag.
                InputManager.ShowInputDialog(String.Empty, String.Empty, actualValue, !multiline, maxTextLength, keyboardType, buttonType, buttonText, uiLocationHint, this);
            }
            else
            {
                if (onEditCompleteDelegate != null)
                    onEditCompleteDelegate.Invoke(actualValue, false);
            }
        }

        /// <summary>
        /// Repositions an open dialog; does nothing when the platform has none.
        /// </summary>
        public void InputMove(Magma.NUI.UiLocationHint uiLocationHint)
        {
            if (InputManager.HasInputDialog)
            {
                InputManager.MoveInputDialog(uiLocationHint);
            }
        }

        // IInputResult interface implementation

        void IInputResult.OnInput(string input, InputUpdateReason reason)
        {
            // The completion delegate fires once and is then cleared, so a second OnInput reports
            // nothing. Its bool is true only for InputUpdateReason.UserAction.
            if (m_QueryAction != null)
            {
                m_QueryAction.Invoke(input, reason == InputUpdateReason.UserAction);
                m_QueryAction = null;
            }

            m_QueryActive = false;
        }

        void IInputResult.OnTextContent(String _sContent)
        {
            if (m_OnEditContentChangedDelegate != null)
            {
                m_OnEditContentChangedDelegate.Invoke(_sContent);
            }
        }

        void IInputResult.OnVisibleAreaChanged(BoundingRect rect)
        {
            if (m_OnKeyboardSlideInDelegate != null)
            {
                m_OnKeyboardSlideInDelegate.Invoke(rect);
            }
        }


        #endregion Draw

        /// <summary>
        /// Only image brushes draw a pie; every other brush type draws nothing.
        /// </summary>
        public unsafe void DrawPie(IBrush brush, Matrix location, Vector4 color, Vector4 additiveColor, float x, float y, float width, float height, float startAngle, float endAngle)
        {
            var brush2 = (Brush)brush;
            switch (brush2.Type)
            {
				case BrushType.Image:
					DrawImagePie((ImageBrush)brush2, location, color, additiveColor, x, y, width, height, startAngle, endAngle);
					break;
            }
        }

        /// <summary>
        /// Fills the part of the rectangle swept clockwise from startAngle to endAngle, angle 0
        /// pointing up (direction (sin a, -cos a) with y down), clipped to the rectangle rather
        /// than an ellipse. It collects the start point, each landmark (edge midpoints and corners)
        /// passed, and the end point, then draws a triangle fan from the centre with texture
        /// coordinates mapped linearly onto the brush rectangle.
        /// </summary>
        private unsafe void DrawImagePie(ImageBrush brush, Matrix location, Vector4 multiplyColor, Vector4 additiveColor, float x, float y, float width, float height, float startAngle, float endAngle)
        {
			// A zero width or height would divide by zero when mapping points to texture
			// coordinates.
			if (brush.Texture == null || width == 0 || height == 0)
				return;

			// Slices
			var TwoPi = 2.0f * (float)System.Math.PI;
			var HalfPi = 0.5f * (float)System.Math.PI;
			// Sweeps longer than a full turn keep only the remainder, so 3π becomes π, while
			// exactly 2π stays a full turn. The start is brought into [0, 2π) and the end placed
			// after it, so a negative sweep becomes its clockwise complement: start 0, end -π/2
			// draws from 0 to 3π/2.
			var angleWidth = endAngle - startAngle;
			if (System.Math.Abs(angleWidth) > TwoPi)
			{
				angleWidth = angleWidth % TwoPi;
			}
			startAngle = startAngle % TwoPi;
			if (startAngle < 0)
			{
				startAngle += TwoPi;
			}
			endAngle = startAngle + angleWidth;
			while (endAngle < startAngle)
			{
				endAngle += TwoPi;
			}

			var _color1 = ConvertColor(multiplyColor);

			var currentAngle = startAngle;
			var points = new List<Vector2>();

			// Landmark angles clockwise from the top midpoint at 0: top-right corner, right
			// midpoint, bottom-right, bottom midpoint, bottom-left, left midpoint, top-left, with
			// index 8 repeating the top at 2π. Atan2 measures from +x, so adding π/2 makes it
			// measure from the top; for a square the corners fall at π/4, 3π/4, 5π/4 and 7π/4.
			var sliceLines = new float[]
			{
                0.0f,
				(Atan2(new Vector2(width / 2f, -height / 2f).Normalized) + HalfPi) % TwoPi,
				(Atan2(new Vector2(width / 2f, 0f).Normalized) + HalfPi) % TwoPi,
				(Atan2(new Vector2(width / 2f, height / 2f).Normalized) + HalfPi) % TwoPi,
				(Atan2(new Vector2(0f, height / 2f).Normalized) + HalfPi) % TwoPi,
				(Atan2(new Vector2(-width / 2f, height / 2f).Normalized) + HalfPi) % TwoPi,
				(Atan2(new Vector2(-width / 2f, 0f).Normalized) + HalfPi) % TwoPi,
				(Atan2(new Vector2(-width / 2f, -height / 2f).Normalized) + HalfPi) % TwoPi,
                TwoPi,
			};
			// C# % keeps the sign, so the top-left entry comes out as -π/4 for a square and is
			// lifted to 7π/4 here.
			for (int si = 0; si <= 8; si++)
			{
				if (sliceLines[si] < 0.0f)
					sliceLines[si] += TwoPi;
			}

			// The loop runs at most ten times: the start point, up to eight landmarks, and the end
			// point.
			int iterationCount = 8 + 1; // One more for pass when no intersection is possible
			while (iterationCount-- >= 0)
			{
				int srcIndex = 0;
				// The accumulated angle can pass 2π, so it is reduced again before the lookup.
				var currentAngleNormalized = currentAngle % TwoPi;
				if (currentAngleNormalized < 0)
					currentAngleNormalized += TwoPi;

				// Finds the last landmark at or before the current angle.
				for (srcIndex = 8; srcIndex >= 0; srcIndex--)
				{
					if (currentAngleNormalized >= sliceLines[srcIndex])
						break;
				}
				if (srcIndex < 0)
					srcIndex += 8;

				// delta is the fraction of the way from that landmark to the next, e.g. halfway
				// along a π/4 slice gives 0.5.
				var sliceLength = sliceLines[(srcIndex % 8) + 1] - sliceLines[srcIndex]; // Get slice length
				var delta = (currentAngleNormalized - sliceLines[srcIndex]) / sliceLength;
				// Values within 0.00001 of a landmark snap to it, so a point on a corner uses the
				// exact corner position rather than an intersection.
				if (delta < 0.00001f) // delta == 0
					delta = 0.0f;
				// delta near 1 means the angle sits on the next landmark, so the index moves there
				// with delta 0.
				if (delta > 0.99999f) // delta == 1
				{
					delta = 0.0f;
					srcIndex++;
				}

				// On a landmark the point comes straight from the rectangle; index 8 wraps to 0,
				// the top midpoint.
				if (delta == 0.0f)
				{
					switch (srcIndex % 8)
					{
						case 0:
							points.Add(new Vector2(x + width / 2f, y));
							break;
						case 1:
							points.Add(new Vector2(x + width, y));
							break;
						case 2:
							points.Add(new Vector2(x + width, y + height / 2f));
							break;
						case 3:
							points.Add(new Vector2(x + width, y + height));
							break;
						case 4:
							points.Add(new Vector2(x + width / 2f, y + height));
							break;
						case 5:
							points.Add(new Vector2(x, y + height));
							break;
						case 6:
							points.Add(new Vector2(x, y + height / 2f));
							break;
						case 7:
							points.Add(new Vector2(x, y));
							break;
						default:
							throw new ArgumentException("Slice index out of range");
					}
				}
				else
				{
					// Between landmarks, the ray from the centre at the current angle is cut
					// against the border; a length of max(width, height) always reaches an edge,
					// since the farthest corner is at most about 0.71 of that away.
					var center = new Vector2(x + width / 2f, y + height / 2f);
					var dir = new Vector2((float)System.Math.Sin(currentAngle), -(float)System.Math.Cos(currentAngle));
					var borders = new BoundingRect(new Vector2(x, y), width, height);

					Vector2? intersection;
					Vector2? intersection2;
					borders.Intersects(center, center + dir * System.Math.Max(width, height), out intersection, out intersection2);
					// Throws ArgumentException when the border yields no intersection.
					if (!intersection.HasValue)
						throw new ArgumentException("Line segment intersection void");
					points.Add(intersection.Value);
				}

				// Stops once the end angle has been reached and its point added.
				if (System.Math.Abs(currentAngle - endAngle) < 0.00001f)
					break; // Reached end angle

				// Advances by the rest of the current slice, to the next landmark, but not past
				// the end angle. For a square from 0 to π/2 the points are the top midpoint, the
				// top-right corner and the right midpoint.
				var utilised = 1.0f - delta;
				currentAngle += utilised * sliceLength;
				if (currentAngle > endAngle)
					currentAngle = endAngle;
			}

			// No visible points
			if (points.Count < 2)
				return;


			var c2 = ConvertColor(additiveColor);
			uint c1c, c2c, c3c;
			ConvertImageColor(multiplyColor, out c1c, out c2c, out c3c);

			// Reserves (points - 1) x 3 vertices as a triangle list; each triangle is the centre,
			// one boundary point and the next.
			var vertexData = BeginJob((points.Count - 1) * 3, brush.Texture, null);

			int counter = 0;

			var origin = new Vector2(x + width / 2f, y + height / 2f);
			// The centre's texture coordinate is the middle of the brush rectangle, and its
			// position is transformed once and reused for every triangle.
			var originalTextureVector = new Vector2(brush.CoordX + brush.CoordWidth / 2f, brush.CoordY + brush.CoordHeight / 2f);
			var originalTextureMatrix = Vector3.Transform(new Vector3(origin.X, origin.Y, 1f), location);

			// Consecutive points are joined but the last is not joined back to the first; a full
			// turn ends on the top midpoint, its start, and so closes.
			for (int i = 0; i < points.Count - 1; i++)
			{
				// Current vector
				var sp = points[i];
				var ep = points[i + 1];

				// Boundary points map linearly from the rectangle onto the brush rectangle: a
				// point at x + width maps to CoordX + CoordWidth.
				var _sp = (((sp - new Vector2(x, y)) / new Vector2(width, height)) * new Vector2(brush.CoordWidth, brush.CoordHeight)) + new Vector2(brush.CoordX, brush.CoordY);
				var _ep = (((ep - new Vector2(x, y)) / new Vector2(width, height)) * new Vector2(brush.CoordWidth, brush.CoordHeight)) + new Vector2(brush.CoordX, brush.CoordY);

				// Screen positions go through location; texture coordinates use the untransformed
				// points.
				var sptm = Vector3.Transform(new Vector3(sp.X, sp.Y, 1f), location);
				var eptm = Vector3.Transform(new Vector3(ep.X, ep.Y, 1f), location);

				// Locate the originial center
				vertexData[counter].X = originalTextureMatrix.X;
				vertexData[counter].Y = originalTextureMatrix.Y;
				vertexData[counter].Z = originalTextureMatrix.Z;
				vertexData[counter].S = originalTextureVector.X;
				vertexData[counter].T = originalTextureVector.Y;
				vertexData[counter].Color1 = c1c;
				vertexData[counter].Color2 = c2c;
				vertexData[counter].Color3 = c3c;
				vertexData[counter].Color4 = c2;
				counter++;

				// Locate the current part
				vertexData[counter].X = sptm.X;
				vertexData[counter].Y = sptm.Y;
				vertexData[counter].Z = sptm.Z;
				vertexData[counter].S = _sp.X;
				vertexData[counter].T = _sp.Y;
				vertexData[counter].Color1 = c1c;
				vertexData[counter].Color2 = c2c;
				vertexData[counter].Color3 = c3c;
				vertexData[counter].Color4 = c2;
				counter++;

				// Locate the next part, store center texture coordinates
				vertexData[counter].X = eptm.X;
				vertexData[counter].Y = eptm.Y;
				vertexData[counter].Z = eptm.Z;
				vertexData[counter].S = _ep.X;
				vertexData[counter].T = _ep.Y;
				vertexData[counter].Color1 = c1c;
				vertexData[counter].Color2 = c2c;
				vertexData[counter].Color3 = c3c;
				vertexData[counter].Color4 = c2;
				counter++;
			}

			EndJob((points.Count - 1) * 3);
        }

        private float Atan2(Vector2 v)
        {
			return (float)System.Math.Atan2(v.Y, v.X);
        }

        /// <summary>
        /// Draws a solid quad with no image: every vertex samples the white pixel's centre at (0.5,
        /// 0.5), and the brush colour goes into Color2 while Color1, Color3 and Color4 are zero.
        /// Triangles are (top-left, top-right, bottom-right) and (top-left, bottom-right,
        /// bottom-left).
        /// </summary>
        private unsafe void DrawColorRectangle(ColorBrush brush, Matrix location, float x, float y, float width, float height)
        {
            uint c1 = 0;
            uint c2 = brush.Color;
            uint c3 = 0;

            // Passing the white pixel as glyph texture forces a flush if a text atlas was bound.
            var vertexData = BeginJob(6, null, m_WhitePixel);

            // WidthHeight is (x, y), widthHeight (x + width, y), WIdthHeight (x, y + height) and
            // WIdTHeight (x + width, y + height), each after the location transform.
            Vector3 WidthHeight = Vector3.Transform(new Vector3(x, y, 1), location);
            Vector3 widthHeight = Vector3.Transform(new Vector3(x + width, y, 1), location);
            Vector3 WIdthHeight = Vector3.Transform(new Vector3(x, y + height, 1), location);
            Vector3 WIdTHeight = Vector3.Transform(new Vector3(x + width, y + height, 1), location);

            /* Triangle 1 */
            vertexData[0].X = WidthHeight.X;
            vertexData[0].Y = WidthHeight.Y;
            vertexData[0].Z = WidthHeight.Z;
            vertexData[0].S = 0.5f;
            vertexData[0].T = 0.5f;
            vertexData[0].Color1 = c1;
            vertexData[0].Color2 = c2;
            vertexData[0].Color3 = c3;
            vertexData[0].Color4 = 0;

            vertexData[1].X = widthHeight.X;
            vertexData[1].Y = widthHeight.Y;
            vertexData[1].Z = widthHeight.Z;
            vertexData[1].S = 0.5f;
            vertexData[1].T = 0.5f;
            vertexData[1].Color1 = c1;
            vertexData[1].Color2 = c2;
            vertexData[1].Color3 = c3;
            vertexData[1].Color4 = 0;

            vertexData[2].X = WIdTHeight.X;
            vertexData[2].Y = WIdTHeight.Y;
            vertexData[2].Z = WIdTHeight.Z;
            vertexData[2].S = 0.5f;
            vertexData[2].T = 0.5f;
            vertexData[2].Color1 = c1;
            vertexData[2].Color2 = c2;
            vertexData[2].Color3 = c3;
            vertexData[2].Color4 = 0;

            /* Triangle 2 */
            vertexData[3].X = WidthHeight.X;
            vertexData[3].Y = WidthHeight.Y;
            vertexData[3].Z = WidthHeight.Z;
            vertexData[3].S = 0.5f;
            vertexData[3].T = 0.5f;
            vertexData[3].Color1 = c1;
            vertexData[3].Color2 = c2;
            vertexData[3].Color3 = c3;
            vertexData[3].Color4 = 0;

            vertexData[4].X = WIdTHeight.X;
            vertexData[4].Y = WIdTHeight.Y;
            vertexData[4].Z = WIdTHeight.Z;
            vertexData[4].S = 0.5f;
            vertexData[4].T = 0.5f;
            vertexData[4].Color1 = c1;
            vertexData[4].Color2 = c2;
            vertexData[4].Color3 = c3;
            vertexData[4].Color4 = 0;

            vertexData[5].X = WIdthHeight.X;
            vertexData[5].Y = WIdthHeight.Y;
            vertexData[5].Z = WIdthHeight.Z;
            vertexData[5].S = 0.5f;
            vertexData[5].T = 0.5f;
            vertexData[5].Color1 = c1;
            vertexData[5].Color2 = c2;
            vertexData[5].Color3 = c3;
            vertexData[5].Color4 = 0;
            
            EndJob(6);
        }

        /// <summary>
        /// Draws the brush's texture region stretched over the rectangle as two triangles in the
        /// same corner order as colour rectangles; nothing is drawn while the brush texture is
        /// null.
        /// </summary>
        private unsafe void DrawImageRectangle(ImageBrush brush, Matrix location, Vector4 multiplyColor, Vector4 additiveColor, float x, float y, float width, float height, bool _bFlipX, bool _bFlipY)
		{
            if (brush.Texture == null)
                return;

            // The additive colour goes whole into Color4, while ConvertImageColor splits the
            // multiply colour across Color1 to Color3.
            var c2 = ConvertColor(additiveColor);

            uint c1c, c2c, c3c;
            ConvertImageColor(multiplyColor, out c1c, out c2c, out c3c);

            // BeginJob flushes first if a different image texture is bound.
            var vertexData = BeginJob(6, brush.Texture, null);

			// wh is (x, y), wH (x + width, y), Wh (x, y + height) and WH (x + width, y + height).
			Vector3 wh;
			Vector3 wH;
			Vector3 Wh;
			Vector3 WH;
			
			wh = Vector3.Transform(new Vector3(x, y, 1), location);
			wH = Vector3.Transform(new Vector3(x + width, y, 1), location);
			Wh = Vector3.Transform(new Vector3(x, y + height, 1), location);
			WH = Vector3.Transform(new Vector3(x + width, y + height, 1), location);

            float coordX1 = brush.CoordX;
            float coordY1 = brush.CoordY;
            float coordX2 = brush.CoordX + brush.CoordWidth;
            float coordY2 = brush.CoordY + brush.CoordHeight;

            // Flipping swaps texture edges, not positions, so the image mirrors inside the same
            // rectangle.
            if (_bFlipX)
            {
                float temp = coordX1;
                coordX1 = coordX2;
                coordX2 = temp;
            }

            if (_bFlipY)
            {
                float temp = coordY1;
                coordY1 = coordY2;
                coordY2 = temp;
            }

			vertexData[0].X = wh.X;
            vertexData[0].Y = wh.Y;
            vertexData[0].Z = wh.Z;
            vertexData[0].S = coordX1;
            vertexData[0].T = coordY1;
            vertexData[0].Color1 = c1c;
            vertexData[0].Color2 = c2c;
            vertexData[0].Color3 = c3c;
            vertexData[0].Color4 = c2;

            vertexData[1].X = wH.X;
            vertexData[1].Y = wH.Y;
            vertexData[1].Z = wH.Z;
            vertexData[1].S = coordX2;
            vertexData[1].T = coordY1;
            vertexData[1].Color1 = c1c;
            vertexData[1].Color2 = c2c;
            vertexData[1].Color3 = c3c;
            vertexData[1].Color4 = c2;

            vertexData[2].X = WH.X;
            vertexData[2].Y = WH.Y;
            vertexData[2].Z = WH.Z;
            vertexData[2].S = coordX2;
            vertexData[2].T = coordY2;
            vertexData[2].Color1 = c1c;
            vertexData[2].Color2 = c2c;
            vertexData[2].Color3 = c3c;
            vertexData[2].Color4 = c2;

            vertexData[3].X = wh.X;
            vertexData[3].Y = wh.Y;
            vertexData[3].Z = wh.Z;
            vertexData[3].S = coordX1;
            vertexData[3].T = coordY1;
            vertexData[3].Color1 = c1c;
            vertexData[3].Color2 = c2c;
            vertexData[3].Color3 = c3c;
            vertexData[3].Color4 = c2;

            vertexData[4].X = WH.X;
            vertexData[4].Y = WH.Y;
            vertexData[4].Z = WH.Z;
            vertexData[4].S = coordX2;
            vertexData[4].T = coordY2;
            vertexData[4].Color1 = c1c;
            vertexData[4].Color2 = c2c;
            vertexData[4].Color3 = c3c;
            vertexData[4].Color4 = c2;

            vertexData[5].X = Wh.X;
            vertexData[5].Y = Wh.Y;
            vertexData[5].Z = Wh.Z;
            vertexData[5].S = coordX1;
            vertexData[5].T = coordY2;
            vertexData[5].Color1 = c1c;
            vertexData[5].Color2 = c2c;
            vertexData[5].Color3 = c3c;
            vertexData[5].Color4 = c2;

            EndJob(6);
        }

        /// <summary>
        /// The same quad as DrawImageRectangle, with texture and coordinates read from a
        /// SubImageBrush.
        /// </summary>
        private unsafe void DrawSubImageRectangle(SubImageBrush brush, Matrix location, Vector4 multiplyColor, Vector4 additiveColor, float x, float y, float width, float height, bool _bFlipX, bool _bFlipY)
        {
            if (brush.Texture == null)
                return;

            var c2 = ConvertColor(additiveColor);

            uint c1c, c2c, c3c;
            ConvertImageColor(multiplyColor, out c1c, out c2c, out c3c);

            var vertexData = BeginJob(6, brush.Texture, null);

            Vector3 wh = Vector3.Transform(new Vector3(x, y, 1), location);
			Vector3 wH = Vector3.Transform(new Vector3(x + width, y, 1), location);
			Vector3 Wh = Vector3.Transform(new Vector3(x, y + height, 1), location);
			Vector3 WH = Vector3.Transform(new Vector3(x + width, y + height, 1), location);

            float coordX1 = brush.CoordX;
            float coordY1 = brush.CoordY;
            float coordX2 = brush.CoordX + brush.CoordWidth;
            float coordY2 = brush.CoordY + brush.CoordHeight;

            if (_bFlipX)
            {
                float temp = coordX1;
                coordX1 = coordX2;
                coordX2 = temp;
            }

            if (_bFlipY)
            {
                float temp = coordY1;
                coordY1 = coordY2;
                coordY2 = temp;
            }

            vertexData[0].X = wh.X;
            vertexData[0].Y = wh.Y;
            vertexData[0].Z = wh.Z;
            vertexData[0].S = coordX1;
            vertexData[0].T = coordY1;
            vertexData[0].Color1 = c1c;
            vertexData[0].Color2 = c2c;
            vertexData[0].Color3 = c3c;
            vertexData[0].Color4 = c2;

            vertexData[1].X = wH.X;
            vertexData[1].Y = wH.Y;
            vertexData[1].Z = wH.Z;
            vertexData[1].S = coordX2;
            vertexData[1].T = coordY1;
            vertexData[1].Color1 = c1c;
            vertexData[1].Color2 = c2c;
            vertexData[1].Color3 = c3c;
            vertexData[1].Color4 = c2;

            vertexData[2].X = WH.X;
            vertexData[2].Y = WH.Y;
            vertexData[2].Z = WH.Z;
            vertexData[2].S = coordX2;
            vertexData[2].T = coordY2;
            vertexData[2].Color1 = c1c;
            vertexData[2].Color2 = c2c;
            vertexData[2].Color3 = c3c;
            vertexData[2].Color4 = c2;

            vertexData[3].X = wh.X;
            vertexData[3].Y = wh.Y;
            vertexData[3].Z = wh.Z;
            vertexData[3].S = coordX1;
            vertexData[3].T = coordY1;
            vertexData[3].Color1 = c1c;
            vertexData[3].Color2 = c2c;
            vertexData[3].Color3 = c3c;
            vertexData[3].Color4 = c2;

            vertexData[4].X = WH.X;
            vertexData[4].Y = WH.Y;
            vertexData[4].Z = WH.Z;
            vertexData[4].S = coordX2;
            vertexData[4].T = coordY2;
            vertexData[4].Color1 = c1c;
            vertexData[4].Color2 = c2c;
            vertexData[4].Color3 = c3c;
            vertexData[4].Color4 = c2;

            vertexData[5].X = Wh.X;
            vertexData[5].Y = Wh.Y;
            vertexData[5].Z = Wh.Z;
            vertexData[5].S = coordX1;
            vertexData[5].T = coordY2;
            vertexData[5].Color1 = c1c;
            vertexData[5].Color2 = c2c;
            vertexData[5].Color3 = c3c;
            vertexData[5].Color4 = c2;

            EndJob(6);
        }

        /// <summary>
        /// Colour brushes fill the whole rectangle with no border; image brushes draw the
        /// nine-slice bevel; other brush types draw nothing.
        /// </summary>
        public void DrawBevel(IBrush brush, Matrix location, Vector4 multiplyColor, Vector4 additiveColor, float x, float y, float width, float height, int top, int left, int right, int bottom, float? leftSize, float? rightSize, float? topSize, float? bottomSize)
        {
            var brush2 = (Brush)brush;
            switch (brush2.Type)
            {
                case BrushType.Color:
                    DrawColorRectangle((ColorBrush)brush2, location, x, y, width, height);
                    break;
                case BrushType.Image:
                    DrawImageBevel((ImageBrush)brush2, location, multiplyColor, additiveColor, x, y, width, height, top, left, right, bottom, leftSize, rightSize, topSize, bottomSize);
                    break;
            }
        }

        /// <summary>
        /// Draws a nine-slice: the top, left, right and bottom insets split the rectangle into
        /// corners, edges and centre, each textured from the matching part of the brush, so corners
        /// keep their size while edges and centre stretch. Each piece is two triangles, (k1, k2,
        /// k4) and (k4, k2, k3), with k1 top-left clockwise to k4 bottom-left.
        /// </summary>
        private unsafe void DrawImageBevel(ImageBrush brush, Matrix location, Vector4 multiplyColor, Vector4 additiveColor, float x, float y, float width, float height, int top, int left, int right, int bottom, float? leftSize, float? rightSize, float? topSize, float? bottomSize)
        {
            if (brush.Texture == null)
                return;

            ConvertColor(multiplyColor);

            // cnt counts quads to reserve; cnt2 is the write index into the reserved vertices.
            int cnt = 1;
            int cnt2 = 0;
            
            var coords = brush.Texture;
            // Texture insets come from the pixel values given, as fractions of the texture size,
            // before any size override: top 16 on a 64-pixel-tall texture gives tv 0.25.
            var tv = (float)top / (float)coords.Height;
            var bv = (float)bottom / (float)coords.Height;
            var lv = (float)left / (float)coords.Width;
            var rv = (float)right / (float)coords.Width;

            // Overrides change only the on-screen thickness of a border, not the texture slice it
            // shows.
            if (leftSize != null)
                left = (int)leftSize.Value;
            if (rightSize != null)
                right = (int)rightSize.Value;
            if (topSize != null)
                top = (int)topSize.Value;
            if (bottomSize != null)
                bottom = (int)bottomSize.Value;

            // Borders that would meet or overlap are scaled down together: width 30 with left and
            // right 20 gives ratio 0.75, so 15 and 15. A sum equal to the width gives ratio 1 and
            // no change.
            if (width <= left + right)
            {
                var newRatio = width / (left + right);
                left = (int)System.Math.Floor(left * newRatio);
                right = (int)System.Math.Floor(right * newRatio);
            }

            if (height <= top + bottom)
            {
                var newRatio = height / (top + bottom);
                top = (int)System.Math.Floor(top * newRatio);
                bottom = (int)System.Math.Floor(bottom * newRatio);
            }

            // cnt starts at 1 for the always-drawn centre and adds one per present piece, so all
            // insets positive gives 9 quads and 54 vertices. The pieces written below use the same
            // conditions, so the writes match the reservation.
            if (top > 0 && left > 0)
                cnt++;
            if (top > 0)
                cnt++;
            if (top > 0 && right > 0)
                cnt++;
            if (left > 0)
                cnt++;
            if (right > 0)
                cnt++;
            if (bottom > 0 && left > 0)
                cnt++;
            if (bottom > 0)
                cnt++;
            if (bottom > 0 && right > 0)
                cnt++;

            var c2 = ConvertColor(additiveColor);

            uint c1c, c2c, c3c;
            ConvertImageColor(multiplyColor, out c1c, out c2c, out c3c);

            var vertexData = BeginJob(cnt * 6, brush.Texture, null);

            #region Left Top
            // Top-left corner: the texture spans from (CoordX, CoordY) inward by lv and tv.
            if (top > 0 && left > 0)
            {
                var k1 = Vector3.Transform(new Vector3(x, y, 1), location);
                var k2 = Vector3.Transform(new Vector3(x + left, y, 1), location);
                var k3 = Vector3.Transform(new Vector3(x + left, y + top, 1), location);
                var k4 = Vector3.Transform(new Vector3(x, y + top, 1), location);

                var u = brush.CoordX;
                var v = brush.CoordY;
                var U = brush.CoordX + lv;
                var V = brush.CoordY;
                var W = brush.CoordX + lv;
                var X = brush.CoordY + tv;
                var O = brush.CoordX;
                var P = brush.CoordY + tv;

                vertexData[cnt2].X = k1.X;
                vertexData[cnt2].Y = k1.Y;
                vertexData[cnt2].Z = k1.Z;
                vertexData[cnt2].S = u;
                vertexData[cnt2].T = v;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;

                vertexData[cnt2].X = k2.X;
                vertexData[cnt2].Y = k2.Y;
                vertexData[cnt2].Z = k2.Z;
                vertexData[cnt2].S = U;
                vertexData[cnt2].T = V;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;

                vertexData[cnt2].X = k4.X;
                vertexData[cnt2].Y = k4.Y;
                vertexData[cnt2].Z = k4.Z;
                vertexData[cnt2].S = O;
                vertexData[cnt2].T = P;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;

                vertexData[cnt2].X = k4.X;
                vertexData[cnt2].Y = k4.Y;
                vertexData[cnt2].Z = k4.Z;
                vertexData[cnt2].S = O;
                vertexData[cnt2].T = P;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;

                vertexData[cnt2].X = k2.X;
                vertexData[cnt2].Y = k2.Y;
                vertexData[cnt2].Z = k2.Z;
                vertexData[cnt2].S = U;
                vertexData[cnt2].T = V;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;

                vertexData[cnt2].X = k3.X;
                vertexData[cnt2].Y = k3.Y;
                vertexData[cnt2].Z = k3.Z;
                vertexData[cnt2].S = W;
                vertexData[cnt2].T = X;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;
            }
            #endregion

            #region Top
            // Top edge: stretched horizontally between the two top corners.
            if (top > 0)
            {
                var k1 = Vector3.Transform(new Vector3(x + left, y, 1), location);
                var k2 = Vector3.Transform(new Vector3(x + width - right, y, 1), location);
                var k3 = Vector3.Transform(new Vector3(x + width - right, y + top, 1), location);
                var k4 = Vector3.Transform(new Vector3(x + left, y + top, 1), location);

                var U = brush.CoordX + lv;
                var V = brush.CoordY;
                var _U_ = brush.CoordX + brush.CoordWidth - rv;
                var _V_ = brush.CoordY;
                var W = brush.CoordX + brush.CoordWidth - rv;
                var X = brush.CoordY + tv;
                var O = brush.CoordX + lv;
                var P = brush.CoordY + tv;

                vertexData[cnt2].X = k1.X;
                vertexData[cnt2].Y = k1.Y;
                vertexData[cnt2].Z = k1.Z;
                vertexData[cnt2].S = U;
                vertexData[cnt2].T = V;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;

                vertexData[cnt2].X = k2.X;
                vertexData[cnt2].Y = k2.Y;
                vertexData[cnt2].Z = k2.Z;
                vertexData[cnt2].S = _U_;
                vertexData[cnt2].T = _V_;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;

                vertexData[cnt2].X = k4.X;
                vertexData[cnt2].Y = k4.Y;
                vertexData[cnt2].Z = k4.Z;
                vertexData[cnt2].S = O;
                vertexData[cnt2].T = P;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;

                vertexData[cnt2].X = k4.X;
                vertexData[cnt2].Y = k4.Y;
                vertexData[cnt2].Z = k4.Z;
                vertexData[cnt2].S = O;
                vertexData[cnt2].T = P;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;

                vertexData[cnt2].X = k2.X;
                vertexData[cnt2].Y = k2.Y;
                vertexData[cnt2].Z = k2.Z;
                vertexData[cnt2].S = _U_;
                vertexData[cnt2].T = _V_;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;

                vertexData[cnt2].X = k3.X;
                vertexData[cnt2].Y = k3.Y;
                vertexData[cnt2].Z = k3.Z;
                vertexData[cnt2].S = W;
                vertexData[cnt2].T = X;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;
            }
            #endregion

            #region Right Top

            // Top-right corner: the texture spans from the brush's right edge inward by rv.
            if (top > 0 && right > 0)
            {
                var k1 = Vector3.Transform(new Vector3(x + width - right, y, 1), location);
                var k2 = Vector3.Transform(new Vector3(x + width, y, 1), location);
                var k3 = Vector3.Transform(new Vector3(x + width, y + top, 1), location);
                var k4 = Vector3.Transform(new Vector3(x + width - right, y + top, 1), location);

                var U = brush.CoordX + brush.CoordWidth - rv;
                var V = brush.CoordY;
                var V2 = brush.CoordX + brush.CoordWidth;
                var V3 = brush.CoordY;
                var W = brush.CoordX + brush.CoordWidth;
                var X = brush.CoordY + tv;
                var O = brush.CoordX + brush.CoordWidth - rv;
                var P = brush.CoordY + tv;

                vertexData[cnt2].X = k1.X;
                vertexData[cnt2].Y = k1.Y;
                vertexData[cnt2].Z = k1.Z;
                vertexData[cnt2].S = U;
                vertexData[cnt2].T = V;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;

                vertexData[cnt2].X = k2.X;
                vertexData[cnt2].Y = k2.Y;
                vertexData[cnt2].Z = k2.Z;
                vertexData[cnt2].S = V2;
                vertexData[cnt2].T = V3;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;

                vertexData[cnt2].X = k4.X;
                vertexData[cnt2].Y = k4.Y;
                vertexData[cnt2].Z = k4.Z;
                vertexData[cnt2].S = O;
                vertexData[cnt2].T = P;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;

                vertexData[cnt2].X = k4.X;
                vertexData[cnt2].Y = k4.Y;
                vertexData[cnt2].Z = k4.Z;
                vertexData[cnt2].S = O;
                vertexData[cnt2].T = P;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;

                vertexData[cnt2].X = k2.X;
                vertexData[cnt2].Y = k2.Y;
                vertexData[cnt2].Z = k2.Z;
                vertexData[cnt2].S = V2;
                vertexData[cnt2].T = V3;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;

                vertexData[cnt2].X = k3.X;
                vertexData[cnt2].Y = k3.Y;
                vertexData[cnt2].Z = k3.Z;
                vertexData[cnt2].S = W;
                vertexData[cnt2].T = X;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;
            }
            #endregion

            #region Left
            // Left edge: stretched vertically between the top and bottom insets.
            if (left > 0)
            {
                var k1 = Vector3.Transform(new Vector3(x, y + top, 1), location);
                var k2 = Vector3.Transform(new Vector3(x + left, y + top, 1), location);
                var k3 = Vector3.Transform(new Vector3(x + left, y + height - bottom, 1), location);
                var k4 = Vector3.Transform(new Vector3(x, y + height - bottom, 1), location);

                var u1 = brush.CoordX;
                var v1 = brush.CoordY + tv;
                var U2 = brush.CoordX + lv;
                var V3 = brush.CoordY + tv;
                var U4 = brush.CoordX + lv;
                var V4 = brush.CoordY + brush.CoordHeight - bv;
                var O5 = brush.CoordX;
                var P = brush.CoordY + brush.CoordHeight - bv;

                vertexData[cnt2].X = k1.X;
                vertexData[cnt2].Y = k1.Y;
                vertexData[cnt2].Z = k1.Z;
                vertexData[cnt2].S = u1;
                vertexData[cnt2].T = v1;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;

                vertexData[cnt2].X = k2.X;
                vertexData[cnt2].Y = k2.Y;
                vertexData[cnt2].Z = k2.Z;
                vertexData[cnt2].S = U2;
                vertexData[cnt2].T = V3;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;

                vertexData[cnt2].X = k4.X;
                vertexData[cnt2].Y = k4.Y;
                vertexData[cnt2].Z = k4.Z;
                vertexData[cnt2].S = O5;
                vertexData[cnt2].T = P;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;

                vertexData[cnt2].X = k4.X;
                vertexData[cnt2].Y = k4.Y;
                vertexData[cnt2].Z = k4.Z;
                vertexData[cnt2].S = O5;
                vertexData[cnt2].T = P;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;

                vertexData[cnt2].X = k2.X;
                vertexData[cnt2].Y = k2.Y;
                vertexData[cnt2].Z = k2.Z;
                vertexData[cnt2].S = U2;
                vertexData[cnt2].T = V3;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;

                vertexData[cnt2].X = k3.X;
                vertexData[cnt2].Y = k3.Y;
                vertexData[cnt2].Z = k3.Z;
                vertexData[cnt2].S = U4;
                vertexData[cnt2].T = V4;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;
            }
            #endregion

            #region Right
            // Right edge: the mirror of the left edge, inset rv from the brush's right edge.
            if (right > 0)
            {
                var k1 = Vector3.Transform(new Vector3(x + width - right, y + top, 1), location);
                var k2 = Vector3.Transform(new Vector3(x + width, y + top, 1), location);
                var k3 = Vector3.Transform(new Vector3(x + width, y + height - bottom, 1), location);
                var k4 = Vector3.Transform(new Vector3(x + width - right, y + height - bottom, 1), location);

                var u1 = brush.CoordX + brush.CoordWidth - rv;
                var v1 = brush.CoordY + tv;
                var U2 = brush.CoordX + brush.CoordWidth;
                var V3 = brush.CoordY + tv;
                var U4 = brush.CoordX + brush.CoordWidth;
                var V4 = brush.CoordY + brush.CoordHeight - bv;
                var O5 = brush.CoordX + brush.CoordWidth - rv;
                var P = brush.CoordY + brush.CoordHeight - bv;

                vertexData[cnt2].X = k1.X;
                vertexData[cnt2].Y = k1.Y;
                vertexData[cnt2].Z = k1.Z;
                vertexData[cnt2].S = u1;
                vertexData[cnt2].T = v1;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;

                vertexData[cnt2].X = k2.X;
                vertexData[cnt2].Y = k2.Y;
                vertexData[cnt2].Z = k2.Z;
                vertexData[cnt2].S = U2;
                vertexData[cnt2].T = V3;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;

                vertexData[cnt2].X = k4.X;
                vertexData[cnt2].Y = k4.Y;
                vertexData[cnt2].Z = k4.Z;
                vertexData[cnt2].S = O5;
                vertexData[cnt2].T = P;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;

                vertexData[cnt2].X = k4.X;
                vertexData[cnt2].Y = k4.Y;
                vertexData[cnt2].Z = k4.Z;
                vertexData[cnt2].S = O5;
                vertexData[cnt2].T = P;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;

                vertexData[cnt2].X = k2.X;
                vertexData[cnt2].Y = k2.Y;
                vertexData[cnt2].Z = k2.Z;
                vertexData[cnt2].S = U2;
                vertexData[cnt2].T = V3;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;

                vertexData[cnt2].X = k3.X;
                vertexData[cnt2].Y = k3.Y;
                vertexData[cnt2].Z = k3.Z;
                vertexData[cnt2].S = U4;
                vertexData[cnt2].T = V4;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;
            }
            #endregion

            #region Left Bottom
            // Bottom-left corner: the texture spans from the brush's bottom edge upward by bv.
            if (bottom > 0 && left > 0)
            {
                var k1 = Vector3.Transform(new Vector3(x, y + height - bottom, 1), location);
                var k2 = Vector3.Transform(new Vector3(x + left, y + height - bottom, 1), location);
                var k3 = Vector3.Transform(new Vector3(x + left, y + height, 1), location);
                var k4 = Vector3.Transform(new Vector3(x, y + height, 1), location);

                var u1 = brush.CoordX;
                var v1 = brush.CoordY + brush.CoordHeight - bv;
                var U2 = brush.CoordX + lv;
                var V3 = brush.CoordY + brush.CoordHeight - bv;
                var U4 = brush.CoordX + lv;
                var V4 = brush.CoordY + brush.CoordHeight;
                var O5 = brush.CoordX;
                var P = brush.CoordY + brush.CoordHeight;

                vertexData[cnt2].X = k1.X;
                vertexData[cnt2].Y = k1.Y;
                vertexData[cnt2].Z = k1.Z;
                vertexData[cnt2].S = u1;
                vertexData[cnt2].T = v1;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;

                vertexData[cnt2].X = k2.X;
                vertexData[cnt2].Y = k2.Y;
                vertexData[cnt2].Z = k2.Z;
                vertexData[cnt2].S = U2;
                vertexData[cnt2].T = V3;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;

                vertexData[cnt2].X = k4.X;
                vertexData[cnt2].Y = k4.Y;
                vertexData[cnt2].Z = k4.Z;
                vertexData[cnt2].S = O5;
                vertexData[cnt2].T = P;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;
                
                vertexData[cnt2].X = k4.X;
                vertexData[cnt2].Y = k4.Y;
                vertexData[cnt2].Z = k4.Z;
                vertexData[cnt2].S = O5;
                vertexData[cnt2].T = P;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;

                vertexData[cnt2].X = k2.X;
                vertexData[cnt2].Y = k2.Y;
                vertexData[cnt2].Z = k2.Z;
                vertexData[cnt2].S = U2;
                vertexData[cnt2].T = V3;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;

                vertexData[cnt2].X = k3.X;
                vertexData[cnt2].Y = k3.Y;
                vertexData[cnt2].Z = k3.Z;
                vertexData[cnt2].S = U4;
                vertexData[cnt2].T = V4;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;
            }
            #endregion

            #region Bottom
            // Bottom edge: stretched horizontally between the two bottom corners.
            if (bottom > 0)
            {
                var k1 = Vector3.Transform(new Vector3(x + left, y + height - bottom, 1), location);
                var k2 = Vector3.Transform(new Vector3(x + width - right, y + height - bottom, 1), location);
                var k3 = Vector3.Transform(new Vector3(x + width - right, y + height, 1), location);
                var k4 = Vector3.Transform(new Vector3(x + left, y + height, 1), location);

                var u1 = brush.CoordX + lv;
                var v1 = brush.CoordY + brush.CoordHeight - bv;
                var U2 = brush.CoordX + brush.CoordWidth - rv;
                var V3 = brush.CoordY + brush.CoordHeight - bv;
                var U4 = brush.CoordX + brush.CoordWidth - rv;
                var V4 = brush.CoordY + brush.CoordHeight;
                var O5 = brush.CoordX + lv;
                var P = brush.CoordY + brush.CoordHeight;

                vertexData[cnt2].X = k1.X;
                vertexData[cnt2].Y = k1.Y;
                vertexData[cnt2].Z = k1.Z;
                vertexData[cnt2].S = u1;
                vertexData[cnt2].T = v1;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;

                vertexData[cnt2].X = k2.X;
                vertexData[cnt2].Y = k2.Y;
                vertexData[cnt2].Z = k2.Z;
                vertexData[cnt2].S = U2;
                vertexData[cnt2].T = V3;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;

                vertexData[cnt2].X = k4.X;
                vertexData[cnt2].Y = k4.Y;
                vertexData[cnt2].Z = k4.Z;
                vertexData[cnt2].S = O5;
                vertexData[cnt2].T = P;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;

                vertexData[cnt2].X = k4.X;
                vertexData[cnt2].Y = k4.Y;
                vertexData[cnt2].Z = k4.Z;
                vertexData[cnt2].S = O5;
                vertexData[cnt2].T = P;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;

                vertexData[cnt2].X = k2.X;
                vertexData[cnt2].Y = k2.Y;
                vertexData[cnt2].Z = k2.Z;
                vertexData[cnt2].S = U2;
                vertexData[cnt2].T = V3;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;

                vertexData[cnt2].X = k3.X;
                vertexData[cnt2].Y = k3.Y;
                vertexData[cnt2].Z = k3.Z;
                vertexData[cnt2].S = U4;
                vertexData[cnt2].T = V4;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;
            }
            #endregion

            #region Right Bottom
            // Bottom-right corner: the texture spans inward by rv and bv from the brush's
            // bottom-right corner.
            if (bottom > 0 && right > 0)
            {
                var k1 = Vector3.Transform(new Vector3(x + width - right, y + height - bottom, 1), location);
                var k2 = Vector3.Transform(new Vector3(x + width, y + height - bottom, 1), location);
                var k3 = Vector3.Transform(new Vector3(x + width, y + height, 1), location);
                var k4 = Vector3.Transform(new Vector3(x + width - right, y + height, 1), location);

                var u1 = brush.CoordX + brush.CoordWidth - rv;
                var v1 = brush.CoordY + brush.CoordHeight - bv;
                var U2 = brush.CoordX + brush.CoordWidth;
                var V3 = brush.CoordY + brush.CoordHeight - bv;
                var U4 = brush.CoordX + brush.CoordWidth;
                var V4 = brush.CoordY + brush.CoordHeight;
                var O5 = brush.CoordX + brush.CoordWidth - rv;
                var P = brush.CoordY + brush.CoordHeight;

                vertexData[cnt2].X = k1.X;
                vertexData[cnt2].Y = k1.Y;
                vertexData[cnt2].Z = k1.Z;
                vertexData[cnt2].S = u1;
                vertexData[cnt2].T = v1;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;

                vertexData[cnt2].X = k2.X;
                vertexData[cnt2].Y = k2.Y;
                vertexData[cnt2].Z = k2.Z;
                vertexData[cnt2].S = U2;
                vertexData[cnt2].T = V3;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;

                vertexData[cnt2].X = k4.X;
                vertexData[cnt2].Y = k4.Y;
                vertexData[cnt2].Z = k4.Z;
                vertexData[cnt2].S = O5;
                vertexData[cnt2].T = P;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;

                vertexData[cnt2].X = k4.X;
                vertexData[cnt2].Y = k4.Y;
                vertexData[cnt2].Z = k4.Z;
                vertexData[cnt2].S = O5;
                vertexData[cnt2].T = P;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;

                vertexData[cnt2].X = k2.X;
                vertexData[cnt2].Y = k2.Y;
                vertexData[cnt2].Z = k2.Z;
                vertexData[cnt2].S = U2;
                vertexData[cnt2].T = V3;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;

                vertexData[cnt2].X = k3.X;
                vertexData[cnt2].Y = k3.Y;
                vertexData[cnt2].Z = k3.Z;
                vertexData[cnt2].S = U4;
                vertexData[cnt2].T = V4;
                vertexData[cnt2].Color1 = c1c;
                vertexData[cnt2].Color2 = c2c;
                vertexData[cnt2].Color3 = c3c;
                vertexData[cnt2].Color4 = c2;
                cnt2++;
            }
            #endregion

            #region Center
            // The centre is always drawn over what the insets leave; with every inset zero it
            // covers the whole rectangle with the whole brush region.
            var aa1 = Vector3.Transform(new Vector3(x + left, y + top, 1), location);
            var aa2 = Vector3.Transform(new Vector3(x + width - right, y + top, 1), location);
            var aa3 = Vector3.Transform(new Vector3(x + width - right, y + height - bottom, 1), location);
            var aa4 = Vector3.Transform(new Vector3(x + left, y + height - bottom, 1), location);

            var g1 = brush.CoordX + lv;
            var h1 = brush.CoordY + tv;
            var a2 = brush.CoordX + brush.CoordWidth - rv;
            var b2 = brush.CoordY + tv;
            var s2 = brush.CoordX + brush.CoordWidth - rv;
            var d2 = brush.CoordY + brush.CoordHeight - bv;
            var e2 = brush.CoordX + lv;
            var f2 = brush.CoordY + brush.CoordHeight - bv;

            vertexData[cnt2].X = aa1.X;
            vertexData[cnt2].Y = aa1.Y;
            vertexData[cnt2].Z = aa1.Z;
            vertexData[cnt2].S = g1;
            vertexData[cnt2].T = h1;
            vertexData[cnt2].Color1 = c1c;
            vertexData[cnt2].Color2 = c2c;
            vertexData[cnt2].Color3 = c3c;
            vertexData[cnt2].Color4 = c2;
            cnt2++;
                    
            vertexData[cnt2].X = aa2.X;
            vertexData[cnt2].Y = aa2.Y;
            vertexData[cnt2].Z = aa2.Z;
            vertexData[cnt2].S = a2;
            vertexData[cnt2].T = b2;
            vertexData[cnt2].Color1 = c1c;
            vertexData[cnt2].Color2 = c2c;
            vertexData[cnt2].Color3 = c3c;
            vertexData[cnt2].Color4 = c2;
            cnt2++;
            
            vertexData[cnt2].X = aa4.X;
            vertexData[cnt2].Y = aa4.Y;
            vertexData[cnt2].Z = aa4.Z;
            vertexData[cnt2].S = e2;
            vertexData[cnt2].T = f2;
            vertexData[cnt2].Color1 = c1c;
            vertexData[cnt2].Color2 = c2c;
            vertexData[cnt2].Color3 = c3c;
            vertexData[cnt2].Color4 = c2;
            cnt2++;

            vertexData[cnt2].X = aa4.X;
            vertexData[cnt2].Y = aa4.Y;
            vertexData[cnt2].Z = aa4.Z;
            vertexData[cnt2].S = e2;
            vertexData[cnt2].T = f2;
            vertexData[cnt2].Color1 = c1c;
            vertexData[cnt2].Color2 = c2c;
            vertexData[cnt2].Color3 = c3c;
            vertexData[cnt2].Color4 = c2;
            cnt2++;
            
            vertexData[cnt2].X = aa2.X;
            vertexData[cnt2].Y = aa2.Y;
            vertexData[cnt2].Z = aa2.Z;
            vertexData[cnt2].S = a2;
            vertexData[cnt2].T = b2;
            vertexData[cnt2].Color1 = c1c;
            vertexData[cnt2].Color2 = c2c;
            vertexData[cnt2].Color3 = c3c;
            vertexData[cnt2].Color4 = c2;
            cnt2++;
                    
            vertexData[cnt2].X = aa3.X;
            vertexData[cnt2].Y = aa3.Y;
            vertexData[cnt2].Z = aa3.Z;
            vertexData[cnt2].S = s2;
            vertexData[cnt2].T = d2;
            vertexData[cnt2].Color1 = c1c;
            vertexData[cnt2].Color2 = c2c;
            vertexData[cnt2].Color3 = c3c;
            vertexData[cnt2].Color4 = c2;
            cnt2++;
            #endregion

            // Commits the same cnt * 6 vertices reserved above.
            EndJob(cnt * 6);
        }
    }
}
