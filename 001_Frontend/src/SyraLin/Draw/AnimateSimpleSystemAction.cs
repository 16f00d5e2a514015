/*
 * Drives skeletal animation for one animated mesh node. The constructor asks the resource manager
 * for animation data, and OnAnimationDataLoaded hands that data to the Controller, which makes
 * IsReady true. PlayLoop installs a timed blend-tree node as the controller's root and can
 * cross-fade from the previous root. Each Execute mixes the controller down, stores its skinning
 * palette on the node under a static tag, and moves locator-linked children when a locator was
 * requested. The static tag is shared by every instance, and the static hooks can clear and
 * recompute it.
 */
using System;

using SyraLin.Math.Base;
using SyraLin.Math;
using SyraLin.Scene;
using SyraLin.Skeletalanimation;

namespace SyraLin.Draw
{
    public class AnimateSimpleSystemAction : INodeAction, IAnimationAction
    {
        /// <summary>
        /// Sets the shared bones tag to 0. Until VersionChangeRestart or VersionChangeInit
        /// recomputes it, Execute stores the palette under tag 0.
        /// </summary>
        [SyraLin.Base.MergerCustomReset]
        internal static void VersionChangeReset()
        {
            ResetBonesTag();
        }

        internal static void VersionChangeRestart()
        {
            InitializeBonesTag();
        }

        /// <summary>
        /// Bumps the shared reset counter, then recomputes the bones tag.
        /// </summary>
        internal static void VersionChangeInit()
        {
            IncrementResetCounter();
            InitializeBonesTag();
        }

        public event EventHandler OnAnimationLoaded;
        private EventHandler OnExecuted;

        /// <summary>
        /// Node remembered by AddToNode while the data is still missing. The load callback uses it
        /// once to refresh locator-linked children, then clears it.
        /// </summary>
        protected AnimatedMeshNode m_Node;

        protected Scene m_Scene;

        protected AnimationData m_AnimationData;

        protected Controller m_Controller;

        /// <summary>
        /// Set by the first successful GetAnimationLocatorSlot. From then on, Execute refreshes
        /// linked children on every frame.
        /// </summary>
        protected bool m_UseLocators;

        /// <summary>
        /// CRC32 of the bones name, used as the instance-data key for the skinning palette. It is
        /// shared by all instances.
        /// </summary>
        private static uint s_BonesTag = Crc32.FromString("SKBones");

        public AnimateSimpleSystemAction(Scene scene, string _sSkeletonPath, ResourceManager _resourceManager)
        {
            m_Scene = scene;
            m_Controller = new Controller(m_Scene);

            // The data arrives through OnAnimationDataLoaded. Until then m_AnimationData is null
            // and IsReady is false.
            _resourceManager.LoadAnimation(_sSkeletonPath, OnAnimationDataLoaded, null);
        }

        private void OnAnimationDataLoaded(AnimationData _data, object _context)
        {
            m_AnimationData = _data;
            m_Controller.Data = _data;

            // A node added before the data arrived gets its linked children recomputed now that
            // joints resolve. The reference is then dropped, so this happens once.
            if (m_Node != null)
            {
                m_Node.UpdateLocatorLinkedChilds();
                m_Node = null;
            }

            if (OnAnimationLoaded != null)
            {
                OnAnimationLoaded(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Maps a locator tag to a skeleton joint index. It returns -1 when no data is loaded or no
        /// joint has the tag, and any hit turns on per-frame locator updates.
        /// </summary>
        public int GetAnimationLocatorSlot(uint tag)
        {
            if (m_AnimationData == null)
            {
                return -1;
            }

            int index = m_AnimationData.Skeleton.FindJoint(tag);
            if (index == -1)
            {
                return -1;
            }

            m_UseLocators = true;

            return index;
        }

        /// <summary>
        /// Takes a joint index from GetAnimationLocatorSlot. The constructor always sets
        /// m_Controller, so the identity fallback applies only if it is null.
        /// </summary>
        public SyraLin.Math.Matrix GetAnimationLocatorPosition(int slot)
        {
            if (m_Controller != null)
            {
                return m_Controller.GetJointPosition(slot);
            }

            return Matrix.Identity;
        }

        public void PlayLoop(uint animationTag, float crossFadeDuration = 0.0f, float animStart = float.MinValue, bool randomizeStartPos = false)
        {
            // When the flag is set, the legacy method runs instead. The other branch does nothing
            // until animation data has loaded.
            if (Frontend.Version.UseOldVersion) { this.PlayLoopLegacy(animationTag, crossFadeDuration, animStart, randomizeStartPos); } else { if (m_AnimationData != null)
            {
                // float.MinValue is the sentinel for starting now, and the scene timer's current
                // time replaces it.
                if (animStart == float.MinValue) animStart = m_Scene.Timer.GetTime();

                TimedAnimationBlendTreeNode node = new TimedAnimationBlendTreeNode(m_AnimationData, animationTag, m_Scene.Timer, animStart, randomizeStartPos);
                // A zero duration, or no previous root, switches at once. Otherwise old and new
                // roots are wrapped in a cross-fade that starts at animStart. Example: calling
                // with 0.5 during a loop fades to the new loop over 0.5 timer units.
                if (crossFadeDuration == 0.0f)
                {
                    m_Controller.RootNode = node;
                }
                else
                {
                    BlendTreeNode oldNode = m_Controller.RootNode;
                    if (oldNode != null)
                    {
                        m_Controller.RootNode = new TimedCrossFadeBlendTreeNode(oldNode, node, m_Scene.Timer, animStart, crossFadeDuration);
                    }
                    else
                    {
                        m_Controller.RootNode = node;
                    }
                }
            } }
        }

        public void AddToNode(SyraLin.Scene.Node node)
        {
            // The node is kept only while data is missing, since a loaded action has no pending
            // refresh.
            if (!IsReady && node is AnimatedMeshNode)
            {
                m_Node = node as AnimatedMeshNode;
            }
        }

        public void RemoveFromNode(SyraLin.Scene.Node node) { }

        /// <summary>
        /// Does nothing until the controller reports ready. Then it recomputes and transposes the
        /// palette, sets it as instance data, and moves linked children after the joints if
        /// locators were requested. It always returns None, so the action stays on the node.
        /// </summary>
        public ActionResult Execute(SyraLin.Scene.Node node)
        {
            if (m_Controller != null && m_Controller.IsReady)
            {
                m_Controller.MixDown();
                m_Controller.Transpose();

                ((Node)node).SetInstanceData(s_BonesTag, m_Controller.ShaderSkinningPalette);

                if (m_UseLocators)
                {
                    ((AnimatedMeshNode)node).UpdateLocatorLinkedChilds();
                }


                if (OnExecuted != null)
                {
                    OnExecuted(null, EventArgs.Empty);
                }
            }

            return ActionResult.None;
        }

        public void NodeExcluded(SyraLin.Scene.Node node) { }
        public void NodeIncluded(SyraLin.Scene.Node node) { }

        public bool IsReady { get { return m_AnimationData != null ; } }

        /// <summary>
        /// Builds and installs the new root exactly as the other branch of PlayLoop does.
        /// </summary>
        public void PlayLoopLegacy(uint animationTag, float crossFadeDuration = 0.0f, float animStart = float.MinValue, bool randomizeStartPos = false)
        {
            
			if (animStart == float.MinValue) animStart = m_Scene.Timer.GetTime();
            TimedAnimationBlendTreeNode node = new TimedAnimationBlendTreeNode(m_AnimationData, animationTag, m_Scene.Timer, animStart, randomizeStartPos);
            
            if (crossFadeDuration == 0.0f)
            {
                m_Controller.RootNode = node;
                
            }
            else
            {
                BlendTreeNode oldNode = m_Controller.RootNode;
                if (oldNode != null)
                {
                    m_Controller.RootNode = new TimedCrossFadeBlendTreeNode(oldNode, node, m_Scene.Timer, animStart, crossFadeDuration);
                    
                }
                else
                {
                    m_Controller.RootNode = node;
                    
                }
                
            }
            
        }

        /// <summary>
        /// Stores 0; InitializeBonesTag restores the CRC value.
        /// </summary>
        public static void ResetBonesTag()
        {
            s_BonesTag = 0u;
        }

        public static void InitializeBonesTag()
        {
            AnimateSimpleSystemAction.s_BonesTag = Crc32.FromString("SKBones");
        }

        /// <summary>
        /// Increments the counter in Frontend.VersionManager. The attribute keeps the runtime from
        /// inlining or optimizing this method.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        public static void IncrementResetCounter()
        {
            Frontend.VersionManager.ResetCounter++;
        }
    }
}
