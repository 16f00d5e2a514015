/*
 * Caches name-path lookups in two maps that share CacheEntry objects: one keyed by path for
 * unique-node searches, and one keyed by node. Each entry also holds lists of nodes found along a
 * path, starting from its node. RemoveUniqueNodes takes a set of changed nodes and drops every
 * entry whose node is affected from both maps. Surviving entries lose only their path lists, and
 * cached misses are dropped so those paths are searched again.
 */
using System.Collections.Generic;
using System.Linq;

namespace Magma.NUI
{
    /// <summary>
    /// Caches nodes found by name path.
    /// </summary>
    internal class NodeNameCache
    {
        private Dictionary<string, CacheEntry> m_UniqueNodeByString =
            new Dictionary<string, CacheEntry>();

        private Dictionary<Node, CacheEntry> m_UniqueNodeByNode =
            new Dictionary<Node, CacheEntry>();

        private class CacheEntry
        {
            public Node m_UniqueNode = null;
            public string m_UniqueNodePath = null;
            public Dictionary<string, List<Node>> m_NodeByString =
                new Dictionary<string, List<Node>>();
        }

        public NodeNameCache()
        {
        }

        /// <summary>
        /// A path cached as a miss returns true with unique set to null, meaning the search was
        /// already done and found nothing; a path never cached returns false.
        /// </summary>
        public bool GetUniqueNode(string path, out Node unique)
        {
            unique = null;
            CacheEntry entry = null;
            bool result = m_UniqueNodeByString.TryGetValue(path, out entry);
            if (entry != null) unique = entry.m_UniqueNode;
            return result;
        }

        /// <summary>
        /// A null node stores null under the path, which records a miss. A node already cached
        /// keeps its entry, and its stored path is replaced, while the old path key still points at
        /// the same entry.
        /// </summary>
        public void AddUniqueNode(string path, Node unique)
        {
            CacheEntry entry = null;
            if (unique != null)
            {
                if (!m_UniqueNodeByNode.TryGetValue(unique, out entry))
                {
                    entry = new CacheEntry() {m_UniqueNode = unique};
                    m_UniqueNodeByNode.Add(unique, entry);
                }
                entry.m_UniqueNodePath = path;
            }
            m_UniqueNodeByString[path] = entry;
        }


        public void RemoveUniqueNodes(HashSet<Node> changedNodes)
        {
            foreach (CacheEntry entry in m_UniqueNodeByNode.Values.ToArray())
            {
                if (NuiManager.Instance.IsAnyNodeParentOfOrDetachedFromRootWindow(changedNodes, entry.m_UniqueNode))
                {
                    // If the node was removed, invalidate this cache entry
                    m_UniqueNodeByNode.Remove(entry.m_UniqueNode);
                    if (entry.m_UniqueNodePath != null)
                    {
                        m_UniqueNodeByString.Remove(entry.m_UniqueNodePath);
                    }
                }
                else
                {
                    // If no node was changed, we can keep the node instance,
                    // but the node lists for each path need to be removed
                    entry.m_NodeByString.Clear();
                }
            }

            // Drops cached misses and paths of removed entries so those paths are searched again.
            foreach (var kvPair in m_UniqueNodeByString.ToArray())
            {
                // If there is no live entry for the path, remove the string key
                if (kvPair.Value == null || !m_UniqueNodeByNode.ContainsKey(kvPair.Value.m_UniqueNode))
                    m_UniqueNodeByString.Remove(kvPair.Key);
            }
        }

        /// <summary>
        /// Returns null both when the start node has no entry and when the path has not been cached
        /// for that node.
        /// </summary>
        public List<Node> GetNodes(Node start, string path)
        {
            List<Node> result = null;
            CacheEntry entry = null;
            if (!m_UniqueNodeByNode.TryGetValue(start, out entry)) return null;
            entry.m_NodeByString.TryGetValue(path, out result);
            return result;
        }

        /// <summary>
        /// Creates an entry for the start node when needed, with no unique path, so it is reachable
        /// only by node; a later call with the same path replaces the stored list.
        /// </summary>
        public void AddNodes(Node start, string path, List<Node> nodes)
        {
            CacheEntry entry = null;
            if (!m_UniqueNodeByNode.TryGetValue(start, out entry))
            {
                entry = new CacheEntry() {m_UniqueNode = start};
                m_UniqueNodeByNode.Add(start, entry);
            }
            entry.m_NodeByString[path] = nodes;
        }
    }
}
