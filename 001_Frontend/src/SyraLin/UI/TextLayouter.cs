/*
 * Lays out styled text runs, inline images and explicit line breaks into per-texture glyph buffers
 * for drawing. Callers add content with AddText, AddImage and AddNewLine, then call Finish, which
 * appends end sentinels and sizes the images; Layout relies on those sentinels. AddText turns each
 * string into glyphs and keeps m_Text index-aligned with m_Glyphs, so layout can test characters
 * for spaces. Layout makes two passes: the first wraps words, breaks lines and truncates with an
 * ellipsis when height or MaxLines runs out; the second shifts every placed glyph and image for
 * horizontal and vertical alignment.
 */
using System;
using System.Collections.Generic;
using System.Text;
using OpenTK.Graphics.ES20;
using SyraLin.Display;
using SyraLin.Math;

namespace SyraLin.UI
{
	using Magma.NUI;

/// <summary>
/// Content accumulates across calls and can be laid out many times; each Layout call builds fresh
/// output buffers from the same glyph list.
/// </summary>
public class TextLayouter : Magma.NUI.ITextLayouter
{
	/// <summary>
	/// A style run that starts at glyph index StartIndex in m_Glyphs and lasts until the next
	/// entry's StartIndex.
	/// </summary>
	struct StyleInfo
	{
		public int StartIndex;
        public uint Color1;
        public uint Color2;
        public Font Font;
        /// <summary>
        /// Ellipsis glyph from this run's font, or null when the font yields none; null makes a
        /// clipped last line stop without an ellipsis.
        /// </summary>
        public Font.GlyphInfo GlypthEllipse;
        
		public StyleInfo(int startIndex, uint color1, uint color2, Font font, Font.GlyphInfo glypthEllipse)
		{
			StartIndex = startIndex;
            Color1 = color1;
            Color2 = color2;
            Font = font;
            GlypthEllipse = glypthEllipse;
			
		}
	}

	struct BrushInfo
	{
		public int StartIndex;
		public Brush UIBrush;
		
		public BrushInfo(int startIndex, Brush brush)
		{
			StartIndex = startIndex;
			UIBrush = brush;
		}
	}
	
	/// <summary>
	/// Write cursor into one texture's glyph buffer. Because this is a class, an Offset advanced
	/// through a dictionary lookup stays advanced for that texture's next glyph. Slot is its index
	/// in the block array, used for the final trim.
	/// </summary>
	class LayoutInfo
	{
		public int Slot;
		public int Offset;
		
		public LayoutedText.LayoutedGlyph[] m_Buffer;
		
		public LayoutInfo(int slot, LayoutedText.LayoutedGlyph[] buffer)
		{
			this.Slot = slot;
			this.m_Buffer = buffer;
		}
	}
	
	/// <summary>
	/// Per-glyph record that phase one keeps for phase two. iImageIndex is -1 for a text glyph and
	/// the image number plus one for an image. It stays 0 for a glyph that was never placed, such
	/// as a space dropped at a wrap, and phase two then leaves that glyph alone.
	/// </summary>
	struct LayoutGlyphInfo
	{
		public int iLine;
		public int iSpace;
		public int iImageIndex;
		
		public LayoutedText.LayoutedGlyph[] m_Buffer;
		public int Offset;
	}
	
	/// <summary>
	/// Per-line record holding the widest x reached, the number of counted spaces, and whether the
	/// line ended at an explicit newline or at the end of the text, which turns justification off
	/// for it.
	/// </summary>
	struct LayoutLineInfo
	{
		public float maxX;
		public int iSpaces;
		public bool bParagraphEnd;
	}


	private UIRender m_Render;

	/// <summary>
	/// One entry per drawn character or image, in order; its indices are the positions used by
	/// m_Style, m_Newlines, m_Images and m_Text.
	/// </summary>
	private List<Font.GlyphInfo> m_Glyphs = new List<Font.GlyphInfo>();
	private List<StyleInfo> m_Style = new List<StyleInfo>();
	private List<BrushInfo> m_Images = new List<BrushInfo>();
	/// <summary>
	/// Glyph indices before which a line break is forced; duplicate indices give empty lines.
	/// </summary>
	private List<int> m_Newlines = new List<int>();
	
	/// <summary>
	/// Glyph count per atlas texture, used to size each texture's output buffer. It also counts
	/// each run's ellipsis glyph, so a buffer can hold a substituted ellipsis; buffers are trimmed
	/// after layout.
	/// </summary>
	private Dictionary<ITexture, int> m_GlyphsPerTexture = new Dictionary<ITexture, int>();
	
	private bool m_bIsFinished = false;
	
	private float m_fLineSpacing = 1.0f;
	private float m_fImageHeight = 0.667f;
	/// <summary>
	/// Tallest font height passed to AddText so far; m_fLineHeight is that value times LineSpacing,
	/// rounded. Example: fonts of 18 and 24 with spacing 1.2 give 24 and round(28.8) = 29.
	/// </summary>
	private float m_fLineHeightOriginal;
	private float m_fLineHeight;
	/// <summary>
	/// Zero means no line limit.
	/// </summary>
	private int m_iMaxLines = 0;
	
	/// <summary>
	/// Kept at one char per m_Glyphs entry so layout can index it to detect spaces.
	/// </summary>
	private StringBuilder m_Text = new StringBuilder(string.Empty);

    #region constructors

	public TextLayouter(UIRender render)
	{
		this.m_Render = render;
	}
	
	#endregion

	#region Public functions
	
    /// <summary>
    /// Converts text to code points, asks the renderer to merge them into the font atlas, then
    /// resolves each one to a glyph, creating and caching missing glyphs on the font. Characters
    /// that yield no glyph are dropped from both lists. A style entry with the colours, font and
    /// ellipsis glyph is appended, starting at the first glyph this call added. If the call added
    /// no glyphs, that entry shares its start with the next run, and the later entry wins in
    /// Layout.
    /// </summary>
    public void AddText(IFont font, string text,
        SyraLin.Math.Vector4 color1, SyraLin.Math.Vector4 color2)
	{
        Font uiFont = (Font)font;
        
        if (text == null)
        {
            throw new Exception("text is null!");
        }
        if (uiFont == null)
        {
            throw new Exception("uiFont is null!");
        }
        if (m_Render == null)
        {
            throw new Exception("m_Render is null!");
        }
        if (this == null)
        {
            throw new Exception("this is null!");
        }

        // Extend the alpha
        color2.W = color1.W;
        // After this, color1 carries zero alpha and color2 carries color1's original alpha;
        // color2's own alpha is dropped.
        color1.W = 0.0f;

		uint uiColor1 = m_Render.ConvertColor(color1);
        uint uiColor2 = m_Render.ConvertColor(color2);

        // Line height only grows, so a smaller font added later does not shrink it. LineSpacing is
        // read here, so changing it after the last AddText has no effect.
        m_fLineHeightOriginal = System.Math.Max(m_fLineHeightOriginal, uiFont.Height);
        m_fLineHeight = (float)System.Math.Round(m_fLineHeightOriginal * LineSpacing);

		Font.GlyphInfo glyphEllipse = null;
		
		int iGlyphStart = m_Glyphs.Count;
		
		m_Text.Append(text);
		
		// Create a array with Unicode Values
		uint[] aUnicode = new uint[text.Length + 1];
		// One slot per UTF-16 char plus one for the ellipsis, so a surrogate pair leaves trailing
		// slots unfilled; iUnicode counts the filled entries. Example: "ab" fills a, b, U+2026 and
		// iUnicode ends at 3.
		int iUnicode = 0;
		for (int i = 0; i <= text.Length; i++)
		{
			uint uiUnicode;
			
			// the ellipse 
			if (i == text.Length)
			{
				// U+2026 is appended so the ellipsis is merged and resolved with the same font as
				// the text.
				uiUnicode = 0x2026;
			}		
			else if (Char.IsSurrogate(text[i]))
			{
				// build the unicode character
				uiUnicode = (uint)Char.ConvertToUtf32(text[i], text[i + 1]);
				// Skips the low surrogate that was combined into this code point.
				i++;
			}
			else
			{
				uiUnicode = text[i];
			}
			
			aUnicode[iUnicode++] = uiUnicode;
		}

		// merge atlas with font
        m_Render.MergeUnicode(uiFont, aUnicode, iUnicode);

		// reduce to lenght
		iUnicode--;
		
		// iUnicode now indexes the ellipsis entry, so the inclusive bound visits it last. Removals
		// below use m_Glyphs.Count as the m_Text position because each char kept so far matches
		// one glyph.
		for (int i = 0; i <= iUnicode; i++)
		{
			uint unicode = aUnicode[i];
			
            // UInt32.MaxValue entries are skipped before the glyph lookup, so they add nothing to
            // m_Glyphs or m_GlyphsPerTexture, and their char leaves m_Text.
            if (unicode != UInt32.MaxValue)
			{
				// "fancy shit" chars 
				if (unicode >= 0xFE00 && unicode <= 0xFE0F) {
					// Variation selectors
					m_Text.Remove(m_Glyphs.Count, 1);
					continue;
				}
				if (unicode >= 0xE0100 && unicode <= 0xE01EF) {
					// Variation selectors suppliment
					m_Text.Remove(m_Glyphs.Count, 2);
					continue;
				}

				Font.GlyphInfo glyphInfo = uiFont.GetGlyph(unicode);

				if (glyphInfo == null)
				{
					// Glyphs missing from the font are created by the renderer and cached on the
					// font, so later calls find them.
					glyphInfo = m_Render.CreateGlyph(uiFont, unicode);
							
					if (glyphInfo != null)
					{
                        uiFont.AddGlyph(unicode, glyphInfo);
					}
				}				
			
				if (glyphInfo != null)
				{
					// ellipse glyph is seperated!
					if (i == iUnicode)
					{
						glyphEllipse = glyphInfo;
					}
					else
					{
						// Example: for "a", U+1F600, "b", m_Text holds a, high, low, b. After the
						// emoji's glyph is added the count is 2, so index 2, the low surrogate, is
						// removed.
						m_Glyphs.Add(glyphInfo);
						// A character outside the basic plane keeps one of its two chars in m_Text.
						if (unicode > 0xFFFF)
							m_Text.Remove(m_Glyphs.Count, 1);
					}
	
					int count;
					
					// The ellipsis is counted too, once per run, so its texture's buffer has a
					// slot if layout substitutes it.
					if (! m_GlyphsPerTexture.TryGetValue(glyphInfo.m_Texture, out count))
					{
						m_GlyphsPerTexture.Add(glyphInfo.m_Texture, 1);
					}
					else
					{
						m_GlyphsPerTexture[glyphInfo.m_Texture] = count + 1;						
					}
					
				} else { 
					// skip unknown chars
					if (i < iUnicode) { 
						// m_Text must stay index-aligned with m_Glyphs, which layout relies on
						// when testing m_Text[iIndex] for spaces. A character with no glyph is
						// removed (both chars of one outside the basic plane) at the position it
						// would have taken, m_Glyphs.Count. The ellipsis was never counted, so it
						// is not removed.
						m_Text.Remove(m_Glyphs.Count, unicode > 0xFFFF ? 2 : 1);
					}
				}	
			}	
			else
			{
				// the zero-width joiner
				m_Text.Remove(m_Glyphs.Count, 1);
			}
		}
		
		m_Style.Add(new StyleInfo(iGlyphStart, uiColor1, uiColor2, uiFont, glyphEllipse));
	}
	
	/// <summary>
	/// Records the current glyph count, so the break falls before the next glyph added. A break
	/// recorded after the last glyph is never reached by layout and adds no height.
	/// </summary>
	public void AddNewLine()
	{
		m_Newlines.Add(m_Glyphs.Count);
	}
	
	/// <summary>
	/// Appends a placeholder glyph and an 'x' in m_Text to keep indices aligned; Finish fills in
	/// the size. The image is not counted in m_GlyphsPerTexture because layout writes it to the
	/// brush buffer instead.
	/// </summary>
	public void AddImage(IBrush brush)
	{
        Brush uiBrush = (Brush)brush;
        
        m_Images.Add(new BrushInfo(m_Glyphs.Count, uiBrush));

		m_Text.Append('x');
		
        m_Glyphs.Add(new Font.GlyphInfo());
	}
	
	/// <summary>
	/// Layout relies on this call. It appends the Int32.MaxValue sentinels that end the scans over
	/// m_Style, m_Newlines and m_Images, and sizes each image once the final line height is known.
	/// </summary>
	public void Finish()
	{
		m_Style.Add(new StyleInfo(Int32.MaxValue, 0, 0, null, null));
		
		m_Newlines.Add(Int32.MaxValue);
		
		// fit all images inside the font-size height with same ratio
		
		for (int i = 0; i < m_Images.Count; i++)
		{
			BrushInfo brushInfo = m_Images[i];
		
			// GlyphInfo is a reference type (it is compared with null), so changing this local
			// changes the placeholder held in m_Glyphs.
			Font.GlyphInfo glyph = m_Glyphs[brushInfo.StartIndex];
            
            // An image taller than the line is scaled to ImageHeight of the line height, keeping
            // its aspect. Example: with line height 20 and ImageHeight 0.667, a 64x32 brush
            // becomes round(13.34) = 13 high and round(64*13/32) = 26 wide, while a 16x16 brush
            // keeps its size.
            if (brushInfo.UIBrush.Height > m_fLineHeightOriginal)
            {
                glyph.height = (float)System.Math.Round(m_fLineHeightOriginal*ImageHeight);
                glyph.width = (float)System.Math.Round(brushInfo.UIBrush.Width * glyph.height / brushInfo.UIBrush.Height);
            }
            else
            {
                glyph.height = brushInfo.UIBrush.Height;
                glyph.width = brushInfo.UIBrush.Width;
            }

			// The advance equals the width, so images sit flush with the neighbouring glyphs.
			glyph.hAdvance = glyph.width;
		}		

		// The null brush of this sentinel is skipped by IsReady.
		m_Images.Add(new BrushInfo(int.MaxValue, null));

		IsFinished = true;
	}

	
	/// <summary>
	/// Returns null while any image brush is not ready. With _bMeasureOnly no buffers are built,
	/// and the result carries only the measured width and height. Otherwise each text glyph is
	/// written to its texture's buffer and each image to the brush buffer, and then all of them are
	/// aligned inside _boundingRect.
	/// </summary>
	public ILayoutedText Layout(SyraLin.Math.BoundingRect _boundingRect,
        Magma.NUI.ETextAlignment _eHorizontalAlignment, float _fVerticalAlignment, bool _bMeasureOnly)
	{	
        // A global switch selects the older implementation.
        if (Frontend.Version.UseOldVersion)
        {
            return TheOldLayout(_boundingRect, _eHorizontalAlignment, _fVerticalAlignment, _bMeasureOnly);
        }   
        
        if (! this.IsReady)
		{
			return null;
		}
			
		// --
		// Phase 1 - calculate positions
		// --
		LayoutedText.LayoutBlock[] aBuffer = null;
		LayoutedText.LayoutBlockBrush[] aBrushBuffer = null;
		Dictionary<ITexture, LayoutInfo> dicTextureToBuffer = null;
		LayoutGlyphInfo[] aGlyphInfo = null;
		List<LayoutLineInfo> lstLineInfo = null;
		
		// create buffer for each texture
		int iOffset = 0;
		
		// round boundings
		float fWidth = (float)System.Math.Round(_boundingRect.Width);
		float fHeight = (float)System.Math.Round(_boundingRect.Height);
		
		// Half a pixel of slack keeps rounding noise from forcing a wrap. Example: a width of
		// 100.4 rounds to 100, so advances may total up to 100.5.
		float fWidthLimit = fWidth + 0.5f;
		float fHeightLimit = fHeight + 0.5f;
		
		if (! _bMeasureOnly)
		{
			aBuffer = new LayoutedText.LayoutBlock[m_GlyphsPerTexture.Count];
			aBrushBuffer = new LayoutedText.LayoutBlockBrush[m_Images.Count];
			dicTextureToBuffer = new Dictionary<ITexture, LayoutInfo>();
			aGlyphInfo = new LayoutGlyphInfo[m_Glyphs.Count];
			lstLineInfo = new List<LayoutLineInfo>();
			
			// create a array with the buffers of each texture
			foreach (KeyValuePair<ITexture, int> pair in m_GlyphsPerTexture)
			{
				LayoutedText.LayoutedGlyph[] glyphBuffer = new LayoutedText.LayoutedGlyph[pair.Value];
				
				aBuffer[iOffset] = new LayoutedText.LayoutBlock(pair.Key, glyphBuffer);
				
				dicTextureToBuffer.Add(pair.Key, new LayoutInfo(iOffset, glyphBuffer));
				
				iOffset++;
			}
		}
		
		float currentXPos = 0.0f;
		// Y positions are the bottom of each line, so the first line starts one line height down.
		float currentYPos = m_fLineHeight;
		float maxX = 0.0f;
		float maxXPos = 0.0f;
		
		uint color1 = UInt32.MaxValue;
		uint color2 = UInt32.MaxValue;
		Font.GlyphInfo glyphInfo;
		int iStyle;
		
		
		Font.GlyphInfo glyphEllipse = null;
		bool bEndLine;

		int iNewline;
		int iSpaces;
		int iImage;
		
		int iIndex;
		int iLine;
		
		// Glyphs still to place before a planned break. A value of -1 means no break is planned, a
		// positive value lets that many more glyphs pass with no width check, and 0 forces a wrap
		// at the next glyph in the normal branch.
		int iCurrentNewline = -1;
		
		iLine = 1;
		iNewline = 0;
		iStyle = 0;
		iSpaces = 0;
		iImage = 0;

		for (iIndex = 0; iIndex < m_Glyphs.Count; iIndex++)
		{
			// set style
			while (m_Style[iStyle].StartIndex == iIndex)
			{
				color1 = m_Style[iStyle].Color1;
				color2 = m_Style[iStyle].Color2;
				glyphEllipse = m_Style[iStyle].GlypthEllipse;
				iStyle++;
			}

			bEndLine = false;
		
			// check for a new line
			for (; m_Newlines[iNewline] == iIndex; iNewline++)
			{
				// If another line would not fit, or MaxLines is reached, the whole layout stops
				// here instead of breaking. Example: with height 50 and line height 20, the second
				// line reaches Y 40, and 40 + 20 > 50.5 stops a third line.
				if (currentYPos + m_fLineHeight > fHeightLimit || MaxLines > 0 && iLine >= MaxLines)
				{
					bEndLine = true;
					break;
				}

				if (lstLineInfo != null)
				{
					// Each line record is added before iLine increases, so the lstLineInfo index
					// matches the iLine - 1 stored per glyph.
					lstLineInfo.Add(new LayoutLineInfo() { iSpaces = iSpaces, maxX = maxXPos, bParagraphEnd = true  });	
				}
				
				currentXPos = 0;
				maxXPos = 0;
				iSpaces = 0;
				
				currentYPos += m_fLineHeight;
				
				
				iLine++;

				iCurrentNewline = -1;	
			}
			
			if (bEndLine)
			{
				break;
			}
			
			glyphInfo = m_Glyphs[iIndex];			

			// text has limit = '...' None image
			if (iCurrentNewline > 0)
			{
				// characters fee
				iCurrentNewline--;
			}
			else if (currentYPos + m_fLineHeight > fHeightLimit || MaxLines > 0 && iLine >= MaxLines)
			{
				// end of buffer
				if (glyphEllipse == null)
				{
					// On the last line with no ellipsis glyph, text stops at the first glyph that
					// would overflow, and the reported width is at least the box width.
					if (currentXPos + glyphInfo.hAdvance > fWidthLimit)
					{
						maxX = System.Math.Max(maxX, fWidth);
						break;
					}
				} else {
					// no limit
					if (currentXPos + glyphInfo.hAdvance + glyphEllipse.hAdvance > fWidthLimit)
					{
						// draw the next chars to get the length until the rest left place for a '...'
						float _x = currentXPos + glyphInfo.hAdvance;

						// On the last line, when this glyph plus the ellipsis would overflow, the
						// rest of the line up to the next break or the end is measured. If it
						// overflows, this glyph is replaced by the ellipsis and layout ends after
						// it; otherwise iCurrentNewline lets the remaining glyphs through
						// unchecked.
						int iTryCharacters = 1;				
						for (; iIndex + iTryCharacters < m_Glyphs.Count; iTryCharacters++)
						{		
							// ? a glyph can be a newline, write it out!!!
							if (m_Newlines[iNewline] == iIndex + iTryCharacters)
							{
								break;
							}
			
							_x += m_Glyphs[iIndex + iTryCharacters].hAdvance;
			
							// it's to long declare the end 
							if (_x > fWidthLimit)
							{
								break;
							}
						}

						// ellipse fits
						if (_x > fWidthLimit)
						{
							maxX = System.Math.Max(maxX, fWidth);
							
							bEndLine = true;
							
							// The ellipsis takes this glyph's place and the run's colours;
							// bEndLine ends the loop once it is written.
							glyphInfo = glyphEllipse;

						} else {					
							// -1 characters can be printed
							iCurrentNewline = iTryCharacters - 1;
						}
					}
				}
			} else {
				// default handling
				// line ends

				// check for a überlauf, except space character
			
					// check if the it's the last character
					
					if (currentXPos + glyphInfo.hAdvance > fWidthLimit || iCurrentNewline == 0)
					{	
						// save the informations about this line
						if (lstLineInfo != null)
						{
							// This wrap comes either from overflow or from reaching the break
							// planned by the look-ahead.
							lstLineInfo.Add(new LayoutLineInfo() { iSpaces = iSpaces, maxX = maxXPos, bParagraphEnd = false });	
						}
						
						currentXPos = 0;
						maxXPos = 0;
						iSpaces = 0;
				
						currentYPos += m_fLineHeight;
					
						iLine++;			
						
						
						maxX = System.Math.Max(maxX, fWidth);

							iCurrentNewline = -1;	
						
						// A space at a wrap is skipped before it is counted or placed, so it adds
						// no width and no justification gap.
						if (m_Text[iIndex] == ' ')
						{
							// a space at the line break is not drawn
							continue;
						}
					}
					else if (m_Text[iIndex] == ' ' && iIndex != m_Glyphs.Count - 1)
				{
						// check words without a space character
						float _x = currentXPos + glyphInfo.hAdvance;
					
						// HACK HACK HACK
						int iTryCharacters = 1;				
						// At a space, the following glyphs are measured until the line would
						// overflow. iCurrentNewline ends as the count that makes the break land on
						// the last later space reached; a newline or the text end marks everything
						// as fitting. Example: limit 100.5, advance 10, "aaaa bbbb cccc". At the
						// space at x 40, the next space is found at 100 and overflow at 110, so
						// iCurrentNewline is 4, bbbb is placed, and the line breaks at the second
						// space with width 90.
						for (; iIndex + iTryCharacters < m_Glyphs.Count; iTryCharacters++)
						{		
							// ? a glyph can be a newline, write it out!!!
							if (m_Newlines[iNewline] == iIndex + iTryCharacters)
							{
								iCurrentNewline = iTryCharacters;
								break;
							}
							
							// it's a space
							if (m_Text[iIndex + iTryCharacters] == ' ')
							{									
								iCurrentNewline = iTryCharacters - 1;
							}
							
							_x += m_Glyphs[iIndex + iTryCharacters].hAdvance;
			
							// it's to long declare the end of the word
							if (_x > fWidthLimit)
							{
								break;
							}
							
							if (iIndex + iTryCharacters == m_Glyphs.Count - 1)
							{
								iCurrentNewline = iTryCharacters;
								// Print And Stop
							}
						}

						// couldn't find a space before a "busted word"
						// wrap it
						if (iCurrentNewline < 0)
						{
							// save the informations about this line
							if (lstLineInfo != null)
							{
								// No later space fits, so the next word starts a new line and this
								// space is dropped.
								lstLineInfo.Add(new LayoutLineInfo() { iSpaces = iSpaces, maxX = maxXPos, bParagraphEnd = false });	
							}
						
							currentXPos = 0;
							maxXPos = 0;
							iSpaces = 0;
				
							currentYPos += m_fLineHeight;
					
							iLine++;			
						
						
							maxX = System.Math.Max(maxX, fWidth);
							
							iCurrentNewline = -1;		
							
							// the space at the line break is not drawn
							continue;

						}
				}
			}

			if (! _bMeasureOnly)
			{
					// An image's y is its top, so its bottom sits on the line's bottom.
					if (m_Images[iImage].StartIndex == iIndex)
					{	
						aBrushBuffer[iImage].m_X = currentXPos;
						aBrushBuffer[iImage].m_Y = currentYPos-glyphInfo.height;
					
						aBrushBuffer[iImage].m_Width = glyphInfo.width;
						aBrushBuffer[iImage].m_Height = glyphInfo.height;
						aBrushBuffer[iImage].m_Brush = m_Images[iImage].UIBrush;
					
						iImage++;
						
						aGlyphInfo[iIndex].iLine = iLine - 1;
						// iImage was incremented first, so this index is one-based and 0 can mean
						// "not placed".
						aGlyphInfo[iIndex].iImageIndex = iImage;
						aGlyphInfo[iIndex].iSpace = iSpaces;						
					}
					else
					{			
						// cound spaces
						if (m_Text[iIndex] == ' ')
						{
							// Spaces are counted before storing, so each glyph records the spaces
							// up to and including itself; phase two shifts it by that many
							// justification gaps.
							iSpaces++;
						}

						// get the texture
						LayoutInfo info = dicTextureToBuffer[glyphInfo.m_Texture];

						// The texture's write cursor; advancing Offset on this class instance
						// persists in the dictionary.
						int iGlyph = info.Offset;

						aGlyphInfo[iIndex].iLine = iLine - 1;
						aGlyphInfo[iIndex].iImageIndex = -1;
						aGlyphInfo[iIndex].iSpace = iSpaces;
	
						aGlyphInfo[iIndex].m_Buffer = info.m_Buffer;
						aGlyphInfo[iIndex].Offset = iGlyph;
					
						// write a glyph
						info.m_Buffer[iGlyph].X = currentXPos;
						// X and Y are relative to the box until phase two adds its origin and
						// alignment offsets.
						info.m_Buffer[iGlyph].Y = currentYPos;
						info.m_Buffer[iGlyph].Color1 = color1;
						info.m_Buffer[iGlyph].Color2 = color2;
						info.m_Buffer[iGlyph].GylphInfo = glyphInfo;
					
						info.Offset++;
					}
			}
			
			currentXPos += glyphInfo.hAdvance;
			
			// maxX is the overall measured width; maxXPos is the width of the current line alone.
			maxX = System.Math.Max(maxX, currentXPos);
			maxXPos = System.Math.Max(maxXPos, currentXPos);
			
			if (bEndLine)
			{
				// end this loop
				iIndex++;
				// iIndex is advanced first so that phase two, which walks the indices below
				// iIndex, includes the ellipsis.
				break;
			}
		}
		
		// --
		// Phase 2 - align the lines
		// --
		
		// align all chars
		if (! _bMeasureOnly)
		{
			// The final line is recorded as a paragraph end, so it is never justified.
			lstLineInfo.Add(new LayoutLineInfo() { iSpaces = iSpaces, maxX = maxXPos, bParagraphEnd = true });
				
			// The vertical offset shares out the free height by _fVerticalAlignment. Example: a
			// box of height 100 at y 0, text height 40 and alignment 0.5 give 30.
			float _y = (float)System.Math.Round((_boundingRect.Height - currentYPos) * _fVerticalAlignment + _boundingRect.Min.Y);		
		
			for (int i = 0; i < iIndex; i++)
			{			
				float _x = _boundingRect.Min.X;
				// Center shifts a glyph by half the free width of its line, and Right shifts it by
				// all of it. A justified line with spaces that is not a paragraph end spreads its
				// free width over those spaces: a 200 box, a 170 line and 3 spaces give 10 per
				// gap. Other JustifyRight lines align right, and other JustifyLeft lines stay
				// left.
				float _justifyX = 0;
				
				if (_eHorizontalAlignment == Magma.NUI.ETextAlignment.Center)
				{
					_x += (_boundingRect.Width - lstLineInfo[aGlyphInfo[i].iLine].maxX) * 0.5f;
				}
                else if ((_eHorizontalAlignment == Magma.NUI.ETextAlignment.JustifyLeft ||
                    _eHorizontalAlignment == Magma.NUI.ETextAlignment.JustifyRight) &&
                    lstLineInfo[aGlyphInfo[i].iLine].iSpaces > 0 && ! lstLineInfo[aGlyphInfo[i].iLine].bParagraphEnd)
				{
					// when its not the paragraph end
					_justifyX = (_boundingRect.Width - lstLineInfo[aGlyphInfo[i].iLine].maxX) / lstLineInfo[aGlyphInfo[i].iLine].iSpaces;
				} 
                else if (_eHorizontalAlignment == Magma.NUI.ETextAlignment.Right || 
                    _eHorizontalAlignment == Magma.NUI.ETextAlignment.JustifyRight)
				{
					_x += _boundingRect.Width - lstLineInfo[aGlyphInfo[i].iLine].maxX;
				}
				
				_x = (float)System.Math.Round(_x + _justifyX * aGlyphInfo[i].iSpace);
			
				// Entries with iImageIndex 0 were never placed and are skipped.
				if (aGlyphInfo[i].iImageIndex < 0)
				{
					aGlyphInfo[i].m_Buffer[aGlyphInfo[i].Offset].X += _x;
					aGlyphInfo[i].m_Buffer[aGlyphInfo[i].Offset].Y += _y;
				}
				else if (aGlyphInfo[i].iImageIndex > 0)
				{
					aBrushBuffer[aGlyphInfo[i].iImageIndex - 1].m_X += _x;
					aBrushBuffer[aGlyphInfo[i].iImageIndex - 1].m_Y += _y;
				}
			}
			
			// cut the buffers to the used length
			foreach (LayoutInfo info in dicTextureToBuffer.Values)
			{
				// Buffers were sized for every glyph of a texture plus the ellipses; this trims
				// each one to the glyphs actually written, which is fewer when text was clipped or
				// wrapped spaces were dropped.
				if (info.m_Buffer.Length != info.Offset)
				{
                    Array.Resize(ref aBuffer[info.Slot].m_Buffer, info.Offset);
				}	
			}
		}
		
		// In measure-only mode both arrays are null, and the size is maxX by the bottom of the
		// last line.
		LayoutedText layoutedText = new LayoutedText(aBuffer, aBrushBuffer, maxX, currentYPos);

		return layoutedText;
	}

	/// <summary>
	/// Layout selects this method under Frontend.Version.UseOldVersion, and it is also public. It
	/// follows the same two phases, look-ahead wrapping, ellipsis handling and alignment scheme as
	/// Layout.
	/// </summary>
	public ILayoutedText TheOldLayout(SyraLin.Math.BoundingRect _boundingRect,
        Magma.NUI.ETextAlignment _eHorizontalAlignment, float _fVerticalAlignment, bool _bMeasureOnly)
	{
		if (! this.IsReady)
		{
			return null;
		}

		// --
		// Phase 1 - calculate positions
		// --
		LayoutedText.LayoutBlock[] aBuffer = null;
		LayoutedText.LayoutBlockBrush[] aBrushBuffer = null;
		Dictionary<ITexture, LayoutInfo> dicTextureToBuffer = null;
		LayoutGlyphInfo[] aGlyphInfo = null;
		List<LayoutLineInfo> lstLineInfo = null;

		int iOffset = 0;

		float fWidth = (float)System.Math.Round(_boundingRect.Width);
		float fHeight = (float)System.Math.Round(_boundingRect.Height);

		float fWidthLimit = fWidth + 0.5f;
		float fHeightLimit = fHeight + 0.5f;

		if (! _bMeasureOnly)
		{
			aBuffer = new LayoutedText.LayoutBlock[m_GlyphsPerTexture.Count];
			aBrushBuffer = new LayoutedText.LayoutBlockBrush[m_Images.Count];
			dicTextureToBuffer = new Dictionary<ITexture, LayoutInfo>();
			aGlyphInfo = new LayoutGlyphInfo[m_Glyphs.Count];
			lstLineInfo = new List<LayoutLineInfo>();

			foreach (KeyValuePair<ITexture, int> pair in m_GlyphsPerTexture)
			{
				LayoutedText.LayoutedGlyph[] glyphBuffer = new LayoutedText.LayoutedGlyph[pair.Value];

				aBuffer[iOffset] = new LayoutedText.LayoutBlock(pair.Key, glyphBuffer);

				dicTextureToBuffer.Add(pair.Key, new LayoutInfo(iOffset, glyphBuffer));

				iOffset++;
			}
		}

		float currentXPos = 0.0f;
		float currentYPos = m_fLineHeight;
		float maxX = 0.0f;
		float maxXPos = 0.0f;

		uint color1 = UInt32.MaxValue;
		uint color2 = UInt32.MaxValue;
		Font.GlyphInfo glyphEllipse = null;
		Font.GlyphInfo glyphInfo;
		bool bEndLine;

		int iStyle = 0;
		int iNewline = 0;
		int iImage = 0;
		int iSpaces = 0;
		int iCurrentNewline = -1;
		int iLine = 1;
		int iIndex;

		for (iIndex = 0; iIndex < m_Glyphs.Count; iIndex++)
		{
			// set style
			while (m_Style[iStyle].StartIndex == iIndex)
			{
				color1 = m_Style[iStyle].Color1;
				color2 = m_Style[iStyle].Color2;
				glyphEllipse = m_Style[iStyle].GlypthEllipse;
				iStyle++;
			}

			bEndLine = false;

			// check for a new line
			for (; m_Newlines[iNewline] == iIndex; iNewline++)
			{
				if (currentYPos + m_fLineHeight > fHeightLimit || MaxLines > 0 && iLine >= MaxLines)
				{
					bEndLine = true;
					break;
				}

				if (lstLineInfo != null)
				{
					lstLineInfo.Add(new LayoutLineInfo() { iSpaces = iSpaces, maxX = maxXPos, bParagraphEnd = true });
				}

				currentXPos = 0;
				maxXPos = 0;
				iSpaces = 0;

				currentYPos += m_fLineHeight;

				iLine++;

				iCurrentNewline = -1;
			}

			if (bEndLine)
			{
				break;
			}

			glyphInfo = m_Glyphs[iIndex];

			if (iCurrentNewline > 0)
			{
				iCurrentNewline--;
			}
			else if (currentYPos + m_fLineHeight > fHeightLimit || MaxLines > 0 && iLine >= MaxLines)
			{
				// last line
				if (glyphEllipse == null)
				{
					if (currentXPos + glyphInfo.hAdvance > fWidthLimit)
					{
						maxX = System.Math.Max(maxX, fWidth);
						break;
					}
				}
				else if (currentXPos + glyphInfo.hAdvance + glyphEllipse.hAdvance > fWidthLimit)
				{
					// measure the rest of the line to see if a '...' is needed
					float _x = currentXPos + glyphInfo.hAdvance;

					int iTryCharacters = 1;
					for (; iIndex + iTryCharacters < m_Glyphs.Count; iTryCharacters++)
					{
						if (m_Newlines[iNewline] == iIndex + iTryCharacters)
						{
							break;
						}

						_x += m_Glyphs[iIndex + iTryCharacters].hAdvance;

						if (_x > fWidthLimit)
						{
							break;
						}
					}

					if (_x > fWidthLimit)
					{
						maxX = System.Math.Max(maxX, fWidth);

						bEndLine = true;

						glyphInfo = glyphEllipse;
					}
					else
					{
						iCurrentNewline = iTryCharacters - 1;
					}
				}
			}
			else
			{
				if (currentXPos + glyphInfo.hAdvance > fWidthLimit || iCurrentNewline == 0)
				{
					// save the informations about this line
					if (lstLineInfo != null)
					{
						lstLineInfo.Add(new LayoutLineInfo() { iSpaces = iSpaces, maxX = maxXPos, bParagraphEnd = false });
					}

					currentXPos = 0;
					maxXPos = 0;
					iSpaces = 0;

					currentYPos += m_fLineHeight;

					iLine++;

					maxX = System.Math.Max(maxX, fWidth);

					iCurrentNewline = -1;

					if (m_Text[iIndex] == ' ')
					{
						// a space at the line break is not drawn
						continue;
					}
				}
				else if (m_Text[iIndex] == ' ' && iIndex != m_Glyphs.Count - 1)
				{
					// check words without a space character
					float _x = currentXPos + glyphInfo.hAdvance;

					int iTryCharacters = 1;
					for (; iIndex + iTryCharacters < m_Glyphs.Count; iTryCharacters++)
					{
						if (m_Newlines[iNewline] == iIndex + iTryCharacters)
						{
							iCurrentNewline = iTryCharacters;
							break;
						}

						if (m_Text[iIndex + iTryCharacters] == ' ')
						{
							iCurrentNewline = iTryCharacters - 1;
						}

						_x += m_Glyphs[iIndex + iTryCharacters].hAdvance;

						if (_x > fWidthLimit)
						{
							break;
						}

						if (iIndex + iTryCharacters == m_Glyphs.Count - 1)
						{
							iCurrentNewline = iTryCharacters;
						}
					}

					// couldn't find a space before a "busted word"
					if (iCurrentNewline < 0)
					{
						if (lstLineInfo != null)
						{
							lstLineInfo.Add(new LayoutLineInfo() { iSpaces = iSpaces, maxX = maxXPos, bParagraphEnd = false });
						}

						currentXPos = 0;

						currentYPos += m_fLineHeight;

						iLine++;

						maxX = System.Math.Max(maxX, fWidth);

						iCurrentNewline = -1;

						continue;
					}
				}
			}

			if (! _bMeasureOnly)
			{
				if (m_Images[iImage].StartIndex == iIndex)
				{
					aBrushBuffer[iImage].m_X = currentXPos;
					aBrushBuffer[iImage].m_Y = currentYPos - glyphInfo.height;
					aBrushBuffer[iImage].m_Width = glyphInfo.width;
					aBrushBuffer[iImage].m_Height = glyphInfo.height;
					aBrushBuffer[iImage].m_Brush = m_Images[iImage].UIBrush;

					iImage++;

					aGlyphInfo[iIndex].iLine = iLine - 1;
					aGlyphInfo[iIndex].iImageIndex = iImage;
					aGlyphInfo[iIndex].iSpace = iSpaces;
				}
				else
				{
					if (m_Text[iIndex] == ' ')
					{
						iSpaces++;
					}

					LayoutInfo info = dicTextureToBuffer[glyphInfo.m_Texture];

					int iGlyph = info.Offset;

					aGlyphInfo[iIndex].iLine = iLine - 1;
					aGlyphInfo[iIndex].iImageIndex = -1;
					aGlyphInfo[iIndex].iSpace = iSpaces;

					aGlyphInfo[iIndex].m_Buffer = info.m_Buffer;
					aGlyphInfo[iIndex].Offset = iGlyph;

					info.m_Buffer[iGlyph].X = currentXPos;
					info.m_Buffer[iGlyph].Y = currentYPos;
					info.m_Buffer[iGlyph].Color1 = color1;
					info.m_Buffer[iGlyph].Color2 = color2;
					info.m_Buffer[iGlyph].GylphInfo = glyphInfo;

					info.Offset++;
				}
			}

			currentXPos += glyphInfo.hAdvance;

			maxX = System.Math.Max(maxX, currentXPos);
			maxXPos = System.Math.Max(maxXPos, currentXPos);

			if (bEndLine)
			{
				iIndex++;
				break;
			}
		}

		// --
		// Phase 2 - align the lines
		// --
		if (! _bMeasureOnly)
		{
			lstLineInfo.Add(new LayoutLineInfo() { iSpaces = iSpaces, maxX = maxXPos, bParagraphEnd = true });

			float _y = (float)System.Math.Round((_boundingRect.Height - currentYPos) * _fVerticalAlignment + _boundingRect.Min.Y);

			for (int i = 0; i < iIndex; i++)
			{
				float _x = _boundingRect.Min.X;
				float _justifyX = 0;

				if (_eHorizontalAlignment == Magma.NUI.ETextAlignment.Center)
				{
					_x += (_boundingRect.Width - lstLineInfo[aGlyphInfo[i].iLine].maxX) * 0.5f;
				}
				else if ((_eHorizontalAlignment == Magma.NUI.ETextAlignment.JustifyLeft ||
					_eHorizontalAlignment == Magma.NUI.ETextAlignment.JustifyRight) &&
					lstLineInfo[aGlyphInfo[i].iLine].iSpaces > 0 && ! lstLineInfo[aGlyphInfo[i].iLine].bParagraphEnd)
				{
					_justifyX = (_boundingRect.Width - lstLineInfo[aGlyphInfo[i].iLine].maxX) / lstLineInfo[aGlyphInfo[i].iLine].iSpaces;
				}
				else if (_eHorizontalAlignment == Magma.NUI.ETextAlignment.Right ||
					_eHorizontalAlignment == Magma.NUI.ETextAlignment.JustifyRight)
				{
					_x += _boundingRect.Width - lstLineInfo[aGlyphInfo[i].iLine].maxX;
				}

				_x = (float)System.Math.Round(_x + _justifyX * aGlyphInfo[i].iSpace);

				if (aGlyphInfo[i].iImageIndex < 0)
				{
					aGlyphInfo[i].m_Buffer[aGlyphInfo[i].Offset].X += _x;
					aGlyphInfo[i].m_Buffer[aGlyphInfo[i].Offset].Y += _y;
				}
				else if (aGlyphInfo[i].iImageIndex > 0)
				{
					aBrushBuffer[aGlyphInfo[i].iImageIndex - 1].m_X += _x;
					aBrushBuffer[aGlyphInfo[i].iImageIndex - 1].m_Y += _y;
				}
			}

			foreach (LayoutInfo info in dicTextureToBuffer.Values)
			{
				if (info.m_Buffer.Length != info.Offset)
				{
					Array.Resize(ref aBuffer[info.Slot].m_Buffer, info.Offset);
				}
			}
		}

		return new LayoutedText(aBuffer, aBrushBuffer, maxX, currentYPos);
	}
	#endregion
	
	#region Public properties
	
	/// <summary>
	/// True only when every image brush reports ready; the null sentinel brush is skipped, and with
	/// no images the result is true.
	/// </summary>
	public bool IsReady
	{
		get
		{
			foreach (BrushInfo info in m_Images)
			{
				if (info.UIBrush != null && ! info.UIBrush.IsReady)
				{
					return false;
				}
			}
		
			return true;
		}
	}
	
	/// <summary>
	/// Set by Finish; Layout does not read it.
	/// </summary>
	public bool IsFinished
	{
		get
		{
			return this.m_bIsFinished;
		}
		set
		{
			m_bIsFinished = value;
		}			
	}
	
	/// <summary>
	/// AddText reads this when computing m_fLineHeight, so set it before adding text.
	/// </summary>
	public float LineSpacing
	{
		get
		{
			return m_fLineSpacing;	
		}
		set
		{
			m_fLineSpacing = value;
		}
	}
	
	/// <summary>
	/// Fraction of the line height that Finish uses for images taller than the line.
	/// </summary>
	public float ImageHeight 
	{
		get
		{
			return m_fImageHeight;
		}
		set
		{
			m_fImageHeight = value;
		}
	}

	/// <summary>
	/// Maximum number of lines; 0 or less disables the limit, since layout tests MaxLines &gt; 0.
	/// </summary>
	public int MaxLines
	{
		get
		{
			return m_iMaxLines;
		}
		set
		{
			m_iMaxLines = value;	
		}
	}	
	
	#endregion

    // implement moer specific interfaces

    void Magma.NUI.ITextLayouter.AddText(Magma.NUI.IFont font, string text, SyraLin.Math.Vector4 color1, SyraLin.Math.Vector4 color2)
    {
        // The explicit interface members forward to the public methods after casting their
        // arguments.
        AddText((IFont)font, text, color1, color2);
    }

    void Magma.NUI.ITextLayouter.AddImage(Magma.NUI.IBrush brush)
    {
        AddImage((IBrush)brush);
    }

    Magma.NUI.ILayoutedText Magma.NUI.ITextLayouter.Layout(SyraLin.Math.BoundingRect _rect, Magma.NUI.ETextAlignment _eHorizontalAlignment, float _fVerticalAlignment, bool _bMeasureOnly)
    { 
        return (Magma.NUI.ILayoutedText)Layout(_rect, _eHorizontalAlignment, _fVerticalAlignment, _bMeasureOnly);
    }
}
}
