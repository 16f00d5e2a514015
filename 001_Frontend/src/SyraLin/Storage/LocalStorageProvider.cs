/*
 * Reads files under a base directory. LoadData follows the same queue-and-share pattern as the
 * HTTP provider, but it runs one read at a time on a pool thread and never retries. OpenMemoryView
 * and Load work synchronously on the caller's thread. GetFreeSpace reports free bytes on Android
 * through StatFs.
 */
using System.Collections.Generic;
using System.Threading;
using System.IO;

namespace SyraLin.Storage
{
    public class LocalStorageProvider: IDataProvider
    {
        /// <summary>
        /// Made absolute once in the constructor, so a relative base path is resolved against the
        /// current directory at that moment.
        /// </summary>
        protected string m_BasePath;

        protected List<LoadRequest> m_Queue = new List<LoadRequest>();
        protected List<LoadRequest> m_ActiveTransfers = new List<LoadRequest>();

        /// <summary>
        /// One read at a time, so queued files load in request order.
        /// </summary>
        protected int m_MaxOnFly = 1;

        protected class LoadRequest
        {
            protected string m_Path;
            protected List<DataLoaded> m_RequesterList = new List<DataLoaded>();

            public LoadRequest(string path)
            {
                m_Path = path;
            }

            public string Path
            {
                get { return m_Path; }
            }

            public void AddRequester(DataLoaded loaded)
            {
                m_RequesterList.Add(loaded);
            }


            public void Dispatch(byte[] data)
            {
                foreach (DataLoaded dl in m_RequesterList)
                {
                    dl(Path, data);
                }
            }
        }

        public LocalStorageProvider(string basePath)
        {
            m_BasePath = System.IO.Path.GetFullPath(basePath);
        }

        public bool LoadData(string path, DataLoaded loaded)
        {
            if (string.IsNullOrEmpty(path) || loaded == null)
                return false;

            // Path.Combine returns path unchanged when it is rooted, so "/tmp/x" ignores the base
            // directory. The combined string is the key that requests share on.
            string fullPath = Path.Combine(m_BasePath, path);
            lock (this)
            {
                // if download in progress - attach requester
                for (int i = 0; i < m_ActiveTransfers.Count; i++)
                {
                    if (m_ActiveTransfers[i].Path == fullPath)
                    {
                        m_ActiveTransfers[i].AddRequester(loaded);
                        return true;
                    }
                }

                // if download scheduled - attach requester
                for (int i = 0; i < m_Queue.Count; i++)
                {
                    if (m_Queue[i].Path == fullPath)
                    {
                        m_Queue[i].AddRequester(loaded);
                        return true;
                    }
                }

                // create new request
                LoadRequest req = new LoadRequest(fullPath);
                req.AddRequester(loaded);
                m_Queue.Add(req);
            }

            CheckQueue();
            return true;
        }

        void CheckQueue()
        {
            lock (this)
            {
                if (m_ActiveTransfers.Count >= m_MaxOnFly)
                    return;

                if (m_Queue.Count == 0)
                    return;

                var job = m_Queue[0];
                m_Queue.RemoveAt(0);
                m_ActiveTransfers.Add(job);
                ThreadPool.UnsafeQueueUserWorkItem(Load, job);
            }
        }

        /// <summary>
        /// A missing file or any read exception yields null for every requester, with no retry.
        /// Only one Read call is made, and if it returns fewer bytes the array is shrunk: a
        /// 5000-byte file read as 4096 gives a 4096-byte array.
        /// </summary>
        void Load(object job)
        {
            LoadRequest loadJob = (LoadRequest)job;

            byte[] resultData = null;
            if (File.Exists(loadJob.Path))
            {
                try
                {
                    using (var fs = new FileStream(loadJob.Path, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                    {
                        var length = fs.Length;
                        resultData = new byte[length];
                        var actual = fs.Read(resultData, 0, (int)length);

                        if (actual != length)
                            System.Array.Resize<byte>(ref resultData, actual);
                    }
                }
                catch (System.Exception)
                {
                    resultData = null;
                }
            }

            lock (this)
            {
                m_ActiveTransfers.Remove(loadJob);
            }
            // Called before Dispatch, so the next queued file starts while callbacks run on this
            // pool thread.
            CheckQueue();

            loadJob.Dispatch(resultData);
        }

        /// <summary>
        /// Always null, so Manager.GetUri gives null for a drive served by this provider.
        /// </summary>
        public string GetUri(string path)
        {
            return null;
        }

        /// <summary>
        /// Returns false for a missing file, which leaves Manager to report null. Otherwise it maps
        /// the file and calls back with the path as passed in, without the base directory. The
        /// receiver owns the view until CloseView, and mapping errors throw to the caller.
        /// </summary>
        public bool OpenMemoryView(string path, MemoryViewOpened opened, bool readOnly = true)
        {
            if (string.IsNullOrEmpty(path) || opened == null)
                return false;

            string fullPath = Path.Combine(m_BasePath, path);
            if (!File.Exists(fullPath))
                return false;

            LocalStorageMemoryView view = new LocalStorageMemoryView(fullPath, readOnly);

            opened(path, view);
            return true;
        }

        /// <summary>
        /// Copies the file into a native MemoryBlock of the file's size and calls back with the
        /// base-joined path. It returns true even for a missing file, after calling back with null.
        /// </summary>
        public bool Load(string path, MemoryBlockLoaded loaded)
        {
            if (string.IsNullOrEmpty(path) || loaded == null)
                return false;

            string fullPath = Path.Combine(m_BasePath, path);
            MemoryBlock mb = null;
            if (File.Exists(fullPath))
            {
                // FileShare.Read lets other readers keep the file open meanwhile.
                using (var fs = new FileStream(fullPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, FileShare.Read))
                {
                    mb = new MemoryBlock((int)fs.Length);
                    mb.CopyFrom(fs);
                }

                loaded(fullPath, mb);
            }
            else
            {
                loaded(fullPath, null);
            }
            return true;
        }

        /// <summary>
        /// Returns free bytes on the volume holding path, or -1 if StatFs fails. Below API 18,
        /// block count and block size are each cast to long before multiplying, so 1,000,000 blocks
        /// of 4096 bytes give 4,096,000,000 without int overflow.
        /// </summary>
        public static System.Int64 GetFreeSpace(string path)
        {
            try
            {
                global::Android.OS.StatFs sf = new Android.OS.StatFs(path);
                if (global::Android.OS.Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.JellyBeanMr2)
                {
#pragma warning disable 0618
                    return (long)sf.AvailableBlocks * (long)sf.BlockSize;
#pragma warning restore 0618
                }
                else
                {
                    return sf.AvailableBytes;
                }
            }
            catch (System.Exception)
            {
                return -1;
            }
        }
    }

}
