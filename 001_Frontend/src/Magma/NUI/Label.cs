/*
 * Shows themed text as a layout node. Setters that change text, font, colors or line rules drop
 * the cached text layouter and invalidate layout. The next measure pass rebuilds that layouter
 * from the text's font strings, but only once the draw context reports every referenced font as
 * loaded. LayoutComputeMeasure sizes the node from a measure-only layout. LayoutUpdate lays the
 * text into the final rect with its alignments, and Draw renders that result with whole-pixel
 * translation. Deserialize, SetData and the copy methods fill the same properties from a binary
 * stream, keyed node data or another label.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Magma.NUI.Theme;
using SyraLin.Math;
using Magma.NUI.Layout;
using Magma.Shared.Attributes;
using Color = System.Drawing.Color;

namespace Magma.NUI
{
    public struct UiLocationHint
    {
        /// <summary>
        /// Chaining to this() zero-initializes every field first, which C# requires before a struct
        /// constructor may call its own property setters.
        /// </summary>
        public UiLocationHint(Matrix3x2 location, float x, float y, float width, float height, string fontFace, float fontSize, Color fontColor) : this()
        {
            Location = location;
            X = x;
            Y = y;
            Width = width;
            Height = height;
            FontFace = fontFace;
            FontSize = fontSize;
            FontColor = fontColor;
        }

        private Matrix3x2 location;

        public Matrix3x2 Location
        {
            get { return location; }
            private set { location = value; }
        }

        private float x;

        public float X
        {
            get { return x; }
            private set { x = value; }
        }

        private float y;

        public float Y
        {
            get { return y; }
            private set { y = value; }
        }

        private float width;

        public float Width
        {
            get { return width; }
            private set { width = value; }
        }

        private float height;

        public float Height
        {
            get { return height; }
            private set { height = value; }
        }

        private string fontFace;

        private string FontFace
        {
            set { fontFace = value; }
        }

        private float fontSize;

        private float FontSize
        {
            set { fontSize = value; }
        }

        private Color fontColor;

        private Color FontColor
        {
            set { fontColor = value; }
        }
    }

    /// <summary>
    /// The text layouter moves through a cycle: it is null after any text-affecting change, is
    /// created during measure, is used to lay out once it is ready, and is dropped again after a
    /// LayoutUpdate that needs no second measure.
    /// </summary>
    [Toolbox("pack://application:,,,/Magma.NUI;component/Images/Label.png", "Label", "NUI")]
    public class Label : Visual
    {
        /// <summary>
        /// Passed unchanged to the renderer when the layouter is created, along with lineSpacing
        /// and imageHeight.
        /// </summary>
        private int maxLines;
        private string m_sLocaTag;
        private float lineSpacing = 1;
        private float imageHeight = 0.667f;
        private string m_sText;
        /// <summary>
        /// Null means the layouter must be rebuilt; RefreshText, CreateTextLayouter and a completed
        /// LayoutUpdate all reset it.
        /// </summary>
        private ITextLayouter m_TextLayouter;
        /// <summary>
        /// Result of the last Layout call, read by Draw; it survives after the layouter is dropped,
        /// so the label keeps drawing its last layout.
        /// </summary>
        private ILayoutedText m_LayoutedText;
        /// <summary>
        /// Width used by the grow-horizontal measure; needRetryMeasure compares it with the final
        /// rect width.
        /// </summary>
        private float m_fMeasuredWidth;
        /// <summary>
        /// Passed to the layouter as the vertical alignment argument in LayoutUpdate.
        /// </summary>
        private float textVerticalAlignment = .5f;
        internal ThemeReferenceFont m_Font;
        private ThemeReferenceColor m_OutlineColor;
        private ThemeReferenceColor m_TextColor;

        public string LocaTag
        {
            get { return m_sLocaTag; }
            set
            {
                // Null is stored as an empty string, and the manager is notified on every
                // assignment, even when the tag is unchanged.
                m_sLocaTag = value ?? string.Empty;
                NuiManager.Instance.OnLocaTagChanged(this);
            }
        }

        public float LineSpacing
        {
            get { return lineSpacing; }
            set
            {
                // Same-value assignments are skipped so they do not throw away the layouter and
                // force a relayout; MaxLines and ImageHeight use the same guard.
                if (lineSpacing != value)
                {
                    lineSpacing = value;
                    RefreshText();
                }
            }
        }

        public float ImageHeight
        {
            get { return imageHeight; }
            set
            {
                if (imageHeight != value)
                {
                    imageHeight = value;
                    RefreshText();
                }
            }
        }

        public int MaxLines
        {
            get { return maxLines; }
            set
            {
                if (maxLines != value)
                {
                    maxLines = value;
                    RefreshText();
                }
            }
        }

        public string Text
        {
            get { return m_sText; }
            set
            {
                // The null check sits inside the inequality test, but m_sText starts as an empty
                // string and never becomes null, so assigning null always throws.
                if (m_sText != value)
                {
                    if (value == null)
                        throw new Exception("Label text property can't be set to null!");

                    m_sText = value;
                    RefreshText();
                }
            }
        }

        /// <summary>
        /// Clearing the layouter is what makes the next LayoutComputeMeasure rebuild the text.
        /// Layout is invalidated only for an initialized node that has a parent; otherwise the
        /// cleared layouter waits for the next measure pass.
        /// </summary>
        internal void RefreshText()
        {
            m_TextLayouter = null;
            if (Initialized && Parent != null)
            {
                InvalidateLayout(true, true);
            }
        }
        /// <summary>
        /// Write-only: it changes the lookup name on the current font reference in place rather
        /// than replacing the reference.
        /// </summary>
        public string Font
        {
            set { this.m_Font.LookupName = value; RefreshText(); }
        }

        public ThemeReferenceColor TextColor
        {
            get { return m_TextColor; }
            set
            {
                // Null is ignored, so a label always keeps a color reference. The old reference is
                // unsubscribed before the swap, so a replaced reference no longer triggers
                // refreshes. The new one is subscribed only in tool mode.
                if (value != null)
                {
                    if (m_TextColor != null)
                        m_TextColor.OnUpdated -= Font_OnUpdated;
                    m_TextColor = value;
                    if (NuiManager.s_eMode == NuiManager.EMode.Tool && m_TextColor != null) m_TextColor.OnUpdated += Font_OnUpdated;
                    RefreshText();
                }
            }
        }

        public ThemeReferenceColor OutlineColor
        {
            get { return m_OutlineColor; }
            set
            {
                if (value != null)
                {
                    if (m_OutlineColor != null)
                        m_OutlineColor.OnUpdated -= Font_OnUpdated;
                    m_OutlineColor = value;
                    if (NuiManager.s_eMode == NuiManager.EMode.Tool && m_OutlineColor != null) m_OutlineColor.OnUpdated += Font_OnUpdated;
                    RefreshText();
                }
            }
        }

        public ThemeReferenceTextAlignment TextHorizontalAlignment { get; set; }

        public float TextVerticalAlignment
        {
            get
            {
                return textVerticalAlignment;
            }
            set
            {
                if (textVerticalAlignment != value)
                {
                    textVerticalAlignment = value;
                    // Unlike the other setters, this keeps the layouter, because vertical
                    // alignment is applied only in LayoutUpdate's Layout call.
                    InvalidateLayout(false, true);
                }
            }
        }

        /// <summary>
        /// Shared handler for the font, text color and outline color references; any theme change
        /// re-lays the text.
        /// </summary>
        void Font_OnUpdated(object sender, EventArgs e)
        {
            RefreshText();
        }

        /// <summary>
        /// The TextColor and OutlineColor setters run here, so in tool mode both defaults are
        /// already subscribed. The defaults are opaque white text and an opaque black outline.
        /// </summary>
        public Label()
        {
            Type = NodeType.Label;
            m_Font = new ThemeReferenceFont();
            TextHorizontalAlignment = new ThemeReferenceTextAlignment();
            if (NuiManager.s_eMode == NuiManager.EMode.Tool)
            {
                m_Font.OnUpdated += Font_OnUpdated;
            }
            TextColor = new ThemeReferenceColor { Value = System.Drawing.Color.FromArgb(255, 255, 255, 255) };
            OutlineColor = new ThemeReferenceColor { Value = System.Drawing.Color.FromArgb(255, 0, 0, 0) };
            m_sText = string.Empty;
            m_sLocaTag = string.Empty;
        }

        /// <summary>
        /// Returns the node's desired rect, centered on its growth pivot. With both desired sizes
        /// set, the base measure is used. With no layouter, even after an attempt to create one, a
        /// zero rect is returned. Example: with no desired width, the text is laid out unwrapped;
        /// if it measures 80 by 20 and the pivot is (0.5, 0.5), the result is Min (-40, -10), Max
        /// (40, 10).
        /// </summary>
        public override BoundingRect LayoutComputeMeasure()
        {
            float width = 0.0f;
            float height = 0.0f;
            BoundingRect rect = BoundingRect.Zero;

            if (NuiManager.Instance.DrawContext != null && m_TextLayouter == null)
            {
                CreateTextLayouter();
            }
            if (DesiredHeight != null && DesiredWidth != null)
            {
                return base.LayoutComputeMeasure();
            }
            if (m_TextLayouter != null)
            {
                // Grow-horizontal with only a width: the text is measured at the larger of the
                // desired width and the width last laid out. For example, a desired width of 100
                // px and a laid-out width of 140 gives 140, so grown labels do not re-wrap
                // narrower.
                if (GrowHorizontal && DesiredHeight == null && DesiredWidth != null)
                {
                    width = Layouter.ConvertHorizontal(DesiredWidth.Value);
                    m_fMeasuredWidth = System.Math.Max(width, LayoutedRect.Width);
                    TryCreateLayoutedText(m_fMeasuredWidth);
                }
                else
                {
                    if (DesiredWidth != null)
                    {
                        width = Layouter.ConvertHorizontal(DesiredWidth.Value);
                        TryCreateLayoutedText(width);
                    }
                    else
                    {
                        // No width constraint: int.MaxValue stands for an unbounded line length,
                        // so the text is measured on its natural lines and its own width is used.
                        TryCreateLayoutedText(int.MaxValue);

                        if (m_LayoutedText != null)
                            width = m_LayoutedText.Width;
                    }
                }

                // Height uses the desired height when set, otherwise the laid-out text height. If
                // the layouter is not ready yet, m_LayoutedText is still null and the height stays
                // 0.
                if (DesiredHeight != null)
                {
                    height = Layouter.ConvertVertical(DesiredHeight.Value);
                }
                else if (m_LayoutedText != null)
                {
                    height = m_LayoutedText.Height;
                }
                Layouter.GrowRectAroundPivot(ref rect, GrowthPivotAnimated, width, height);
                InvalidateLayout(false, true);
                return rect;
            }
            return rect;
        }

        /// <summary>
        /// Measure-only layout at the given wrap width, left-aligned from the origin, with
        /// unbounded height.
        /// </summary>
        public void TryCreateLayoutedText(float _fWidth)
        {
            TryCreateLayoutedText(new BoundingRect(new Vector2(0.0f, 0.0f), new Vector2(_fWidth, int.MaxValue)),
                ETextAlignment.Left, 0.0f, true);
        }

        /// <summary>
        /// Does nothing until the layouter is ready, so m_LayoutedText keeps its previous value.
        /// Otherwise the layouter is finished first if needed, then laid out.
        /// </summary>
        void TryCreateLayoutedText(BoundingRect _rect, ETextAlignment _eHorizontalAlignment, float _fVerticalAlignment, bool _bMeasureOnly)
        {
            if (m_TextLayouter.IsReady)
            {
                if (!m_TextLayouter.IsFinished)
                {
                    m_TextLayouter.Finish();
                }
                m_LayoutedText = m_TextLayouter.Layout(_rect, _eHorizontalAlignment, _fVerticalAlignment, _bMeasureOnly);
            }
        }

        /// <summary>
        /// Skips all work when the rect, translation and dirty flag are unchanged and this is not a
        /// full run.
        /// </summary>
        public override void LayoutUpdate(BoundingRect rect, Vector2 translation, bool _bFullRun)
        {
            if (!tryFullRunLocally(ref rect, ref translation) && !_bFullRun)
            {
                return;
            }
            base.LayoutUpdate(rect, translation, _bFullRun);
            // A layouter that is missing or still loading cannot lay out, so layout is invalidated
            // again to retry on a later pass.
            if (m_TextLayouter == null || !m_TextLayouter.IsReady)
            {
                InvalidateLayout(true, false);
                return;
            }
            TryCreateLayoutedText(rect, TextHorizontalAlignment.Value, TextVerticalAlignment,false);
            // On a width mismatch another measure is requested. Otherwise the layouter is
            // released, because its layouted text is all Draw needs.
            if (needRetryMeasure(rect)) { InvalidateLayout(true, false); } else { m_TextLayouter = null; }
        }

        /// <summary>
        /// Retries only in the grow-horizontal case, when the final width differs from the measured
        /// width by more than 0.01. For example, text measured at 140 but given 160 is measured
        /// again.
        /// </summary>
        private bool needRetryMeasure(BoundingRect rect)
        {
            return (GrowHorizontal && DesiredHeight == null && DesiredWidth != null && m_LayoutedText != null && System.Math.Abs(m_fMeasuredWidth - rect.Width) > .01f);
        }

        private bool tryFullRunLocally(ref BoundingRect rect, ref Vector2 translation)
        {
            // The node runs its own update if it is flagged dirty or if the incoming rect or
            // translation differs from the last one applied.
            return (m_eNodeFlags & ENodeFlags.LayoutDirty) != 0 || !rect.Equals(LayoutedRect) || !translation.Equals(Translation);
        }

        /// <summary>
        /// Builds the layouter from the current font, text color and outline color. Both cached
        /// results are cleared first, so no stale layout is drawn.
        /// </summary>
        private void CreateTextLayouter()
        {
            m_LayoutedText = null;
            m_TextLayouter = null;

            var renderer = new TextRenderer(m_Font.Value, TextColor.Value, OutlineColor.Value);

            renderer.GetFontStrings(Text, (List<TextRenderer.FontString> fontStrings) =>
            {
                bool bFontsAreLoaded = true;
                foreach (var fontString in fontStrings)
                {
                    // A string without a font (an unknown font tag) loads none; the layouter skips it.
                    if (fontString.Font != null)
                        bFontsAreLoaded &= NuiManager.Instance.DrawContext.IsFontLoaded(fontString.DrawFont);
                }
                // If any font is not loaded, m_TextLayouter stays null and measure returns a zero
                // rect until a later pass calls this again.
                if (bFontsAreLoaded)
                {
                    m_TextLayouter = renderer.CreateTextLayouter(
                        NuiManager.Instance.DrawContext,
                        fontStrings,
                        LineSpacing,
                        ImageHeight,
                        MaxLines
                        );
                }
            });
        }
        public override bool Draw(ref Matrix3x2 _nodeToScreenMatrixParent, ref Vector4 _color, ref Vector4 _colorAdditive, ref Matrix3x2 _nodeToClipMatrixParent, ref Matrix3x2 _clipMatrix, ref BoundingRect _clipRect, IDrawContext _context)
        {
            // A layouter that became ready before any layout exists triggers a relayout; this
            // frame draws nothing and returns false.
            if (m_TextLayouter != null && m_LayoutedText == null && m_TextLayouter.IsReady)
            {
                InvalidateLayout(true, true);
                return false;
            }

            if (NuiManager.Instance.DrawContext == null || !Visible || m_LayoutedText == null)
                return false;

            Vector4 color = new Vector4();
            Vector4 colorAdd = new Vector4();
            // When ComputeColor returns false the label is not drawn.
            if (ComputeColor(_color, _colorAdditive, out color, out colorAdd))
            {
                Matrix3x2 nodeTransform = GetTransformMatrix(ScaleAnimated, RotationAnimated, TranslationAnimated);
                Matrix3x2 nodeToClipMatrix = nodeTransform * _nodeToClipMatrixParent;

                // Text whose layouted rect falls outside the clip rect is culled before any matrix
                // work for the screen.
                if (IsRectClipped(nodeToClipMatrix, LayoutedRect, _clipRect))
                {
                    return false;
                }
 
                Matrix3x2 nodeToScreenMatrix = nodeTransform * _nodeToScreenMatrixParent;
                // Rounding the screen translation to whole pixels places the text origin on the
                // pixel grid.
                nodeToScreenMatrix.M31 = (float)System.Math.Round(nodeToScreenMatrix.M31);
                nodeToScreenMatrix.M32 = (float)System.Math.Round(nodeToScreenMatrix.M32);

                _context.DrawText(m_LayoutedText, (Matrix)nodeToScreenMatrix, color, colorAdd, 0.0f, 0.0f);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Fields must be read in exactly this order to match the stream layout. The leading Int32
        /// is read and discarded. Text is not part of this stream.
        /// </summary>
        protected override void Deserialize(BinaryReader reader)
        {
            base.Deserialize(reader);

            reader.ReadInt32();

            this.LocaTag = reader.ReadString() ?? string.Empty;

            // The font reference is assigned directly and not through the Font property, so no
            // refresh is requested at this point.
            this.m_Font = new ThemeReferenceFont();
            m_Font.Deserialize(reader);

            this.TextColor = new ThemeReferenceColor();
            this.TextColor.Deserialize(reader);

            // LineSpacing, ImageHeight and MaxLines go through their setters, so a changed value
            // clears the layouter.
            this.LineSpacing = reader.ReadSingle();

            this.ImageHeight = reader.ReadSingle();

            this.MaxLines = reader.ReadInt32();

            this.OutlineColor = new ThemeReferenceColor();
            this.OutlineColor.Deserialize(reader);

            this.TextHorizontalAlignment.Deserialize(reader);

            this.TextVerticalAlignment = reader.ReadSingle();
        }

        public override Node ShallowCopy()
        {
            var copy = new Label();
            CopyFields(copy);
            return copy;
        }

        /// <summary>
        /// Copies only the plain properties. Theme references are handled separately in DeepCopy,
        /// so a shallow copy keeps the defaults created by its own constructor.
        /// </summary>
        protected void CopyFields(Label target)
        {
            base.CopyFields(target);
            target.Text = Text;
            target.LocaTag = LocaTag;
            target.LineSpacing = LineSpacing;
            target.ImageHeight = ImageHeight;
            target.MaxLines = MaxLines;
            target.TextVerticalAlignment = TextVerticalAlignment;            
        }
        public override Node DeepCopy()
        {
            // The cast relies on base.DeepCopy producing a Label.
            var copy = (Label)base.DeepCopy();
            // Each theme reference is deep-copied, so edits to the copy's font, colors or
            // alignment do not affect this label.
            copy.m_Font = this.m_Font.DeepCopy();
            copy.TextColor = this.TextColor.DeepCopy();
            copy.OutlineColor = this.OutlineColor.DeepCopy();
            copy.TextHorizontalAlignment = this.TextHorizontalAlignment.DeepCopy();            
            return copy;
        }

        /// <summary>
        /// Updates the label's theme references along with the base node.
        /// </summary>
        public override void ThemeUpdate()
        {
            base.ThemeUpdate();
            this.m_Font.Update();
            this.TextColor.Update();
            this.OutlineColor.Update();
        }

        protected override void InternalInitialize()
        {
            base.InternalInitialize();
            if (NuiManager.s_eMode == NuiManager.EMode.Tool)
            {
                // The alignment reference gets its owner only in tool mode.
                TextHorizontalAlignment.Owner = this;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            // Event subscriptions keep the subscriber reachable from the publisher, so every
            // handler is detached from all three references on dispose.
            if (m_TextColor != null) m_TextColor.OnUpdated -= Font_OnUpdated;
            if (m_OutlineColor != null) m_OutlineColor.OnUpdated -= Font_OnUpdated;
            m_Font.OnUpdated -= Font_OnUpdated;
        }

        // deserialize method for node as NodeData
        public override void SetData(NodeData nodeData)
        {
            // Applies each known key from the node data and ignores unknown keys. Application
            // follows the order in which nodeData.Data enumerates its entries.
            base.SetData(nodeData);

            foreach (KeyValuePair<string, KeyValuePair<Type, object>> v in nodeData.Data)
            {
                switch (v.Key)
                {
                    case "Text":
                        {
                            // A null string here throws through the Text setter.
                            this.Text = Node.GetNodeData<string>(v.Value);
                            break;
                        }
                    case "LocaTag":
                        {
                            this.LocaTag = Node.GetNodeData<string>(v.Value) ?? string.Empty;
                            break;
                        }
                    case "TextColor":
                        {
                            // Color keys replace the reference with a new one that is resolved by
                            // lookup name; the setter handles unsubscribe and subscribe.
                            this.TextColor = new ThemeReferenceColor();
                            this.TextColor.LookupName = Node.GetNodeData<string>(v.Value);
                            break;
                        }
                    case "OutlineColor":
                        {
                            this.OutlineColor = new ThemeReferenceColor();
                            this.OutlineColor.LookupName = Node.GetNodeData<string>(v.Value);
                            break;
                        }
                    case "LineSpacing":
                        {
                            this.LineSpacing = Node.GetNodeData<float>(v.Value);
                            break;
                        }
                    case "ImageHeight":
                        {
                            this.ImageHeight = Node.GetNodeData<float>(v.Value);
                            break;
                        }
                    case "MaxLines":
                        {
                            this.MaxLines = Node.GetNodeData<int>(v.Value);
                            break;
                        }
                    case "TextHorizontalAlignment":
                        {
                            this.TextHorizontalAlignment = new ThemeReferenceTextAlignment();
                            // Horizontal alignment is stored as a direct value rather than as a
                            // lookup name.
                            this.TextHorizontalAlignment.Value = Node.GetNodeData<ETextAlignment>(v.Value);
                            break;
                        }
                    case "TextVerticalAlignment":
                        {
                            this.TextVerticalAlignment = Node.GetNodeData<float>(v.Value);
                            break;
                        }
                    case "Font":
                        {
                            // A fresh font reference is created and subscribed in tool mode before
                            // its name is set. The Font setter then assigns the name and refreshes
                            // the text.
                            this.m_Font = new ThemeReferenceFont();
                            if (NuiManager.s_eMode == NuiManager.EMode.Tool)
                            {
                                this.m_Font.OnUpdated += Font_OnUpdated;
                            }
                            this.Font = Node.GetNodeData<string>(v.Value);
                            break;
                        }

                }
            }

        }
    }
}
