/*
 * Caches UI textures by path and loads them from image files in two stages. Load registers a
 * callback per path and, on the first request, asks Manager for the bytes; arriving data is queued
 * as a LoadJob under the m_Jobs lock, which also guards m_Entries inside Load. ExecuteJobs later
 * drains the queue with a device. Each job parses the file header, uploads one mip level into the
 * path's reusable UITexture from GetTexture, then calls every registered callback. Around a device
 * reset, BeforeDeviceReset purges the textures and AfterDeviceReset requests their files again,
 * queuing jobs with no entry so the callbacks are not repeated.
 */
using SyraLin.Application;
using SyraLin.Display;
using SyraLin.Storage;
using System.Collections.Generic;
using System.IO;

namespace SyraLin.UI
{
    class ImageCache
    {
        /// <summary>
        /// One entry per requested path, holding the loaded texture, its rectangle and every
        /// callback ever registered for that path.
        /// </summary>
        private Dictionary<string, Entry> m_Entries = new Dictionary<string, Entry>();
        /// <summary>
        /// One UITexture per path, kept across reloads and device resets; jobs reuse it rather than
        /// create a new one.
        /// </summary>
        private Dictionary<string, UITexture> m_Textures = new Dictionary<string, UITexture>();
        private Queue<LoadJob> m_Jobs = new Queue<LoadJob>();

        /// <summary>
        /// Registers loaded for path. For a known path it calls back at once if the texture is
        /// ready, and the callback stays registered so later updates reach it too. A new path gets
        /// an entry and a file request. If the data comes back null, no job is queued and the
        /// callbacks never run.
        /// </summary>
        public void Load(string path, ImageLoaded loaded)
        {
            Entry entry;
            lock (m_Jobs)
            {
                if (m_Entries.TryGetValue(path, out entry))
                {
                    entry.User.Add(loaded);

                    if (entry.Texture != null)
                        loaded(entry.Texture, entry.X, entry.Y, entry.Width, entry.Height);

                    return;
                }

                entry = new Entry();
                entry.User.Add(loaded);
                m_Entries.Add(path, entry);
            }

            Manager.Load(path, (sourcePath, data) => 
            {
                if (data != null)
                {
                    lock (m_Jobs)
                    {
                        var job = new LoadJob(path, entry, data);
                        m_Jobs.Enqueue(job);
                    }
                }
            });
        }

        /// <summary>
        /// Stores an already created texture for path and notifies every registered callback,
        /// creating the entry if none exists. Unlike Load, it takes no lock.
        /// </summary>
        internal void Add(string path, UITexture texture, float x, float y, float width, float height)
        {
            Entry entry;
            if (!m_Entries.TryGetValue(path, out entry))
            {
                entry = new Entry();
                m_Entries.Add(path, entry);
            }

            entry.Texture = texture;
            entry.X = x;
            entry.Y = y;
            entry.Width = width;
            entry.Height = height;

            entry.UpdateAllUsers();
        }

        private class Entry
        {
            public UITexture Texture;
            public float X;
            public float Y;
            public float Width;
            public float Height;

            public List<ImageLoaded> User = new List<ImageLoaded>();

            public void UpdateAllUsers()
            {
                foreach (var user in User)
                    user(Texture, X, Y, Width, Height);
            }
        }

        /// <summary>
        /// Holds the file bytes for one path until ExecuteJobs runs the job. m_Entry is null for
        /// reloads queued after a device reset.
        /// </summary>
        private class LoadJob
        {
            private string m_Path;
            private Entry m_Entry;
            private IMemoryBlock m_Data;

            public LoadJob(string path, Entry entry, IMemoryBlock data)
            {
                m_Path = path;
                m_Entry = entry;
                m_Data = data;
            }

            /// <summary>
            /// Parses the container header, picks one mip level and uploads only that level. It
            /// returns early, without notifying users, on a bad header or unknown format.
            /// </summary>
            public void Execute(ImageCache cache, IDevice device)
            {
                // The texture object is fetched before parsing, so the path gets its UITexture
                // even if the file is then rejected.
                UITexture texture = cache.GetTexture(m_Path);

                using (m_Data)
                using (BinaryReader br = new BinaryReader(m_Data.GetStream()))
                {
                    var dataPtr = m_Data.Pointer;

                    int tag = br.ReadInt32();
                    int version = br.ReadInt32();
                    int pixelFormat = br.ReadInt32();
                    int firstWidth = br.ReadInt32();
                    int firstHeight = br.ReadInt32();
                    int firstDepth = br.ReadInt32();
                    int arraySize = br.ReadInt32();
                    // Files with a version above 1 carry an extra per-file mip skip count before
                    // the mip count.
                    int skipMm = version > 1 ? br.ReadInt32() : 0;
                    int mipmapCount = br.ReadInt32();

                    long dataLength = br.BaseStream.Length;
                    // Rejects negative counts and files too short to hold all the 12-byte level
                    // descriptors. The product is widened to long so that large counts cannot
                    // overflow the check.
                    if (mipmapCount < 0 || arraySize < 0 ||
                        br.BaseStream.Position + (long)mipmapCount * arraySize * 12 > dataLength)
                        return;

                    int width = firstWidth;
                    int height = firstHeight;

                    int maxSize = device.Caps.MaxTextureSize;

                    int resultMipMapLevel = 0;
                    // The cache-wide skip and the file's own skip are added together and clamped
                    // at zero.
                    int skipMipMaps = System.Math.Max(0, cache.SkipMipMaps + skipMm);

                    // A single-level file cannot be skipped, and no level past the last one stored
                    // is chosen.
                    if (mipmapCount == 1)
                        skipMipMaps = 0;

                    //Downscale as much as we can
                    while (resultMipMapLevel < mipmapCount - 1 && (skipMipMaps > 0 || (width > maxSize || height > maxSize)))
                    {
                        // Skips and the size limit overlap rather than add up. A 4096x4096 file
                        // with a limit of 2048 and one skip stops at level 1, 2048x2048. With a
                        // limit of 1024 and no skip it stops at level 2, 1024x1024.
                        width >>= 1;
                        height >>= 1;
                        resultMipMapLevel++;
                        skipMipMaps--;
                    }

                    Texture2DDescription description = new Texture2DDescription();
                    description.BindFlags = Bind.ShaderResource;
                    description.Usage = Usage.Default;

                    description.Width = width;
                    description.Height = height;
                    // Only the chosen level is uploaded, so the texture is described with a single
                    // mip level.
                    description.MipLevels = 1;
                    description.ArraySize = arraySize;

                    bool separatedAlpa = false;
                    switch (pixelFormat)
                    {
                        case 1:
                            description.Format = Format.R8G8B8_UNorm;
                            break;
                        case 2:
                            description.Format = Format.R8G8B8A8_UNorm;
                            break;
                        case 0x10000004:
                            description.Format = Format.PVR1_RGBA4;
                            break;
                        case 0x1000000B:
                            description.Format = Format.DXT1;
                            break;
                        case 0x1000000D:
                            description.Format = Format.DXT3;
                            break;
                        case 0x1000000F:
                            description.Format = Format.DXT5;
                            break;
                        case 0x10000007:
                            description.Format = Format.ETC1;
                            break;
                        case 0x10000010:
                            description.Format = Format.ETC1;
                            // This format keeps alpha in a second block of the same format, which
                            // is uploaded into AlphaTexture below.
                            separatedAlpa = true;
                            break;
                        default:
                            return;
                    }

                    // A texture left from an earlier load is reset to the new description rather
                    // than replaced.
                    if (texture.Texture == null)
                        texture.SetTexture(device.CreateTexture2D(description));
                    else
                        ((ITexture2D)texture.Texture).Reset(description);

                    // Mip data starts after mipmapCount*arraySize*12 bytes of descriptors (width,
                    // height, size). The descriptors are walked from the last level down to 0.
                    int bufferOffset = (int)br.BaseStream.Position + mipmapCount * arraySize * 12;
                    int baseOffset = bufferOffset;

                    if (texture.Texture != null)
                    {
                        int colorDataOffset = 0;
                        int colorDataSize = 0;

                        // Data blocks follow in the same order as the descriptors, so bufferOffset
                        // advances past every block. Only the block at resultMipMapLevel is
                        // uploaded, into subresource 0 of the single-level texture.
                        for (int i = mipmapCount - 1; i >= 0; i--)
                        {
                            for (int j = 0; j < arraySize; j++)
                            {
                                int mipWidth = br.ReadInt32();
                                int mipHeight = br.ReadInt32();
                                int mipSize = br.ReadInt32();

                                // A negative or overrunning size ends the job before any data
                                // beyond the file is used.
                                if (mipSize < 0 || (long)bufferOffset + mipSize > dataLength)
                                    return;

                                if (i == resultMipMapLevel)
                                {
                                    device.DirectContext.UpdateResource((IResource)texture.Texture, 0, mipSize, dataPtr + bufferOffset);
                                    // The chosen block's offset is recorded relative to the start
                                    // of the color data, so the matching alpha block can be found.
                                    colorDataOffset = bufferOffset - baseOffset;
                                    colorDataSize = mipSize;
                                }
                                bufferOffset += mipSize;
                            }
                        }

                        if (separatedAlpa)
                        {
                            if (texture.AlphaTexture == null)
                                texture.SetAlphaTexture(device.CreateTexture2D(description));
                            else
                                ((ITexture2D)texture.AlphaTexture).Reset(description);

                            // The alpha data follows all the color data with the same layout, so
                            // its block sits at the same relative offset. Color data ending at
                            // 5000 with the chosen level at 300 puts the alpha block at 5300.
                            if ((long)bufferOffset + colorDataOffset + colorDataSize > dataLength)
                                return;

                            bufferOffset += colorDataOffset;
                            device.DirectContext.UpdateResource((IResource)texture.AlphaTexture, 0, colorDataSize, dataPtr + bufferOffset);   
                        }
                    }

                    // The size recorded is the file's top level, not the uploaded level, so
                    // skipped levels do not change the reported size.
                    texture.SetSize(firstWidth, firstHeight);
                }

                // Reload jobs carry no entry, so callbacks run only on the first load. The
                // rectangle always covers the whole texture.
                if (m_Entry != null)
                {
                    m_Entry.Texture = texture;
                    m_Entry.X = 0;
                    m_Entry.Y = 0;
                    m_Entry.Width = 1;
                    m_Entry.Height = 1;

                    m_Entry.UpdateAllUsers();
                }
            }
        }

        /// <summary>
        /// Extra mip levels to drop on every load, on top of each file's own skip; it is set
        /// through SkipMipMaps.
        /// </summary>
        int m_SkipMipmaps = 0;

        /// <summary>
        /// Runs every queued job, including jobs queued while it is running. Each job is taken
        /// under the lock and executed outside it, so loads can keep enqueuing. Textures are
        /// created and updated on the calling thread with the given device.
        /// </summary>
        public void ExecuteJobs(IDevice device)
        {
            while (true)
            {
                LoadJob job = null;
                lock (m_Jobs)
                {
                    if (m_Jobs.Count > 0)
                        job = m_Jobs.Dequeue();
                }

                if (job == null)
                    return;

                job.Execute(this, device);
            }
        }

        /// <summary>
        /// Purges every cached texture. The UITexture objects stay in m_Textures so that
        /// AfterDeviceReset can reload them.
        /// </summary>
        internal void BeforeDeviceReset()
        {
            foreach (var texture in m_Textures.Values)
            {
                texture.Purge();
            }
        }

        public int SkipMipMaps { get { return m_SkipMipmaps; } set { m_SkipMipmaps = value; } }

        internal void AfterDeviceReset()
        {
            // Requests every known path again and queues a job for each one whose data comes back,
            // reusing the existing UITexture objects.
            foreach (var tex in m_Textures)
                Manager.Load(tex.Key, (sourcePath, data) =>
                {
                    if (data != null)
                    {
                        lock (m_Jobs)
                        {
                            m_Jobs.Enqueue(new LoadJob(tex.Key, null, data));
                        }
                    }
                });
        }

        /// <summary>
        /// Fraction of known textures whose Valid flag is set: 3 of 4 gives 0.75. With no textures
        /// known it reports 1.
        /// </summary>
        internal float GetLoadProgress()
        {
            int loaded = 0;
            foreach (var tex in m_Textures.Values)
            {
                if (tex.Valid)
                    loaded++;
            }

            if (m_Textures.Count == 0)
                return 1.0f;

            return loaded / 1.0f / m_Textures.Count;
        }

        /// <summary>
        /// Creates an empty placeholder the first time a path is used, so Execute and
        /// GetLoadProgress always work on the same object for that path.
        /// </summary>
        internal UITexture GetTexture(string path)
        {
            UITexture texture;
            if (!m_Textures.TryGetValue(path, out texture))
            {
                texture = new UITexture(null, null, 0, 0);
                m_Textures.Add(path, texture);
            }

            return texture;
        }
    }
}
