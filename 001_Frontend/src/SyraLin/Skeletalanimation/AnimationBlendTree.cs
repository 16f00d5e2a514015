/*
 * Loads skeletal animation data from a binary stream and drives it through a tree of blend nodes.
 * AnimationData reads, in stream order, a header, the skeleton, every animation, an optional
 * super-parent matrix and any payloads. Each node is prepared, then updated per frame: animation
 * leaves push a sampled pose onto a MixingStack, and combining nodes update their children and let
 * the stack mix them. Update returns the node that should take the caller's slot, with null
 * removing it. Several classes keep a static Random for randomized start times, which their
 * version-change hooks clear or recreate.
 */
using Frontend;

using SyraLin.Base;
using SyraLin.Control;
using SyraLin.Math;
using SyraLin.Skeletalanimation.Payloads;

using Math = System.Math;
using System;
using System.IO;

namespace SyraLin.Skeletalanimation
{
    /// <summary>
    /// Holds only a static Random and the hooks that clear it, recreate it or count resets around
    /// it.
    /// </summary>
    internal class AnimationBlendTreeSimple
    {
        /// <summary>
        /// Leaves s_Random null until VersionChangeRestart or VersionChangeInit recreates it.
        /// </summary>
        [SyraLin.Base.MergerCustomReset]
        internal static void VersionChangeReset()
        {
            ClearRandom();
        }

        internal static void VersionChangeRestart()
        {
            ResetRandom();
        }

        /// <summary>
        /// Bumps the global VersionManager.ResetCounter, then recreates the Random.
        /// </summary>
        internal static void VersionChangeInit()
        {
            IncrementResetCounter();
            ResetRandom();
        }

        protected static Random s_Random = new Random();

        public static void ClearRandom()
        {
            s_Random = null;
        }

        public static void ResetRandom()
        {
            AnimationBlendTreeSimple.s_Random = new Random();
        }

        /// <summary>
        /// The attribute keeps the counter increment as a real, unoptimized call instead of letting
        /// it be inlined.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        public static void IncrementResetCounter()
        {
            VersionManager.ResetCounter++;
        }
    }

    /// <summary>
    /// Destructible structure containing all animation informations for a single
    /// animation. Meaning, there's a single animation usually containing tracks for
    /// all bones possibly influenced by this animatino. This animation contains
    /// all key frames for all its bones. The overall animation structure resembles
    /// something like a piano-roll.
    /// Bone tracks themselves accumulate in an array of 
    /// </summary>
    public class AnimationData
    {
        protected Skeleton m_Skeleton;
        protected Animation[] m_Animations;
        /// <summary>
        /// Allocated only for data version 4 and later; stays null for older data.
        /// </summary>
        protected AnimationPayload[] m_Payloads;

        /// <summary>
        /// Load animations / skeleton of XA file.
        /// </summary>
        public AnimationData(string _sPath, BinaryReader _reader)
        {
            // Every value is read strictly in stream order, so reordering or dropping any read
            // shifts all later data.
            _reader.ReadInt32(); // Unknown
            int version = _reader.ReadInt32(); // Version(?)
            int jointCount = _reader.ReadInt32(); // # of joints in skeleton

                var icAnimations = _reader.ReadInt32(); // # of animations

            int payloadCount = 0;

            // The payload count sits in the header, but payload bodies are read only after the
            // skeleton, animations and matrix.
            if (version >= 4)
            {
                payloadCount = _reader.ReadInt32();
                m_Payloads = new AnimationPayload[payloadCount];
            }

            // Construct skeleton
            m_Skeleton = new Skeleton(jointCount, version, _reader);

            // Construct animations themselves
            m_Animations = new Animation[icAnimations];

            // Each animation consumes its own block and needs the joint count to know how many
            // per-joint track counts to read.
            for (var i = 0; i < m_Animations.Length; i++)
            {
                m_Animations[i] = new Animation(jointCount, version, _reader);
            }

            // Version 3 and later append a 4x4 matrix, stored row by row from M11 to M44, that
            // becomes the skeleton's SuperParent.
            if (version >= 3)
            {
                Matrix m;
                m.M11 = _reader.ReadSingle ();
                m.M12 = _reader.ReadSingle ();
                m.M13 = _reader.ReadSingle ();
                m.M14 = _reader.ReadSingle ();
                m.M21 = _reader.ReadSingle ();
                m.M22 = _reader.ReadSingle ();
                m.M23 = _reader.ReadSingle ();
                m.M24 = _reader.ReadSingle ();
                m.M31 = _reader.ReadSingle ();
                m.M32 = _reader.ReadSingle ();
                m.M33 = _reader.ReadSingle ();
                m.M34 = _reader.ReadSingle ();
                m.M41 = _reader.ReadSingle ();
                m.M42 = _reader.ReadSingle ();
                m.M43 = _reader.ReadSingle ();
                m.M44 = _reader.ReadSingle ();
                m_Skeleton.SuperParent = m;
            }
            // Each payload starts with its type and name hash. Only Sound is known; any other type
            // aborts loading with NotImplementedException, leaving the rest of the stream unread.
            for (int i = 0; i < payloadCount; i++)
            {
                EPayloadType payloadType = (EPayloadType)_reader.ReadInt32();
                AnimationPayload payload = null;
                switch (payloadType)
                {
                    case EPayloadType.Sound:
                        payload = new SoundPayload();
                        break;
                    default:
                        throw new NotImplementedException();
                }
                payload.NameHash = _reader.ReadUInt32();
                payload.DeserializeWithoutChannels(_reader);

                m_Payloads[i] = payload;
            }
        }


        public Skeleton Skeleton
        {
            get
            {
                return m_Skeleton;
            }
        }


        public int JointNumber
        {
            get { return this.m_Skeleton.JointNumer; }
        }

        /// <summary>
        /// Returns the first animation, in file order, whose tag list contains the tag; null when
        /// none does or no animations were loaded.
        /// </summary>
        public Animation GetAnimationByTag(uint animationTag)
        {
            if (( m_Animations == null ) || ( m_Animations.Length == 0 ))
                return null;

            foreach (var a in m_Animations)
            {
                foreach (var tag in a.Tags)
                {
                    if (tag == animationTag)
                        return a;
                }
            }
            return null;
        }

    }

    /// <summary>
    /// Prepare runs before updates. Update pushes or combines poses on the mixing stack and returns
    /// the node that replaces this one in its parent; null drops it.
    /// </summary>
    public abstract class BlendTreeNode
    {
        public abstract bool IsReady { get; }

        public abstract void Prepare();

        public abstract BlendTreeNode Update(MixingStack stack, Controller controller);
    }

    /// <summary>
    /// Leaf that samples one animation, looked up by tag in the shared AnimationData, into a new
    /// stack entry on each update.
    /// </summary>
    public class AnimationBlendTreeNode : BlendTreeNode
    {
        private AnimationData m_Data;
        private uint m_Tag;

        protected Animation m_Animation;
        protected Sampler m_Sampler = new Sampler();

        public AnimationBlendTreeNode(AnimationData data, uint tag)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            m_Data = data;
            m_Tag = tag;
        }

        public override bool IsReady
        {
            get { return true; }
        }

        /// <summary>
        /// Binds the sampler to the skeleton on every call, but looks up the animation only while
        /// none is found; an unknown tag leaves m_Animation null, so later calls retry the lookup.
        /// </summary>
        public override void Prepare()
        {
            m_Sampler.SetSkeleton(m_Data.Skeleton);
            if (m_Animation == null)
            {
                m_Animation = m_Data.GetAnimationByTag(m_Tag);
                if (m_Animation != null)
                    m_Sampler.PrepareFullSkeleton(m_Animation, false);
            }
        }

        /// <summary>
        /// Pushes a fresh stack entry, grows its float array when too small (it never shrinks),
        /// fills it with identity transforms and lets the sampler overwrite it at the current
        /// progress.
        /// </summary>
        public override BlendTreeNode Update(MixingStack stack, Controller controller)
        {
            stack.Push();

            var e = stack.GetTop();

            var count = m_Sampler.m_SkeletonSize * 4;

            // ensure size
            if (count > e.Array.Length)
                Array.Resize<float>(ref e.Array, count);

            // Each 12-float block gets zero translation, the identity quaternion (0, 0, 0, 1) and
            // unit scale, so anything the sampler does not write stays neutral.
            for (var i = 0; i < count; i += 12)
            {
                //base
                e.Array[i + 0] = 0;
                e.Array[i + 0 + 1] = 0;
                e.Array[i + 0 + 2] = 0;
                e.Array[i + 0 + 3] = 0;

                //rotation
                e.Array[i + 4 + 0] = 0;
                e.Array[i + 4 + 1] = 0;
                e.Array[i + 4 + 2] = 0;
                e.Array[i + 4 + 3] = 1;

                //scale
                e.Array[i + 8 + 0] = 1;
                e.Array[i + 8 + 1] = 1;
                e.Array[i + 8 + 2] = 1;
                e.Array[i + 8 + 3] = 1;
            }

            var progress = this.GetProgress();

            // The sampler's return value becomes the entry's blend alpha, and the written range is
            // copied so the stack knows which part of the array holds output.
            e.Alpha = this.m_Sampler.Sample(e.Array, progress);

            e.OutputBegin = m_Sampler.m_OutputBegin;
            e.OutputLength = m_Sampler.m_OutputLength;

            return this;
        }

        /// <summary>
        /// Progress is counted in animation lengths; this base version always samples at 0, so a
        /// plain node shows a fixed pose.
        /// </summary>
        internal virtual float GetProgress()
        {
            return 0f;
        }
    }

    /// <summary>
    /// Takes its progress from a caller-supplied RequestSingle delegate, invoked on every update.
    /// </summary>
    public class ControllerAnimationBlendTreeNode : AnimationBlendTreeNode
    {
        protected RequestSingle m_Progress;

        public ControllerAnimationBlendTreeNode(AnimationData data, uint tag, RequestSingle progress)
            : base(data, tag)
        {
            m_Progress = progress;
        }

        internal override float GetProgress()
        {
            return m_Progress();
        }
    }

    /// <summary>
    /// Plays its animation with Repeat addressing from a start time; progress is elapsed timer time
    /// divided by the duration and is not capped.
    /// </summary>
    public class TimedAnimationBlendTreeNode : AnimationBlendTreeNode
    {
        /// <summary>
        /// Same reset hooks as AnimationBlendTreeSimple, acting on this class's own Random.
        /// </summary>
        [SyraLin.Base.MergerCustomReset]
        internal static void VersionChangeReset()
        {
            ClearRandom();
        }

        internal static void VersionChangeRestart()
        {
            ResetRandom();
        }

        internal static void VersionChangeInit()
        {
            IncrementResetCounter();
            ResetRandom();
        }

        protected ITimer m_Timer;
        protected float m_StartTime;
        protected bool m_RandomizeStartTime;
        private static Random s_Random = new Random();

        public TimedAnimationBlendTreeNode(AnimationData data, uint tag, ITimer timer, float startTime, bool randomizeStartTime = false)
            : base(data, tag)
        {
            m_Timer = timer;
            m_StartTime = startTime;
            m_RandomizeStartTime = randomizeStartTime;
        }

        /// <summary>
        /// Optionally moves the start time back once by a random fraction of the duration. Example:
        /// duration 2 and a draw of 0.25 move it back 0.5, so progress begins at 0.25. The flag is
        /// cleared even when no animation was found, so later calls never randomize.
        /// </summary>
        public override void Prepare()
        {
            base.Prepare();
            m_Sampler.m_AddressMode = Animation.AddressMode.Repeat;
            if (m_RandomizeStartTime)
            {
                if (m_Animation != null)
                    m_StartTime -= (float)s_Random.NextDouble() * m_Animation.Duration;
                m_RandomizeStartTime = false;
            }
        }

        /// <summary>
        /// Example: start 10, timer 13 and duration 2 give progress 1.5.
        /// </summary>
        internal override float GetProgress()
        {
            if (m_Animation == null)
                return 0f;

            var progress = m_Timer.GetTime() - m_StartTime;
            progress /= m_Animation.Duration;

            return progress;
        }

        public static void ClearRandom()
        {
            s_Random = null;
        }

        public static void ResetRandom()
        {
            TimedAnimationBlendTreeNode.s_Random = new Random();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        public static void IncrementResetCounter()
        {
            VersionManager.ResetCounter++;
        }
    }

    /// <summary>
    /// Timed node that stays idle until PlayOnce or Loop: while m_Repeats is at its default 0,
    /// progress stays 0. PlayOnce and Loop restart from the timer's current time, and Stop sends
    /// progress back to 0.
    /// </summary>
    public class ComplexAnimationBlendTreeNode : AnimationBlendTreeNode
    {
        /// <summary>
        /// Same reset hooks, on this class's own Random, which Loop and Prepare draw from.
        /// </summary>
        [SyraLin.Base.MergerCustomReset]
        internal static void VersionChangeReset()
        {
            ClearRandom();
        }

        internal static void VersionChangeRestart()
        {
            ResetRandom();
        }

        internal static void VersionChangeInit()
        {
            IncrementResetCounter();
            ResetRandom();
        }

        protected ITimer m_Timer;
        protected float m_StartTime;
        protected bool m_RandomizeStartTime;
        protected int m_Repeats;
        private static Random s_Random = new Random();

        public ComplexAnimationBlendTreeNode(AnimationData data, uint tag, ITimer timer)
            : base(data, tag)
        {
            m_Timer = timer;
            m_RandomizeStartTime = true;
        }

        /// <summary>
        /// Chooses Clamp for one pass or none and Repeat for several. A pending random start offset
        /// is used only when repeating and only once, whether Loop or Prepare consumes it.
        /// </summary>
        public override void Prepare()
        {
            base.Prepare();
            if (m_Repeats <= 1)
            {
                m_Sampler.m_AddressMode = Animation.AddressMode.Clamp;
            }
            else
            {
                m_Sampler.m_AddressMode = Animation.AddressMode.Repeat;
                if (m_RandomizeStartTime)
                {
                    if (m_Animation != null)
                        m_StartTime -= (float)s_Random.NextDouble() * m_Animation.Duration;
                    m_RandomizeStartTime = false;
                }
            }
        }

        /// <summary>
        /// Once m_Repeats whole passes have elapsed, progress is pinned to 1. Example: with 3
        /// repeats, 2.7 is returned as is, while 3.2 floors to 3 and returns 1.
        /// </summary>
        internal override float GetProgress()
        {
            if (m_Animation == null)
                return 0f;
            if (m_Repeats == 0)
                return 0f;

            var progress = m_Timer.GetTime() - m_StartTime;
            progress /= m_Animation.Duration;

            int num = (int)System.Math.Floor(progress);

            if (num >= m_Repeats)
                return 1f;

            return progress;
        }

        /// <summary>
        /// One clamped pass starting now; with m_Repeats at 1, progress stays at 1 once the pass
        /// ends.
        /// </summary>
        public void PlayOnce()
        {
            m_Sampler.m_AddressMode = Animation.AddressMode.Clamp;
            m_StartTime = m_Timer.Time;
            m_Repeats = 1;
        }

        public void Stop()
        {
            m_Repeats = 0;
        }

        /// <summary>
        /// Restarts repeating playback now for count passes, by default int.MaxValue. If the
        /// animation is not loaded yet, the random offset stays pending and Prepare applies it when
        /// count is above 1.
        /// </summary>
        public void Loop(bool randomizeStartTime = true, int count = int.MaxValue)
        {
            m_RandomizeStartTime = randomizeStartTime;
            m_Sampler.m_AddressMode = Animation.AddressMode.Repeat;
            m_StartTime = m_Timer.Time;
            m_Repeats = count;
            if (m_RandomizeStartTime && m_Animation != null)
            {
                m_StartTime -= (float)s_Random.NextDouble() * m_Animation.Duration;
                m_RandomizeStartTime = false;
            }
        }

        public static void ClearRandom()
        {
            s_Random = null;
        }

        public static void ResetRandom()
        {
            ComplexAnimationBlendTreeNode.s_Random = new Random();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        public static void IncrementResetCounter()
        {
            VersionManager.ResetCounter++;
        }
    }

    /// <summary>
    /// Plays from a given start time with Clamp addressing; progress keeps growing past 1, but the
    /// node stays in the tree.
    /// </summary>
    public class ClampedAnimationBlendTreeNode : AnimationBlendTreeNode
    {
        protected ITimer m_Timer;
        protected float m_StartTime;

        public ClampedAnimationBlendTreeNode(AnimationData data, uint tag, ITimer timer, float startTime)
            : base(data, tag)
        {
            m_Timer = timer;
            m_StartTime = startTime;
        }

        public override void Prepare()
        {
            base.Prepare();
            m_Sampler.m_AddressMode = Animation.AddressMode.Clamp;
        }

        internal override float GetProgress()
        {
            if (m_Animation == null)
                return 0f;

            var progress = m_Timer.GetTime() - m_StartTime;
            progress /= m_Animation.Duration;

            return progress;
        }
    }

    /// <summary>
    /// Clamped playback that removes itself from the tree once finished.
    /// </summary>
    public class PlayOnceAnimationBlendTreeNode : AnimationBlendTreeNode
    {
        protected ITimer m_Timer;
        protected float m_StartTime;

        public PlayOnceAnimationBlendTreeNode(AnimationData data, uint tag, ITimer timer, float startTime)
            : base(data, tag)
        {
            m_Timer = timer;
            m_StartTime = startTime;
        }

        public override void Prepare()
        {
            base.Prepare();
            m_Sampler.m_AddressMode = Animation.AddressMode.Clamp;
        }

        /// <summary>
        /// The pose is pushed before progress is checked, so the frame reaching 1 is still output
        /// before the node returns null to be dropped. Without a found animation progress stays 0
        /// and the node is never dropped.
        /// </summary>
        public override BlendTreeNode Update(MixingStack stack, Controller controller)
        {
            base.Update(stack, controller);

            var progress = this.GetProgress();

            if (progress >= 1.0 )
            {
                return null;
            }
            return this;
        }

        internal override float GetProgress()
        {
            if (m_Animation == null)
                return 0f;

            var progress = m_Timer.GetTime() - m_StartTime;
            progress /= m_Animation.Duration;

            return progress;
        }
    }

    /// <summary>
    /// A animation event node is used to schedule a callback on reaching the specified
    /// progress or time.
    /// </summary>
    public class AnimationEventBlendTreeNode : BlendTreeNode
    {
        /// <summary>
        /// Replaced by its own Update result, so it becomes null when the wrapped node drops itself
        /// or returns a node that is not an AnimationBlendTreeNode.
        /// </summary>
        private AnimationBlendTreeNode m_AnimationNode;

        /// <summary>
        /// The progress of the specified animation to execute the event at.
        /// </summary>
        private float m_CheckProgress;

        /// <summary>
        /// Callback invoked when the threshold is reached while armed.
        /// </summary>
        private AnimationEvent m_Event;

        // To check if the node is armed.
        private bool m_bIsArmed;

        /// <summary>
        /// Determines if the AnimationEvent will be Disposed after the firing of the event.
        /// </summary>
        private bool m_bRemoveEventAfterFiring;

        public AnimationEventBlendTreeNode(AnimationBlendTreeNode checkNode, float progress, AnimationEvent animationEvent,
                                           bool _removeEventAfterFiring = true)
        {
            this.m_AnimationNode = checkNode;
            this.m_CheckProgress = progress;
            this.m_Event = animationEvent;
            this.m_bIsArmed = true;
            this.m_bRemoveEventAfterFiring = _removeEventAfterFiring;
        }

        /// <summary>
        /// Progress is read before the wrapped node updates. Example with threshold 0.5: progress
        /// 0.6 fires and disarms, 0.7 does nothing, and a later 0.1, e.g. after a Loop restart,
        /// re-arms.
        /// </summary>
        public override BlendTreeNode Update(MixingStack stack, Controller controller)
        {
            // With no wrapped node left, this node removes itself.
            if (m_AnimationNode == null)
                return null;
            float progress = m_AnimationNode.GetProgress();
            m_AnimationNode = m_AnimationNode.Update(stack, controller) as AnimationBlendTreeNode;

            if (m_bIsArmed && progress >= m_CheckProgress)
            {
                m_Event();
                // ReSharper disable once PossibleNullReferenceException
                if (m_bRemoveEventAfterFiring)
                {
                    m_Event = null;
                    // A one-shot event hands the parent the wrapped node, so this wrapper leaves
                    // the tree after firing.
                    return m_AnimationNode;
                }
                m_bIsArmed = false;
            }
            else if (!m_bIsArmed && progress < m_CheckProgress)
            {
                m_bIsArmed = true;
            }
            return this;
        }

        /// <summary>
        /// Readiness and preparation come straight from the wrapped node.
        /// </summary>
        public override bool IsReady
        {
            get
            {
                // ReSharper disable once PossibleNullReferenceException
                return ( m_AnimationNode.IsReady );
            }
        }

        public override void Prepare()
        {
            m_AnimationNode.Prepare();
        }
    }

    /// <summary>
    /// Holds several children but updates only the selected one per frame; the others push nothing
    /// onto the stack.
    /// </summary>
    public class SwitchBlendTreeNode : BlendTreeNode
    {
        protected BlendTreeNode[] m_Nodes;
        private int m_Index;

        public SwitchBlendTreeNode(BlendTreeNode[] nodes)
        {
            m_Nodes = nodes;
            m_Index = 0;
        }

        /// <summary>
        /// Ready only when all children are; every child is queried, even after a false.
        /// </summary>
        public override bool IsReady
        {
            get
            {
                bool ready = true;
                foreach (var node in m_Nodes)
                {
                    ready &= node.IsReady;
                }
                return ready;
            }
        }

        public override void Prepare()
        {
            foreach (var node in m_Nodes)
            {
                node.Prepare();
            }
        }

        public override BlendTreeNode Update(MixingStack stack, Controller controller)
        {
            GetProgress();
            // The child's return value replaces it in its slot, so a finished child leaves null
            // there.
            m_Nodes[m_Index] = m_Nodes[m_Index].Update(stack, controller);
            return this;
        }

        internal virtual float GetProgress()
        {
            return 0.5f;
        }

        /// <summary>
        /// Caps the index at the last slot, e.g. 5 with three nodes selects 2; lower values are
        /// taken as given.
        /// </summary>
        public void SetIndex(int _index)
        {
            m_Index = System.Math.Min(_index, m_Nodes.Length - 1);
        }
    }

    /// <summary>
    /// Blends from a source node to a target node by progress p. At p of 0 or below only the source
    /// updates, at 1 or above only the target. In between both push entries, source first, and
    /// stack.Interpolate(p) mixes them.
    /// </summary>
    public class CrossFadeBlendTreeNode : BlendTreeNode
    {
        /// <summary>
        /// Progress of the most recent update.
        /// </summary>
        protected float m_LastProgress;
        protected BlendTreeNode m_Source;
        protected BlendTreeNode m_Target;

        public CrossFadeBlendTreeNode(BlendTreeNode source, BlendTreeNode target)
        {
            m_Source = source;
            m_Target = target;
        }

        public override bool IsReady
        {
            get
            {
                return m_Source.IsReady && m_Target.IsReady;
            }
        }

        public override void Prepare()
        {
            m_Source.Prepare();
            m_Target.Prepare();
        }

        public override BlendTreeNode Update(MixingStack stack, Controller controller)
        {
            var p = this.GetProgress();
            m_LastProgress = p;

            if (p <= 0f)
            {
                m_Source = m_Source.Update(stack, controller);
                return this;
            }
            else if (p >= 1.0f)
            {
                m_Target = m_Target.Update(stack, controller);
                return this;
            }
            m_Source = m_Source.Update(stack, controller);
            m_Target = m_Target.Update(stack, controller);
            stack.Interpolate(p);
            return this;
        }

        /// <summary>
        /// Base progress is a fixed 0.5, an even mix; subclasses can override it.
        /// </summary>
        internal virtual float GetProgress()
        {
            return 0.5f;
        }
    }
}
