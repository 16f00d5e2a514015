using System.Collections.Generic;

namespace Frontend.Data
{
    /// <summary>
    /// The bases the own player currently supports, kept from the game channel's support events
    /// (full list on connect, then single adds and removes).
    /// </summary>
    public class Support
    {
        private HashSet<long> m_SupportedIds = new HashSet<long>();

        public bool HasSupport(long _id)
        {
            lock (m_SupportedIds)
            {
                return m_SupportedIds.Contains(_id);
            }
        }

        public void OnList(long[] _ids)
        {
            lock (m_SupportedIds)
            {
                m_SupportedIds.Clear();
                if (_ids != null)
                    m_SupportedIds.UnionWith(_ids);
            }
        }

        public void OnAdd(long _id)
        {
            lock (m_SupportedIds)
            {
                m_SupportedIds.Add(_id);
            }
        }

        public void OnRemove(long _id)
        {
            lock (m_SupportedIds)
            {
                m_SupportedIds.Remove(_id);
            }
        }
    }
}
