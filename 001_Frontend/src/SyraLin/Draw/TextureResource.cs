/*
 * Manages one device texture, which is loaded from storage in the background, wrapped from an
 * existing texture, or generated as a one-pixel system color. Reload starts Storage.Manager.Load
 * with DataLoaded as its callback, and DataLoaded either queues a TextureJob on the resource
 * manager or retries with the manager's next format path. The job later runs with the device: it
 * parses the header, creates or resets the texture, uploads the mip levels, marks the resource
 * Loaded and calls the registered users. The state moves between Purged, Loading and Loaded, and
 * resource-set masks decide when a purged texture is reloaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;

using SyraLin.Storage;
using SyraLin.Display;

namespace SyraLin.Draw
{
    internal class TextureResource : IResource
    {
        /// <summary>
        /// Carries one loaded file's memory block to the point where the resource manager runs its
        /// update jobs, together with the number of top mip levels to drop.
        /// </summary>
        protected class TextureJob : ResourceManager.IResourceUpdateJob
        {
            IMemoryBlock m_Data;
            TextureResource m_Resource;
            int m_SkipMipmap;

            #region ResourceUpdateJob implementation

            public TextureJob(TextureResource resource, int skipMipmap, IMemoryBlock data)
            {
                m_Resource = resource;
                m_SkipMipmap = skipMipmap;
                m_Data = data;
            }

            /// <summary>
            /// If the resource is no longer Loading, for example because it was purged while its
            /// file was read, the data is discarded and a placeholder is created only if no texture
            /// object exists yet.
            /// </summary>
            public void Execute(IDevice device)
            {
                    if (m_Resource.m_State != DataState.Loading)
                    {
                            if (m_Resource.Texture == null)
                            {
                                m_Resource.CreatePlaceholder();
                            }
                            m_Data.Dispose();
                            return;
                    }

                // The using blocks dispose the memory block on every exit, including the early
                // returns below.
                using (m_Data)
                using (BinaryReader reader = new BinaryReader(m_Data.GetStream()))
                {
                    // The header is read in this order: type, version, format, width, height,
                    // depth, slices, a mip-drop count only when version is above 1, and then the
                    // mip count. Type and depth are read and ignored.
                    IntPtr baseAddress = m_Data.Pointer;

                    reader.ReadInt32(); // skip type

                    int version = reader.ReadInt32();

                    int format = reader.ReadInt32();
                    int width = reader.ReadInt32();
                    int height = reader.ReadInt32();
                    reader.ReadInt32(); // skip depth
                    int slices = reader.ReadInt32();

                    if (version > 1)
                    {
                        // The file's own drop count adds to the manager's, and Max keeps a
                        // negative sum at 0. Example: a manager value of 1 and a file value of -3
                        // give 0.
                        int mipmapDecrease = reader.ReadInt32();
                        m_SkipMipmap = System.Math.Max(0, m_SkipMipmap + mipmapDecrease);
                    }

                    int mipmaps = reader.ReadInt32();

                    long dataLength = reader.BaseStream.Length;
                    // After the header comes a table of three ints per mip level and slice (width,
                    // height, byte count), 12 bytes each. The header is rejected unless that whole
                    // table fits in the stream.
                    if (mipmaps < 1 || slices < 1 ||
                        reader.BaseStream.Position + (long)mipmaps * slices * 3 * 4 > dataLength)
                    {
                        return; // malformed header
                    }

                    // skip meta data
                    int metaDataLength = mipmaps * slices * 3 * 4;

                    // Dropping is clamped so at least one level remains. Example: 512x256 with 10
                    // levels and a skip of 2 leaves 8 levels at 128x64. A skip of 12 becomes 9,
                    // which leaves one level at 1x1, since 512>>9 is 1 and 256>>9 is 0, raised to
                    // 1.
                    if (mipmaps > 1 && m_SkipMipmap > 0)
                    {
                        if (m_SkipMipmap >= mipmaps)
                        {
                            m_SkipMipmap = mipmaps - 1;
                        }

                        mipmaps -= m_SkipMipmap;
                        width = System.Math.Max(1, width >> m_SkipMipmap);
                        height = System.Math.Max(1, height >> m_SkipMipmap);
                    }

                    Texture2DDescription desc = new Texture2DDescription();
                    desc.BindFlags = Bind.ShaderResource;
                    desc.Usage = Usage.Default;

                    desc.Width = width;
                    desc.Height = height;
                    desc.MipLevels = mipmaps;
                    desc.ArraySize = slices;

                    // Maps the file's format code to a device format; any code not listed here
                    // abandons the job.
                    switch (format)
                    {
                    case 1:
                        {
                            desc.Format = Format.R8G8B8_UNorm;
                        }
                        break;
                    case 2:
                        {
                            desc.Format = Format.R8G8B8A8_UNorm;
                        }
                        break;
                    case 0x10000004:
                        {
                            desc.Format = Format.PVR1_RGBA4;
                        }
                        break;
                    case 0x10000007:
                        {
                            desc.Format = Format.ETC1;
                        }
                        break;
                    case 0x10000011:
                        {
                            desc.Format = Format.ETC1_ALPHA;
                        }
                        break;
                    case 0x1000000B:
                        {
                            desc.Format = Format.DXT1;
                        }
                        break;
                    case 0x1000000D:
                        {
                            desc.Format = Format.DXT3;
                        }
                        break;
                    case 0x1000000F:
                        {
                            desc.Format = Format.DXT5;
                        }
                        break;
                    default:
                        {
                            return; // unknown format
                        }
                    }

                    // An existing texture object is reset in place rather than replaced, so anyone
                    // already holding it keeps the same object.
                    ITexture2D tex = (ITexture2D)m_Resource.m_Texture;
                    if (tex != null)
                    {
                        tex.Reset(desc);
                    }
                    else
                    {
                        tex = device.CreateTexture2D(desc);
                    }

                    // Pixel data begins right after the table, and mipmapLength is the running
                    // offset of the next level's bytes from the start of the block.
                    int mipmapLength = (int)reader.BaseStream.Position + metaDataLength;

                    if (tex != null)
                    {
                        // Table entries and data are matched to levels from the highest index down
                        // to 0. After levels are dropped, the entries and bytes left unread at the
                        // end are the ones beyond the kept levels.
                        for (int m = mipmaps - 1; m >= 0; --m)
                        {
                            for (int s = 0; s < slices; ++s)
                            {
                                reader.ReadInt32(); // skip width
                                reader.ReadInt32(); // skip height

                                int byteCount = reader.ReadInt32();
                                // Each byte count must be non-negative and stay inside the block;
                                // the sum is taken in long arithmetic, so a large count cannot
                                // wrap it.
                                if (byteCount < 0 || (long)mipmapLength + byteCount > dataLength)
                                {
                                    return; // mipmap data exceeds buffer
                                }
                                if (m > 0 && m_Resource.m_Manager.RecolorMipMaps)
                                {
                                }

                                // Uploads byteCount bytes straight from the block's memory, at the
                                // running offset, into level m.
                                device.DirectContext.UpdateResource(
                                    tex,
                                    m,
                                    byteCount,
                                    baseAddress + mipmapLength);
                                mipmapLength += byteCount;
                            }
                        }
                    }

                    m_Resource.m_Texture = tex;
                }

                // This point is reached only on success; the early returns skip it, leaving the
                // state at Loading.
                m_Resource.m_State = DataState.Loaded;
                m_Resource.UpdateAllUsers();

                m_Resource.FinishLoading();
            }

            #endregion
        }

        /// <summary>
        /// A path-based resource starts Purged with no texture; loading begins only through Reload.
        /// </summary>
        public TextureResource(string path, ResourceManager manager)
        {
            m_Manager = manager;
            m_Path = path;
        }

        /// <summary>
        /// Wraps an existing texture as already Loaded; with no path, Reset and Reload leave it
        /// untouched.
        /// </summary>
        public TextureResource(ITexture texture, ResourceManager manager)
        {
            m_Manager = manager;

            m_Texture = texture;
            m_State = DataState.Loaded;
        }

        public ITexture Texture
        {
            get { return m_Texture; }
        }

        /// <summary>
        /// A null callback is ignored. The callback is stored while no texture exists yet, and
        /// always in develop mode so later reloads call it again; if a texture already exists, it
        /// is also called at once. Example: outside develop mode, a user added after loading is
        /// called once and never stored.
        /// </summary>
        public void AddUser(ResourceManager.TextureResourceLoaded loaded, object context)
        {
            if (loaded == null)
            {
                return;
            }

            if (m_Texture == null || m_Manager.DevelopMode)
            {
                if (m_User == null)
                {
                    m_User = new List<ResourceUser>();
                }
                m_User.Add(new ResourceUser(loaded, context));
            }

            if (m_Texture != null)
            {
                loaded(this, context);
            }
        }

        /// <summary>
        /// Creates a texture with no description, so users still receive a non-null texture when
        /// the data was discarded; they are then notified.
        /// </summary>
        internal void CreatePlaceholder()
        {
            m_Texture = m_Manager.Device.CreateTexture2D();
            UpdateAllUsers();
            FinishLoading();
        }

        protected void UpdateAllUsers()
        {
            if (m_User != null)
            {
                foreach (ResourceUser user in m_User)
                {
                    user.Update(this);
                }
            }
        }

        /// <summary>
        /// Outside develop mode the callback list is dropped once a load ends, so stored callbacks
        /// serve only this load; develop mode keeps them for later reloads.
        /// </summary>
        private void FinishLoading()
        {
            if (!m_Manager.DevelopMode)
            {
                m_User = null;
            }
        }

        /// <summary>
        /// A null block means the current path was not found. The format counter advances and the
        /// manager supplies the next candidate path, which replaces m_Path so later reloads use it.
        /// When no candidate remains, an exception reports the path that failed last.
        /// </summary>
        protected void DataLoaded(string _sourcePath, IMemoryBlock data)
        {
            if (data != null)
            {
                // The manager's mip-skip setting is captured at the moment the job is queued.
                m_Manager.AddResourceUpdateJob(new TextureJob(this, m_Manager.SkipTextureMipmaps, data));
            }
            else
            {
                ++m_FormatSelection;
                string nextSourcePath = m_Manager.GetNextFormat(m_Path, m_FormatSelection);
                if (!string.IsNullOrEmpty(nextSourcePath))
                {
                    m_Path = nextSourcePath;
                    Storage.Manager.Load(m_Path, DataLoaded);
                }
                else
                {
                    throw new Exception(String.Format("Missing Textureresource: {0}", _sourcePath));
                }
            }
        }

        /// <summary>
        /// Paths are slash-separated and the first segment is compared case-insensitively. Only
        /// "color/&lt;value&gt;" with exactly two parts produces a texture; anything else leaves
        /// the resource unchanged.
        /// </summary>
        protected void GenerateSystemTexture(string path)
        {
            string[] parts = path.Split('/');
            if (parts.Length == 0)
            {
                return;
            }

            switch (parts[0].ToLower())
            {
            case "color":
                {
                    if (parts.Length == 2)
                    {
                        GenerateSystemColorTexture(parts[1]);
                    }
                }
                break;
            }
        }

        /// <summary>
        /// Builds a 1x1 RGBA8 texture from a color string that ColorConverter parses with the
        /// invariant culture. The resource is marked Loaded at once, without any job.
        /// </summary>
        protected void GenerateSystemColorTexture(string color)
        {
            if (string.IsNullOrEmpty(color))
            {
                return;
            }

            var colorConverter = new ColorConverter();
            Color c = (Color)colorConverter.ConvertFromInvariantString(color);

            byte[] data = new byte[] { c.R, c.G, c.B, c.A };

            Texture2DDescription desc = new Texture2DDescription();
            desc.BindFlags = Bind.ShaderResource;
            desc.Height = 1;
            desc.Width = 1;
            desc.ArraySize = 1;
            desc.MipLevels = 1;
            desc.Usage = Usage.Default;
            desc.Format = Format.R8G8B8A8_UNorm;

            IDevice device = m_Manager.Device;
            ITexture2D texture = device.CreateTexture2D(desc);
            device.DirectContext.UpdateResource(texture, 0, 4, data, 0);

            m_Texture = texture;
            m_State = DataState.Loaded;
        }

        /// <summary>
        /// Paths starting with '@' denote generated textures, which are kept; only file-backed ones
        /// are purged.
        /// </summary>
        internal void Reset()
        {
            if (!string.IsNullOrEmpty(m_Path) && m_Path[0] != '@')
            {
                Purge();
            }
        }

        internal void Reload()
        {
            if (!string.IsNullOrEmpty(m_Path))
            {
                if (m_Path[0] != '@')
                {
                    m_State = DataState.Loading;
                    Storage.Manager.Load(m_Path, DataLoaded);
                }
                else if (m_Path.StartsWith("@System:"))
                {
                    // Substring(8) strips the eight-character "@System:" prefix, so
                    // "@System:color/red" becomes "color/red". Other '@' paths are not reloaded.
                    GenerateSystemTexture(m_Path.Substring(8));
                }
            }
        }

        /// <summary>
        /// Unlike a finished load, this keeps the callback list.
        /// </summary>
        internal void SetTexture(ITexture texture)
        {
            m_Texture = texture;
            m_State = DataState.Loaded;
            UpdateAllUsers();
        }

        #region IResource implementation

        private enum DataState
        {
            Purged = 0,
            Loading,
            Loaded,
        }

        public ulong ResourceSets
        {
            get { return m_ResourceSets; }
        }

        /// <summary>
        /// Sets are OR-ed in, and a purged texture reloads once at least one of its sets lies
        /// outside the manager's purged mask. Example: sets 0b0110 with purged mask 0b0010 give
        /// 0b0010, which differs from the sets, so it reloads; with purged mask 0b0110 the result
        /// equals the sets and it stays purged.
        /// </summary>
        public void AddResourceSets(ulong mask)
        {
            m_ResourceSets |= mask;
            if (m_State == DataState.Purged && (m_ResourceSets & m_Manager.PurgedResourceSetsMask) != m_ResourceSets)
            {
                Reload();
            }
        }

        public bool IsReady
        {
            get { return m_State == DataState.Loaded; }
        }

        public bool IsPurged
        {
            get { return m_State == DataState.Purged; }
        }

        /// <summary>
        /// Only marks the state and purges the texture object; the object is kept so a later load
        /// can reset it in place.
        /// </summary>
        public void Purge()
        {
            m_State = DataState.Purged;
            if (m_Texture != null)
            {
                m_Texture.Purge();
            }
        }

        /// <summary>
        /// Frees the device texture; users still holding it must not draw with it any more.
        /// </summary>
        public void Dispose()
        {
            m_State = DataState.Purged;
            if (m_Texture != null)
            {
                m_Texture.Dispose();
                // Cleared so the next load creates a new texture instead of resetting the disposed
                // one.
                m_Texture = null;
            }
        }

        #endregion

        protected ResourceManager m_Manager;
        protected ITexture m_Texture = null;
        protected string m_Path;
        /// <summary>
        /// Number of fallback formats already tried for this path; 0 means the original path.
        /// </summary>
        protected int m_FormatSelection = 0;
        /// <summary>
        /// Pairs a user's callback with the context object passed back to it.
        /// </summary>
        protected struct ResourceUser
        {
            private ResourceManager.TextureResourceLoaded m_Loaded;
            private object m_Context;

            public ResourceUser(ResourceManager.TextureResourceLoaded loaded, object context)
            {
                m_Loaded = loaded;
                m_Context = context;
            }

            public void Update(TextureResource texture)
            {
                m_Loaded(texture, m_Context);
            }
        }
        protected List<ResourceUser> m_User;
        protected ulong m_ResourceSets;
        DataState m_State = DataState.Purged;
    }
}
