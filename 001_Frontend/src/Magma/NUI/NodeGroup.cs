/*
 * Defines a press-and-release Button, a Choice button that cycles a named Switch, and a
 * ContentContainer group. Button handles pointer, key and drag events: a press captures the
 * pointer and records which pointer index started it. A release with the same index fires a click
 * unless a drag ended outside the button, and drags raise their own event. Losing capture ends a
 * pending press with a release event. Choice overrides the click hook to toggle its Switch and
 * report the new child index.
 */
using System;
using System.Collections.Generic;
using Magma.NUI.Events;
using Magma.NUI.Helpers;
using SyraLin.Math;
using System.ComponentModel;
using Newtonsoft.Json;
using System.Xml.Serialization;
using Magma.Shared.Attributes;
using System.IO;

namespace Magma.NUI
{
    [Toolbox("pack://application:,,,/Magma.NUI;component/Images/Button.png", "Button", "NUI")]
    public class Button : Control
    {

        /// <summary>
        /// Index of the pointer that started the current press; -1 when none is pending.
        /// </summary>
        private int receivedMouseDownIndex;

        private bool receivedMouseDown;
        private bool receivedDrag;
		/// <summary>
		/// Set from node data key "IgnoreEvents"; when true, every event goes straight to the base
		/// control.
		/// </summary>
		private bool m_bIgnoreEvents;
        public Button()
        {
            Type = NodeType.Button;
			m_bIgnoreEvents = false;
            receivedMouseDown = false;
            receivedMouseDownIndex = -1;
        }

        internal override bool HandleEvent(EventProperties eventProperties)
        {
			if ( m_bIgnoreEvents == true)
			{
				return base.HandleEvent(eventProperties);
			}

            bool eventHandled = false;

            switch (eventProperties.EventType)
            {
                case EventType.MouseButtonDown:
                case EventType.TouchStart:
                    {
                        MouseEventData mouseEvent = (MouseEventData)eventProperties.Data;
                        // Capturing routes later release and drag events here even when the
                        // pointer leaves the button.
                        NuiManager.Instance.MouseCaptureControlGroup = this;
                        if ((States & ControlStates.Disabled) == 0)
                        {
                            NuiManager.Instance.FireEvent(this, EventType.ButtonPressed, EventPropagation.Bubble, new MouseEventData { X = mouseEvent.X, Y = mouseEvent.Y, Index = mouseEvent.Index });
                        }
                        else
                        {
                            NuiManager.Instance.FireEvent(this, EventType.ButtonDisabledPressed, EventPropagation.Bubble, new MouseEventData { X = mouseEvent.X, Y = mouseEvent.Y, Index = mouseEvent.Index });
                        }
                        eventHandled |= base.HandleEvent(eventProperties);
                        // A press is reported as handled whatever the base control returned.
                        eventHandled = true;
                        receivedMouseDownIndex = mouseEvent.Index;
                        receivedMouseDown = true;
                        receivedDrag = false;
                    }
                    break;
                case EventType.MouseButtonUp:
                case EventType.TouchEnd:
                case EventType.TouchCancel:
                    {
                        MouseEventData mouseEvent = (MouseEventData)eventProperties.Data;
                        // A click needs a pending press from the same pointer index; a touch
                        // cancel never clicks but still runs the release handling below.
                        if (eventProperties.EventType != EventType.TouchCancel && receivedMouseDown && mouseEvent.Index == receivedMouseDownIndex)
                        {
                            // Without a drag the release always clicks. After a drag it clicks
                            // only if the pointer is still over this button by hit test.
                            if (!receivedDrag || NuiManager.Instance.HitTest(new Vector2(mouseEvent.X, mouseEvent.Y), this) != null)
                            {
                                FireClickEvent((MouseEventData)eventProperties.Data);
                                eventHandled = true;
                            }
                        }
                        eventHandled |= base.HandleEvent(eventProperties);
                        // Capture is released only if this button still holds it.
                        if (NuiManager.Instance.MouseCaptureControlGroup == this)
                        {
                            NuiManager.Instance.MouseCaptureControlGroup = null;
                        }
                    }
                    break;

                case EventType.KeyDown:
                    eventHandled |= base.HandleEvent(eventProperties);

					{
					
                        MouseEventData mouseEvent = (MouseEventData) eventProperties.Data;
						// The event data is cast as mouse data; a click fires only while focused
						// and when its Index is 0.
						if ((States & ControlStates.Focused) != 0 && mouseEvent.Index == 0)
                    {
                        FireClickEvent((MouseEventData)eventProperties.Data);
                        eventHandled = true;	
					}
					}
                    break;

                case EventType.BeginDrag:
                case EventType.Dragged:
                    {
                        MouseEventData mouseEvent = (MouseEventData)eventProperties.Data;
                        // Only drags from the pointer that pressed this button count. They mark
                        // the press as dragged, which makes the release hit-test, and forward the
                        // original event with ButtonDragged.
                        if (receivedMouseDown && mouseEvent.Index == receivedMouseDownIndex)
                        {
                            receivedDrag = true;
                            NuiManager.Instance.FireEvent(this, EventType.ButtonDragged, EventPropagation.Bubble, new MouseEventData { X = mouseEvent.X, Y = mouseEvent.Y, Index = mouseEvent.Index }, eventProperties);
                        }
                        eventHandled |= base.HandleEvent(eventProperties);
                    }

                    break;
                default:
                    eventHandled |= base.HandleEvent(eventProperties);
                    break;
            }
            return eventHandled;
        }

        /// <summary>
        /// Disabled buttons still report clicks, through ControlDisabledClicked and OnDisabledClick
        /// instead of ControlClicked and OnClick. The Tag goes along in the event data.
        /// </summary>
        private void FireClickEvent(MouseEventData _mouseEvent)
        {
            if ((States & ControlStates.Disabled) == 0)
            {
                NuiManager.Instance.FireEvent(this, EventType.ControlClicked, EventPropagation.Bubble, new ButtonEventData { X = _mouseEvent.X, Y = _mouseEvent.Y, Index = _mouseEvent.Index, Tag = Tag });
                OnClick();
            }
            else
            {
                NuiManager.Instance.FireEvent(this, EventType.ControlDisabledClicked, EventPropagation.Bubble, new ButtonEventData { X = _mouseEvent.X, Y = _mouseEvent.Y, Index = _mouseEvent.Index, Tag = Tag });
                OnDisabledClick();
            }
        }

        internal override void OnLostCapture()
        {
            base.OnLostCapture();

            // A pending press ends here: its state clears and a released event matching the
            // enabled state is fired.
            if (receivedMouseDown)
            {
                receivedMouseDown = false;
                receivedMouseDownIndex = -1;
                if ((States & ControlStates.Disabled) == 0)
                {
                    NuiManager.Instance.FireEvent(this, EventType.ButtonReleased, EventPropagation.Bubble, null);

                }
                else
                {
                    NuiManager.Instance.FireEvent(this, EventType.ButtonDisabledReleased, EventPropagation.Bubble, null);

                }
            }
        }

        protected virtual void OnClick()
        {

        }

        protected virtual void OnDisabledClick()
        {

        }


		/// <summary>
		/// Runs base handling first, then looks only for the "IgnoreEvents" key.
		/// </summary>
		public override void SetData(NodeData nodeData)
		{
			base.SetData(nodeData);
			
			foreach(var item in nodeData.Data)
			{
				switch(item.Key)
				{
      					case "IgnoreEvents":
							m_bIgnoreEvents	= GetNodeData<bool>(item.Value);
						break;
				}
			}
		}
				
		protected override void Deserialize(BinaryReader reader)
        {
            base.Deserialize(reader);
            // A version int follows the base fields in the stream.
            int eventVersion = reader.ReadInt32();
        }

        public override Node ShallowCopy()
        {
            Button result = new Button();
            CopyFields(result);

            return result;
        }

    }

    [Toolbox("pack://application:,,,/Magma.NUI;component/Images/Choice.png", "Choice", "NUI")]
    public class Choice : Button
    {
        public Choice()
        {
            Type = NodeType.Choice;
        }

        /// <summary>
        /// Does nothing when no Switch is found. The index counts children before CurrentNode, so
        /// for children A, B, C with B current it is 1.
        /// </summary>
        protected override void OnClick()
        {
            if (SwitchNode != null)
            {
                SwitchNode.Toggle();
                int uIndexNodeIndex = 0;
                foreach (Node child in SwitchNode.Children)
                {
                    if (child == SwitchNode.CurrentNode)
                        break;
                    uIndexNodeIndex++; 
                }
                NuiManager.Instance.FireEvent(this, EventType.ChoiceChanged, EventPropagation.Bubble, new ChoiceEventData{Index = uIndexNodeIndex, NodeName= SwitchNode.CurrentNode.Name});
            }
        }

        protected override void Deserialize(BinaryReader reader)
        {
            base.Deserialize(reader);
            int eventVersion = reader.ReadInt32();
            // Stream order: base fields, Button's version, Choice's version, then the switch node
            // name.
            SwitchNodeName = reader.ReadString();
        }

        public override Node ShallowCopy()
        {
            Choice result = new Choice();
            CopyFields(result);

            return result;
        }

        protected void CopyFields(Choice target)
        {
            base.CopyFields(target);
            // Copies the name only; the copy resolves and caches its own Switch on first use.
            target.SwitchNodeName = SwitchNodeName;
        }

        [Category("Choice")][DisplayName("Switch node name")]
        public string SwitchNodeName
        {
            get;
            set;
        }

        [XmlIgnore]
        [Browsable(false)]
        public Switch SwitchNode
        {
            // Looks the node up by name on first use and then returns the cached result without
            // another lookup. If none is found, it returns null and tries again on the next
            // access.
            get
            {
                if (m_SwitchNode != null)
                    return m_SwitchNode;

                List<Node> result = new List<Node>();
                GetNodes(SwitchNodeName, result);

                if (result.Count == 0)
                    return null;

                // If the first match is not a Switch, the cast gives null, so nothing is cached.
                m_SwitchNode = result[0] as Switch;
                return m_SwitchNode;
            }
        }

        private Switch m_SwitchNode;
    }

    [Toolbox("pack://application:,,,/Magma.NUI;component/Images/ContentContainer.png", "Content container", "NUI")]
    public class ContentContainer : Group
    {
        /// <summary>
        /// A Group that only sets its own node type and copies itself as a ContentContainer.
        /// </summary>
        public ContentContainer()
        {
            Type = NodeType.ContentContainer;
        }

        public override Node ShallowCopy()
        {
            ContentContainer result = new ContentContainer();
            CopyFields(result);
            return result;
        }
    }
}
