/*
 * Resolves a Sound by name through ThemeManager and keeps the result in Value, invoking OnUpdated
 * on each assignment. Setting LookupName starts the lookup, and Update re-resolves the current
 * name.
 */
using System;
using System.Xml.Serialization;

namespace Magma.NUI.Theme {
    public class ThemeReferenceSound {
        
        //!
        //! Constructor.
        //!
        public ThemeReferenceSound() {
            m_LookupName = "";
            m_Value = new Sound();
        }
        
        
        //!
        //! Public api.
        //!
        public string LookupName {
            get {return m_LookupName;}
            set
            {
                // Assigning the same name does nothing, while a null or empty name resets Value to
                // an empty Sound without a lookup.
                if (m_LookupName != value) {
                    m_LookupName = value;
                    if (!string.IsNullOrEmpty(m_LookupName)) {
                        Update();
                    }
                    else {
                        Value = new Sound();
                    }
                }
            }
        }
        
        public Sound Value {
            get {return m_Value;}
            private set
            {
                if (m_Value != value) {
                    m_Value = value;
                }
                
                // OnUpdated is raised even when the same reference is assigned again, so each
                // Update with a non-empty name notifies listeners.
                if (OnUpdated != null) {
                    OnUpdated(this, EventArgs.Empty);
                }
            }
        }
        
        
        internal void Update() {
            if (!string.IsNullOrEmpty(m_LookupName)) {
                Value = ThemeManager.Instance.GetSoundByName(m_LookupName);
            }
        }
        
        
        //!
        //! Private data.
        //!
        private EventHandler OnUpdated;
        
        private string m_LookupName = "";
        private Sound m_Value;
	}
}
