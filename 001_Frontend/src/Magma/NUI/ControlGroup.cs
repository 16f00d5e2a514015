/*
 * Tracks a control's disabled, focused, highlighted and pressed state as ControlStates flags and
 * turns each change into NuiManager events. Notification events report changes such as enable,
 * focus and activation. Tunneled PlayTrack events carry a from and to AnimationState so that
 * descendants can animate to the new look. ControlGroup holds the flags and the enable and focus
 * logic. Control adds highlighting through Activate and Deactivate, press and release from mouse
 * and touch events, and release when capture is lost. The States setter only stores flags, so
 * events fire only where these methods raise them.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.ComponentModel;
using Magma.NUI.Events;
using Magma.NUI.Animation;
using SyraLin.Math;

namespace Magma.NUI
{
    /// <summary>
    /// A control is a small part shown on the GUI that represents some object e.g. button, checkbox, text
    /// </summary>
    public abstract class ControlGroup: Group
    {
        /// <summary>
        /// Bit flags that are set and cleared independently, so Disabled, Focused, Highlighted and
        /// Pressed can be combined.
        /// </summary>
        private ControlStates m_States;

        protected ControlGroup()
        {
            Type = NodeType.ControlGroup;
        }

        /// <summary>
        /// An "Enabled" entry goes through the Enabled setter, so a value that differs from the
        /// current one fires the same events as a change at run time.
        /// </summary>
        public override void SetData(NodeData nodeData)
        {
            base.SetData(nodeData);

            foreach (var data in nodeData.Data)
            {
                switch (data.Key)
                {
                    case "Enabled":
                        Enabled = GetNodeData<bool>(data.Value);
                        break;
                }
            }

        }

        /// <summary>
        /// Derived from the Disabled flag rather than stored separately. The setter acts only on a
        /// real change. The flag is updated before any event fires. The Normal/Disabled track plays
        /// first, and then a Pressed or Highlighted track is replayed so the look matches a control
        /// that is still held or hovered.
        /// </summary>
        [Category("Control")]
        [DefaultValue(true)]
        public bool Enabled
        {
            get { return (States & ControlStates.Disabled) == 0; }
            set
            {
                if (value && !Enabled)
                {
                    // Change active state
                    if (NuiManager.Instance.ActiveControl == this)
                        NuiManager.Instance.ActiveControl = null;

                    States &= ~ControlStates.Disabled;

                    NuiManager.Instance.FireEvent(this, EventType.ControlEnabled, EventPropagation.Bubble, new MouseEventData { Index = -1, X = -1, Y = -1 }, null);

                    NuiManager.Instance.FireEvent(this, EventType.PlayTrack, EventPropagation.Tunnel, new AnimationEventData { FromState = AnimationState.ControlDisabled, ToState = AnimationState.ControlNormal }, null);

                    // Pressed is checked before Highlighted because pressing also sets
                    // Highlighted. Example: enabling with Pressed|Highlighted set plays
                    // Disabled→Normal and then Highlighted→Pressed.
                    if ((States & ControlStates.Pressed) != 0)
                    {
                        NuiManager.Instance.FireEvent(this, EventType.PlayTrack, EventPropagation.Tunnel, new AnimationEventData { FromState = AnimationState.ControlHighlighted, ToState = AnimationState.ControlPressed }, null);
                    }
                    else if ((States & ControlStates.Highlighted) != 0)
                    {
                        NuiManager.Instance.FireEvent(this, EventType.PlayTrack, EventPropagation.Tunnel, new AnimationEventData { FromState = AnimationState.ControlNormal, ToState = AnimationState.ControlHighlighted }, null);
                    }
                }
                else if (!value && Enabled)
                {
                    // Mirrors the enabling branch, using the disabled variants of each track.
                    States |= ControlStates.Disabled;

                    NuiManager.Instance.FireEvent(this, EventType.ControlDisabled, EventPropagation.Bubble, new MouseEventData { Index = -1, X = -1, Y = -1 }, null);

                    NuiManager.Instance.FireEvent(this, EventType.PlayTrack, EventPropagation.Tunnel, new AnimationEventData { FromState = AnimationState.ControlNormal, ToState = AnimationState.ControlDisabled }, null);

                    if ((States & ControlStates.Pressed) != 0)
                    {
                        NuiManager.Instance.FireEvent(this, EventType.PlayTrack, EventPropagation.Tunnel, new AnimationEventData { FromState = AnimationState.ControlDisabledHighlighted, ToState = AnimationState.ControlDisabledPressed }, null);
                    }
                    else if ((States & ControlStates.Highlighted) != 0)
                    {
                        NuiManager.Instance.FireEvent(this, EventType.PlayTrack, EventPropagation.Tunnel, new AnimationEventData { FromState = AnimationState.ControlDisabled, ToState = AnimationState.ControlDisabledHighlighted }, null);
                    }
                }
            }
        }

        /// <summary>
        /// Sets Focused once, so repeated calls do nothing. The Disabled flag chooses between the
        /// focus and disabled-focus events, and both propagate with EventPropagation.Both.
        /// </summary>
        internal void Focus()
        {
            if ((States & ControlStates.Focused) == 0)
            {
                States |= ControlStates.Focused;

                if ((States & ControlStates.Disabled) == 0)
                {
                    NuiManager.Instance.FireEvent(this, EventType.ControlFocus, EventPropagation.Both, new MouseEventData { Index = -1, X = -1, Y = -1 }, null);
                }
                else
                {
                    NuiManager.Instance.FireEvent(this, EventType.ControlDisabledFocus, EventPropagation.Both, new MouseEventData { Index = -1, X = -1, Y = -1 }, null);
                }
            }
        }

        /// <summary>
        /// Clears Focused once and, like Focus, picks the plain or disabled event from the Disabled
        /// flag; it is virtual so subclasses can extend it.
        /// </summary>
        internal virtual void Blur()
        {
            if ((States & ControlStates.Focused) != 0)
            {
                States &= ~ControlStates.Focused;

                if ((States & ControlStates.Disabled) == 0)
                {
                    NuiManager.Instance.FireEvent(this, EventType.ControlBlur, EventPropagation.Both, new MouseEventData { Index = -1, X = -1, Y = -1 }, null);
                }
                else
                {
                    NuiManager.Instance.FireEvent(this, EventType.ControlDisabledBlur, EventPropagation.Both, new MouseEventData { Index = -1, X = -1, Y = -1 }, null);
                }
            }
        }

        /// <summary>
        /// Raw flag storage with no events. Writing it directly changes Enabled and the other flags
        /// without playing any track, so the methods here update it just before firing their
        /// events.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public ControlStates States
        {
            get { return m_States; }
            set 
            {
                if (States == value) 
                    return;
                
                m_States = value;
            }
        }

        /// <summary>
        /// Reads an int format version and then one boolean. Assigning that boolean through Enabled
        /// means a stored false sets Disabled and fires the disable events during loading.
        /// </summary>
        protected override void Deserialize(BinaryReader reader)
        {
            base.Deserialize(reader);

            int formatVersion = reader.ReadInt32();
            Enabled = reader.ReadBoolean();
        }

        /// <summary>
        /// Enabled is copied through its setter, so a disabled source also fires the disable events
        /// on the clone.
        /// </summary>
        public override Node DeepCopy()
        {
            var clone = (ControlGroup)base.DeepCopy();
            clone.Enabled = Enabled;
            return clone;
        }
    }

    public abstract class Control : ControlGroup
    {
        /// <summary>
        /// Sets its own node type after the ControlGroup constructor has set ControlGroup.
        /// </summary>
        protected Control()
        {
            Type = NodeType.Control;
        }

        /// <summary>
        /// Every change to the children tunnels a None→ControlNormal track, whatever the current
        /// flags are.
        /// </summary>
        protected override void OnChildrenChanged()
        {
            base.OnChildrenChanged();
            NuiManager.Instance.FireEvent(this, EventType.PlayTrack, EventPropagation.Tunnel, new AnimationEventData { FromState = AnimationState.None, ToState = AnimationState.ControlNormal }, null);
        }

        /// <summary>
        /// Highlights only once. If the control is already pressed, only the flag changes.
        /// Otherwise Activated or DisabledActivated bubbles up and the matching highlight track
        /// plays.
        /// </summary>
        internal void Activate()
        {
            if ((States & ControlStates.Highlighted) == 0)
            {
                States |= ControlStates.Highlighted;

                if ((States & ControlStates.Pressed) == 0)
                {
                    if ((States & ControlStates.Disabled) == 0)
                    {
                        NuiManager.Instance.FireEvent(this, EventType.ControlActivated, EventPropagation.Bubble, new MouseEventData { Index = -1, X = -1, Y = -1 }, null);

                        NuiManager.Instance.FireEvent(this, EventType.PlayTrack, EventPropagation.Tunnel, new AnimationEventData { FromState = AnimationState.ControlNormal, ToState = AnimationState.ControlHighlighted }, null);
                    }
                    else
                    { 
                        NuiManager.Instance.FireEvent(this, EventType.ControlDisabledActivated, EventPropagation.Bubble, new MouseEventData { Index = -1, X = -1, Y = -1 }, null);

                        NuiManager.Instance.FireEvent(this, EventType.PlayTrack, EventPropagation.Tunnel, new AnimationEventData { FromState = AnimationState.ControlDisabled, ToState = AnimationState.ControlDisabledHighlighted }, null);
                    }
                }
            }
        }

        /// <summary>
        /// Clears Highlighted and also Pressed, so a later button-up finds no press to release. The
        /// tracks start from the highlighted state even if the control was pressed.
        /// </summary>
        internal void Deactivate()
        {
            if ((States & ControlStates.Highlighted) != 0)
            {
                States &= ~ControlStates.Highlighted;

                if ((States & ControlStates.Pressed) != 0)
                {
                    States &= ~ControlStates.Pressed;
                }

                if ((States & ControlStates.Disabled) == 0)
                {
                    NuiManager.Instance.FireEvent(this, EventType.ControlDeactivated, EventPropagation.Bubble, new MouseEventData { Index = -1, X = -1, Y = -1 }, null);

                    NuiManager.Instance.FireEvent(this, EventType.PlayTrack, EventPropagation.Tunnel, new AnimationEventData { FromState = AnimationState.ControlHighlighted, ToState = AnimationState.ControlNormal }, null);
                }
                else
                {
                    NuiManager.Instance.FireEvent(this, EventType.ControlDisabledDeactivated, EventPropagation.Bubble, new MouseEventData { Index = -1, X = -1, Y = -1 }, null);
                    NuiManager.Instance.FireEvent(this, EventType.PlayTrack, EventPropagation.Tunnel, new AnimationEventData { FromState = AnimationState.ControlDisabledHighlighted, ToState = AnimationState.ControlDisabled }, null);
                }
            }
        }

        /// <summary>
        /// The base handling runs first and its result is returned unchanged; this override only
        /// updates flags and plays tracks.
        /// </summary>
        internal override bool HandleEvent(EventProperties eventProperties)
        {
            bool result = base.HandleEvent(eventProperties);

            switch (eventProperties.EventType)
            {
                case EventType.MouseButtonDown:
                case EventType.TouchStart:
                    {
                        // A second down event while pressed is ignored. Pressing also sets
                        // Highlighted, so the press track starts from the highlighted state.
                        if ((States & ControlStates.Pressed) == 0)
                        {
                            States |= ControlStates.Pressed;
                            States |= ControlStates.Highlighted;

                            if ((States & ControlStates.Disabled) == 0)
                            {
                                NuiManager.Instance.FireEvent(this, EventType.PlayTrack, EventPropagation.Tunnel, new AnimationEventData { FromState = AnimationState.ControlHighlighted, ToState = AnimationState.ControlPressed }, null);
                            }
                            else
                            {
                                NuiManager.Instance.FireEvent(this, EventType.PlayTrack, EventPropagation.Tunnel, new AnimationEventData { FromState = AnimationState.ControlDisabledHighlighted, ToState = AnimationState.ControlDisabledPressed }, null);
                            }
                        }
                    }
                    break;
                case EventType.MouseButtonUp:
                case EventType.TouchEnd:
                case EventType.TouchCancel:
                    {
                        // A release plays Pressed→Highlighted. If Highlighted has been cleared in
                        // the meantime, it then plays Highlighted→Normal, chaining the two tracks
                        // back to the resting look. The disabled branch does the same with the
                        // disabled states.
                        if ((States & ControlStates.Pressed) != 0)
                        {
                            States &= ~ControlStates.Pressed;

                            if ((States & ControlStates.Disabled) == 0)
                            {
                                NuiManager.Instance.FireEvent(this, EventType.PlayTrack, EventPropagation.Tunnel, new AnimationEventData { FromState = AnimationState.ControlPressed, ToState = AnimationState.ControlHighlighted }, null);

                                if ((States & ControlStates.Highlighted) == 0)
                                {
                                    NuiManager.Instance.FireEvent(this, EventType.PlayTrack, EventPropagation.Tunnel, new AnimationEventData { FromState = AnimationState.ControlHighlighted, ToState = AnimationState.ControlNormal }, null);
                                }
                            }
                            else
                            {
                                NuiManager.Instance.FireEvent(this, EventType.PlayTrack, EventPropagation.Tunnel, new AnimationEventData { FromState = AnimationState.ControlDisabledPressed, ToState = AnimationState.ControlDisabledHighlighted }, null);

                                if ((States & ControlStates.Highlighted) == 0)
                                {
                                    NuiManager.Instance.FireEvent(this, EventType.PlayTrack, EventPropagation.Tunnel, new AnimationEventData { FromState = AnimationState.ControlDisabledHighlighted, ToState = AnimationState.ControlDisabled }, null);
                                }
                            }
                        }
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// Losing capture while pressed ends the press the same way a button-up does, including the
        /// chained tracks.
        /// </summary>
        internal override void OnLostCapture()
        {
            base.OnLostCapture();

            if ((States & ControlStates.Pressed) != 0)
            {
                States &= ~ControlStates.Pressed;

                if ((States & ControlStates.Disabled) == 0)
                {
                    NuiManager.Instance.FireEvent(this, EventType.PlayTrack, EventPropagation.Tunnel, new AnimationEventData { FromState = AnimationState.ControlPressed, ToState = AnimationState.ControlHighlighted }, null);

                    if ((States & ControlStates.Highlighted) == 0)
                    {
                        NuiManager.Instance.FireEvent(this, EventType.PlayTrack, EventPropagation.Tunnel, new AnimationEventData { FromState = AnimationState.ControlHighlighted, ToState = AnimationState.ControlNormal }, null);
                    }
                }
                else
                {
                    NuiManager.Instance.FireEvent(this, EventType.PlayTrack, EventPropagation.Tunnel, new AnimationEventData { FromState = AnimationState.ControlDisabledPressed, ToState = AnimationState.ControlDisabledHighlighted }, null);

                    if ((States & ControlStates.Highlighted) == 0)
                    {
                        NuiManager.Instance.FireEvent(this, EventType.PlayTrack, EventPropagation.Tunnel, new AnimationEventData { FromState = AnimationState.ControlDisabledHighlighted, ToState = AnimationState.ControlDisabled }, null);
                    }
                }
            }
        }

        /// <summary>
        /// Adds nothing beyond the base theme update.
        /// </summary>
        public override void ThemeUpdate()
        {
            base.ThemeUpdate();
        }
    }
}
