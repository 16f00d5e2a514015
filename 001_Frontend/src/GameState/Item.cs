/*
 * Keeps a local copy of an item's id and amount next to a shadow object of the same kind. The
 * internal setters write the copy directly. Sync replaces both values with the shadow's and
 * reports whether either one differed.
 */
using SyraLin.Network;
using GameState.Shadow;

namespace GameState
{
	public class Item : IItemChangeable, IItem, ISync
	{
		private int m_MDItemId;
		private int m_Amount;
		
		/// <summary>
		/// Source of the values that Sync copies; the constructor is the only place that assigns
		/// it.
		/// </summary>
		private	GameState.Shadow.Item m_ShadowObject;
		/// <summary>
		/// CanSync is true only while this is zero, and Sync copies from the shadow only when its
		/// decrement lands on zero.
		/// </summary>
		private	int m_SyncCounter = 0;
		
		public Item(GameState.Shadow.Item shadow)
		{
			this.m_ShadowObject = shadow;
		}
		
		public GameState.Shadow.Item Shadow
		{
			get
			{
				return this.m_ShadowObject;
			}
		}
		
		/// <summary>
		/// Returns true only when the stored id actually changed; passing the current value is a
		/// no-op that returns false.
		/// </summary>
		internal bool SetMDItemId(int value)
		{
			if (this.m_MDItemId == value)
			{
				return false;
			}
			
			this.m_MDItemId = value;
			return true;
		}
		
		int IItem.MDItemId
		{
			get
			{
				return this.m_MDItemId;
			}
		}
		internal bool SetAmount(int value)
		{
			if (this.m_Amount == value)
			{
				return false;
			}
			
			this.m_Amount = value;
			return true;
		}
		
		int IItem.Amount
		{
			get
			{
				return this.m_Amount;
			}
		}
	
		
		#region ISync implementation
		
		internal bool CanSync
		{
			get
			{
				return this.m_SyncCounter == 0;
			}
		}
		
		public event Change OnChange;
		
		internal void FireChange(ChangeReason reason)
		{
			if (this.OnChange != null)
			{
				this.OnChange(reason);
			}
		}
		
		void ISync.FireChange(ChangeReason reason)
		{
			FireChange(reason);
		}
		
		/// <summary>
		/// Decrements first and returns false unless the counter is now zero. At zero, both fields
		/// take the shadow's values: local amount 3 against shadow amount 5 stores 5 and returns
		/// true.
		/// </summary>
		bool ISync.Sync()
		{
			this.m_SyncCounter--;
			
			if (this.m_SyncCounter != 0)
			{
				return false;
			}
			
			bool bChanged = false;
			IItem shadow = this.m_ShadowObject;
			
			if (this.m_MDItemId != shadow.MDItemId)
			{
				this.m_MDItemId = shadow.MDItemId;
				bChanged = true;
			}
			
			if (this.m_Amount != shadow.Amount)
			{
				this.m_Amount = shadow.Amount;
				bChanged = true;
			}

			return bChanged;
		}
		#endregion
	}
}
