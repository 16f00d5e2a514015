/*
 * Keeps a shadow copy of a support reward's Coord and Amount integers, read from an update stream.
 * ParseUpdateData stores each value that differs and forwards it to the GameState.SupportReward
 * created in the constructor while CanSync allows. At the zero terminator, it adds that client to
 * changedObjects only if a setter reported a change.
 */
using System.Collections.Generic;
using System.IO;
using SyraLin.Network;

namespace GameState.Shadow
{
	public class SupportReward : ISupportReward
	{
		private int m_Coord;
		private int m_Amount;

        public SupportReward()
        {
            m_ClientObject = new GameState.SupportReward(this);
        }

        private GameState.SupportReward m_ClientObject;
        public GameState.SupportReward ClientObject
        {
            get { return m_ClientObject; }
        }

		internal void ParseUpdateData(BinaryReader reader, HashSet<ISync> changedObjects)
		{
			bool changes = false;
			while (true)
			{
				// Both fields carry an Int32 after their UInt32 id. An id not handled here reads
				// no value, so the following bytes would be taken as the next id.
				uint fieldId = reader.ReadUInt32();
				switch (fieldId)
				{
					case 0:
						if (changes && changedObjects != null)
						{
							changedObjects.Add(m_ClientObject);
						}
						return;

					case 2926117113:
					{
						int value = reader.ReadInt32();
						// Equal values skip the setter; a differing value is stored here even when
						// CanSync is false, so the shadow stays current while the client may not.
						if (m_Coord != value)
						{
							m_Coord = value;
							if (m_ClientObject != null && m_ClientObject.CanSync)
							{
								changes |= m_ClientObject.SetCoord(value);
							}
						}
						break;
					}

					case 2299360628:
					{
						int value = reader.ReadInt32();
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

		#region Implementation of ISupportReward


	  #region Implementation of ISupportReward

	  int ISupportReward.Coord
	  {
	    get { return m_Coord; }
	  }

	  int ISupportReward.Amount
	  {
	    get { return m_Amount; }
	  }
	  #endregion
		#endregion
	}
}
