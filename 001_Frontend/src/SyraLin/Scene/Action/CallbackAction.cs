using System;
using SyraLin.Display;
using SyraLin.Math;


namespace SyraLin.Scene.Action
{
    /// <summary>
    /// Simply calls a function. It doesn't alter the current node
    /// </summary>
    public class CallbackAction : INodeAction
    {
        // Callback function
        System.Action m_Callback;

        // Constructor just takes the function to be called
        public CallbackAction(System.Action _callback)
        {
            m_Callback = _callback;
        }

        /// <summary>
        /// Stateless: it keeps nothing per node, so attaching and detaching do nothing.
        /// </summary>
        public void AddToNode(Node node)
        { }

        public void RemoveFromNode(Node node)
        { }

        /// <summary>
        /// A null callback throws here, since the constructor does not check it.
        /// </summary>
        public ActionResult Execute(Node node)
        {
            // Call the callback
            m_Callback();
            return ActionResult.None;
        }

        public void NodeExcluded(Node node)
        { }

        public void NodeIncluded(Node node)
        { }
    }
}
