/*
 * Mirrors a collection of story events keyed by long id and keeps a paired
 * GameState.StoryEventHelper client object in step with it. ParseUpdateData reads tags until a
 * zero tag. One tag adds or updates an event and then hands the rest of that event's data to the
 * child's own ParseUpdateData. Another tag removes an event. Each membership change is applied to
 * the client object directly when it allows syncing, and otherwise it is flagged for a full
 * resync. SyncStoryEvents then reconciles the client's dictionary against this one.
 */
using System.Collections.Generic;
using System.IO;
using GameState.Shadow;
using SyraLin.Network;

namespace GameState.Shadow
{
    public class StoryEventHelper : IStoryEventHelper
    {
        /// <summary>
        /// Holds the child objects whose update streams are parsed here. SyncStoryEvents copies
        /// this key set onto the client dictionary.
        /// </summary>
        private Dictionary<long, StoryEvent> m_StoryEvents = new Dictionary<long, StoryEvent>();

        private GameState.StoryEventHelper m_ClientObject;

        public StoryEventHelper()
        {
            m_ClientObject = new GameState.StoryEventHelper(this);
        }

        public GameState.StoryEventHelper ClientObject
        {
            get
            {
                return m_ClientObject;
            }
        }



        /// <summary>
        /// The caller may pass null for changedObjects. Child parses receive the same set, so
        /// changed children add themselves independently of this object.
        /// </summary>
        internal void ParseUpdateData(BinaryReader reader, HashSet<ISync> changedObjects)
        {
            var changed = false;
            // read until NULL-terminate
            while (true)
            {
                var nextField = reader.ReadUInt32();
                switch (nextField)
                {
                    case 0: // NULL terminate
                        if (changed && changedObjects != null)
                        {
                            changedObjects.Add(m_ClientObject);
                        }
                        return;
                    case 2228195732: //story_events
                        // After this id the stream carries the child's own tagged fields, ended by
                        // its own zero tag. The entry is created before that parse so the child
                        // data always has a target.
                        var storyEventId = reader.ReadInt64();
                        StoryEvent storyEvent;
                        if (!m_StoryEvents.TryGetValue(storyEventId, out storyEvent))
                        {
                            // For an id not yet held here, the child the client object already has
                            // for it is reused through its Shadow, which keeps both sides on the
                            // same pair. A new child is made only if the client has none.
                            GameState.StoryEvent receive = (null == m_ClientObject ? null : m_ClientObject.GetStoryEvents(storyEventId));
                            if (null != receive)
                            {
                                storyEvent = receive.Shadow;
                            }
                            else
                            {
                                storyEvent = new StoryEvent();
                            }

                            m_StoryEvents.Add(storyEventId, storyEvent);
                            if (null != m_ClientObject)
                            {
                                if (m_ClientObject.CanSync)
                                {
                                    m_ClientObject.InsertStoryEvents(storyEventId, storyEvent.ClientObject);
                                }
                                else // we can not insert nothing, that would lead us to an non existing object state.
                                {
                                    m_ClientObject.ForceStoryEventsSync();
                                }
                            }
                            // A new id counts as a change even when the client was only flagged
                            // for a full sync rather than given the entry.
                            changed = true;
                        }

                        // This also runs for ids already present, so a repeated id just updates
                        // the existing child.
                        storyEvent.ParseUpdateData(reader, changedObjects);
                        break;
                    case 1770874655: //story_events
                        var removedStoryEventId = reader.ReadInt64();
                        // An id that is not present is ignored, so a repeated removal neither
                        // touches the client nor marks a change.
                        if (m_StoryEvents.Remove(removedStoryEventId))
                        {
                            if (m_ClientObject.CanSync)
                            {
                                m_ClientObject.RemoveStoryEvents(removedStoryEventId);
                            }
                            else
                            {
                                m_ClientObject.ForceStoryEventsSync();
                            }
                            changed = true;
                        }
                        break;
                }
            }
        }

        IEnumerable<IStoryEvent> IStoryEventHelper.AllStoryEvents
        {
            get
            {
                // Returns the dictionary's live value view, so later adds and removals show up in
                // an enumeration taken earlier.
                return m_StoryEvents.Values;
            }
        }

        /// <summary>
        /// Makes the client dictionary's keys match the keys here. For example, with {1,2} here and
        /// {2,3} on the client, 1 is added, 3 is removed and the result is true. A key present on
        /// both sides keeps its existing client value.
        /// </summary>
        internal bool SyncStoryEvents(Dictionary<long, GameState.StoryEvent> clientContainer)
        {
            var changed = false;
            foreach(var kv in m_StoryEvents)
            {
                if(!clientContainer.ContainsKey(kv.Key))
                {
                    changed = true;
                    clientContainer.Add(kv.Key, kv.Value.ClientObject);
                }
            }

            // Keys are collected first and removed afterwards, because removing from a Dictionary
            // while enumerating it throws.
            var removeOnClient = new List<long >();
            foreach(var kv in clientContainer)
            {
                if(!m_StoryEvents.ContainsKey(kv.Key))
                {
                    changed = true;
                    removeOnClient.Add(kv.Key);
                }
            }
            foreach(var rkv in removeOnClient)
            {
                clientContainer.Remove(rkv);
            }
            return changed; // tell sync method to sync the sub-objects if something has changed to make sure they are synced correctly
        }

        /**
         * Notifies client about object change
         */
        public event Change OnChange;
    }
}
