/*
 * Keeps the copy of a keyed achievement set decoded from a binary update stream, and passes
 * membership changes to the client list that its constructor creates. ParseUpdateData reads tagged
 * records until a zero tag, adds or removes entries, and hands each entry's payload to
 * PlayerAchievement.ParseUpdateData. When the client list cannot sync, it is only flagged, and
 * SyncAchievements later brings its dictionary in line with this one.
 */
using System.Collections.Generic;
using SyraLin.Network;
using System.IO;

namespace GameState
{
    namespace Shadow
    {
        public class AchievementsList : IAchievementsList
        {
            public AchievementsList()
            {
                m_ClientObject = new GameState.AchievementsList(this);
            }
            public GameState.AchievementsList ClientObject
            {
                get { return m_ClientObject; }
            }

            internal void ParseUpdateData(BinaryReader reader, System.Collections.Generic.HashSet<SyraLin.Network.ISync> changedObjects)
            {
                bool changed = false;
                while (true)
                {
                    uint member = reader.ReadUInt32();
                    switch (member)
                    {
                        case 3373507846: // m_Achievements
                            {
                                int id = reader.ReadInt32();
                                PlayerAchievement value;
                                if (m_Achievements.TryGetValue(id, out value) == false)
                                {
                                    // If the client still holds this id, that entry's Shadow is
                                    // reused, so the client object keeps its identity instead of
                                    // being replaced.
                                    var clientObj = m_ClientObject == null ? null : m_ClientObject.GetAchievements(id);
                                    if (clientObj != null)
                                        value = clientObj.Shadow;
                                    else
                                        value = new PlayerAchievement();
                                    m_Achievements.Add(id, value);
                                    if (m_ClientObject != null)
                                    {
                                        // The client is updated at once only when it allows it.
                                        // Otherwise the flag makes the client's ISync.Sync call
                                        // SyncAchievements.
                                        if (m_ClientObject.CanSync)
                                            m_ClientObject.InsertAchievements(id, value.ClientObject);
                                        else
                                            m_ClientObject.ForceAchievementsSync();
                                    }
                                    changed = true;
                                }
                                // Runs for new and existing ids alike. changed covers only
                                // membership; edits inside an entry go through that entry, which
                                // gets the same changedObjects set.
                                value.ParseUpdateData(reader, changedObjects);
                                break;
                            }
                        case 2009155907: // m_Achievements
                            {
                                int id = reader.ReadInt32();
                                if (m_Achievements.Remove(id))
                                {
                                    if (m_ClientObject.CanSync)
                                        m_ClientObject.RemoveAchievements(id);
                                    else
                                        m_ClientObject.ForceAchievementsSync();
                                    changed = true;
                                }
                                break;
                            }
                        case 0:
                            // A zero tag ends the record. The client list is reported at most once
                            // per call, and only if an entry was added or removed.
                            if (changed && changedObjects != null)
                                changedObjects.Add(m_ClientObject);
                            return;
                    }
                }
            }


            IEnumerable<IPlayerAchievement> IAchievementsList.AllAchievements { get { return m_Achievements.Values; } }
            private System.Collections.Generic.Dictionary<int, PlayerAchievement> m_Achievements = new Dictionary<int, PlayerAchievement>();
            public event SyraLin.Network.Change OnChange;
            private GameState.AchievementsList m_ClientObject;
            internal bool SyncAchievements(System.Collections.Generic.Dictionary<int, GameState.PlayerAchievement> clientContainer)
            {
                bool changed = false;
                foreach (var entry in m_Achievements)
                {
                    if (clientContainer.ContainsKey(entry.Key) == false)
                    {
                        changed = true;
                        clientContainer.Add(entry.Key, entry.Value.ClientObject);
                    }
                }
                // Ids to drop are collected first because removing from a dictionary while
                // enumerating its Keys throws InvalidOperationException.
                List<int> todel = new List<int>();
                foreach (var id in clientContainer.Keys)
                {
                    if (m_Achievements.ContainsKey(id) == false)
                    {
                        changed = true;
                        todel.Add(id);
                    }
                }
                foreach (int id in todel)
                    clientContainer.Remove(id);
                // Example: shadow ids {1, 2} and client ids {2, 3} add id 1, remove id 3 and
                // return true. An id present in both is left untouched even if its object differs.
                return changed;
            }
        }
    }
}
