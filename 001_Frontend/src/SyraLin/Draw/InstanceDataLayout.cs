/*
 * Describes the entries that instance data carries, each with a tag, default value, forward-update
 * flags, value calculation delegate and value type. The constructor gives every entry a global
 * slot and gives local slots only to entries that have a local value. GetSlotByTag maps a tag to
 * its entry index.
 */
using System;

using SyraLin.Display;
using SyraLin.Scene;

namespace SyraLin.Draw
{
    public class InstanceDataLayout
    {
        #region Members

        protected int m_GlobalEntries;
        protected int m_LocalEntries;

        protected Entry[] m_Entries;
        protected int[] m_LocalSlots;
        protected int[] m_GlobalSlots;
        #endregion

        public int GlobalEntries
        {
            get
            {
                return m_GlobalEntries;
            }
        }
        [Flags]
        public enum ForwardUpdate
        {
            None = 0,
            Parent = 1,
            Childs = 2,
        }
        public delegate object CalculateValue(uint tag, object localValue, Node updateNode);

        public struct Entry
        {
            public uint Tag;
            public bool HasLocalValue;
            public object DefaultValue;
            public ForwardUpdate ForwardNodes;
            public CalculateValue Calculate;
            public Type ValueType;

            public Entry(uint tag, bool hasLocalValue, object defaultValue, ForwardUpdate forwardNodes, CalculateValue calculate, Type valueType)
            {
                Tag = tag;
                HasLocalValue = hasLocalValue;
                DefaultValue = defaultValue;
                ForwardNodes = forwardNodes;
                Calculate = calculate;
                ValueType = valueType;
            }
        }
        public InstanceDataLayout(params Entry[] entries)
        {
            m_Entries = entries;

            m_LocalSlots = new int[m_Entries.Length];
            m_GlobalSlots = new int[m_Entries.Length];

            // Example: entries A (local), B (not local) and C (local) get local slots 0, -1 and 1
            // and global slots 0, 1 and 2, leaving 2 local and 3 global entries.
            int i = 0;
            foreach (Entry e in m_Entries)
            {
                if (e.HasLocalValue)
                {
                    m_LocalSlots[i] = m_LocalEntries;
                    ++m_LocalEntries;
                }
                else
                {
                    m_LocalSlots[i] = -1;
                }

                m_GlobalSlots[i] = m_GlobalEntries;
                ++m_GlobalEntries;
                ++i;
            }
        }

        /// <summary>
        /// Linear search returning the entry index, which equals the global slot; with duplicate
        /// tags the first entry wins, and an unknown tag gives -1.
        /// </summary>
        public int GetSlotByTag(uint tag)
        {
            for (int i = 0; i < m_Entries.Length; ++i)
            {
                if (m_Entries[i].Tag == tag)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
