/*
 * A render step that draws the collected drawables of the renderer's currently selected node list,
 * filtered by a pass mask.
 */
using SyraLin.Display;
using SyraLin.Math;

namespace SyraLin.Render
{
    public class DrawAllStep : IStep
    {
        private int m_PassMask;

        /// <summary>
        /// The default int.MaxValue sets every bit except the sign bit.
        /// </summary>
        public DrawAllStep(int passMask = int.MaxValue)
        {
            m_PassMask = passMask;
        }

        public void Execute(Renderer rendere, ISwapChain swapChain, IDeviceContext context)
        {
            rendere.CurrentNodeList.DrawAll(context, m_PassMask);
        }
    }
}
