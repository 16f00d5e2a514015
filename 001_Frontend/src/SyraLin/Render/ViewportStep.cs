/*
 * A render step that sets a fixed viewport given at construction, replacing the full swap-chain
 * viewport that Renderer.UpdateFrame sets at the start of each frame. Values are stored as given,
 * without range checks.
 */
using SyraLin.Display;
using SyraLin.Math;

namespace SyraLin.Render
{
    public class ViewportStep : IStep
    {
        Viewport m_Viewport;

        public ViewportStep(float topLeftX, float topLeftY, float width, float height, float minDepth, float maxDepth)
        {
            m_Viewport.TopLeftX = topLeftX;
            m_Viewport.TopLeftY = topLeftY;
            m_Viewport.Width = width;
            m_Viewport.Height = height;
            m_Viewport.MinDepth = minDepth;
            m_Viewport.MaxDepth = maxDepth;
        }

        public void Execute(Renderer rendere, ISwapChain swapChain, IDeviceContext context)
        {
            context.SetViewport(m_Viewport);
        }
    }
}
