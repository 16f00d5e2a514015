/*
 * Holds seven scalar values that mirror a Shadow.SpecialCamp. Internal Set methods each write one
 * value and report whether it differed, and the explicit ISpecialCamp getters are the read path.
 * ISync.Sync lowers m_SyncCounter and, when it lands on zero, copies each differing value from the
 * shadow, returning true if any was copied. OnChange subscribers are invoked by FireChange with a
 * ChangeReason.
 */
using System;
using System.Collections.Generic;
using SyraLin.Network;



namespace GameState
{
	public partial class SpecialCamp
	{
		private long m_Id;
		private uint m_Position;
		private byte m_Level;
		private byte m_Type;
		private byte m_UnitVariation;
		private short m_IdMDItem;
		private long m_SpawnStep;
	}
}



namespace GameState
{
	public partial class SpecialCamp : ISpecialCampChangeable
	{
		/// <summary>
		/// Sync reads every value through this reference. A null shadow passes the constructor but
		/// makes Sync throw NullReferenceException.
		/// </summary>
		private Shadow.SpecialCamp m_ShadowObject;
		private int m_SyncCounter;

		public SpecialCamp(Shadow.SpecialCamp shadow)
		{
			m_ShadowObject = shadow;
		}

		/// <summary>
		/// The same reference that Sync copies from.
		/// </summary>
		public Shadow.SpecialCamp Shadow
		{
			get
			{
				return m_ShadowObject;
			}
		}

		/// <summary>
		/// Returns true only when the value differed: with 7 stored, SetId(7) returns false and
		/// SetId(8) writes and returns true. No transaction or counter is involved.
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

		long ISpecialCamp.Id
		{
			get
			{
				return m_Id;
			}
		}

		internal bool SetPosition(uint value)
		{
			if (m_Position == value)
			{
				return false;
			}
			m_Position = value;
			return true;
		}

		uint ISpecialCamp.Position
		{
			get
			{
				return m_Position;
			}
		}

		internal bool SetLevel(byte value)
		{
			if (m_Level == value)
			{
				return false;
			}
			m_Level = value;
			return true;
		}

		byte ISpecialCamp.Level
		{
			get
			{
				return m_Level;
			}
		}

		internal bool SetType(byte value)
		{
			if (m_Type == value)
			{
				return false;
			}
			m_Type = value;
			return true;
		}

		byte ISpecialCamp.Type
		{
			get
			{
				return m_Type;
			}
		}

		internal bool SetUnitVariation(byte value)
		{
			if (m_UnitVariation == value)
			{
				return false;
			}
			m_UnitVariation = value;
			return true;
		}

		byte ISpecialCamp.UnitVariation
		{
			get
			{
				return m_UnitVariation;
			}
		}

		internal bool SetIdMDItem(short value)
		{
			if (m_IdMDItem == value)
			{
				return false;
			}
			m_IdMDItem = value;
			return true;
		}

		short ISpecialCamp.IdMDItem
		{
			get
			{
				return m_IdMDItem;
			}
		}

		internal bool SetSpawnStep(long value)
		{
			if (m_SpawnStep == value)
			{
				return false;
			}
			m_SpawnStep = value;
			return true;
		}

		long ISpecialCamp.SpawnStep
		{
			get
			{
				return m_SpawnStep;
			}
		}


		/// <summary>
		/// True only while the counter is exactly zero.
		/// </summary>
		internal bool CanSync
		{
			get
			{
				return m_SyncCounter == 0;
			}
		}

		/// <summary>
		/// Null while OnChange has no subscribers, which FireChange checks before invoking.
		/// </summary>
		private Change Change;

		internal void FireChange(ChangeReason reason)
		{
			if (Change != null)
			{
				Change(reason);
			}
		}

		void ISync.FireChange(ChangeReason reason)
		{
			FireChange(reason);
		}

		    /// <summary>
		    /// The counter is lowered before anything else, and only a result of exactly zero lets
		    /// the copy run: 1 becomes 0 and the fields are compared, while 2 becomes 1 and false
		    /// is returned. The result is true if any of the seven values differed from the shadow.
		    /// </summary>
		    bool ISync.Sync()
        {
            m_SyncCounter--;
            if (m_SyncCounter != 0)
            {
                return false;
            }
            bool changed = false;
			if (m_Id != ((ISpecialCamp)m_ShadowObject).Id)
			{
				m_Id = ((ISpecialCamp)m_ShadowObject).Id;
				changed = true;
			}
			if (m_Position != ((ISpecialCamp)m_ShadowObject).Position)
			{
				m_Position = ((ISpecialCamp)m_ShadowObject).Position;
				changed = true;
			}
			if (m_Level != ((ISpecialCamp)m_ShadowObject).Level)
			{
				m_Level = ((ISpecialCamp)m_ShadowObject).Level;
				changed = true;
			}
			if (m_Type != ((ISpecialCamp)m_ShadowObject).Type)
			{
				m_Type = ((ISpecialCamp)m_ShadowObject).Type;
				changed = true;
			}
			if (m_UnitVariation != ((ISpecialCamp)m_ShadowObject).UnitVariation)
			{
				m_UnitVariation = ((ISpecialCamp)m_ShadowObject).UnitVariation;
				changed = true;
			}
			if (m_IdMDItem != ((ISpecialCamp)m_ShadowObject).IdMDItem)
			{
				m_IdMDItem = ((ISpecialCamp)m_ShadowObject).IdMDItem;
				changed = true;
			}
			if (m_SpawnStep != ((ISpecialCamp)m_ShadowObject).SpawnStep)
			{
				m_SpawnStep = ((ISpecialCamp)m_ShadowObject).SpawnStep;
				changed = true;
			}
            return changed;
        }

		/// <summary>
		/// Lock-free subscription: the combined delegate is stored only if Change still holds the
		/// value read, otherwise the loop retries with the newer value.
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
            // Same retry loop using Delegate.Remove. An unknown handler leaves the delegate
            // unchanged.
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
