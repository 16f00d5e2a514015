/*
 * Describes a font by face path, size, outline effect and a system-font flag; a main Font also
 * holds an ordered list of fallbacks. Setters raise a dirty flag only when the value really
 * changes. Deserialize reads the fields in a fixed binary order, and ToString packs them into a
 * "|"-separated string. Load asks the draw context to load the main font, and then each fallback
 * in turn only while the previous load failed, setting IsReady from each callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Magma.Shared.Attributes;
using System.Globalization;
using Newtonsoft.Json;


namespace Magma.NUI
{
    public abstract class FontBase
    {
        private string m_FontFace;
        private float m_Size;
        private FontEffect m_Effect;
        private bool m_SystemFont;

        public bool SystemFont
        {
            get { return m_SystemFont; }
            set
            {
                if (m_SystemFont != value)
                {
                    m_SystemFont = value;
                    IsDirty = true;
                }
            }
        }

        public string Path
        {
            get { return m_FontFace; }
            set
            {
                if (m_FontFace != value)
                {
                    m_FontFace = value;
                    IsDirty = true;
                }
            }
        }

        public float Size
        {
            get { return m_Size; }
            set
            {
                if (m_Size != value)
                {
                    m_Size = value;
                    IsDirty = true;
                }
            }
        }

        public FontEffect Effect
        {
            get { return m_Effect; }
        }

        [XmlIgnore]
        internal bool IsDirty
        {
            // Write-only; the setters above set it whenever a value actually changes.
            set { m_bDirty = value; } 
        }

        [XmlIgnore]
        public bool IsReady
        {
            get;
            private set;
        }

        private bool m_bDirty;

        /// <summary>
        /// Reads a version int, the system flag, the path, the size and the outline, in that order;
        /// a derived class reads its own fields after these.
        /// </summary>
        internal virtual void Deserialize(BinaryReader reader)
        {
            int fontVersion = reader.ReadInt32();
            SystemFont = reader.ReadBoolean();
            Path = reader.ReadString();
            Size = reader.ReadSingle();
            m_Effect.Outline = reader.ReadSingle();
        }

        public override string ToString()
        {
            // Invariant formatting keeps "." as the decimal mark; for example a system font
            // "Arial" at size 12 with outline 1 gives "+Arial|12|1".
            return (SystemFont ? "+" : "-") + this.Path + "|" + Size.ToString(NumberFormatInfo.InvariantInfo) + "|" + Effect.Outline.ToString(NumberFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Loads one font per call. On failure the callback recurses with the same enumerator to
        /// try the next font, and on success it stops, so later fallbacks are not loaded. System
        /// fonts load by bare path, others with the font storage prefix added.
        /// </summary>
        protected static void LoadFont(List<FontBase>.Enumerator _enumerator)
        {
            if (_enumerator.MoveNext())
            {
                var font = _enumerator.Current;
                if (font.SystemFont)
                {
                    NuiManager.Instance.DrawContext.LoadSystemFont(font.Path, (_bLoaded) =>
                    {
                        font.IsReady = _bLoaded;
                        if (!_bLoaded)
                        {
                            LoadFont(_enumerator);
                        }
                    });
                }
                else
                {
                    NuiManager.Instance.DrawContext.LoadFont(NuiManager.Instance.FontStorageManagerPrefix + font.Path, (_bLoaded) =>
                    {
                        font.IsReady = _bLoaded;
                        if (!_bLoaded)
                        {
                            LoadFont(_enumerator);
                        }
                    });
                }
            }
        }
    }

    [Serializable]
    public class FontFallback: FontBase
    {
    }

    [Serializable]
    public class Font: FontBase
    {
        public Font()
        {
            Fallbacks = new List<FontFallback>();
        }

        public List<FontFallback> Fallbacks
        {
            get;
            private set;
        }

        internal override void Deserialize(BinaryReader reader)
        {
            base.Deserialize(reader);
            // A second version int follows the base fields, then the fallback count and each
            // fallback in the base format.
            int fontVersion = reader.ReadInt32();

            int numFallbacks = reader.ReadInt32();
            for (int i = 0; i < numFallbacks; ++i)
            {
                FontFallback fallback = new FontFallback();
                fallback.Deserialize(reader);
                Fallbacks.Add(fallback);
            }

        }

        public override string ToString()
        {
            // Adds spacing, the fallback count and each fallback's own ToString output, all
            // separated by "|".
            return (SystemFont? "+" : "-") + this.Path + "|" + Size.ToString(NumberFormatInfo.InvariantInfo) + "|" + Effect.Outline.ToString(NumberFormatInfo.InvariantInfo) + "|" + Effect.Spacing.ToString(NumberFormatInfo.InvariantInfo) + "|" + Fallbacks.Count.ToString() + "|" + String.Join("|", Fallbacks);
        }

        public void Load()
        {

            // Main font first, then fallbacks in list order, which sets the order LoadFont tries
            // them in.
            List<FontBase> _fonts = new List<FontBase>();
            _fonts.Add(this);
            _fonts.AddRange(Fallbacks);
            LoadFont(_fonts.GetEnumerator());
        }
    }

}
