/*
 * Keeps PlayerStoryEvent objects keyed by int next to a Shadow.PlayerStoryEventListHelper.
 * Internal Insert and Remove edit the dictionary, and GetStoryEvents and AllStoryEvents read it.
 * ISync.Sync lowers m_SyncCounter. When it reaches zero and ForceStoryEventsSync has set the flag,
 * Sync hands the dictionary to the shadow's SyncStoryEvents and returns whether that reported a
 * change.
 */
using System;
using System.Collections.Generic;
using SyraLin.Network;



namespace GameState
{
	public partial class PlayerStoryEventListHelper
	{
		private bool m_SyncStoryEvents;
	}
}



namespace GameState
{
	public partial class PlayerStoryEventListHelper : IPlayerStoryEventListHelperChangeable
	{
		private Shadow.PlayerStoryEventListHelper m_ShadowObject;
		private int m_SyncCounter;

		public PlayerStoryEventListHelper(Shadow.PlayerStoryEventListHelper shadow)
		{
			m_ShadowObject = shadow;
		}

		private global::System.Collections.Generic.Dictionary<int, PlayerStoryEvent> m_StoryEvents = new global::System.Collections.Generic.Dictionary<int, PlayerStoryEvent>();

		/// <summary>
		/// Adds or overwrites, so inserting a key twice keeps only the second event.
		/// </summary>
		internal void InsertStoryEvents(int index, PlayerStoryEvent element)
		{
			m_StoryEvents[index] = element;
		}

		internal void RemoveStoryEvents(int index)
		{
			m_StoryEvents.Remove(index);
		}

		internal void ForceStoryEventsSync()
		{
			m_SyncStoryEvents = true;
		}

		/// <summary>
		/// Returns null rather than throwing for an unknown key.
		/// </summary>
		public PlayerStoryEvent GetStoryEvents(int index)
		{
			PlayerStoryEvent ret;
			if (m_StoryEvents.TryGetValue(index, out ret))
			{
				return ret;
			}
			return null;
		}

		/// <summary>
		/// A live view of the dictionary's values. Editing the dictionary during enumeration throws
		/// InvalidOperationException.
		/// </summary>
		global::System.Collections.Generic.IEnumerable<IPlayerStoryEvent> GameState.IPlayerStoryEventListHelper.AllStoryEvents
		{
			get
			{
				return m_StoryEvents.Values;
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
		    /// False is returned when the counter is not zero or no sync was requested. The flag
		    /// clears only after SyncStoryEvents returns, so a throw keeps the request pending.
		    /// </summary>
		    bool ISync.Sync()
        {
            m_SyncCounter--;
            if (m_SyncCounter != 0)
            {
                return false;
            }
            bool changed = false;
			if (m_SyncStoryEvents)
			{
				changed |= m_ShadowObject.SyncStoryEvents(m_StoryEvents);
				m_SyncStoryEvents = false;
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
