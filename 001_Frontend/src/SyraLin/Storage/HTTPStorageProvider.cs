/*
 * Downloads files over HTTP on thread-pool threads and hands each result to every callback that
 * asked for the same URI. LoadData and Load turn a path into a URI. They attach the callback to a
 * matching LoadRequest that is active or queued, or else queue a new one, and then call
 * CheckQueue. CheckQueue moves the oldest queued request into m_ActiveTransfers and passes it to
 * Download, which fetches the body, requeues the request on failure and calls CheckQueue again
 * before dispatching. Both lists are shared by callers and pool threads and are only touched under
 * lock(this).
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO.Compression;
using System.Threading;
using System.IO;
using System.Collections.Concurrent;

namespace SyraLin.Storage
{
    public class HTTPStorageProvider: IDataProvider
    {
        protected string m_Host;

        /// <summary>
        /// Requests not yet started, oldest first. CheckQueue takes index 0, and failed jobs are
        /// appended to the end.
        /// </summary>
        protected List<LoadRequest> m_Queue = new List<LoadRequest>();
        /// <summary>
        /// Requests handed to the thread pool, including failed ones sleeping before their retry. A
        /// request is in at most one of the two lists at a time.
        /// </summary>
        protected List<LoadRequest> m_ActiveTransfers = new List<LoadRequest>();

        /// <summary>
        /// Cap on m_ActiveTransfers. A job sleeping before a retry still counts, so fewer downloads
        /// actually run during backoff.
        /// </summary>
        protected int m_MaxOnFly = 4;

        /// <summary>
        /// A failed download is tried again after m_RetryDelay ms, the wait doubling with each
        /// further failure, up to m_MaxAttempts tries in all.
        /// </summary>
        protected int m_MaxAttempts = 5;
        protected int m_RetryDelay = 1000;

        protected class LoadRequest
        {
            protected string m_Path;
            protected List<DataLoaded> m_RequesterList = new List<DataLoaded>();
            protected List<MemoryBlockLoaded> m_MemRequesterList = new List<MemoryBlockLoaded>();
            protected int m_iFailures;


            public LoadRequest(string path)
            {
                m_Path = path;
            }

            public string Path
            {
                get { return m_Path; }
            }

            public int Failures
            {
                get { return m_iFailures; }
                set { m_iFailures = value; }
            }

            public void AddRequester(DataLoaded loaded)
            {
                m_RequesterList.Add(loaded);
            }

            public void AddRequester(MemoryBlockLoaded loaded)
            {
                m_MemRequesterList.Add(loaded);
            }

            /// <summary>
            /// Byte-array callbacks run first. Then each MemoryBlock callback gets its own new
            /// MemoryBlock over the same array, each pinning it separately, or null when data is
            /// null. This runs on the download's pool thread, outside the lock.
            /// </summary>
            public void Dispatch(byte[] data)
            {
                foreach (DataLoaded dl in m_RequesterList)
                {
                    dl(Path, data);
                }
                if (m_MemRequesterList.Count > 0)
                {
                    foreach (MemoryBlockLoaded dl in m_MemRequesterList)
                    {
                        MemoryBlock mb = null;
                        if (data != null)
                        {
                            mb = new MemoryBlock(data);
                        }
                        dl(Path, mb);
                    }
                }
            }
        }

        public HTTPStorageProvider(string host)
        {
            m_Host = host;
            // Process-wide setting that raises the per-host connection limit for service points
            // created afterwards, not just for this provider's requests.
            System.Net.ServicePointManager.DefaultConnectionLimit = 10;
        }

        /// <summary>
        /// Returns false only for an empty path or a null callback. True means the callback is
        /// registered and will run later on a pool thread, with null data for a 404 or after the
        /// last failed attempt.
        /// </summary>
        public bool LoadData(string path, DataLoaded loaded)
        {
            if (String.IsNullOrEmpty(path) || loaded == null)
                return false;

            string uri = GetUri(path);
            lock (this)
            {
                // if download in progress - attach requester
                for (int i = 0; i < m_ActiveTransfers.Count; i++)
                {
                    if (m_ActiveTransfers[i].Path == uri)
                    {
                        m_ActiveTransfers[i].AddRequester(loaded);
                        return true;
                    }
                }

                // if download scheduled - attach requester
                for (int i = 0; i < m_Queue.Count; i++)
                {
                    if (m_Queue[i].Path == uri)
                    {
                        m_Queue[i].AddRequester(loaded);
                        return true;
                    }
                }

                // create new request
                LoadRequest req = new LoadRequest(uri);
                req.AddRequester(loaded);
                m_Queue.Add(req);
            }

            CheckQueue();
            return true;
        }

        /// <summary>
        /// Starts at most one job per call, so each LoadData or Load call and each finished
        /// Download refills one slot. Example: six requests on an idle provider start four
        /// downloads, and the other two wait until two of those finish.
        /// </summary>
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
                ThreadPool.UnsafeQueueUserWorkItem(Download, job);
            }
        }

        /// <summary>
        /// Ends in one of three ways. It dispatches bytes (a 200 with a full body), or dispatches
        /// null with no retry (a 404, a non-200 status that doesn't throw, or the last allowed
        /// failure), or requeues the job for another attempt.
        /// </summary>
        void Download(object job)
        {
            LoadRequest loadJob = (LoadRequest)job;

            byte[] resultData = null;
            bool failed = false;

            try
            {
                int BLOCKSIZE = 8 * 1024;

                System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.HttpWebRequest.Create(loadJob.Path);
                request.Timeout = 10000;
                request.ReadWriteTimeout = 10000;
                request.KeepAlive = true;
                request.CachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.NoCacheNoStore);
                // The stream read below yields decompressed bytes. That is why the length check
                // after the loop only applies when ContentEncoding is empty.
                request.AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip;
                request.Headers.Add(System.Net.HttpRequestHeader.AcceptEncoding, "gzip,deflate");

                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    // Other statuses that GetResponse returns without throwing, such as 204, leave
                    // resultData null and failed false, so requesters get null at once.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        using (var responseStream = response.GetResponseStream())
                        using (var buffer = new MemoryStream())
                        {
                            byte[] block = new byte[BLOCKSIZE];
                            int actualRead;
                            while ((actualRead = responseStream.Read(block, 0, block.Length)) > 0)
                            {
                                buffer.Write(block, 0, actualRead);
                            }
                            // ContentLength is -1 when unknown. Example: a header of 10000 with
                            // only 6000 bytes read throws here; the throw is caught below as a
                            // failure and the download is retried.
                            if (response.ContentLength >= 0 && string.IsNullOrEmpty(response.ContentEncoding) && buffer.Length < response.ContentLength)
                                throw new EndOfStreamException();
                            resultData = buffer.ToArray();
                        }
                    }
                }
            }
            catch (System.Net.WebException ex)
            {
                System.Console.WriteLine("http ex {0}", ex.Status.ToString());
                resultData = null;

                // Network failures and HTTP errors are retried up to m_MaxAttempts tries; a 404 is
                // final and is dispatched as null data.
                if (ex.Status != WebExceptionStatus.Success)
                {
                    failed = true;
                }
                if (ex.Response != null)
                {
                    var response = (HttpWebResponse)ex.Response;
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        failed = false;
                    }
                }
            }
            catch (Exception ex)
            {
                resultData = null;
                failed = true;
                System.Console.WriteLine(ex.ToString());
            }

            // On failure the job waits (1 s, 2 s, 4 s, 8 s) and goes back to the end of the queue with
            // its requesters kept; it stays in m_ActiveTransfers while it waits, so later requests
            // for the same path still attach to it. After m_MaxAttempts failures its requesters get
            // null data, as for a 404.
            if (failed)
            {
                // Failures is incremented before the test. With m_MaxAttempts 5, failures 1 to 4
                // sleep 1000 << (Failures - 1) ms and requeue, and the fifth falls through to
                // dispatch. The sleep holds this pool thread.
                if (++loadJob.Failures < m_MaxAttempts)
                    Thread.Sleep(m_RetryDelay << (loadJob.Failures - 1));
                else
                    failed = false;
            }
            lock (this)
            {
                m_ActiveTransfers.Remove(loadJob);
                if (failed)
                {
                    m_Queue.Add(loadJob);
                }
            }
            // Called before Dispatch so the next download starts without waiting on callbacks. The
            // job is already out of both lists, so a request for the same URI made from here on,
            // even from a callback, starts a new download instead of joining this one.
            CheckQueue();

            if (!failed)
                loadJob.Dispatch(resultData);
        }

        /// <summary>
        /// Uri parsing canonicalizes the text, so path spellings that parse to the same URI share
        /// one download.
        /// </summary>
        public string GetUri(string path)
        {
            return new Uri(m_Host + path).ToString();
        }

        /// <summary>
        /// Built on LoadData, so the body arrives as a byte array and is wrapped in a pinned
        /// MemoryBlockStorageMemoryView. The receiver owns the view and must call CloseView to
        /// unpin it. A null callback still downloads and then drops the result.
        /// </summary>
        public bool OpenMemoryView(string path, MemoryViewOpened opened, bool readOnly = true)
        {
            return LoadData(path, (p, d) =>
                {
                    if (opened != null)
                        opened(p, d != null ? new MemoryBlockStorageMemoryView(d) : null);
                });
        }

        /// <summary>
        /// Same lookup as LoadData, but it registers a MemoryBlock callback. Both kinds attach to
        /// one LoadRequest, so LoadData and Load on one path share a single download.
        /// </summary>
        public bool Load(string path, MemoryBlockLoaded loaded)
        {
            if (String.IsNullOrEmpty(path) || loaded == null)
                return false;

            string uri = GetUri(path);
            lock (this)
            {
                // if download in progress - attach requester
                for (int i = 0; i < m_ActiveTransfers.Count; i++)
                {
                    if (m_ActiveTransfers[i].Path == uri)
                    {
                        m_ActiveTransfers[i].AddRequester(loaded);
                        return true;
                    }
                }

                // if download scheduled - attach requester
                for (int i = 0; i < m_Queue.Count; i++)
                {
                    if (m_Queue[i].Path == uri)
                    {
                        m_Queue[i].AddRequester(loaded);
                        return true;
                    }
                }

                // create new request
                LoadRequest req = new LoadRequest(uri);
                req.AddRequester(loaded);
                m_Queue.Add(req);
            }

            CheckQueue();
            return true;
        }
    }
}
