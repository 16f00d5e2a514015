/*
 * Turns BBcode markup into a list of substrings, one per font, whose fonts load asynchronously,
 * and then feeds those substrings into a text layouter. GetFontStrings parses the markup and
 * starts a new FontString at each font open or close tag. It calls onComplete once parsing has
 * finished and every counted font load has reported back. Each font load goes through the static
 * CreateFont, which tries the font and then its fallbacks in order until the draw context returns
 * one. CreateTextLayouter walks the states of every substring in order and adds text, line breaks
 * and images using that substring's loaded font. The color and outline stacks it keeps carry over
 * from one substring to the next.
 */
using System;
using System.Collections.Generic;
using Magma.NUI.Layout;
using SyraLin.Math;
using Magma.NUI.Theme;
using Newtonsoft.Json;
using System.Drawing;

namespace Magma.NUI
{
    /// <summary>
    /// Renders to <see cref="IDrawContext"/>
    /// </summary>
    public class TextRenderer
    {
        /// <summary>
        /// Represents a String of a single <see cref="IFont"/> type
        /// </summary>
        public class FontString
        {
            /// <summary>
            /// Theme font for this substring; assigning it through the Font property starts loading
            /// DrawFont.
            /// </summary>
            private Font m_Font;

            /// <summary>
            /// A list of the states of the string
            /// </summary>
            public List<BBcode.State> States { get { return m_lStates; } }
            private List<BBcode.State> m_lStates = new List<BBcode.State>();

            /// <summary>
            /// Run once the load attempt for this substring's font has ended, whether DrawFont
            /// received a font or null.
            /// </summary>
            private Action m_OnReady;

            public FontString(Action _onReady)
            {
                m_OnReady = _onReady;
            }

            public Font Font
            {
                get { return m_Font; }
                // Assigning null starts no load and never calls m_OnReady, so the caller must not
                // wait for a callback in that case.
                set
                {
                    m_Font = value;

                    if (Font != null)
                    {
                        // The load may finish later on a callback. DrawFont stays null until then,
                        // and stays null if every candidate failed.
                        CreateFont(Font, (drawFont) =>
                        {
                            DrawFont = drawFont;
                            if(m_OnReady != null) m_OnReady();
                        });
                    }
                }
            }

            /// <summary>
            /// CreateTextLayouter skips any substring whose DrawFont is null, dropping its text,
            /// images and color tags.
            /// </summary>
            public IFont DrawFont { get; private set; }
        }

        /// <summary>
        /// Creates the <see cref="IFont"/> of a <see cref="Font"/> object
        /// and its Fallbacks onComplete.
        /// </summary>
        public static void CreateFont(Font _font, Action<IFont> onComplete)
        {
            // Candidate order is the font itself first, then each fallback in the order listed.
            var fonts = new List<FontBase>() { _font };
            fonts.AddRange(_font.Fallbacks);

            // The same enumerator is passed through every recursive and callback step, so a failed
            // attempt resumes at the next candidate rather than starting over.
            CreateFont(fonts.GetEnumerator(), onComplete);
        }

        /// <summary>
        /// Creates the <see cref="IFont"/> of the first ready font that loads,
        /// trying the next one on failure, and passes it (or null) onComplete.
        /// </summary>
        private static void CreateFont(IEnumerator<FontBase> fontEnumerator, Action<IFont> onComplete)
        {
            if (fontEnumerator.MoveNext())
            {
                FontBase font = fontEnumerator.Current;
                // A candidate that is not ready is skipped without asking the draw context.
                if (!font.IsReady)
                {
                    CreateFont(fontEnumerator, onComplete);
                    return;
                }
                
                // System fonts use their path as given; all other fonts get the font storage
                // prefix in front of their path.
                string path = font.SystemFont ? font.Path : NuiManager.Instance.FontStorageManagerPrefix + font.Path;

                // create font effect based on point to pixel conversion with virtual scaling
                float pointToPixelFactor = Layouter.GetPointToPixelFactor(NuiManager.Instance.HorizontalDPI) * NuiManager.Instance.PointScaleFactor;

                // Worked example: with a point-to-pixel factor of 1.5 at the horizontal DPI and a
                // PointScaleFactor of 2, an outline of 1 becomes 3 and a spacing of 0.5 becomes
                // 1.5. The font size passed below is scaled by PointScaleFactor only.
                FontEffect effect = new FontEffect()
                {
                    Outline = font.Effect.Outline * pointToPixelFactor,
                    Spacing = font.Effect.Spacing * pointToPixelFactor
                };

                // A null result means this candidate failed, so the recursion moves on to the next
                // candidate through the shared enumerator.
                NuiManager.Instance.DrawContext.CreateFont(font.SystemFont, path, font.Size * NuiManager.Instance.PointScaleFactor, effect, (f) =>
                {
                    // if font is loaded, return else try to load fallback
                    if(f != null)
                    {
                        onComplete(f);
                    }
                    else CreateFont(fontEnumerator, onComplete);
                });
            }
            else
            {
                // Every candidate has been tried or skipped, so the caller receives null;
                // FontString still calls its ready callback in this case.
                onComplete(null);
            }
        }

        /// <summary>
        /// Defaults for text outside any tag: the base font, and the bottom entries of the color
        /// and outline stacks.
        /// </summary>
        private Font m_Font;
        private Color m_Color;
        private Color m_OutlineColor;

        public TextRenderer(Font _font, Color _color, Color _outlineColor)
        {
            m_Font = _font;
            m_Color = _color;
            m_OutlineColor = _outlineColor;
        }

        /// <summary>
        /// Retrieves the <see cref="FontString"/>'s from the given Parameter
        /// onComplete.
        /// </summary>
        /// <param name="_sBBCode">The String to parse</param>
        public void GetFontStrings(string _sBBCode, Action<List<FontString>> onComplete)
        {
	
			var list = new List<FontString>();
            var fontStack = new Stack<Font>();
            var lockObject = new object();
            // Counts pending loads. It rises by one for each counted FontString font and falls by
            // one in each load callback, plus once more at the end of parsing, so it reaches -1
            // only when all are done. Example with two counted loads: the count goes to 2, both
            // callbacks bring it to 0, and the end-of-parse call brings it to -1, which fires
            // onComplete.
            int fontStringCount = 0;
            bool bFinished = false;
            FontString fontString = null;

            Action onFontLoaded = null;
            onFontLoaded = () =>
            {
                lock (lockObject)
                {
                    fontStringCount--;

                    // all fonts are loaded and graph traversal finished
                    if (fontStringCount < 0 && bFinished && onComplete != null)
                    {
                        onComplete(list);
                        // If a load callback completes the set after parsing has ended, the
                        // end-of-parse call below finds null here and does not call onComplete a
                        // second time.
                        onFontLoaded = null;
                    }
                }
            };

            // The Font setter runs inside this lock. A load that completes synchronously calls
            // onFontLoaded on the same thread, which can take the lock again because Monitor locks
            // are reentrant. An early dip below zero fires nothing while bFinished is still false.
            lock(lockObject)
            {
                fontString = new FontString(onFontLoaded);
                fontString.Font = this.m_Font;
                fontStringCount ++;
            }

            // Font tags split the text into substrings; every other state is attached to the
            // substring that is open at that point.
            var states = BBcode.Parse(_sBBCode);
            foreach (var state in states)
            {
                if (state is BBcode.FontBeginState)
                {
                    string fontKey = (state as BBcode.FontBeginState).FontKey;
                    // An unknown key gives null and a missing-reference report. That substring
                    // then gets no DrawFont and its content is dropped later.
                    Font font = ThemeManager.Instance.GetFontByName(fontKey);

                    // Closing existing font string and creating new sub-string
                    list.Add(fontString);
                    // The substring being closed was added just above, even if it holds no states.
                    lock (lockObject)
                    {
                        fontString = new FontString(onFontLoaded);
                        fontString.Font = font;
                        if (font != null) fontStringCount++;
                    }
                        // A null font is pushed too, so that the matching end tag pops it.
                        fontStack.Push(font);
                }
                else if (state is BBcode.FontEndState)
                {
                    // only valid if at least one font is on stack, 
                    // else ignore
                    if (fontStack.Count > 0)
                    {
                        // close old font and push new one to stack if available
                        fontStack.Pop();

                        // use the previous font on the stack or use the default
                        // if no one is available
                        Font font = fontStack.Count == 0 ? this.m_Font : fontStack.Peek();
                        
                        // Closing existing font string and creating new sub-string
                        list.Add(fontString);
                        // After the pop, the enclosing font, or the base font when the stack is
                        // empty, starts a fresh substring. Example: [font=A][font=B]x[/font]y
                        // yields base (empty), A (empty), B holding x, and A holding y.
                        lock (lockObject)
                        {
                            fontString = new FontString(onFontLoaded);
                            fontString.Font = font;
                            if (font != null) fontStringCount++;
                        }
                    }
                }
                else
                {
                    // add state to current font face
                    fontString.States.Add(state);
                }
            }

            // Appends the substring that is still open after the last state.
            if (!list.Contains(fontString))
                list.Add(fontString);

            // Marks parsing as done; the call below then supplies the extra decrement that lets
            // the count reach -1.
            bFinished = true;
            lock (lockObject)
            {
                if (onFontLoaded != null) onFontLoaded();
            }
        }

        public ITextLayouter CreateTextLayouter(IDrawContext _context, List<FontString> _lFontStrings, float _lineSpacing, float _imageHeight, int _maxLines)
        {
            // The layouter comes from the _context argument and receives the spacing, image height
            // and line limit unchanged.
            ITextLayouter textLayouter = _context.CreateTextLayouter();
            textLayouter.LineSpacing = _lineSpacing;
            textLayouter.ImageHeight = _imageHeight;
            textLayouter.MaxLines = _maxLines;

            IFont lastFont = null;

            // The stacks live across all substrings, so a color opened under one font still
            // applies to text under later fonts until its end tag.
            Stack<Vector4> lColors = new Stack<Vector4>(),
                lOutlineColors = new Stack<Vector4>();

            Stack<string> linkStack = new Stack<string>();

            // These base entries are never popped because of the Count > 1 checks, so Peek always
            // has a value and extra end tags are ignored.
            lColors.Push(GetVectorFromColor(m_Color));
            lOutlineColors.Push(GetVectorFromColor(m_OutlineColor));

            foreach (var fs in _lFontStrings)
            {
                lastFont = fs.DrawFont;

                // A substring without a loaded font is skipped entirely, including any color tags
                // inside it.
                if(lastFont != null)
                {
                    foreach (var state in fs.States)
                    {
                        if (state is BBcode.ColorBeginState)
                        {
                            string colorKey = (state as BBcode.ColorBeginState).ColorKey;
                            // GetColorByName returns opaque white for an unknown key.
                            lColors.Push(GetVectorFromColor(ThemeManager.Instance.GetColorByName(colorKey)));
                        }
                        else if (state is BBcode.ColorEndState)
                        {
                            if (lColors.Count > 1) lColors.Pop();
                        }
                        else if (state is BBcode.OutlineColorBeginState)
                        {
                            string colorKey = (state as BBcode.OutlineColorBeginState).ColorKey;
                            lOutlineColors.Push(GetVectorFromColor(ThemeManager.Instance.GetColorByName(colorKey)));
                        }
                        else if (state is BBcode.OutlineColorEndState)
                        {
                            if (lOutlineColors.Count > 1) lOutlineColors.Pop();
                        }
                        else if (state is BBcode.HyperlinkBeginState)
                        {
                            string name = (state as BBcode.HyperlinkBeginState).Name;
                            linkStack.Push(name);
                        }
                        else if (state is BBcode.HyperlinkEndState)
                        {
                            if (linkStack.Count > 1) linkStack.Pop();
                        }
                        else if (state is BBcode.TextState)
                        {
                            // Each text run takes the topmost color and outline color at that
                            // point.
                            textLayouter.AddText(
                                lastFont,
                                (state as BBcode.TextState).Text,
                                lColors.Peek(),
                                lOutlineColors.Peek()
                                );
                        }
                        else if (state is BBcode.LineBreakState)
                        {
                            textLayouter.AddNewLine();
                        }
                        else if (state is BBcode.ImageState)
                        {
                            // GetTexturePath returns null when no theme has the key, and the image
                            // is then left out.
                            string texturePath = ThemeManager.Instance.GetTexturePath((state as BBcode.ImageState).TextureKey);
                            if (texturePath != null)
                            {
                                // strips the extension from the file name of the path
                                string sFilename = texturePath;
                                // Trace for "Themes/Base/icons/star.png": last is 17, sFilename
                                // becomes "/star.png", first is 5, and Substring(0, 22) gives
                                // "Themes/Base/icons/star". The path is cut at the first dot of
                                // the file name, so "a.b.png" becomes "a".
                                int last = sFilename.LastIndexOf('/');

                                if (last >= 0)
                                {
                                    sFilename = sFilename.Substring(last);
                                }
                                else last = 0;

                                int first = sFilename.IndexOf('.');
                                if (first >= 0)
                                    texturePath = texturePath.Substring(0, last + first);
                                // The storage prefix is added after the extension has been
                                // removed.
                                texturePath = NuiManager.Instance.FontStorageManagerPrefix + texturePath;
                                
                                // The brush comes from NuiManager's draw context, not from
                                // _context.
                                IBrush imageBrush = NuiManager.Instance.DrawContext.CreateImageBrush(texturePath);

                                textLayouter.AddImage(imageBrush);
                            }
                        }
                    }
                }                
            }

            return textLayouter;
        }

        public static Vector4 GetVectorFromColor(Color _color)
        {
            // Maps each 0-255 channel to 0-1: 255 gives 1.0, 128 gives about 0.502, and 0 gives 0.
            return new Vector4(_color.R / 255.0f, _color.G / 255.0f, _color.B / 255.0f, _color.A / 255.0f);
        }
    }
}
