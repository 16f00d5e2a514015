/*
 * Resolves a texture name through ThemeManager into a storage path, removing the file extension
 * and prepending NuiManager's texture storage prefix. Changing LookupName marks the reference
 * dirty and then either runs Update or clears TexturePath. IsReady reports whether a non-empty
 * path is currently held.
 */
namespace Magma.NUI.Theme
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Xml.Serialization;
    public class ThemeReferenceTexture
    {
        #region CTOR

        public ThemeReferenceTexture()
        {
            m_LookupName = "";
        }

        #endregion

        private string m_LookupName;

        public string LookupName
        {
            get { return m_LookupName; }
            
            set
            {
                if (m_LookupName == value)
                {
                    return;
                }

                m_LookupName = value;
                // Any actual rename sets IsDirty, even when resolution later yields the same path.
                IsDirty = true;

                if (!string.IsNullOrEmpty(m_LookupName))
                {
                    Update();
                }
                else
                {
                    TexturePath = null;
                }
            }
        }

        #region COPY
        
        public virtual ThemeReferenceTexture DeepCopy()
        {
            // for now, just a shallow copy
            var result = (ThemeReferenceTexture)MemberwiseClone();
            return result;
        }
        #endregion

        /*########################### METHODS ##########################*/

        internal void Update()
        {
            if (!string.IsNullOrEmpty(m_LookupName))
            {
                var temp = ThemeManager.Instance.GetTexturePath(m_LookupName);

                if (temp != null)
                {
                    // Only a dot after the last slash is treated as the start of the extension;
                    // dots in folder names are kept.
                    var lastFwSlashIndex = temp.LastIndexOf('/');
                    var temp2 = temp;
                    if (lastFwSlashIndex >= 0)
                    {
                        temp2 = temp.Substring(lastFwSlashIndex);
                    }
                    else
                    {
                        // Without a slash the whole string is the file name, so the offset added
                        // below is zero, and "close.png" becomes "close".
                        lastFwSlashIndex = 0;
                    }

                    var findPointIndex = temp2.IndexOf('.');
                    if (findPointIndex >= 0)
                    {
                        // For "ui/icons/close.png" the slash is at 8 and the dot is at 6 within
                        // "/close.png", so the first 14 characters, "ui/icons/close", are kept.
                        temp = temp.Substring(0, lastFwSlashIndex + findPointIndex);
                    }

                    temp = NuiManager.Instance.TextureStorageManagerPrefix + temp;    
                }
                
                // A null path from ThemeManager is stored as is, which leaves IsReady false.
                TexturePath = temp;
            }
        }

        internal void Deserialize(BinaryReader reader)
        {
            var size = reader.ReadInt32();

            var hasRefName = reader.ReadBoolean();

            if (hasRefName)
            {
                // Assigning through the property resolves the path immediately during
                // deserialization.
                LookupName = reader.ReadString();
            }
        }

        public bool IsDirty { get; set; }
        
        [XmlIgnore]
        [Browsable(false)]
        internal bool IsReady
        {
            get { return !string.IsNullOrEmpty(TexturePath); }
        }

        // Cached pointer to the actual object.
        [Browsable(false)]
        [XmlIgnore]
        public string TexturePath { get; private set; }
    }
}
