/*
 * Keeps PlayerMission objects keyed by long next to a Shadow.PlayerMissionListHelper. Internal
 * Insert and Remove edit the dictionary, GetPlayerMissions looks one up, and the explicit
 * interface exposes its values and keys. ISync.Sync lowers m_SyncCounter. Once the counter is zero
 * and ForcePlayerMissionsSync has set the flag, Sync passes the dictionary to the shadow's
 * SyncPlayerMissions and returns what that reports.
 */
using System;
using System.Collections.Generic;
using SyraLin.Network;



namespace GameState
{
	public partial class PlayerMissionListHelper
	{
		private bool m_SyncPlayerMissions;
	}
}



namespace GameState
{
	public partial class PlayerMissionListHelper : IPlayerMissionListHelperChangeable
	{
		private Shadow.PlayerMissionListHelper m_ShadowObject;
		private int m_SyncCounter;

		public PlayerMissionListHelper(Shadow.PlayerMissionListHelper shadow)
		{
			m_ShadowObject = shadow;
		}

		private global::System.Collections.Generic.Dictionary<long, PlayerMission> m_PlayerMissions = new global::System.Collections.Generic.Dictionary<long, PlayerMission>();

		/// <summary>
		/// Adds or overwrites, so a second insert with the same key replaces the first mission.
		/// </summary>
		internal void InsertPlayerMissions(long index, PlayerMission element)
		{
			m_PlayerMissions[index] = element;
		}

		internal void RemovePlayerMissions(long index)
		{
			m_PlayerMissions.Remove(index);
		}

		internal void ForcePlayerMissionsSync()
		{
			m_SyncPlayerMissions = true;
		}

		/// <summary>
		/// Returns null instead of throwing when the key is missing.
		/// </summary>
		public PlayerMission GetPlayerMissions(long index)
		{
			PlayerMission ret;
			if (m_PlayerMissions.TryGetValue(index, out ret))
			{
				return ret;
			}
			return null;
		}

		global::System.Collections.Generic.IEnumerable<IPlayerMission> GameState.IPlayerMissionListHelper.AllPlayerMissions
		{
			get
			{
				return m_PlayerMissions.Values;
			}
		}

		/// <summary>
		/// A live keys view over the same dictionary, so it tracks later inserts and removals.
		/// </summary>
		global::System.Collections.Generic.IEnumerable<long> GameState.IPlayerMissionListHelper.AllPlayerMissionsKeys
		{
			get
			{
				return m_PlayerMissions.Keys;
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

		    /// <summary>
		    /// Returns false when the counter does not land on zero or no sync was requested. The
		    /// flag is cleared only after the shadow call returns, so an exception there leaves the
		    /// request pending.
		    /// </summary>
		    bool ISync.Sync()
        {
            m_SyncCounter--;
            if (m_SyncCounter != 0)
            {
                return false;
            }
            bool changed = false;
			if (m_SyncPlayerMissions)
			{
				changed |= m_ShadowObject.SyncPlayerMissions(m_PlayerMissions);
				m_SyncPlayerMissions = false;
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
