/*
 * Plain record of the GL pipeline state, with one public field per setting. The initial values
 * give the state that a new instance assumes. Front and back faces keep separate stencil
 * functions, references, read masks, operations and write masks.
 */
using OpenTK.Graphics.ES20;
using SyraLin.Math;
namespace SyraLin.Display.OpenGLES2
{
    public class DeviceState
    {
        /// <summary>
        /// Program object name. 0 is the GL value for no program.
        /// </summary>
        public int                      m_Program;
        /// <summary>
        /// Depth test and back-face culling start enabled, with less-or-equal depth comparison and
        /// clockwise front faces.
        /// </summary>
        public bool                     m_DepthTestEnabled  = true;
        public bool                     m_DepthMask         = true;
        public All                      m_DepthFunc         = All.Lequal;
        public bool                     m_CullFaceEnabled   = true;
        public All                      m_CullFace          = All.Back;
        public All                      m_FrontFace         = All.Cw;
        public DataSignature            m_VertexInputSignature;
        public bool                     m_BlendEnabled;
        /// <summary>
        /// Blend sources start at One. Fields without an initialiser keep their type defaults, so
        /// blending, polygon offset, dithering and the scissor test start off.
        /// </summary>
        public All                      m_BlendSourceRGB    = All.One;
        public All                      m_BlendSourceAlpha  = All.One;
        public All                      m_BlendDestinationRGB;
        public All                      m_BlendDestinationAlpha;
        public float                    m_LineWidth         = 1.0f;
        public float                    m_PolygonOffsetFactor;
        public float                    m_PolygonOffsetUnits;
        public bool                     m_PolyonOffsetEnabled;
        public All                      m_StencilFrontFaceFunction
                                                            = All.Always;
        /// <summary>
        /// All bits set, so stencil comparisons use every bit of the stencil value.
        /// </summary>
        public uint                     m_StencilFrontFaceMask
                                                            = uint.MaxValue;
        public int                      m_StencilFrontFaceReference;
        public All                      m_StencilFrontFaceOPerationStencilFail
                                                            = All.Keep;
        public All                      m_StencilFrontFaceOPerationDepthFail
                                                            = All.Keep;
        public All                      m_StencilFrontFaceOPerationDeptPass
                                                            = All.Keep;
        public All                      m_StencilBackFaceFunction
                                                            = All.Always;
        public uint                     m_StencilBackFaceMask
                                                            = uint.MaxValue;
        public int                      m_StencilBackFaceReference;
        public All                      m_StencilBackFaceOPerationStencilFail
                                                            = All.Keep;
        public All                      m_StencilBackFaceOPerationDepthFail
                                                            = All.Keep;
        public All                      m_StencilBackFaceOPerationDeptPass
                                                            = All.Keep;
        public All                      m_BlendEquationRGB  = All.FuncAdd;
        public All                      m_BlendEquationAlpha= All.FuncAdd;
        /// <summary>
        /// Blend colour starts at zero in all four components.
        /// </summary>
        public Vector4                  m_BlendColor        = new Vector4(0, 0, 0, 0);
        /// <summary>
        /// Four-bit mask with one bit per channel. 15 has all four bits set, so every channel is
        /// written.
        /// </summary>
        public int                      m_ColorMask         = 15; // RGBA
        /// <summary>
        /// Stencil write masks also start with every bit set.
        /// </summary>
        public uint                     m_StencilWriteFrontFaceMask
                                                            = uint.MaxValue;
        public uint                     m_StencilWriteBackFaceMask
                                                            = uint.MaxValue;
        public bool                     m_DitheringEnabled;
        public bool                     m_ScissorTestEnabled;
    }
}
