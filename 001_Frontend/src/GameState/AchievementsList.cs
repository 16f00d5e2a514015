/*
 * Client-side view of a keyed set of player achievements, which its paired shadow list edits and
 * reconciles. While CanSync holds, the shadow calls InsertAchievements and RemoveAchievements
 * directly; otherwise it calls ForceAchievementsSync. ISync.Sync then lets the shadow rebuild the
 * dictionary once the counter reaches zero. Listeners subscribe through OnChange and are invoked
 * by FireChange.
 */
using System;
using System.Collections.Generic;
using SyraLin.Network;



namespace GameState
{
	public partial class AchievementsList
	{
		private bool m_SyncAchievements;
	}
}



namespace GameState
{
	public partial class AchievementsList : IAchievementsListChangeable
	{
		private Shadow.AchievementsList m_ShadowObject;
		/// <summary>
		/// Direct edits are allowed only while this is zero. ISync.Sync decrements it and does its
		/// work only when the result is zero.
		/// </summary>
		private int m_SyncCounter;

		public AchievementsList(Shadow.AchievementsList shadow)
		{
			m_ShadowObject = shadow;
		}

		private global::System.Collections.Generic.Dictionary<int, PlayerAchievement> m_Achievements = new global::System.Collections.Generic.Dictionary<int, PlayerAchievement>();

		internal void InsertAchievements(int index, PlayerAchievement element)
		{
			// Indexer assignment replaces an existing id instead of throwing as Add would.
			m_Achievements[index] = element;
		}

		internal void RemoveAchievements(int index)
		{
			m_Achievements.Remove(index);
		}

		internal void ForceAchievementsSync()
		{
			m_SyncAchievements = true;
		}

		public PlayerAchievement GetAchievements(int index)
		{
			PlayerAchievement ret;
			if (m_Achievements.TryGetValue(index, out ret))
			{
				return ret;
			}
			// A missing id yields null rather than an exception.
			return null;
		}

		global::System.Collections.Generic.IEnumerable<IPlayerAchievement> GameState.IAchievementsList.AllAchievements
		{
			get
			{
				return m_Achievements.Values;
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
			if (m_SyncAchievements)
			{
				changed |= m_ShadowObject.SyncAchievements(m_Achievements);
				m_SyncAchievements = false;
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
	                // Retries until no other thread replaced Change between the read and the
	                // exchange, so concurrent subscriptions are not lost.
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
