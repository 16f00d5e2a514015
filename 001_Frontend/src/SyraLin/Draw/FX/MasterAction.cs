/*
 * Plays a loaded effect on a scene node as a timed sequence of phases. The constructor asks the
 * resource manager for the effect. InitEffect builds the effect's objects and phases once both the
 * effect and a master node are present, whichever of the two arrives last. Each frame the master
 * node runs block 0 of the current phase, and each attached reference node runs its own block
 * through a MasterSubAction. All of these calls go through ExecuteSubAction, which turns scene
 * time or an external progress value into a normalized phase position. Phases are queued and
 * chained through a schedule, and property writes made before initialization are buffered and
 * replayed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using SyraLin.Scene;
using SyraLin.Base;
using SyraLin.Control;
using SyraLin.Math;
using SyraLin.Sound;

namespace SyraLin.Draw.FX
{
    using Node = SyraLin.Scene.Node;

    /// <summary>
    /// Node action for the master node. It owns the effect instance, its objects and phases, the
    /// phase schedule and the sub actions placed on reference nodes. m_Objects[0] is the master
    /// node and m_Objects[i + 1] is reference node i, whose sub action has id i + 1 and so runs
    /// phase block i + 1.
    /// </summary>
    public class MasterAction : INodeAction
    {

        /// <summary>
        /// The constructor sets this field and the Scene property to the same argument. The field
        /// is passed to the effect's objects and receives deferred finish callbacks, while the
        /// property supplies the timer.
        /// </summary>
        private Scene m_Scene;
        private Sound.Scene m_SoundScene;
        private ResourceManager m_ResManager;

        private SyraLin.Scene.Scene Scene { get; set; }

        /// <summary>
        /// Optional. Only the first min(ReferenceObjectCount, Length) nodes are ever used.
        /// </summary>
        private Node[] m_ReferenceNodes;
        private Node m_MasterNode;
        internal Effect m_Effect;
        /// <summary>
        /// Null whenever the effect is not built. The SetProperty overloads treat null as "buffer
        /// the write for InitEffect".
        /// </summary>
        internal object[] m_Objects;
        private MasterSubAction[] m_SubActions;
        private Phase[] m_Phases;
        /// <summary>
        /// Null while the effect is not loaded or the tag matches no phase. m_CurrentPhaseTag is
        /// kept separately so InitEffect can resolve the phase later.
        /// </summary>
        private Phase m_CurrentPhase;
        private uint m_CurrentPhaseTag;
        /// <summary>
        /// Scene time at which normalized phase progress is 0. SetPhase sets it, and
        /// RollbackCurrentPhase shifts it.
        /// </summary>
        private float m_ReferenceTime;
        private TimeMode m_TimeMode;
        private DestoryMode m_DestoryMode;
        /// <summary>
        /// In Repeat mode this is a count of cycles, compared with normalized progress. In Time
        /// mode it is an absolute scene time.
        /// </summary>
        private float m_DestroyParameter;
        private int m_BaseSortOrder=0;
        /// <summary>
        /// Created on first use. Entries run in FIFO order, each one after the previous phase
        /// stops.
        /// </summary>
        private Queue<ScheduleEntry> m_Schedule;
        /// <summary>
        /// Seconds into the current phase, written by ExecuteSubAction and read by m_PhaseTimer
        /// through GetPhaseTime.
        /// </summary>
        private float m_fPhaseTime = 0.0f;
        internal PhaseTimer m_PhaseTimer;
        /// <summary>
        /// Copy of the last dequeued entry. Before any entry is scheduled it is the default value,
        /// so OnFinished is null and RevertTime is false.
        /// </summary>
        private ScheduleEntry m_CurrentEntry;

        /// <summary>
        /// Property writes made before InitEffect, replayed in order and then discarded.
        /// </summary>
        private List<PropEntry> m_UpdateProperties;

        enum DestoryMode
        {
            /// <summary>
            /// No stop point; the phase runs until it is changed.
            /// </summary>
            None,
            /// <summary>
            /// Stop once scene time reaches m_DestroyParameter.
            /// </summary>
            Time,
            /// <summary>
            /// Stop once normalized progress reaches m_DestroyParameter cycles.
            /// </summary>
            Repeat,
            /// <summary>
            /// Finished. ExecuteSubAction returns false at once.
            /// </summary>
            Now
        }

        protected enum TimeMode
        {
            /// <summary>
            /// Progress wraps to [0, 1) every cycle.
            /// </summary>
            Loop,
            /// <summary>
            /// Progress is held in [0, 1], and ExecuteSubAction switches to this mode when a phase
            /// stops.
            /// </summary>
            Clamp,
            /// <summary>
            /// Progress comes from the entry's GetProgress callback instead of scene time.
            /// </summary>
            External
        }


        /// <summary>
        /// One queued phase request. A LoopCount of Int32.MaxValue means loop until replaced, and
        /// any value of 1 or less plays one cycle.
        /// </summary>
        protected struct ScheduleEntry
        {
            public uint Tag;
            public int LoopCount;
            public float BlendTime;
            public float Offset;
            public TimeMode TimeMode;
            public bool RevertTime;
            /// <summary>
            /// Read only in External mode. A returned value of exactly 1.0 ends the phase.
            /// </summary>
            public Func<float> GetProgress;
            /// <summary>
            /// Called with the RevertTime value the phase ended with, so true means it finished
            /// playing backwards.
            /// </summary>
            public Action<bool> OnFinished;
            public ScheduleEntry(uint tag, int loopCount, float blendTime, float offset, TimeMode timeMode, Func<float> getProgress, Action<bool> _onFinished, bool reverTime = false)
            {
                Tag = tag;
                LoopCount = loopCount;
                BlendTime = blendTime;
                Offset = offset;
                TimeMode = timeMode;
                RevertTime = reverTime;
                GetProgress = getProgress;
                OnFinished = _onFinished;
            }

        }

        /// <summary>
        /// One member per SetProperty overload. It tells InitEffect which cast to apply when
        /// replaying a boxed value.
        /// </summary>
        protected enum PropType
        {
            Single,
            Int32,
            UInt32,
            Boolean,
            String,
            Vector2,
            Vector3,
            Vector4,
            CoordinateSystem,
            SoundIdentifier
        }

        /// <summary>
        /// Buffered property write. Value holds the boxed argument of the matching SetProperty
        /// overload.
        /// </summary>
        protected struct PropEntry
        {
            public uint ObjectTag;
            public uint PropertyTag;
            public PropType Type;
            public object Value;
            public PropEntry(uint objectTag, uint propertyTag, PropType type, object value)
            {
                ObjectTag = objectTag;
                PropertyTag = propertyTag;
                Type = type;
                Value = value;
            }
        }


        /// <summary>
        /// Raised at the end of each InitEffect, including each rebuild after NodeIncluded or a
        /// reload.
        /// </summary>
        public event EventHandler OnInitialized;
        /// <summary>
        /// Raised by every DestroyEffect, including the one EffectLoaded runs before the first
        /// build.
        /// </summary>
        public event EventHandler OnDestroyed;
        /// <summary>
        /// When true, a finished phase with an empty schedule detaches the sub actions and makes
        /// Execute ask the node to remove this action.
        /// </summary>
        private bool m_AutoDestroy = true;

        /// <summary>
        /// referenceNodes[i] becomes effect object i + 1 and hosts sub action i. baseSortOrder is
        /// only stored and exposed.
        /// </summary>
        public MasterAction(Scene _scene, Sound.Scene _soundScene, string effectPath, ResourceManager manager, bool autoDestroy = true, Node[] referenceNodes = null, int baseSortOrder = 0)
        {
            Scene = m_Scene = _scene;
            m_SoundScene = _soundScene;
            m_ResManager = manager;
            // EffectLoaded builds only when m_MasterNode is set, and it is still null during
            // construction. So even a callback that runs inside this call cannot reach InitEffect
            // before the fields below are assigned.
            manager.LoadEffect(effectPath, EffectLoaded, null);
            m_AutoDestroy = autoDestroy;
            m_ReferenceNodes = referenceNodes;
            m_BaseSortOrder = baseSortOrder;
            // The timer reads m_fPhaseTime, so it follows phase-local time instead of scene time.
            m_PhaseTimer = new PhaseTimer(GetPhaseTime);
        }

        private float GetPhaseTime()
        {
            return m_fPhaseTime;
        }


        /// <summary>
        /// Switches directly to the phase with this tag and restarts its clock at now + timeOffset.
        /// It also clears any stop point, so the phase runs until it is changed.
        /// </summary>
        public void SetPhase(uint tag, float blendTime = 0.0f, float timeOffset = 0.0f)
        {
            m_CurrentPhaseTag = tag;
            m_DestoryMode = DestoryMode.None;
            // Before the effect is loaded only the tag is stored. InitEffect resolves it to a
            // phase later.
            if (m_Effect != null && m_Phases != null)
            {
                int slot = m_Effect.GetPhaseByTag(m_CurrentPhaseTag);
                if (slot != -1)
                {
                    m_CurrentPhase = m_Phases[slot];
                }
                else
                {
                    m_CurrentPhase = null;
                }
            }
            // Only zero blend is accepted. The throw comes after the tag and phase have already
            // been changed, but before the reference time is reset.
            if (blendTime != 0.0f)
            {
                throw new NotSupportedException();
            }
            // A positive offset moves the start into the future, so elapsed time is negative until
            // then.
            m_ReferenceTime = Scene.Timer.Time + timeOffset;
        }

        /// <summary>
        /// Queues a phase that runs on scene time and loops loopCount times. Then it calls
        /// _onFinished through a scene event.
        /// </summary>
        public void SchedulePhase(uint tag, int loopCount = 1, float blendTime = 0.0f, float timeOffset = 0.0f, Action<bool> _onFinished = null)
        {
            if (m_Schedule == null)
            {
                m_Schedule = new Queue<ScheduleEntry>();
            }
            m_Schedule.Enqueue(new ScheduleEntry(tag, loopCount, blendTime, timeOffset, TimeMode.Loop, null, _onFinished));
            // If nothing is playing, the entry starts now. Otherwise it waits until
            // ExecuteSubAction stops the current phase.
            if (m_CurrentPhase == null)
            {
                ExecuteNextPhase();
            }
        }

        /// <summary>
        /// Queues a phase whose position is read from getProgress each frame, not from scene time.
        /// The phase ends when getProgress returns exactly 1.0.
        /// </summary>
        public void SchedulePhaseControlled(uint tag, Func<float> getProgress, int loopCount = 1, float blendTime = 0.0f, float timeOffset = 0.0f, Action<bool> _onFinished = null)
        {
            if (m_Schedule == null)
            {
                m_Schedule = new Queue<ScheduleEntry>();
            }
            m_Schedule.Enqueue(new ScheduleEntry(tag, loopCount, blendTime, timeOffset, TimeMode.External, getProgress, _onFinished));
            if (m_CurrentPhase == null)
            {
                ExecuteNextPhase();
            }
        }

        /// <summary>
        /// Drops only the pending entries. The current phase keeps running and its stop point
        /// stays.
        /// </summary>
        public void ClearSchedule()
        {
            if (m_Schedule != null)
            {
                m_Schedule.Clear();
            }
        }

        /// <summary>
        /// Tag 0 with no resolved phase is what DestroyAfterNextLoop treats as "nothing playing".
        /// </summary>
        public void ResetPhase()
        {
            SetPhase(0, 0.0f);
        }

        /// <summary>
        /// Sets a stop point at a whole number of cycles. The current cycle is finished and then
        /// loops - 1 more are played. Example: duration 2, elapsed 3, loops 1 gives floor(3 / 2 +
        /// 1) = 2, so the phase stops at normalized 2, the end of the running cycle.
        /// </summary>
        public void DestroyAfterNextLoop(int loops = 1)
        {
            // Nothing selected, so the action finishes on its next step.
            if (m_CurrentPhase == null && m_CurrentPhaseTag == 0)
            {
                m_DestoryMode = DestoryMode.Now;
                m_DestroyParameter = 0.0f;
            }
            else
            {
                m_DestoryMode = DestoryMode.Repeat;
                float x = Scene.Timer.Time;
                x -= m_ReferenceTime;
                float y = loops;
                // With no resolved phase yet, elapsed time cannot be converted into cycles, so the
                // stop point is simply loops cycles after the reference time.
                if (m_CurrentPhase != null)
                {
                    y = x / m_CurrentPhase.Duration + loops;
                }
                m_DestroyParameter = (float)System.Math.Floor(y);
            }
        }
        /// <summary>
        /// Reverses playback direction without a jump. Example: duration 4, elapsed 1 gives factor
        /// 0.25. The reference time moves back so elapsed becomes 3 (normalized 0.75), and reversal
        /// maps this to 1 - 0.75 = 0.25, the same pose, now heading toward 0. The mapping is exact
        /// within the first cycle.
        /// </summary>
        public void RollbackCurrentPhase()
        {
            // The toggle happens even when no phase is resolved, so it still applies to the
            // entry's OnFinished argument.
            m_CurrentEntry.RevertTime = !m_CurrentEntry.RevertTime;
            if (m_CurrentPhase == null)
            {
                return;
            }
            float curTime = Scene.Timer.Time;
            float factor = (curTime - m_ReferenceTime) / m_CurrentPhase.Duration;
            m_ReferenceTime = curTime - m_CurrentPhase.Duration * (1.0f - factor);
        }

        /// <summary>
        /// Builds now only if the effect has already loaded. Otherwise EffectLoaded builds it
        /// later.
        /// </summary>
        public void AddToNode(SyraLin.Scene.Node node)
        {
            m_MasterNode = node;

            if (m_Effect == null)
            {
                return;
            }
            InitEffect();
        }

        /// <summary>
        /// Tears down the effect instance and forgets the node. The loaded effect is kept, so a
        /// later AddToNode can rebuild.
        /// </summary>
        public void RemoveFromNode(SyraLin.Scene.Node node)
        {
            DestroyEffect();
            m_MasterNode = null;
        }

        /// <summary>
        /// Runs block 0 on the master node. A false result means the phase finished with nothing
        /// queued, and the action is removed only when auto-destroy is on and a master node is
        /// attached.
        /// </summary>
        public ActionResult Execute(SyraLin.Scene.Node node)
        {
            if ((m_CurrentPhase != null) && (!ExecuteSubAction(0)))
            {
                if (m_AutoDestroy)
                {
                    if (m_MasterNode != null)
                    {
                        return ActionResult.RemoveAction;
                    }
                }
            }
            return ActionResult.None;
        }

        /// <summary>
        /// Temporarily unhooks the instance without destroying it. Sub actions come off the
        /// reference nodes, and the top-level objects are removed from the effect.
        /// </summary>
        public void NodeExcluded(SyraLin.Scene.Node node)
        {
            m_MasterNode = null;
            if (m_Effect == null)
            {
                return;
            }
            if (m_ReferenceNodes != null && m_Objects != null)
            {
                int maxRef = System.Math.Min(m_Effect.ReferenceObjectCount, m_ReferenceNodes.Length);
                for (int i = 0; i < maxRef; i++)
                {
                    if (m_SubActions[i] != null)
                    {
                        m_ReferenceNodes[i].RemoveAction(m_SubActions[i]);
                    }
                }
            }
            if (m_Objects != null)
            {
                m_Effect.RemoveTopLevelObjects(this);
            }
        }

        /// <summary>
        /// Reverse of NodeExcluded. If the instance was never built it is built now; otherwise the
        /// same sub actions and objects are hooked back on.
        /// </summary>
        public void NodeIncluded(SyraLin.Scene.Node node)
        {
            m_MasterNode = node;
            if (m_Effect == null)
            {
                return;
            }
            if (m_Objects == null)
            {
                InitEffect();
                return;
            }
            if (m_ReferenceNodes != null)
            {
                int maxRef = System.Math.Min(m_Effect.ReferenceObjectCount, m_ReferenceNodes.Length);
                for (int i = 0; i < maxRef; i++)
                {
                    if (m_SubActions[i] != null)
                    {
                        m_ReferenceNodes[i].AddAction(m_SubActions[i]);
                    }
                }
            }
            m_Effect.AddTopLevelObjects(this);
        }

        /// <summary>
        /// Starts the head of the schedule. The schedule must be non-empty, because Queue.Dequeue
        /// throws on an empty queue.
        /// </summary>
        protected void ExecuteNextPhase()
        {
            m_CurrentEntry = m_Schedule.Dequeue();
            m_TimeMode = m_CurrentEntry.TimeMode;
            // SetPhase clears the stop mode, so the stop point must be set after it.
            SetPhase(m_CurrentEntry.Tag, m_CurrentEntry.BlendTime, m_CurrentEntry.Offset);
            // Zero, negative and 1 all play a single cycle.
            if (m_CurrentEntry.LoopCount <= 1)
            {
                DestroyAfterNextLoop(1);
            }
            else if (m_CurrentEntry.LoopCount == Int32.MaxValue)
            {
                // Endless looping forces Loop mode even for an External entry, so the progress
                // callback is not used.
                m_TimeMode = TimeMode.Loop;
                m_DestoryMode = DestoryMode.None;
            }
            else
            {
                DestroyAfterNextLoop(m_CurrentEntry.LoopCount);
            }
        }

        /// <summary>
        /// Steps the current phase for one caller: id 0 is the master node, and 1..n are sub
        /// actions. Returns false once the phase has finished with nothing queued. Every caller
        /// recomputes the position from the clock, so several calls in one frame see the same
        /// position.
        /// </summary>
        internal bool ExecuteSubAction(int id)
        {
            if (m_DestoryMode == DestoryMode.Now)
            {
                return false;
            }
            // No phase resolved yet, so report "still running" without doing anything.
            if (m_CurrentPhase == null)
            {
                return true;
            }
            bool stopping = false;
            float curTime = Scene.Timer.Time;
            if (m_TimeMode == TimeMode.External)
            {
                curTime = m_CurrentEntry.GetProgress();
                // Exact equality, so the callback must return 1.0 itself to end the phase. Values
                // above 1 keep it running.
                if (curTime == 1.0f)
                {
                    stopping = true;
                }
            }
            else
            {
                // The scene time is pinned to the stop time before normalization, so the final
                // position is exact and does not depend on frame timing.
                if (m_DestoryMode == DestoryMode.Time && curTime >= m_DestroyParameter)
                {
                    curTime = m_DestroyParameter;
                    stopping = true;
                }
                // Normalizes to cycles. Example: reference 10, now 13, duration 2 gives 1.5.
                curTime -= m_ReferenceTime;
                curTime /= m_CurrentPhase.Duration;
                // Pinned to the stop cycle. For example, 2 cycles clamps below to exactly 1, the
                // end pose.
                if (m_DestoryMode == DestoryMode.Repeat && curTime >= m_DestroyParameter)
                {
                    curTime = m_DestroyParameter;
                    stopping = true;
                }
                if (stopping)
                {
                    // This assignment persists until the next entry sets its own mode.
                    m_TimeMode = TimeMode.Clamp;
                }
                switch (m_TimeMode)
                {
                    case TimeMode.Loop:
                        // The C# remainder keeps the sign, so 1.5 becomes 0.5 but -0.25 stays
                        // -0.25 before a delayed start.
                        curTime = curTime % 1.0f;
                        break;
                    case TimeMode.Clamp:
                        curTime = MathTools.Clamp(curTime, 0.0f, 1.0f);
                        break;
                }
                // Applied after clamping or wrapping, so reversed playback stays in the same
                // range.
                if (m_CurrentEntry.RevertTime)
                {
                    curTime = 1.0f - curTime;
                }
            }
            // Converts back to seconds inside the phase for drivers that read m_PhaseTimer.
            m_fPhaseTime = curTime * m_CurrentPhase.Duration;
            // Stepping updates Time and Delta from m_fPhaseTime. A repeat call with the same
            // position gives a Delta of 0.
            m_PhaseTimer.Step();
            MasterActionContext ctx = MasterActionContext.Current;
            // Exposes the normalized position through the shared current context before any block
            // runs.
            ctx.Progress = curTime;
            if (!stopping)
            {
                // Out-of-range ids are ignored by Phase.ExecuteBlock.
                m_CurrentPhase.ExecuteBlock(id);
            }
            else
            {
                // Whichever caller detects the stop runs every block once at the final position,
                // so all nodes land on their end values in the same step.
                m_CurrentPhase.ExecuteAll();
                if (m_CurrentEntry.OnFinished != null)
                {
                    // Copied into locals because ExecuteNextPhase below overwrites m_CurrentEntry
                    // before the deferred event runs.
                    bool isRollback = m_CurrentEntry.RevertTime;
                    Action<bool> finished = m_CurrentEntry.OnFinished;
                    if (m_Scene != null)
                    {
                        // Deferred through the scene. Nothing is called when m_Scene is null.
                        m_Scene.AddSceneEvent(() =>
                        {
                            // The callback is skipped if DestroyEffect ran between scheduling and
                            // delivery.
                            if (!m_bIsDestroyed)
                            {
                                finished(isRollback);
                            }
                        });
                    }
                }
                // Chains straight into the next queued phase, and the action keeps running.
                if (m_Schedule != null && m_Schedule.Count > 0)
                {
                    ExecuteNextPhase();
                    return true;
                }
                if (m_AutoDestroy)
                {
                    // Detached sub actions return RemoveAction on their next step, so each
                    // reference node drops its own action.
                    for (int i = 0; i < m_SubActions.Length; i++)
                    {
                        if (m_SubActions[i] != null)
                        {
                            m_SubActions[i].Detach();
                            m_SubActions[i] = null;
                        }
                    }
                }

                // Further calls from any node now return false immediately. With auto-destroy off,
                // the last written values simply stay.
                m_DestoryMode = DestoryMode.Now;
                return false;
            }
            return true;
        }


        /// <summary>
        /// Resource-manager callback. It tears down any previous instance and builds only when a
        /// master node is present. DestroyEffect also empties the schedule, but m_CurrentPhaseTag,
        /// m_CurrentEntry and buffered properties survive, so a phase chosen before loading is
        /// still resolved.
        /// </summary>
        protected void EffectLoaded(Effect effect, object context)
        {
            DestroyEffect();
            m_Effect = effect;
            if (m_MasterNode == null)
            {
                return;
            }
            InitEffect();
        }


        /// <summary>
        /// Precondition: m_Effect and m_MasterNode are both set. After this runs, m_Objects is
        /// non-null and the SetProperty overloads act immediately.
        /// </summary>
        protected void InitEffect()
        {
            // Assigned first, so the replayed SetProperty calls below go straight to the setters
            // instead of being buffered again.
            m_Objects = new object[m_Effect.ObjectCount];
            // Sub action i gets id i + 1, because id 0 is the master node's block.
            m_SubActions = new MasterSubAction[m_Effect.SubActionCount];
            for (int i = 0; i < m_SubActions.Length; i++)
            {
                m_SubActions[i] = m_SubActions[i] = new MasterSubAction(this, i + 1);
            }
            m_Objects[0] = m_MasterNode;
            if (m_ReferenceNodes != null)
            {
                int maxRef = System.Math.Min(m_Effect.ReferenceObjectCount, m_ReferenceNodes.Length);
                for (int i = 0; i < maxRef; i++)
                {
                    // Object slot i + 1 and sub action i belong to the same reference node, so its
                    // block index matches its object slot.
                    m_Objects[i + 1] = m_ReferenceNodes[i];
                    m_ReferenceNodes[i].AddAction(m_SubActions[i]);
                }
            }
            // The effect fills the remaining object slots, and the objects are created before the
            // phases that drive them.
            m_Effect.CreateObjects(m_Scene, m_SoundScene, m_ResManager, this);
            // Phases bind their drivers to the object array, so the array must be complete first.
            m_Phases = m_Effect.CreatePhases(m_Objects);

            // Resolves a tag stored by SetPhase before loading, or clears the phase if no phase
            // has that tag.
            int slot = m_Effect.GetPhaseByTag(m_CurrentPhaseTag);
            if (slot != -1)
            {
                m_CurrentPhase = m_Phases[slot];
            }
            else
            {
                m_CurrentPhase = null;
            }

            // Replays writes in call order, so of two writes to the same property the later one is
            // applied last.
            if (m_UpdateProperties != null)
            {
                for (int i = 0; i < m_UpdateProperties.Count; i++)
                {
                    uint objectTag = m_UpdateProperties[i].ObjectTag;
                    uint propertyTag = m_UpdateProperties[i].PropertyTag;
                    object data = m_UpdateProperties[i].Value;
                    switch (m_UpdateProperties[i].Type)
                    {
                        case PropType.Boolean:
                            SetProperty(objectTag, propertyTag, (bool)data);
                            break;
                        case PropType.CoordinateSystem:
                            SetProperty(objectTag, propertyTag, (CoordinateSystem)data);
                            break;
                        case PropType.Int32:
                            SetProperty(objectTag, propertyTag, (int)data);
                            break;
                        case PropType.Single:
                            SetProperty(objectTag, propertyTag, (float)data);
                            break;
                        case PropType.UInt32:
                            SetProperty(objectTag, propertyTag, (uint)data);
                            break;
                        case PropType.Vector2:
                            SetProperty(objectTag, propertyTag, (Vector2)data);
                            break;
                        case PropType.Vector3:
                            SetProperty(objectTag, propertyTag, (Vector3)data);
                            break;
                        case PropType.Vector4:
                            SetProperty(objectTag, propertyTag, (Vector4)data);
                            break;
                        case PropType.String:
                            SetProperty(objectTag, propertyTag, (string)data);
                            break;
                        case PropType.SoundIdentifier:
                            SetProperty(objectTag, propertyTag, (Sound.Identifier)data);
                            break;
                        default:
                            throw new NotImplementedException();
                    }
                }
                // The replay runs once. Later writes go directly to the objects.
                m_UpdateProperties = null;
            }
            // Re-arms deferred finish callbacks after a rebuild.
            m_bIsDestroyed = false;
            if (OnInitialized != null)
            {
                OnInitialized(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Effect object instances by slot, or null when not built.
        /// </summary>
        internal object[] Components
        {
            get
            {
                return m_Objects;
            }
        }

        internal MasterSubAction[] SubActions
        {
            get
            {
                return m_SubActions;
            }
        }

        /// <summary>
        /// Safe to call when nothing was built; then only the fields are reset and OnDestroyed is
        /// still raised. Pending schedule entries are discarded.
        /// </summary>
        protected void DestroyEffect()
        {
            if (m_Effect != null && m_Objects != null)
            {
                if (m_ReferenceNodes != null)
                {
                    int maxRef = System.Math.Min(m_Effect.ReferenceObjectCount, m_ReferenceNodes.Length);
                    for (int i = 0; i < maxRef; i++)
                    {
                        // Nulling here makes the teardown idempotent for reference nodes already
                        // handled.
                        if (m_SubActions[i] != null)
                        {
                            m_ReferenceNodes[i].RemoveAction(m_SubActions[i]);
                            m_SubActions[i] = null;
                        }
                    }
                }
                m_Effect.DestroyObjects(this);
            }
            m_Objects = null;
            m_SubActions = null;
            m_CurrentPhase = null;
            m_Schedule = null;
            m_Phases = null;
            // Makes any finish callback still waiting in the scene a no-op.
            m_bIsDestroyed = true;
            if (OnDestroyed != null)
            {
                OnDestroyed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Driver that does nothing and can always run, shared through a single static instance.
        /// </summary>
        internal class EmptyDriver : IDriver
        {
            /// <summary>
            /// Del leaves Driver returning null until Create or VersionChangeInit replaces it.
            /// </summary>
            [SyraLin.Base.MergerCustomReset]
            internal static void VersionChangeReset()
            {
                Del();
            }

            internal static void VersionChangeRestart()
            {
                Create();
            }

            /// <summary>
            /// Counts the reset on the frontend version manager before recreating the instance.
            /// </summary>
            internal static void VersionChangeInit()
            {
                IncrementResetCounter();
                Create();
            }

            private static EmptyDriver sDriver = new EmptyDriver();
            public static EmptyDriver Driver
            {
                get
                {
                    return sDriver;
                }
            }

            public bool CanExecute
            {
                get { return true; }
            }

            public static void Del()
            {
                sDriver = null;
            }

            public static void Create()
            {
                sDriver = new EmptyDriver();
            }

            public void Execute()
            {
            }

            /// <summary>
            /// The flags stop the JIT from inlining or optimizing this method.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
            public static void IncrementResetCounter()
            {
                Frontend.VersionManager.ResetCounter++;
            }
        }

        /// <summary>
        /// Pulls a float from the source delegate and pushes it into the target setter each time it
        /// runs.
        /// </summary>
        internal class SingleDriver : IDriver
        {
            private RequestSingle m_Source;
            private SetSingle m_Target;

            public SingleDriver(RequestSingle source, SetSingle target)
            {
                m_Source = source;
                m_Target = target;
            }
            /// <summary>
            /// Both delegates must be set. PhaseBlock in this file calls Execute without checking
            /// this.
            /// </summary>
            public bool CanExecute
            {
                get
                {
                    return m_Target != null && m_Source != null;
                }
            }
            public void Execute()
            {
                m_Target(m_Source());
            }
        }

        /// <summary>
        /// Same pull-and-push pattern as SingleDriver, for int values.
        /// </summary>
        internal class Int32Driver : IDriver
        {
            private RequestInt32 m_Source;
            private SetInt32 m_Target;

            public Int32Driver(RequestInt32 source, SetInt32 target)
            {
                m_Source = source;
                m_Target = target;
            }
            public bool CanExecute
            {
                get
                {
                    return m_Target != null && m_Source != null;
                }
            }
            public void Execute()
            {
                m_Target(m_Source());
            }
        }

        /// <summary>
        /// Same pattern, for uint values.
        /// </summary>
        internal class UInt32Driver : IDriver
        {
            private RequestUInt32 m_Source;
            private SetUInt32 m_Target;

            public UInt32Driver(RequestUInt32 source, SetUInt32 target)
            {
                m_Source = source;
                m_Target = target;
            }
            public bool CanExecute
            {
                get
                {
                    return m_Target != null && m_Source != null;
                }
            }
            public void Execute()
            {
                m_Target(m_Source());
            }
        }

        /// <summary>
        /// Same pattern, for bool values.
        /// </summary>
        internal class BooleanDriver : IDriver
        {
            private RequestBoolean m_Source;
            private SetBoolean m_Target;

            public BooleanDriver(RequestBoolean source, SetBoolean target)
            {
                m_Source = source;
                m_Target = target;
            }
            public bool CanExecute
            {
                get
                {
                    return m_Target != null && m_Source != null;
                }
            }
            public void Execute()
            {
                m_Target(m_Source());
            }
        }

        /// <summary>
        /// Same pattern, for Vector2 values.
        /// </summary>
        internal class Vector2Driver : IDriver
        {
            private RequestVector2 m_Source;
            private SetVector2 m_Target;

            public Vector2Driver(RequestVector2 source, SetVector2 target)
            {
                m_Source = source;
                m_Target = target;
            }
            public bool CanExecute
            {
                get
                {
                    return m_Target != null && m_Source != null;
                }
            }
            public void Execute()
            {
                m_Target(m_Source());
            }
        }

        /// <summary>
        /// Same pattern, for Vector3 values.
        /// </summary>
        internal class Vector3Driver : IDriver
        {
            private RequestVector3 m_Source;
            private SetVector3 m_Target;

            public Vector3Driver(RequestVector3 source, SetVector3 target)
            {
                m_Source = source;
                m_Target = target;
            }
            public bool CanExecute
            {
                get
                {
                    return m_Target != null && m_Source != null;
                }
            }
            public void Execute()
            {
                m_Target(m_Source());
            }
        }

        /// <summary>
        /// Same pattern, for Vector4 values.
        /// </summary>
        internal class Vector4Driver : IDriver
        {
            private RequestVector4 m_Source;
            private SetVector4 m_Target;

            public Vector4Driver(RequestVector4 source, SetVector4 target)
            {
                m_Source = source;
                m_Target = target;
            }
            public bool CanExecute
            {
                get
                {
                    return m_Target != null && m_Source != null;
                }
            }
            public void Execute()
            {
                m_Target(m_Source());
            }
        }

        /// <summary>
        /// Same pattern, for CoordinateSystem values.
        /// </summary>
        internal class CoordinateSystemDriver : IDriver
        {
            private RequestCoordinateSystem m_Source;
            private SetCoordinateSystem m_Target;

            public CoordinateSystemDriver(RequestCoordinateSystem source, SetCoordinateSystem target)
            {
                m_Source = source;
                m_Target = target;
            }
            public bool CanExecute
            {
                get
                {
                    return m_Target != null && m_Source != null;
                }
            }
            public void Execute()
            {
                m_Target(m_Source());
            }
        }

        /// <summary>
        /// Same pattern, for sound identifiers.
        /// </summary>
        internal class SoundIdentifierDriver : IDriver
        {
            private RequestSoundIdentifier m_Source;
            private SetSoundIdentifier m_Target;

            public SoundIdentifierDriver(RequestSoundIdentifier source, SetSoundIdentifier target)
            {
                m_Source = source;
                m_Target = target;
            }
            public bool CanExecute
            {
                get
                {
                    return m_Target != null && m_Source != null;
                }
            }
            public void Execute()
            {
                m_Target(m_Source());
            }
        }


        /// <summary>
        /// A unit of work inside a phase block, run once per block execution.
        /// </summary>
        internal interface IDriver
        {
            void Execute();
            bool CanExecute
            {
                get;
            }
        }

        /// <summary>
        /// Returns the setter delegate for a property of an effect object, or null when the tag
        /// matches no slot or the object exposes no property access.
        /// </summary>
        protected object GetProp(uint objectTag, uint propertyTag)
        {
            int objectSlot = m_Effect.GetObjectSlotByTag(objectTag);
            if (objectSlot == -1)
            {
                return null;
            }
            INodePropertyAccess access = m_Objects[objectSlot] as INodePropertyAccess;
            if (access == null)
            {
                return null;
            }
            return access.GetSetDelegate(propertyTag);
        }

        /// <summary>
        /// The list is created on first use. Duplicates are kept.
        /// </summary>
        protected void SaveProp(uint objectTag, uint propertyTag, PropType type, object value)
        {
            if (m_UpdateProperties == null)
            {
                m_UpdateProperties = new List<PropEntry>();
            }
            m_UpdateProperties.Add(new PropEntry(objectTag, propertyTag, type, value));
        }

        /// <summary>
        /// Buffers the value until the instance is built. Otherwise it writes at once through the
        /// object's setter.
        /// </summary>
        public void SetProperty(uint objectTag, uint propertyTag, float value)
        {
            if (m_Objects == null)
            {
                SaveProp(objectTag, propertyTag, PropType.Single, value);
                return;
            }
            // If the property's setter takes another type, the cast yields null and the write is
            // dropped without error.
            SetSingle setter = GetProp(objectTag, propertyTag) as SetSingle;
            if (setter != null)
            {
                setter(value);
            }
        }

        /// <summary>
        /// Same as the float overload, with an int setter.
        /// </summary>
        public void SetProperty(uint objectTag, uint propertyTag, int value)
        {
            if (m_Objects == null)
            {
                SaveProp(objectTag, propertyTag, PropType.Int32, value);
                return;
            }
            SetInt32 setter = GetProp(objectTag, propertyTag) as SetInt32;
            if (setter != null)
            {
                setter(value);
            }
        }

        /// <summary>
        /// Same as the float overload, with a uint setter.
        /// </summary>
        public void SetProperty(uint objectTag, uint propertyTag, uint value)
        {
            if (m_Objects == null)
            {
                SaveProp(objectTag, propertyTag, PropType.UInt32, value);
                return;
            }
            SetUInt32 setter = GetProp(objectTag, propertyTag) as SetUInt32;
            if (setter != null)
            {
                setter(value);
            }
        }

        /// <summary>
        /// Same as the float overload, with a bool setter.
        /// </summary>
        public void SetProperty(uint objectTag, uint propertyTag, bool value)
        {
            if (m_Objects == null)
            {
                SaveProp(objectTag, propertyTag, PropType.Boolean, value);
                return;
            }
            SetBoolean setter = GetProp(objectTag, propertyTag) as SetBoolean;
            if (setter != null)
            {
                setter(value);
            }
        }

        /// <summary>
        /// Same as the float overload, with a string setter.
        /// </summary>
        public void SetProperty(uint objectTag, uint propertyTag, string value)
        {
            if (m_Objects == null)
            {
                SaveProp(objectTag, propertyTag, PropType.String, value);
                return;
            }
            SetString setter = GetProp(objectTag, propertyTag) as SetString;
            if (setter != null)
            {
                setter(value);
            }
        }

        /// <summary>
        /// Same as the float overload, with a Vector2 setter.
        /// </summary>
        public void SetProperty(uint objectTag, uint propertyTag, Vector2 value)
        {
            if (m_Objects == null)
            {
                SaveProp(objectTag, propertyTag, PropType.Vector2, value);
                return;
            }
            SetVector2 setter = GetProp(objectTag, propertyTag) as SetVector2;
            if (setter != null)
            {
                setter(value);
            }
        }

        /// <summary>
        /// Same as the float overload, with a Vector3 setter.
        /// </summary>
        public void SetProperty(uint objectTag, uint propertyTag, Vector3 value)
        {
            if (m_Objects == null)
            {
                SaveProp(objectTag, propertyTag, PropType.Vector3, value);
                return;
            }
            SetVector3 setter = GetProp(objectTag, propertyTag) as SetVector3;
            if (setter != null)
            {
                setter(value);
            }
        }

        /// <summary>
        /// Same as the float overload, with a Vector4 setter.
        /// </summary>
        public void SetProperty(uint objectTag, uint propertyTag, Vector4 value)
        {
            if (m_Objects == null)
            {
                SaveProp(objectTag, propertyTag, PropType.Vector4, value);
                return;
            }
            SetVector4 setter = GetProp(objectTag, propertyTag) as SetVector4;
            if (setter != null)
            {
                setter(value);
            }
        }

        /// <summary>
        /// Same as the float overload, with a CoordinateSystem setter.
        /// </summary>
        public void SetProperty(uint objectTag, uint propertyTag, CoordinateSystem value)
        {
            if (m_Objects == null)
            {
                SaveProp(objectTag, propertyTag, PropType.CoordinateSystem, value);
                return;
            }
            SetCoordinateSystem setter = GetProp(objectTag, propertyTag) as SetCoordinateSystem;
            if (setter != null)
            {
                setter(value);
            }
        }

        /// <summary>
        /// Same as the float overload, with a sound identifier setter.
        /// </summary>
        public void SetProperty(uint objectTag, uint propertyTag, Sound.Identifier value)
        {
            if (m_Objects == null)
            {
                SaveProp(objectTag, propertyTag, PropType.SoundIdentifier, value);
                return;
            }
            SetSoundIdentifier setter = GetProp(objectTag, propertyTag) as SetSoundIdentifier;
            if (setter != null)
            {
                setter(value);
            }
        }

        /// <summary>
        /// Ordered list of drivers run as one unit. A block's index is the id of the node action
        /// that runs it.
        /// </summary>
        internal class PhaseBlock
        {
            private IDriver[] m_Drivers;

            public PhaseBlock(IDriver[] drivers)
            {
                m_Drivers = drivers;
            }

            public void Execute()
            {
                for (int i = 0; i < m_Drivers.Length; i++)
                {
                    m_Drivers[i].Execute();
                }
            }
        }

        /// <summary>
        /// One phase: its blocks, indexed by node-action id, and the length of one cycle in
        /// scene-time units.
        /// </summary>
        internal class Phase
        {
            private PhaseBlock[] m_Blocks;
            private float m_Duration;

            public Phase(PhaseBlock[] blocks, float duration)
            {
                m_Blocks = blocks;
                m_Duration = duration;
            }

            public void ExecuteBlock(int id)
            {
                // An id with no block, such as a sub action beyond the block count, does nothing.
                if (id >= 0 && id < m_Blocks.Length)
                {
                    m_Blocks[id].Execute();
                }

            }

            public void ExecuteAll()
            {
                for (int i = 0; i < m_Blocks.Length; i++)
                {
                    m_Blocks[i].Execute();
                }
            }

            public float Duration
            {
                get
                {
                    return m_Duration;
                }
            }
        }

        /// <summary>
        /// Timer that follows the phase position instead of wall time. Time and Delta change only
        /// when Step is called.
        /// </summary>
        public class PhaseTimer : ITimer
        {
            protected float m_fTime = 0.0f;
            protected float m_fDelta = 0.0f;
            protected Func<float> m_TimeFunc;
            protected float m_fLastTime;
            public PhaseTimer(Func<float> _timeFunc)
            {
                m_TimeFunc = _timeFunc;
            }

            public float Time
            {
                get
                {
                    return m_fTime;
                }
            }

            public float Delta
            {
                get
                {
                    return m_fDelta;
                }
            }

            public float GetTime()
            {
                return m_fTime;
            }
            /// <summary>
            /// Delta is the change since the previous step, so it is negative when a loop wraps or
            /// playback runs backwards. Example: 1.8 then 0.2 gives -1.6. Because both values start
            /// at 0, Time always equals the latest phase time.
            /// </summary>
            public void Step()
            {
                float time = m_TimeFunc();
                m_fDelta = time - m_fLastTime;
                m_fLastTime = time;
                m_fTime = m_fTime + m_fDelta;
            }
        }

        /// <summary>
        /// Returns the value given to the constructor, unchanged.
        /// </summary>
        public int BaseSortOrder
        {
            get
            {
                return m_BaseSortOrder;
            }
        }

        /// <summary>
        /// True after DestroyEffect and false after InitEffect. Only deferred finish callbacks read
        /// it.
        /// </summary>
        private bool m_bIsDestroyed;
    }

    /// <summary>
    /// Node action placed on a reference node. It runs that node's block of the master's current
    /// phase.
    /// </summary>
    internal class MasterSubAction : INodeAction
    {
        private MasterAction m_MasterAction;
        private int m_Id;

        public MasterSubAction(MasterAction masterAction, int id)
        {
            m_MasterAction = masterAction;
            m_Id = id;
        }

        public void AddToNode(SyraLin.Scene.Node node)
        {

        }

        public void RemoveFromNode(SyraLin.Scene.Node node)
        {

        }

        /// <summary>
        /// After Detach it asks its node to remove it. Until then it always returns None, because
        /// stopping is handled through the master node.
        /// </summary>
        public ActionResult Execute(SyraLin.Scene.Node node)
        {
            if (m_MasterAction == null)
            {
                return ActionResult.RemoveAction;
            }
            m_MasterAction.ExecuteSubAction(m_Id);
            return ActionResult.None;
        }

        public void NodeExcluded(SyraLin.Scene.Node node)
        {

        }

        public void NodeIncluded(SyraLin.Scene.Node node)
        {

        }

        /// <summary>
        /// Breaks the link so the next Execute returns RemoveAction.
        /// </summary>
        internal void Detach()
        {
            m_MasterAction = null;
        }
    }
}
