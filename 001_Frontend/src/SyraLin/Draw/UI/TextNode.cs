/*
 * Draws a text label, with an optional backplate image, at the projected position of a scene node.
 * Setters record text, font, outline, colours and backplate. Font and backplate caches are cleared
 * whenever their inputs change. On a scene Draw, the text is localized once if marked dirty, and
 * the node is queued with the UISystem. TextNode then waits for the system's batched SubmitNode
 * call, while TextNodeUnbatched is drawn at once inside its own renderer Begin/End. Fonts are
 * cached per name in the system and per integer pixel size inside each FontInfo. A font size whose
 * asynchronous creation is still pending draws nothing.
 */
using System;
using SyraLin.Scene;
using SyraLin.Math;
using SyraLin.Display;
using SyraLin.UI;
using SyraLin.Control;
using SyraLin.Math.Base;

namespace SyraLin.Draw.UI
{
    public class TextNode : UINode, IDrawable
    {
        /// <summary>
        /// Unlike ImageNode, the caller chooses the scene. The base gets false, so the update runs
        /// here once this constructor's fields are set.
        /// </summary>
        public TextNode(Scene scene, UISystem system, INodeLink link = null, bool finalConstructor = true)
            : base(scene, system, link, false)
        {
            if (finalConstructor) UpdatePositionAndVolume();
        }

        // properties           -------------------------------------------------------------------

        public bool Localize
        {
            set
            {
                m_bLocalize = value;
                // This is marked dirty even when the value is unchanged, so the next Draw
                // translates the current text again.
                m_bTextDirty = true;
            }
        }

        public string Text
        {
            internal get
            {
                return m_Text;
            }
            set
            {
                if (m_Text == value) return;

                m_Text = value;
                // Marking dirty lets the next Draw run the translate function on the new text when
                // Localize is on.
                m_bTextDirty = true;
            }
        }

        public string Font
        {
            internal get
            {
                return m_Font;
            }
            set
            {
                if (m_Font == value) return;

                m_Font = value;
                // Dropping the FontInfo makes the next FontInfo read look it up again under the
                // new name.
                m_FontInfo = null;
            }
        }

        public float MaxTextHeight
        {
            set
            {
                if (m_MaxTextHeight == value) return;

                m_MaxTextHeight = value;
            }
        }

        public float MinTextHeight
        {
            internal get
            {
                return m_MinTextHeight;
            }
            set
            {
                if (m_MinTextHeight == value) return;

                m_MinTextHeight = value;
            }
        }

        public int OutlineWidth
        {
            set
            {
                m_OutlineWidth = value;
                // Outline and spacing are part of the font effect, so the cached FontInfo is
                // dropped.
                m_FontInfo = null;
            }
        }

        public float Spacing
        {
            set
            {
                if (m_fSpacing == value) return;
                
                m_fSpacing = value;
                m_FontInfo = null;
            }
        }

        public uint TextColor
        {
            internal get
            {
                return m_TextColor;
            }
            set
            {
                m_TextColor = value;
            }
        }

        public uint OutlineColor
        {
            internal get
            {
                return m_OutlineColor;
            }
            set
            {
                m_OutlineColor = value;
            }
        }

        internal UISystem.FontInfo FontInfo 
        {
            get
            {
                if (m_FontInfo == null)
                {
                    // UISystem caches FontInfo by name only. A later request for the same name
                    // returns the first entry, with the outline and spacing it was created with.
                    m_FontInfo = m_System.GetFont(m_Font, m_OutlineWidth, m_fSpacing);
                }
                return m_FontInfo;
            }
        }

        public string Backplate
        {
            set
            {
                if (m_Backplate == value) return;

                m_Backplate = value;
                m_BackplateBrush = null;
            }
        }

        public Vector2 BackplateSize
        {
            internal get
            {
                return m_BackplateSize;
            }
            set
            {
                m_BackplateSize = value;
            }
        }

        public Vector2 BackplateOffset
        {
            internal get
            {
                return m_BackplateOffset;
            }
            set
            {
                m_BackplateOffset = value;
            }
        }

        // helpers              -------------------------------------------------------------------

        internal IBrush GetBackBrush()
        {
            if (m_BackplateBrush != null) return m_BackplateBrush;

            // A null or empty name yields null and is not cached, so each submit checks it again.
            if (string.IsNullOrEmpty(m_Backplate)) return null;

            m_BackplateBrush = m_System.GetBrush(m_Backplate);
            return m_BackplateBrush;
        }

        protected override void CollectNodeDrawables(NodeList list, int contextId)
        {
            list.AddDrawable(this, this, contextId, m_SortOrder);
        }

        void IDrawable.Draw(uint renderPassKey, IDeviceContext deviceContext, IInstanceData[] instanceData, SyraLin.Math.CoordinateSystem position)
        {
            // A node built without a system cannot queue itself, so it draws nothing.
            if (m_System == null)
            {
                return;
            }
            if (m_bTextDirty)
            {
                // The translated string goes through the Text setter, which replaces the stored
                // text. Clearing the flag afterwards means translation runs once per change of
                // Text or Localize, not once per frame.
                if (m_bLocalize && m_System.TranslateFunc != null) Text = m_System.TranslateFunc(Text);
                m_bTextDirty = false;
            }

            // Queued here and drawn when UISystem's Draw runs SubmitNode.
            m_System.AddNode(this);
        }
        internal override void SubmitNode(ref Matrix worldToClip, ref Vector2 viewSize, ref Vector2 viewSizeHalf)
        {
            string text = Text;
            // Empty text draws nothing, not even the backplate.
            if (string.IsNullOrEmpty(text)) return;

            Vector4 clipCoordinate = Vector4.Transform(new Vector4(WorldCoordinates.Base, 1.0f), worldToClip);
            // This is the same projection as ImageNode. An NDC point maps to a top-left pixel, for
            // example (0.5, 0.5) in an 800x600 view gives (600, 150).
            clipCoordinate /= System.Math.Abs(clipCoordinate.W);

            Vector2 pixelCoordinate = clipCoordinate.XY / 2.0f;
            pixelCoordinate *= viewSize;
            pixelCoordinate += viewSizeHalf;

            float fontHeight = MinTextHeight;
            if (fontHeight < MinTextHeight) return;

            // The size is truncated to a whole number, for example 10.7 becomes 10. This integer
            // is the key into the per-size font cache.
            int fontSize = (int)fontHeight;

            float x = (float)System.Math.Round(pixelCoordinate.X);
            float y = (float)System.Math.Round(pixelCoordinate.Y);

            // get font
            UISystem.FontInfo fontInfo = FontInfo;

            Font font = null;
            if (!fontInfo.m_Fonts.TryGetValue(fontSize, out font))
            {
                // A null placeholder is stored before the request, so later submits find the key
                // and skip creating the same size again. They draw nothing until the callback
                // replaces the null.
                fontInfo.m_Fonts.Add(fontSize, null);

                UIRender renderer = m_System.Renderer;
                renderer.CreateFont(false, Font, (float)fontSize, fontInfo.m_FontEffect,
                    delegate(IFont uiFont)
                    {
                        // If the renderer calls back synchronously, the local also receives the
                        // font and the text draws this frame. Otherwise it draws on a later
                        // submit, once the dictionary holds the font.
                        fontInfo.m_Fonts[fontSize] = (Font)uiFont;
                        font = (Font)uiFont;
                    });
            }

            // This covers a pending or failed font creation, where the cache still holds null.
            if (font == null) return;

            UIRender r = m_System.Renderer;

            IBrush backBrush = GetBackBrush();
            if (backBrush != null && backBrush.IsReady)
            {

                Vector2 backplateOffset = BackplateOffset;
                Vector2 backplateSize = BackplateSize;

                float bx = backplateOffset.X;
                float by = backplateOffset.Y;
                r.ConvertPointToPixel(ref bx, ref by);

                float bsx = backplateSize.X;
                float bsy = backplateSize.Y;
                r.ConvertPointToPixel(ref bsx, ref bsy);

                // The backplate rectangle is centred on the projected pixel plus the converted
                // BackplateOffset, and drawn before the text so it sits behind it.
                r.DrawRectangle(backBrush, Matrix.Identity, Vector4.One, Vector4.Zero, bx + x - bsx / 2.0f, by + y - bsy / 2.0f, bsx, bsy, false, false);
            }

            // The text is centred horizontally on x. Its top sits half a font height above y, so
            // the line is centred vertically on the projected point.
            r.DrawText(font, text, TextColor, OutlineColor, Matrix.Identity, x, y - font.Height / 2.0f, UIRender.TextAlign.Center);
        }

        BoundingBox IDrawable.BoundingBox
        {
            get { return BoundingBox.Empty; }
        }


        // variables              -------------------------------------------------------------------
        
        protected float m_MaxTextHeight = 10.0f;
        /// <summary>
        /// The minimum height alone sets the font size used in SubmitNode.
        /// </summary>
        protected float m_MinTextHeight = 10.0f;

        protected int m_OutlineWidth = 1;

        protected uint m_TextColor = 0xffffffff;
        protected uint m_OutlineColor = 0xff000000;

        protected string m_Text;
        protected string m_Font;
        protected float m_fSpacing;
        /// <summary>
        /// This stays null until first read through FontInfo, and is cleared whenever font, outline
        /// width or spacing change.
        /// </summary>
        private UISystem.FontInfo m_FontInfo;

        protected string m_Backplate;
        protected IBrush m_BackplateBrush;
        protected Vector2 m_BackplateSize;
        protected Vector2 m_BackplateOffset;

        protected bool m_bLocalize;
        /// <summary>
        /// Set by Text and Localize changes, and cleared by Draw after the translation step.
        /// </summary>
        protected bool m_bTextDirty;
    }

    /// <summary>
    /// Has the same setters and drawing as TextNode, but is drawn immediately during its own Draw
    /// call instead of being batched with other UI nodes.
    /// </summary>
    public class TextNodeUnbatched : TextNode, IDrawable
    {
        [SyraLin.Base.MergerCustomReset]
        internal static void VersionChangeReset()
        {
            // The setter factory is left null until VersionChangeRestart or VersionChangeInit
            // builds a new one for this type.
            s_TextNodeUnbatchedSetterFactory = null;
        }

        internal static void VersionChangeRestart()
        {
            s_TextNodeUnbatchedSetterFactory = new ControlSetterFactory(typeof(TextNodeUnbatched));
        }

        internal static void VersionChangeInit()
        {
            s_TextNodeUnbatchedSetterFactory = new ControlSetterFactory(typeof(TextNodeUnbatched));
        }

        public TextNodeUnbatched(Scene scene, UISystem system, INodeLink link = null, bool finalConstructor = true)
            : base(scene, system, link)
        {
            // Here the base is called with its default of true, so TextNode's constructor runs the
            // update too. This line runs it once more when finalConstructor is true.
            if (finalConstructor) UpdatePositionAndVolume();
        }

        // helpers -------------------------------------------------------------------------------------------

        void IDrawable.Draw(uint renderPassKey, IDeviceContext deviceContext, IInstanceData[] instanceData, SyraLin.Math.CoordinateSystem position)
        {
            if (m_System == null)
            {
                return;
            }

            if (m_bTextDirty)
            {
                if (m_bLocalize && m_System.TranslateFunc != null) Text = m_System.TranslateFunc(Text);
                m_bTextDirty = false;
            }

            // DrawNode reads the view data from this call's instanceData and wraps only this node
            // in a renderer Begin/End. The system's queued list is left untouched.
            m_System.DrawNode(this, instanceData);
        }

        public override object GetSetDelegate(uint tag)
        {
            var method = base.GetSetDelegate(tag);
            // Setters known to the base type win. Only tags it does not resolve go to this type's
            // factory.
            if (method != null) return method;

            return s_TextNodeUnbatchedSetterFactory.GetSetter(tag, this);
        }
        private static ControlSetterFactory s_TextNodeUnbatchedSetterFactory = new ControlSetterFactory(typeof(TextNodeUnbatched));
    }
}
