using System;
using SyraLin.Network;

namespace GameStateUser
{
	/// <summary>
	/// Client view of the user state; its shadow (GameStateUser.Shadow.User) creates it and feeds
	/// it from the UserUpdate stream.
	/// </summary>
	public class User : IUser
	{
		private Inventory m_Inventory;

		public User(Shadow.User shadow)
		{
			m_Inventory = shadow.GetInventoryNode().ClientObject;
		}

		IInventory IUser.Inventory
		{
			get { return m_Inventory; }
		}
	}

	/// <summary>
	/// Client view of the user inventory. Values change through the internal setters while the
	/// shadow parses, or through Sync from the shadow.
	/// </summary>
	public class Inventory : IInventory, ISync
	{
		private Int32 m_State;
		private Int64 m_PremiumCurrency;
		private Shadow.Inventory m_ShadowObject;
		private Int32 m_SyncCounter;

		public Inventory(Shadow.Inventory shadow)
		{
			m_ShadowObject = shadow;
		}

		internal bool SetState(Int32 value)
		{
			if (m_State == value)
			{
				return false;
			}
			m_State = value;
			return true;
		}

		int IInventory.State
		{
			get { return m_State; }
		}

		internal bool SetPremiumCurrency(Int64 value)
		{
			if (m_PremiumCurrency == value)
			{
				return false;
			}
			m_PremiumCurrency = value;
			return true;
		}

		long IInventory.PremiumCurrency
		{
			get { return m_PremiumCurrency; }
		}

		#region ISync implementation

		internal bool CanSync
		{
			get { return m_SyncCounter == 0; }
		}

		public event Change OnChange;

		internal void FireChange(ChangeReason reason)
		{
			if (OnChange != null)
			{
				OnChange(reason);
			}
		}

		void ISync.FireChange(ChangeReason reason)
		{
			FireChange(reason);
		}

		/// <summary>
		/// Copies the shadow values once the counter is back at zero; true if any value changed.
		/// </summary>
		bool ISync.Sync()
		{
			--m_SyncCounter;
			if (m_SyncCounter != 0)
			{
				return false;
			}
			IInventory shadow = m_ShadowObject;
			bool changes = SetState(shadow.State);
			changes |= SetPremiumCurrency(shadow.PremiumCurrency);
			return changes;
		}

		#endregion
	}
}
