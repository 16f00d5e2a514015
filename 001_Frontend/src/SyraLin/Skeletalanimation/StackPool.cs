/*
 * Recycles MixingStack objects. Pop hands back a stack returned earlier through Push, or a new one
 * when none are stored. VersionChangeReset sets the pool to null, so Restart or Init has to run
 * before Pop or Push is used again.
 */
using System.Collections.Generic;

namespace SyraLin.Skeletalanimation
{
    public static class StackPool
    {
        [SyraLin.Base.MergerCustomReset]
        internal static void VersionChangeReset()
        {
            m_UnusedStacks = null;
        }

        internal static void VersionChangeRestart()
        {
            m_UnusedStacks = new Stack<MixingStack>();
        }

        internal static void VersionChangeInit()
        {
            m_UnusedStacks = new Stack<MixingStack>();
        }

        static Stack<MixingStack> m_UnusedStacks = new Stack<MixingStack>();

        public static MixingStack Pop()
        {
            if (m_UnusedStacks.Count > 0)
            {
                return m_UnusedStacks.Pop();
            }
            else
            {
                return new MixingStack();
            }
        }

        public static void Push(MixingStack stack)
        {
            m_UnusedStacks.Push(stack);
        }
    }
}
