/*
 * Two render steps that bind a texture loaded by path, one as the depth-stencil target and one as
 * a render target in a given slot. Each constructor starts the load and stores the texture when
 * the loader's callback delivers it; until then Execute passes a null target to the device
 * context.
 */
using System;
using SyraLin.Display;
using SyraLin.Math;
using SyraLin.Draw;

namespace SyraLin.Render
{
    public class SetDepthStencilStep : IStep
    {
        private SyraLin.Display.ITexture m_Target;
        private int m_SubResource;

        public SetDepthStencilStep(ResourceManager resManager, string path, int subResource)
        {
            m_SubResource = subResource;

            // A null or empty path skips loading, so this step always binds a null depth stencil.
            if (!String.IsNullOrEmpty(path))
                resManager.LoadTexture(path, new ResourceManager.TextureLoaded(TargetLoaded), null, null, ResourceManager.ETextureFormat.Default);
        }

        public void Execute(Renderer rendere, ISwapChain swapChain, IDeviceContext context)
        {
            context.SetDepthStencil(m_Target, m_SubResource);
        }

        protected void TargetLoaded(SyraLin.Display.ITexture texture, object context)
        {
            m_Target = texture;
        }
    }
    public class SetTargetStep : IStep
    {
        private int m_Slot;
        private SyraLin.Display.ITexture m_Target;
        private int m_SubResource;

        public SetTargetStep(ResourceManager resManager, string path, int slot, int subResource)
        {
            m_Slot = slot;
            m_SubResource = subResource;
            // Unlike the depth-stencil step, the path goes to the loader without an empty check.
            resManager.LoadTexture(path, new ResourceManager.TextureLoaded(TargetLoaded), null, null, ResourceManager.ETextureFormat.Default);
        }

        public void Execute(Renderer rendere, ISwapChain swapChain, IDeviceContext context)
        {
            context.SetRenderTarget(m_Slot, m_Target, m_SubResource);
        }

        protected void TargetLoaded(SyraLin.Display.ITexture texture, object context)
        {
            m_Target = texture;
        }
    }
}
