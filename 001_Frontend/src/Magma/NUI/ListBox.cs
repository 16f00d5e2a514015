/*
 * Builds this list's rows from a data set of ListBoxChild entries. Each entry produces one clone
 * of the template Reference node, with its theme lookup name and CloneName set from the entry, and
 * the new array replaces Children. The data set arrives through SetData under the "Children" key.
 * Rows are rebuilt again when the theme reference node fires OnUpdate, or when ThemeUpdate runs
 * without one. ScrollToChild maps a row's center into an ancestor ScrollGroup's space and scrolls
 * it toward the middle of the view. Copying, cloning and disposing keep the OnUpdate subscription
 * tied to the instance that owns the reference.
 */
using Magma.Shared.Attributes;
using SyraLin.Math;
using System;
using System.Collections.Generic;
using System.IO;

namespace Magma.NUI
{
    /// <summary>
    /// Pairs the theme lookup name a generated row may use with the CloneName given to that row.
    /// </summary>
    public class ListBoxChild
    {
        public string ReferenceName;
        public string NodeName;

        public ListBoxChild(string referenceName, string nodeName)
        {
            ReferenceName = referenceName;
            NodeName = nodeName;
        }
    }

    [Toolbox("pack://application:,,,/Magma.NUI;component/Images/ListBox.png", "ListBox", "NUI")]
    public class ListBox : Group
    {
        private IEnumerable<ListBoxChild>       m_DataSet;

        private Reference   m_ReferenceTemplate;

        /// <summary>
        /// The handler is attached here so any update of the theme reference rebuilds the rows, and
        /// Owner links the reference back to this list. An empty ParentScrollGroup makes
        /// ScrollToChild use the nearest ScrollGroup ancestor.
        /// </summary>
        public ListBox()
        {
            Type        = NodeType.ListBox;
            NodeRef     = new Theme.ThemeReferenceNode();
            NodeRef.OnUpdate += NodeRef_OnUpdate;
            NodeRef.Owner = this;
            ParentScrollGroup = string.Empty;
        }

        protected override void InternalInitialize()
        {
            base.InternalInitialize();
            // A template is created only when deserialization or copying has not already supplied
            // one, and by default it lays out rows with the stack layouter.
            if (ReferenceTemplate == null)
            {
                ReferenceTemplate       = new Reference();
                ReferenceTemplate.Layouter = Layout.Stack.s_Default;
            }
        }

        /// <summary>
        /// Rebuilds the rows from the current data set, then invalidates layout, since the number
        /// of rows or their content may have changed.
        /// </summary>
        void NodeRef_OnUpdate(object sender, EventArgs e)
        {
            UpdateData();
            InvalidateLayout(true, true);
        }

        public Theme.ThemeReferenceNode NodeRef { get; private set; }

        /// <summary>
        ///設定要由那一個 scrollGroup 來捲動
        /// </summary>
        public string ParentScrollGroup { get; set; }

        public Reference ReferenceTemplate
        {
            get
            {
                return m_ReferenceTemplate;
            }

            set
            {
                m_ReferenceTemplate = value;
            }
        }

        /// <summary>
        /// Child nodes are not loaded here, because rows come from the data set at runtime. The
        /// stream holds the base fields, an int, the template node and then the scroll group name,
        /// and the reads must keep that order.
        /// </summary>
        protected override void Deserialize(BinaryReader reader)
        {
            DeserializeWithoutChildren(reader);
            int count = reader.ReadInt32();
            ReferenceTemplate = (Reference)Load(reader);
            ParentScrollGroup = reader.ReadString();
        }

        /// <summary>
        /// With a theme reference node present, its Update drives the rebuild through the OnUpdate
        /// handler; without one, the rows are rebuilt directly.
        /// </summary>
        public override void ThemeUpdate()
        {
            if (NodeRef != null)
            {
                NodeRef.Update(false);
            }
            else
            {
                UpdateData();
            }

            base.ThemeUpdate();
        }

        /// <summary>
        /// Does nothing until SetData has supplied a data set. Each entry yields exactly one
        /// template clone, so three entries give three children, and any earlier rows are
        /// discarded.
        /// </summary>
        public void UpdateData()
        {
            if (m_DataSet == null)
            {
                return;
            }

            List<Node> children = new List<Node>(Children.Length);

            var it = m_DataSet.GetEnumerator();
            while (it.MoveNext())
            {
                ListBoxChild	iosdesc = it.Current;

				Reference reference     = (Reference)ReferenceTemplate.ReferenceClone();
                // When this list's own theme reference resolves to a value, every row shares its
                // lookup name; otherwise each row uses its entry's ReferenceName.
                if (NodeRef.Value != null)
                {
                    reference.NodeRef.LookupName = NodeRef.LookupName;
                }
                else
                {
                    reference.NodeRef.LookupName = iosdesc.ReferenceName;
                }
                // The clone is initialized before Parent and CloneName are assigned, and it is
                // themed only after both are set.
                reference.Initialize();
                children.Add(reference);

                reference.Parent        = this;
                reference.CloneName     = iosdesc.NodeName;
                reference.ThemeUpdate();
            }

            Children = children.ToArray();
            InvalidateLayout(true, true);
        }

        public override void SetData(NodeData nodeData)
        {
            base.SetData(nodeData);

            // Only the "Children" and "ScrollToChild" keys are handled here; all other keys are
            // left to the base class.
            foreach (KeyValuePair<string, KeyValuePair<Type, Object>> keyValuePair in nodeData.Data)
            {
                string type = keyValuePair.Key;

                switch (type)
                {
                    case "Children":
						m_DataSet	= GetNodeData<List<ListBoxChild>>(keyValuePair.Value);
                        UpdateData();
                        break;

                    case "ScrollToChild":
                        int	iChildIndex	= GetNodeData<int>(keyValuePair.Value);
                        ScrollToChild(iChildIndex);
                        break;
                }
            }
        }

        public void ScrollToChild(int _iChildIndex)
        {
            ScrollGroup	scrollGroup	= null;
            if (string.IsNullOrWhiteSpace(ParentScrollGroup))
            {
                scrollGroup = NuiManager.GetParent<ScrollGroup>(this);
            }
            else
            {
                scrollGroup = NuiManager.GetParent<ScrollGroup>(this, ParentScrollGroup);
            }

            if (scrollGroup == null)
            {
                return;
            }

            // Any out-of-range index leaves the scroll unchanged, and so does every index when the
            // list has no children.
            if (_iChildIndex < 0 || _iChildIndex >= Children.Length)
            {
                return;
            }

            Node	child					= Children[_iChildIndex];
            Vector2	childInScrollGroupSpace	= child.LayoutedRect.Center;
            // Climbs from the child to the scroll group, applying each node's scale, rotation and
            // translation, so the center ends up in the group's space. This assumes the group is
            // an ancestor of the child.
            while(child != scrollGroup)
            {
                childInScrollGroupSpace	= Matrix3x2.TransformPoint(GetTransformMatrix(child.Scale, child.Rotation, child.Translation), childInScrollGroupSpace);
                child					= child.Parent;
            }

            float	halfWindowSize	= 0;
            float	pointPosition	= 0;
            // Only the axis that matches the group's orientation is used; any other orientation
            // leaves both values at zero.
            switch (scrollGroup.Orientation)
            {
                case Orientation.Horizontal:
                    halfWindowSize	= scrollGroup.LayoutedRect.Width;
                    pointPosition	= childInScrollGroupSpace.X;
                    break;

                case Orientation.Vertical:
                    halfWindowSize	= scrollGroup.LayoutedRect.Height;
                    pointPosition	= childInScrollGroupSpace.Y;
                    break;
            }

            // Example: a width of 200 and a center at X 500 give 500 - 100 = 400, and that offset
            // is then clamped into the range OffsetMin to OffsetMax.
            float	newOffset			= System.Math.Max(	scrollGroup.OffsetMin, 
                                                    System.Math.Min(	scrollGroup.OffsetMax, 
                                                                pointPosition - halfWindowSize / 2));
            scrollGroup.ScrollToOffset(newOffset);
        }

        public override Node ShallowCopy()
        {
            // A fresh ListBox gets its own NodeRef and handler from the constructor before the
            // fields are copied onto it.
            ListBox	clone	= new ListBox();
            CopyFields(clone);
            return clone;
		}

        public override Node DeepCopy()
        {
            ListBox	clone			= (ListBox)base.DeepCopy();
            // The clone's handler is removed from the reference it currently holds, then attached
            // to a deep copy of this list's reference, with the clone set as its owner.
            clone.NodeRef.OnUpdate	-= clone.NodeRef_OnUpdate;
            clone.NodeRef			= NodeRef.DeepCopy();
            clone.NodeRef.OnUpdate	+= clone.NodeRef_OnUpdate;
            clone.NodeRef.Owner		= clone;
            // The template is deep-copied, so rows generated by the clone do not share a template
            // with this list.
            clone.ReferenceTemplate	= (Reference)ReferenceTemplate.DeepCopy();
            return clone;
        }

        public override void CloneConstructor()
        {
            base.CloneConstructor();
            // Swaps the shared reference for a reference clone and subscribes this instance to the
            // new one.
            NodeRef       = NodeRef.ReferenceClone();
            NodeRef.OnUpdate += NodeRef_OnUpdate;
            NodeRef.Owner = this;
        }

        public override void Dispose()
        {
            base.Dispose();
            ReferenceTemplate.Dispose();

            // Unsubscribing means the theme reference no longer keeps this list reachable through
            // its handler.
            NodeRef.OnUpdate        -= NodeRef_OnUpdate;
        }
    }
}
