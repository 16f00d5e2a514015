/*
 * Keeps story events in a dictionary keyed by a 64-bit index and hands that dictionary to the
 * shadow to reconcile. Insert and remove edit the map directly. ForceStoryEventsSync marks the map
 * dirty, so the next Sync that brings the counter to zero calls the shadow and then clears the
 * mark.
 */
namespace GameState
{
    using System;
    using System.Collections.Generic;
    using SyraLin.Network;

    public class StoryEventHelper
        : IStoryEventHelperChangeable, IStoryEventHelper, ISync
    {
        public StoryEventHelper(Shadow.StoryEventHelper shadow)
        {
            m_ShadowObject = shadow;
        }

        #region StoryEvents

        /// <summary>
        /// Uses the indexer, so an existing index is replaced instead of throwing.
        /// </summary>
        internal void InsertStoryEvents(Int64 index, StoryEvent element)
        {
            m_StoryEvents[index] = element;
        }

        /// <summary>
        /// Removing an index that is absent does nothing.
        /// </summary>
        internal void RemoveStoryEvents(Int64 index)
        {
            m_StoryEvents.Remove(index);
        }

        internal void ForceStoryEventsSync()
        {
            m_SyncStoryEvents = true;
        }

        private Dictionary<Int64, StoryEvent> m_StoryEvents = new Dictionary<long, StoryEvent>();

        private bool m_SyncStoryEvents;

        /// <summary>
        /// Returns null instead of throwing when the index is missing.
        /// </summary>
        public StoryEvent GetStoryEvents(Int64 index)
        {
            StoryEvent value;
            if (m_StoryEvents.TryGetValue(index, out value))
            {
                return value;
            }

            return null;
        }

        /// <summary>
        /// Returns the live value collection, so inserting or removing while a caller enumerates it
        /// throws InvalidOperationException.
        /// </summary>
        IEnumerable<IStoryEvent> IStoryEventHelper.AllStoryEvents
        {
            get
            {
                return m_StoryEvents.Values;
            }
        }

        #endregion

        private GameState.Shadow.StoryEventHelper m_ShadowObject;
        internal bool CanSync
        {
            get
            { return this.m_SyncCounter == 0; }
        }

        public event SyraLin.Network.Change OnChange;

        internal void FireChange(SyraLin.Network.ChangeReason reason)
        {
            if (this.OnChange != null)
            {
                this.OnChange(reason);
            }
        }

        void ISync.FireChange(SyraLin.Network.ChangeReason reason)
        {
            this.FireChange(reason);
        }

		private Int32 m_SyncCounter;
        bool ISync.Sync()
        {
			--this.m_SyncCounter;
            if (this.m_SyncCounter != 0)
            {
                return false;
            }

            var changes = false;

            // The flag is cleared only after the shadow call returns, so a throwing call leaves it
            // set for the next pass. If the counter does not reach zero, the flag stays pending.
            if (m_SyncStoryEvents)
            {
                changes |= m_ShadowObject.SyncStoryEvents(m_StoryEvents);
                m_SyncStoryEvents = false;
            }

            return changes;
        }
    } // class StoryEventHelper
} // namespace GameState
