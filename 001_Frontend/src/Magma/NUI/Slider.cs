/*
 * Keeps an integer between Minimum and Maximum for a slider control group and draws it only
 * through animation events. Every change to Value, KnobSize, Minimum or Maximum calls
 * UpdateAnimationPosition. That method starts the four slider animation tracks on the children,
 * seeks them to positions on a 0–1000 scale, then invalidates layout for children whose layout
 * tracks have settled in those states. User input arrives through HandleEvent: the increment and
 * decrement buttons record a start time and subscribe to the frame tick, which steps Value in
 * proportion to elapsed time. The trackbar button maps the pointer position to a value on press
 * and on drag. SetData, Deserialize and CopyFields apply stored settings through the same property
 * setters.
 */
#region

using System;
using System.ComponentModel;
using System.IO;
using Magma.NUI.Animation;
using Magma.NUI.Events;
using Magma.Shared.Attributes;
using SyraLin.Math;

#endregion

namespace Magma.NUI
{
    [Toolbox("pack://application:,,,/Magma.NUI;component/Images/Slider.png", "Slider", "NUI")]
    public class Slider : ControlGroup
    {
        /// <summary>
        /// Set only while SetData applies stored values, so the setters still update the animations
        /// but do not raise SliderValueChanged.
        /// </summary>
        private bool m_bPreventUserEvents;
        /// <summary>
        /// Raw value as last assigned. It may lie outside Minimum..Maximum; the Value getter clamps
        /// it on every read.
        /// </summary>
        private int m_iValue;
        /// <summary>
        /// Fraction of the track the knob covers, read through KnobSize, which caps it at 1.0.
        /// </summary>
        private float m_fKnobSize;
        private int m_iMinimum;
        private int m_iMaximum;
        /// <summary>
        /// True from a trackbar press until the next button release of any source; drag events move
        /// the value only while it is set.
        /// </summary>
        private bool m_bTrackbarPressed;
        /// <summary>
        /// Timer reading at the last step of a held increment button, or null when it is not held.
        /// NuiManager_OnFrameTick resets it every tick, so each step measures only the time since
        /// the previous one.
        /// </summary>
        private float? m_IncrementActivationTime = null;
        /// <summary>
        /// Same role for the decrement button. Both can be non-null at once, and the tick handler
        /// then applies both steps in the same tick.
        /// </summary>
        private float? m_DecrementActivationTime = null;

        #region Properties

        #region Layout


        [Category("Slider layout")]
        [DisplayName("Increment button name")]
        public string IncrementButtonName { get; set; }


        [Category("Slider layout")]
        [DisplayName("Decrement button name")]
        public string DecrementButtonName { get; set; }


        [Category("Slider layout")]
        [DisplayName("Track bar button name")]
        public string TrackbarButtonName { get; set; }

        #endregion

        #region Data


        /// <summary>
        /// Reads clamp the stored value into the range: with Minimum 0 and Maximum 100, a stored
        /// 130 reads as 100. The setter compares against the raw stored value, not the clamped one.
        /// </summary>
        [Category("Slider data")]
        public int Value
        {
            get
            {
                return System.Math.Max(Minimum, System.Math.Min(Maximum, m_iValue));
            }
            set
            {
                if (m_iValue == value)
                {
                    return;
                }

                m_iValue = value;

                // Passing true lets UpdateAnimationPosition raise SliderValueChanged, which the
                // knob and range setters never request.
                UpdateAnimationPosition(true);
            }
        }


        /// <summary>
        /// Capped at 1.0 on read, so 1.0 - KnobSize in the pre-knob and post-knob positions does
        /// not drop below zero.
        /// </summary>
        [Category("Slider data")]
        public float KnobSize
        {
            get
            {
                return System.Math.Min(1.0f, m_fKnobSize);
            }
            set
            {
                if (m_fKnobSize == value)
                {
                    return;
                }

                m_fKnobSize = value;

                UpdateAnimationPosition(false);
            }
        }


        /// <summary>
        /// Changing either bound re-seeks the animations because the fraction t depends on both. It
        /// does not report a value change, even when the clamped Value moves as a result.
        /// </summary>
        [Category("Slider data")]
        public int Minimum
        {
            get
            {
                return m_iMinimum;
            }
            set
            {
                if (m_iMinimum != value)
                {
                    m_iMinimum = value;

                    UpdateAnimationPosition(false);
                }
            }
        }


        /// <summary>
        /// When Maximum is not above Minimum, t stays 0 and Value reads as Minimum: with Minimum 10
        /// and Maximum 5, Min(5, v) is at most 5 and Max(10, …) gives 10.
        /// </summary>
        [Category("Slider data")]
        public int Maximum
        {
            get
            {
                return m_iMaximum;
            }
            set
            {
                if (m_iMaximum != value)
                {
                    m_iMaximum = value;

                    UpdateAnimationPosition(false);
                }
            }
        }

        #endregion

        #endregion

        #region Constructors


        public Slider() : base()
        {
            Type = NodeType.Slider;
        }

        #endregion

        #region Initialize


        /// <summary>
        /// Keys are applied in the order nodeData.Data yields them. A Value that arrives before its
        /// bounds is still stored raw, then clamped on read once the bounds are set. The flag
        /// brackets the loop so none of these assignments raise SliderValueChanged.
        /// </summary>
        public override void SetData(NodeData nodeData)
        {
            base.SetData(nodeData);

            m_bPreventUserEvents = true;

            foreach (var data in nodeData.Data)
            {
                switch (data.Key)
                {
                    case "Minimum":
                        Minimum = GetNodeData<int>(data.Value);
                        break;
                    case "Maximum":
                        Maximum = GetNodeData<int>(data.Value);
                        break;
                    case "Value":
                        Value = GetNodeData<int>(data.Value);
                        break;
                    case "KnobSize":
                        KnobSize = GetNodeData<float>(data.Value);
                        break;
                }
            }

            m_bPreventUserEvents = false;
        }

        /// <summary>
        /// Seeks the child animations after the base initialisation, so the first knob position
        /// matches the stored data without a value-changed event.
        /// </summary>
        protected override void InternalInitialize()
        {
            base.InternalInitialize();

            UpdateAnimationPosition(false);
        }

        #endregion

        #region Event Handling


        /// <summary>
        /// Runs the base handling first and returns its result unchanged; the slider only adds
        /// reactions to button events from its three named child buttons. Pressing increment or
        /// decrement records the current timer and subscribes to the frame tick. Releasing the same
        /// button clears the time and unsubscribes.
        /// </summary>
        internal override bool HandleEvent(EventProperties eventProperties)
        {
            bool bFinished = base.HandleEvent(eventProperties);

            if (eventProperties.EventType == EventType.ButtonPressed)
            {
                if (eventProperties.SourceName == IncrementButtonName)
                {
                    m_IncrementActivationTime = NuiManager.Instance.Timer;
                    NuiManager.Instance.OnFrameTick += NuiManager_OnFrameTick;
                }
                else if (eventProperties.SourceName == DecrementButtonName)
                {
                    m_DecrementActivationTime = NuiManager.Instance.Timer;
                    NuiManager.Instance.OnFrameTick += NuiManager_OnFrameTick;
                }
                else if (eventProperties.SourceName == TrackbarButtonName)
                {
                    m_bTrackbarPressed = true;
                    // A press on the trackbar moves the value straight to the pointer position.
                    UpdateTrackbar(eventProperties);
                }
            }
            else if (eventProperties.EventType == EventType.ButtonReleased)
            {
                if (eventProperties.SourceName == IncrementButtonName)
                {
                    m_IncrementActivationTime = null;
                    NuiManager.Instance.OnFrameTick -= NuiManager_OnFrameTick;
                }
                else if (eventProperties.SourceName == DecrementButtonName)
                {
                    m_DecrementActivationTime = null;
                    NuiManager.Instance.OnFrameTick -= NuiManager_OnFrameTick;
                }

                // Cleared on every release, whatever its source, so any release ends a trackbar
                // drag.
                m_bTrackbarPressed = false;
            }
            else if (eventProperties.EventType == EventType.ButtonDragged && m_bTrackbarPressed)
            {
                UpdateTrackbar(eventProperties);
            }

            return bFinished;
        }


        /// <summary>
        /// Finds the trackbar node by joining the slider's node path, '@' and the event source
        /// name. It converts the mouse position into that node's local space with its animated
        /// screen-to-node matrix, then maps the horizontal offset linearly onto the range. Example:
        /// rect Min.X 10, width 200 and local X 110 give t = 0.5; with Minimum 0 and Maximum 100,
        /// Value becomes 50. A pointer beyond the bar gives t outside 0..1, which the Value getter
        /// clamps on read. The int cast truncates toward zero.
        /// </summary>
        private void UpdateTrackbar(EventProperties eventProperties)
        {
            Node trackbarButton = NuiManager.Instance.GetNodes(NuiManager.Instance.GetNodePath(this) + '@' + eventProperties.SourceName)[0];

            MouseEventData mouseData = (MouseEventData)eventProperties.Data;

            Vector2 pos_Internal = new Vector2(mouseData.X, mouseData.Y);

            Vector2 posLocal = Matrix3x2.TransformPoint(trackbarButton.GetScreenToNodeMatrixAnimated(), pos_Internal);

            float t = (posLocal.X - trackbarButton.LayoutedRect.Min.X) / trackbarButton.LayoutedRect.Width;

            Value = (int)(t * (Maximum - Minimum) + Minimum);
        }

        #endregion

        #region Update ui


        /// <summary>
        /// Each tick moves the value by half the range per second of elapsed time. With range 100
        /// and 0.016 s since the last tick, change is 100 × 0.008 = 0.8, rounded up to 1, so any
        /// positive elapsed time moves at least one step. The activation time is then reset to now,
        /// so the next tick measures only its own interval.
        /// </summary>
        private void NuiManager_OnFrameTick(object sender, EventArgs e)
        {
            float timer = NuiManager.Instance.Timer;
            if (m_IncrementActivationTime != null)
            {
                float timeDiff = timer - m_IncrementActivationTime.Value;
                timeDiff = timeDiff / 2;
                float change = ((Maximum - Minimum) * timeDiff);
                Value += (int)System.Math.Ceiling(change);
                m_IncrementActivationTime = timer;
            }
            if (m_DecrementActivationTime != null)
            {
                float timeDiff = timer - m_DecrementActivationTime.Value;
                timeDiff = timeDiff / 2;
                float change = ((Maximum - Minimum) * timeDiff);
                Value -= (int)System.Math.Ceiling(change);
                m_DecrementActivationTime = timer;
            }
        }

        /// <summary>
        /// Turns the current value and knob size into animation positions and, on request,
        /// announces the change. t is the value's fraction of the range; when Maximum is not above
        /// Minimum it stays 0, which avoids dividing by zero.
        /// </summary>
        private void UpdateAnimationPosition(bool _bChangedValue)
        {
            double denominator = Maximum - Minimum;
            double t = 0.0;
            if (denominator > 0)
                t = (Value - Minimum) / denominator;

            // These four PlayTrack events move the children's tracks from None into each slider
            // state before the seeks below set their positions. Both kinds of event tunnel down
            // the tree.
            NuiManager.Instance.FireEvent(this, EventType.PlayTrack, EventPropagation.Tunnel,
                                          new AnimationEventData
                                          {
                                              FromState = AnimationState.None,
                                              ToState = AnimationState.Slider
                                          });

            NuiManager.Instance.FireEvent(this, EventType.PlayTrack, EventPropagation.Tunnel,
                                          new AnimationEventData
                                          {
                                              FromState = AnimationState.None,
                                              ToState = AnimationState.SliderPreKnob
                                          });

            NuiManager.Instance.FireEvent(this, EventType.PlayTrack, EventPropagation.Tunnel,
                                          new AnimationEventData
                                          {
                                              FromState = AnimationState.None,
                                              ToState = AnimationState.SliderKnob
                                          });

            NuiManager.Instance.FireEvent(this, EventType.PlayTrack, EventPropagation.Tunnel,
                                          new AnimationEventData
                                          {
                                              FromState = AnimationState.None,
                                              ToState = AnimationState.SliderPostKnob
                                          });

            // Positions use a 0–1000 scale. Example: range 0..100, Value 25 and KnobSize 0.2 give
            // slider 250, pre-knob 0.8 × 0.25 × 1000 = 200, knob 200 and post-knob 0.8 × 0.75 ×
            // 1000 = 600. The last three always add up to 1000.
            NuiManager.Instance.FireEvent(this, EventType.SetAnimationPosition, EventPropagation.Tunnel,
                                          new AnimationEventData
                                          {
                                              FromState = AnimationState.Slider,
                                              ToState = AnimationState.Slider,
                                              Position = t * 1000.0
                                          });

            NuiManager.Instance.FireEvent(this, EventType.SetAnimationPosition, EventPropagation.Tunnel,
                                          new AnimationEventData
                                          {
                                              FromState = AnimationState.SliderPreKnob,
                                              ToState = AnimationState.SliderPreKnob,
                                              Position = (1.0 - KnobSize) * t * 1000.0
                                          });

            NuiManager.Instance.FireEvent(this, EventType.SetAnimationPosition, EventPropagation.Tunnel,
                                          new AnimationEventData
                                          {
                                              FromState = AnimationState.SliderKnob,
                                              ToState = AnimationState.SliderKnob,
                                              Position = KnobSize * 1000.0
                                          });

            NuiManager.Instance.FireEvent(this, EventType.SetAnimationPosition, EventPropagation.Tunnel,
                                          new AnimationEventData
                                          {
                                              FromState = AnimationState.SliderPostKnob,
                                              ToState = AnimationState.SliderPostKnob,
                                              Position = (1.0 - KnobSize) * (1.0 - t) * 1000.0
                                          });

            // Only value changes raise SliderValueChanged, and not while SetData is applying
            // stored data. The event bubbles up and carries the clamped value.
            if (_bChangedValue && !m_bPreventUserEvents)
            {
                NuiManager.Instance.FireEvent(this, EventType.SliderValueChanged, EventPropagation.Bubble,
                                              new SliderEventData
                                              {
                                                  Value = Value
                                              });
            }

            // Runs after the seeks, so layout is invalidated against the new track positions.
            InvalidateChildLayoutAnimations();
        }


        /// <summary>
        /// Walks the nodes returned for this slider and invalidates layout for each one whose
        /// alignment-anchor, grid-weight or growth-pivot track is settled (State equals NextState)
        /// in a state from Slider to SliderPostKnob. The range test relies on those four states
        /// being contiguous in AnimationState. Anchor and weight tracks invalidate the parent's
        /// layout; a pivot track invalidates the node's own.
        /// </summary>
        private void InvalidateChildLayoutAnimations()
        {
            foreach (Node node in NuiManager.Instance.GetNodes<Node>(this, true))
            {
                if (node.AlignmentAnchorAnimation != null)
                {
                    Track<Vector2> track = node.AlignmentAnchorAnimation.CurrentTrack;
                    if (track != null && track.State >= AnimationState.Slider && track.State <= AnimationState.SliderPostKnob && track.State == track.NextState)
                    {
                        node.InvalidateLayoutParent(false, true);
                    }
                }

                if (node.GridWeightAnimation != null)
                {
                    Track<float> track = node.GridWeightAnimation.CurrentTrack;
                    if (track != null && track.State >= AnimationState.Slider && track.State <= AnimationState.SliderPostKnob && track.State == track.NextState)
                    {
                        node.InvalidateLayoutParent(false, true);
                    }
                }

                if (node.GrowthPivotAnimation != null)
                {
                    Track<Vector2> track = node.GrowthPivotAnimation.CurrentTrack;
                    if (track != null && track.State >= AnimationState.Slider && track.State <= AnimationState.SliderPostKnob && track.State == track.NextState)
                    {
                        node.InvalidateLayout(true, true);
                    }
                }
            }         
        }

        #endregion

        #region Serializing


        protected override void Deserialize(BinaryReader reader)
        {
            base.Deserialize(reader);

            // Reads and discards a 32-bit integer so the three button names that follow are read
            // from the right offset.
            reader.ReadInt32();

            IncrementButtonName = reader.ReadString();
            DecrementButtonName = reader.ReadString();
            TrackbarButtonName = reader.ReadString();

            // Assigned through the setters, so each one re-seeks the animations. A changed Value
            // raises SliderValueChanged here, because the suppression flag is not set during
            // Deserialize.
            Minimum = reader.ReadInt32();
            Maximum = reader.ReadInt32();
            Value = reader.ReadInt32();
            // KnobSize is stored as a Single, so a fraction such as 0.2 survives serialization.
            KnobSize = reader.ReadSingle();
        }

        #endregion

        #region Copy

        public override Node ShallowCopy()
        {
            Slider shallowCopy = new Slider();
            CopyFields(shallowCopy);
            return shallowCopy;
        }

        /// <summary>
        /// Copies through the public setters, bounds first and value after. Value is read through
        /// its clamping getter, so the copy receives the clamped number rather than the raw stored
        /// one.
        /// </summary>
        protected void CopyFields(Slider target)
        {
            base.CopyFields(target);
            target.IncrementButtonName = IncrementButtonName;
            target.DecrementButtonName = DecrementButtonName;
            target.TrackbarButtonName = TrackbarButtonName;

            target.Minimum = Minimum;
            target.Maximum = Maximum;
            target.Value = Value;
            target.KnobSize = KnobSize;
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Removes the frame-tick subscription that a held increment or decrement button adds.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            NuiManager.Instance.OnFrameTick -= NuiManager_OnFrameTick;
        }

        #endregion
    }
}
