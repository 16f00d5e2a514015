/*
 * A render step that makes the node list at a fixed index current in the renderer, loading its
 * camera's view data for the draw steps that follow.
 */
using SyraLin.Display;
using SyraLin.Math;

namespace SyraLin.Render
{
    public class SelectNodeListStep : IStep
    {
        protected int m_Id;

        public SelectNodeListStep(int id)
        {
            m_Id = id;
        }

        public void Execute(Renderer rendere, ISwapChain swapChain, IDeviceContext context)
        {
            rendere.SetCurrentNodeList(m_Id);
        }
    }
}
