/*
 * Loads FMOD Studio event sample data in the background and reports completion through callbacks
 * tied to handles. Load joins a pending or running job for the same identifier; otherwise it
 * resolves and caches the event description and enqueues a new job. HandleQueue runs at most one
 * job at a time on the thread pool, where CheckLoadingState polls until loading ends, dispatches
 * the job's callbacks and starts the next job. Cancel detaches a handle from its job, and
 * CreateInstance builds on Load to hand back an event instance. One static lock guards the queue
 * and active list, and the description cache is locked on itself.
 */
using System.Collections.Generic;
using System.Threading;
using FMOD.Studio;
using FMOD;

namespace SyraLin.Sound
{
    public class EventProvider
    {
        internal static void VersionChangeReset()
        {
            // No static state to put back.
        }

        internal static void VersionChangeRestart()
        {
            // No static state to put back.
        }

        internal static void VersionChangeInit()
        {
            // No static state to put back.
        }

        public delegate void CreatedAndLoaded(EventInstance _instance);
        public delegate void Loaded(bool _success);

        public struct Handle
        {
            [SyraLin.Base.MergerCustomReset]
            internal static void VersionChangeReset()
            {
                s_Id = 0;
            }

            internal static void VersionChangeRestart()
            {
                // No static state to put back.
            }

            internal static void VersionChangeInit()
            {
                // No static state to put back.
            }

            /// <summary>
            /// Counter behind every new Handle's Id. It is declared before Invalid, so Invalid is
            /// built while it is still 0 and takes Id 0, which the bool conversion treats as false.
            /// </summary>
            private static uint s_Id = 0;

            private uint m_Id;
            private Identifier m_SoundId;

            public static readonly Handle Invalid = new Handle(Identifier.Invalid);

            public Handle(Identifier _soundId)
            {
                m_Id = s_Id++;
                m_SoundId = _soundId;
            }

            public Identifier SoundId
            {
                get
                {
                    return m_SoundId;
                }
            }
            public uint Id
            {
                get
                {
                    return m_Id;
                }
            }

            /// <summary>
            /// A handle counts as true only when its Id is non-zero, so Invalid converts to false.
            /// </summary>
            public static implicit operator bool(Handle _handle)
            {
                return _handle.Id != 0;
            }

            public static bool operator ==(Handle _a, Handle _b)
            {
                return _a.Equals(_b);
            }

            public static bool operator !=(Handle _a, Handle _b)
            {
                return !_a.Equals(_b);
            }

            public override int GetHashCode()
            {
                return Id.GetHashCode();
            }
            /// <summary>
            /// Equality and hashing use Id only; the sound identifier is not compared.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj is Handle)
                {
                    return Id == ((Handle)obj).Id;
                }
                return false;
            }
        }

        /// <summary>
        /// One pending sample-data load for one event, shared by every Load call for that
        /// identifier while it is queued or active.
        /// </summary>
        private class JobItem
        {
            public Identifier Id
            {
                get;
                private set;
            }
            public EventDescription Description
            {
                get;
                private set;
            }

            public JobItem(Identifier _id, EventDescription _description)
            {
                Id = _id;
                Description = _description;
            }
            /// <summary>
            /// Every call asks FMOD to load the sample data once more, whether or not a callback is
            /// stored. A callback is stored only for a valid handle with a non-null delegate.
            /// </summary>
            public void AddUser(Handle _handle, Loaded _loaded)
            {
                if (_handle != Handle.Invalid && _loaded != null)
                {
                    m_Loaded.Add(_handle, _loaded);
                }

                RESULT result = Description.loadSampleData();

                Manager.IsResultOk(result);
            }
            /// <summary>
            /// Unloads the sample data once per call, and returns true only if this handle had a
            /// stored callback.
            /// </summary>
            public bool RemoveUser(Handle _handle)
            {
                RESULT result = Description.unloadSampleData();

                Manager.IsResultOk(result);

                return m_Loaded.Remove(_handle);
            }
            /// <summary>
            /// Runs every stored callback on the calling thread, which for jobs is the thread-pool
            /// worker, then forgets them.
            /// </summary>
            public void Dispatch(bool _loadedSuccessfully)
            {
                foreach (KeyValuePair<Handle, Loaded> kv in m_Loaded)
                {
                    kv.Value(_loadedSuccessfully);
                }
                m_Loaded.Clear();
            }

            private Dictionary<Handle, Loaded> m_Loaded = new Dictionary<Handle, Loaded>();
        }

        /// <summary>
        /// Static, so this one lock covers the queues of every EventProvider instance.
        /// </summary>
        static readonly object s_QueueLock = new object();

        Queue<JobItem> m_Queue = new Queue<JobItem>();
        List<JobItem> m_Active = new List<JobItem>();
        Dictionary<Identifier, EventDescription> m_Descriptions = new Dictionary<Identifier, EventDescription>();

        FMOD.Studio.System m_System;

        public EventProvider(FMOD.Studio.System _system)
        {
            m_System = _system;
        }

        public bool GetDescription(Identifier _id, out EventDescription _description)
        {
            lock (m_Descriptions)
            {
                return m_Descriptions.TryGetValue(_id, out _description);
            }
        }

        /// <summary>
        /// Returns false for an identifier no successful Load has cached, on an FMOD error, and for
        /// any state other than LOADED.
        /// </summary>
        public bool IsLoaded(Identifier _id)
        {
            EventDescription description;

            if (!GetDescription(_id, out description))
            {
                return false;
            }

            LOADING_STATE loadingState;
            RESULT result = description.getSampleLoadingState(out loadingState);

            if (!Manager.IsResultOk(result))
            {
                return false;
            }

            return loadingState == LOADING_STATE.LOADED;
        }

        /// <summary>
        /// Searches the queued jobs first, then the active one, and detaches the handle from the
        /// first job with its sound identifier. The caller's handle is set to Invalid even when
        /// nothing was removed.
        /// </summary>
        public bool Cancel(ref Handle _handle)
        {
            bool removed = false;

            lock (s_QueueLock)
            {
                foreach (JobItem element in m_Queue)
                {
                    if (element.Id == _handle.SoundId)
                    {
                        removed = element.RemoveUser(_handle);
                        break;
                    }
                }

                if (!removed)
                {
                    foreach (JobItem element in m_Active)
                    {
                        if (element.Id == _handle.SoundId)
                        {
                            removed = element.RemoveUser(_handle);
                            break;
                        }
                    }
                }
            }
            _handle = Handle.Invalid;

            return removed;
        }

        /// <summary>
        /// Unloads directly through the cached description, outside the job queue. Returns false
        /// when the identifier has no cached description or FMOD fails.
        /// </summary>
        public bool Unload(Identifier _id)
        {
            EventDescription description;

            if (!GetDescription(_id, out description))
            {
                return false;
            }
            RESULT result = description.unloadSampleData();

            if (!Manager.IsResultOk(result))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// On a successful load the callback gets a new instance, or null if creating it fails. On
        /// a failed load it gets null. If the description is no longer cached, the callback is not
        /// called.
        /// </summary>
        public Handle CreateInstance(Identifier _id, CreatedAndLoaded _createdAndLoaded)
        {
            return Load(_id, (bool _loadedSuccessfully) =>
            {
                if (_loadedSuccessfully)
                {
                    EventDescription description;

                    if (!GetDescription(_id, out description))
                    {
                        return;
                    }
                    _createdAndLoaded(CreateInstance(description));
                }
                else
                {
                    _createdAndLoaded(null);
                }
            });
        }

        /// <summary>
        /// Joining an existing job gives a new handle and one more sample-data load. Otherwise the
        /// description comes from the cache or from getEventByID; if that lookup fails, Invalid is
        /// returned and _loaded is never called.
        /// </summary>
        public Handle Load(Identifier _id, Loaded _loaded = null)
        {
            lock (s_QueueLock)
            {
                foreach (JobItem element in m_Queue)
                {
                    if (element.Id == _id)
                    {
                        Handle handle = new Handle(_id);
                        element.AddUser(handle, _loaded);
                        return handle;
                    }
                }

                foreach (JobItem element in m_Active)
                {
                    if (element.Id == _id)
                    {
                        Handle handle = new Handle(_id);
                        element.AddUser(handle, _loaded);
                        return handle;
                    }
                }
            }

            EventDescription description;

            if (!GetDescription(_id, out description))
            {
                RESULT result = m_System.getEventByID(_id.Id, out description);

                if (!Manager.IsResultOk(result))
                {
                    return Handle.Invalid;
                }
                lock (m_Descriptions)
                {
                    m_Descriptions.Add(_id, description);
                }
            }

            Handle newHandle = new Handle(_id);
            JobItem newJobItem = new JobItem(_id, description);
            newJobItem.AddUser(newHandle, _loaded);

            lock (s_QueueLock)
            {
                m_Queue.Enqueue(newJobItem);
            }
            // Starts the job at the head of the queue if no job is active; otherwise this job
            // waits until the active one finishes.
            HandleQueue();

            return newHandle;
        }

        void HandleQueue()
        {
            lock (s_QueueLock)
            {
                // Only one job is active at a time, so a load for another event waits in m_Queue
                // until the current job's CheckLoadingState calls HandleQueue.
                if (m_Queue.Count > 0 && m_Active.Count < 1)
                {
                    JobItem jobItem = m_Queue.Dequeue();
                    m_Active.Add(jobItem);

                    ThreadPool.UnsafeQueueUserWorkItem(CheckLoadingState, jobItem);
                }
            }
        }
        void CheckLoadingState(object _context)
        {
            JobItem jobItem = (JobItem)_context;

            RESULT result;
            LOADING_STATE loadingState;

            bool sleeped = false;

            // The first poll runs at once, and each later poll first yields the thread with
            // Sleep(0). Polling ends on LOADED, ERROR or UNLOADED.
            do
            {
                if (sleeped)
                {
                    Thread.Sleep(0);
                }
                sleeped = true;

                result = jobItem.Description.getSampleLoadingState(out loadingState);

                // An FMOD error ends the job as a failure and lets the next queued job start.
                if (!Manager.IsResultOk(result))
                {
                    lock (s_QueueLock)
                    {
                        m_Active.Remove(jobItem);
                    }
                    jobItem.Dispatch(false);
                    HandleQueue();
                    return;
                }
            }
            while (loadingState != LOADING_STATE.LOADED && loadingState != LOADING_STATE.ERROR && loadingState != LOADING_STATE.UNLOADED);

            // The job leaves m_Active before its callbacks run, so a Load issued from inside a
            // callback starts a fresh job instead of joining this one.
            lock (s_QueueLock)
            {
                m_Active.Remove(jobItem);
            }
            jobItem.Dispatch(loadingState == LOADING_STATE.LOADED);

            HandleQueue();
        }

        /// <summary>
        /// Returns null for a null description or when FMOD fails to create the instance.
        /// </summary>
        EventInstance CreateInstance(EventDescription _description)
        {
            if (_description != null)
            {
                EventInstance instance;
                RESULT result = _description.createInstance(out instance);

                if (!Manager.IsResultOk(result))
                {
                    return null;
                }
                return instance;
            }
            
            return null;
        }
    }
}
