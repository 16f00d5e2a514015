/*
 * Holds three scalar values, a keyed set of SpecialCamp objects and an int array alongside a
 * Shadow.PlayerFTUE. Values are written through internal Set, Insert and Remove methods and read
 * through explicit IPlayerFTUE members. ISync.Sync lowers m_SyncCounter and, at zero, copies
 * differing scalars from the shadow. The camp dictionary is handed to the shadow's
 * SyncPersonalCamps only after ForcePersonalCampsSync has raised a flag.
 */
using System;
using System.Collections.Generic;
using SyraLin.Network;



namespace GameState
{
	public partial class PlayerFTUE
	{
		private sbyte m_CurrentBubble;
		private long m_Player;
		private long m_Alliance;
		/// <summary>
		/// ForcePersonalCampsSync sets this, and Sync clears it after passing the camps to the
		/// shadow, so each request leads to one camp sync.
		/// </summary>
		private bool m_SyncPersonalCamps;
		private int[] m_BlockCoord;
	}
}



namespace GameState
{
	public partial class PlayerFTUE : IPlayerFTUEChangeable
	{
		private Shadow.PlayerFTUE m_ShadowObject;
		private int m_SyncCounter;

		public PlayerFTUE(Shadow.PlayerFTUE shadow)
		{
			m_ShadowObject = shadow;
		}

		internal bool SetCurrentBubble(sbyte value)
		{
			if (m_CurrentBubble == value)
			{
				return false;
			}
			m_CurrentBubble = value;
			return true;
		}

		sbyte IPlayerFTUE.CurrentBubble
		{
			get
			{
				return m_CurrentBubble;
			}
		}

		internal bool SetPlayer(long value)
		{
			if (m_Player == value)
			{
				return false;
			}
			m_Player = value;
			return true;
		}

		long IPlayerFTUE.Player
		{
			get
			{
				return m_Player;
			}
		}

		internal bool SetAlliance(long value)
		{
			if (m_Alliance == value)
			{
				return false;
			}
			m_Alliance = value;
			return true;
		}

		long IPlayerFTUE.Alliance
		{
			get
			{
				return m_Alliance;
			}
		}

		private global::System.Collections.Generic.Dictionary<long, SpecialCamp> m_PersonalCamps = new global::System.Collections.Generic.Dictionary<long, SpecialCamp>();

		/// <summary>
		/// Indexer assignment adds or replaces. Inserting an existing key overwrites the earlier
		/// camp instead of throwing.
		/// </summary>
		internal void InsertPersonalCamps(long index, SpecialCamp element)
		{
			m_PersonalCamps[index] = element;
		}

		/// <summary>
		/// Removing a key that is not present does nothing.
		/// </summary>
		internal void RemovePersonalCamps(long index)
		{
			m_PersonalCamps.Remove(index);
		}

		internal void ForcePersonalCampsSync()
		{
			m_SyncPersonalCamps = true;
		}

		/// <summary>
		/// Returns null rather than throwing when the key is missing.
		/// </summary>
		public SpecialCamp GetPersonalCamps(long index)
		{
			SpecialCamp ret;
			if (m_PersonalCamps.TryGetValue(index, out ret))
			{
				return ret;
			}
			return null;
		}

		/// <summary>
		/// The value collection is a live view that reflects later inserts and removals. Changing
		/// the dictionary while enumerating it throws InvalidOperationException.
		/// </summary>
		global::System.Collections.Generic.IEnumerable<ISpecialCamp> GameState.IPlayerFTUE.AllPersonalCamps
		{
			get
			{
				return m_PersonalCamps.Values;
			}
		}

		/// <summary>
		/// Stores a copy, so later edits to the caller's array do not reach this object. Null is
		/// kept as null, and the result is always true, even when the contents are equal.
		/// </summary>
		internal bool SetBlockCoord(int[] value)
		{
			m_BlockCoord = value != null ? (int[])value.Clone() : null;
			return true;
		}
		

		/// <summary>
		/// Returns the stored array itself, so a caller that edits it changes this object's copy.
		/// </summary>
		public int[] BlockCoord
		{
			get
			{
				return m_BlockCoord;
			}
		}


		internal bool CanSync
		{
			get
			{
				return m_SyncCounter == 0;
			}
		}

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

		    bool ISync.Sync()
        {
            m_SyncCounter--;
            if (m_SyncCounter != 0)
            {
                return false;
            }
            bool changed = false;
			if (m_CurrentBubble != ((IPlayerFTUE)m_ShadowObject).CurrentBubble)
			{
				m_CurrentBubble = ((IPlayerFTUE)m_ShadowObject).CurrentBubble;
				changed = true;
			}
			if (m_Player != ((IPlayerFTUE)m_ShadowObject).Player)
			{
				m_Player = ((IPlayerFTUE)m_ShadowObject).Player;
				changed = true;
			}
			if (m_Alliance != ((IPlayerFTUE)m_ShadowObject).Alliance)
			{
				m_Alliance = ((IPlayerFTUE)m_ShadowObject).Alliance;
				changed = true;
			}
			// The dictionary itself is passed to SyncPersonalCamps, and its bool result is ORed
			// into changed. If that call throws, the flag stays set.
			if (m_SyncPersonalCamps)
			{
				changed |= m_ShadowObject.SyncPersonalCamps(m_PersonalCamps);
				m_SyncPersonalCamps = false;
			}
            return changed;
        }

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
