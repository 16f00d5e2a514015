/*
 * Keeps a static registry of server-side subscriptions to game-state nodes and sends subscribe and
 * unsubscribe requests in batches. Each Create method serializes a key, adds the new tracker to
 * s_Trackers and s_AddCache, and can flush at once. Disable drops a tracker that was never flushed
 * from the add cache; otherwise it queues the tracker in s_RemoveCache. FlushRequestCache packs
 * removals and then additions into one request to GameStateChannel and maps the returned flags
 * back onto the trackers in that order. ReleaseCaches nulls the three lists, so InitializeCaches
 * must run before any other call touches them.
 */
namespace GameState
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.CompilerServices;

    public class Tracker
    {
        /// <summary>
        /// Receives true only when the server accepted the key and the tracker is still active;
        /// otherwise it receives false.
        /// </summary>
        public delegate void TrackerMethod(bool active);

        /// <summary>
        /// The full serialized key from a Create method. It is kept by reference and copied
        /// verbatim into each batch request.
        /// </summary>
        byte[] m_Key;
        TrackerMethod m_Callback;
        /// <summary>
        /// Starts true and only Disable clears it. It stops a second Disable and excludes the
        /// tracker from ReconnectTracker.
        /// </summary>
        bool m_Active = true;

        /// <summary>
        /// After this, every method that touches the lists throws NullReferenceException until
        /// InitializeCaches runs.
        /// </summary>
        public static void ReleaseCaches()
        {
            s_RemoveCache = null;
            s_AddCache = null;
            s_Trackers = null;
        }

        /// <summary>
        /// Replaces the lists with empty ones; nothing is sent to the server for trackers dropped
        /// this way.
        /// </summary>
        public static void InitializeCaches()
        {
            s_Trackers = new List<Tracker>();
            s_AddCache = new List<Tracker>();
            s_RemoveCache = new List<Tracker>();
        }

        /// <summary>
        /// The attribute keeps this method from being inlined or optimized, so the increment stays
        /// a separate call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public static void IncrementResetCounter()
        {
            Frontend.VersionManager.ResetCounter++;
        }

        /// <summary>
        /// Called by Frontend.VersionManager on a build switch: empty tracker lists, as the field
        /// initializers set them up.
        /// </summary>
        public static void VersionChangeReset()
        {
            // Unlike Restart and Init, Reset also bumps VersionManager.ResetCounter after emptying
            // the lists.
            InitializeCaches();
            IncrementResetCounter();
        }

        public static void VersionChangeRestart()
        {
            // Empties the lists without touching the reset counter.
            InitializeCaches();
        }

        /// <summary>
        /// Same as Restart: fresh lists and no counter change.
        /// </summary>
        public static void VersionChangeInit()
        {
            InitializeCaches();
        }

        /// <summary>
        /// The constructor is protected, so trackers come only from the Create factories, which
        /// also register them.
        /// </summary>
        protected Tracker(byte[] key, TrackerMethod callback)
        {
            m_Key = key;
            m_Callback = callback;
        }

        /// <summary>
        /// Example: a tracker created with cacheRequest true and disabled before any flush is still
        /// in s_AddCache. It is removed there, nothing is queued, and the server never hears of it.
        /// </summary>
        public void Disable(bool cacheRequest = true)
        {
            if (!m_Active)
            {
                return;
            }
            m_Active = false;
            s_Trackers.Remove(this);
            // A tracker already sent to the server is not in the add cache, so it is queued for
            // removal instead.
            if (!s_AddCache.Remove(this))
            {
                s_RemoveCache.Add(this);
            }
            // An immediate flush also sends any other queued adds and removes.
            if (!cacheRequest)
            {
                FlushRequestCache(null);
            }
        }

        /// <summary>
        /// For a tracker in the remove part of a batch, m_Active is already false, so even an
        /// accepted request calls back with false.
        /// </summary>
        protected void SetResult(bool result)
        {
            if (result)
            {
                if (m_Callback != null)
                {
                    m_Callback(m_Active);
                }
            }
            else if (m_Callback != null)
            {
                m_Callback(false);
            }
        }

        /// <summary>
        /// Holds every registered tracker that has not been disabled or cleared. ReconnectTracker
        /// reads it.
        /// </summary>
        private static List<Tracker> s_Trackers = new List<Tracker>();
        /// <summary>
        /// Pending subscriptions, sent after the removals in the next flush.
        /// </summary>
        private static List<Tracker> s_AddCache = new List<Tracker>();
        /// <summary>
        /// Pending unsubscriptions, sent first in the next flush.
        /// </summary>
        private static List<Tracker> s_RemoveCache = new List<Tracker>();

        /// <summary>
        /// Key layout: int length of the path plus the trailing 0, the path, int 0, the caller's
        /// uint tag, then one includeChilds byte. Here 4 + 4 + 4 + 4 + 1 = 17 bytes.
        /// </summary>
        public static Tracker CreateServerInfoTracker(TrackerMethod callback = null, bool cacheRequest = true, uint tag = 0, bool includeChilds = false)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            // The prefix counts the tag and the trailing 0, 4 + 4 = 8. The caller's tag and the
            // flag byte are not counted.
            writer.Write((int) ((0 + 8)));
            writer.Write((uint) 1464110617);
            writer.Write((int) 0);
            writer.Write((uint) tag);
            writer.Write((byte) ((includeChilds) ? 1 : 0));
            var item = new Tracker(stream.ToArray(), callback);
            // The tracker goes in both lists: into s_Trackers for ReconnectTracker and into
            // s_AddCache for the next flush.
            s_Trackers.Add(item);
            s_AddCache.Add(item);
            // Passing false sends the batch now instead of waiting for a later FlushRequestCache
            // call.
            if (!cacheRequest)
            {
                FlushRequestCache(null);
            }
            return item;
        }

        public static Tracker CreateWorldConfigTracker(TrackerMethod callback = null, bool cacheRequest = true, uint tag = 0, bool includeChilds = false)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write((int) ((0 + 8)));
            writer.Write((uint) 1591909134);
            writer.Write((int) 0);
            writer.Write((uint) tag);
            writer.Write((byte) ((includeChilds) ? 1 : 0));
            var item = new Tracker(stream.ToArray(), callback);
            s_Trackers.Add(item);
            s_AddCache.Add(item);
            if (!cacheRequest)
            {
                FlushRequestCache(null);
            }
            return item;
        }

        public static Tracker CreateStoryEventHelperTracker(TrackerMethod callback = null, bool cacheRequest = true, uint tag = 0, bool includeChilds = false)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write((int) ((0 + 8)));
            writer.Write((uint) 2662063220);
            writer.Write((int) 0);
            writer.Write((uint) tag);
            writer.Write((byte) ((includeChilds) ? 1 : 0));
            var item = new Tracker(stream.ToArray(), callback);
            s_Trackers.Add(item);
            s_AddCache.Add(item);
            if (!cacheRequest)
            {
                FlushRequestCache(null);
            }
            return item;
        }

        /// <summary>
        /// This id is a 4-byte int, so the prefix is 4 + 4 + 4 = 12.
        /// </summary>
        public static Tracker CreateShopCatalogsTracker(int ShopCatalogs, TrackerMethod callback = null, bool cacheRequest = true, uint tag = 0, bool includeChilds = false)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write((int) ((0 + 12)));
            writer.Write((uint) 1704013811);
            writer.Write((int) ShopCatalogs);
            writer.Write((int) 0);
            writer.Write((uint) tag);
            writer.Write((byte) ((includeChilds) ? 1 : 0));
            var item = new Tracker(stream.ToArray(), callback);
            s_Trackers.Add(item);
            s_AddCache.Add(item);
            if (!cacheRequest)
            {
                FlushRequestCache(null);
            }
            return item;
        }

        /// <summary>
        /// The path has two segments: the player tag and id, then a second tag. The prefix is 4 + 8
        /// + 4 + 4 = 20, which (4 + 8) + 8 also gives.
        /// </summary>
        public static Tracker CreateMissionListTracker(long Players, TrackerMethod callback = null, bool cacheRequest = true, uint tag = 0, bool includeChilds = false)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write((int) (((4 + 8) + 8)));
            writer.Write((uint) 3925047866);
            writer.Write((long) Players);
            writer.Write((uint) 3026736754);
            writer.Write((int) 0);
            writer.Write((uint) tag);
            writer.Write((byte) ((includeChilds) ? 1 : 0));
            var item = new Tracker(stream.ToArray(), callback);
            s_Trackers.Add(item);
            s_AddCache.Add(item);
            if (!cacheRequest)
            {
                FlushRequestCache(null);
            }
            return item;
        }

        /// <summary>
        /// Prefix 4 + 8 + 4 = 16 for tag, long id and trailing 0, so the whole key is 25 bytes.
        /// </summary>
        public static Tracker CreateBasesTracker(long Bases, TrackerMethod callback = null, bool cacheRequest = true, uint tag = 0, bool includeChilds = false)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write((int) (((4 + 8) + 4)));
            writer.Write((uint) 3770287423);
            writer.Write((long) Bases);
            writer.Write((int) 0);
            writer.Write((uint) tag);
            writer.Write((byte) ((includeChilds) ? 1 : 0));
            var item = new Tracker(stream.ToArray(), callback);
            s_Trackers.Add(item);
            s_AddCache.Add(item);
            if (!cacheRequest)
            {
                FlushRequestCache(null);
            }
            return item;
        }

        /// <summary>
        /// Same 16-byte path layout as bases, with its own tag.
        /// </summary>
        public static Tracker CreateNPCBasesTracker(long NPCBases, TrackerMethod callback = null, bool cacheRequest = true, uint tag = 0, bool includeChilds = false)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write((int) (((4 + 8) + 4)));
            writer.Write((uint) 3585371361);
            writer.Write((long) NPCBases);
            writer.Write((int) 0);
            writer.Write((uint) tag);
            writer.Write((byte) ((includeChilds) ? 1 : 0));
            var item = new Tracker(stream.ToArray(), callback);
            s_Trackers.Add(item);
            s_AddCache.Add(item);
            if (!cacheRequest)
            {
                FlushRequestCache(null);
            }
            return item;
        }

        /// <summary>
        /// Same 16-byte path layout as bases, with its own tag.
        /// </summary>
        public static Tracker CreateAlliancesTracker(long Alliances, TrackerMethod callback = null, bool cacheRequest = true, uint tag = 0, bool includeChilds = false)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write((int) (((4 + 8) + 4)));
            writer.Write((uint) 804641485);
            writer.Write((long) Alliances);
            writer.Write((int) 0);
            writer.Write((uint) tag);
            writer.Write((byte) ((includeChilds) ? 1 : 0));
            var item = new Tracker(stream.ToArray(), callback);
            s_Trackers.Add(item);
            s_AddCache.Add(item);
            if (!cacheRequest)
            {
                FlushRequestCache(null);
            }
            return item;
        }

        /// <summary>
        /// Request: int remove count, int add count, then every key back to back. Example: one
        /// queued Bases removal (25 bytes) and one ServerInfo addition (17 bytes) give 8 + 25 + 17
        /// = 50 bytes.
        /// </summary>
        public static void FlushRequestCache(TrackerMethod callback = null)
        {
            // With nothing queued, no request is sent and the callback gets true at once.
            if ((s_RemoveCache.Count == 0) && (s_AddCache.Count == 0))
            {
                if (callback != null)
                {
                    callback(true);
                }
            }
            else
            {
                // This snapshot keeps the send order, removals first, so flag i can be matched to
                // all[i] after the caches are cleared.
                var all = new Tracker[s_RemoveCache.Count + s_AddCache.Count];
                int totalKeyLength = 0;
                int offset = 0;
                foreach (var tracker in s_RemoveCache)
                {
                    all[offset++] = tracker;
                    totalKeyLength += tracker.m_Key.Length;
                }
                foreach (var tracker in s_AddCache)
                {
                    all[offset++] = tracker;
                    totalKeyLength += tracker.m_Key.Length;
                }
                var request = new byte[8 + totalKeyLength];
                offset = 0;
                Array.Copy(BitConverter.GetBytes(s_RemoveCache.Count), 0, request, offset, 4);
                offset += 4;
                Array.Copy(BitConverter.GetBytes(s_AddCache.Count), 0, request, offset, 4);
                offset += 4;
                foreach (var tracker in all)
                {
                    Array.Copy(tracker.m_Key, 0, request, offset, tracker.m_Key.Length);
                    offset += tracker.m_Key.Length;
                }
                // The call is asynchronous; the completion delegate works only on the snapshot and
                // the captured callback.
                Frontend.Data.DataManager.GameStateChannel.BeginBatchGameStateTracker(request, delegate(IAsyncResult asyncResult)
                {
                    var flagArray = Frontend.Data.DataManager.GameStateChannel.EndBatchGameStateTracker(asyncResult);
                    // A null flag array means no tracker callback runs and the flush callback gets
                    // false. Trackers beyond the array's length get no result.
                    if (flagArray != null)
                    {
                        for (int i = 0; i < flagArray.Length; i++)
                        {
                            all[i].SetResult(flagArray[i]);
                        }
                    }
                    if (callback != null)
                    {
                        callback(flagArray != null);
                    }
                }, null);
                // Clearing happens right after the request is begun, so trackers created or
                // disabled while it is in flight go into the next batch.
                s_RemoveCache.Clear();
                s_AddCache.Clear();
            }
        }

        /// <summary>
        /// Queues every active registered tracker as an addition again and sends the batch at once.
        /// </summary>
        public static void ReconnectTracker()
        {
            foreach (var tracker in s_Trackers)
            {
                if (tracker.m_Active)
                {
                    s_AddCache.Add(tracker);
                }
            }
            FlushRequestCache(null);
        }

        /// <summary>
        /// Empties the lists without sending anything and without clearing m_Active. A later
        /// Disable on such a tracker still queues a removal.
        /// </summary>
        public static void ClearTracker()
        {
            s_Trackers.Clear();
            s_AddCache.Clear();
            s_RemoveCache.Clear();
        }
    }
}
