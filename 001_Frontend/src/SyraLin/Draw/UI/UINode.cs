/*
 * Serves as the base for screen-space nodes drawn by a UISystem. It stores the owning system, used
 * for renderer, font and brush lookups, and a SubSortOrder by which the system orders queued nodes
 * before calling each node's SubmitNode.
 */
using SyraLin.Scene;
using SyraLin.Math;
using SyraLin.Display;
using SyraLin.UI;
using SyraLin.Control;
using SyraLin.Math.Base;

namespace SyraLin.Draw.UI
{
    public class UINode : Node
    {
        public UINode(Scene scene, UISystem system, INodeLink link = null, bool finalConstructor = true)
            : base(scene, link)
        {
            m_System = system;

            // Derived types pass false here and run the update in their own constructor, after
            // their fields are set.
            if (finalConstructor) UpdatePositionAndVolume();
        }

        // properties           -------------------------------------------------------------------


        public int SubSortOrder
        {
            // Lower values are submitted first when UISystem's Draw sorts its queue.
            get
            {
                return m_SubSortOrder;
            }
            set
            {
                m_SubSortOrder = value;
            }
        }
        
        // helpers              -------------------------------------------------------------------

        internal virtual void SubmitNode(ref Matrix worldToClip, ref Vector2 viewSize, ref Vector2 viewSizeHalf)
        {

        }


        // variables            -------------------------------------------------------------------

        protected int m_SubSortOrder = 0;
        protected UISystem m_System;
    }
}
