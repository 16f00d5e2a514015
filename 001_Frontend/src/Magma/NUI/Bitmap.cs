/*
 * Draws a chosen sub-rectangle of a brush texture as a layout node. The offset and size of that
 * sub-rectangle come from four TextureMeasure values, each with an optional additive float
 * animation. SetData and Deserialize fill these values, and in game mode InternalInitialize drops
 * animations that have no tracks. LayoutComputeMeasure turns the animated texture size and any
 * desired size into the measured rectangle. DrawInternal then reads the same animated values to
 * build a sub-image brush and draw it into LayoutedRect, stretching, padding or cropping it to
 * keep the aspect ratio.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using SyraLin.Math;
using Magma.NUI.Animation;
using Magma.NUI.Layout;
using Magma.Shared.Attributes;
using Magma.NUI;

namespace Magma.NUI
{
    [Toolbox("pack://application:,,,/Magma.NUI;component/Images/Bitmap.png", "Bitmap", "NUI")]
    public class Bitmap : BitmapBase
    {
        /// <summary>
        /// Origin and size of the sub-rectangle inside the brush texture. Each is read as Count in
        /// its Unit and turned by TextureMeasure.GetPercent into a fraction of the brush size,
        /// which is then multiplied by the brush width or height to get pixels.
        /// </summary>
        private TextureMeasure m_OffsetX;
        private TextureMeasure m_OffsetY;
        private TextureMeasure m_TextureWidth;
        private TextureMeasure m_TextureHeight;
        /// <summary>
        /// Passed straight to DrawRectangle to mirror the image; they change neither the texture
        /// coordinates nor the measured size.
        /// </summary>
        private bool m_bFlipX;
        private bool m_bFlipY;

        /// <summary>
        /// Defaults are offset 0 and size 1 through TextureMeasure.FromCount. All four animations
        /// are created empty and owned by this node, so Deserialize can read into them and
        /// InternalInitialize can later drop the empty ones.
        /// </summary>
        public Bitmap() : base()
        {
            Type = NodeType.Bitmap;

            OffsetX = TextureMeasure.FromCount(0f);
            OffsetY = TextureMeasure.FromCount(0f);
            TextureWidth = TextureMeasure.FromCount(1f);
            TextureHeight = TextureMeasure.FromCount(1f);

            OffsetXAnimation = new Animation<float>(this);
            OffsetYAnimation = new Animation<float>(this);
            TextureWidthAnimation = new Animation<float>(this);
            TextureHeightAnimation = new Animation<float>(this);
        }

        /// <summary>
        /// Base keys are applied first; then the four measure keys are read by name and any other
        /// key is ignored here.
        /// </summary>
        public override void SetData(NodeData nodeData)
        {
            base.SetData(nodeData);

            foreach (var data in nodeData.Data)
            {
                switch (data.Key)
                {
                    case "OffsetX":
                        OffsetX = GetNodeData<TextureMeasure>(data.Value);
                        break;
                    case "OffsetY":
                        OffsetY = GetNodeData<TextureMeasure>(data.Value);
                        break;
                    case "TextureWidth":
                        TextureWidth = GetNodeData<TextureMeasure>(data.Value);
                        break;
                    case "TextureHeight":
                        TextureHeight = GetNodeData<TextureMeasure>(data.Value);
                        break;
                }
            }
        }

        /// <summary>
        /// In game mode, an animation with zero tracks is detached from this node and set to null.
        /// The animated getters then return the plain Count, and GetAnimations leaves that
        /// animation out. Outside game mode the empty animations stay in place.
        /// </summary>
        protected override void InternalInitialize()
        {
            base.InternalInitialize();

            if (NuiManager.s_eMode == NuiManager.EMode.Game)
            {
                if (OffsetXAnimation != null && OffsetXAnimation.Tracks.Count == 0)
                {
                    OffsetXAnimation.Owner = null;
                    OffsetXAnimation = null;
                }

                if (OffsetYAnimation != null && OffsetYAnimation.Tracks.Count == 0)
                {
                    OffsetYAnimation.Owner = null;
                    OffsetYAnimation = null;
                }

                if (TextureWidthAnimation != null && TextureWidthAnimation.Tracks.Count == 0)
                {
                    TextureWidthAnimation.Owner = null;
                    TextureWidthAnimation = null;
                }

                if (TextureHeightAnimation != null && TextureHeightAnimation.Tracks.Count == 0)
                {
                    TextureHeightAnimation.Owner = null;
                    TextureHeightAnimation = null;
                }
            }
        }

        /// <summary>
        /// Like the other measure setters, an equal value returns early and a new value is only
        /// stored, with no other side effect.
        /// </summary>
        public TextureMeasure OffsetX
        {
            get { return m_OffsetX; }
            set
            {
                if (m_OffsetX == value)
                    return;

                m_OffsetX = value;
            }
        }

        /// <summary>
        /// Private set, so only this class replaces it; it can be null after InternalInitialize in
        /// game mode.
        /// </summary>
        public Animation<float> OffsetXAnimation
        {
            get;
            private set;
        }

        public TextureMeasure OffsetY
        {
            get { return m_OffsetY; }
            set
            {
                if (m_OffsetY == value)
                    return;

                m_OffsetY = value;
            }
        }

        public Animation<float> OffsetYAnimation
        {
            get;
            private set;
        }

        public TextureMeasure TextureWidth
        {
            get { return m_TextureWidth; }
            set
            {
                if (m_TextureWidth == value)
                    return;

                m_TextureWidth = value;
            }
        }

        public Animation<float> TextureWidthAnimation
        {
            get;
            private set;
        }

        public TextureMeasure TextureHeight
        {
            get { return m_TextureHeight; }
            set
            {
                if (m_TextureHeight == value)
                    return;

                m_TextureHeight = value;
            }
        }

        public Animation<float> TextureHeightAnimation
        {
            get;
            private set;
        }

        /// <summary>
        /// Effective value used in measuring and drawing: the stored Count plus the animation's
        /// current value, so the animation shifts the base value rather than replacing it. The unit
        /// still comes from m_OffsetX. Example: Count 0.25 with an animation value of 0.1 gives
        /// 0.35.
        /// </summary>
        private float OffsetXAnimated
        {
            get
            {
                if (OffsetXAnimation != null)
                {
                    return m_OffsetX.Count + OffsetXAnimation.GetValue();
                }
                else
                {
                    return m_OffsetX.Count;
                }
            }
        }

        private float OffsetYAnimated
        {
            get
            {
                if (OffsetYAnimation != null)
                {
                    return m_OffsetY.Count + OffsetYAnimation.GetValue();
                }
                else
                {
                    return m_OffsetY.Count;
                }
            }
        }

        private float TextureWidthAnimated
        {
            get
            {
                if (TextureWidthAnimation != null)
                {
                    return m_TextureWidth.Count + TextureWidthAnimation.GetValue();
                }
                else
                {
                    return m_TextureWidth.Count;
                }
            }
        }

        private float TextureHeightAnimated
        {
            get
            {
                if (TextureHeightAnimation != null)
                {
                    return m_TextureHeight.Count + TextureHeightAnimation.GetValue();
                }
                else
                {
                    return m_TextureHeight.Count;
                }
            }
        }

        /// <summary>
        /// Replaces each animation that is present with ReferenceClone(this), passing this node as
        /// the argument; null animations stay null.
        /// </summary>
        public override void CloneConstructor()
        {
            base.CloneConstructor();

            if (OffsetXAnimation != null)
            {
                OffsetXAnimation = OffsetXAnimation.ReferenceClone(this);
            }

            if (OffsetYAnimation != null)
            {
                OffsetYAnimation = OffsetYAnimation.ReferenceClone(this);
            }

            if (TextureWidthAnimation != null)
            {
                TextureWidthAnimation = TextureWidthAnimation.ReferenceClone(this);
            }

            if (TextureHeightAnimation != null)
            {
                TextureHeightAnimation = TextureHeightAnimation.ReferenceClone(this);
            }
        }

        /// <summary>
        /// Copies the measures and flip flags after the base fields. Animations are not copied
        /// here, so a target made by new Bitmap() keeps its own empty ones.
        /// </summary>
        protected void CopyFields(Bitmap target)
        {
            base.CopyFields(target);
            target.OffsetX = OffsetX;
            target.OffsetY = OffsetY;
            target.TextureWidth = TextureWidth;
            target.TextureHeight = TextureHeight;
            target.FlipX = FlipX;
            target.FlipY = FlipY;
        }

        public override Node ShallowCopy()
        {
            var clone = new Bitmap();
            CopyFields(clone);
            return clone;
        }

        /// <summary>
        /// The base DeepCopy must return a Bitmap for the cast. The clone then gets deep copies of
        /// all four animations, each made with the clone as argument.
        /// </summary>
        public override Node DeepCopy()
        {
            var clone = (Bitmap) base.DeepCopy();

            clone.OffsetXAnimation = OffsetXAnimation.DeepCopy(clone);
            clone.OffsetYAnimation = OffsetYAnimation.DeepCopy(clone);
            clone.TextureWidthAnimation = TextureWidthAnimation.DeepCopy(clone);
            clone.TextureHeightAnimation = TextureHeightAnimation.DeepCopy(clone);

            return clone;
        }

        /// <summary>
        /// Field order must match the writer: base data, an int format version, four measures each
        /// as a float Count and then a byte Unit, then the four animations in OffsetX, OffsetY,
        /// TextureWidth, TextureHeight order, then FlipX and FlipY. A version below 13 throws
        /// NotSupportedException before any of this class's fields are read.
        /// </summary>
        protected override void Deserialize(BinaryReader reader)
        {
            base.Deserialize(reader);

            int formatVersion = reader.ReadInt32();
            if (formatVersion < 13)
            {
                throw new NotSupportedException("The bitmap file format changed dramatically. Please rebuild all NUI files with the current asset pipeline.");
            }
            OffsetX = new TextureMeasure { Count = reader.ReadSingle(), Unit = (TextureUnit)reader.ReadByte() };
            OffsetY = new TextureMeasure { Count = reader.ReadSingle(), Unit = (TextureUnit)reader.ReadByte() };
            TextureWidth = new TextureMeasure { Count = reader.ReadSingle(), Unit = (TextureUnit)reader.ReadByte() };
            TextureHeight = new TextureMeasure { Count = reader.ReadSingle(), Unit = (TextureUnit)reader.ReadByte() };
            OffsetXAnimation.Deserialize(reader);
            OffsetYAnimation.Deserialize(reader);
            TextureWidthAnimation.Deserialize(reader);
            TextureHeightAnimation.Deserialize(reader);
            FlipX = reader.ReadBoolean();
            FlipY = reader.ReadBoolean();
        }

        /// <summary>
        /// CheckCreateBrush runs first so m_Brush may exist. Each dimension comes from DesiredWidth
        /// or DesiredHeight when set, otherwise from the texture's pixel size, and is otherwise 0
        /// while the brush is not ready. The rectangle is then grown to that size around the
        /// animated growth pivot.
        /// </summary>
        public override BoundingRect LayoutComputeMeasure()
        {
            CheckCreateBrush();

            float width = 0f;
            float height = 0f;
            float textureWidth = 0f;
            float textureHeight = 0f;

            if (IsReady && m_Brush != null)
            {
                textureWidth = m_Brush.Width * TextureMeasure.GetPercent(TextureWidthAnimated, m_TextureWidth.Unit, m_Brush.Width);
                textureHeight = m_Brush.Height * TextureMeasure.GetPercent(TextureHeightAnimated, m_TextureHeight.Unit, m_Brush.Height);
            }

            if (DesiredWidth != null)
            {
                width = Layouter.ConvertHorizontal(DesiredWidth.Value);
            }
            else if (IsReady && m_Brush != null)
            {
                width = textureWidth;
            }

            if (DesiredHeight != null)
            {
                height = Layouter.ConvertVertical(DesiredHeight.Value);
            }
            else if (IsReady && m_Brush != null)
            {
                height = textureHeight;
            }

            // The aspect ratio applies only when exactly one desired dimension is set; the other
            // dimension is scaled from the texture proportions. Example: a 200x100 texture with a
            // desired width of 50 gives a height of 100 * 50 / 200 = 25. A zero texture dimension
            // skips the scaling.
            if (MaintainAspectRatio != EAspectRatioMode.None)
            {
                if (IsReady && m_Brush != null)
                {
                    if (DesiredWidth != null && DesiredHeight == null)
                    {
                        if (textureWidth > 0f)
                        {
                            height = textureHeight * width / textureWidth;
                        }
                    }
                    else if (DesiredWidth == null)
                    {
                        if (DesiredHeight != null)
                        {
                            if (textureHeight > 0f)
                            {
                                width = textureWidth * height / textureHeight;
                            }
                        }
                    }
                }
            }

            BoundingRect result = BoundingRect.Zero;

            Layouter.GrowRectAroundPivot(ref result, GrowthPivotAnimated, width, height);

            return result;
        }

        /// <summary>
        /// Offsets are clamped to at least 0 as fractions of the brush. With no aspect mode, the
        /// sub-image is stretched over LayoutedRect. Pad shrinks the drawn rectangle and aligns it
        /// inside LayoutedRect. Any other mode fills LayoutedRect and crops the source instead.
        /// </summary>
        protected override void DrawInternal(Vector4 _color, Vector4 _colorAdditive, IDrawContext _context, Matrix _location)
        {
            // Set texture coordinates
            float offsetX = System.Math.Max(0f, TextureMeasure.GetPercent(OffsetXAnimated, m_OffsetX.Unit, m_Brush.Width));
            float offsetY = System.Math.Max(0f, TextureMeasure.GetPercent(OffsetYAnimated, m_OffsetY.Unit, m_Brush.Height));
            float width = TextureMeasure.GetPercent(TextureWidthAnimated, m_TextureWidth.Unit, m_Brush.Width);
            float height = TextureMeasure.GetPercent(TextureHeightAnimated, m_TextureHeight.Unit, m_Brush.Height);

            // Clamp size against texture boundaries
            width -= System.Math.Max(0f, width + offsetX - 1f);
            // Example for the width line above: offset 0.5 with width 0.8 would end at 1.3, so 0.3
            // is removed and the width becomes 0.5, ending exactly at the texture edge.
            height -= System.Math.Max(0f, height + offsetY - 1f);

            IBrush brush;

            if (MaintainAspectRatio == EAspectRatioMode.None)
            {
                brush = NuiManager.Instance.DrawContext.CreateSubImageBrush(m_Brush, offsetX, offsetY, width, height);
                _context.DrawRectangle(brush, _location, _color, _colorAdditive,
                    LayoutedRect.TopLeft.X, LayoutedRect.TopLeft.Y,
                    LayoutedRect.Width, LayoutedRect.Height, 
                    m_bFlipX, m_bFlipY);
            }
            else
            {
                float desiredWidth, desiredHeight;

                float textureWidth = m_Brush.Width*width;
                float textureHeight = m_Brush.Height*height;

                // The desired size is used only when both dimensions are set and at least one is
                // positive; otherwise the sub-image's own pixel size gives the proportions.
                if(DesiredWidth != null && DesiredHeight != null && (DesiredWidth.Value.Count > 0f || DesiredHeight.Value.Count > 0f))
                {
                    desiredWidth = Layouter.ConvertHorizontal(DesiredWidth.Value);
                    desiredHeight = Layouter.ConvertVertical(DesiredHeight.Value);
                }
                else
                {
                    desiredWidth = textureWidth;
                    desiredHeight = textureHeight;
                }

                // Both ratios below divide by these values, so nothing is drawn when either is
                // zero.
                if (desiredWidth == 0f || desiredHeight == 0f)
                    return;

                float layoutedWidth = LayoutedRect.Width;
                float layoutedHeight = LayoutedRect.Height;

                if (layoutedWidth == 0f || layoutedHeight == 0f)
                    return;
                
                // possibleHeight is the width that matches the layouted height at the desired
                // proportions, and possibleWidth is the height that matches the layouted width;
                // each is compared with the opposite layout side below.
                float possibleHeight = (float) layoutedHeight * desiredWidth / desiredHeight;
                float possibleWidth  = (float) layoutedWidth * desiredHeight / desiredWidth;

                // Example: layout 300x100 with desired 200x100. possibleHeight is 100 * 200 / 100
                // = 200, which is below 300, so the width becomes 200. possibleWidth is 300 * 100
                // / 200 = 150, which is not below 100, so the height stays 100. The 200x100
                // rectangle is then placed by the alignment anchor.
                if (MaintainAspectRatio == EAspectRatioMode.Pad)
                {
                    if (possibleHeight < layoutedWidth)
                        layoutedWidth = possibleHeight;

                    if (possibleWidth < layoutedHeight)
                        layoutedHeight = possibleWidth;

                    BoundingRect newRect = new BoundingRect (LayoutedRect.TopLeft, LayoutedRect.TopLeft + new Vector2(layoutedWidth, layoutedHeight));

                    Vector2 offsetPosition = Layouter.LayoutRectInRect (newRect, AlignmentAnchor.Value, LayoutedRect);
                    
                    brush = NuiManager.Instance.DrawContext.CreateSubImageBrush(m_Brush, offsetX, offsetY, width, height);
                    _context.DrawRectangle(brush, _location, _color, _colorAdditive,
                        LayoutedRect.TopLeft.X + offsetPosition.X, LayoutedRect.TopLeft.Y + offsetPosition.Y,
                        newRect.Width, newRect.Height,
                        m_bFlipX, m_bFlipY);
                }
                else
                {
                    // Crop example: a 400x200 sub-image in a 100x100 layout. possibleHeight is 100
                    // * 400 / 200 = 200, above 100, so trimmedWidth = 400 * 100 / 200 = 200.
                    // possibleWidth is 50, not above 100, so trimmedHeight stays 200.
                    float trimmedWidth = textureWidth;
                    float trimmedHeight = textureHeight;

                    // see if the bitmap is out of bounds for straight pixel estate usage
                    if (possibleHeight > layoutedWidth) // width doesn't fit, so need to clip height
                        trimmedWidth *= layoutedWidth / possibleHeight;

                    if (possibleWidth > layoutedHeight) // height doesn't fit, so need to clip width
                        trimmedHeight *= layoutedHeight / possibleWidth;

                    // The leftover pixels are shared out by the alignment anchor and converted
                    // back to brush fractions. Continuing with a 400-pixel brush and anchor X 0.5,
                    // the offset grows by 200 * 0.5 / 400 = 0.25 and the width fraction is 200 /
                    // 400 = 0.5.
                    float remainingWidth = textureWidth - trimmedWidth;
                    float remainingHeight = textureHeight - trimmedHeight;

                    // no scaling is necessary if we only crop the image
                    float multX = 1f/m_Brush.Width;
                    float multY = 1f/m_Brush.Height;

                    // create a new clipped texture which crops according to our alignment setting
                    var clippedBrush = NuiManager.Instance.DrawContext.CreateSubImageBrush(
                        m_Brush, 
                        offsetX + remainingWidth*AlignmentAnchor.Value.X*multX, offsetY + remainingHeight*AlignmentAnchor.Value.Y*multY, 
                        trimmedWidth*multX, trimmedHeight*multY);

                    _context.DrawRectangle(clippedBrush, _location, _color, _colorAdditive,
                        LayoutedRect.TopLeft.X, LayoutedRect.TopLeft.Y,
                        LayoutedRect.Width, LayoutedRect.Height,
                        m_bFlipX, m_bFlipY);
                }
            }
        }

        /// <summary>
        /// Appends to the base list only those texture animations that were not set to null in
        /// InternalInitialize.
        /// </summary>
        internal override List<IAnimation> GetAnimations()
        {
            var result = base.GetAnimations();

            if (OffsetXAnimation != null)
            {
                result.Add(OffsetXAnimation);
            }

            if (OffsetYAnimation != null)
            {
                result.Add(OffsetYAnimation);
            }

            if (TextureWidthAnimation != null)
            {
                result.Add(TextureWidthAnimation);
            }

            if (TextureHeightAnimation != null)
            {
                result.Add(TextureHeightAnimation);
            }

            return result;
        }

        public bool FlipX
        {
            get { return m_bFlipX; }
            set
            {
                if (m_bFlipX == value) 
                    return;
                
                m_bFlipX = value;
            }
        }

        public bool FlipY
        {
            get { return m_bFlipY; }
            set
            {
                if (m_bFlipY == value) 
                    return;
                
                m_bFlipY = value;
            }
        }
    }
}
