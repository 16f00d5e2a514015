/*
 * Holds a theme font that is resolved by name through ThemeManager; unlike the flag reference, it
 * has no literal fallback value. A non-empty LookupName runs Update, which assigns the fetched
 * font to Value. A changed font marks this reference and the font itself dirty, and OnUpdated is
 * raised on every assignment.
 */
namespace Magma.NUI.Theme
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Xml.Serialization;
    public class ThemeReferenceFont
    {
        #region CTOR

        public ThemeReferenceFont()
        {
            m_LookupName = "";
            // The constructor writes the fields directly, so a fresh reference starts with a
            // default font, is not dirty and raises no OnUpdated.
            m_Value = new Font();
            m_Dirty = false;
        }

        #endregion



        public string LookupName
        {
            set
            {
                if (m_LookupName != value)
                {
                    m_LookupName = value;
                    if (!string.IsNullOrEmpty(m_LookupName))
                    {
                        Update();
                    }
                    else
                    {
                        Value = new Font();
                    }
                }
            }
        }

        public Font Value
        {
            get { return m_Value; }
            private set
            {
                if (m_Value != value)
                {
                    m_Value = value;
                    IsDirty = true;
                }

                // This runs even when the font is unchanged, so each Update call notifies
                // listeners.
                if (OnUpdated != null)
                {
                    OnUpdated(this, EventArgs.Empty);
                }
            }
        }

        [XmlIgnore]
        [Browsable(false)]
        public bool IsDirty
        {
            set
            {
                m_Dirty = value;
                // The dirty flag is mirrored onto the current font, so the font carries the same
                // flag as this reference.
                if (Value != null)
                {
                    Value.IsDirty = m_Dirty;
                }
            }
        }

        private string m_LookupName = "";

        internal event EventHandler OnUpdated;

        public virtual ThemeReferenceFont DeepCopy()
        {
            // for now, just a shallow copy
            return (ThemeReferenceFont)this.MemberwiseClone();
        }

        /*########################### METHODS ##########################*/

        internal void Update()
        {
            if (!string.IsNullOrEmpty(m_LookupName))
            {
                Value = ThemeManager.Instance.GetFontByName(m_LookupName);
            }
        }

        internal void Deserialize(BinaryReader reader)
        {
            int size = reader.ReadInt32();

            // Only the optional name is read; when it is absent, the reference keeps whatever font
            // it already holds.
            bool bHasRefName = reader.ReadBoolean();
            if (bHasRefName)
            {
                LookupName = reader.ReadString();
            }
        }

        private bool m_Dirty;
        private Font m_Value;
    }
}
