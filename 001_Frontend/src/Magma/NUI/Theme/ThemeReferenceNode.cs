/*
 * Links a group to a theme node looked up by name in ThemeManager, caching the resolved node and
 * reparenting it under the owning group. Owner must be set before a non-empty name is resolved,
 * and Update does nothing while the owner has an owner theme. Resolution either goes through the
 * Value setter, which raises OnUpdate, or happens silently by writing the field directly.
 */
namespace Magma.NUI.Theme
{
    using System;
    using System.IO;
    using SyraLin.Math;
    public class ThemeReferenceNode
    {
        #region CTOR

        public ThemeReferenceNode()
        {
            m_LookupName = string.Empty;
            m_Value = null;
        }

        #endregion

        public Group Owner;

        ThemeReferenceNode(string _lookupName, Node _value)
        {
            m_LookupName = _lookupName;
            m_Value = _value;
        }

        /// <summary>
        /// Renames without resolving or clearing, so the cached node stays until Update is called.
        /// </summary>
        internal void SetLookupNameSilent(string _sNewName)
        {
            m_LookupName = _sNewName;
        }

        #region PROPERTIES

        public string LookupName
        {
            get { return m_LookupName; }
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
                        Value = null;
                    }
                }
            }
        }

        public Node Value
        {
            get { return m_Value; }
            private set
            
            {
                if (m_Value == value)
                {
                    return;
                }
                m_Value = value;

                if (m_Value != null)
                {
                    // Each newly cached node is reparented to Owner; a null Owner leaves it
                    // without a parent.
                    m_Value.Parent = Owner;
                }

                if (OnUpdate != null)
                {
                    OnUpdate(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler OnUpdate;

        #endregion

        #region METHODS

        internal void Update(bool _bSilent = false)
        {
            if (string.IsNullOrEmpty(m_LookupName) || Owner.HasOwnerTheme){return;}

            if (_bSilent)
            {
                // The silent path reparents like the setter but skips the equality check and
                // OnUpdate.
                m_Value = ThemeManager.Instance.GetReferenceNodeByName(m_LookupName);
                if (m_Value != null)
                {
                    m_Value.Parent = Owner;
                }
            }
            else
            {
                Value = ThemeManager.Instance.GetReferenceNodeByName(m_LookupName);
            }
        }

        internal void Deserialize(BinaryReader reader)
        {
            var size = reader.ReadInt32();

            var hasRefName = reader.ReadBoolean();
            if (hasRefName)
            {
                // The name is stored without resolving, so a caller must run Update once Owner is
                // in place.
                m_LookupName = reader.ReadString();
            }
        }
        #endregion

        #region COPY

        public virtual ThemeReferenceNode DeepCopy()
        {
            var newRef = new ThemeReferenceNode(m_LookupName, m_Value);

            // The new reference has no Owner yet, so the private setter gives the copied node a
            // null Parent, and no listener is subscribed to hear OnUpdate.
            if (Value != null)
            {
                newRef.Value = Value.DeepCopy();
            }

            return newRef;
        }

        /// <summary>
        /// Shares the same cached node instead of copying it, and leaves Owner unset.
        /// </summary>
        public ThemeReferenceNode ReferenceClone()
        {
            var newRef = new ThemeReferenceNode(m_LookupName, m_Value);
            return newRef;
        }

        #endregion

        #region Data

        string m_LookupName;

        /// <summary>
        /// Cached pointer to the actual object. Does NOT need to be serialized.
        /// </summary>
        Node m_Value;

        #endregion
    }
}
