/*
 * A spatial cell holding scene nodes, each paired with the bounding box read from the node when it
 * was added or last updated. The cell's own box only grows upward in Y as taller nodes are added
 * or updated; removals never lower it. TestNodes culls the stored entry boxes against a frustum,
 * and DeleteAll detaches every node from the cell.
 */
using System;
using System.Collections.Generic;
using SyraLin.Scene.Action;
using SyraLin.Math;

namespace SyraLin.Scene
{
    public class DAQNode
    {
        protected BoundingBox m_Box;
        /// <summary>
        /// Add does not check for duplicates; Delete and UpdateBox act only on the first entry
        /// holding a given node.
        /// </summary>
        private List<Entry> m_Elements = new List<Entry>();

        private struct Entry
        {
            public Node m_Node;
            public BoundingBox m_Box;

            public Entry(Node node, BoundingBox box)
            {
                m_Node = node;
                m_Box = box;
            }
        }

        public DAQNode(BoundingBox box)
        {
            m_Box = box;
        }

        public void Add(Node element)
        {
            m_Elements.Add(new Entry(element, element.Volume));
            m_Box.Max.Y = System.Math.Max(m_Box.Max.Y, element.Volume.Max.Y);
        }

        /// <summary>
        /// Refreshes the entry's box and returns true only when the node's new top exceeds the
        /// cell's top, which is then raised. An unknown node returns false and changes nothing.
        /// </summary>
        public bool UpdateBox(Node element)
        {
            for (int i = 0; i < m_Elements.Count; i++)
            {
                if (m_Elements[i].m_Node == element)
                {
                    m_Elements[i] = new Entry(element, element.Volume);
                    if (m_Box.Max.Y < element.Volume.Max.Y)
                    {
                        m_Box.Max.Y = element.Volume.Max.Y;
                        return true;
                    }
                    else
                        return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Only the entry is removed; the node's DAQIndex and the cell's box are left as they were.
        /// </summary>
        public void Delete(Node element)
        {
            for (int i = 0; i < m_Elements.Count; i++)
            {
                if (m_Elements[i].m_Node == element)
                {
                    m_Elements.RemoveAt(i);
                    return;
                }
            }
        }

        public void DeleteAll()
        {
            for (int i = 0; i < m_Elements.Count; i++)
            {
                // Unlike Delete, each node is also told to leave and has its DAQIndex set to
                // uint.MaxValue before the list is cleared.
                m_Elements[i].m_Node.ForceRemoveFromDAQ();
                m_Elements[i].m_Node.DAQIndex = uint.MaxValue;
            }
            m_Elements.Clear();
        }

        /// <summary>
        /// Raises the cell's top to height only if it is higher. For example, a top of 5 with
        /// height 7 gives a top of 7 and returns true, while height 3 returns false.
        /// </summary>
        public bool UpdateHeight(float height)
        {
            if (m_Box.Max.Y < height)
            {
                m_Box.Max.Y = height;
                return true;
            }
            return false;
        }
        public void GetAll(List<Node> nodes)
        {
            for (int i = 0; i < m_Elements.Count; i++)
            {
                nodes.Add(m_Elements[i].m_Node);
            }
        }

        public void TestNodes(BoundingFrustum frustum, List<Node> nodes)
        {
            for (int i = 0; i < m_Elements.Count; i++)
            {
                if (Geometry.Intersection.CheckCollided(frustum, m_Elements[i].m_Box))
                {
                    nodes.Add(m_Elements[i].m_Node);
                }
            }
        }

        public BoundingBox Box { get { return m_Box; } }
    }

    public struct DAQNodeData
    {
        public int m_NodeLevel;
        public int m_X;
        public int m_Z;

        public DAQNodeData(int level, int x, int z)
        {
            m_NodeLevel = level;
            m_X = x;
            m_Z = z;
        }
    }
}
