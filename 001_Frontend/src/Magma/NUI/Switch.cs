/*
 * Lets a group show one child at a time: VisibleChildren returns only the current node, or nothing
 * when there is none. The current node is chosen by index, by child name through SetData, or by
 * Toggle. It falls back to the first child when unset or when that child is removed. Each change
 * invalidates layout and makes the layout dirty flags of the new node's subtree consistent.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Magma.NUI.Animation;
using Magma.NUI.Events;
using Magma.Shared.Attributes;

#endregion

namespace Magma.NUI
{
    [Toolbox("pack://application:,,,/Magma.NUI;component/Images/Switch.png", "Switch", "NUI")]
    public class Switch : Group
    {
        /// <summary>
        /// Backing field for CurrentNode; null until a child is chosen or after it is cleared.
        /// </summary>
        private Node currentNode;

        public Switch()
            : base()
        {
            Type = NodeType.Switch;
        }

        protected override void OnChildrenChanged()
        {
            base.OnChildrenChanged();

            // Selects again when the current node was removed: the first remaining child, or null
            // for an empty group.
            if (CurrentNode == null || !Children.Contains(CurrentNode))
            {
                UpdateCurrentNode();
            }
        }

        public override void SetData(NodeData nodeData)
        {
            base.SetData(nodeData);

            foreach (var data in nodeData.Data)
            {
                switch (data.Key)
                {
                    case "CurrentIndex":
                        CurrentIndex = GetNodeData<int>(data.Value);
                        break;
                    // Linear search by name. If no child matches, childIndex ends equal to
                    // Children.Length and the current index is left as it was.
                    case "SetCurrentIndexByChildName":
                        int childIndex = 0;
                        foreach (Node childNode in Children)
                        {
                            if (childNode.Name == GetNodeData<string>(data.Value))
                            {
                                break;
                            }
                            childIndex++;
                        }
                        if (childIndex < Children.Length)
                        {
                            CurrentIndex = childIndex;
                        }
                        break;
                }
            }
        }

        [XmlIgnore]
        [Browsable(false)]
        public Node CurrentNode
        {
            // Defaults lazily to the first child. On a non-empty switch whose node was cleared,
            // for example by an out-of-range CurrentIndex, a read yields Children[0].
            get
            {
                if (currentNode != null)
                {
                    return currentNode;
                }

                UpdateCurrentNode();

                return currentNode;
            }
            set
            {
                if (currentNode != value)
                {
                    currentNode = value;

                    InvalidateLayout(true, true);
                    if (currentNode != null)
                    {
                        ValidateSwitchSubTree(currentNode);
                    }
                }
            }
        }

        /// <summary>
        /// Recurses through visible children only, so in nested switches just the displayed branch
        /// is visited.
        /// </summary>
        private void ValidateSwitchSubTree(Node _node)
        {
            _node.EnsureConsistentLayoutDirtyFlags();

            Group group;
            if ((group = _node as Group) != null)
            {
                foreach (Node childNode in group.VisibleChildren)
                {
                    ValidateSwitchSubTree(childNode);
                }
            }
        }

        [DefaultValue(-1)]
        [Category("Switch")]
        public int CurrentIndex
        {
            // Returns -1 on an empty switch, where CurrentNode is null and Array.IndexOf finds no
            // match.
            get
            {
                return Array.IndexOf(Children, CurrentNode);
            }
            set
            {
                Node newCurrentNode = null;
                if (value >= 0 && value < Children.Length)
                {
                    newCurrentNode = Children[value];
                }
                CurrentNode = newCurrentNode;
            }
        }

        private void UpdateCurrentNode()
        {
            if (Children.Length == 0)
            {
                CurrentNode = null;
                return;
            }

            CurrentNode = Children[0];
        }

        /// <summary>
        /// Advances to the next child and wraps: with three children, index 2 moves to 0. Does
        /// nothing when there is no current node.
        /// </summary>
        public void Toggle()
        {
            if (CurrentNode == null)
            {
                return;
            }

            int iNextIndex = CurrentIndex + 1;

            if (iNextIndex >= Children.Length)
            {
                iNextIndex = 0;
            }
            CurrentNode = Children[iNextIndex];
        }

        /// <summary>
        /// Builds a new array on each read, holding at most the current node.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public override IList<Node> VisibleChildren
        {
            get
            {
                if (CurrentNode != null)
                {
                    return new [] { CurrentNode };
                }
                return new Node[0];
            }
        }

        public override Node ShallowCopy()
        {
            Switch shallowCopy = new Switch();
            CopyFields(shallowCopy);
            return shallowCopy;
        }
    }
}
