/*
 * Owns a single FMOD Studio engine held in static state: the first Init or Instance access builds
 * the Studio system, its low-level system, a listener, an event provider and 3D settings, and any
 * failure leaves an instance whose IsInitialized is false. Each Update advances registered scenes,
 * pumps the Studio system, fires callbacks for banks that report loaded and derives listener
 * velocity, while UpdateListener places the listener from a camera. Bank loads go through
 * BankLoader, whose completion data is queued under its own lock. The version-change hooks tear
 * down and rebuild the static locks and instance, and Shutdown releases the engine.
 */
using FMOD;
using FMOD.Studio;
using SyraLin.Diagnostic;
using SyraLin.Math;
using SyraLin.Sound.Loading;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using INITFLAGS = FMOD.INITFLAGS;

namespace SyraLin.Sound
{
    public class Manager
    {
        /// <summary>
        /// ResetStaticState nulls both locks, so RecreateLocks, through VersionChangeRestart or
        /// VersionChangeInit, has to run before Update, OnBankLoaderAdded or
        /// UpdateBankLoaderCallbacks, because locking on a null object throws
        /// ArgumentNullException.
        /// </summary>
        [SyraLin.Base.MergerCustomReset]
        internal static void VersionChangeReset()
        {
            ResetStaticState();
        }

        internal static void VersionChangeRestart()
        {
            RecreateLocks();
        }

        internal static void VersionChangeInit()
        {
            IncrementResetCounter();
            RecreateLocks();
        }

        // ----------------------------------------------------
        // Nested types
        // ----------------------------------------------------

        public enum EEngineMode
        {
            Game,
            Editor
        }

        /// <summary>
        /// This class provides IListenerPropertyModifierCarrier so that
        /// we can retain the visibility level of data and methods of the Listener type.
        /// </summary>
        class ListenerPropertyModifier : Listener.IListenerPropertyModifierCarrier
        {
            /// <summary>
            /// Hands the Studio system to Listener through the carrier interface; the property's
            /// private setter fixes the system at construction.
            /// </summary>
            public ListenerPropertyModifier(FMOD.Studio.System _system)
            {
                this.PropertyModifier = _system;
            }

            public FMOD.Studio.System PropertyModifier { get; private set; }
        }

        // ----------------------------------------------------
        // Static members
        // ----------------------------------------------------

        private static object  s_Lock = new object();
        /// <summary>
        /// Guards m_BankLoaderDatas apart from s_Lock, so OnBankLoaderAdded waits only while
        /// pending callbacks are drained, not for a whole Update.
        /// </summary>
        static object s_LockBankLoader = new object();


        /// <summary>
        /// Built lazily by Init or the Instance getter and cleared by Shutdown and
        /// ResetStaticState.
        /// </summary>
        private static Manager m_Instance;

        /// <summary>
        /// The Studio system is released, which also frees the low-level system that was obtained from it.
        /// Clearing m_Instance lets the next Instance access build a fresh engine.
        /// </summary>
        public static void Shutdown()
        {
            if (m_Instance != null)
            {
                // Releasing the Studio system also frees its low-level system, so m_LowSystem is
                // cleared first and the next check releases a low-level system only when no Studio
                // system was present.
                if (m_Instance.m_System != null)
                {
                    m_Instance.m_System.release();
                    m_Instance.m_LowSystem = null;
                }
                if (m_Instance.m_LowSystem != null)
                {
                    m_Instance.m_LowSystem.release();
                }
                m_Instance.Listener = null;
                m_Instance.EventProvider = null;
                m_Instance.m_System = null;
                m_Instance.m_LowSystem = null;
                m_Instance.m_3dSettings = null;
                m_Instance.m_bInitialized = false;
                // Bank memory is freed only when an instance existed.
                Sound.Loading.BankLoader.FreeBanksMemory();
            }
            m_Instance = null;
            UseLiveUpdateAndProfiler = false;
        }

        /// <summary>
        /// After a failed construction this keeps returning the same uninitialized object until
        /// Shutdown clears it; the getter always builds in Game mode, so Editor mode has to be
        /// requested through Init first.
        /// </summary>
        public static Manager Instance { get { return m_Instance ?? Init(); } }

        private static bool s_UseLiveUpdateAndProfiler;
        public static bool UseLiveUpdateAndProfiler { set { s_UseLiveUpdateAndProfiler = value; } }
        
        // ----------------------------------------------------
        // Fields
        // ----------------------------------------------------

        private FMOD.Studio.System         m_System;
        /// <summary>
        /// Fetched from the Studio system in the constructor and used for mixer suspend and resume
        /// and for the 3D settings.
        /// </summary>
        private FMOD.System         m_LowSystem;
        private Global3dSettings    m_3dSettings;
        private EEngineMode         m_EngineMode;
        private bool                m_IsPaused;
        /// <summary>
        /// Listener position from the previous Update, used to derive per-frame velocity.
        /// </summary>
        private Vector3             m_LastListenerPosition;
        private bool                m_bInitialized;

        /// <summary>
        /// Pending bank-load completions queued by OnBankLoaderAdded and drained by
        /// UpdateBankLoaderCallbacks, guarded by s_LockBankLoader.
        /// </summary>
        private List<SyraLin.Sound.Loading.BankLoader.OnLoadedData>      m_BankLoaderDatas = new List<SyraLin.Sound.Loading.BankLoader.OnLoadedData>();
        private List<Node>           m_nodes     = new List<Node>();
        /// <summary>
        /// The list object itself is the lock shared by AddScene, RemoveScene and Update.
        /// </summary>
        private List<Scene>          m_Scenes    = new List<Scene>();

        public Listener Listener { get; private set; }
        public EventProvider EventProvider { get; private set; }
        public float DeltaTime { get; private set; }
        public EEngineMode EngineMode { get { return m_EngineMode; } }
        public bool IsInitialized { get { return m_bInitialized; } }

        // ----------------------------------------------------
        // Public methods
        // ----------------------------------------------------

        public bool IsPaused
        {
            set
            {
                // The flag changes only when the mixer call succeeds, so after a failed suspend
                // the state stays unpaused and setting true again retries the suspend.
                if(m_IsPaused != value)
                {
                    if(value)
                    {
                        FMOD.RESULT result = m_LowSystem.mixerSuspend();
                        if(!IsResultOk(result))
                            return;
                    }                        
                    else
                    {
                        FMOD.RESULT result = m_LowSystem.mixerResume();
                        if(!IsResultOk(result))
                            return;
                    }
                    m_IsPaused = value;
                }
            }
        }

        public IChannel GetChannel(Identifier _id)
        {
            // Builds a new Channel wrapper on every call from the Studio system and the
            // identifier's path string.
            return new Channel(m_System, _id.IdString);
        }

        public static Manager Init( EEngineMode _engineMode = EEngineMode.Game )
        {
            // Only the first call's engine mode takes effect; later calls return the existing
            // instance unchanged.
            if(m_Instance == null)
                m_Instance = new Manager(_engineMode);
            return m_Instance;
        }

        public static bool IsResultOk(FMOD.RESULT _result)
        {
            return (_result == FMOD.RESULT.OK);
        }

        public void UpdateListener(SyraLin.Camera.BaseCamera _camera)
        {
            if (!m_bInitialized) return;

            // the listener is placed on the Y=3f plane
            const float YHeight = 3.0f;

            Vector3 camPosition = _camera.Position;
            Vector3 camDirection = _camera.Direction;
            
            // Moves along the view ray to where it meets the plane Y = 3. Example: a camera at Y =
            // 10 with direction Y = -0.5 gives t = (3 - 10) / -0.5 = 14, so the position steps 14
            // direction lengths down the ray to Y = 3; a camera facing away from the plane gets a
            // negative t and steps backwards.
            float t = (YHeight - camPosition.Y) / camDirection.Y;
            
            // project the position to Y = 3 plane
            Listener.Position = camPosition + t * camDirection;

            // set the listener up and front axis
            Listener.Up = new Vector3(0f, 1f, 0f);

            // Crossing Up with the view direction and then crossing back with Up keeps only the
            // horizontal part of the direction, so the listener always faces level. Example:
            // direction (0, -1, 1) gives xAxis (1, 0, 0) and zAxis (0, 0, 1).
            Vector3 xAxis = Vector3.Cross(Listener.Up, camDirection);
            Vector3 zAxis = Vector3.Cross(xAxis.Normalized, Listener.Up);
            
            Listener.Forward = zAxis.Normalized;

        }

        public void Update(float _fDeltaTime = 0f)
        {
            if (!m_bInitialized) return;

            // Scenes, the Studio update, bank callbacks and the listener all run under s_Lock in
            // that order.
            lock(s_Lock)
            {
                DeltaTime = _fDeltaTime;

                lock(m_Scenes)
                {
                    foreach(Scene scene in m_Scenes)
                    {
                        scene.NextFrame();
                        scene.Update(DeltaTime);
                    }
                }

                // A failed Studio update ends the frame here, so bank callbacks and the listener
                // velocity wait for the next successful Update.
                FMOD.RESULT result = m_System.update();
                if(!IsResultOk(result))
                    return;

                UpdateBankLoaderCallbacks();

                // update listener
                Listener.Velocity = Listener.Position - m_LastListenerPosition;
                m_LastListenerPosition = Listener.Position;
                Listener.Update(_fDeltaTime);
            }
        }

        public void PreloadBanks(List<Identifier> _bankIds, SyraLin.Util.PreloadTracker _preloadTracker, Action _onBanksLoaded, int _priority)
        {
            // When uninitialized or given an empty list, neither IsReady nor _onBanksLoaded is
            // touched.
            if (!m_bInitialized) return;
            // count is shared by the load callback and the tracker's progress lambda. Example:
            // three ids where LoadBank refuses one leave count at 2; two completions bring it to
            // 0, which sets IsReady and calls _onBanksLoaded, and the tracker moves from 0 to 1.
            int count = _bankIds.Count;

            if (count > 0)
            {
                BankLoader.OnLoaded callback = (_success) =>
                    {
                        count--;
                        if (count == 0)
                        {
                            OnBanksPreloaded();
                            if (_onBanksLoaded != null)
                                _onBanksLoaded();
                        }
                    };
                foreach (Identifier identifier in _bankIds)
                {
                    var loader = Sound.Loading.BankLoader.Get(identifier);
                    if (!this.LoadBank(loader, callback))
                        --count;
                }
                // A tracker entry is added only when some load is still outstanding after queuing.
                if (count > 0)
                {
                    _preloadTracker.AddElement(null, () => { return count <= 0 ? 1f : 0f; }, _priority, 1f);
                }
            }
        }

        public bool LoadBanks(List<Identifier> _bankIds, Action<bool> _callback)
        {
            if (!m_bInitialized)
            {
                if (_callback != null)
                    _callback(false);
                return false;
            }
            // Same shared countdown as PreloadBanks, but _callback receives only the success flag
            // of whichever bank finishes last; an empty list returns false and never calls
            // _callback.
            int count = _bankIds.Count;
            if (count > 0)
            {
                BankLoader.OnLoaded callback = (_success) =>
                {
                    count--;
                    if (count == 0)
                    {
                        if (_callback != null)
                            _callback(_success);
                    }
                };
                foreach (Identifier identifier in _bankIds)
                {
                    var loader = Sound.Loading.BankLoader.Get(identifier);
                    if (!this.LoadBank(loader, callback))
                        --count;
                }
                // True means at least one load was still pending once every id had been queued.
                if (count > 0)
                    return true;
            }
            return false;
        }

        public bool LoadBank(BankLoader _loader, BankLoader.OnLoaded _callback = null)
        {
            if (!m_bInitialized)
            {
                if (_callback != null)
                    _callback(false);
                return false;
            }
            // While initialized it always returns true; the outcome of the load itself arrives
            // only through _callback.
            _loader.Load(m_System, _callback);
            return true;
        }

        public Identifier GetSoundIdByGuid(string _guid)
        {
            if (!m_bInitialized) return Identifier.Invalid;

            // System.Guid's constructor throws on a malformed string instead of yielding
            // Identifier.Invalid.
            var guid = new System.Guid(_guid);

            // load bank
            FMOD.Studio.EventDescription eventDescription;
            FMOD.RESULT result = m_System.getEventByID(guid, out eventDescription);
            if (!IsResultOk(result))
            {
               return Identifier.Invalid;
            }

            // get the path
            String path;
            result = eventDescription.getPath(out path);
            if (!IsResultOk(result))
            {
                return Identifier.Invalid;
            }

            // Pairs the event path reported by FMOD with the GUID that was looked up.
            return new Identifier(path, guid);
        }

        public void DisposeAll()
        {
            // Walking from the end keeps the indices valid if disposing a node removes it from
            // m_nodes through OnNodeDisposed.
            for(int i = m_nodes.Count-1; i >= 0; --i)
            {
                m_nodes[i].Dispose(true);
            }
        }

        // ----------------------------------------------------
        // Private methods
        // ----------------------------------------------------

        private Manager( EEngineMode _engineMode = EEngineMode.Game )
        {
            // Set before setup so the catch block can turn it off; the public methods that check
            // it return early on an engine that failed to start.
            m_bInitialized = true;
            m_EngineMode = _engineMode;

            // setup FMOD system
            try
            {
                RESULT result;

                // create and initialize fmod system object
                result = FMOD.Studio.System.create(out m_System);
                if(!IsResultOk(result))
                    throw new Exception(string.Format("Couldn't create FMOD system. FMOD.RESULT: {0}", result));

                // 128 is the maximum channel count; VOL0_BECOMES_VIRTUAL lets channels at zero
                // volume become virtual.
                result = m_System.initialize(128, FMOD.Studio.INITFLAGS.NORMAL, INITFLAGS.VOL0_BECOMES_VIRTUAL, System.IntPtr.Zero);
                if(!IsResultOk(result))
                    throw new Exception(string.Format("Couldn't initialize FMOD system. FMOD.RESULT: {0}", result));

                // create listener
                Listener = new Listener(new ListenerPropertyModifier(m_System));

                EventProvider = new EventProvider(m_System);

                // access low level FMOD system
                result = m_System.getLowLevelSystem(out m_LowSystem);
                if(!IsResultOk(result))
                    throw new Exception(string.Format("Couldn't access low level FMOD system. FMOD.RESULT: {0}", result));

                // create 3d settings
                m_3dSettings = new Global3dSettings(m_LowSystem);
            }
            catch (Exception ex)
            {
                // The failure is only reported as a warning, and every engine object is nulled so
                // no partly built state remains.
                DebugManager.ReportWarning(ex, null);
                
                this.Listener = null;
                this.EventProvider = null;
                this.m_System = null;
                this.m_LowSystem = null;
                this.m_3dSettings = null;
                this.m_bInitialized = false;
            }
        }

        internal void OnNodeCreated(Node _node)
        {
            m_nodes.Add(_node);
        }

        internal void OnNodeDisposed(Node _node)
        {
            m_nodes.Remove(_node);
        }

        internal void OnBankLoaderAdded(BankLoader.OnLoadedData _data)
        {
            // Takes the same lock as UpdateBankLoaderCallbacks, so queuing never interleaves with
            // the drain loop.
            lock (s_LockBankLoader)
            {
                m_BankLoaderDatas.Add(_data);
            }
        }

        private void UpdateBankLoaderCallbacks()
        {
            lock (s_LockBankLoader)
            {
                // Iterates backwards so RemoveAt does not shift entries still to be visited;
                // entries not yet loaded stay for a later Update, and finished ones are removed
                // before sample data is requested and their callback gets true.
                for (int i = m_BankLoaderDatas.Count - 1; i >= 0; --i)
                {
                    BankLoader.OnLoadedData data = m_BankLoaderDatas[i];
                    if (data.IsLoaded)
                    {
                        m_BankLoaderDatas.RemoveAt(i);
                        IsResultOk(data.Bank.loadSampleData());
                        data.Invoke(true);
                    }
                }
            }
    
        }

        private void OnBanksPreloaded()
        {
             // Within this class only a completed PreloadBanks batch sets this, though the
             // property also has a public setter.
             IsReady = true;
        }

        public bool IsReady { get; set; }

        internal void AddScene(Scene _scene)
        {
            lock (m_Scenes)
            {
                m_Scenes.Add(_scene);
            }
        }

        internal void RemoveScene(Scene _scene)
        {
            lock (m_Scenes)
            {
                m_Scenes.Remove(_scene);
            }
        }

        /// <summary>
        /// Drops the instance without releasing the FMOD engine, unlike Shutdown, and leaves both
        /// locks null.
        /// </summary>
        public static void ResetStaticState()
        {
            s_UseLiveUpdateAndProfiler = false;
            s_LockBankLoader = null;
            s_Lock = null;
            m_Instance = null;
        }

        public static void RecreateLocks()
        {
            s_Lock = new object();
            s_LockBankLoader = new object();
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public static void IncrementResetCounter()
        {
            // Raises a counter kept on Frontend.VersionManager; the method attributes keep this
            // call from being inlined or optimized.
            Frontend.VersionManager.ResetCounter++;
        }
    }
}
