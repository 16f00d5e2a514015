/*
 * A render step that clears the back buffer to a stored color and, when built with depth and
 * stencil values, also clears the depth-stencil buffer. The flags set by the chosen constructor
 * decide which clears Execute issues.
 */
using System;
using SyraLin.Display;
using SyraLin.Math;

namespace SyraLin.Render
{
    public class ClearStep : IStep
    {
        protected bool m_ClearDepth = false;
        protected bool m_ClearColor = false;

        protected float m_Depth;
        protected int m_Stencil;

        public Math.Vector4 Color { get; set; }

        public ClearStep(Vector4 color)
        {
            m_ClearColor = true;
            Color = color;
        }

        public ClearStep(Vector4 color, float depth, int stencil)
        {
            m_ClearColor = true;
            Color = color;

            m_ClearDepth = true;
            m_Depth = depth;
            m_Stencil = stencil;
        }

        public void Execute(Renderer rendere, ISwapChain swapChain, IDeviceContext context)
        {
            if (m_ClearColor)
                context.ClearBackbuffer(Color.X, Color.Y, Color.Z, Color.W);

            // Only the three-argument constructor sets this flag, so a step built with just a
            // color never touches depth or stencil.
            if (m_ClearDepth)
                context.ClearDepthStencil(m_Depth, m_Stencil);
        }
    }
}
