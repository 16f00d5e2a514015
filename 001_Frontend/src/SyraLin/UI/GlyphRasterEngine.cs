/*
 * Loads font faces through SharpFont (FreeType) and rasterizes glyphs from them into
 * 4-byte-per-pixel buffers. Fonts come in asynchronously by path, or synchronously from
 * system/fonts, and go into a path-keyed face cache where a null value marks a load still in
 * flight. Callbacks that wait on such a load queue in m_FontUsers. Glyph work runs in two steps:
 * RasterGlyph or RasterGlyphOutlined first measures a glyph into a Font.GlyphInfo and returns a
 * RawGlyphData, and the byte-buffer RasterGlyph overload later renders that data into pixels.
 * GetFontFace maps each Font to a face with its own size object, and uses any loaded face until
 * the requested one arrives.
 */
using SyraLin.Application;
using SyraLin.Display;
using SyraLin.Storage;
using SharpFont;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace SyraLin.UI
{
    class GlyphRasterEngine
    {
        Library m_Lib;

        /// <summary>
        /// Per-Font cache of the face and FreeType size object chosen by GetFontFace. Entries made
        /// while the font's own face was still loading are marked as fallback and rebuilt later.
        /// </summary>
        Dictionary<Font, FaceEntry> m_FontFaces = new Dictionary<Font, FaceEntry>();

        /// <summary>
        /// Faces keyed by load path, or by "sys:" plus the name for system fonts. A key with a null
        /// value means the data was requested and has not arrived yet. This dictionary is also the
        /// lock object that guards m_FontUsers.
        /// </summary>
        Dictionary<string, Face> m_FontCache = new Dictionary<string, Face>();

        /// <summary>
        /// Counters read by GetLoadProgress. They are only ever incremented, always through
        /// Interlocked.
        /// </summary>
        int m_FontsRequsted = 0;
        int m_FontsLoaded = 0;
        /// <summary>
        /// Dots per inch used for every point-to-pixel conversion. Both stay 0 until SetResolution
        /// is called, so sizes computed before that come out as zero.
        /// </summary>
        uint m_VDPI = 0;
        uint m_HDPI = 0;

        /// <summary>
        /// Callbacks from LoadFont calls that arrived while their path was still loading, combined
        /// into one multicast delegate per path.
        /// </summary>
        Dictionary<string, Action<bool>> m_FontUsers = new Dictionary<string, Action<bool>>();

        public GlyphRasterEngine(SyraLin.Display.IDevice device)
        {
            m_Lib = new Library();
        }

        public void Dispose() { ClearFontCache(); }

        /// <summary>
        /// Size objects are disposed before faces because each FTSize was created from one of the
        /// cached faces. Null faces are skipped because they only mark pending loads, and clearing
        /// drops those markers too.
        /// </summary>
        public void ClearFontCache()
        {
            foreach (var faceEntry in m_FontFaces.Values)
                faceEntry.m_Size.Dispose();

            m_FontFaces.Clear();

            foreach (var face in m_FontCache.Values)
            {
                if (face != null)
                    face.Dispose();
            }

            m_FontCache.Clear();
        }

        public void SetResolution(uint vdpi, uint hdpi)
        {
            m_VDPI = vdpi;
            m_HDPI = hdpi;
        }

        /// <summary>
        /// Converts points to pixels at 72 points per inch: with a DPI of 96, 12 becomes 12 / 72 *
        /// 96 = 16.
        /// </summary>
        internal void ConvertPointToPixel(ref float x, ref float y)
        {
            x = x / 72 * m_VDPI;
            y = y / 72 * m_HDPI;
        }

        /// <summary>
        /// Loads a font file by path and reports success through onComplete, which runs before this
        /// method returns when the face is already cached. If the path is still loading, only the
        /// callback is queued in m_FontUsers. Otherwise a null placeholder is stored and the file
        /// is requested from Manager.
        /// </summary>
        public void LoadFont(string path, Action<bool> onComplete)
        {
            lock (m_FontCache)
            {
                if (m_FontCache.ContainsKey(path))
                {
                    if (m_FontCache[path] == null)
                    {
                        // Chains this callback onto the ones already waiting for the same path, so
                        // one finished load notifies them all.
                        if (m_FontUsers.ContainsKey(path))
                        {
                            var users = m_FontUsers;
                            var fullPath = path;
                            users[fullPath] = users[fullPath] + onComplete;
                        }
                        else
                            m_FontUsers.Add(path, onComplete);
                    }
                    else if (onComplete != null)
                        onComplete(true);
                    return;
                }
            }

            // Counted before the request so that GetLoadProgress stays below 1 while this load is
            // outstanding.
            Interlocked.Increment(ref m_FontsRequsted);

            lock (m_FontCache)
            {
                // The null placeholder makes later calls for this path wait instead of requesting
                // the file again.
                m_FontCache.Add(path, null);
            }

            Manager.LoadData(path, (sourcePath, data) =>
            {
                // The face is built and the callbacks run on the application thread, not on the
                // thread that delivered the data.
                Application.Application.Current.ExecuteOnAppThread(() =>
                {
                    if (data != null)
                    {
                        Face font = new Face(m_Lib, data, 0);
                        lock (m_FontCache)
                        {
                            // Storing the face replaces the null placeholder, so later LoadFont
                            // calls for this path complete at once.
                            m_FontCache[path] = font;

                            if (m_FontUsers.ContainsKey(path) && m_FontUsers[path] != null)
                                m_FontUsers[path](true);

                            if (onComplete != null)
                                onComplete(true);
                        }
                    }
                    else
                    {
                        // On failure the placeholder is removed, so a later LoadFont retries the
                        // path. The waiting callbacks are taken out under the lock but invoked
                        // only after it is released.
                        Action<bool> users = null;
                        lock (m_FontCache)
                        {
                            m_FontCache.Remove(path);
                            if (m_FontUsers.TryGetValue(path, out users))
                                m_FontUsers.Remove(path);
                        }

                        if (users != null)
                            users(false);

                        if (onComplete != null)
                            onComplete(false);
                    }

                    // Counted on success and on failure alike, so progress reaches 1 even when
                    // some fonts fail.
                    Interlocked.Increment(ref m_FontsLoaded);
                }, false);
            });
        }

        /// <summary>
        /// Loads a font synchronously from the system/fonts folder under the key "sys:" plus name.
        /// A missing file, or a face that throws while being constructed, reports false. A key that
        /// is already cached reports true without touching the disk.
        /// </summary>
        public void LoadSystemFont(string name, Action<bool> onComplete)
        {
            var fullPath = "sys:" + name;

            if (m_FontCache.ContainsKey(fullPath))
            {
                if (onComplete != null)
                    onComplete(true);
                return;
            }
            var fontFolder = "system/fonts";
            var fontPath = Path.Combine(fontFolder, name);

            Interlocked.Increment(ref m_FontsRequsted);

            if (File.Exists(fontPath))
            {
                try
                {
                    Face font = new Face(m_Lib, fontPath, 0);
                    lock (m_FontCache)
                    {
                        m_FontCache.Add(fullPath, font);
                        if (onComplete != null)
                            onComplete(true);
                    }
                }
                catch (Exception)
                {
                    if (onComplete != null)
                        onComplete(false);
                }
            }
            else
                if (onComplete != null)
                onComplete(false);

            // Incremented on every path past the cache check, matching the request counter above.
            Interlocked.Increment(ref m_FontsLoaded);
        }

        /// <summary>
        /// Fraction of requested fonts that have finished, whether they loaded or failed: 3
        /// requested and 2 done gives 2 / 3 ≈ 0.67. With nothing requested it reports 1.
        /// </summary>
        public float GetLoadProgress()
        {
            return m_FontsRequsted > 0 ? m_FontsLoaded / 1.0f / m_FontsRequsted : 1;
        }

        /// <summary>
        /// Measures one character into glyph without producing pixels, and returns the data the
        /// byte-buffer overload needs to render it later. A character index of 0 means the face has
        /// no glyph for c. In that case it returns null, unless allowPlaceholder is set, when the
        /// glyph at index 0 is measured instead.
        /// </summary>
        public Font.RawGlyphData RasterGlyph(Font font, uint c, Font.GlyphInfo glyph, bool allowPlaceholder)
        {
            Face faceFont = GetFontFace(font);
            uint charIndex = faceFont.GetCharIndex(c);
            if (charIndex == 0 && !allowPlaceholder)
                return null;

            faceFont.LoadGlyph(charIndex, LoadFlags.Color, LoadTarget.Normal);

            GlyphMetrics metrics = faceFont.Glyph.Metrics;
            // FreeType metrics are 26.6 fixed point, so shifting right by 6 gives whole pixels:
            // 1280 becomes 20.
            glyph.width = metrics.Width >> 6;
            glyph.height = metrics.Height >> 6;
            glyph.hBearingX = metrics.HorizontalBearingX >> 6;
            // The bearing is negated before the shift, so a positive FreeType bearing is stored
            // here as a negative value.
            glyph.hBearingY = -metrics.HorizontalBearingY >> 6;
            glyph.hAdvance = metrics.HorizontalAdvance >> 6;
            glyph.m_MultiColor = (faceFont.FaceFlags & FaceFlags.Color) == FaceFlags.Color;
            //Ручные коррекции для мелких шрифтов. Возможно репаковкой шрифтов можно решить.
            if (glyph.width == 0 || glyph.height == 0)
            {
                glyph.width = 1;
                glyph.height = 1;
                // An empty glyph, such as a space, gets a 1x1 result with a null font. The
                // byte-buffer overload renders that as one transparent pixel.
                return new Font.RawGlyphData(1, 1, null, 0, 0, 0);
            }

            //Масштабируем нативный растр до требуемого размера
            if (faceFont.HasFixedSizes)
            {
                //Найдем размер ближайшего битового шрифта
                int fontPower = 0;
                // Counts how many halvings bring the strike height down near font.Height, using
                // the same loop the byte-buffer overload runs on bitmap rows. With a 136 px strike
                // and font.Height 20, the height goes 136 → 68 → 34 and stops because 17 is not
                // above 20, giving fontPower 2.
                int heightInt = (int)System.Math.Ceiling(glyph.height);
                while (heightInt / 2 > font.Height)
                {
                    fontPower++;
                    heightInt /= 2;
                }

                // The metrics are scaled by the ratio of requested to native height, 20 / 136 in
                // the example above. The returned size is the native size divided by 2^fontPower
                // and rounded up, so 136 / 4 = 34, which matches the bitmap the renderer produces
                // after downsampling.
                float baseToCurrentKoef = font.Height / glyph.height;
                glyph.hAdvance = (float)System.Math.Ceiling(glyph.hAdvance * baseToCurrentKoef);
                glyph.hBearingX = (float)System.Math.Floor(glyph.hBearingX * baseToCurrentKoef);
                glyph.hBearingY = (float)System.Math.Floor(glyph.hBearingY * baseToCurrentKoef);
                glyph.width = (float)System.Math.Floor(glyph.width * baseToCurrentKoef);
                glyph.height = (float)System.Math.Floor(glyph.height * baseToCurrentKoef);
                return new Font.RawGlyphData((int)System.Math.Ceiling((int)(metrics.Width >> 6) / 1.0f / (1 << fontPower)), 
                    (int)System.Math.Ceiling((int)(metrics.Height >> 6) / 1.0f / (1 << fontPower)), font, charIndex, 0, 0);
            }
            else
                return new Font.RawGlyphData((int)glyph.width, (int)glyph.height, font, charIndex, 0, 0);
        }

        public Font.RawGlyphData RasterEmojiGlyph(Font font, uint c, Font.GlyphInfo glyph, bool ignore)
        {
            // The ignore argument is passed on as allowPlaceholder.
            return RasterGlyph(font, c, glyph, ignore);
        }

        internal void MergeEmojis(uint[] unicode, int codeCount)
        {
            // Only the first codeCount entries are scanned; each one equal to 0x200D is replaced
            // in place by uint.MaxValue.
            for (int i = 0; i < codeCount; i++)
            {
                if (unicode[i] == 0x200D)
                    unicode[i] = uint.MaxValue;
            }
        }

        /// <summary>
        /// Measures a glyph for outlined rendering. The box grows by lineWidth on every side and
        /// the bearing moves up by lineWidth, so a 10x12 glyph with lineWidth 2 becomes 14x16. A
        /// missing character returns null whatever allowPlaceholder says, and the advance adds
        /// scale and rounds up.
        /// </summary>
        public Font.RawGlyphData RasterGlyphOutlined(Font font, uint c, int lineWidth, float scale, Font.GlyphInfo glyph, bool allowPlaceholder)
        {
            Face faceFont = GetFontFace(font);

            uint charIndex = faceFont.GetCharIndex(c);

            if (charIndex == 0)
                return null;

            faceFont.LoadGlyph(charIndex, LoadFlags.Default, LoadTarget.Normal);
            faceFont.Glyph.RenderGlyph(RenderMode.Normal);

            FTBitmap gBitmap = faceFont.Glyph.Bitmap;
            GlyphMetrics metrics = faceFont.Glyph.Metrics;
            glyph.width = (metrics.Width >> 6) + 2 * lineWidth;
            glyph.height = (metrics.Height >> 6) + 2 * lineWidth;
            glyph.hBearingX = metrics.HorizontalBearingX >> 6;
            glyph.hBearingY = (-metrics.HorizontalBearingY >> 6) - lineWidth;
            glyph.hAdvance = (float)System.Math.Ceiling(scale + (metrics.HorizontalAdvance >> 6));

            // A glyph whose padded size is not positive falls back to the same transparent 1x1
            // result as RasterGlyph.
            if (glyph.width > 0 && glyph.height > 0)
                return new Font.RawGlyphData((int)glyph.width, (int)glyph.height, font, charIndex, lineWidth, scale);
            else
            {
                glyph.width = 1;
                glyph.height = 1;
                return new Font.RawGlyphData((int)glyph.width, (int)glyph.height, null, 0, 0, 0);
            }
        }

        /// <summary>
        /// Renders a RawGlyphData into buffer at 4 bytes per pixel and reports the byte count in
        /// dataSize. buffer is passed by ref because it is enlarged when the native bitmap is
        /// bigger than the requested size. Outlined glyphs go through CopyOutlined and all others
        /// are copied directly; oversized bitmaps are then box-downsampled. Every path shown
        /// returns true.
        /// </summary>
        public unsafe bool RasterGlyph(Font.RawGlyphData glyphData, ref byte[] buffer, out int dataSize)
        {
            if (glyphData.Font == null)
            {
                // A null font marks an empty glyph, which is written as one fully transparent
                // pixel.
                buffer[0] = 0;
                buffer[1] = 0;
                buffer[2] = 0;
                buffer[3] = 0;
                dataSize = 4;
                return true;
            }

            Face faceFont = GetFontFace(glyphData.Font);

            // Color faces are loaded with LoadFlags.Color, so the rendered bitmap holds full color
            // pixels instead of coverage values.
            bool colored = (faceFont.FaceFlags & FaceFlags.Color) == FaceFlags.Color;
            if (colored)
                faceFont.LoadGlyph((uint)glyphData.GlyphIndex, LoadFlags.Color, LoadTarget.Normal);
            else
                faceFont.LoadGlyph((uint)glyphData.GlyphIndex, LoadFlags.Default, LoadTarget.Normal);
            
            faceFont.Glyph.RenderGlyph(RenderMode.Normal);

            FTBitmap gBitmap = faceFont.Glyph.Bitmap;
            byte* gBuffer = (byte*)gBitmap.Buffer;

            if (glyphData.LineWidth > 0)
            {
                CopyOutlined(glyphData.LineWidth, gBitmap, glyphData.Height, glyphData.Width, buffer);
                dataSize = glyphData.Height * glyphData.Width * 4;
            }
            else
            {
                bool halfScale = false;
                // A bitmap bigger than the requested box is copied at full size first and reduced
                // below. The buffer grows to hold that full-size copy.
                if (gBitmap.Width > glyphData.Width || gBitmap.Rows > glyphData.Height)
                {
                    int requiredSize = gBitmap.Width * gBitmap.Rows * 4;

                    if (requiredSize > buffer.Length)
                        Array.Resize(ref buffer, requiredSize);

                    halfScale = true;
                }
                if (colored)
                {
                    int bufferSize = gBitmap.Width * gBitmap.Rows * 4;
                    for (int i = 0; i < bufferSize; i += 4)
                    {
                        // FreeType color bitmaps are stored as BGRA, so the first and third bytes
                        // are swapped.
                        buffer[i] = gBuffer[i+2];
                        buffer[i + 1] = gBuffer[i + 1];
                        buffer[i + 2] = gBuffer[i];
                        buffer[i + 3] = gBuffer[i + 3];
                    }
                    dataSize = bufferSize;
                }
                else
                {
                    int bitmapSize = gBitmap.Width * gBitmap.Rows;
                    int buferIndex = 0;
                    for (int i = 0; i < bitmapSize; i++)
                    {
                        // Each grayscale coverage value becomes the fourth byte of a pixel whose
                        // first three bytes are 255, 0, 0.
                        buffer[buferIndex++] = 255;
                        buffer[buferIndex++] = 0;
                        buffer[buferIndex++] = 0;
                        buffer[buferIndex++] = gBuffer[i];
                    }
                    dataSize = bitmapSize * 4;
                }

                if (halfScale)
                {
                    int sampleCount = 0;

                    int rows = gBitmap.Rows;
                    // This is the same halving count as in the measuring RasterGlyph, so the
                    // output matches the size that method returned.
                    while (rows / 2 > glyphData.Font.Height)
                    {
                        sampleCount++;
                        rows /= 2;
                    }

                    if (sampleCount > 0) //Downsampling
                    {
                        // Each output pixel averages a sampleSize x sampleSize block: with
                        // sampleCount 2 that is a 4x4 block of 16 source pixels. Writing in place
                        // works because the write index never overtakes the first source pixel of
                        // the block being read.
                        int sampleSize = 1 << sampleCount;
                        int width = gBitmap.Width;
                        int height = gBitmap.Rows;

                        int newGlyphHeight = (int)System.Math.Ceiling(height / 1.0f / sampleSize);
                        int newGlyphWidth = (int)System.Math.Ceiling(width / 1.0f / sampleSize);
                        dataSize = newGlyphHeight * newGlyphWidth * 4;

                        int sampleArea = sampleSize * sampleSize;
                        int writeIndex = 0;

                        for (int i = 0; i < newGlyphHeight; i++)
                        {
                            int maxI = (i + 1) * sampleSize;
                            // Blocks at the bottom and right edges are clipped to the bitmap
                            // bounds.
                            maxI = maxI > height ? height : maxI;

                            for (int j = 0; j < newGlyphWidth; j++)
                            {
                                int r = 0;
                                int g = 0;
                                int b = 0;
                                int a = 0;
                                int maxJ = (j + 1) * sampleSize;
                                maxJ = maxJ > width ? width : maxJ;

                                for (int ii = i * sampleSize; ii < maxI; ii++)
                                    for(int jj = j * sampleSize; jj < maxJ; jj++)
                                    {
                                        int oldIndex = ii * width + jj;
                                        oldIndex <<= 2;
                                        r += buffer[oldIndex];
                                        g += buffer[oldIndex + 1];
                                        b += buffer[oldIndex + 2];
                                        a += buffer[oldIndex + 3];
                                    }

                                buffer[writeIndex++] = (byte)(r / sampleArea);
                                buffer[writeIndex++] = (byte)(g / sampleArea);
                                buffer[writeIndex++] = (byte)(b / sampleArea);
                                buffer[writeIndex++] = (byte)(a / sampleArea);
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Builds an outlined glyph in glyphBuffer, whose byte size must cover width * height * 4.
        /// Its bytes are first used as int accumulators, one per output pixel. Every nonzero source
        /// pixel adds a third of its coverage to a square of side 2 * lineWidth + 1; since the
        /// glyph is later placed lineWidth pixels in, that square is centred on the pixel, so with
        /// lineWidth 1 each pixel feeds a 3x3 square. The sums, capped at 255, become the second
        /// and fourth bytes. The glyph is then drawn over them with first byte = coverage, second =
        /// 255 - coverage and fourth = 255.
        /// </summary>
        static unsafe void CopyOutlined(int lineWidth, FTBitmap gBitmap, int height, int width, byte[] glyphBuffer)
        {
            int bufferSize = width * height;

            byte* gBuffer = (byte*)gBitmap.Buffer;
            int maxLineShift = 2 * lineWidth + 1;
            fixed (byte* tBuf = glyphBuffer)
            {
                int* tempBuffer = (int*)tBuf;

                for (int i = 0; i < bufferSize; i++)
                    tempBuffer[i] = 0;

                for (int i = 0; i < gBitmap.Rows; i++)
                    for (int j = 0; j < gBitmap.Width; j++)
                    {
                        int pixel = gBuffer[i * gBitmap.Width + j] / 3;
                        if (pixel == 0)
                            continue;

                        for (int p = i; p < i + maxLineShift; p++)
                        {
                            int pIndex = p * width + j;
                            for (int q = j; q < j + maxLineShift; q++)
                                tempBuffer[pIndex++] += pixel;
                        }
                    }

                // Converting in place works because slot i is read before its own four bytes are
                // overwritten, and every later slot lies further on in the buffer.
                for (int i = 0; i < bufferSize; i++)
                {
                    glyphBuffer[4 * i + 1] = (byte)System.Math.Min(255, tempBuffer[i]);
                    glyphBuffer[4 * i + 3] = glyphBuffer[4 * i + 1];
                    glyphBuffer[4 * i] = 0;
                    glyphBuffer[4 * i + 2] = 0;
                }
            }

            // The glyph bitmap is offset by lineWidth in both directions so that it sits inside
            // the outline border.
            for (int i = 0; i < gBitmap.Rows; i++)
                for (int j = 0; j < gBitmap.Width; j++)
                {
                    byte pixel = gBuffer[i *  gBitmap.Width + j];
                    if (pixel == 0)
                        continue;

                    glyphBuffer[4 * ((i + lineWidth) * width + j + lineWidth)] = pixel;
                    glyphBuffer[4 * ((i + lineWidth) * width + j + lineWidth) + 1] = (byte)(255 - pixel);
                    glyphBuffer[4 * ((i + lineWidth) * width + j + lineWidth) + 3] = 255;
                }
        }

        public int GetFontHeight(Font font)
        {
            // Pixel height of a font at the horizontal DPI: size 12 at 96 DPI gives round(16.0) =
            // 16.
            return (int)System.Math.Round(font.Size * m_HDPI / 72.0f);
        }

        /// <summary>
        /// Returns the face for font with that font's own size made current. Each Font keeps its
        /// own FTSize, so several fonts sharing one face at different sizes switch by activating
        /// their size object. A fallback entry is reused until the real face appears in
        /// m_FontCache; then its size is disposed and the entry is rebuilt.
        /// </summary>
        private Face GetFontFace(Font font)
        {
            FaceEntry fontEntry;
            if (m_FontFaces.TryGetValue(font, out fontEntry))
            {
                Face loadedFace = null;
                if (fontEntry.m_IsFallback)
                {
                    lock (m_FontCache)
                        m_FontCache.TryGetValue(font.Path, out loadedFace);
                }

                if (loadedFace == null)
                {
                    fontEntry.m_Size.Activate();
                    return fontEntry.m_Face;
                }

                fontEntry.m_Size.Dispose();
                m_FontFaces.Remove(font);
            }

            Face fontFace = null;
            bool isFallback = false;

            lock (m_FontCache)
            {
                // Falls back to the first loaded face when the path is missing or still loading,
                // and is replaced once the real face has loaded. This throws if no face has loaded.
                if (!m_FontCache.TryGetValue(font.Path, out fontFace) || fontFace == null)
                {
                    fontFace = m_FontCache.Values.First(f => f != null);
                    isFallback = true;
                }
            }

            fontEntry = new FaceEntry();

            fontEntry.m_Face = fontFace;
            fontEntry.m_IsFallback = isFallback;
            fontEntry.m_Size = new FTSize(fontFace);
            fontEntry.m_Size.Activate();

            // Bitmap-only faces take their first strike, which RasterGlyph later scales. Scalable
            // faces get the font size in 26.6 units at the stored DPI, so 12 points becomes 768.
            if (fontFace.HasFixedSizes)
            {
                fontFace.SelectSize(0);
            }
            else
            {
                fontFace.SetCharSize(0, (int)System.Math.Round(font.Size * 64.0f), m_HDPI, m_VDPI);
            }

            m_FontFaces.Add(font, fontEntry);

            return fontFace;
        }

        /// <summary>
        /// Because this is a struct, entries are rebuilt and re-added rather than changed in place.
        /// </summary>
        struct FaceEntry
        {
            public Face m_Face;
            public FTSize m_Size;
            public bool m_IsFallback;
        }
    }
}
