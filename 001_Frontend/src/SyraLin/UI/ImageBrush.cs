/*
 * Brushes that paint from an image texture. ImageBrush asks the render to load its image and
 * reports not ready, with zero size, until the callback stores the texture and the rectangle it
 * covers, given as fractions of the texture. SubImageBrush picks a rectangle inside another
 * ImageBrush, given as fractions of that brush's rectangle.
 */
using SyraLin.Application;
using SyraLin.Display;
using SyraLin.Storage;
using System;

namespace SyraLin.UI
{
    class ImageBrush : Brush
    {
        protected UITexture m_Texture;

        protected float m_CoordX;
        protected float m_CoordY;
        protected float m_CoordWidth;
        protected float m_CoordHeight;

        public ImageBrush(UIRender render, string path)
        {
            render.LoadImage(path, ImageLoaded);
        }

        public override bool IsReady { get { return m_Texture != null; } }
        /// <summary>
        /// Pixel size is the texture size times the rectangle fraction: a texture 512 wide with a
        /// fraction of 0.25 gives 128.
        /// </summary>
        public override int Width { get { return m_Texture == null ? 0 : (int)(m_Texture.Width * m_CoordWidth); } }
        public override int Height { get { return m_Texture == null ? 0 : (int)(m_Texture.Height * m_CoordHeight); } }

        public UITexture Texture { get { return m_Texture; } }
        public float CoordX { get { return m_CoordX; } }
        public float CoordY { get { return m_CoordY; } }
        public float CoordWidth { get { return m_CoordWidth; } }
        public float CoordHeight { get { return m_CoordHeight; } }

        public override BrushType Type { get { return BrushType.Image; } }

        /// <summary>
        /// Callback handed to LoadImage. Once it has stored a texture, IsReady turns true.
        /// </summary>
        protected void ImageLoaded(UITexture texture, float x, float y, float width, float height)
        {
            m_Texture = texture;

            m_CoordX = x;
            m_CoordY = y;
            m_CoordWidth = width;
            m_CoordHeight = height;
        }
    }

    class SubImageBrush : Brush
    {
        protected ImageBrush m_Brush;
        protected float m_X;
        protected float m_Y;
        protected float m_Width;
        protected float m_Height;

        public SubImageBrush(ImageBrush brush, float x, float y, float width, float height)
        {
            m_Brush = brush;
            m_X = x;
            m_Y = y;
            m_Width = width;
            m_Height = height;
        }

        public override bool IsReady { get { return m_Brush.IsReady; } }
        /// <summary>
        /// Width and Height are taken from the parent brush as they are, without scaling by the
        /// sub-rectangle.
        /// </summary>
        public override int Width { get { return m_Brush.Width; } }
        public override int Height { get { return m_Brush.Height; } }

        public override BrushType Type { get { return BrushType.SubImage; } }

        public UITexture Texture { get { return m_Brush.Texture; } }
        /// <summary>
        /// Maps the sub-rectangle into texture space: a parent CoordX of 0.5 and CoordWidth of 0.25
        /// with m_X 0.2 gives 0.5 + 0.2 * 0.25 = 0.55.
        /// </summary>
        public float CoordX { get { return m_Brush.CoordX + m_X * m_Brush.CoordWidth; } }
        public float CoordY { get { return m_Brush.CoordY + m_Y * m_Brush.CoordHeight; } }
        public float CoordWidth { get { return m_Brush.CoordWidth * m_Width; } }
        public float CoordHeight { get { return m_Brush.CoordHeight * m_Height; } }
    }
}
