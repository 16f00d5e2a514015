/*
 * Holds the finished result of a text layout. It keeps the glyph runs grouped by the texture they
 * draw from, the brush rectangles placed among the text, and the overall size. The arrays are
 * stored as given, not copied.
 */
namespace SyraLin.UI
{
    class LayoutedText : ILayoutedText, Magma.NUI.ILayoutedText
    {
        /// <summary>
        /// One texture paired with the glyphs positioned to draw from it.
        /// </summary>
        public struct LayoutBlock
        {
            public SyraLin.Display.ITexture m_Texture;
            public LayoutedGlyph[] m_Buffer;

            public LayoutBlock(SyraLin.Display.ITexture texture, LayoutedGlyph[] buffer)
            {
                m_Texture = texture;
                m_Buffer = buffer;
            }
        }

        public struct LayoutBlockBrush
        {
            public IBrush m_Brush;
            public float m_X;
            public float m_Y;
            public float m_Width;
            public float m_Height;
        }

        public struct LayoutedGlyph
        {
            public float X;
            public float Y;
            public uint Color1;
            public uint Color2;
            public Font.GlyphInfo GylphInfo;
        }

        LayoutBlock[] m_Blocks;
        LayoutBlockBrush[] m_BlocksBrush;

        float m_fWidth;
        float m_fHeight;

        public LayoutedText(LayoutBlock[] blocks, LayoutBlockBrush[] blocksBrush, float _fWidth, float _fHeight)
        {
            m_Blocks = blocks;
            m_BlocksBrush = blocksBrush;
            m_fWidth = _fWidth;
            m_fHeight = _fHeight;
        }

        public LayoutBlock[] Blocks { get { return m_Blocks; } }

        public LayoutBlockBrush[] BlocksBrush { get { return m_BlocksBrush; } }

        /// <summary>
        /// Width and Height are implemented explicitly, so they can be reached only through a
        /// Magma.NUI.ILayoutedText reference.
        /// </summary>
        float Magma.NUI.ILayoutedText.Width { get { return m_fWidth; } }
        float Magma.NUI.ILayoutedText.Height { get { return m_fHeight; } }
    }
}
