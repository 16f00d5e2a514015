/*
 * Holds one font's render, path, size and effect, plus a cache of glyph data keyed by a uint code.
 * Callers look glyphs up with GetGlyph and store misses with AddGlyph. OnDeviceReset empties the
 * cache so glyphs have to be added again. RawGlyphData and GlyphInfo are plain data holders: the
 * first for a glyph's size, index, line width and scale, the second for its texture, coordinates
 * and metrics.
 */
using System.Collections.Generic;
using SyraLin.Display;
using Magma.NUI;
using SyraLin.Math;

namespace SyraLin.UI
{
    internal class Font : IFont
    {
        protected UIRender m_Render;
        protected string m_Path;
        protected float m_Size;
        protected FontEffect m_Effect;
        protected int m_Height;

        protected Dictionary<uint, GlyphInfo> m_Glyphes = new Dictionary<uint, GlyphInfo>();

        public
        Font(UIRender render, string path, float size, FontEffect effect)
        {
            m_Render = render;
            m_Path = path;
            m_Size = size;
            m_Effect = effect;
        }

        internal void OnDeviceReset()
        {
            // After this, every GetGlyph call returns null until that glyph is added again.
            m_Glyphes.Clear();
        }

        public
        GlyphInfo GetGlyph(uint c)
        {
            GlyphInfo glyph;

            if (m_Glyphes.TryGetValue(c, out glyph))
            {
                return glyph;
            }

            // A miss returns null rather than throwing, and that null is the signal to build the
            // glyph and call AddGlyph.
            return null;
        }

        public
        void AddGlyph(uint c, GlyphInfo info)
        {
            // Dictionary.Add throws ArgumentException when the code is already cached, so add a
            // glyph only after GetGlyph has returned null for it.
            m_Glyphes.Add(c, info);
        }

        public float Size
        {
            get { return m_Size; }
        }

        public string Path
        {
            get { return m_Path; }
        }

        public FontEffect Effect
        {
            get { return m_Effect; }
        }

        /// <summary>
        /// The constructor does not set Height, so it stays 0 until it is assigned.
        /// </summary>
        public int Height
        {
            get
            {
                return m_Height;
            }
            set
            {
                m_Height = value;
            }
        }

        public class RawGlyphData
        {
            public int Width;
            public int Height;
            public Font Font;
            public uint GlyphIndex;
            public int LineWidth;
            public float Scale;

            /// <summary>
            /// lineWidth and scale default to 0 when they are left out.
            /// </summary>
            public RawGlyphData(int width, int height, Font font, uint glyphIndex, int lineWidth = 0, float scale = 0.0f)
            {
                Width = width;
                Height = height;

                Font = font;

                GlyphIndex = glyphIndex;

                LineWidth = lineWidth;

                Scale = scale;
            }
        }

        public class GlyphInfo
        {
            public ITexture m_Texture = null;

            public float m_X1;
            public float m_X2;
            public float m_Y1;
            public float m_Y2;

            public float width;
            public float height;

            public float hAdvance;
            public float hBearingX;
            public float hBearingY;

            public bool m_MultiColor = false;
        }
    }
}
