/*
 * Keeps per-node design data, keyed by node name, for an owning node tree. In tool mode, Update
 * walks the owner's tree with CollectKeys, drops entries whose names no longer match any node, and
 * adds entries for new names. It also keeps each entry's node type in step, then raises
 * OnDataUpdated whatever the mode. Deserialize rebuilds the map from a binary stream. DeepCopy
 * gives an independent copy and ReferenceClone one that shares the map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Magma.Shared;
using SyraLin.Math;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Xml.Serialization;
using System.Runtime.Serialization.Json;

namespace Magma.NUI
{
    public class DesignData
    {
        public DesignData()
        {
            Data = new Dictionary<string, NodeData>();
        }

        /// <summary>
        /// Used by ReferenceClone, so the new instance wraps the given dictionary itself rather
        /// than a copy of it.
        /// </summary>
        private DesignData(Dictionary<string, NodeData> _data)
        {
            Data = _data;
        }

        public Dictionary<string, NodeData> Data { get; private set; }

        [XmlIgnore]
        public Node Owner { get; internal set; }

        public event EventHandler OnDataUpdated;

        public void Update()
        {
            if (Owner != null && NuiManager.s_eMode == NuiManager.EMode.Tool)
            {
                List<Tuple<NodeType,string>> allKeys = new List<Tuple<NodeType, string>>();
                // Removals are gathered here and applied after the loop, because removing from a
                // Dictionary while enumerating it throws.
                List<string> keysToRemove = new List<string>();

                CollectKeys(Owner, allKeys);

                foreach (KeyValuePair<string, NodeData> designProperty in Data)
                {

                    bool nameFound = false;
                    foreach (Tuple<NodeType, string> key in allKeys)
                    {
                        if (key.Item2 == designProperty.Key)
                        {
                            nameFound = true;
                            break;
                        }
                    }
                    

                    if (!nameFound)
                    {
                        keysToRemove.Add(designProperty.Key);
                    }
                }


                foreach (string key in keysToRemove)
                {
                    Data.Remove(key);
                }

                // If two nodes share a name but differ in type, both tuples are collected and the
                // later one in tree order sets the entry's type; for example (Button, "X") then
                // (Choice, "X") leaves Data["X"] typed Choice.
                foreach (Tuple<NodeType, string> key in allKeys)
                {
                    if (!Data.ContainsKey(key.Item2))
                    {
                        Data[key.Item2] = new NodeData(key.Item1);
                    }
                    else
                        if (Data[key.Item2].NodeType != key.Item1)
                        {
                            Data[key.Item2].NodeType = key.Item1;
                        }

                }
            }

            // Raised even when the sync above was skipped, so listeners hear about every Update
            // call.
            if (OnDataUpdated != null)
            {
                OnDataUpdated(this, EventArgs.Empty);
            }

        }

        private void CollectKeys(Node node, List<Tuple<NodeType,string>> keys)
        {
            // Tuple equality compares by value, so the Contains check drops a repeat of the same
            // type and name. Unnamed nodes add no key, but their children are still visited.
            Tuple<NodeType, string> nodeKey = new Tuple<NodeType, string>(node.Type, node.Name);

            if (!string.IsNullOrEmpty(node.Name) && !keys.Contains(nodeKey))
            {
                keys.Add(nodeKey);
            }

            if (node is Group)
            {
                foreach (Node child in (node as Group).Children)
                {
                    CollectKeys(child, keys);
                }
            }
        }

        /// <summary>
        /// Reads a version int, then a count and that many name/NodeData pairs. Old contents are
        /// cleared first, and entries whose NodeData holds no values are not kept.
        /// </summary>
        internal void Deserialize(BinaryReader reader)
        {
            int designDataVersion = reader.ReadInt32();

            Data.Clear();

            int dataCount = reader.ReadInt32();
            for (int i = 0; i < dataCount; i++)
            {
                string dataName = reader.ReadString();

                NodeData nodeData = NodeData.Deserialize(reader);

                if (nodeData.Data.Count > 0)
                {
                    Data[dataName] = nodeData;
                }
            }
        }

        /// <summary>
        /// Each NodeData is copied through its own DeepCopy. Owner, the reference and event
        /// subscribers are not carried over.
        /// </summary>
        public DesignData DeepCopy()
        {
            DesignData designData = new DesignData();

            foreach (KeyValuePair<string, NodeData> d in Data)
            {
                designData.Data[d.Key] = d.Value.DeepCopy();
            }  

            return designData;         
        }

        /// <summary>
        /// The clone shares this instance's dictionary, so edits made through either one show in
        /// both.
        /// </summary>
        public DesignData ReferenceClone()
            {
                DesignData designData = new DesignData(Data);

                return designData;
            }



        [JsonIgnore]
        internal Reference Reference
        {
            set { m_hReference = value; }
        }

        private Reference m_hReference;

    }
}
