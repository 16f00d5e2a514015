using System;
using System.Collections.Generic;
using System.IO;
using SyraLin.Network;

namespace GameStateUser.Shadow
{
	/// <summary>
	/// Shadow of the user state as the server sent it (UserUpdate). Same tag stream as the
	/// GameState shadows: each entry is a UInt32 tag (CRC32 of the property name) and its payload,
	/// a zero tag ends the node.
	/// </summary>
	public class User : IUser
	{
		private Inventory m_Inventory;
		private GameStateUser.User m_ClientObject;

		public User()
		{
			m_Inventory = new Inventory();
			m_ClientObject = new GameStateUser.User(this);
		}

		public GameStateUser.User ClientObject
		{
			get { return m_ClientObject; }
		}

		internal Inventory GetInventoryNode()
		{
			return m_Inventory;
		}

		IInventory IUser.Inventory
		{
			get { return m_Inventory; }
		}

		public void ParseUpdateData(BinaryReader reader, HashSet<ISync> changedObjects)
		{
			while (true)
			{
				uint pm_hash = reader.ReadUInt32();
				switch (pm_hash)
				{
					case 0:
					return;

					case 0x33DCC895: // Inventory
					{
						m_Inventory.ParseUpdateData(reader, changedObjects);
					}
					continue;
				}
			}
		}
	}

	/// <summary>
	/// Shadow of the user inventory; forwards each changed value to its client Inventory.
	/// </summary>
	public class Inventory : IInventory
	{
		private Int32 m_State;
		private Int64 m_PremiumCurrency;
		private GameStateUser.Inventory m_ClientObject;

		public Inventory()
		{
			m_ClientObject = new GameStateUser.Inventory(this);
		}

		public GameStateUser.Inventory ClientObject
		{
			get { return m_ClientObject; }
		}

		internal void ParseUpdateData(BinaryReader reader, HashSet<ISync> changedObjects)
		{
			bool changed = false;
			while (true)
			{
				uint pm_hash = reader.ReadUInt32();
				switch (pm_hash)
				{
					case 0:
					if (changed && changedObjects != null)
					{
						changedObjects.Add(m_ClientObject);
					}
					return;

					case 0x6252FDFF: // State
					{
						Int32 value = reader.ReadInt32();
						if (m_State != value)
						{
							m_State = value;
							if (m_ClientObject.CanSync)
							{
								changed |= m_ClientObject.SetState(value);
							}
						}
					}
					continue;
					case 0x94BD2104: // PremiumCurrency
					{
						Int64 value = reader.ReadInt64();
						if (m_PremiumCurrency != value)
						{
							m_PremiumCurrency = value;
							if (m_ClientObject.CanSync)
							{
								changed |= m_ClientObject.SetPremiumCurrency(value);
							}
						}
					}
					continue;
				}
			}
		}

		int IInventory.State
		{
			get { return m_State; }
		}

		long IInventory.PremiumCurrency
		{
			get { return m_PremiumCurrency; }
		}

		public event Change OnChange;
	}
}
