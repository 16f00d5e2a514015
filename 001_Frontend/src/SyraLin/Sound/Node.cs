/*
 * Wraps one FMOD Studio event instance as a scene node, so that a sound can be loaded by
 * identifier, started, stopped, paused and placed in 3D. Loading goes through the manager's event
 * provider, which hands the created instance to InstanceCreated. The EventInstance setter then
 * registers that instance in a static map from raw pointer to node and installs one static FMOD
 * callback. That callback finds the node through the map and forwards started, restarted and
 * stopped notifications to the app thread, where a stopped node may dispose itself. Orientation
 * and velocity are copied into a cached 3D attribute struct that is resent whenever an instance
 * exists, and Execute sets position when the node is attached as an action to another node.
 */
namespace SyraLin.Sound
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using FMOD.Studio;
    using IxraNia.Shared.Attributes;
    using SyraLin.Base;
    using SyraLin.Control;
    using SyraLin.Math;
    using SyraLin.Math.Attributes;
    using SyraLin.Scene;
    using RESULT = FMOD.RESULT;
    using Vector3 = SyraLin.Math.Vector3;

    public class Node : SyraLin.Scene.Node, INodeAction
    {
        /// <summary>
        /// Clears all static state through ResetStatics; until InitializeStatics runs again, any
        /// lock on the null map throws.
        /// </summary>
        [SyraLin.Base.MergerCustomReset]
        internal static void VersionChangeReset()
        {
            ResetStatics();
        }

        /// <summary>
        /// Rebuilds the statics without touching the shared reset counter, unlike
        /// VersionChangeInit.
        /// </summary>
        internal static void VersionChangeRestart()
        {
            InitializeStatics();
        }

        /// <summary>
        /// Bumps the shared reset counter before recreating the statics.
        /// </summary>
        internal static void VersionChangeInit()
        {
            IncrementResetCounter();
            InitializeStatics();
        }

        #region Types

        /// <summary>
        /// Chooses what Load does when an instance is already loaded: Replace releases it and
        /// requests the new id, while DontReplace keeps it and only reports completion through the
        /// callback.
        /// </summary>
        public enum ELoadBehavior
        {
            Replace,
            DontReplace
        }

        /// <summary>
        /// RestartIfStarted calls start again on a playing instance; DoNothingIfStarted returns
        /// while IsPlaying is true.
        /// </summary>
        public enum EStartMode
        {
            RestartIfStarted,
            DoNothingIfStarted
        }

        /// <summary>
        /// KeyOff first tries to trigger a cue named "KeyOff" and falls back to a fade-out stop
        /// when the cue is missing; AllowFadeout and Immediate map straight to FMOD stop modes.
        /// </summary>
        public enum EStopMode
        {
            KeyOff,
            AllowFadeout,
            Immediate
        }

        /// <summary>
        /// Release makes the FMOD stopped notification queue Dispose on the app thread; DoNothing
        /// leaves the node and its instance loaded.
        /// </summary>
        public enum EStoppedBehavior
        {
            DoNothing,
            Release
        }

        /// <summary>
        /// Shared by all node events and load callbacks; the argument is the node that raised it.
        /// </summary>
        public delegate void NodeCallback(Node _node);

        #endregion // Types

        #region Variables

        /// <summary>
        /// Scene slot obtained for "SOUND" and returned by NodeType for every sound node.
        /// </summary>
        private static int m_NodeType;

        private static ControlSetterFactory s_SetterFactory;
        /// <summary>
        /// Lets the static FMOD callback find the node that owns a raw instance pointer; every
        /// access locks the dictionary itself.
        /// </summary>
        private static Dictionary<IntPtr, Node> s_EventInstanceNodeMap;

        private EventInstance m_EventInstance;
        private Identifier m_Id = Identifier.Invalid;
        private EventProvider.Handle m_EventProviderHandle = EventProvider.Handle.Invalid;
        /// <summary>
        /// Cached 3D state that the property setters and Execute each update in part before
        /// resending the whole struct; it stays current without an instance because the
        /// EventInstance setter applies it to each new one.
        /// </summary>
        private _3D_ATTRIBUTES m_3DAttributes;
        /// <summary>
        /// Keeping the delegate in a field stops it from being garbage collected while the native
        /// side can still call it.
        /// </summary>
        private EVENT_CALLBACK m_FmodEventCallback;

        private Vector3 m_Velocity;
        private Vector3 m_Forward;
        private Vector3 m_Up;
        private bool m_bForce2d;
        /// <summary>
        /// Last value written through the animation wrapper, not the real playback state.
        /// </summary>
        private bool m_IsPlaying_AnimateWrapper;

        private SyraLin.Scene.Node m_NodeActionParent;
        /// <summary>
        /// When set, BeginUpdate pauses on a zero timer delta and unpauses otherwise.
        /// </summary>
        private ITimer m_TimerToMonitor;
        /// <summary>
        /// Set once under lock(this); Load, InstanceCreated and the deferred scene add check it so
        /// that work arriving after disposal does nothing.
        /// </summary>
        private bool m_bDisposed;

        #endregion // Variables

        #region Properties

        [BrowsableAttribute(false)]
        private EventInstance EventInstance
        {
            get { return m_EventInstance; }
            // Each swap first stops the old instance immediately, unregisters it, detaches its
            // callback and releases it, then registers the new one, installs the callback and
            // applies the cached 3D attributes. Setting null is how Reload, Load and Dispose drop
            // the current sound, and those callers make the assignment inside lock(this).
            set
            {
                Stop(EStopMode.Immediate);

                if (m_EventInstance != null)
                {
                    lock (s_EventInstanceNodeMap)
                    {
                        s_EventInstanceNodeMap.Remove(m_EventInstance.getRaw());
                    }
                    m_EventInstance.setCallback(m_FmodEventCallback = null);
                    m_EventInstance.release();
                }
                m_EventInstance = value;
                if (m_EventInstance != null)
                {
                    lock (s_EventInstanceNodeMap)
                    {
                        s_EventInstanceNodeMap[m_EventInstance.getRaw()] = this;
                    }
                    m_EventInstance.setCallback(m_FmodEventCallback = EventInstanceCallback);
                    m_EventInstance.set3DAttributes(m_3DAttributes);
                }
            }
        }

        [BrowsableAttribute(false)]
        public override int NodeType { get { return m_NodeType; } }

        [BrowsableAttribute(false)]
        public float PlaybackPosition
        {
            // FMOD reports milliseconds, so 2500 becomes 2.5 seconds; with no instance the
            // position reads as 0.
            get
            {
                if (EventInstance == null)
                {
                    return 0f;
                }
                int position;
                RESULT result = EventInstance.getTimelinePosition(out position);
                Manager.IsResultOk(result);
                return position / 1000f;
            }
            set
            {
                if (EventInstance == null || value < 0f)
                {
                    return;
                }
                // Seconds become whole milliseconds by truncation, so 1.2345 is sent as 1234;
                // negative values were rejected above.
                RESULT result = EventInstance.setTimelinePosition((int)(value * 1000f));
                Manager.IsResultOk(result);
            }
        }

        [BrowsableAttribute(false)]
        public float Length
        {
            // Reads the length from the event description found by m_Id rather than from the
            // instance, so no loaded instance is needed; 0 when no description is found.
            get
            {
                EventDescription description;
                if (Manager.Instance.EventProvider.GetDescription(m_Id, out description))
                {
                    int result;
                    RESULT res = description.getLength(out result);
                    Manager.IsResultOk(res);
                    return result / 1000f;
                }
                return 0f;
            }
        }

        [BrowsableAttribute(false)]
        public bool IsPaused
        {
            // A failed getPaused call reads as not paused.
            get
            {
                if (EventInstance == null)
                {
                    return false;
                }
                bool result;
                RESULT res = EventInstance.getPaused(out result);
                if (!Manager.IsResultOk(res))
                {
                    return false;
                }
                return result;
            }
            // Returns early when the state already matches, so the per-frame Pause or Unpause from
            // BeginUpdate makes a setPaused call only on a change.
            private set
            {
                if (EventInstance == null || IsPaused == value)
                {
                    return;
                }
                RESULT result = EventInstance.setPaused(value);
                Manager.IsResultOk(result);
            }
        }

        [BrowsableAttribute(false)]
        public bool IsPlaying
        {
            // Starting, playing and sustaining count as playing; stopping does not, so setting
            // true during a fade-out calls Start again.
            get
            {
                switch (PlaybackState)
                {
                    case PLAYBACK_STATE.STARTING:
                    case PLAYBACK_STATE.PLAYING:
                    case PLAYBACK_STATE.SUSTAINING:
                        return true;
                }
                return false;
            }
            // Acts only on a change; false stops with the node's StopMode.
            set
            {
                if (IsPlaying == value)
                {
                    return;
                }
                if (value)
                {
                    Start();
                }
                else
                {
                    Stop();
                }
            }
        }

        [CanAnimate]
        public bool IsPlaying_AnimateWrapper
        {
            get { return m_IsPlaying_AnimateWrapper; }
            // Compares with the stored flag, not the real state, so after a sound ends by itself,
            // setting true again is ignored until the value has first been set to false.
            set
            {
                if (m_IsPlaying_AnimateWrapper == value)
                {
                    return;
                }
                m_IsPlaying_AnimateWrapper = value;
                if (m_IsPlaying_AnimateWrapper)
                {
                    Start();
                }
                else
                {
                    Stop();
                }
            }
        }

        [BrowsableAttribute(false)]
        public PLAYBACK_STATE PlaybackState
        {
            // No instance or any non-OK result reads as STOPPED.
            get
            {
                if (EventInstance == null)
                {
                    return PLAYBACK_STATE.STOPPED;
                }
                PLAYBACK_STATE result;
                RESULT res = EventInstance.getPlaybackState(out result);
                if (res != RESULT.OK)
                {
                    return PLAYBACK_STATE.STOPPED;
                }
                return result;
            }
        }

        public EStopMode StopMode { get; set; }
        public EStoppedBehavior StoppedBehavior { get; set; }

        [BrowsableAttribute(false)]
        public bool IsLoaded { get { return EventInstance != null; } }

        /// <summary>
        /// Empty string while no id has been assigned.
        /// </summary>
        [BrowsableAttribute(false)]
        public string Name { get { return m_Id != Identifier.Invalid ? m_Id.Name : ""; } }

        [BrowsableAttribute(false)]
        public Identifier Id
        {
            get { return m_Id; }
            // Assigning calls Load with Replace and no callback, so loading is asynchronous and an
            // unchanged id is ignored.
            set { Load(value); }
        }

        public bool Force2d
        {
            get { return m_bForce2d; }
            // Maps to the "pan_override" parameter as 1 or 0; with no instance yet,
            // InstanceCreated applies the value 1 when the instance arrives.
            set
            {
                if (m_bForce2d == value)
                {
                    return;
                }
                m_bForce2d = value;
                if (EventInstance != null)
                {
                    SetPanOverride(m_bForce2d ? 1f : 0f);
                }
            }
        }

        [BrowsableAttribute(false)]
        public Vector3 Velocity
        {
            get { return m_Velocity; }
            set
            {
                if (m_Velocity == value)
                {
                    return;
                }
                m_Velocity = value;
                // Velocity is sent raw in units per second, independent of the frame delta.
                m_3DAttributes.velocity.x = m_Velocity._X;
                m_3DAttributes.velocity.y = m_Velocity._Y;
                m_3DAttributes.velocity.z = m_Velocity._Z;
                // The cache is updated even without an instance so that the EventInstance setter
                // can apply it later.
                if (EventInstance == null)
                {
                    return;
                }
                EventInstance.set3DAttributes(m_3DAttributes);
            }
        }

        [DisplayName("Forward")]
        [VectorDefaultValue(0f)]
        [ExpandableObject]
        [CanAnimate]
        [CanInterpolate]
        [StepHint(0.1f)]
        public Vector3 Forward
        {
            get { return m_Forward; }
            // Only the forward part of the cache changes; position, up and velocity are resent as
            // they stand.
            set
            {
                if (m_Forward == value)
                {
                    return;
                }
                m_Forward = value;
                m_3DAttributes.forward.x = m_Forward._X;
                m_3DAttributes.forward.y = m_Forward._Y;
                m_3DAttributes.forward.z = m_Forward._Z;
                if (EventInstance == null)
                {
                    return;
                }
                EventInstance.set3DAttributes(m_3DAttributes);
            }
        }

        [DisplayName("Up")]
        [CanAnimate]
        [CanInterpolate]
        [ExpandableObject]
        [VectorDefaultValue(0f, 1f, 0f, 0f)]
        [StepHint(0.1f)]
        public Vector3 Up
        {
            get { return m_Up; }
            // Same pattern as Forward, for the up vector only.
            set
            {
                if (m_Up == value)
                {
                    return;
                }
                m_Up = value;
                m_3DAttributes.up.x = m_Up._X;
                m_3DAttributes.up.y = m_Up._Y;
                m_3DAttributes.up.z = m_Up._Z;
                if (EventInstance == null)
                {
                    return;
                }
                EventInstance.set3DAttributes(m_3DAttributes);
            }
        }

        #endregion // Properties

        #region Events

        /// <summary>
        /// Raised on the app thread near the end of Dispose, but only when an instance was loaded
        /// at that time.
        /// </summary>
        public event NodeCallback OnDisposed;

        /// <summary>
        /// OnStarted, OnRestarted and OnStopped are queued on the app thread from the FMOD
        /// callback, and Dispose clears all three.
        /// </summary>
        public event NodeCallback OnStarted;

        public event NodeCallback OnRestarted;

        public event NodeCallback OnStopped;

        /// <summary>
        /// Raised once on the app thread after a created instance is stored, then cleared, so
        /// handlers must be added again for a later load.
        /// </summary>
        public event NodeCallback OnLoaded;

        #endregion // Events

        #region Methods

        /// <summary>
        /// Does the same setup as InitializeStatics.
        /// </summary>
        static Node()
        {
            s_SetterFactory = new ControlSetterFactory(typeof(Node));
            s_EventInstanceNodeMap = new Dictionary<IntPtr, Node>();
            m_NodeType = SyraLin.Scene.Scene.GetNodeTypeSlot("SOUND");
        }

        /// <summary>
        /// Sets the stop modes, seeds the orientation and registers with the manager; no sound is
        /// loaded and the node is not added to the scene until Load produces an instance.
        /// </summary>
        public Node(Scene _scene, INodeLink _link = null, EStopMode _stopMode = EStopMode.KeyOff, EStoppedBehavior _stoppedBehavior = EStoppedBehavior.Release)
            : base(_scene, _link)
        {
            StopMode = _stopMode;
            StoppedBehavior = _stoppedBehavior;
            // Up defaults to +Y, since FMOD needs forward and up vectors that are not zero.
            // Forward starts at +Z here.
            Up = new Vector3(0f, 1f, 0f);
            Forward = new Vector3(0f, 0f, 1f);
            UpdatePositionAndVolume();

            Manager.Instance.OnNodeCreated(this);
        }

        /// <summary>
        /// After this call the map is null, and any lock on it throws until InitializeStatics runs.
        /// </summary>
        public static void ResetStatics()
        {
            s_EventInstanceNodeMap = null;
            s_SetterFactory = null;
            m_NodeType = 0;
        }

        public static void InitializeStatics()
        {
            s_SetterFactory = new ControlSetterFactory(typeof(Node));
            s_EventInstanceNodeMap = new Dictionary<IntPtr, Node>();
            m_NodeType = SyraLin.Scene.Scene.GetNodeTypeSlot("SOUND");
        }

        /// <summary>
        /// NoInlining and NoOptimization keep the increment as a separate call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public static void IncrementResetCounter()
        {
            Frontend.VersionManager.ResetCounter++;
        }

        /// <summary>
        /// Acts only while an instance is loaded: it releases that instance, cancels any pending
        /// request and asks for a fresh instance of the same id. Unlike Load, it runs the callback
        /// on whichever thread the provider completes on.
        /// </summary>
        public void Reload(NodeCallback _onLoadedCallback = null)
        {
            lock (this)
            {
                if (EventInstance == null)
                {
                    return;
                }
                EventInstance = null;
            }
            if (m_EventProviderHandle != EventProvider.Handle.Invalid)
            {
                Manager.Instance.EventProvider.Cancel(ref m_EventProviderHandle);
            }
            m_EventProviderHandle = Manager.Instance.EventProvider.CreateInstance(m_Id, delegate(EventInstance _eventInstance)
            {
                InstanceCreated(_eventInstance);
                if (_onLoadedCallback != null)
                {
                    _onLoadedCallback(this);
                }
            });
        }

        /// <summary>
        /// Before the manager is initialized, the callback runs at once with nothing loaded. A
        /// repeated id or a disposed node returns without ever calling the callback.
        /// </summary>
        public void Load(Identifier _soundId, NodeCallback _onLoadedCallback = null, ELoadBehavior _loadBehavior = ELoadBehavior.Replace)
        {
            if (!Manager.Instance.IsInitialized)
            {
                if (_onLoadedCallback != null)
                {
                    _onLoadedCallback(this);
                }
                return;
            }
            lock (this)
            {
                if (m_Id == _soundId || m_bDisposed)
                {
                    return;
                }
            }
            if (EventInstance != null)
            {
                switch (_loadBehavior)
                {
                    case ELoadBehavior.Replace:
                        lock (this)
                        {
                            EventInstance = null;
                        }
                        break;
                    case ELoadBehavior.DontReplace:
                        if (_onLoadedCallback != null)
                        {
                            _onLoadedCallback(this);
                        }
                        return;
                    default:
                        // Only reachable through a cast to an undefined enum value.
                        throw new IndexOutOfRangeException(_loadBehavior.ToString());
                }
            }
            // The id is set before the instance arrives, so Name and Length already reflect it
            // while IsLoaded is still false.
            m_Id = _soundId;
            m_EventProviderHandle = Manager.Instance.EventProvider.CreateInstance(m_Id, delegate(EventInstance _eventInstance)
            {
                InstanceCreated(_eventInstance);
                if (_onLoadedCallback != null)
                {
                    // Queued after InstanceCreated, even when that call released the instance
                    // because the node had been disposed.
                    SyraLin.Application.Application.Current.ExecuteOnAppThread(() => _onLoadedCallback(this));
                }
            });
        }

        /// <summary>
        /// A second call returns at once because the flag is set under lock.
        /// </summary>
        public void Dispose(bool _bImmediate = false)
        {
            lock (this)
            {
                if (m_bDisposed)
                {
                    return;
                }
                m_bDisposed = true;
            }
            // While loading is still pending, the request is cancelled and the manager is told.
            // Scene removal, event clearing and OnDisposed are skipped in this path.
            if (EventInstance == null)
            {
                if (m_EventProviderHandle != EventProvider.Handle.Invalid)
                {
                    Manager.Instance.EventProvider.Cancel(ref m_EventProviderHandle);
                }
                Manager.Instance.OnNodeDisposed(this);
                return;
            }
            // _bImmediate forces Immediate; otherwise the node's own StopMode is used.
            Stop(_bImmediate ? EStopMode.Immediate : StopMode);
            lock (this)
            {
                EventInstance = null;
            }
            m_Id = Identifier.Invalid;
            RemoveFromScene();
            m_NodeActionParent = null;
            m_TimerToMonitor = null;
            OnStarted = null;
            OnRestarted = null;
            OnStopped = null;
            if (OnDisposed != null)
            {
                // The handler runs later on the app thread, after the manager has already been
                // notified below.
                SyraLin.Application.Application.Current.ExecuteOnAppThread(() => OnDisposed(this));
            }
            Manager.Instance.OnNodeDisposed(this);
        }

        public void Start(EStartMode _startMode = EStartMode.RestartIfStarted)
        {
            // With no instance nothing happens, and the start is not kept for when loading
            // completes; && binds tighter than ||, so DoNothingIfStarted only matters while
            // playing.
            if (EventInstance == null || IsPlaying && _startMode == EStartMode.DoNothingIfStarted)
            {
                return;
            }
            RESULT result = EventInstance.start();
            Manager.IsResultOk(result);
        }

        public void Stop()
        {
            Stop(StopMode);
        }

        public void Stop(EStopMode _stopMode)
        {
            if (EventInstance == null)
            {
                return;
            }
            STOP_MODE stopMode = STOP_MODE.ALLOWFADEOUT;
            switch (_stopMode)
            {
                case EStopMode.KeyOff:
                case EStopMode.AllowFadeout:
                    stopMode = STOP_MODE.ALLOWFADEOUT;
                    break;
                case EStopMode.Immediate:
                    stopMode = STOP_MODE.IMMEDIATE;
                    break;
                default:
                    throw new IndexOutOfRangeException(StopMode.ToString());
            }
            // The cue is tried only in KeyOff mode; when it is missing, the instance is stopped
            // with ALLOWFADEOUT.
            bool bDidKeyOff = _stopMode == EStopMode.KeyOff ? KeyOff() : false;
            if (!bDidKeyOff)
            {
                RESULT result = EventInstance.stop(stopMode);
                Manager.IsResultOk(result);
            }
        }

        public void Pause()
        {
            IsPaused = true;
        }

        public void Unpause()
        {
            IsPaused = false;
        }

        /// <summary>
        /// Unknown names and a missing instance are ignored silently; only a failed setValue
        /// reaches IsResultOk.
        /// </summary>
        public void SetParameter(string _name, float _value)
        {
            if (EventInstance != null)
            {
                ParameterInstance parameterInstance;
                RESULT res = EventInstance.getParameter(_name, out parameterInstance);
                if (res == RESULT.OK)
                {
                    res = parameterInstance.setValue(_value);
                    Manager.IsResultOk(res);
                }
            }
        }

        /// <summary>
        /// Passing null stops monitoring and leaves the paused state as it is.
        /// </summary>
        internal void MonitorTimer(ITimer _timer)
        {
            m_TimerToMonitor = _timer;
        }

        /// <summary>
        /// Stores the node whose world position Execute adds to this node's local position;
        /// RemoveFromNode ignores its argument, so any call detaches.
        /// </summary>
        public void AddToNode(SyraLin.Scene.Node _node)
        {
            m_NodeActionParent = _node;
        }

        public void RemoveFromNode(SyraLin.Scene.Node _node)
        {
            m_NodeActionParent = null;
        }

        /// <summary>
        /// Position is local base plus the stored parent's world base, with missing coordinates
        /// counted as zero. For example, local (1,0,0) with parent (10,2,0) gives (11,2,0). The
        /// _node argument is not used, and without a stored parent nothing changes.
        /// </summary>
        public ActionResult Execute(SyraLin.Scene.Node _node)
        {
            SyraLin.Scene.Node nodeActionParent = m_NodeActionParent;
            if (nodeActionParent != null)
            {
                Vector3 localPosition = LocalCoordinates == null ? Vector3.Zero : LocalCoordinates.Base;
                Vector3 nodeActionPosition = nodeActionParent.WorldCoordinates == null ? Vector3.Zero : nodeActionParent.WorldCoordinates.Base;
                m_3DAttributes.position.x = localPosition._X + nodeActionPosition._X;
                m_3DAttributes.position.y = localPosition._Y + nodeActionPosition._Y;
                m_3DAttributes.position.z = localPosition._Z + nodeActionPosition._Z;
                if (EventInstance != null)
                {
                    EventInstance.set3DAttributes(m_3DAttributes);
                }
            }
            return ActionResult.None;
        }

        public void NodeExcluded(SyraLin.Scene.Node _node)
        {
            // nop
        }

        public void NodeIncluded(SyraLin.Scene.Node _node)
        {
            // nop
        }

        /// <summary>
        /// Setters from the base class win; the factory built for this type is only the fallback.
        /// </summary>
        public override object GetSetDelegate(uint _tag)
        {
            object del = base.GetSetDelegate(_tag);
            return del != null ? del : s_SetterFactory.GetSetter(_tag, this);
        }

        /// <summary>
        /// Exclusion pauses and inclusion unpauses, regardless of a monitored timer; the next
        /// BeginUpdate with a timer sets the state again.
        /// </summary>
        protected override void OnExclude()
        {
            base.OnExclude();
            Pause();
        }

        protected override void OnInclude()
        {
            base.OnInclude();
            Unpause();
        }

        /// <summary>
        /// For example, a timer with Delta 0 pauses the sound on every update, and any other delta
        /// resumes it.
        /// </summary>
        protected override void BeginUpdate()
        {
            base.BeginUpdate();
            if (m_TimerToMonitor != null)
            {
                if (m_TimerToMonitor.Delta == 0f)
                {
                    Pause();
                }
                else
                {
                    Unpause();
                }
            }
        }

        protected override SyraLin.Math.BoundingBox CalculateNodeVolume()
        {
            return base.CalculateNodeVolume();
        }

        #endregion // Methods

        #region Utils

        /// <summary>
        /// Runs when the provider finishes. A null instance only clears the handle. If the node was
        /// disposed meanwhile, the new instance is released. Otherwise the pan override is set on
        /// the instance before it is stored, because the setter does not apply it. The scene add
        /// happens on the app thread and is skipped if disposal happened in between.
        /// </summary>
        private void InstanceCreated(EventInstance _eventInstance)
        {
            if (_eventInstance != null)
            {
                lock (this)
                {
                    if (m_bDisposed)
                    {
                        _eventInstance.release();
                        return;
                    }
                    ParameterInstance panOverrideParameter;
                    RESULT result = _eventInstance.getParameter("pan_override", out panOverrideParameter);
                    if (result == RESULT.OK)
                    {
                        float _;
                        result = panOverrideParameter.getValue(out _);
                    }
                    if (Force2d)
                    {
                        SetPanOverride(1f, _eventInstance);
                    }
                    EventInstance = _eventInstance;
                }
                SyraLin.Application.Application.Current.ExecuteOnAppThread(delegate
                {
                    lock (this)
                    {
                        if (!m_bDisposed)
                        {
                            ((Scene)m_Scene).Add(this);
                        }
                    }
                    if (OnLoaded != null)
                    {
                        OnLoaded(this);
                        OnLoaded = null;
                    }
                });
            }
            // Cleared on every completion, so Dispose and Reload do not cancel a request that has
            // already finished.
            m_EventProviderHandle = EventProvider.Handle.Invalid;
        }

        /// <summary>
        /// Returns true only when the event has a cue named "KeyOff" and it was triggered; the
        /// result of trigger is not checked.
        /// </summary>
        private bool KeyOff()
        {
            CueInstance cue;
            RESULT res = EventInstance.getCue("KeyOff", out cue);
            if (res == RESULT.OK && cue != null)
            {
                cue.trigger();
                return true;
            }
            return false;
        }

        /// <summary>
        /// The explicit instance lets InstanceCreated set the value before the instance is stored;
        /// events without the parameter are skipped.
        /// </summary>
        private void SetPanOverride(float _value, EventInstance _instance = null)
        {
            EventInstance instance = _instance ?? EventInstance;
            if (instance != null)
            {
                ParameterInstance parameterInstance;
                RESULT res = instance.getParameter("pan_override", out parameterInstance);
                if (res == RESULT.OK)
                {
                    res = parameterInstance.setValue(_value);
                    Manager.IsResultOk(res);
                }
            }
        }

        /// <summary>
        /// Static entry point for every instance: the raw pointer is looked up in the map, unknown
        /// pointers are answered with OK, and all node work is queued on the app thread.
        /// </summary>
        private static RESULT EventInstanceCallback(EVENT_CALLBACK_TYPE _type, IntPtr _eventInstance, IntPtr _parameters)
        {
            Node node;
            lock (s_EventInstanceNodeMap)
            {
                if (!s_EventInstanceNodeMap.TryGetValue(_eventInstance, out node))
                {
                    return RESULT.OK;
                }
            }
            if (node != null)
            {
                switch (_type)
                {
                    case EVENT_CALLBACK_TYPE.STARTED:
                        if (node.OnStarted != null)
                        {
                            SyraLin.Application.Application.Current.ExecuteOnAppThread(() => node.OnStarted(node));
                        }
                        break;
                    case EVENT_CALLBACK_TYPE.RESTARTED:
                        if (node.OnRestarted != null)
                        {
                            SyraLin.Application.Application.Current.ExecuteOnAppThread(() => node.OnRestarted(node));
                        }
                        break;
                    case EVENT_CALLBACK_TYPE.STOPPED:
                        if (node.OnStopped != null)
                        {
                            SyraLin.Application.Application.Current.ExecuteOnAppThread(() => node.OnStopped(node));
                        }
                        // Dispose is queued after the OnStopped handler; it then stops with the
                        // node's StopMode and releases the instance.
                        if (node.StoppedBehavior == EStoppedBehavior.Release)
                        {
                            SyraLin.Application.Application.Current.ExecuteOnAppThread(() => node.Dispose());
                        }
                        break;
                }
            }
            return RESULT.OK;
        }

        #endregion // Utils
    }
}
