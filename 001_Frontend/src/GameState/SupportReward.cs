/*
 * Keeps a local coordinate and amount for a support reward next to its shadow object. The internal
 * Set methods write them, and the explicit ISupportReward members read them. Sync copies both
 * values from the shadow once its pending counter returns to zero and reports whether either one
 * differed.
 */
using SyraLin.Network;
using GameState.Shadow;

namespace GameState
{
	public class SupportReward : ISupportRewardChangeable, ISupportReward, ISync
	{
		private int m_Coord;
		private int m_Amount;
		
		private	GameState.Shadow.SupportReward m_ShadowObject;
		private	int m_SyncCounter = 0;
		
		public SupportReward(GameState.Shadow.SupportReward shadow)
		{
			this.m_ShadowObject = shadow;
		}
		
		public GameState.Shadow.SupportReward Shadow
		{
			get
			{
				return this.m_ShadowObject;
			}
		}
		
		/// <summary>
		/// Returns true only when the coordinate changed; the same value leaves the field as it is.
		/// </summary>
		internal bool SetCoord(int value)
		{
			if (this.m_Coord == value)
			{
				return false;
			}
			
			this.m_Coord = value;
			return true;
		}
		
		int ISupportReward.Coord
		{
			get
			{
				return this.m_Coord;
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
		
		int ISupportReward.Amount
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
		
		/// <summary>
		/// FireChange invokes this only when it is non-null.
		/// </summary>
		private	Change OnChange;
		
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
		/// Returns false without reading the shadow whenever the decremented counter is not zero.
		/// At zero, a matching Amount with a different Coord still returns true.
		/// </summary>
		bool ISync.Sync()
		{
			this.m_SyncCounter--;
			
			if (this.m_SyncCounter != 0)
			{
				return false;
			}
			
			bool bChanged = false;
			ISupportReward shadow = this.m_ShadowObject;
			
			if (this.m_Coord != shadow.Coord)
			{
				this.m_Coord = shadow.Coord;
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
