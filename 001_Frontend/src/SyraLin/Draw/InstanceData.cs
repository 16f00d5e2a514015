/*
 * Per-instance value store laid out by an InstanceDataLayout, with one object slot per layout
 * entry. Tag lookup is passed to the layout, so a slot from GetSlotByTag indexes the array
 * directly.
 */
using SyraLin.Display;

namespace SyraLin.Draw
{
    public class InstanceData : IInstanceData
    {
        #region Variables

        private object[] m_Data;
        private InstanceDataLayout m_Layout;

        #endregion

        public InstanceData(InstanceDataLayout layout)
        {
            m_Layout = layout;
            // Sized to the layout's global entry count, which equals its entry count, so every
            // index GetSlotByTag returns other than -1 is in range.
            m_Data = new object[m_Layout.GlobalEntries];
        }

        #region IInstanceData Members

        public void SetValue(int slot, object data)
        {
            m_Data[slot] = data;
        }

        public object GetValue(int slot)
        {
            return m_Data[slot];
        }

        public int GetSlotByTag(uint tag)
        {
            return m_Layout.GetSlotByTag(tag);
        }
        public void SetValue<T>(int slot, T value)
        {
            m_Data[slot] = value;
        }
        #endregion
    }
}
