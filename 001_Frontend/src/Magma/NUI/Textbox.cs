/*
 * Makes a button act as an editable text field whose text is shown in a child label found by name.
 * A click starts an edit session through the manager's text input service, which reports content
 * changes, completion and keyboard slide-in back through callbacks. m_bEditing tracks the session,
 * so a second click does not reopen it. During a session, layout updates move the input with the
 * control, and blur or a StopEdit command ends it. The raw text is kept here, while the label
 * receives an escaped copy.
 */
#region

using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using Magma.Shared.Attributes;
using SyraLin.Math;

#endregion

namespace Magma.NUI
{
    [Toolbox("pack://application:,,,/Magma.NUI;component/Images/Textbox.png", "TextBox", "NUI")]
    public class TextBox : Button
    {
        /// <summary>
        /// Cached result of the LabelName lookup; cleared after cloning so a clone looks up its own
        /// label.
        /// </summary>
        private Label m_Label;
        private string m_sText;
        /// <summary>
        /// True from OnClick until OnEditComplete. It is set only when a label exists, which
        /// LayoutUpdate relies on when it reads Label without a check.
        /// </summary>
        private bool m_bEditing;

        public TextBox()
            : base()
        {
            Type = NodeType.TextBox;
            m_sText = string.Empty;
            LabelName = string.Empty;
            MaxTextLength = 0;
        }

        /// <summary>
        /// Name of the label holding the text (mandatory).
        /// </summary>
        public string LabelName
        {
            get;
            set;
        }

        /// <summary>
        /// Max length of the text. 0 means that there is no length restriction.
        /// </summary>
        public int MaxTextLength
        {
            get;
            set;
        }

        /// <summary>
        /// Defines what keys are available on the virtual screen keyboard.
        /// </summary>
        public KeyboardType KeyboardType
        {
            get;
            set;
        }

        /// <summary>
        /// Defines the button in the lower right corner of the virtual.
        /// </summary>
        public KeyboardActionButtonType ActionButtonType
        {
            get;
            set;
        }

        /// <summary>
        /// Text that is displayed on the action button instead of the predefined label.
        /// 
        /// Use it only it "ActionButtonType" is set to "KeyboardActionButtonType.Custom".
        /// </summary>
        public string ActionButtonText
        {
            get;
            set;
        }

        /// <summary>
        /// The label of the TextBox depends on the LabelName property. 
        /// </summary>
        public Label Label
        {
            // Searches by LabelName on first use and caches a hit. A miss returns null without
            // caching, so later reads search again. A match that is not a Label also leaves null
            // in the cache and is searched again next time.
            get
            {
                if (m_Label != null)
                {
                    return m_Label;
                }

                List<Node> nodeList = new List<Node>();
                GetNodes(LabelName, nodeList);
                if (nodeList.Count == 0)
                {
                    return null;
                }

                m_Label = nodeList[0] as Label;
                return m_Label;
            }
        }

        /// <summary>
        /// The text that is displayed by the label.
        /// </summary>
        public string Text
        {
            get
            {
                return m_sText;
            }
            // m_sText keeps the raw text used by edits and events. The label gets a copy with BB
            // control characters escaped, so typed characters are not read as BB codes. Without a
            // label, the text is only stored.
            set
            {
                if (m_sText == value)
                {
                    return;
                }

                m_sText = value;

                if (Label != null)
                {
                    Label.Text = LabelProxy.EscapeBBControlChars(value);
                }
            }
        }

        public override void SetData(NodeData nodeData)
        {
            base.SetData(nodeData);

            foreach (var data in nodeData.Data)
            {
                switch (data.Key)
                {
                    case "Text":
                        Text = GetNodeData<string>(data.Value);
                        break;
                    case "MaxTextLength":
                        MaxTextLength = GetNodeData<int>(data.Value);
                        break;
                    case "KeyboardType":
                        KeyboardType = GetNodeData<KeyboardType>(data.Value);
                        break;
                    case "ActionButtonType":
                        ActionButtonType = GetNodeData<KeyboardActionButtonType>(data.Value);
                        break;
                    case "ActionButtonText":
                        ActionButtonText = GetNodeData<string>(data.Value);
                        break;
                    // Deferred through the manager's action queue instead of starting the edit
                    // while data is still being applied.
                    case "StartEdit":
                        NuiManager.Instance.EnqueueAction(StartEdit);
                        break;
                    case "StopEdit":
                        // Ends a running edit in one of two ways: by releasing focus when this
                        // textbox holds it, otherwise by finishing the input query directly.
                        if (m_bEditing)
                        {
                            if (NuiManager.Instance.FocusedControlGroup == this)
                            {
                                NuiManager.Instance.FocusedControlGroup = null;
                            }
                            else
                            {
                                NuiManager.Instance.TextInput.FinishInputQuery();
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Takes focus before opening the editor; OnEditComplete releases it again if this textbox
        /// still holds it.
        /// </summary>
        private void StartEdit()
        {
            if (!m_bEditing)
            {
                NuiManager.Instance.FocusedControlGroup = this;
                OnClick();
            }
        }

        /// <summary>
        /// Opens the text input with the current text and these settings: multi-line unless the
        /// label is limited to one line, the length limit (0 for none) and the keyboard settings.
        /// It adds a location hint built from the node-to-screen matrix, the label's rect, its font
        /// path, its font size scaled by the point scale factor, and its text colour.
        /// </summary>
        protected override void OnClick()
        {
            if (Label != null && !m_bEditing)
            {
                m_bEditing = true;
                NuiManager.Instance.TextInput.InputQuery(Text,
                    Label.MaxLines != 1,
                    MaxTextLength,
                    KeyboardType,
                    ActionButtonType,
                    ActionButtonText,
                    new UiLocationHint(
                        GetNodeToScreenMatrix(),
                        Label.LayoutedRect.TopLeft.X,
                        Label.LayoutedRect.TopLeft.Y,
                        Label.LayoutedRect.Width,
                        Label.LayoutedRect.Height,
                        Label.m_Font.Value.Path,
                        NuiManager.Instance.PointScaleFactor * Label.m_Font.Value.Size,
                        Label.TextColor.Value),
                    OnEditComplete,
                    OnEditContentChanged,
                    OnKeyboardSlideIn);
            }
        }

        /// <summary>
        /// Stores the final text and closes the session. It bubbles TextChanged with whether the
        /// action button confirmed the text, and gives up focus if this textbox still holds it.
        /// </summary>
        private void OnEditComplete(string _sEditedText, bool _bActionButtonPressed)
        {
            Text = _sEditedText;
            m_bEditing = false;
            NuiManager.Instance.FireEvent(this,
                EventType.TextChanged, EventPropagation.Bubble,
                new TextEventData
                {
                    Text = m_sText,
                    TextConfirmed = _bActionButtonPressed
                });

            if (NuiManager.Instance.FocusedControlGroup == this)
            {
                NuiManager.Instance.FocusedControlGroup = null;
            }
        }

        /// <summary>
        /// Each intermediate edit updates the text and bubbles TextEditInProgress, always marked
        /// unconfirmed.
        /// </summary>
        private void OnEditContentChanged(string _sNewContent)
        {
            Text = _sNewContent;
            NuiManager.Instance.FireEvent(this,
                EventType.TextEditInProgress, EventPropagation.Bubble,
                new TextEventData
                {
                    Text = m_sText,
                    TextConfirmed = false
                });
        }

        /// <summary>
        /// Forwards the visible area above the keyboard as a bubbling KeyboardSlideIn event,
        /// ignored once the session has ended.
        /// </summary>
        private void OnKeyboardSlideIn(BoundingRect _VisibleRectAbove)
        {
            if (m_bEditing)
            {
                NuiManager.Instance.FireEvent(this,
                    EventType.KeyboardSlideIn, EventPropagation.Bubble, _VisibleRectAbove);
            }
        }

        /// <summary>
        /// Skips all work when the layout is clean, this is not a full run, and both rect and
        /// translation are unchanged. Otherwise it lays out through the base class. During an edit,
        /// it then moves the text input to the label's new screen location using the same hint
        /// fields as OnClick.
        /// </summary>
        public override void LayoutUpdate(BoundingRect rect, Vector2 translation, bool _bFullRun)
        {
            if (0 == (m_eNodeFlags & ENodeFlags.LayoutDirty) && !_bFullRun && rect.Equals(LayoutedRect) && translation.Equals(Translation))
            {
                return;
            }

            base.LayoutUpdate(rect, translation, _bFullRun);

            if (m_bEditing)
            {
                NuiManager.Instance.TextInput.InputMove(
                    new UiLocationHint(
                        GetNodeToScreenMatrix(),
                        Label.LayoutedRect.TopLeft.X,
                        Label.LayoutedRect.TopLeft.Y,
                        Label.LayoutedRect.Width,
                        Label.LayoutedRect.Height,
                        Label.m_Font.Value.Path,
                        NuiManager.Instance.PointScaleFactor * Label.m_Font.Value.Size,
                        Label.TextColor.Value));
            }
        }

        /// <summary>
        /// Losing focus finishes an active input query.
        /// </summary>
        internal override void Blur()
        {
            base.Blur();

            if (m_bEditing)
            {
                NuiManager.Instance.TextInput.FinishInputQuery();
            }
        }

        protected override void Deserialize(BinaryReader reader)
        {
            base.Deserialize(reader);

            // Files from version 13 on also carry the length limit, keyboard type, action button
            // type and action button text. Older files leave the constructor defaults, such as
            // MaxTextLength 0.
            int iFileVersion = reader.ReadInt32();

            LabelName = reader.ReadString();
            Text = reader.ReadString();
            if (iFileVersion >= 13)
            {
                MaxTextLength = reader.ReadInt32();
                KeyboardType = (KeyboardType)reader.ReadInt32();
                ActionButtonType = (KeyboardActionButtonType)reader.ReadInt32();
                ActionButtonText = reader.ReadString();
            }
        }

        public override Node ShallowCopy()
        {
            TextBox shallowCopy = new TextBox();
            CopyFields(shallowCopy);
            return shallowCopy;
        }

        /// <summary>
        /// Copies the label name but not m_Label, so the copy resolves its own label through the
        /// lookup.
        /// </summary>
        protected void CopyFields(TextBox target)
        {
            base.CopyFields(target);
            target.LabelName = LabelName;
            target.Text = Text;
            target.MaxTextLength = MaxTextLength;
            target.KeyboardType = KeyboardType;
            target.ActionButtonType = ActionButtonType;
            target.ActionButtonText = ActionButtonText;
        }

        /// <summary>
        /// Reset internal state after cloning.
        /// </summary>
        public override void CloneConstructor()
        {
            base.CloneConstructor();
            m_Label = null;
        }
    }
}
