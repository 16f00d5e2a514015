/*
 * A render step that draws one full-screen triangle with a given pipeline configuration. Its
 * vertex signature and vertex bytes are built lazily on the first Execute and reused on every
 * later call.
 */
using SyraLin.Display;
using SyraLin.Math;

namespace SyraLin.Render
{
    public partial class ProcessingStep : IStep
    {
        protected SyraLin.Display.IPipelineConfiguration m_Configuration;
        protected SyraLin.Display.IDataSignature m_Signature;
        protected byte[] m_Data;

        public ProcessingStep(IPipelineConfiguration configuration)
        {
            m_Configuration = configuration;
        }

        public void Execute(Renderer rendere, ISwapChain swapChain, IDeviceContext context)
        {
            context.SetPipelineConfiguration(m_Configuration);

            // Built once, with the swap chain's device, on first use; a later Execute with a
            // different swap chain still reuses this signature.
            if(m_Signature == null)
            {
                DataSignatureElement[] elements = new DataSignatureElement[2];
                int offset = 0;

                elements[0].Name = "POSITION";
                elements[0].Offset = offset;
                elements[0].Format = Format.R32G32B32A32_Float;
                // Position is four 32-bit floats (16 bytes), so the texture coordinate starts at
                // offset 16 and adds 8 bytes for its two floats.
                offset += 16;

                elements[1].Name = "TEXCOORD";
                elements[1].Offset = offset;
                elements[1].Format = Format.R32G32_Float;
                offset += 8;

                // offset now equals 24, the per-vertex stride, matching the six floats per vertex
                // written by CreateGeometry.
                m_Signature = swapChain.Device.CreateDataSignature(elements, offset);
            }

            if(m_Data == null)
                CreateGeometry();

            // Three vertices of 24 bytes each fill exactly the 72 bytes of m_Data.
            context.Draw(m_Signature, 3, m_Data);
        }

        /// <summary>
        /// One triangle covering the screen: clip-space positions (-1,-1) (3,-1) (-1,3) with
        /// texcoords (pos + 1) / 2, so the visible part maps 0..1 on both axes.
        /// </summary>
        private void CreateGeometry()
        {
            float[] vertices =
            {
                -1.0f, -1.0f, 0.0f, 1.0f,   0.0f, 0.0f,
                 3.0f, -1.0f, 0.0f, 1.0f,   2.0f, 0.0f,
                -1.0f,  3.0f, 0.0f, 1.0f,   0.0f, 2.0f,
            };
            // 18 floats at 4 bytes each give 72 bytes; BlockCopy copies them raw, in the
            // platform's byte order.
            m_Data = new byte[vertices.Length * 4];
            System.Buffer.BlockCopy(vertices, 0, m_Data, 0, m_Data.Length);
        }
    }
}
