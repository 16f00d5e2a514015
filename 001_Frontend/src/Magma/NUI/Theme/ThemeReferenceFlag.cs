/*
 * Holds a boolean theme value that is either set directly or resolved by name through
 * ThemeManager. Assigning a non-empty LookupName runs Update, which fetches the flag and routes it
 * through Value. Each real change of Value invalidates the owning node's layout and its parent's
 * layout.
 */
namespace Magma.NUI.Theme
{
    using System.IO;
    using System.Xml.Serialization;
    public class ThemeReferenceFlag
    {
        // CTOR

        public ThemeReferenceFlag()
        {
            m_LookupName = "";
            m_Value = false;
        }

        public string LookupName
        {
            set
            {
                // Reassigning the same name does nothing, so there is no repeated lookup and no
                // extra layout invalidation.
                if (m_LookupName != value)
                {
                    m_LookupName = value;
                    if (!string.IsNullOrEmpty(m_LookupName))
                    {
                        Update();
                    }
                    else
                    {
                        // Clearing the name falls back to false instead of keeping the last
                        // resolved flag.
                        Value = false;
                    }
                }
            }
        }

        public bool Value
        {
            get { return m_Value; }
            set
            {
                if (m_Value != value)
                {
                    m_Value = value;
                    // When Owner is unset, the value changes without invalidating any layout.
                    if (Owner != null)
                    {
                        Owner.InvalidateLayout(true, true);
                        Owner.InvalidateLayoutParent(true, true);
                    }
                }
            }
        }

        // METHODS

        internal void Update()
        {
            if (!string.IsNullOrEmpty(m_LookupName))
            {
                Value = ThemeManager.Instance.GetFlagByName(m_LookupName);
            }
        }

        internal void Deserialize(BinaryReader reader)
        {
            // The leading Int32 is consumed so the reader sits at the presence flag. A named
            // reference is resolved at once; otherwise the literal value follows in the stream.
            var size = reader.ReadInt32();

            var hasRefName = reader.ReadBoolean();
            if (hasRefName)
            {
                LookupName = reader.ReadString();
            }
            else
            {
                Value = reader.ReadBoolean();
            }
        }

        internal Node Owner { get; set; }

        #region Data

        private bool m_Value;
        private string m_LookupName;

        #endregion

        // COPY

        public virtual ThemeReferenceFlag DeepCopy()
        {
            // for now, just a shallow copy
            return (ThemeReferenceFlag)MemberwiseClone();
        }
    }
}
