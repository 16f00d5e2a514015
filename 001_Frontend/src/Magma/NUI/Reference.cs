using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using SyraLin.Math;
using Magma.Shared.Attributes;
using Magma.NUI.Theme;

namespace Magma.NUI
{
    /// <summary>
    /// Reference that references a theme node
    /// </summary>
    [Toolbox(@"pack://application:,,,/Magma.NUI;component/Images/Reference.png", "Reference", "NUI")]
    public class Reference : Group
    {
        /// <summary>
        /// Contained child nodes contained in the referenced node
        /// </summary>
        protected Node[] m_lContentChildren;

        /// <summary>
        /// This field backs DesignData, whose setter moves the update event subscription to the new
        /// object.
        /// </summary>
        private DesignData designData;
        /// <summary>
        /// This stays null until it is first set. The getter turns null into an empty string, but
        /// the setter checks for null to find the old name.
        /// </summary>
        private string cloneName;

        #region Events
        /// <summary>
        /// Raised if the referenced node is changed.
        /// </summary>
        private EventHandler OnNodeRefUpdated;

        /// <summary>
        /// Raised if the design data of this reference is updated.
        /// </summary>
        private EventHandler OnDesignDataUpdated;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Reference"/> class.
        /// </summary>
        public Reference()
        {
            Type = NodeType.Reference;
            // NodeRef must exist before DesignData and CloneName are set, because both setters
            // read NodeRef.Value.
            this.NodeRef = new ThemeReferenceNode();
            this.NodeRef.Owner = this;
            this.DesignData = new DesignData();
            CloneName = "";
            // The shared empty array avoids a null check when no content has been loaded.
            m_lContentChildren = s_lChildrenEmpty;
        }
        #endregion

        /// <summary>
        /// The same content nodes are re-parented into each container and initialised again. A node
        /// can have only one parent, so it ends up in the last container.
        /// </summary>
        public void UpdateContentContainers()
        {

            foreach (ContentContainer container in ContentContainers)
            {
                Node[] targetChildren = container.Children;
                // The container's array is reused when its length already matches, and replaced
                // otherwise.
                if (targetChildren.Length != ContentChildren.Length)
                    targetChildren = new Node[ContentChildren.Length];

                for(int i = 0; i < targetChildren.Length; ++i)
                {
                    Node child = ContentChildren[i];
                    targetChildren[i] = child;
                    child.Parent = container;
                    child.Initialize();
                }

                container.Children = targetChildren;
            }
        }


        /// <summary>
        /// Do some additional work, before the object is used for the first time (for example going to <see cref="NuiManager.RenderMode"/>)
        /// </summary>
        protected override void InternalInitialize()
        {
            base.InternalInitialize();

            // Content children are first parented to the reference itself. UpdateContentContainers
            // moves them into the theme's container later.
            foreach (Node node in ContentChildren)
            {
                node.Parent = this;
                node.Initialize();
            }

            // The subscription is made only at initialisation, so NodeRef updates before then do
            // not rebuild the children.
            NodeRef.OnUpdate += NodeRef_OnUpdate;
        }

        /// <summary>
        /// Sets the data from a given <see cref="NodeData"/> object to this node
        /// </summary>
        /// <param name="nodeData">The <see cref="NodeData"/> object to copy the data from.</param>
        public override void SetData(NodeData nodeData)
        {
            base.SetData(nodeData);

			foreach (var dataEntry in nodeData.Data)
			{
				switch(dataEntry.Key)
				{
					case "NodeRefName":
							NodeRefName = GetNodeData<string>(dataEntry.Value);
							break;
					case "CloneName":
							CloneName = GetNodeData<string>(dataEntry.Value);
							break;
					default:
							break;
				}
			}
        }

        /// <summary>
        /// The value that describes the usage of the node
        /// </summary>
        public Magma.NUI.Theme.ThemeReferenceNode NodeRef { get; private set; }

        /// <summary>
        /// The name that is used by the themes to respond to this Reference
        /// </summary>
        public string NodeRefName { set { NodeRef.LookupName = value; } }

        /// <summary>
        /// Gets a list of all content containers of the referenced theme (!can contain multiple theme references with their own containers!)
        /// </summary>
        public List<ContentContainer> ContentContainers
        {
            get
            {
                // At most one container is returned, the first one found in a depth-first search.
                List<ContentContainer> lContainer = new List<ContentContainer>();

                ContentContainer start = GetContainerNode(this);

                if(start != null)
                    lContainer.Add(start);

                return lContainer;
            }
        }

        /// <summary>
        /// Gets the container node.
        /// </summary>
        /// <param name="start">The start.</param>
        /// <returns></returns>
        public ContentContainer GetContainerNode(Node start)
        {
            //Am I?
            if (start is ContentContainer)
                return start as ContentContainer;

            // Inside a nested reference the search goes through its content, not its children, and
            // it skips this reference so the search does not loop back into its own theme node.
            if (start is Reference && start != this)
            {
                foreach (Node child in (start as Reference).ContentChildren)
                {
                    ContentContainer container = GetContainerNode(child);
                    if (container != null)
                        return container;
                }
            }
            else if (start is Group)
            {
                foreach (Node child in (start as Group).Children)
                {
                    ContentContainer container = GetContainerNode(child);
                    if (container != null)
                        return container;
                }
            }
            return null;
        }

        /// <summary>
        /// The contents that belong to the referenced node
        /// </summary>
        public Node[] ContentChildren
		{
			get
			{
				return m_lContentChildren;
			}
		}

        /// <summary>
        /// Additional data elements that belong to this reference instance (like special images for buttons etc.)
        /// </summary>
        public DesignData DesignData
        {
            get { return designData; }
            set 
            {
                // The handler is removed from the old data so that replaced data can no longer
                // trigger updates here.
                if (designData != null)
                {
                    designData.OnDataUpdated -= designData_OnDataUpdated;
                }
                designData = value;
                if (designData != null)
                {
                    // The data's owner is the theme node, which can be null if the reference is
                    // not resolved yet.
                    designData.Owner = NodeRef.Value;
                    designData.Reference = this;
                    designData.OnDataUpdated += designData_OnDataUpdated;
                }
            }
        }

        private void designData_OnDataUpdated(object sender, EventArgs e)
        {
            foreach (var data in DesignData.Data)
            {
                // Entries with no data are skipped, so nodes named by empty entries keep their
                // current data.
                if (data.Value.Data.Count > 0)
                {
                    foreach (Node child in NuiManager.Instance.GetNodes(this, data.Key))
                    {
                        child.SetData(data.Value);
                    }
                }
            }
            InvalidateLayout(true, true);
            // The event is raised only once initialised, so updates during loading or copying stay
            // quiet.
            if(Initialized && OnDesignDataUpdated!=null)
                OnDesignDataUpdated(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets or sets the name that resembles this reference in a theme (eg. <see cref="Theme.CHBaseReference.ClassName"/>).
        /// </summary>
        /// <value>
        /// The name of the clone.
        /// </value>
        public string CloneName
        {
            get { return cloneName??""; }
            set { 
                string oldName = cloneName;
                // When no name has been set yet, the theme node's own name counts as the old name,
                // so data stored under it is moved to the new name.
                if (oldName == null && NodeRef.Value != null)
                    oldName = NodeRef.Value.Name;
                cloneName = value; 
                if (NodeRef.Value != null && !string.IsNullOrEmpty(cloneName))
                {
                    NodeRef.Value.SetReferenceName(cloneName);
                }
                // Children[0] is the theme node set by UpdateChildren, so it is renamed together
                // with the reference.
                if(Children.Length > 0)
                    Children[0].Name = cloneName;

                // Design data is copied to the new name, but the old entry is not removed, so both
                // names keep pointing to the same data.
                if (oldName != null && DesignData.Data.ContainsKey(oldName))
                    DesignData.Data[cloneName] = DesignData.Data[oldName];
                // Each name change runs a design data update, and this can reapply data to child
                // nodes.
                DesignData.Update();
            }
        }

        /// <summary>
        /// Forces the name setter and internal name for this reference
        /// </summary>
        /// <param name="name">The name.</param>
        internal override void SetReferenceName(string name)
        {
            base.SetReferenceName(name);
            CloneName = name;
        }

        /// <summary>
        /// Read  values from a binary stream
        /// </summary>
        /// <param name="reader">The binary stream</param>
        protected override void Deserialize(BinaryReader reader)
        {
            // Children are not read from the stream, because they come from the theme node and are
            // rebuilt by UpdateChildren.
            DeserializeWithoutChildren(reader);
            
            // The version number is read only to keep the stream position.
            reader.ReadInt32();  // Version

            // NodeRef and DesignData must be read before CloneName, because the name setter uses
            // both of them.
            this.NodeRef.Deserialize(reader);
            this.DesignData.Deserialize(reader);

            this.CloneName = reader.ReadString();

            int count = reader.ReadInt32();
            // The count is taken from the stream as is. A negative value makes the array
            // allocation throw.
            m_lContentChildren = new Node[count];
            for (int i = 0; i < count; ++i)
            {
                Node node = Load(reader);

                m_lContentChildren[i] = node;
            }
        }

        #region Copy
        /// <summary>
        /// Creates a copy of this node but only adds images and positions reference. No dynamic state informations (for example: child nodes) are added
        /// </summary>
        public override Node ShallowCopy()
        {
            Reference copy = new Reference();
            CopyFields(copy);

            return copy;
        }

        /// <summary>
        /// Copies the fields of this instance to the given target.
        /// </summary>
        /// <param name="target">The target to copy the fields to.</param>
        protected void CopyFields(Reference target)
        {
            base.CopyFields(target);

            target.CloneName = this.CloneName;
        }

        /// <summary>
        /// Creates a deep copy of this <see cref="Node"/> instance. Including all its children.
        /// </summary>
        public override Node DeepCopy()
        {
 			Reference copy = (Reference)base.DeepCopy();

            // The copy needs its own NodeRef pointing back to it, or updates would reach the
            // original.
            copy.NodeRef = this.NodeRef.DeepCopy();
            copy.NodeRef.Owner = copy;
            
			Node[] ContentChildrenCopy = new Node[this.m_lContentChildren.Length];
			for (int i = 0; i < ContentChildrenCopy.Length; i++)
			{
				ContentChildrenCopy[i] = this.m_lContentChildren[i].DeepCopy();
			}
			copy.m_lContentChildren = ContentChildrenCopy;
            // DesignData is assigned after NodeRef, so its owner becomes the copy's theme node.
            copy.DesignData = this.DesignData.DeepCopy();
            // The copied content goes into the copy's containers, not the original's.
            copy.UpdateContentContainers();

		    if (NuiManager.s_eMode == NuiManager.EMode.Game)
		    {
		        // Static mode never runs the theme manager's update, so the copy resolves its
		        // theme node right away.
		        copy.NodeRef.Update(false);
		    }

        	return copy;
        }

        /// <summary>
        /// Enforce a reference clone of animations on deserialized instance
        /// </summary>
        public override void CloneConstructor()
        {
            base.CloneConstructor();

        	// Each shared part is replaced by a reference clone owned by this instance, so a
        	// deserialized instance does not share state with its source.
        	this.NodeRef = NodeRef.ReferenceClone();
            this.NodeRef.Owner = this;
            
            Node[] ContentChildrenClone = new Node[this.m_lContentChildren.Length];
			for (int i = 0; i < ContentChildrenClone.Length; i++)
			{
                ContentChildrenClone[i] = this.m_lContentChildren[i].ReferenceClone();
			}
			this.m_lContentChildren = ContentChildrenClone;
            
            this.DesignData = this.DesignData.ReferenceClone();
        }
        #endregion

        private void NodeRef_OnUpdate(object sender, EventArgs e)
        {
            // Children must be rebuilt first, because the container search goes through the new
            // theme node.
            UpdateChildren();

            if(NodeRef.Value!=null)
                NodeRef.Value.ThemeUpdate();

            UpdateContentContainers();
            
            this.DesignData.Update();

            if (Initialized && OnNodeRefUpdated != null)
                OnNodeRefUpdated(this, EventArgs.Empty);
        }

        private void UpdateChildren()
        {
            if (NodeRef.Value != null)
            {
                Node[] children = Children;
                // A reference holds exactly one child, its theme node, and the array is reused if
                // it already has that length.
                if (children.Length != 1)
                    children = new Node[1];
                children[0] = NodeRef.Value;
                children[0].Parent = this;
                Children = children;
            }
            else

                Children = s_lChildrenEmpty;
            // The clone name is applied again after each rebuild, because a newly resolved theme
            // node does not carry it.
            if (NodeRef.Value != null && !string.IsNullOrEmpty(cloneName))
            {
                NodeRef.Value.SetReferenceName(cloneName);
            }
            DesignData.Owner = NodeRef.Value;
            DesignData.Reference = this;

        }


        /// <summary>
        /// needed by theme manager. don't call this by yourself.
        /// </summary>
        public override void ThemeUpdate()
        {
            // Update(true) is called here, while a static-mode deep copy uses Update(false). Then
            // the children and containers are rebuilt around the result.
            NodeRef.Update(true);
            UpdateChildren();
            
            base.ThemeUpdate();

            foreach(Node node in ContentChildren)
                node.ThemeUpdate();

            UpdateContentContainers();
            
            DesignData.Update();
            InvalidateLayout(true, true);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            // Both handlers are removed so a disposed reference is not updated again by its theme
            // or its data.
            NodeRef.OnUpdate -= NodeRef_OnUpdate;
            if (designData != null)
            {
                designData.OnDataUpdated -= designData_OnDataUpdated;
            }
            // Content children are not reached by the base class's dispose, because they are
            // stored apart from Children.
            foreach (Node child in ContentChildren)
            {
                child.Dispose();
            }
        }
    }
}
