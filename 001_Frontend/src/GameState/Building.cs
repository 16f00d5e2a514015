/*
 * Holds thirteen values that mirror a Shadow.Building and offers two ways to change them. Internal
 * Set methods write a field directly and report whether it changed. Public setters require an open
 * Transaction, register the object with it, raise m_SyncCounter when that registration returns
 * true, and then write the field. Reads go through the explicit IBuilding getters. ISync.Sync
 * lowers the counter by one per call and, once it reaches zero, copies every differing value from
 * the shadow back into this object.
 */
using System;
using System.Collections.Generic;
using SyraLin.Network;



namespace GameState
{
	public partial class Building
	{
		private long m_Id;
		private int m_Coord;
		private short m_UpgradeLevel;
		private int m_MDBuildingId;
		private double m_HitpointRatio;
		private long m_BuildStartStep;
		private double m_ResourceAmount;
		private long m_ResourceStep;
		private double m_ResourceStorage;
		private double m_ResourceDelta;
		private bool m_SparklingNew;
		private bool m_IsConstructionRunning;
		private bool m_IsNewCreatedNotification;
	}
}



namespace GameState
{
	public partial class Building : IBuildingChangeable
	{
		/// <summary>
		/// Sync reads every value through this reference. The constructor does not check it, so a
		/// null shadow makes Sync throw NullReferenceException on its first comparison.
		/// </summary>
		private Shadow.Building m_ShadowObject;
		/// <summary>
		/// Each public setter raises this by one when AddObject returns true, and each Sync call
		/// lowers it by one. Sync copies only when it lands on exactly zero, and CanSync reports
		/// whether it is zero right now.
		/// </summary>
		private int m_SyncCounter;

		/// <summary>
		/// Only the shadow is stored here. Every value field keeps its default (0, 0.0 or false)
		/// until a Set method, a public setter or Sync writes it.
		/// </summary>
		public Building(Shadow.Building shadow)
		{
			m_ShadowObject = shadow;
		}

		/// <summary>
		/// Returns the same reference that Sync reads from.
		/// </summary>
		public Shadow.Building Shadow
		{
			get
			{
				return m_ShadowObject;
			}
		}

		/// <summary>
		/// Writes without a transaction and without touching the counter. The result is true only
		/// when the stored value differed: with 5 stored, SetId(5) returns false and SetId(6)
		/// returns true.
		/// </summary>
		internal bool SetId(long value)
		{
			if (m_Id == value)
			{
				return false;
			}
			m_Id = value;
			return true;
		}

		public long Id
		{
			set
			{
				// Assigning the value already stored returns before the transaction check. It
				// therefore neither throws outside a transaction nor registers the object.
				if (m_Id == value)
				{
					return;
				}
				// Any real change needs Transaction.Current. Without one the setter throws and the
				// field keeps its old value.
				if (Transaction.Current == null)
				{
					throw new Exception("No Transaction");
				}
				// The counter rises only when AddObject returns true. For example, a write that
				// gets true and a later write that gets false leave the counter at 1, and one Sync
				// brings it back to 0.
				if (Transaction.Current.AddObject(this))
				{
					m_SyncCounter++;
				}
				// The new value holds only until Sync runs with the counter at zero. Sync then
				// replaces it with the shadow's value wherever the two differ.
				m_Id = value;
			}
		}

		long IBuilding.Id
		{
			get
			{
				return m_Id;
			}
		}

		internal bool SetCoord(int value)
		{
			if (m_Coord == value)
			{
				return false;
			}
			m_Coord = value;
			return true;
		}

		public int Coord
		{
			set
			{
				if (m_Coord == value)
				{
					return;
				}
				if (Transaction.Current == null)
				{
					throw new Exception("No Transaction");
				}
				// Same registration rule as the Id setter: the counter rises only on a true result
				// from AddObject.
				if (Transaction.Current.AddObject(this))
				{
					m_SyncCounter++;
				}
				m_Coord = value;
			}
		}

		int IBuilding.Coord
		{
			get
			{
				return m_Coord;
			}
		}

		internal bool SetUpgradeLevel(short value)
		{
			if (m_UpgradeLevel == value)
			{
				return false;
			}
			m_UpgradeLevel = value;
			return true;
		}

		public short UpgradeLevel
		{
			set
			{
				if (m_UpgradeLevel == value)
				{
					return;
				}
				if (Transaction.Current == null)
				{
					throw new Exception("No Transaction");
				}
				if (Transaction.Current.AddObject(this))
				{
					m_SyncCounter++;
				}
				m_UpgradeLevel = value;
			}
		}

		short IBuilding.UpgradeLevel
		{
			get
			{
				return m_UpgradeLevel;
			}
		}

		internal bool SetMDBuildingId(int value)
		{
			if (m_MDBuildingId == value)
			{
				return false;
			}
			m_MDBuildingId = value;
			return true;
		}

		public int MDBuildingId
		{
			set
			{
				if (m_MDBuildingId == value)
				{
					return;
				}
				if (Transaction.Current == null)
				{
					throw new Exception("No Transaction");
				}
				if (Transaction.Current.AddObject(this))
				{
					m_SyncCounter++;
				}
				m_MDBuildingId = value;
			}
		}

		int IBuilding.MDBuildingId
		{
			get
			{
				return m_MDBuildingId;
			}
		}

		/// <summary>
		/// The == comparison means a NaN never matches the stored value, so a NaN is always written
		/// and reported as a change.
		/// </summary>
		internal bool SetHitpointRatio(double value)
		{
			if (m_HitpointRatio == value)
			{
				return false;
			}
			m_HitpointRatio = value;
			return true;
		}

		public double HitpointRatio
		{
			set
			{
				// With NaN the early return is never taken, so assigning NaN again still needs a
				// transaction and calls AddObject each time.
				if (m_HitpointRatio == value)
				{
					return;
				}
				if (Transaction.Current == null)
				{
					throw new Exception("No Transaction");
				}
				if (Transaction.Current.AddObject(this))
				{
					m_SyncCounter++;
				}
				m_HitpointRatio = value;
			}
		}

		double IBuilding.HitpointRatio
		{
			get
			{
				return m_HitpointRatio;
			}
		}

		internal bool SetBuildStartStep(long value)
		{
			if (m_BuildStartStep == value)
			{
				return false;
			}
			m_BuildStartStep = value;
			return true;
		}

		public long BuildStartStep
		{
			set
			{
				if (m_BuildStartStep == value)
				{
					return;
				}
				if (Transaction.Current == null)
				{
					throw new Exception("No Transaction");
				}
				if (Transaction.Current.AddObject(this))
				{
					m_SyncCounter++;
				}
				m_BuildStartStep = value;
			}
		}

		long IBuilding.BuildStartStep
		{
			get
			{
				return m_BuildStartStep;
			}
		}

		internal bool SetResourceAmount(double value)
		{
			if (m_ResourceAmount == value)
			{
				return false;
			}
			m_ResourceAmount = value;
			return true;
		}

		public double ResourceAmount
		{
			set
			{
				if (m_ResourceAmount == value)
				{
					return;
				}
				if (Transaction.Current == null)
				{
					throw new Exception("No Transaction");
				}
				if (Transaction.Current.AddObject(this))
				{
					m_SyncCounter++;
				}
				m_ResourceAmount = value;
			}
		}

		double IBuilding.ResourceAmount
		{
			get
			{
				return m_ResourceAmount;
			}
		}

		internal bool SetResourceStep(long value)
		{
			if (m_ResourceStep == value)
			{
				return false;
			}
			m_ResourceStep = value;
			return true;
		}

		public long ResourceStep
		{
			set
			{
				if (m_ResourceStep == value)
				{
					return;
				}
				if (Transaction.Current == null)
				{
					throw new Exception("No Transaction");
				}
				if (Transaction.Current.AddObject(this))
				{
					m_SyncCounter++;
				}
				m_ResourceStep = value;
			}
		}

		long IBuilding.ResourceStep
		{
			get
			{
				return m_ResourceStep;
			}
		}

		internal bool SetResourceStorage(double value)
		{
			if (m_ResourceStorage == value)
			{
				return false;
			}
			m_ResourceStorage = value;
			return true;
		}

		/// <summary>
		/// Readable only through IBuilding. Its value comes from SetResourceStorage or from Sync
		/// copying the shadow.
		/// </summary>
		double IBuilding.ResourceStorage
		{
			get
			{
				return m_ResourceStorage;
			}
		}

		internal bool SetResourceDelta(double value)
		{
			if (m_ResourceDelta == value)
			{
				return false;
			}
			m_ResourceDelta = value;
			return true;
		}

		double IBuilding.ResourceDelta
		{
			get
			{
				return m_ResourceDelta;
			}
		}

		internal bool SetSparklingNew(bool value)
		{
			if (m_SparklingNew == value)
			{
				return false;
			}
			m_SparklingNew = value;
			return true;
		}

		public bool SparklingNew
		{
			set
			{
				if (m_SparklingNew == value)
				{
					return;
				}
				if (Transaction.Current == null)
				{
					throw new Exception("No Transaction");
				}
				if (Transaction.Current.AddObject(this))
				{
					m_SyncCounter++;
				}
				m_SparklingNew = value;
			}
		}

		bool IBuilding.SparklingNew
		{
			get
			{
				return m_SparklingNew;
			}
		}

		internal bool SetIsConstructionRunning(bool value)
		{
			if (m_IsConstructionRunning == value)
			{
				return false;
			}
			m_IsConstructionRunning = value;
			return true;
		}

		public bool IsConstructionRunning
		{
			set
			{
				if (m_IsConstructionRunning == value)
				{
					return;
				}
				if (Transaction.Current == null)
				{
					throw new Exception("No Transaction");
				}
				if (Transaction.Current.AddObject(this))
				{
					m_SyncCounter++;
				}
				m_IsConstructionRunning = value;
			}
		}

		bool IBuilding.IsConstructionRunning
		{
			get
			{
				return m_IsConstructionRunning;
			}
		}

		internal bool SetIsNewCreatedNotification(bool value)
		{
			if (m_IsNewCreatedNotification == value)
			{
				return false;
			}
			m_IsNewCreatedNotification = value;
			return true;
		}

		public bool IsNewCreatedNotification
		{
			set
			{
				if (m_IsNewCreatedNotification == value)
				{
					return;
				}
				if (Transaction.Current == null)
				{
					throw new Exception("No Transaction");
				}
				if (Transaction.Current.AddObject(this))
				{
					m_SyncCounter++;
				}
				m_IsNewCreatedNotification = value;
			}
		}

		bool IBuilding.IsNewCreatedNotification
		{
			get
			{
				return m_IsNewCreatedNotification;
			}
		}


		/// <summary>
		/// True only when the counter is exactly zero, meaning no registration from a public setter
		/// is waiting for its Sync call.
		/// </summary>
		internal bool CanSync
		{
			get
			{
				return m_SyncCounter == 0;
			}
		}

		/// <summary>
		/// Backing delegate for OnChange. It is null while nobody is subscribed, which FireChange
		/// checks before invoking.
		/// </summary>
		private Change Change;

		/// <summary>
		/// Calls every subscribed handler in subscription order with the same reason. With no
		/// subscribers it does nothing.
		/// </summary>
		internal void FireChange(ChangeReason reason)
		{
			if (Change != null)
			{
				Change(reason);
			}
		}

		/// <summary>
		/// Routes ISync callers through the same invocation path that internal code uses.
		/// </summary>
		void ISync.FireChange(ChangeReason reason)
		{
			FireChange(reason);
		}

		    /// <summary>
		    /// The counter is lowered first. Any value other than zero returns false without
		    /// reading the shadow: a counter of 2 becomes 1 and nothing is copied, while 1 becomes
		    /// 0 and the copy runs. The result is true if at least one of the thirteen fields
		    /// differed and was overwritten. No event is fired here.
		    /// </summary>
		    bool ISync.Sync()
        {
            m_SyncCounter--;
            if (m_SyncCounter != 0)
            {
                return false;
            }
            bool changed = false;
			// Every value is read through the IBuilding cast, so the shadow's explicit interface
			// getters decide what gets copied.
			if (m_Id != ((IBuilding)m_ShadowObject).Id)
			{
				m_Id = ((IBuilding)m_ShadowObject).Id;
				changed = true;
			}
			if (m_Coord != ((IBuilding)m_ShadowObject).Coord)
			{
				m_Coord = ((IBuilding)m_ShadowObject).Coord;
				changed = true;
			}
			if (m_UpgradeLevel != ((IBuilding)m_ShadowObject).UpgradeLevel)
			{
				m_UpgradeLevel = ((IBuilding)m_ShadowObject).UpgradeLevel;
				changed = true;
			}
			if (m_MDBuildingId != ((IBuilding)m_ShadowObject).MDBuildingId)
			{
				m_MDBuildingId = ((IBuilding)m_ShadowObject).MDBuildingId;
				changed = true;
			}
			// The double fields compare with !=, so a NaN on either side always counts as a
			// difference and sets changed.
			if (m_HitpointRatio != ((IBuilding)m_ShadowObject).HitpointRatio)
			{
				m_HitpointRatio = ((IBuilding)m_ShadowObject).HitpointRatio;
				changed = true;
			}
			if (m_BuildStartStep != ((IBuilding)m_ShadowObject).BuildStartStep)
			{
				m_BuildStartStep = ((IBuilding)m_ShadowObject).BuildStartStep;
				changed = true;
			}
			if (m_ResourceAmount != ((IBuilding)m_ShadowObject).ResourceAmount)
			{
				m_ResourceAmount = ((IBuilding)m_ShadowObject).ResourceAmount;
				changed = true;
			}
			if (m_ResourceStep != ((IBuilding)m_ShadowObject).ResourceStep)
			{
				m_ResourceStep = ((IBuilding)m_ShadowObject).ResourceStep;
				changed = true;
			}
			if (m_ResourceStorage != ((IBuilding)m_ShadowObject).ResourceStorage)
			{
				m_ResourceStorage = ((IBuilding)m_ShadowObject).ResourceStorage;
				changed = true;
			}
			if (m_ResourceDelta != ((IBuilding)m_ShadowObject).ResourceDelta)
			{
				m_ResourceDelta = ((IBuilding)m_ShadowObject).ResourceDelta;
				changed = true;
			}
			if (m_SparklingNew != ((IBuilding)m_ShadowObject).SparklingNew)
			{
				m_SparklingNew = ((IBuilding)m_ShadowObject).SparklingNew;
				changed = true;
			}
			if (m_IsConstructionRunning != ((IBuilding)m_ShadowObject).IsConstructionRunning)
			{
				m_IsConstructionRunning = ((IBuilding)m_ShadowObject).IsConstructionRunning;
				changed = true;
			}
			if (m_IsNewCreatedNotification != ((IBuilding)m_ShadowObject).IsNewCreatedNotification)
			{
				m_IsNewCreatedNotification = ((IBuilding)m_ShadowObject).IsNewCreatedNotification;
				changed = true;
			}
            return changed;
        }

		/// <summary>
		/// Returns this same object typed as IBuildingChangeable, but only inside a transaction.
		/// Outside one it throws, so callers must open a transaction before asking for the writable
		/// view.
		/// </summary>
		public IBuildingChangeable Changeable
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

		/// <summary>
		/// Subscribing takes no lock. The loop reads the current delegate, builds a combined one,
		/// and stores it only if Change still holds the value read. If another thread swapped it in
		/// between, CompareExchange returns that other value and the loop retries.
		/// </summary>
		public event Change OnChange
        {
            add
            {
	            Change oldValue, old;
	            do
	            {
	                oldValue = this.Change;
	                var newValue = (Change)global::System.Delegate.Combine(oldValue, value);
	                old = global::System.Threading.Interlocked.CompareExchange(ref this.Change, newValue, oldValue);
	            }
	            while (old != oldValue);
            }
            // Works like add but uses Delegate.Remove. Removing a handler that is not subscribed
            // produces the same delegate, so without contention the loop ends after one pass.
            remove
            {
				Change oldValue, old;
				do
				{
					oldValue = this.Change;
					var newValue = (Change)global::System.Delegate.Remove(oldValue, value);
					old = global::System.Threading.Interlocked.CompareExchange(ref this.Change, newValue, oldValue);
				}
				while (old != oldValue);
            }
        }
    }
}
