/*
 * Holds one theme's lookup tables, each keyed by name: colors, fonts, texture templates, UI
 * templates, alignments, text alignments, flags and sounds. ThemeManager searches these tables
 * when it resolves theme references. The constructor creates every table, so none of them is null
 * after construction. Deserialize refills the tables from a binary stream in a fixed order,
 * clearing each table before reading its count-prefixed entries, so the stream layout must match
 * that order exactly.
 */
using System.ComponentModel;
using System.IO;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Collections.Generic;
using Newtonsoft.Json;
using SyraLin.Math;

namespace Magma.NUI.Theme
{
	[System.Serializable]
	public class Theme
	{
        /// <summary>
        /// Every table is created here so that Deserialize and the ThemeManager lookups can use
        /// them without null checks.
        /// </summary>
        public Theme()
        {
            Colors = new ColorDictionary();
            Fonts = new FontDictionary();
            TexturePaths = new TextureDictionary();
            TextureTemplates = new Dictionary<string, string>();
            Alignments = new AlignmentDictionary();
            TextAlignments = new TextAlignmentDictionary();
            Flags = new BooleanDictionary();
            UITemplates = new NodeList();
            UITemplateNodes = new Dictionary<string, Node>();
            Sounds = new SoundDictionary();
        }

        #region Properties
        // colors
        public ColorDictionary Colors { get; set; }
        // fonts
        public FontDictionary Fonts { get; set; }
        // backgrounds
        public TextureDictionary TexturePaths { get; set; }
        public NodeList UITemplates { get; set; }
        public AlignmentDictionary Alignments { get; set; }
        public TextAlignmentDictionary TextAlignments { get; set; }
        public BooleanDictionary Flags { get; set; }
        /// <summary>
        /// BasePath below is skipped by both the XML and JSON serializers;
        /// ThemeManager.GetTexturePath puts it in front of each texture template path.
        /// </summary>
        public SoundDictionary Sounds { get; set; }

        // base path is the root directory of the theme
        [XmlIgnore]
        [JsonIgnore]
        public string BasePath;

        /// <summary>
        /// Gets the texture templates, mapping a texture name to its path
        /// relative to <see cref="BasePath"/>.
        /// </summary>
        [Browsable(false), XmlIgnore, JsonIgnore]
        public Dictionary<string, string> TextureTemplates { get; private set; }


        /// <summary>
        /// Gets the UI template nodes that can be looked up by name.
        /// </summary>
        [XmlIgnore, JsonIgnore, Browsable(false)]
        public Dictionary<string, Node> UITemplateNodes { get; private set; }
        #endregion


        #region Serialize

        /// <summary>
        /// Each section is an Int32 count followed by its entries, and strings use BinaryReader's
        /// length-prefixed format. A repeated name within a section overwrites the earlier entry
        /// through the indexer.
        /// </summary>
        public void Deserialize(BinaryReader reader)
        {
            // The leading Int32 is consumed so that the color table count is read from the right
            // position.
            int length = reader.ReadInt32();

            // get color table
            int iColorCount = reader.ReadInt32();
            Colors.Clear();
            for (int i = 0; i < iColorCount; i++)
            {
                string colorName = reader.ReadString();
                // C# evaluates arguments from left to right, so the stream holds each color's
                // bytes in the order alpha, red, green, blue.
                System.Drawing.Color color = System.Drawing.Color.FromArgb(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
                Colors[colorName] = color;
            }

            // get font table
            int iFontCount = reader.ReadInt32();
            Fonts.Clear();
            for (int i = 0; i < iFontCount; i++)
            {
                string fontName = reader.ReadString();

                // Font.Deserialize reads its own entry from the same reader, so the next name is
                // read only after it returns.
                Fonts[fontName] = new Font();
                Fonts[fontName].Deserialize(reader);
            }

			// get images table
			int iTextureCount = reader.ReadInt32();
			// Only TextureTemplates is filled here; the TexturePaths table is left untouched.
			TextureTemplates.Clear ();
			for (int i = 0; i < iTextureCount; i++)
			{
				string imageName = reader.ReadString();
				string texture = reader.ReadString();
			
				TextureTemplates[imageName] = texture;
			}

            // get UITemplates table
            int iUITemplateCount = reader.ReadInt32();
            UITemplates.Clear();
            for (int i = 0; i < iUITemplateCount; i++)
            {
                string path = reader.ReadString();
                // Templates are stored as paths keyed by their position, "0", "1" and so on, in
                // stream order.
                UITemplates.Add(new KeyValuePair<string,string>(i.ToString(),path));
            }

			// get alignments
			int alignmentCount = reader.ReadInt32 ();
			Alignments.Clear ();
			for (int i = 0; i < alignmentCount; i++)
			{
				string alignName = reader.ReadString ();
				float align0 = reader.ReadSingle (), align1 = reader.ReadSingle ();
				
				// Two Singles per entry, which become the vector's first and second components in
				// that order.
				Alignments[alignName] = new Vector2(align0, align1);
			}

			// get text alignments
			int textAlignmentCount = reader.ReadInt32 ();
            TextAlignments.Clear();
			for (int i = 0; i < textAlignmentCount; i++)
			{
				string alignName = reader.ReadString ();
                // One byte per entry, cast straight to ETextAlignment.
                ETextAlignment val = (ETextAlignment)reader.ReadByte();

                TextAlignments[alignName] = val;
			}

			// get boolean flags
            int boolCount = reader.ReadInt32();
            Flags.Clear();
            for (int i = 0; i < boolCount; i++)
			{
				string alignName = reader.ReadString ();
				bool val = reader.ReadBoolean ();
				
				Flags[alignName] = val;
			}


            // The sound table comes last, and each Sound reads its own entry from the reader, as
            // the fonts do.
            int iSoundCount = reader.ReadInt32();
            Sounds.Clear();
            for (int i = 0; i < iSoundCount; i++)
            {
                string fontName = reader.ReadString();

                Sounds[fontName] = new Sound();
                Sounds[fontName].Deserialize(reader);
            }
        }

        #endregion
	}
}
