/*
 * Implements a top-level UI group with an open/close state machine. Show and Hide fire bubbling
 * window events and start a tunnelling animation track; when that track has a nonzero length, the
 * window holds an Opening or Closing state until a frame-tick handler sees the duration elapse.
 * The state gates drawing, hit testing and input handling. LayoutUpdate places the window at one
 * of nine anchors inside its parent or the root window, or at the given translation for Custom,
 * and raises SizeChanged when the laid-out rectangle changes. An alternative draw path gives each
 * visible child its own layer and layer tint.
 */
namespace Magma.NUI
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Xml.Serialization;
    using SyraLin;
    using SyraLin.Math;
    using Magma.NUI.Animation;
    using Magma.NUI.Events;
    using Magma.NUI.Layout;
    using Magma.NUI.Theme;
    using Magma.Shared.Attributes;

    [Toolbox("pack://application:,,,/Magma.NUI;component/Images/Window.png", "Window", "NUI")]
    public class Window : Group
    {
        #region WINDOW STATE
        /// <summary>
        /// Window state.
        /// </summary>
        public enum WindowStates
        {
            /// <summary>
            /// Members start at 1, so default(WindowStates) is not a named state, and the
            /// constructor sets Closed explicitly.
            /// </summary>
            Opening = 1,
            Opened = 2,
            Closing = 3,
            Closed = 4,
        }
        #endregion

        #region WINDOW STARTUP POSITION
        /// <summary>
        /// Specifies in which screen part the window has to be positioned at startup.
        /// The is not a continuous repositioning, meaning that after resizing the parent
        /// to the window, the window is no longer centered.
        /// </summary>
        public enum WindowStartupPosition
        {
            /// <summary>
            /// LayoutUpdate recomputes the anchored translation on every pass from the current area
            /// size and window size.
            /// </summary>
            TopLeft,
            TopCenter,
            TopRight,

            CenterLeft,
            Center,
            CenterRight,

            BottomLeft,
            BottomCenter,
            BottomRight,

            /// <summary>
            /// Use a custom Matrix
            /// </summary>
            Custom,
        }
        #endregion

        [Browsable(false)]
        public Dictionary<EventType, NuiEventHandler> EventHandlers;

        #region CTOR
        public Window()
        {
            Type = NodeType.Window;
            EventHandlers = new Dictionary<EventType, NuiEventHandler>();
            // Starting Closed means Draw returns false, HitTest returns null and input events are
            // refused until Show runs.
            WindowState = WindowStates.Closed;
            ConsumeBubbleEvents = false;
            InitiallyOpen = false;
            HitTestOnTransition = true;
            // Custom makes LayoutUpdate keep the translation it is handed.
            StartupPosition = WindowStartupPosition.Custom;
        }
        #endregion

        protected override void InternalInitialize()
        {
            base.InternalInitialize();
            // Base initialization runs first, so the window is set up before Show fires its
            // opening events and track.
            if (InitiallyOpen)
            {
                Show();
            }
        }

        [Browsable(false)]
        [XmlIgnore]
        internal bool IsModal
        {
            set
            {
                m_IsModal = value;
            }
        }

        #region PROPERTIES

        WindowStates m_State;
        [Browsable(false)]
        [XmlIgnore]
        internal WindowStates WindowState
        {
            get
            {
                return m_State;
            }
            private set
            {
                m_State = value;
            }
        }

        [Browsable(false)]
        [XmlIgnore]
        public bool ConsumeBubbleEvents { get; set; }

        [Category("Window")]
        [DisplayName("Starts opened")]
        public bool InitiallyOpen { get; set; }

        [Category("Window")]
        [DisplayName("Hit test on transition")]
        [DefaultValue(true)]
        public bool HitTestOnTransition { get; set; }

        #endregion

        public override void SetData(NodeData nodeData)
        {
            base.SetData(nodeData);

            // Keys are applied in the dictionary's enumeration order after base.SetData has run,
            // and unrecognized keys are skipped.
            foreach (var keyValuePair in nodeData.Data)
            {
                var dataKey = keyValuePair.Key;

                switch (dataKey)
                {
                    case "StartupPosition":
                        StartupPosition = GetNodeData<WindowStartupPosition>(keyValuePair.Value);
                        break;
                    case "IsOpened":
                        // IsOpened routes through Show or Hide, so the usual events and animation
                        // follow.
                        IsOpened = GetNodeData<bool>(keyValuePair.Value);
                        break;
                    case "InitiallyOpen":
                        InitiallyOpen = GetNodeData<bool>(keyValuePair.Value);
                        break;
                    case "SendSizeChangedEvent":
                        // This key only triggers the event; its value is not read.
                        FireSizeChangedEvent();
                        break;
                    default:
                        // ignore
                        break;
                }
            }
        }

        [Browsable(false)]
        public bool IsOpened
        {
            set
            {
                // Calling Show while Closing reverses the close, because Show's guard only rejects
                // Opening and Opened, and the tick handler finishes whichever state is current
                // when the time is up.
                if (!IsOpeningState() && value)
                {
                    Show();
                }
                else if ((IsOpeningState() || IsOpenedState()) && !value)
                {
                    // A false value while Closing or Closed does nothing.
                    Hide();
                }
            }
        }

        #region POSITION

        protected WindowStartupPosition m_StartupPosition;
        /// <summary>
        /// Private event raised after each real StartupPosition change, following the layout
        /// invalidation.
        /// </summary>
        EventHandler OnStartupPositionChanged;

        [Category("Window")]
        [DisplayName("Startup position")]
        [DefaultValue(WindowStartupPosition.Custom)]
        public WindowStartupPosition StartupPosition
        {
            get
            {
                return m_StartupPosition;
            }
            set
            {
                if (m_StartupPosition != value)
                {
                    m_StartupPosition = value;
                    // Any real change invalidates layout, which is where the new anchor takes
                    // effect.
                    InvalidateLayout(false, true);

                    if (OnStartupPositionChanged != null)
                    {
                        OnStartupPositionChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        #endregion

        #region MODAL STATE

        public void Show()
        {
            // Repeated Show calls during or after opening are ignored, so opening events fire once
            // per transition.
            if (IsOpeningState() || IsOpenedState())
            {
                return;
            }
            NuiManager.Instance.FireEvent(this, EventType.WindowOpening, EventPropagation.Bubble);

            NuiManager.Instance.FireEvent(this, EventType.PlayTrack, EventPropagation.Tunnel,
                new AnimationEventData() { FromState = AnimationState.WindowClosed, ToState = AnimationState.WindowOpened});
            // The duration is the last keyframe of the closed-to-opened draw animation; zero means
            // there is nothing to wait for.
            animationDuration = GetLastDrawAnimationKeyframe(this, AnimationState.WindowClosed, AnimationState.WindowOpened);

            if (animationDuration > 0)
            {
                WindowState = WindowStates.Opening;
                animationStart = NuiManager.Instance.Timer;
                // Unsubscribing first keeps the handler attached only once when Show follows an
                // unfinished Hide.
                NuiManager.Instance.OnFrameTick -= NuiManager_OnFrameTick;
                NuiManager.Instance.OnFrameTick += NuiManager_OnFrameTick;
            }
            else
            {
                // Without an animation the window opens at once, and WindowOpened follows
                // WindowOpening within the same call.
                WindowState = WindowStates.Opened;
                NuiManager.Instance.FireEvent(this, EventType.WindowOpened, EventPropagation.Bubble);
            }
        }

        public void Hide()
        {
            // Hide mirrors Show, using the opened-to-closed track and the WindowClosing and
            // WindowClosed events.
            if (IsClosed() || IsClosing())
            {
                return;
            }
            NuiManager.Instance.FireEvent(this, EventType.WindowClosing, EventPropagation.Bubble);
            NuiManager.Instance.FireEvent(this, EventType.PlayTrack, EventPropagation.Tunnel,
                   new AnimationEventData() { FromState = AnimationState.WindowOpened, ToState = AnimationState.WindowClosed });
            animationDuration = GetLastDrawAnimationKeyframe(this, AnimationState.WindowOpened, AnimationState.WindowClosed);

            if (animationDuration > 0)
            {
                WindowState = WindowStates.Closing;
                animationStart = NuiManager.Instance.Timer;
                NuiManager.Instance.OnFrameTick -= NuiManager_OnFrameTick;
                NuiManager.Instance.OnFrameTick += NuiManager_OnFrameTick;
            }
            else
            {
                WindowState = WindowStates.Closed;
                NuiManager.Instance.FireEvent(this, EventType.WindowClosed, EventPropagation.Bubble);
            }
        }

        public bool IsClosed()
        {
            return WindowState == WindowStates.Closed;
        }

        public bool IsClosing()
        {
            return WindowState == WindowStates.Closing;
        }

        public bool IsOpeningState()
        {
            return WindowState == WindowStates.Opening;
        }

        public bool IsOpenedState()
        {
            return WindowState == WindowStates.Opened;
        }

        #endregion

        #region DRAW
        /// <summary>
        /// Draws each visible child on the layer given by the matching entry of _Layers, applying
        /// that layer's multiplicative and additive tints on top of the window's combined color.
        /// </summary>
        internal void DrawWithLayerColor(Matrix3x2 _nodeToScreenMatrixParent, Vector4 _color, Vector4 _colorAdditive,
            List<int> _Layers, Dictionary<int, Vector4> _LayerColors, Dictionary<int, Vector4> _LayerColorsAdditive,
            Matrix3x2 _nodeToClipMatrixParent, Matrix3x2 _clipMatrix, BoundingRect _clipRect, IDrawContext _context)
        {
            if (IsClosed())
            {
                return;
            }

            // With fewer layers than visible children, the per-child layer mapping is abandoned
            // and the normal Group draw is used; any layers beyond the child count are ignored.
            if (_Layers.Count < VisibleChildren.Count)
            {
                base.Draw(ref _nodeToScreenMatrixParent, ref _color, ref _colorAdditive, ref _nodeToClipMatrixParent, ref _clipMatrix, ref _clipRect, _context);
                return;
            }

            Vector4 combinedColor, combinedColorAdditive;
            // ComputeColor decides whether anything is drawn at all; when it declines, no child is
            // visited.
            if (!ComputeColor(_color, _colorAdditive, out combinedColor, out combinedColorAdditive))
            {
                return;
            }

            if ((m_eNodeFlags & ENodeFlags.IdentityTransformation) != 0)
            {
                // Child i draws on layer _Layers[i], so the list order must match VisibleChildren.
                for (int i = 0; i < VisibleChildren.Count; ++i)
                {
                    DrawChildWithLayerColor(i, _nodeToScreenMatrixParent, combinedColor, combinedColorAdditive, _Layers[i], _LayerColors, _LayerColorsAdditive,
                        _nodeToClipMatrixParent, _clipMatrix, _clipRect, _context);
                }
            }
            else if ((m_eNodeFlags & ENodeFlags.TranslationOnlyTransformation) != 0)
            {
                Vector2 trans = TranslationAnimated;

                // Folding the translation into M31 and M32 equals prefixing a translation matrix:
                // with an identity parent and a translation of (10, 5), M31 becomes 10 and M32
                // becomes 5.
                _nodeToClipMatrixParent.M31 = trans.X * _nodeToClipMatrixParent.M11 + trans.Y * _nodeToClipMatrixParent.M21 + _nodeToClipMatrixParent.M31;
                _nodeToClipMatrixParent.M32 = trans.X * _nodeToClipMatrixParent.M12 + trans.Y * _nodeToClipMatrixParent.M22 + _nodeToClipMatrixParent.M32;

                // The bounds are tested in clip space before the screen matrix is touched, so a
                // clipped window skips all of its children.
                if (IsRectClipped(_nodeToClipMatrixParent, BoundingBoxRect, _clipRect))
                {
                    return;
                }

                _nodeToScreenMatrixParent.M31 = trans.X * _nodeToScreenMatrixParent.M11 + trans.Y * _nodeToScreenMatrixParent.M21 + _nodeToScreenMatrixParent.M31;
                _nodeToScreenMatrixParent.M32 = trans.X * _nodeToScreenMatrixParent.M12 + trans.Y * _nodeToScreenMatrixParent.M22 + _nodeToScreenMatrixParent.M32;

                for (int i = 0; i < VisibleChildren.Count; ++i)
                {
                    DrawChildWithLayerColor(i, _nodeToScreenMatrixParent, combinedColor, combinedColorAdditive, _Layers[i], _LayerColors, _LayerColorsAdditive,
                        _nodeToClipMatrixParent, _clipMatrix, _clipRect, _context);
                }
            }
            else
            {
                // t * parent applies the node transform before the parent's, matching the
                // translation-only shortcut above.
                Matrix3x2 t = GetTransformMatrix(ScaleAnimated, RotationAnimated, TranslationAnimated);
                Matrix3x2 nodeToClipMatrix = t * _nodeToClipMatrixParent;
                if (IsRectClipped(nodeToClipMatrix, BoundingBoxRect, _clipRect))
                {
                    return;
                }

                Matrix3x2 nodeToScreenMatrix = t * _nodeToScreenMatrixParent;
                for (int i = 0; i < VisibleChildren.Count; ++i)
                {
                    DrawChildWithLayerColor(i, nodeToScreenMatrix, combinedColor, combinedColorAdditive, _Layers[i], _LayerColors, _LayerColorsAdditive,
                        nodeToClipMatrix, _clipMatrix, _clipRect, _context);
                }
            }
        }

        void DrawChildWithLayerColor(int _iIndex, Matrix3x2 _nodeToScreenMatrixParent, Vector4 _color, Vector4 _colorAdditive, int _iLayer,
            Dictionary<int, Vector4> _LayerColors, Dictionary<int, Vector4> _LayerColorsAdditive,
            Matrix3x2 _nodeToClipMatrixParent, Matrix3x2 _clipMatrix, BoundingRect _clipRect, IDrawContext _context)
        {
            // The context is switched even when the child ends up skipped.
            _context.SwitchToLayer(_iLayer);

            Vector4 layerColor;
            if (_LayerColors.TryGetValue(_iLayer, out layerColor))
            {
                // Tints apply only to the parameter copies, so one child's layer tint never leaks
                // into the next child's colors.
                _color *= layerColor;
            }

            Vector4 layerColorAdditive;
            if (_LayerColorsAdditive.TryGetValue(_iLayer, out layerColorAdditive))
            {
                _colorAdditive += layerColorAdditive;
            }

            Node child = VisibleChildren[_iIndex];
            // A child whose tinted alpha is zero or less is not drawn.
            if (_color.W > 0)
            {
                child.Draw(ref _nodeToScreenMatrixParent, ref _color, ref _colorAdditive, ref _nodeToClipMatrixParent, ref _clipMatrix, ref _clipRect, _context);
            }
        }

        public override bool Draw(ref Matrix3x2 _nodeToScreenMatrixParent, ref Vector4 _color, ref Vector4 _colorAdditive,
            ref Matrix3x2 _nodeToClipMatrixParent, ref Matrix3x2 _clipMatrix, ref BoundingRect _clipRect, IDrawContext _context)
        {
            // Closed windows report false and draw nothing, while Opening and Closing windows draw
            // normally.
            return IsClosed() ? false : base.Draw(ref _nodeToScreenMatrixParent, ref _color, ref _colorAdditive, ref _nodeToClipMatrixParent, ref _clipMatrix, ref _clipRect, _context);
        }
        #endregion

        public override void LayoutUpdate(BoundingRect rect, Vector2 translation, bool _bFullRun)
        {
            // A window without a parent offsets from the root window's translation; a parented
            // window anchors around its parent's origin.
            Vector2 worldTrans = (Parent == null ? NuiManager.Instance.RootWindow.Translation : new Vector2());

            // The area is the parent's desired size when it has one, otherwise the root window's
            // desired size.
            float areaWidth = Parent == null || Parent.DesiredWidth == null ? Layouter.ConvertHorizontal(NuiManager.Instance.RootWindow.DesiredWidth.Value) : Layouter.ConvertHorizontal(Parent.DesiredWidth.Value);
            float areaHeight = Parent == null || Parent.DesiredHeight == null ? Layouter.ConvertVertical(NuiManager.Instance.RootWindow.DesiredHeight.Value) : Layouter.ConvertVertical(Parent.DesiredHeight.Value);
            // Half sizes let each anchor place the window's center, since the window spans its
            // translation plus or minus half its size.
            float wndHeight = rect.Height / 2;
            float wndWidth = rect.Width / 2;
            var newWindowTranslation = new Vector2(0, 0);

            switch (StartupPosition)
            {
                case WindowStartupPosition.TopLeft:
                    // Negative Y is the top edge. For an 800 by 600 area after conversion and a
                    // 200 by 100 window, TopLeft gives (-400 + 100, -300 + 50) = (-300, -250),
                    // plus worldTrans.
                    newWindowTranslation = worldTrans + new Vector2(-areaWidth / 2 + wndWidth, -areaHeight / 2 + wndHeight);
                    break;

                case WindowStartupPosition.TopCenter:
                    newWindowTranslation = worldTrans + new Vector2(0, -areaHeight / 2 + wndHeight);
                    break;

                case WindowStartupPosition.TopRight:
                    newWindowTranslation = worldTrans + new Vector2(areaWidth / 2 - wndWidth, -areaHeight / 2 + wndHeight);
                    break;

                case WindowStartupPosition.CenterLeft:
                    newWindowTranslation = worldTrans + new Vector2(-areaWidth / 2 + wndWidth, 0);
                    break;

                case WindowStartupPosition.Center:
                    newWindowTranslation = worldTrans + new Vector2(0, 0);
                    break;

                case WindowStartupPosition.CenterRight:
                    newWindowTranslation = worldTrans + new Vector2(areaWidth / 2 - wndWidth, 0);
                    break;

                case WindowStartupPosition.BottomLeft:
                    newWindowTranslation = worldTrans + new Vector2(-areaWidth / 2 + wndWidth, areaHeight / 2 - wndHeight);
                    break;

                case WindowStartupPosition.BottomCenter:
                    newWindowTranslation = worldTrans + new Vector2(0, areaHeight / 2 - wndHeight);
                    break;

                case WindowStartupPosition.BottomRight:
                    newWindowTranslation = worldTrans + new Vector2(areaWidth / 2 - wndWidth, areaHeight / 2 - wndHeight);
                    break;

                default:
                    // Custom, and any value outside the nine anchors, keeps the translation
                    // supplied by the caller.
                    newWindowTranslation = translation;
                    break;
            }

            // The previous rectangle is captured before base layout so that a change can be
            // detected afterwards.
            var oldLayoutedRect = LayoutedRect;

            base.LayoutUpdate(rect, newWindowTranslation, _bFullRun);

            if (!oldLayoutedRect.Equals(LayoutedRect))
            {
                FireSizeChangedEvent();
            }
        }

        private void FireSizeChangedEvent()
        {
            // Listeners receive the local laid-out rectangle and the current node-to-screen
            // matrix.
            NuiManager.Instance.FireEvent(this, EventType.SizeChanged, EventPropagation.Bubble,
                new WindowSizeEventData()
                {
                    BoundingRectLocal = LayoutedRect,
                    NodeToScreenMatrix = GetNodeToScreenMatrix()
                });
        }

        #region HANDLE EVENTS

        internal override bool HandleEvent(EventProperties eventProperties)
        {
            // ignores input events if the window isn't opened or opening
            if (EventTypeHelper.IsInputEvent(eventProperties.EventType) && WindowState != WindowStates.Opened && WindowState != WindowStates.Opening)
            {
                return false;
            }

            // Non-input events still reach the base handler, whatever the window state.
            return base.HandleEvent(eventProperties);
        }
        #endregion

        #region HIT

        internal override Node HitTest(Vector2 _mousePoint, ref Matrix3x2 _screenToNodeMatrixParent)
        {
            // Opened windows are always hit-testable, Opening ones only when HitTestOnTransition
            // is set, and Closing and Closed ones never.
            if (IsOpenedState() || (IsOpeningState() && HitTestOnTransition))
            {
                return base.HitTest(_mousePoint, ref _screenToNodeMatrixParent);
            }
            else
            {
                return null;
            }
        }
        #endregion

        #region STATE ANIMATIONS
        private void NuiManager_OnFrameTick(object sender, EventArgs e)
        {
            // A zero duration means no transition is pending.
            if (animationDuration == 0)
            {
                return;
            }

            var now = NuiManager.Instance.Timer;
            var timeDelta = now - animationStart;
            // The timer difference is scaled by 1000 before comparing: with a duration of 250 and
            // a start of 2.0, the transition completes on the first tick at 2.25 or later.
            if (timeDelta * 1000 < animationDuration)
            {
                return;
            }

            // The handler detaches itself before firing events, so a listener that starts a new
            // transition can subscribe it again.
            NuiManager.Instance.OnFrameTick -= NuiManager_OnFrameTick;

            if (WindowState == WindowStates.Opening)
            {
                // The state changes before the opened event fires, so a listener that hides the
                // window again starts a transition that stands.
                WindowState = WindowStates.Opened;
                animationDuration = 0;
                NuiManager.Instance.FireEvent(this, EventType.WindowOpened, EventPropagation.Bubble);
            }
            else if (WindowState == WindowStates.Closing)
            {
                // Closing mirrors opening. If the state is neither, the handler has just detached
                // and does nothing else.
                WindowState = WindowStates.Closed;
                animationDuration = 0;
                NuiManager.Instance.FireEvent(this, EventType.WindowClosed, EventPropagation.Bubble);
            }
        }

        #endregion

        #region DESERIALIZE
        protected override void Deserialize(BinaryReader reader)
        {
            base.Deserialize(reader);
            // The fields follow the base data in a fixed order: a size Int32, InitiallyOpen,
            // StartupPosition as an Int32, then HitTestOnTransition.
            var size = reader.ReadInt32();

            InitiallyOpen = reader.ReadBoolean();
            // Assigning through the property invalidates layout when the position differs from the
            // current one.
            StartupPosition = (WindowStartupPosition)reader.ReadInt32();
            HitTestOnTransition = reader.ReadBoolean();
        }
        #endregion

        #region CLONING

        public override Node ShallowCopy()
        {
            // A copy starts from the constructor's state, so it is Closed regardless of this
            // window's state.
            var target = new Window();
            CopyFields(target);
            return target;
        }

        protected void CopyFields(Window target)
        {
            base.CopyFields(target);

            // Only the three designer properties are copied; the template name and the open state
            // are not.
            target.InitiallyOpen = InitiallyOpen;
            target.StartupPosition = StartupPosition;
            target.HitTestOnTransition = HitTestOnTransition;
        }

        public override void CloneConstructor()
        {
            base.CloneConstructor();
            // A fresh dictionary keeps the clone from sharing this window's event handler map.
            EventHandlers = new Dictionary<EventType, NuiEventHandler>();
        }

        private string templateName;
        /// <summary>
        /// animationStart holds a NuiManager.Timer reading, and animationDuration holds the
        /// keyframe value it is compared against after scaling.
        /// </summary>
        private float animationStart;
        private int animationDuration;

        [Browsable(false)]
        [XmlIgnore]
        internal override string TemplateName
        {
            get
            { return templateName; }
        }

        public void SetTemplateName(string value)
        {
            // This is the only writer of templateName, which TemplateName returns.
            templateName = value;
        }
        
        #endregion

        public override void Dispose()
        {
            base.Dispose();
            // Detaching the frame-tick handler stops NuiManager from calling into a window
            // disposed mid-transition.
            NuiManager.Instance.OnFrameTick -= NuiManager_OnFrameTick;
        }

        private bool m_IsModal;
    }
}
