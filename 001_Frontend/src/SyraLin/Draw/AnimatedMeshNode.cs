/*
 * A mesh node whose locators can come from an attached animation action. Locator lookups ask each
 * IAnimationAction among the node's actions before falling back to the mesh's static locators.
 * UpdateLocatorLinkedChilds lets the animation action make children and attachments follow moving
 * joints.
 */
using SyraLin.Math;
using SyraLin.Scene;
using SyraLin.Skeletalanimation;

namespace SyraLin.Draw
{
    public class AnimatedMeshNode : MeshNode
    {
        /// <summary>
        /// The base gets finalConstructor false, so position and volume are computed once, here,
        /// unless a more derived constructor defers it.
        /// </summary>
        public AnimatedMeshNode(Scene scene, ResourceManager manager, string path, ResourceSet resourceSet = null, INodeLink link = null, bool finalConstructor = true) : base(scene, manager, path, resourceSet, link, false)
        {
            if (finalConstructor)
            {
                UpdatePositionAndVolume();
            }
        }

        /// <summary>
        /// The first animation action that returns a joint index wins, with staticLocator false so
        /// callers use GetDynamicLocatorPosition. Otherwise the static lookup in MeshNode applies.
        /// </summary>
        internal override int GetLocatorSlot(uint tag, out bool staticLocator)
        {
            staticLocator = false;
            if (m_Actions != null)
            {
                foreach (INodeAction action in m_Actions)
                {
                    if (action is IAnimationAction)
                    {
                        int slot = ((IAnimationAction)action).GetAnimationLocatorSlot(tag);
                        if (slot != -1)
                        {
                            return slot;
                        }
                    }
                }
            }

            return base.GetLocatorSlot(tag, out staticLocator);
        }

        internal override Matrix GetDynamicLocatorPosition(int slot)
        {
            if (m_Actions != null)
            {
                foreach (INodeAction action in m_Actions)
                {
                    // Only the first IAnimationAction is asked, whichever one resolved the slot.
                    if (action is IAnimationAction)
                    {
                        return ((IAnimationAction)action).GetAnimationLocatorPosition(slot);
                    }
                }
            }

            return base.GetDynamicLocatorPosition(slot);
        }

        /// <summary>
        /// Recomputes each child's world position and volume and notifies the attachments. This
        /// node's own volume is not recomputed.
        /// </summary>
        internal void UpdateLocatorLinkedChilds()
        {
            if (m_Childs != null)
            {
                for (int i = 0; i < m_Childs.Count; ++i)
                {
                    m_Childs[i].UpdatePositionAndVolume();
                }
            }

            if (m_Attachments != null)
            {
                for (int i = 0; i < m_Attachments.Count; ++i)
                {
                    m_Attachments[i].OnMasterPositionChanged();
                }
            }
        }

        /// <summary>
        /// Returns a callback that queues the given action as a scene event instead of running it
        /// directly.
        /// </summary>
        public AnimationEvent CreateAnimationSceneEvent(System.Action action)
        {
            return () => ((Scene)m_Scene).AddSceneEvent(action);
        }
    }
}
