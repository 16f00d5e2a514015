/*
 * Places an image on screen at the projected position of a scene node. The node's scene Draw call
 * only queues it with the UISystem. The system later calls SubmitNode, which projects the node's
 * world position to a pixel. It then fetches the brush named by Image on first use and draws a
 * rectangle of ImageSize centred on that pixel. Setting Image drops the cached brush, so the next
 * submit looks up the new one.
 */
using System;
using SyraLin.Scene;
using SyraLin.Math;
using SyraLin.Display;
using SyraLin.UI;
using SyraLin.Control;

namespace SyraLin.Draw.UI
{
    public class ImageNode : UINode, IDrawable
    {
        /// <summary>
        /// The node is created in the UISystem's own DrawScene rather than a caller-given scene.
        /// The base gets false, so the position and volume update runs here once this constructor
        /// is done.
        /// </summary>
        public ImageNode(UISystem system, INodeLink link = null, bool finalConstructor = true)
            : base(system.DrawScene, system, link, false)
        {
            if (finalConstructor) UpdatePositionAndVolume();
        }

        // properties           -------------------------------------------------------------------

        public string Image
        {
            set
            {
                if (m_Image == value) return;

                m_Image = value;
                // Dropping the brush makes GetBackBrush fetch one for the new name on the next
                // submit.
                m_ImageBrush = null;
            }
        }

        public Vector2 ImageSize
        {
            internal get
            {
                return m_ImageSize;
            }
            set
            {
                m_ImageSize = value;
            }
        }

        internal Vector2 ImageOffset
        {
            get
            {
                return m_ImageOffset;
            }
        }

        // helpers              -------------------------------------------------------------------

        internal IBrush GetBackBrush()
        {
            // A null or empty name returns null without asking the system. That null is not
            // cached, so the check repeats on every submit.
            if (m_ImageBrush != null) return m_ImageBrush;

            if (string.IsNullOrEmpty(m_Image)) return null;

            m_ImageBrush = m_System.GetBrush(m_Image);
            return m_ImageBrush;
        }

        protected override void CollectNodeDrawables(NodeList list, int contextId)
        {
            list.AddDrawable(this, this, contextId, m_SortOrder);
        }

        void IDrawable.Draw(uint renderPassKey, IDeviceContext deviceContext, IInstanceData[] instanceData, SyraLin.Math.CoordinateSystem position)
        {
            // Nothing is drawn here. The node is queued and later submitted in UISystem's Draw, in
            // SubSortOrder order.
            m_System.AddNode(this);
        }

        internal override void SubmitNode(ref Matrix worldToClip, ref Vector2 viewSize, ref Vector2 viewSizeHalf)
        {
            Vector4 clipCoordinate = Vector4.Transform(new Vector4(WorldCoordinates.Base, 1.0f), worldToClip);
            // Dividing by the absolute W gives normalized device coordinates, with X and Y keeping
            // their sign.
            clipCoordinate /= System.Math.Abs(clipCoordinate.W);

            // UISystem passes viewSize with Y negated. For an 800x600 view, NDC (0.5, 0.5) halves
            // to (0.25, 0.25), scales to (200, -150), and offsets to pixel (600, 150), measured
            // from the top left.
            Vector2 pixelCoordinate = clipCoordinate.XY / 2.0f;
            pixelCoordinate *= viewSize;
            pixelCoordinate += viewSizeHalf;

            float x = (float)System.Math.Round(pixelCoordinate.X);
            float y = (float)System.Math.Round(pixelCoordinate.Y);

            UIRender r = m_System.Renderer;


            IBrush backBrush = GetBackBrush();
            // A brush that is still loading is skipped this frame and tried again on the next
            // submit.
            if (backBrush != null && backBrush.IsReady)
            {

                Vector2 backplateOffset = ImageOffset;
                Vector2 backplateSize = ImageSize;

                float bx = backplateOffset.X;
                float by = backplateOffset.Y;
                r.ConvertPointToPixel(ref bx, ref by);

                float bsx = backplateSize.X;
                float bsy = backplateSize.Y;
                r.ConvertPointToPixel(ref bsx, ref bsy);

                // Subtracting half the pixel size centres the rectangle on the projected pixel
                // plus the converted offset.
                r.DrawRectangle(backBrush, Matrix.Identity, Vector4.One, Vector4.Zero, bx + x - bsx / 2.0f, by + y - bsy / 2.0f, bsx, bsy, false, false);
            }
        }

        // variables            -------------------------------------------------------------------

        protected string m_Image;
        protected IBrush m_ImageBrush;
        protected Vector2 m_ImageSize;
        protected Vector2 m_ImageOffset;

        BoundingBox IDrawable.BoundingBox
        {
            get { return BoundingBox.Empty; }
        }
    }
}
