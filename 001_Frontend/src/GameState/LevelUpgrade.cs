/*
 * Keeps a local copy of a level upgrade's fields next to a shadow object of the same kind. Code
 * with an open Transaction writes through the public setters, which register this object with the
 * transaction and count each registration that succeeds. The internal Set methods write without
 * any transaction or counting. Sync takes back one registration and, once none remain, overwrites
 * every field with the shadow's value and reports whether any differed. Reads go through the
 * explicit ILevelUpgrade members.
 */
using System;
using SyraLin.Network;
using GameState.Shadow;

namespace GameState
{
	public class LevelUpgrade : ILevelUpgradeChangeable, ILevelUpgrade, ISync
	{
		private long m_Id;
		private int m_UpgradeIdAndType;
		private short m_UpgradeLevel;
		private long m_ResearchStartStep;
		private bool m_SparklingNew;
		
		private	GameState.Shadow.LevelUpgrade m_ShadowObject;
		/// <summary>
		/// Raised by a setter each time Transaction.Current.AddObject returns true, and lowered by
		/// each Sync. CanSync is true only at zero.
		/// </summary>
		private	int m_SyncCounter = 0;
		
		public LevelUpgrade(GameState.Shadow.LevelUpgrade shadow)
		{
			this.m_ShadowObject = shadow;
		}
		
		public GameState.Shadow.LevelUpgrade Shadow
		{
			get
			{
				return this.m_ShadowObject;
			}
		}
		
		/// <summary>
		/// Bypasses the transaction: it stores the value, returns whether it differed and leaves
		/// the counter untouched.
		/// </summary>
		internal bool SetId(long value)
		{
			if (this.m_Id == value)
			{
				return false;
			}
			
			this.m_Id = value;
			return true;
		}
		
		long ILevelUpgrade.Id
		{
			get
			{
				return this.m_Id;
			}
		}
		internal bool SetUpgradeIdAndType(int value)
		{
			if (this.m_UpgradeIdAndType == value)
			{
				return false;
			}
			
			this.m_UpgradeIdAndType = value;
			return true;
		}
		
		/// <summary>
		/// An equal value returns before the transaction check, so assigning the current value
		/// works even with no transaction. Otherwise it throws when Transaction.Current is null. It
		/// raises the counter only when AddObject returns true, then stores the value locally.
		/// </summary>
		public int UpgradeIdAndType
		{
			set
			{
				if (this.m_UpgradeIdAndType == value)
				{
					return;
				}
				
				if (Transaction.Current == null)
				{
					throw new Exception("No Transaction");
				}
				
				if (Transaction.Current.AddObject(this))
				{
					this.m_SyncCounter++;
				}
				
				this.m_UpgradeIdAndType = value;
			}
		}
		
		int ILevelUpgrade.UpgradeIdAndType
		{
			get
			{
				return this.m_UpgradeIdAndType;
			}
		}
		internal bool SetUpgradeLevel(short value)
		{
			if (this.m_UpgradeLevel == value)
			{
				return false;
			}
			
			this.m_UpgradeLevel = value;
			return true;
		}
		
		/// <summary>
		/// Follows the same transaction and counter rule as UpgradeIdAndType.
		/// </summary>
		public short UpgradeLevel
		{
			set
			{
				if (this.m_UpgradeLevel == value)
				{
					return;
				}
				
				if (Transaction.Current == null)
				{
					throw new Exception("No Transaction");
				}
				
				if (Transaction.Current.AddObject(this))
				{
					this.m_SyncCounter++;
				}
				
				this.m_UpgradeLevel = value;
			}
		}
		
		short ILevelUpgrade.UpgradeLevel
		{
			get
			{
				return this.m_UpgradeLevel;
			}
		}
		internal bool SetResearchStartStep(long value)
		{
			if (this.m_ResearchStartStep == value)
			{
				return false;
			}
			
			this.m_ResearchStartStep = value;
			return true;
		}
		
		/// <summary>
		/// Follows the same transaction and counter rule as UpgradeIdAndType.
		/// </summary>
		public long ResearchStartStep
		{
			set
			{
				if (this.m_ResearchStartStep == value)
				{
					return;
				}
				
				if (Transaction.Current == null)
				{
					throw new Exception("No Transaction");
				}
				
				if (Transaction.Current.AddObject(this))
				{
					this.m_SyncCounter++;
				}
				
				this.m_ResearchStartStep = value;
			}
		}
		
		long ILevelUpgrade.ResearchStartStep
		{
			get
			{
				return this.m_ResearchStartStep;
			}
		}
		internal bool SetSparklingNew(bool value)
		{
			if (this.m_SparklingNew == value)
			{
				return false;
			}
			
			this.m_SparklingNew = value;
			return true;
		}
		
		/// <summary>
		/// Follows the same transaction and counter rule as UpgradeIdAndType.
		/// </summary>
		public bool SparklingNew
		{
			set
			{
				if (this.m_SparklingNew == value)
				{
					return;
				}
				
				if (Transaction.Current == null)
				{
					throw new Exception("No Transaction");
				}
				
				if (Transaction.Current.AddObject(this))
				{
					this.m_SyncCounter++;
				}
				
				this.m_SparklingNew = value;
			}
		}
		
		bool ILevelUpgrade.SparklingNew
		{
			get
			{
				return this.m_SparklingNew;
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
		/// Invokes OnChange only when a listener is attached. Sync never calls this, so notifying
		/// after a sync is left to the caller.
		/// </summary>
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
		/// With two registrations pending, the first call lowers the counter to 1 and returns
		/// false. The second reaches 0 and copies all five fields from the shadow, which replaces
		/// any differing values written through the setters.
		/// </summary>
		bool ISync.Sync()
		{
			this.m_SyncCounter--;
			
			if (this.m_SyncCounter != 0)
			{
				return false;
			}
			
			bool bChanged = false;
			ILevelUpgrade shadow = this.m_ShadowObject;
			
			if (this.m_Id != shadow.Id)
			{
				this.m_Id = shadow.Id;
				bChanged = true;
			}
			
			if (this.m_UpgradeIdAndType != shadow.UpgradeIdAndType)
			{
				this.m_UpgradeIdAndType = shadow.UpgradeIdAndType;
				bChanged = true;
			}
			
			if (this.m_UpgradeLevel != shadow.UpgradeLevel)
			{
				this.m_UpgradeLevel = shadow.UpgradeLevel;
				bChanged = true;
			}
			
			if (this.m_ResearchStartStep != shadow.ResearchStartStep)
			{
				this.m_ResearchStartStep = shadow.ResearchStartStep;
				bChanged = true;
			}
			
			if (this.m_SparklingNew != shadow.SparklingNew)
			{
				this.m_SparklingNew = shadow.SparklingNew;
				bChanged = true;
			}

			return bChanged;
		}
		#endregion
		
		#region ILevelUpgradeChangeable implementation
		
		/// <summary>
		/// Hands out the writable view only inside a transaction and throws otherwise; each setter
		/// still checks for a transaction on its own.
		/// </summary>
		public ILevelUpgradeChangeable Changeable
		{
			get
			{
				if (Transaction.Current == null)
				{
					throw new Exception("No Transaction");
				}
				
				return this;
			}
		}
		
		public event Change OnChange;
		#endregion
	}
}
