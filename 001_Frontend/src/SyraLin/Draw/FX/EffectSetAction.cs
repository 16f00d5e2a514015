using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using SyraLin.Display;
using SyraLin.Math.Base;
using SyraLin.Scene;
using SyraLin.Sound;

namespace SyraLin.Draw.FX
{
    /// <summary>
    /// This class creates and updates an effect set.
    /// </summary>
    public partial class EffectSetAction : INodeAction
    {
        /// <summary>
        /// This abstract class represents an effect player.
        /// </summary>
        public abstract class EffectPlayer : IDisposable
        {
            [SyraLin.Base.MergerCustomReset]
            internal static void VersionChangeReset()
            {
                VersionTest__EffectSetAction__static();
            }

            internal static void VersionChangeRestart()
            {
                VersionTest__EffectSetAction__staticReset();
            }

            internal static void VersionChangeInit()
            {
                VersionTest__EffectSetAction();
                VersionTest__EffectSetAction__staticReset();
            }

            /// <summary>
            /// Flag to indicate whether the effect has been scheduled.
            /// </summary>
            protected bool m_bScheduled;
            /// <summary>
            /// The full path of the file the effect will use.
            /// Cached for performance.
            /// </summary>
            protected string m_sEffectPath;
            /// <summary>
            /// The minimum starting time.
            /// Cached for performance.
            /// </summary>
            protected int m_iStartTimeMin;
            /// <summary>
            /// The maximum starting time.
            /// Cached for performance.
            /// </summary>
            protected int m_iStartTimeMax;
            /// <summary>
            /// The <see cref="Node"/> used by the effect.
            /// </summary>
            protected Node m_Node;
            /// <summary>
            /// Taken from the effect instance; every scheduled phase of this player uses it.
            /// </summary>
            protected readonly uint m_PhaseHash;
            protected EffectSetAction m_Action;
            /// <summary>
            /// The currently active effects.
            /// </summary>
            protected Dictionary<uint, EffectNodeAction> m_ActiveEffects = new Dictionary<uint, EffectNodeAction>();
            /// <summary>
            /// Passed to every MasterAction this player creates, including the preload action.
            /// </summary>
            private int m_BaseSortOrder;

            /// <summary>
            /// Initializes a new instance of the <see cref="EffectPlayer"/> class.
            /// </summary>
            /// <param name="_action">The effect set containing the effect player.</param>
            /// <param name="_node">The <see cref="Node"/> which is modified by this effect player.</param>
            /// <param name="_effect">The effect.</param>
            public EffectPlayer(EffectSetAction _action, Node _node, EffectSetData.EffectInstance _effect, int _baseSortOrder)
            {
                m_Action = _action;

                m_Node = _node;
                m_sEffectPath = _effect.m_sEffectPath;
                m_iStartTimeMin = _effect.m_iStartTimeMin;
                m_iStartTimeMax = _effect.m_iStartTimeMax;
                m_PhaseHash = _effect.m_iEffectPhaseHash;
                m_BaseSortOrder = _baseSortOrder;
            }

            /// <summary>
            /// Updates the <see cref="EffectSetAction"/>.
            /// </summary>
            public virtual void Update()
            {
            }

            /// <summary>
            /// Releases the resources used by the <see cref="EffectPlayer"/>.
            /// </summary>
            public void Dispose()
            {
                // RemoveEffect only reads from the dictionary, so iterating its keys here does not
                // change the collection.
                foreach (uint hash in m_ActiveEffects.Keys)
                {
                    RemoveEffect(hash);
                }

                m_ActiveEffects.Clear();
            }

            /// <summary>
            /// Removes the effect.
            /// </summary>
            /// <param name="_iLocatorHash">The locator which the effect is bound to.</param>
            protected void RemoveEffect(uint _iLocatorHash)
            {
                // Throws KeyNotFoundException if no effect was created for this locator.
                EffectNodeAction effectAction = m_ActiveEffects[_iLocatorHash];

                effectAction.m_MasterAction.ResetPhase();
                // The master action is reset and marked for destruction before its nodes leave the
                // scene and it is removed from the node.
                effectAction.m_MasterAction.DestroyAfterNextLoop();

                effectAction.m_EffectNode.RemoveFromScene();
                effectAction.m_ReferenceNode.RemoveFromScene();
                m_Node.RemoveAction(effectAction.m_MasterAction);               
            }

            /// <summary>
            /// Adds the effect.
            /// </summary>
            /// <param name="_iLocatorHash">The locator to bind the effect to.</param>
            protected EffectNodeAction AddEffect(uint _iLocatorHash)
            {
                // Only valid after CreateEffect for the same locator; it reattaches the nodes that
                // CreateEffect removed from the scene.
                EffectNodeAction effectAction = m_ActiveEffects[_iLocatorHash];

                // The effect node is attached first, as the reference node's link points at it.
                effectAction.m_EffectNode.ReparentNode(effectAction.m_NodeLink);
                effectAction.m_ReferenceNode.ReparentNode(effectAction.m_ReferenceNodeLink);

                return effectAction;
            }

            public void PreloadEffect()
            {
                Scene scene = m_Node.Scene as Scene;

                // A separate, deactivated node gives the preload action a target without showing
                // anything in the scene.
                m_PreloadNode = new Node(scene, null, true);
                m_PreloadedAction = new MasterAction(scene, m_Action.SoundScene, m_sEffectPath, scene.ResourceManager, false, new[] { m_PreloadNode }, m_BaseSortOrder);
                m_PreloadedAction.OnInitialized += OnPreloadedActionInitialized;

                // Adding the action to the node makes it initialize, which loads the effect;
                // IsLoaded flips once that happens.
                m_Node.AddAction(m_PreloadedAction);
            }

            private MasterAction m_PreloadedAction;
            private Node m_PreloadNode;
            private void OnPreloadedActionInitialized(object sender, EventArgs e)
            {
                // Unsubscribed first so the handler runs only once for this preload action.
                m_PreloadedAction.OnInitialized -= OnPreloadedActionInitialized;
                m_Node.RemoveAction(m_PreloadedAction);
                m_PreloadedAction = null;
                m_PreloadNode.RemoveFromScene();
                m_PreloadNode = null;

                // Set only after the preload action and node are gone; EffectSetAction.IsReady
                // waits for this on every player.
                IsLoaded = true;
            }


            public bool IsLoaded { get; private set; }

            protected void CreateEffect(uint _iLocatorHash)
            {
                Scene scene = m_Node.Scene as Scene;

                // One effect per locator per player; a duplicate locator hash in the data throws
                // here.
                if (m_ActiveEffects.ContainsKey(_iLocatorHash))
                    throw new InvalidOperationException();

                EffectNodeAction effectAction = new EffectNodeAction();

                var existing = m_Action.m_ExistingNodes;
                // Nodes already registered for this locator are reused instead of creating a new
                // locator link.
                if (existing.ContainsKey(_iLocatorHash))
                {
                    var node = existing[_iLocatorHash];

                    effectAction.m_EffectNode = node.Item1;
                    effectAction.m_NodeLink = node.Item2;
                }
                else
                {
                    // base node
                    effectAction.m_NodeLink = new LocatorNodeLink(m_Node, _iLocatorHash);
                    // deactivated by default
                    effectAction.m_EffectNode = new Node(scene, effectAction.m_NodeLink, true );
                }

                // Use a default node link. Necessary to have local space propagate towards children
                effectAction.m_ReferenceNodeLink = new DefaultNodeLink(effectAction.m_EffectNode);
                // Created deactivated, like the effect node.
                effectAction.m_ReferenceNode = new Node(scene, effectAction.m_ReferenceNodeLink, true);

                // action must be initialized once to reinitialize the action state on initialization
                effectAction.m_MasterAction = new MasterAction(scene, m_Action.SoundScene, m_sEffectPath, scene.ResourceManager, false, new Node[] { effectAction.m_ReferenceNode }, m_BaseSortOrder);

                // deactivate at start
                effectAction.m_EffectNode.RemoveFromScene();
                // Both nodes leave the scene until AddEffect reparents them.
                effectAction.m_ReferenceNode.RemoveFromScene();

                // add to node masteraction
                m_Node.AddAction(effectAction.m_MasterAction);

                // add to list
                m_ActiveEffects[_iLocatorHash] = effectAction;
            }

            protected float GetStartTime()
            {
                // Uniform in [min, max) milliseconds, converted to seconds; for min 500 and max
                // 1500 a draw of 0.25 gives 0.75 s. If max is below min the range simply runs
                // downward.
                return (float)(m_iStartTimeMin + s_Random.NextDouble() * (m_iStartTimeMax - m_iStartTimeMin)) / 1000.0f;
            }
            /// <summary>
            /// Shared by all players, so the random sequence is interleaved across them.
            /// </summary>
            protected static Random s_Random = new Random();

            [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
            public static void VersionTest__EffectSetAction()
            {
                Frontend.VersionManager.ResetCounter++;
            }
            public static void VersionTest__EffectSetAction__static()
            {
                // GetStartTime and GetIntervalTime throw until the static reset recreates the
                // generator.
                s_Random = null;
            }
            public static void VersionTest__EffectSetAction__staticReset()
            {
                s_Random = new Random();
            }
        }

        /// <summary>
        /// This class can be used to play an effect at only one locator, it also keeps the effect alive indefinately
        /// at the locator.
        /// </summary>
        public abstract class SingleLocatorEffectPlayer : EffectPlayer
        {
            /// <summary>
            /// The hash of the locator that the effect is bound to.
            /// </summary>
            protected uint m_iLocatorHash;

            /// <summary>
            /// Initializes a new instance of the <see cref="EffectPlayer"/> class.
            /// </summary>
            /// <param name="_node">The <see cref="Node"/> which is modified by this effect player.</param>
            /// <param name="_effect">The effect.</param>
            public SingleLocatorEffectPlayer(EffectSetAction _action, Node _node, EffectSetData.EffectInstance _effect, uint _iLocatorHash, int _baseSortOrder)
                : base(_action, _node, _effect, _baseSortOrder)
            {
                // Stored before CreateEffect so subclasses can rely on it once the base
                // constructor finishes.
                m_iLocatorHash = _iLocatorHash;

                // Creates the effect only; derived players call AddEffect to attach its nodes.
                CreateEffect(_iLocatorHash);
            }
        }

        /// <summary>
        /// A base class for effects which are spawned at an interval.
        /// </summary>
        public abstract class IntervalEffectPlayer : EffectPlayer
        {
            /// <summary>
            /// Lower interval time.
            /// </summary>
            protected int m_iIntervalMin;
            /// <summary>
            /// Upper interval time.
            /// </summary>
            protected int m_iIntervalMax;
            /// <summary>
            /// Flag to indicate whether the effect should play immediatly when the set is loaded.
            /// </summary>
            protected bool m_bStartImmediately;

            /// <summary>
            /// The time when the next effect is spawned.
            /// -1 if no effect is queued.
            /// </summary>
            protected float m_fTimeForNextEffect = -1;

            /// <summary>
            /// The locator of the most recent spawn; OnEffectFinished uses it to find the effect
            /// that ended.
            /// </summary>
            private uint m_iLocatorHash;
            /// <summary>
            /// Initializes a new instance of the <see cref="IntervalEffectPlayer"/> class.
            /// </summary>
            /// <param name="_node">The <see cref="Node"/> which is modified by this effect player.</param>
            /// <param name="_effect">The effect.</param>
            public IntervalEffectPlayer(EffectSetAction _action, Node _node, EffectSetData.EffectInstance _effect, int _baseSortOrder)
                : base(_action, _node, _effect, _baseSortOrder)
            {
                m_iIntervalMin = _effect.m_iIntervalTimeMin;
                m_iIntervalMax = _effect.m_iIntervalTimeMax;

                m_bStartImmediately = _effect.m_bStartImmediately;
            }

            protected float GetIntervalTime()
            {
                // Uniform in [min, max) milliseconds, converted to seconds; for min 2000 and max
                // 4000 a draw of 0.5 gives 3 s.
                return (float)(m_iIntervalMin + s_Random.NextDouble() * (m_iIntervalMax - m_iIntervalMin)) / 1000.0f;
            }

            protected void SpawnEffect(uint _iLocatorHash)
            {
                // Cleared first so Update does not spawn again before this effect finishes and
                // enqueues the next.
                m_fTimeForNextEffect = -1;

                m_iLocatorHash = _iLocatorHash;

                // add to masteraction with cleanup delegate.
                EffectNodeAction effectAction = AddEffect(_iLocatorHash);
                // Plays the phase once after a random start delay; OnEffectFinished then enqueues
                // the next spawn.
                effectAction.m_MasterAction.SchedulePhase(m_PhaseHash, 1, 0, GetStartTime(), OnEffectFinished);
            }

            /// <summary>
            /// Callback to be called when an effect is finished.
            /// </summary>
            /// <param name="_bIsRollback">if set to <c>true</c> [is rollback].</param>
            protected virtual void OnEffectFinished(bool _bIsRollback)
            {
                EffectNodeAction effectAction;

                // first check the effect still exists
                if (m_ActiveEffects.TryGetValue(m_iLocatorHash, out effectAction))
                {
                    // all effects should be finished once
                    effectAction.m_MasterAction.ResetPhase();

                    EnqueueEffect();
                }
            }

            /// <summary>
            /// Enqueues the next effect.
            /// </summary>
            protected void EnqueueEffect()
            {
                // An absolute scene time in seconds; Update compares it against the timer.
                m_fTimeForNextEffect = (float)(m_Node.Scene.Timer.Time + GetIntervalTime() );
            }

            /// <summary>
            /// Updates the <see cref="EffectSetAction"/>.
            /// </summary>
            public override void Update()
            {
                // A value of -1 means nothing is queued, so the check requires a positive time.
                if (m_fTimeForNextEffect > 0 && m_Node.Scene.Timer.Time > m_fTimeForNextEffect)
                {
                    SpawnEffect();
                }
            }
            
            protected abstract void SpawnEffect();
        }



        /// <summary>
        /// A base class for effect players which spawn effects at more than one locator.
        /// </summary>
        public abstract class MultiLocatorEffectPlayer : IntervalEffectPlayer
        {
            internal static void VersionChangeReset()
            {
                // No static state to put back.
            }

            protected List<uint> m_lLocatorHashes = new List<uint>();

            /// <summary>
            /// Initializes a new instance of the <see cref="MultiLocatorEffectPlayer"/> class.
            /// </summary>
            /// <param name="_node">The <see cref="Node"/> which is modified by this effect player.</param>
            /// <param name="_effect">The effect.</param>
            public MultiLocatorEffectPlayer(EffectSetAction _action, Node _node, EffectSetData.EffectInstance _effect, int _baseSortOrder)
                : base(_action, _node, _effect, _baseSortOrder)
            {
                // sort by sortorder first
                List<EffectSetData.EffectLocator> locators = new List<EffectSetData.EffectLocator>(_effect.m_aLocators);
                // Ascending sort order decides the playback order for sequential players.
                locators.Sort( ( a, b ) => a.m_iSortOrder.CompareTo( b.m_iSortOrder ) );

                foreach (EffectSetData.EffectLocator locator in locators)
                {
                    m_lLocatorHashes.Add(locator.m_iLocatorHash);
                    // A duplicate locator hash makes CreateEffect throw.
                    CreateEffect(locator.m_iLocatorHash);
                }
            }
        }

        /// <summary>
        /// This class plays a looped effect at one locator.
        /// </summary>
        /// <seealso cref="SyraLin.Draw.FX.EffectSetAction.SingleLocatorEffectPlayer" />
        public class LoopedSingleLocatorEffectPlayer : SingleLocatorEffectPlayer
        {
            private EffectNodeAction m_EffectAction;

            /// <summary>
            /// Initializes a new instance of the <see cref="LoopedSingleLocatorEffectPlayer"/> class.
            /// </summary>
            /// <param name="_node">The <see cref="Node"/> which is modified by this effect player.</param>
            /// <param name="_effect">The effect.</param>
            public LoopedSingleLocatorEffectPlayer(EffectSetAction _action, Node _node, EffectSetData.EffectInstance _effect, uint _iLocatorHash, int _baseSortOrder)
                : base(_action, _node, _effect, _iLocatorHash, _baseSortOrder)
            {
                // Attached once and kept; a looped effect is never removed until the player is
                // disposed.
                m_EffectAction = AddEffect(_iLocatorHash);
            }

            /// <summary>
            /// Updates the <see cref="EffectSetAction"/>.
            /// </summary>
            public override void Update()
            {
                if (!m_bScheduled)
                {
                    // Scheduling waits until the master action has its effect loaded.
                    if (m_EffectAction.m_MasterAction != null && m_EffectAction.m_MasterAction.m_Effect != null)
                    {
                        // scheduled at start time again
                        float start = GetStartTime();
                        // endless loop
                        m_EffectAction.m_MasterAction.SchedulePhase(m_PhaseHash, int.MaxValue, 0, start);
                        // Set once, so the loop is scheduled only a single time.
                        m_bScheduled = true;
                    }
                }

                if (m_bScheduled)
                {
                    base.Update();
                }
            }
        }

        /// <summary>
        /// This class spawns an effect at a fixed interval. The effect expires once it's finished.
        /// </summary>
        /// <seealso cref="SyraLin.Draw.FX.EffectSetAction.IntervalEffectPlayer" />
        public class IntervalSingleLocatorEffectPlayer : IntervalEffectPlayer
        {
            protected uint m_iLocatorHash;

            private EffectNodeAction m_EffectAction;

            /// <summary>
            /// Initializes a new instance of the <see cref="IntervalSingleLocatorEffectPlayer"/> class.
            /// </summary>
            /// <param name="_node">The <see cref="Node"/> which is modified by this effect player.</param>
            /// <param name="_effect">The effect.</param>
            public IntervalSingleLocatorEffectPlayer(EffectSetAction _action, Node _node, EffectSetData.EffectInstance _effect, uint _iLocatorHash, int _baseSortOrder)
                : base(_action, _node, _effect, _baseSortOrder)
            {
                m_iLocatorHash = _iLocatorHash;

                // This player is built on IntervalEffectPlayer, so it creates and attaches its own
                // effect here.
                CreateEffect(_iLocatorHash);

                m_EffectAction = AddEffect(_iLocatorHash);
            }

            /// <summary>
            /// Updates the <see cref="EffectSetAction"/>.
            /// </summary>
            public override void Update()
            {
                if (!m_bScheduled)
                {
                    if (m_EffectAction.m_MasterAction != null && m_EffectAction.m_MasterAction.m_Effect != null)
                    {
                        // Starting immediately spawns now, still after the random start delay;
                        // otherwise the first spawn waits one interval.
                        if (m_bStartImmediately)
                        {
                            SpawnEffect();
                        }
                        else
                        {
                            EnqueueEffect();
                        }

                        m_bScheduled = true;
                    }
                }

                if (m_bScheduled)
                {
                    base.Update();
                }
            }

            protected override void SpawnEffect()
            {
                SpawnEffect(m_iLocatorHash);
            }
        }

        /// <summary>
        /// An effect player that creates an effect at all locators in naming order.
        /// </summary>
        /// <seealso cref="SyraLin.Draw.FX.EffectSetAction.MultiLocatorEffectPlayer" />
        public class SequentialMultiLocatorEffectPlayer : MultiLocatorEffectPlayer
        {
            private int m_iLocatorIndex;

            public SequentialMultiLocatorEffectPlayer(EffectSetAction _action, Node _node, EffectSetData.EffectInstance _effect, int _baseSortOrder)
                : base(_action, _node, _effect, _baseSortOrder)
            {
                m_iLocatorIndex = 0;
            }

            public override void Update()
            {
                bool effectSetup = true;
                // The first spawn waits until every locator's master action has its effect loaded.
                foreach (EffectNodeAction action in m_ActiveEffects.Values)
                {
                    effectSetup &= action.m_MasterAction != null && action.m_MasterAction.m_Effect != null;
                }

                if (!m_bScheduled)
                {
                    if (effectSetup)
                    {
                        if (m_bStartImmediately)
                        {
                            SpawnEffect();
                        }
                        else
                        {
                            EnqueueEffect();
                        }

                        m_bScheduled = true;
                    }
                }

                if (m_bScheduled)
                {
                    base.Update();
                }
            }

            protected override void SpawnEffect()
            {
                // With no locators nothing spawns and nothing is enqueued, so the player stays
                // idle.
                if (m_lLocatorHashes.Count == 0)
                {
                    return;
                }

                // Locators are visited in ascending sort order, wrapping back to the first after
                // the last.
                SpawnEffect(m_lLocatorHashes[m_iLocatorIndex++]);

                if (m_iLocatorIndex == m_lLocatorHashes.Count)
                {
                    m_iLocatorIndex = 0;
                }
            }
        }


        /// <summary>
        /// An effect player that creates an effect at a random locator.
        /// </summary>
        /// <seealso cref="SyraLin.Draw.FX.EffectSetAction.MultiLocatorEffectPlayer" />
        public class RandomMultiLocatorEffectPlayer : MultiLocatorEffectPlayer
        {
            public RandomMultiLocatorEffectPlayer(EffectSetAction _action, Node _node, EffectSetData.EffectInstance _effect, int _baseSortOrder)
                : base(_action, _node, _effect, _baseSortOrder)
            {
            }

            public override void Update()
            {
                bool effectSetup = true;
                foreach (EffectNodeAction action in m_ActiveEffects.Values)
                {
                    effectSetup &= action.m_MasterAction != null && action.m_MasterAction.m_Effect != null;
                }

                if (!m_bScheduled)
                {
                    if (effectSetup)
                    {
                        if (m_bStartImmediately)
                        {
                            SpawnEffect();
                        }
                        else
                        {
                            EnqueueEffect();
                        }

                        m_bScheduled = true;
                    }
                }

                if (m_bScheduled)
                {
                    base.Update();
                }
            }

            protected override void SpawnEffect()
            {
                // If there are no locators in our list exit out.
                if (m_lLocatorHashes.Count == 0)
                {
                    return;
                }

                // The upper bound is exclusive, so any locator index is possible and the same
                // locator may repeat.
                int randomLocator = s_Random.Next(0, m_lLocatorHashes.Count);

                SpawnEffect(m_lLocatorHashes[randomLocator]);
            }
        }
        
        /// <summary>
        /// A struct: copies from the dictionary share the node and action references but not later
        /// field assignments.
        /// </summary>
        public struct EffectNodeAction
        {
            public Node m_EffectNode;
            public Node m_ReferenceNode;
            public MasterAction m_MasterAction;
            public INodeLink m_NodeLink;
            public DefaultNodeLink m_ReferenceNodeLink;
        }
    }
}
