/*
 * Keeps a shadow copy of an item's two integer fields read from an update stream. ParseUpdateData
 * stores each field and forwards a changed value to the paired GameState.Item built in the
 * constructor. At the zero terminator it adds that client to changedObjects if any setter reported
 * a change.
 */
using System.Collections.Generic;
using System.IO;
using SyraLin.Network;

namespace GameState.Shadow
{
	public class Item : IItem
	{
		private int m_MDItemId;
		private int m_Amount;

        public Item()
        {
            m_ClientObject = new GameState.Item(this);
        }

        private GameState.Item m_ClientObject;
        public GameState.Item ClientObject
        {
            get { return m_ClientObject; }
        }

		internal void ParseUpdateData(BinaryReader reader, HashSet<ISync> changedObjects)
		{
			bool changes = false;
			while (true)
			{
				// Each entry is a UInt32 id followed by an Int32 value. An id not listed here
				// reads no value, so only these ids may appear before the terminating 0.
				uint fieldId = reader.ReadUInt32();
				switch (fieldId)
				{
					case 0:
						if (changes && changedObjects != null)
						{
							changedObjects.Add(m_ClientObject);
						}
						return;

					case 1684556507:
					{
						int value = reader.ReadInt32();
						if (m_MDItemId != value)
						{
							m_MDItemId = value;
							if (m_ClientObject != null && m_ClientObject.CanSync)
							{
								changes |= m_ClientObject.SetMDItemId(value);
							}
						}
						break;
					}

					case 2299360628:
					{
						int value = reader.ReadInt32();
						// An equal value skips the setter; the shadow keeps a new value even when
						// CanSync is false.
						if (m_Amount != value)
						{
							m_Amount = value;
							if (m_ClientObject != null && m_ClientObject.CanSync)
							{
								changes |= m_ClientObject.SetAmount(value);
							}
						}
						break;
					}
				}
			}
		}

		#region Implementation of IItem


	  #region Implementation of IItem

	  int IItem.MDItemId
	  {
	    get { return m_MDItemId; }
	  }

	  int IItem.Amount
	  {
	    get { return m_Amount; }
	  }
	  #endregion
		#endregion

	  #region Implementation of IChangeable

	  public event Change OnChange;

	  #endregion
	}
}
