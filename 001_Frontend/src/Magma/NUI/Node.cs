/*
 * Defines the abstract UI node: its transform, colour, margin, size and sound settings, its
 * animations, and its part in measure, layout and bounding-box passes. Rarely changed settings
 * live in a SecondaryProperties object that can be swapped for one shared default instance after
 * initialization. A node also starts out sharing a default LayoutData instance and only gets its
 * own copy on its first measure. Setters mark the node or its parent dirty, but only after
 * Initialize has run. NuiManager is told once per clean-to-dirty change and later calls the
 * LayoutValidate and LayoutUpdate methods to clear those flags. Parent links give the theme
 * lookup, the window lookup and the screen transform by walking up to the root.
 */
using Magma.NUI.Animation;
using Magma.NUI.Events;
using Magma.NUI.Layout;
using Magma.NUI.Theme;
using SyraLin.Math;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Magma.NUI
{
    /// <summary>
    /// Nodes are built from binary data by Load, from key-value data by SetData, or copied
    /// from another node with ReferenceClone or DeepCopy.
    /// </summary>
    [Serializable]
    public abstract class Node : IDisposable
    {
        /// <summary>
        /// Callback for the preview-mode hooks; MissingReference passes the node and a "Missing:
        /// name" message.
        /// </summary>
        public delegate void NodeDelegate(Node _node, string _sMissingRefName);
        /// <summary>
        /// Per-node layout results: the prefered, layouted and bounding-box rects, the layout
        /// translation, and the factors that turn raw translation animation values into node-space
        /// offsets.
        /// </summary>
        protected internal class LayoutData
        {
            public BoundingRect m_PreferedRect;
            public BoundingRect m_LayoutedRect;
            public BoundingRect m_BoundingBoxRect;
            public Vector2 m_Translation;

            //optimization: separate storage for animation translation for performance best case
            public float m_fTranslationAnimationScaleX = 1;
            public float m_fTranslationAnimationScaleY = 1;

            /// <summary>
            /// Every node constructed after this is set points at this shared instance until
            /// LayoutValidateMeasure gives it its own copy.
            /// </summary>
            public static LayoutData s_Default = new LayoutData();

            /// <summary>
            /// MemberwiseClone copies every field, and the rect and vector fields are all copied
            /// along with it. LayoutValidateMeasure uses this for copy-on-write.
            /// </summary>
            public LayoutData ShallowCopy()
            {
                return (LayoutData)MemberwiseClone();
            }

            public static void ClearDefault()
            {
                // Constructing a node while this is null leaves that node's m_LayoutData null
                // until CreateDefault runs again.
                s_Default = null;
            }

            public static void CreateDefault()
            {
                s_Default = new LayoutData();
            }

            /// <summary>
            /// Called by Frontend.VersionManager on a build switch: a fresh shared default.
            /// </summary>
            internal static void VersionChangeReset()
            {
                // Each of the three hooks below replaces the shared instance with a fresh one.
                // Nodes that still point at the old instance keep it.
                CreateDefault();
            }

            internal static void VersionChangeRestart()
            {
                CreateDefault();
            }

            internal static void VersionChangeInit()
            {
                CreateDefault();
            }

            [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
            public static void IncrementResetCounter()
            {
                // Only bumps the shared counter on Frontend.VersionManager and touches no layout
                // state.
                Frontend.VersionManager.ResetCounter++;
            }
        }

        /// <summary>
        /// Holds the node settings that most nodes leave at their defaults. After
        /// InternalInitialize, a node whose copy matches s_Default drops it and shares s_Default
        /// instead. Any write then has to go through Node.UniqueProperites, which makes a private
        /// copy first.
        /// </summary>
        protected internal class SecondaryProperties
        {
            /// <summary>
            /// Statistics only: countTotal counts nodes that reach the sharing check in
            /// InternalInitialize, countDefault counts those that got the shared default, and
            /// countLayouted counts the first LayoutValidateMeasure of each node. The private
            /// countBad fields count which check made HasDefaultValues fail.
            /// </summary>
            internal static int countTotal = 0;
            internal static int countDefault = 0;
            internal static int countLayouted = 0;
            private static int countBadSoundTemplate = 0;
            private static int countBadGW = 0;
            private static int countBadPiv = 0;
            private static int countBadMargin = 0;
            private static int countBadAnimation = 0;
            private static int countBadRS = 0;
            private static int countBadTranslation = 0;
            private static int countBadColor = 0;

            public Animation<Vector2> m_AlignmentAnchorAnimation;
            public ThemeReferenceColor m_Color;
            public Animation<Vector4> m_ColorAnimation;
            public ThemeReferenceColor m_ColorAdditive;
            public Animation<Vector4> m_ColorAdditiveAnimation;
            public float m_GridWeight;
            public Animation<float> m_GridWeightAnimation;
            public Vector2 m_GrowthPivot;
            public Animation<Vector2> m_GrowthPivotAnimation;
            public Measure m_MarginLeft;
            public Measure m_MarginRight;
            public Measure m_MarginTop;
            public Measure m_MarginBottom;
            public float m_Rotation;
            public Animation<float> m_RotationAnimation;
            public Vector2 m_Scale;
            public Animation<Vector2> m_ScaleAnimation;
            public Measure m_TranslationX;
            public Animation<float> m_TranslationXAnimation;
            public Measure m_TranslationY;
            public Animation<float> m_TranslationYAnimation;
            public ThemeReferenceSound m_SoundTemplate;
            
            /// <summary>
            /// Default values: white colour reference, transparent additive colour (ARGB 0), growth
            /// pivot (0.5, 0.5), scale (1, 1), and zero margins, translation, rotation and grid
            /// weight. Every animation and the sound template are null.
            /// </summary>
            public static SecondaryProperties s_Default;

            /// <summary>
            /// Only the references are copied, so the copy and the source share the same colour,
            /// sound and animation objects.
            /// </summary>
            public SecondaryProperties ShallowCopy()
            {
                return (SecondaryProperties)MemberwiseClone();
            }

            /// <summary>
            /// Builds the same default instance that CreateDefault builds. Keep the two in step,
            /// because HasDefaultValues compares against whichever one was built last.
            /// </summary>
            static SecondaryProperties()
            {
                s_Default = new SecondaryProperties();
                s_Default.m_Color = new ThemeReferenceColor();
                s_Default.m_ColorAdditive = new ThemeReferenceColor();
                s_Default.m_ColorAdditive.Value = System.Drawing.Color.FromArgb(0);
                s_Default.m_GrowthPivot = new Vector2(0.5F, 0.5F);
                s_Default.m_Scale = new Vector2(1, 1);
            }

            /// <summary>
            /// Returns true only when every field equals s_Default. The animation fields and
            /// m_SoundTemplate are compared by reference against s_Default's null. So the result
            /// can only be true after InternalInitialize has dropped all empty animations and when
            /// the node has no sound template object. Colours are compared by Value and LookupName
            /// rather than by reference, since each node builds its own colour objects. The first
            /// mismatch increments its category counter and stops the check.
            /// </summary>
            public bool HasDefaultValues()
            {

                if (m_AlignmentAnchorAnimation != s_Default.m_AlignmentAnchorAnimation)
                {
                    ++countBadAnimation;
                    return false;
                }

                if (m_Color.Value != s_Default.m_Color.Value || m_Color.LookupName != s_Default.m_Color.LookupName)
                {
                    ++countBadColor;
                    return false;
                }
                if (m_ColorAdditive.Value != s_Default.m_ColorAdditive.Value || m_ColorAdditive.LookupName != s_Default.m_ColorAdditive.LookupName)
                {
                    ++countBadColor;
                    return false;
                }

                if (m_ColorAnimation != s_Default.m_ColorAnimation)
                {
                    ++countBadAnimation;
                    return false;
                }

                if (m_ColorAdditiveAnimation != s_Default.m_ColorAdditiveAnimation)
                {
                    ++countBadAnimation;
                    return false;
                }

                // A grid weight of 1 is kept in the GridWeightOne flag and leaves this field at 0,
                // so such nodes still pass this check.
                if (m_GridWeight != s_Default.m_GridWeight)
                {
                    ++countBadGW;
                    return false;
                }

                if (m_GridWeightAnimation != s_Default.m_GridWeightAnimation)
                {
                    ++countBadAnimation;
                    return false;
                }

                if (m_GrowthPivot != s_Default.m_GrowthPivot)
                {
                    ++countBadPiv;
                    return false;
                }

                if (m_GrowthPivotAnimation != s_Default.m_GrowthPivotAnimation)
                {
                    ++countBadAnimation;
                    return false;
                }

                if (m_MarginLeft != s_Default.m_MarginLeft)
                {
                    ++countBadMargin;
                    return false;
                }
                if (m_MarginRight != s_Default.m_MarginRight)
                {
                    ++countBadMargin;
                    return false;
                }
                if (m_MarginTop != s_Default.m_MarginTop)
                {
                    ++countBadMargin;
                    return false;
                }
                if (m_MarginBottom != s_Default.m_MarginBottom)
                {
                    ++countBadMargin;
                    return false;
                }

                if (m_Rotation != s_Default.m_Rotation)
                {
                    ++countBadRS;
                    return false;
                }

                if (m_RotationAnimation != s_Default.m_RotationAnimation)
                {
                    ++countBadAnimation;
                    return false;
                }

                if (m_Scale != s_Default.m_Scale)
                {
                    ++countBadRS;
                    return false;
                }

                if (m_ScaleAnimation != s_Default.m_ScaleAnimation)
                {
                    ++countBadAnimation;
                    return false;
                }

                if (m_TranslationX != s_Default.m_TranslationX)
                {
                    ++countBadTranslation;
                    return false;
                }

                if (m_TranslationXAnimation != s_Default.m_TranslationXAnimation)
                {
                    ++countBadAnimation;
                    return false;
                }

                if (m_TranslationY != s_Default.m_TranslationY)
                {
                    ++countBadTranslation;
                    return false;
                }

                if (m_TranslationYAnimation != s_Default.m_TranslationYAnimation)
                {
                    ++countBadAnimation;
                    return false;
                }

                if (m_SoundTemplate != s_Default.m_SoundTemplate)
                {
                    ++countBadSoundTemplate;
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Also clears s_Default, so anything that reads it after this call must run
            /// CreateDefault first. VersionChangeReset does that.
            /// </summary>
            public static void ResetStatics()
            {
                s_Default = null;
                countLayouted = 0;
                countDefault = 0;
                countTotal = 0;
                countBadSoundTemplate = 0;
                countBadGW = 0;
                countBadPiv = 0;
                countBadMargin = 0;
                countBadAnimation = 0;
                countBadRS = 0;
                countBadTranslation = 0;
                countBadColor = 0;
            }

            public static void CreateDefault()
            {
                s_Default = new SecondaryProperties();
                s_Default.m_Color = new ThemeReferenceColor();
                s_Default.m_ColorAdditive = new ThemeReferenceColor();
                s_Default.m_ColorAdditive.Value = System.Drawing.Color.FromArgb(0);
                s_Default.m_GrowthPivot = new Vector2(0.5F, 0.5F);
                s_Default.m_Scale = new Vector2(1, 1);
            }

            /// <summary>
            /// Called by Frontend.VersionManager on a build switch: counters back to zero and the
            /// default rebuilt as the static constructor builds it.
            /// </summary>
            internal static void VersionChangeReset()
            {
                // Resets the counters before rebuilding, so the statistics describe only nodes
                // created after this call.
                ResetStatics();
                CreateDefault();
            }

            internal static void VersionChangeRestart()
            {
                CreateDefault();
            }

            internal static void VersionChangeInit()
            {
                CreateDefault();
            }

            [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
            public static void IncrementResetCounter()
            {
                Frontend.VersionManager.ResetCounter++;
            }
        }

        /// <summary>
        /// Stored as a short. Bits 0 to 14 are all taken, so another flag does not fit in this
        /// underlying type.
        /// </summary>
        [Flags]
        protected enum ENodeFlags : short
        {
            None = 0,
            GrowHorizontal = 1 << 0,
            GrowVertical = 1 << 1,
            /// <summary>
            /// MesureDirty, LayoutDirty and BoundingBoxDirty record that NuiManager has already
            /// been told about that pass, so repeated invalidations do not report the node again.
            /// </summary>
            MesureDirty = 1 << 2,
            LayoutDirty = 1 << 3,
            BoundingBoxDirty = 1 << 4,
            IdentityTransformation = 1 << 5,
            TranslationOnlyTransformation = 1 << 6,
            Initialized = 1 << 7,
            /// <summary>
            /// Set while m_SecondaryProperites points at the shared SecondaryProperties.s_Default,
            /// which must not be written to directly.
            /// </summary>
            DefaultProperties = 1 << 8,
            HasOwnerTheme = 1 << 9,
            GridWeightOne = 1 << 10,
            /// <summary>
            /// Set once the node owns its LayoutData copy instead of sharing LayoutData.s_Default.
            /// </summary>
            LayoutData = 1 << 11,
            TranslationAnimationTargetMode = 1 << 12,
            ColorLerpMode = 1 << 13,
            ClipToBounds = 1 << 14
        }

        /// <summary>
        /// Either a private instance or, when DefaultProperties is set, the shared default. Read
        /// through this field, and write through UniqueProperites.
        /// </summary>
        protected SecondaryProperties m_SecondaryProperites;
        protected LayoutData m_LayoutData;
        private string name;
        private Measure? desiredWidth;
        private Measure? desiredHeight;

        protected ENodeFlags m_eNodeFlags;

        //Preview Mode Event
        private NodeDelegate OnMissingReference;
        private NodeDelegate CleanError;

        public abstract Node ShallowCopy();

        /// <summary>
        /// A new node owns its SecondaryProperties, because the DefaultProperties flag starts
        /// clear, but it shares the default LayoutData. An empty animation is created for every
        /// animatable property so that Deserialize can fill it in. The ones that stay empty are
        /// removed in InternalInitialize outside tool mode. The additive colour is copied by value,
        /// so the node gets its own colour object.
        /// </summary>
        protected Node()
        {
            m_SecondaryProperites = new SecondaryProperties();
            m_LayoutData = LayoutData.s_Default;
            Color = new ThemeReferenceColor();
            ColorAdditive = new ThemeReferenceColor();
            ColorAdditive.Value = SecondaryProperties.s_Default.m_ColorAdditive.Value;
            Scale = SecondaryProperties.s_Default.m_Scale;
            GrowthPivot = SecondaryProperties.s_Default.m_GrowthPivot;
            AlignmentAnchor = new ThemeReferenceAlignment();
            AlignmentAnchor.Owner = this;
            Type = NodeType.Node;
            PreferedRect = BoundingRect.Zero;
            LayoutedRect = BoundingRect.Zero;
            TranslationXAnimation = new Animation<float>(this);
            TranslationYAnimation = new Animation<float>(this);
            ColorAnimation = new Animation<Vector4>(this);
            ColorAdditiveAnimation = new Animation<Vector4>(this);
            ScaleAnimation = new Animation<Vector2>(this);
            RotationAnimation = new Animation<float>(this);
            GridWeightAnimation = new Animation<float>(this);
            AlignmentAnchorAnimation = new Animation<Vector2>(this);
            GrowthPivotAnimation = new Animation<Vector2>(this);
            ThemeRefSound = new ThemeReferenceSound();
        }

        /// <summary>
        /// Setting a new sound reference goes through UniqueProperites, so a node that shares the
        /// default first gets its own copy.
        /// </summary>
        private ThemeReferenceSound ThemeRefSound
        {
            get
            {
                return m_SecondaryProperites.m_SoundTemplate;
            }
            set
            {
                if (m_SecondaryProperites.m_SoundTemplate == value) return;

                UniqueProperites.m_SoundTemplate = value;
            }
        }

        // Ensures that the node manages its own secondary properties rather than using the shared default instance.
        // call when writing any member of m_SecondaryProperites

        protected SecondaryProperties UniqueProperites
        {
            // Copy-on-write. When the node shares the default, it gets a shallow copy of it and
            // the flag is cleared. After that, writes affect this node only.
            get
            {
                if ((m_eNodeFlags & ENodeFlags.DefaultProperties) != 0)
                {
                    m_SecondaryProperites = SecondaryProperties.s_Default.ShallowCopy();
                    m_eNodeFlags &= ~ENodeFlags.DefaultProperties;
                }

                return m_SecondaryProperites;
            }
        }

        internal virtual string TemplateName
        {
            // Walks up the parents and returns the first override; the root returns null.
            get
            {
                if (Parent != null) return Parent.TemplateName;
                else return null;
            }
        }

        public bool HasOwnerTheme
        {
            // True if this node or any ancestor has the flag set. The setter changes only this
            // node's own flag.
            get
            {
                if ((m_eNodeFlags & ENodeFlags.HasOwnerTheme) != 0)
                {
                    return true;
                }

                if (Parent != null)
                {
                    return Parent.HasOwnerTheme;
                }
                else
                {
                    return false;
                }
            }
            set
            {
                if (value)
                {
                    m_eNodeFlags |= ENodeFlags.HasOwnerTheme;
                }
                else
                {
                    m_eNodeFlags &= ~ENodeFlags.HasOwnerTheme;
                }
            }
        }

        public NodeType Type { get; protected set; }

        public Group Parent { get; set; }

        public Measure TranslationX
        {
            get { return m_SecondaryProperites.m_TranslationX; }
            // A change moves the node within its parent, so the parent is marked for both measure
            // and layout. Equal values return early, which avoids both the unsharing and the
            // invalidation.
            set
            {
                if (m_SecondaryProperites.m_TranslationX == value) return;

                UniqueProperites.m_TranslationX = value;

                InvalidateLayoutParent(true, true);
            }
        }

        public Animation<float> TranslationXAnimation
        {
            get { return m_SecondaryProperites.m_TranslationXAnimation; }
            // This setter writes straight to the current properties object, which may be the
            // shared default, and does not invalidate anything. The other animation setters behave
            // the same way.
            set { m_SecondaryProperites.m_TranslationXAnimation = value; }
        }

        public Measure TranslationY
        {
            get { return m_SecondaryProperites.m_TranslationY; }
            set
            {
                if (m_SecondaryProperites.m_TranslationY == value) return;

                UniqueProperites.m_TranslationY = value;

                InvalidateLayoutParent(true, true);
            }
        }

        public Animation<float> TranslationYAnimation
        {
            get { return m_SecondaryProperites.m_TranslationYAnimation; }
            set { m_SecondaryProperites.m_TranslationYAnimation = value; }
        }

        protected Vector2 TranslationAnimated
        { 
            // Worked example: Translation (10, 0), an X animation value of 0.5 and an X factor of
            // 100 give (60, 0). A null animation adds nothing.
            get 
            { 
                Vector2 translation = Translation;
                if (TranslationXAnimation != null)
                {
                    translation.X += TranslationXAnimation.GetValue() * m_LayoutData.m_fTranslationAnimationScaleX;
                }
                if (TranslationYAnimation != null)
                {
                    translation.Y += TranslationYAnimation.GetValue() * m_LayoutData.m_fTranslationAnimationScaleY;
                }

                return translation;
            } 
        }

        public Vector2 Scale
        {
            get { return m_SecondaryProperites.m_Scale; }
            set
            {
                // Scale changes the node's own layout and also its footprint in the parent, so
                // both the node and the parent are invalidated.
                if (m_SecondaryProperites.m_Scale == value) return;

                UniqueProperites.m_Scale = value;

                InvalidateLayout(false, true);
                InvalidateLayoutParent(true, true); 
            }
        }

        public Animation<Vector2> ScaleAnimation
        {
            get { return m_SecondaryProperites.m_ScaleAnimation; }
            set { m_SecondaryProperites.m_ScaleAnimation = value; }
        }

        protected Vector2 ScaleAnimated
        {
            get
            {
                // The animation value is a multiplier on the base scale. For example, base (2, 2)
                // with animation (0.5, 1) gives (1, 2). InternalInitialize sets the default value
                // of this animation to (1, 1).
                if (ScaleAnimation != null)
                {
                    return m_SecondaryProperites.m_Scale * ScaleAnimation.GetValue();
                }

                return m_SecondaryProperites.m_Scale;
            }
        }

        public float Rotation
        {
            get { return m_SecondaryProperites.m_Rotation; }
            set
            {
                if (m_SecondaryProperites.m_Rotation == value) return;

                UniqueProperites.m_Rotation = value;

                InvalidateLayout(false, true);
                InvalidateLayoutParent(true, true);
            }
        }

        public Animation<float> RotationAnimation
        {
            get { return m_SecondaryProperites.m_RotationAnimation; }
            set { m_SecondaryProperites.m_RotationAnimation = value; }
        }

        protected float RotationAnimated
        {
            get
            {
                // The animation value is added to the base angle in degrees. For example, 30 plus
                // 15 gives 45.
                if (RotationAnimation != null)
                {
                    return m_SecondaryProperites.m_Rotation + RotationAnimation.GetValue();
                }

                return m_SecondaryProperites.m_Rotation;
            }
        }

        public bool TranslationAnimationTargetMode
        {
            get { return (m_eNodeFlags & ENodeFlags.TranslationAnimationTargetMode) != 0; }
            // Switches how LayoutUpdate computes the translation animation factors, so both the
            // node and its parent are relaid out.
            set
            {
                if (TranslationAnimationTargetMode == value) return;

                if (value)
                {
                    m_eNodeFlags |= ENodeFlags.TranslationAnimationTargetMode;
                }
                else
                {
                    m_eNodeFlags &= ~ENodeFlags.TranslationAnimationTargetMode;
                }

                InvalidateLayout(true, true);
                InvalidateLayoutParent(true, true);
            }
        }

        public ThemeReferenceColor Color
        {
            get { return m_SecondaryProperites.m_Color; }
            set 
            {
                // Equality here is whatever the ThemeReferenceColor type defines. Nothing is
                // invalidated, because colour does not affect layout.
                if (m_SecondaryProperites.m_Color == value) return;

                UniqueProperites.m_Color = value; 
            }
        }

        public ThemeReferenceColor ColorAdditive
        {
            get { return m_SecondaryProperites.m_ColorAdditive; }
            set 
            {
                if (m_SecondaryProperites.m_ColorAdditive == value) return;

                UniqueProperites.m_ColorAdditive = value; 
            }
        }

        public Animation<Vector4> ColorAnimation
        {
            get { return m_SecondaryProperites.m_ColorAnimation; }
            set { m_SecondaryProperites.m_ColorAnimation = value; }
        }

        public Animation<Vector4> ColorAdditiveAnimation
        {
            get { return m_SecondaryProperites.m_ColorAdditiveAnimation; }
            set { m_SecondaryProperites.m_ColorAdditiveAnimation = value; }
        }

        protected Vector4 ColorAnimated
        {
            get
            {
                // Component-wise multiply, so the default animation value of Vector4.One leaves
                // the colour unchanged.
                if (ColorAnimation != null)
                {
                    return Color.ValueFloat * ColorAnimation.GetValue();
                }

                return Color.ValueFloat;
            }
        }

        protected Vector4 ColorAdditiveAnimated
        {
            get
            {
                // Component-wise add, so the default animation value of Vector4.Zero leaves the
                // additive colour unchanged.
                if (ColorAdditiveAnimation != null)
                {
                    return ColorAdditive.ValueFloat + ColorAdditiveAnimation.GetValue();
                }

                return ColorAdditive.ValueFloat;
            }
        }

        public bool ColorLerpMode
        {
            get { return (m_eNodeFlags & ENodeFlags.ColorLerpMode) != 0; }
            // Changes only how ComputeColor combines the two colours; no relayout is needed.
            set 
            { 
                if (ColorLerpMode == value) return;

                if (value)
                {
                    m_eNodeFlags |= ENodeFlags.ColorLerpMode;
                }
                else
                {
                    m_eNodeFlags &= ~ENodeFlags.ColorLerpMode;
                }
            }
        }

        public string Name
        {
            // A period is rejected, for example "Panel.Ok" throws ArgumentException. Null is
            // allowed.
            set
            {
                if (value != null && value.Contains("."))
                {
                    throw new ArgumentException("Node names can't contain a period (.)");
                }

                name = value;
            }
            get { return name; }
        }

        public float GridWeight
        {
            // A weight of exactly 1 is stored only in the GridWeightOne flag, so the common case
            // never unshares the secondary properties. Any other weight is stored in the field and
            // clears the flag. For example, setting 2 stores 2, and setting 1 afterwards raises
            // the flag and leaves the stored 2 unused. Only the parent's layout is invalidated.
            get
            {
                if ((m_eNodeFlags & ENodeFlags.GridWeightOne) != 0)
                {
                    return 1;
                }

                return m_SecondaryProperites.m_GridWeight;
            }
            set
            {
                if (GridWeight == value) return;

                if (value == 1)
                {
                    m_eNodeFlags |= ENodeFlags.GridWeightOne;
                }
                else
                {
                    UniqueProperites.m_GridWeight = value;
                    m_eNodeFlags &= ~ENodeFlags.GridWeightOne;
                }

                InvalidateLayoutParent(false, true);
            }
        }

        public Animation<float> GridWeightAnimation
        {
            get { return m_SecondaryProperites.m_GridWeightAnimation; }
            set { m_SecondaryProperites.m_GridWeightAnimation = value; }
        }

        internal float GridWeightAnimated
        {
            get 
            {
                // The animation value is added to the weight. For example, weight 1 plus 0.5 gives
                // 1.5.
                if (GridWeightAnimation != null)
                {
                    return GridWeight + GridWeightAnimation.GetValue();
                }

                return GridWeight;
            }
        }

        public Measure? DesiredWidth
        {
            get { return desiredWidth; }

            // A nullable Measure. Null means no desired size, which LayoutComputeMeasure treats as
            // 0. Only this node's measure is invalidated.
            set
            {
                if (desiredWidth == value) return;
                desiredWidth = value;
                InvalidateLayout(true, false);
            }
        }

        public Measure? DesiredHeight
        {
            get { return desiredHeight; }

            set
            {
                if (desiredHeight == value) return;
                desiredHeight = value;
                InvalidateLayout(true, false);
            }
        }

        public Measure MarginLeft
        {
            get { return m_SecondaryProperites.m_MarginLeft; }

            // Margins change the space the node takes up in its parent, so the parent's measure
            // and layout are invalidated. The same holds for the other three margins.
            set
            {
                if (m_SecondaryProperites.m_MarginLeft == value) return;

                UniqueProperites.m_MarginLeft = value;

                InvalidateLayoutParent(true, true);
            }
        }

        public Measure MarginRight
        {
            get { return m_SecondaryProperites.m_MarginRight; }

            set
            {
                if (m_SecondaryProperites.m_MarginRight == value) return;

                UniqueProperites.m_MarginRight = value;

                InvalidateLayoutParent(true, true);
            }
        }

        public Measure MarginTop
        {
            get { return m_SecondaryProperites.m_MarginTop; }

            set
            {
                if (m_SecondaryProperites.m_MarginTop == value) return;

                UniqueProperites.m_MarginTop = value;

                InvalidateLayoutParent(true, true);
            }
        }

        public Measure MarginBottom
        {
            get { return m_SecondaryProperites.m_MarginBottom; }

            set
            {
                if (m_SecondaryProperites.m_MarginBottom == value) return;

                UniqueProperites.m_MarginBottom = value;

                InvalidateLayoutParent(true, true);
            }
        }

        public Vector2 GrowthPivot
        {
            get
            {
                return m_SecondaryProperites.m_GrowthPivot;
            }
            set
            {
                // as Vector2.NegativeInfinity fails, check if it is < 0
                var val = value;

                // Any negative component, including negative infinity, becomes 0.5. For example,
                // (-1, 0.3) is stored as (0.5, 0.3). The check runs before the equality test, so
                // the stored value is never negative.
                if (val.X < 0)
                    val.X = 0.5F;

                if (val.Y < 0)
                    val.Y = 0.5F;

                if (m_SecondaryProperites.m_GrowthPivot == val) return;

                UniqueProperites.m_GrowthPivot = val;
                
                InvalidateLayout(true, true);
            }
        }

        public Animation<Vector2> GrowthPivotAnimation
        {
            get { return m_SecondaryProperites.m_GrowthPivotAnimation; }
            set { m_SecondaryProperites.m_GrowthPivotAnimation = value; }
        }

        internal Vector2 GrowthPivotAnimated
        {
            get
            {
                // The animation value is added to the base pivot.
                if (GrowthPivotAnimation != null)
                {
                    return m_SecondaryProperites.m_GrowthPivot + GrowthPivotAnimation.GetValue();
                }

                return m_SecondaryProperites.m_GrowthPivot;
            }
        }

        /// <summary>
        /// Not part of SecondaryProperties: each node holds its own alignment reference, and the
        /// constructor and SetData set its Owner to the node.
        /// </summary>
        public ThemeReferenceAlignment AlignmentAnchor { get; set; }

        public Animation<Vector2> AlignmentAnchorAnimation
        {
            get { return m_SecondaryProperites.m_AlignmentAnchorAnimation; }
            set { m_SecondaryProperites.m_AlignmentAnchorAnimation = value; }
        }

        internal Vector2 AlignmentAnchorAnimated
        {
            get
            {
                if (AlignmentAnchorAnimation != null)
                {
                    return AlignmentAnchor.Value + AlignmentAnchorAnimation.GetValue();
                }

                return AlignmentAnchor.Value;
            }
        }

        public bool GrowHorizontal
        {
            get { return (m_eNodeFlags & ENodeFlags.GrowHorizontal) != 0; }
            // Growing affects this node's size and the parent's arrangement, but not the parent's
            // measure.
            set
            {
                if (GrowHorizontal == value) return;

                if (value)
                {
                    m_eNodeFlags |= ENodeFlags.GrowHorizontal;
                }
                else
                {
                    m_eNodeFlags &= ~ENodeFlags.GrowHorizontal;
                }

                InvalidateLayout(true, true);
                InvalidateLayoutParent(false, true);
            }
        }

        public bool GrowVertical
        {
            get { return (m_eNodeFlags & ENodeFlags.GrowVertical) != 0; }
            set
            {
                if (GrowVertical == value) return;

                if (value)
                {
                    m_eNodeFlags |= ENodeFlags.GrowVertical;
                }
                else
                {
                    m_eNodeFlags &= ~ENodeFlags.GrowVertical;
                }

                InvalidateLayout(true, true);
                InvalidateLayoutParent(false, true);
            }
        }

        /// <summary>
        /// These four properties read and write m_LayoutData, which is the shared
        /// LayoutData.s_Default until LayoutValidateMeasure gives the node its own copy.
        /// </summary>
        public BoundingRect PreferedRect
        {
            get { return m_LayoutData.m_PreferedRect; }
            set { m_LayoutData.m_PreferedRect = value; }
        }

        public BoundingRect LayoutedRect
        {
            get { return m_LayoutData.m_LayoutedRect; }
            set { m_LayoutData.m_LayoutedRect = value; }
        }

        public BoundingRect BoundingBoxRect
        {
            get { return m_LayoutData.m_BoundingBoxRect; }
            set { m_LayoutData.m_BoundingBoxRect = value; }
        }

        public Vector2 Translation
        {
            get { return m_LayoutData.m_Translation; }
            set { m_LayoutData.m_Translation = value; }
        }

        /// <summary>
        /// Until this is set, InvalidateLayout and InvalidateBoundingBox do nothing. That is why
        /// loading and copying can go through the ordinary setters without reporting anything to
        /// NuiManager.
        /// </summary>
        internal bool Initialized
        {
            get { return (m_eNodeFlags & ENodeFlags.Initialized) != 0; }
            set
            {
                if (value)
                {
                    m_eNodeFlags |= ENodeFlags.Initialized;
                }
                else
                {
                    m_eNodeFlags &= ~ENodeFlags.Initialized;
                }
            }
        }

        /// <summary>
        /// Set only by SetData's "Tag" key.
        /// </summary>
        internal string Tag { get; private set; }

        /// <summary>
        /// Runs once per node. The flag is raised before InternalInitialize so that the
        /// invalidations below reach NuiManager. Those calls then queue the node's measure, layout
        /// and bounding box and its parent's measure and layout. A clone made by ReferenceClone has
        /// the flag cleared and must be initialized again.
        /// </summary>
        public void Initialize()
        {
            if (Initialized) return;

            Initialized = true;

            InternalInitialize();

            InvalidateLayout(true, true);
            InvalidateLayoutParent(true, true);
            InvalidateBoundingBox();
        }

        protected virtual void InternalInitialize()
        {
            // Tool mode keeps every animation object, even empty ones, so they stay editable. Any
            // other mode drops animations with no tracks and then tries to share the default
            // properties.
            if (NuiManager.s_eMode == NuiManager.EMode.Tool)
            {
                AlignmentAnchor.Owner = this;
            }
            else
            {
                // Each empty animation is detached from its owner and set to null. Only then can
                // HasDefaultValues succeed, because it expects null animations.
                if (TranslationXAnimation != null && TranslationXAnimation.Tracks.Count == 0)
                {
                    TranslationXAnimation.Owner = null;
                    TranslationXAnimation = null;
                }
                if (TranslationYAnimation != null && TranslationYAnimation.Tracks.Count == 0)
                {
                    TranslationYAnimation.Owner = null;
                    TranslationYAnimation = null;
                }
                if (ColorAnimation != null && ColorAnimation.Tracks.Count == 0)
                {
                    ColorAnimation.Owner = null;
                    ColorAnimation = null;
                }
                if (ColorAdditiveAnimation != null && ColorAdditiveAnimation.Tracks.Count == 0)
                {
                    ColorAdditiveAnimation.Owner = null;
                    ColorAdditiveAnimation = null;
                }
                if (ScaleAnimation != null && ScaleAnimation.Tracks.Count == 0)
                {
                    ScaleAnimation.Owner = null;
                    ScaleAnimation = null;
                }
                if (RotationAnimation != null && RotationAnimation.Tracks.Count == 0)
                {
                    RotationAnimation.Owner = null;
                    RotationAnimation = null;
                }
                if (GridWeightAnimation != null && GridWeightAnimation.Tracks.Count == 0)
                {
                    GridWeightAnimation.Owner = null;
                    GridWeightAnimation = null;
                }
                if (AlignmentAnchorAnimation != null && AlignmentAnchorAnimation.Tracks.Count == 0)
                {
                    AlignmentAnchorAnimation.Owner = null;
                    AlignmentAnchorAnimation = null;
                }
                if (GrowthPivotAnimation != null && GrowthPivotAnimation.Tracks.Count == 0)
                {
                    GrowthPivotAnimation.Owner = null;
                    GrowthPivotAnimation = null;
                }

                SecondaryProperties.countTotal++;

                // No need to keep a copy of the default properties, turn it into a reference
                if (m_SecondaryProperites.HasDefaultValues())
                {
                    m_SecondaryProperites = SecondaryProperties.s_Default;
                    m_eNodeFlags |= ENodeFlags.DefaultProperties;

                    SecondaryProperties.countDefault++;
                }
            }

            // These defaults are the identity values for how each animation is applied: colour is
            // multiplied, additive colour is added, and scale is multiplied.
            if (ColorAnimation != null) ColorAnimation.DefaultValue = Vector4.One;
            if (ColorAdditiveAnimation != null) ColorAdditiveAnimation.DefaultValue = Vector4.Zero;
            if (ScaleAnimation != null) ScaleAnimation.DefaultValue = new Vector2(1, 1);
        }

        /// <summary>
        /// Depth-first and pre-order: this node is added before its descendants, so output lists
        /// parents before children. The child list is walked under a lock on the node itself. A
        /// null nodeName matches nodes that have no name.
        /// </summary>
        public void GetNodes(string nodeName, List<Node> output)
        {
            if (Name == nodeName)
            {
                output.Add(this);
            }

            lock (this)
            {
                if (this is Group)
                {
                    foreach (Node node in (this as Group).Children)
                    {
                        node.GetNodes(nodeName, output);
                    }
                }
            }
        }

        internal virtual void SetReferenceName(string name)
        {
            Name = name;
        }

        /// <summary>
        /// When Frontend.Version.UseOldVersion is set, this defers to _GetNodeData, which lets a
        /// failed cast propagate unwrapped. Otherwise the value is cast when the stored type
        /// matches T or the value is null. The second test lets a null through to nullable types
        /// such as Measure?. A type mismatch returns default(T) instead of throwing. For example, a
        /// float stored under typeof(double) read as float gives 0. A failed cast is rethrown with
        /// the source type, target type and value in the message.
        /// </summary>
        public static T GetNodeData<T>(KeyValuePair<Type, object> _kvp)
        {
            if (Frontend.Version.UseOldVersion)
            {
                return _GetNodeData<T>(_kvp);
            }

            // We have to make sure the kvp doesnt contain a typeless null...cause it might actually be an enum or something
            bool bHasType = _kvp.Key == typeof(T) || _kvp.Value == null;

            if (bHasType)
            {
                try
                {
                    return (T)_kvp.Value;
                }
                catch(InvalidCastException icEx)
                {
                    string sValue = _kvp.Value != null? _kvp.Value.ToString() : "NULL";
                    string sValueType = _kvp.Value != null? _kvp.Value.GetType().ToString() : "NULL";
                    throw new Exception(string.Format("Invalid cast in GetNodeData, cast from {0} to {1}. Value is {2}.", sValueType, typeof(T).ToString(), sValue), icEx);
                }
            }
            else
            {
                // This helps backward compatability.  Generally I think this is fine.
                return default(T);
            }
        }

        /// <summary>
        /// Starts from a zero rect and grows it around the animated pivot to the desired size
        /// converted by Layouter. An unset width or height counts as 0. Subclasses override this to
        /// add their content size.
        /// </summary>
        public virtual BoundingRect LayoutComputeMeasure()
        {
            BoundingRect preferedRect = BoundingRect.Zero;

            Layouter.GrowRectAroundPivot(
                ref preferedRect,
                GrowthPivotAnimated,
                DesiredWidth.HasValue ? Layouter.ConvertHorizontal(DesiredWidth.Value) : 0.0f,
                DesiredHeight.HasValue ? Layouter.ConvertVertical(DesiredHeight.Value) : 0.0f);

            return preferedRect;
        }

        /// <summary>
        /// On the first call the node copies the shared LayoutData, so the PreferedRect write below
        /// does not change other nodes. A changed rect re-measures the parent unless this is a full
        /// run. In a full run the caller handles propagation and NuiManager is not told.
        /// </summary>
        public void LayoutValidateMeasure(bool _bFullRun)
        {
            if ((m_eNodeFlags & ENodeFlags.LayoutData) == 0)
            {
                m_eNodeFlags |= ENodeFlags.LayoutData;
                m_LayoutData = m_LayoutData.ShallowCopy();
                SecondaryProperties.countLayouted++;
            }

            BoundingRect prefered = LayoutComputeMeasure();

            if (!PreferedRect.Equals(prefered))
            {
                PreferedRect = prefered;
                if (!_bFullRun)
                {
                    InvalidateLayoutParent(true, true);
                }
            }

            m_eNodeFlags &= ~ENodeFlags.MesureDirty;
            if (!_bFullRun)
            {
                NuiManager.Instance.OnMeasureUpdated(this);
            }
        }

        /// <summary>
        /// Does nothing before Initialize. Each flag is reported to NuiManager only when it goes
        /// from clear to set, so calling this several times in one frame queues the node once.
        /// </summary>
        public void InvalidateLayout(bool _bInvalidateMeasure, bool _bInvalidateLayout)
        {
            if (!Initialized) return;

            if (_bInvalidateMeasure && (m_eNodeFlags & ENodeFlags.MesureDirty) == 0)
            {
                m_eNodeFlags |= ENodeFlags.MesureDirty;
                NuiManager.Instance.OnMeasureInvalidated(this);
            }

            if (_bInvalidateLayout && (m_eNodeFlags & ENodeFlags.LayoutDirty) == 0)
            {
                m_eNodeFlags |= ENodeFlags.LayoutDirty;
                NuiManager.Instance.OnLayoutInvalidated(this);
            }
        }

        public void InvalidateLayoutParent(bool _bInvalidateMeasure, bool _bInvalidateLayout)
        {
            if (Parent != null)
            {
                Parent.InvalidateLayout(_bInvalidateMeasure, _bInvalidateLayout);
            }
        }

        /// <summary>
        /// Stores the rect and translation from the parent's layout pass. It then computes the
        /// factors that TranslationAnimated multiplies animation values by. Outside a full run it
        /// also marks the bounding box dirty and notifies NuiManager.
        /// </summary>
        public virtual void LayoutUpdate(BoundingRect rect, Vector2 translation, bool _bFullRun)
        {
            LayoutedRect = rect;
            Translation = translation;

            Measure translationX = TranslationX;
            Measure translationY = TranslationY;

            if (TranslationAnimationTargetMode)
            {
                // Convert TranslationX and TranslationY to node space
                Vector2 tanslationXY = new Vector2(
                    Layouter.ConvertHorizontal(translationX),
                    Layouter.ConvertVertical(translationY));

                if (Parent != null)
                {
                    tanslationXY = Matrix3x2.TransformPoint(Parent.GetScreenToNodeMatrix(), tanslationXY);
                }

                // Scale relative to node's translation
                m_LayoutData.m_fTranslationAnimationScaleX = tanslationXY.X - Translation.X;
                m_LayoutData.m_fTranslationAnimationScaleY = tanslationXY.Y - Translation.Y;
            }
            else
            {
                // Scale by node size for consistent translation animation UV offset
                // animation independent of node size and coordinate space dimensions.
                translationX.Count = 1;
                translationY.Count = 1;
                m_LayoutData.m_fTranslationAnimationScaleX = Layouter.ConvertHorizontal(translationX);
                m_LayoutData.m_fTranslationAnimationScaleY = Layouter.ConvertVertical(translationY);
            }

            m_eNodeFlags &= ~ENodeFlags.LayoutDirty;
            if (!_bFullRun)
            {
                InvalidateBoundingBox();
                NuiManager.Instance.OnLayoutUpdated(this);
            }
        }

        /// <summary>
        /// The base node's bounding box is just its layouted rect; subclasses can widen it, for
        /// example to cover their children.
        /// </summary>
        public virtual BoundingRect LayoutComputeBoundingBox()
        {
            return LayoutedRect;
        }

        /// <summary>
        /// Like LayoutValidateMeasure: a changed box dirties the parent's box, and NuiManager is
        /// notified, but only outside a full run.
        /// </summary>
        public void LayoutValidateBoundingBox(bool _bFullRun)
        {
            BoundingRect boundingBoxRect = LayoutComputeBoundingBox();

            if (!BoundingBoxRect.Equals(boundingBoxRect))
            {
                BoundingBoxRect = boundingBoxRect;
                if (!_bFullRun)
                {
                    InvalidateBoundingBoxParent();
                }
            }

            m_eNodeFlags &= ~ENodeFlags.BoundingBoxDirty;
            if (!_bFullRun)
            {
                NuiManager.Instance.OnBoundingBoxUpdated(this);
            }
        }

        public void InvalidateBoundingBox()
        {
            if (!Initialized) return;

            if ((m_eNodeFlags & ENodeFlags.BoundingBoxDirty) == 0)
            {
                m_eNodeFlags |= ENodeFlags.BoundingBoxDirty;
                NuiManager.Instance.OnBoundingBoxInvalidated(this);
            }
        }

        public void InvalidateBoundingBoxParent()
        {
            if (Parent != null)
            {
                Parent.InvalidateBoundingBox();
            }
        }

        /// <summary>
        /// Reports each dirty flag that is already set to NuiManager again, so the manager's
        /// records match the flags. InvalidateLayout alone would skip flags that are already set.
        /// </summary>
        public void EnsureConsistentLayoutDirtyFlags()
        {
            if (!Initialized) return;

            if ((m_eNodeFlags & ENodeFlags.MesureDirty) != 0)
            {
                NuiManager.Instance.OnMeasureInvalidated(this);
            }

            if ((m_eNodeFlags & ENodeFlags.LayoutDirty) != 0)
            {
                NuiManager.Instance.OnLayoutInvalidated(this);
            }

            if ((m_eNodeFlags & ENodeFlags.BoundingBoxDirty) != 0)
            {
                NuiManager.Instance.OnBoundingBoxInvalidated(this);
            }
        }

        public struct Quad
        {
            public Vector2 TopLeft;
            public Vector2 TopRight;
            public Vector2 BottomLeft;
            public Vector2 BottomRight;
        }

        /// <summary>
        /// Uses the stored Scale and Rotation rather than the animated values, together with the
        /// translation passed in. Each corner of the rect is mapped separately, so rotation is kept
        /// in the result.
        /// </summary>
        public Quad GetBoundingQuadTransformed(BoundingRect rect, Vector2 translation)
        {
            Quad result;

            Matrix3x2 nodeToScreenMatrix = GetTransformMatrix(Scale, Rotation, translation);

            result.TopLeft = Matrix3x2.TransformPoint(nodeToScreenMatrix, rect.TopLeft);
            result.TopRight = Matrix3x2.TransformPoint(nodeToScreenMatrix, rect.TopRight);
            result.BottomLeft = Matrix3x2.TransformPoint(nodeToScreenMatrix, rect.BottomLeft);
            result.BottomRight = Matrix3x2.TransformPoint(nodeToScreenMatrix, rect.BottomRight);

            return result;
        }

        /// <summary>
        /// Returns the axis-aligned box around the transformed corners. A rect rotated by 45
        /// degrees therefore gives a box wider than the rect itself.
        /// </summary>
        public BoundingRect GetBoundingRectTransformed(BoundingRect rect, Vector2 translation)
        {
            Quad quad = GetBoundingQuadTransformed(rect, translation);

            BoundingRect result = new BoundingRect(quad.BottomLeft);
            result.AddPoint(quad.BottomRight);
            result.AddPoint(quad.TopLeft);
            result.AddPoint(quad.TopRight);

            return result;
        }

        // Convert Margin (in layout coordinates) to BoundingRect format (in screen coordinates)
        public BoundingRect GetMargins()
        {
            // Not a real rectangle: Min.X holds the left margin, Max.X the right, Min.Y the top
            // and Max.Y the bottom, each converted by Layouter.
            BoundingRect margin = default(BoundingRect);

            margin.Min.X = Layouter.ConvertHorizontal(MarginLeft);
            margin.Max.X = Layouter.ConvertHorizontal(MarginRight);
            margin.Min.Y = Layouter.ConvertVertical(MarginTop);
            margin.Max.Y = Layouter.ConvertVertical(MarginBottom);

            return margin;
        }

        /*
         * Returns a Matrix that translates points from Node Space to Screen Space
         * Call with Translation = Vector2.Zero to get a Matrix translating point from Node Space to Window Space
         */
        public static Matrix3x2 GetTransformMatrix(Vector2 scale, float rotation, Vector2 translation)
        {
            // The rotation is given in degrees and converted to radians.
            return Matrix3x2.Transformation(scale.X, scale.Y, ConvertToRadians(rotation), translation.X, translation.Y);
        }

        /*
         * Returns a Matrix that translates points from Screen Space to Node Space
         * Call with Translation = Vector2.Zero to get a Matrix translating point from Window Space to Node Space
         */
        public static Matrix3x2 GetTransformMatrixInverse(Vector2 scale, float rotation, Vector2 translation)
        {
            // Invert is called on whatever matrix comes back, so a zero scale gives a transform
            // that has no inverse.
            return Matrix3x2.Invert(GetTransformMatrix(scale, rotation, translation));
        }

        // Compute the entire transformation Matrix of a Node from Screen Space to Node Space
        public Matrix3x2 GetScreenToNodeMatrix()
        {
            // The inverse of the full node-to-screen chain, including every ancestor.
            return Matrix3x2.Invert(GetNodeToScreenMatrix());
        }

        // Compute the entire transformation Matrix of a Node from Screen Space to Node Space with animations
        public Matrix3x2 GetScreenToNodeMatrixAnimated()
        {
            return Matrix3x2.Invert(GetNodeToScreenMatrixAnimated());
        }

        /// <summary>
        /// Subclasses override this to add their own offsets to the node-to-screen step. Both
        /// matrix walks use the override for the node and for each ancestor.
        /// </summary>
        protected virtual Matrix3x2 GetNodeToScreenMatrixSelf()
        {
            return GetTransformMatrix(Scale, Rotation, Translation);
        }

        protected virtual Matrix3x2 GetNodeToScreenMatrixAnimatedSelf()
        {
            return GetTransformMatrix(ScaleAnimated, RotationAnimated, TranslationAnimated);
        }

        // Compute the entire transformation Matrix of a Node from Node Space to Screen Space
        public Matrix3x2 GetNodeToScreenMatrix()
        {
            // Starts with the node's own matrix and multiplies in each ancestor's matrix in turn,
            // up to the root. Keep the operand order child * parent, because matrix products are
            // not commutative.
            Matrix3x2 mResult = GetNodeToScreenMatrixSelf();

            Group pParent = Parent;
            while (pParent != null)
            {
                mResult = mResult * pParent.GetNodeToScreenMatrixSelf();
                pParent = pParent.Parent;
            }

            return mResult;
        }

        // Compute the entire transformation Matrix of a Node from Node Space to Screen Space with animations
        public Matrix3x2 GetNodeToScreenMatrixAnimated()
        {
            // Same chain as GetNodeToScreenMatrix, but each step uses the animated scale, rotation
            // and translation.
            Matrix3x2 mResult = GetNodeToScreenMatrixAnimatedSelf();

            Group pParent = Parent;
            while (pParent != null)
            {
                mResult = mResult * pParent.GetNodeToScreenMatrixAnimatedSelf();
                pParent = pParent.Parent;
            }

            return mResult;
        }

        /// <summary>
        /// Transforms the rect's four corners into clip space and takes their bounding box. Returns
        /// true only if that box lies entirely outside the clip rect on one axis. The comparisons
        /// are strict, so a box that only touches an edge is not clipped.
        /// </summary>
        public static bool IsRectClipped(Matrix3x2 _nodeToClipMatrix, BoundingRect _rect, BoundingRect _clipRect)
        {
            //performance critical: boundingrect without function calls
            BoundingRect boundingBox = new BoundingRect(Vector2.MaxValue, Vector2.MinValue);
            boundingBox.AddPoint(Matrix3x2.TransformPoint(_nodeToClipMatrix, _rect.TopLeft));
            boundingBox.AddPoint(Matrix3x2.TransformPoint(_nodeToClipMatrix, _rect.TopRight));
            boundingBox.AddPoint(Matrix3x2.TransformPoint(_nodeToClipMatrix, _rect.BottomLeft));
            boundingBox.AddPoint(Matrix3x2.TransformPoint(_nodeToClipMatrix, _rect.BottomRight));

            return boundingBox.Max.X < _clipRect.Min.X || boundingBox.Min.X > _clipRect.Max.X ||
                   boundingBox.Max.Y < _clipRect.Min.Y || boundingBox.Min.Y > _clipRect.Max.Y;
        }

        public static float ConvertToRadians(float angle)
        {
            // Degrees to radians: 90 gives about 1.5708.
            return (float)((System.Math.PI / 180) * angle);
        }

        /// <summary>
        /// The base node draws nothing and returns false. Subclasses override this to draw using
        /// the parent transforms, colours and clip rect passed in.
        /// </summary>
        public virtual bool Draw(
            ref Matrix3x2 _nodeToScreenMatrixParent, 
            ref Vector4 _color, 
            ref Vector4 _colorAdditive,
            ref Matrix3x2 _nodeToClipMatrixParent,
            ref Matrix3x2 _clipMatrix,
            ref BoundingRect _clipRect,
            IDrawContext _context)
        {
            return false;
        }

        [DefaultValue("")]
        public string SoundTemplate
        {
            // The getter reads LookupName from the current sound reference, so it throws if that
            // reference is null. The setter unshares the secondary properties and then writes the
            // name into the sound object reached through the copy.
            get { return m_SecondaryProperites.m_SoundTemplate.LookupName; }
            set
            {
                if (m_SecondaryProperites.m_SoundTemplate.LookupName == value) return;
                UniqueProperites.m_SoundTemplate.LookupName = value;
            }
        }

        /// <summary>
        /// Reads the template through UniqueProperites, so calling this on a node that shares the
        /// default gives it a private copy. Returns true with the sound name when the resolved
        /// template has an entry for the event and source type. Otherwise _sound stays null.
        /// </summary>
        internal virtual bool HandleSound(EventProperties _eventProperties, out string _sound)
        {
            _sound = null;

            if (UniqueProperites.m_SoundTemplate.Value != null && UniqueProperites.m_SoundTemplate.Value.TryGet(_eventProperties.EventType, _eventProperties.SourceType, out _sound))
            {
                // Early out if we have a match in a template
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the non-null animations in a fixed order, with the first pair being translation
        /// X and then Y. Subclasses override this to add their own animations. The event, keyframe
        /// and clone code all depend on this list.
        /// </summary>
        internal virtual List<IAnimation> GetAnimations()
        {
            List<IAnimation> animations = new List<IAnimation>(16);

            if (TranslationXAnimation != null)
            {
                animations.Add(TranslationXAnimation);
            }
            if (TranslationYAnimation != null)
            {
                animations.Add(TranslationYAnimation);
            }
            if (ScaleAnimation != null)
            {
                animations.Add(ScaleAnimation);
            }
            if (ColorAnimation != null)
            {
                animations.Add(ColorAnimation);
            }
            if (ColorAdditiveAnimation != null)
            {
                animations.Add(ColorAdditiveAnimation);
            }
            if (RotationAnimation != null)
            {
                animations.Add(RotationAnimation);
            }
            if (GridWeightAnimation != null)
            {
                animations.Add(GridWeightAnimation);
            }
            if (GrowthPivotAnimation != null)
            {
                animations.Add(GrowthPivotAnimation);
            }
            if (AlignmentAnchorAnimation != null)
            {
                animations.Add(AlignmentAnchorAnimation);
            }

            return animations;
        }

        /// <summary>
        /// PlayTrack starts the from-to transition on every animation. SetAnimationPosition seeks
        /// only those animations whose current track is already that transition. The position is
        /// cast to int, so any fraction is dropped. The base node always returns false.
        /// </summary>
        internal virtual bool HandleEvent(EventProperties eventProperties)
        {
            if (eventProperties.EventType == EventType.PlayTrack)
            {
                AnimationEventData data = (AnimationEventData)eventProperties.Data;
                foreach (IAnimation animation in GetAnimations())
                {
                    animation.PlayTrack(data.FromState, data.ToState);
                }
            }
            else if (eventProperties.EventType == EventType.SetAnimationPosition)
            {
                AnimationEventData data = (AnimationEventData)eventProperties.Data;
                foreach (IAnimation animation in GetAnimations())
                {
                    if (animation.CurrentTrack != null &&
                        animation.CurrentTrack.State == data.FromState &&
                        animation.CurrentTrack.NextState == data.ToState)
                    {
                        animation.Seek((int)data.Position);
                    }
                }
            }

            return false;
        }

        internal virtual void OnLostCapture()
        {

        }

        /// <summary>
        /// The base node is never hit; subclasses return the node under the point.
        /// </summary>
        internal virtual Node HitTest(Vector2 _mousePoint, ref Matrix3x2 _screenToNodeMatrixParent)
        {
            return null;
        }

        /// <summary>
        /// Runs the CleanError hook and records this node in
        /// ThemeManager.s_LastReferenceCheckedNode. It then asks each of the node's theme
        /// references to update.
        /// </summary>
        public virtual void ThemeUpdate()
        {
            if (CleanError != null)
            {
                CleanError(this, null);
            }

            ThemeManager.s_LastReferenceCheckedNode = this;
            Color.Update();
            ColorAdditive.Update();
            AlignmentAnchor.Update();
            ThemeRefSound.Update();
        }

        /// <summary>
        /// Returns the nearest ancestor that is a Window. A node with no parent returns itself if
        /// it is a Window and null otherwise. A Window that has a parent returns its ancestor
        /// window, not itself.
        /// </summary>
        internal Window GetParentWindow()
        {
            Window parentWindow = null;

            if (Parent != null)
            {
                if (Parent is Window)
                {
                    parentWindow = Parent as Window;
                }
                else
                {
                    parentWindow = Parent.GetParentWindow();
                }
            }
            else if (this is Window)
            {
                parentWindow = this as Window;
            }

            return parentWindow;
        }

        public static Node Load(BinaryReader reader)
        {
            // The size prefix is read so the type tag that follows lines up. The type tag is
            // stored as an int32, and only its low byte is used.
            int size = reader.ReadInt32();

            NodeType nodeType = (NodeType)(byte)reader.ReadInt32();

            Node node = null;
            switch (nodeType)
            {
                case NodeType.AnimationNode:
                    node = new AnimationNode();
                    break;
                case NodeType.Bevel:
                    node = new Bevel();
                    break;
                case NodeType.Bitmap:
                    node = new Bitmap();
                    break;
                case NodeType.Button:
                    node = new Button();
                    break;
                case NodeType.Group:
                    node = new Group();
                    break;
                case NodeType.Label:
                    node = new Label();
                    break;
                case NodeType.ListBox:
                    node = new ListBox();
                    break;
                case NodeType.Reference:
                    node = new Reference();
                    break;
                case NodeType.Window:
                    node = new Window();
                    break;
                case NodeType.Slider:
                    node = new Slider();
                    break;
                case NodeType.Switch:
                    node = new Switch();
                    break;
                case NodeType.Choice:
                    node = new Choice();
                    break;
                case NodeType.Pie:
                    node = new Pie();
                    break;
                case NodeType.TextBox:
                    node = new TextBox();
                    break;
                case NodeType.ContentContainer:
                    node = new ContentContainer();
                    break;
                case NodeType.ScrollGroup:
                    node = new ScrollGroup();
                    break;
                case NodeType.VirtualListBox:
                    node = new VirtualListBox();
                    break;
                case NodeType.Mesh:
                    node = new Mesh();
                    break;
                default:
                    // Any tag not listed above stops the load with an exception, so every stream
                    // must use a known node type.
                    throw new Exception("Unknown Node type");
            }

            if (node != null)
            {
                // The node is not initialized here. The caller must call Initialize after loading.
                node.Deserialize(reader);
            }

            return node;
        }

        /// <summary>
        /// The highest last keyframe over this node's animations, counting only tracks for the
        /// given from-to transition. Returns 0 if no track matches.
        /// </summary>
        public virtual int GetLastDrawAnimationKeyframe(AnimationState from, AnimationState to)
        {
            int lastKeyframe = 0;
            IEnumerable<IAnimation> animations = GetAnimations();
            foreach (IAnimation animation in animations)
            {
                lastKeyframe = System.Math.Max(lastKeyframe, Node.GetLastAnimationKeyframe(animation, from, to));
            }

            return lastKeyframe;
        }

        /// <summary>
        /// Recursive version that covers the whole subtree, so the result is the frame at which the
        /// transition ends for this node and all its descendants.
        /// </summary>
        public static int GetLastDrawAnimationKeyframe(Node node, AnimationState from, AnimationState to)
        {
            int lastKeyframe = 0;
            lastKeyframe = System.Math.Max(lastKeyframe, node.GetLastDrawAnimationKeyframe(from, to));
            if (node is Group)
            {
                foreach (Node child in (node as Group).Children)
                {
                    lastKeyframe = System.Math.Max(lastKeyframe, GetLastDrawAnimationKeyframe(child, from, to));
                }
            }

            return lastKeyframe;
        }

        protected static int GetLastAnimationKeyframe(IAnimation animation, AnimationState from, AnimationState to)
        {
            int lastKeyframe = 0;

            if (animation != null)
            {
                foreach (ITrack track in animation.Tracks)
                {
                    if (track.State == from && track.NextState == to)
                    {
                        lastKeyframe = System.Math.Max(lastKeyframe, track.GetLastAnimationKeyFrame());
                    }
                }
            }

            return lastKeyframe;
        }

        /// <summary>
        /// Returns false and skips the rest when the combined alpha is 0 or below, so callers can
        /// skip drawing. For example, a parent alpha of 0.5 and a node alpha of 0.8 give 0.4. In
        /// lerp mode the additive alpha W is the blend amount. With W = 0.25, the colour's RGB is
        /// scaled by 0.75 and the additive RGB by 0.25, and the additive alpha is dropped. The
        /// result alpha has already been set by then, so it is unaffected.
        /// </summary>
        protected bool ComputeColor(Vector4 _colorParent, Vector4 _colorAdditiveParent, out Vector4 _color, out Vector4 _colorAdditive)
        {
            _color = Vector4.Zero;
            _colorAdditive = Vector4.Zero;

            Vector4 color = ColorAnimated;

            _color.W = _colorParent.W * color.W;
            if (_color.W <= 0)
            {
                return false;
            }

            Vector4 colorAdditive = ColorAdditiveAnimated;

            if (ColorLerpMode)
            {
                float inv = 1 - colorAdditive.W;
                color.X = color.X * inv;
                color.Y = color.Y * inv;
                color.Z = color.Z * inv;
                colorAdditive.X = colorAdditive.X * colorAdditive.W;
                colorAdditive.Y = colorAdditive.Y * colorAdditive.W;
                colorAdditive.Z = colorAdditive.Z * colorAdditive.W;
                colorAdditive.W = 0;
            }

            // Separate color previously contained the future alpha and was busted beyond compare.
            _color.X = color.X * _colorParent.X;
            _color.Y = color.Y * _colorParent.Y;
            _color.Z = color.Z * _colorParent.Z;

            // The node's additive colour is scaled by the parent's multiplicative colour and added
            // to the parent's additive colour.
            _colorAdditive = _colorAdditiveParent + colorAdditive * _colorParent;
            return true;
        }

        /// <summary>
        /// Writes the translation as pixel measures and as the laid-out translation without using
        /// the setters, so no layout pass is queued. Clearing IdentityTransformation marks the
        /// transform as no longer the identity.
        /// </summary>
        public void SetTranslationNoRelayout(Vector2 _translation)
        {
            UniqueProperites.m_TranslationX = new Measure()
            {
                Count = _translation.X,
                Unit = Unit.Pixel
            };
            UniqueProperites.m_TranslationY = new Measure()
            {
                Count = _translation.Y,
                Unit = Unit.Pixel
            };

            Translation = _translation;
            m_eNodeFlags &= ~ENodeFlags.IdentityTransformation;
        }

        /// <summary>
        /// The read order is the binary format, so every field here must stay in the same order as
        /// the writer's. Setters are used, but they invalidate nothing yet because the node is not
        /// initialized. Desired width and height are each preceded by a presence flag and stay null
        /// when it is false.
        /// </summary>
        protected virtual void Deserialize(BinaryReader reader)
        {
            int size = reader.ReadInt32();
            TranslationX = Measure.Deserialize(reader);
            TranslationXAnimation.Deserialize(reader);
            TranslationY = Measure.Deserialize(reader);
            TranslationYAnimation.Deserialize(reader);
            Scale = new Vector2(reader.ReadSingle(), reader.ReadSingle());
            ScaleAnimation.Deserialize(reader);
            Rotation = reader.ReadSingle();
            RotationAnimation.Deserialize(reader);
            Color.Deserialize(reader);
            ColorAnimation.Deserialize(reader);
            AlignmentAnchor.Deserialize(reader);
            Name = reader.ReadString();
            GridWeight = reader.ReadSingle();
            GridWeightAnimation.Deserialize(reader);
            if (reader.ReadBoolean())
            {
                DesiredWidth = Measure.Deserialize(reader);
            }
            if (reader.ReadBoolean())
            {
                DesiredHeight = Measure.Deserialize(reader);
            }
            MarginLeft = Measure.Deserialize(reader);
            MarginRight = Measure.Deserialize(reader);
            MarginTop = Measure.Deserialize(reader);
            MarginBottom = Measure.Deserialize(reader);
            GrowthPivot = new Vector2(reader.ReadSingle(), reader.ReadSingle());            
            GrowthPivotAnimation.Deserialize(reader);
            AlignmentAnchorAnimation.Deserialize(reader);
            GrowHorizontal = reader.ReadBoolean();
            GrowVertical = reader.ReadBoolean();
            TranslationAnimationTargetMode = reader.ReadBoolean();
            ColorAdditive.Deserialize(reader);
            ColorAdditiveAnimation.Deserialize(reader);
            ColorLerpMode = reader.ReadBoolean();
            SoundTemplate = reader.ReadString();
        }

        /// <summary>
        /// Copies only plain values, through the setters. Animations, colour references, the
        /// alignment anchor and the sound template are not copied here.
        /// </summary>
        protected void CopyFields(Node target)
        {
            target.TranslationX = TranslationX;
            target.TranslationY = TranslationY;
            target.Scale = Scale;
            target.Rotation = Rotation;
            target.Name = Name;
            target.GridWeight = GridWeight;
            target.DesiredWidth = DesiredWidth;
            target.DesiredHeight = DesiredHeight;
            target.MarginLeft = MarginLeft;
            target.MarginRight = MarginRight;
            target.MarginTop = MarginTop;
            target.MarginBottom = MarginBottom;
            target.GrowthPivot = GrowthPivot;            
            target.GrowHorizontal = GrowHorizontal;
            target.GrowVertical = GrowVertical;
            target.TranslationAnimationTargetMode = TranslationAnimationTargetMode;
            target.ColorLerpMode = ColorLerpMode;
        }

        /// <summary>
        /// MemberwiseClone shares every reference with the source. The secondary properties are
        /// then copied unless they are the shared default. The clone does not inherit an
        /// owner-theme flag, and CloneConstructor gives it its own animations and sound reference.
        /// </summary>
        public Node ReferenceClone()
        {
            Node rval = (Node)MemberwiseClone();

            if ((m_eNodeFlags & ENodeFlags.DefaultProperties) == 0)
            {
                rval.m_SecondaryProperites = m_SecondaryProperites.ShallowCopy();
            }

            rval.HasOwnerTheme = false;

            rval.CloneConstructor();

            return rval;
        }

        /// <summary>
        /// Clears the initialized, dirty and LayoutData flags. With the LayoutData flag clear, the
        /// clone's first measure copies the LayoutData it still shares with the source instead of
        /// writing into it. Each animation is cloned with the clone as its owner.
        /// </summary>
        public virtual void CloneConstructor()
        {
            Initialized = false;
            m_eNodeFlags &= ~(ENodeFlags.MesureDirty | ENodeFlags.LayoutDirty | ENodeFlags.BoundingBoxDirty | ENodeFlags.LayoutData);

            if (TranslationXAnimation != null)
            {
                TranslationXAnimation = TranslationXAnimation.ReferenceClone(this);
            }
            if (TranslationYAnimation != null)
            {
                TranslationYAnimation = TranslationYAnimation.ReferenceClone(this);
            }
            if (ColorAnimation != null)
            {
                ColorAnimation = ColorAnimation.ReferenceClone(this);
            }
            if (ColorAdditiveAnimation != null)
            {
                ColorAdditiveAnimation = ColorAdditiveAnimation.ReferenceClone(this);
            }
            if (ScaleAnimation != null)
            {
                ScaleAnimation = ScaleAnimation.ReferenceClone(this);
            }
            if (RotationAnimation != null)
            {
                RotationAnimation = RotationAnimation.ReferenceClone(this);
            }
            if (GridWeightAnimation != null)
            {
                GridWeightAnimation = GridWeightAnimation.ReferenceClone(this);
            }
            if (GrowthPivotAnimation != null)
            {
                GrowthPivotAnimation = GrowthPivotAnimation.ReferenceClone(this);
            }
            if (AlignmentAnchorAnimation != null)
            {
                AlignmentAnchorAnimation = AlignmentAnchorAnimation.ReferenceClone(this);
            }
            // The sound reference object is shared after the shallow copy, so a new one is made
            // with the same lookup name.
            if (SoundTemplate != null)
            {
                string sSoundTemplate = SoundTemplate;
                ThemeRefSound = new ThemeReferenceSound();
                ThemeRefSound.LookupName = sSoundTemplate;
            }
        }

        /// <summary>
        /// Colour and alignment references get deep copies, and each animation is deep-copied with
        /// the new node as owner. The null checks that CloneConstructor has are not done here. The
        /// sound name is copied through its setter.
        /// </summary>
        public virtual Node DeepCopy()
        {
            Node rval = ShallowCopy();

            rval.Color = Color.DeepCopy();
            rval.ColorAdditive = ColorAdditive.DeepCopy();
            rval.AlignmentAnchor = AlignmentAnchor.DeepCopy();

            rval.TranslationXAnimation = TranslationXAnimation.DeepCopy(rval);
            rval.TranslationYAnimation = TranslationYAnimation.DeepCopy(rval);
            rval.ColorAnimation = ColorAnimation.DeepCopy(rval);
            rval.ColorAdditiveAnimation = ColorAdditiveAnimation.DeepCopy(rval);
            rval.ScaleAnimation = ScaleAnimation.DeepCopy(rval);
            rval.RotationAnimation = RotationAnimation.DeepCopy(rval);
            rval.GridWeightAnimation = GridWeightAnimation.DeepCopy(rval);
            rval.GrowthPivotAnimation = GrowthPivotAnimation.DeepCopy(rval);
            rval.AlignmentAnchorAnimation = AlignmentAnchorAnimation.DeepCopy(rval);

            rval.SoundTemplate = SoundTemplate;

            return rval;
        }

        public virtual void Dispose()
        {

        }

        /// <summary>
        /// Calls the preview hook, if one is set, with a "Missing: name" message.
        /// </summary>
        internal void MissingReference(string _sMissingRefName)
        {
            if (OnMissingReference != null)
            {
                OnMissingReference(this, string.Format("Missing: {0}", _sMissingRefName));
            }
        }

        /// <summary>
        /// Same type test as GetNodeData, but a failed cast is not caught and reaches the caller
        /// unchanged.
        /// </summary>
        public static T _GetNodeData<T>(KeyValuePair<Type, object> _kvp)
        {
            bool bHasType = _kvp.Key == typeof(T) || _kvp.Value == null;

            if (bHasType)
            {
                    return (T)_kvp.Value;
            }
            else
            {
                // This helps backward compatability.  Generally I think this is fine.
                return default(T);
            }
        }

        /// <summary>
        /// Applies each known key through its setter, so the usual invalidation rules apply.
        /// Unknown keys are ignored. AlignmentAnchor, Color and ColorAdditive are replaced with new
        /// reference objects. Colours are set by lookup name, and the alignment by value with this
        /// node as owner. Values stored under the wrong type are read as default(T) by GetNodeData.
        /// </summary>
        public virtual void SetData(NodeData nodeData)
        {
            foreach (KeyValuePair<string, KeyValuePair<Type, object>> Property in nodeData.Data)
            {
                switch (Property.Key)
                {
                    case "AlignmentAnchor":
                        ThemeReferenceAlignment aliAnchor = new ThemeReferenceAlignment();
                        aliAnchor.Owner = this;
                        aliAnchor.Value = GetNodeData<Vector2>(Property.Value);
                        AlignmentAnchor = aliAnchor;
                        break;
                    case "Color":
                        ThemeReferenceColor colColor = new ThemeReferenceColor();
                        colColor.LookupName = GetNodeData<string>(Property.Value);
                        Color = colColor;
                        break;
                    case "ColorAdditive":
                        ThemeReferenceColor colColorAdditive = new ThemeReferenceColor();
                        colColorAdditive.LookupName = GetNodeData<string>(Property.Value);
                        ColorAdditive = colColorAdditive;
                        break;
                    case "DesiredHeight":
                        DesiredHeight = GetNodeData<Measure?>(Property.Value);
                        break;
                    case "DesiredWidth":
                        DesiredWidth = GetNodeData<Measure?>(Property.Value);
                        break;
                    case "GridWeight":
                        GridWeight = GetNodeData<float>(Property.Value);
                        break;
                    case "GrowHorizontal":
                        GrowHorizontal = GetNodeData<bool>(Property.Value);
                        break;
                    case "GrowthPivot":
                        GrowthPivot = GetNodeData<Vector2>(Property.Value);
                        break;
                    case "GrowVertical":
                        GrowVertical = GetNodeData<bool>(Property.Value);
                        break;
                    case "MarginBottom":
                        MarginBottom = GetNodeData<Measure>(Property.Value);
                        break;
                    case "MarginLeft":
                        MarginLeft = GetNodeData<Measure>(Property.Value);
                        break;
                    case "MarginRight":
                        MarginRight = GetNodeData<Measure>(Property.Value);
                        break;
                    case "MarginTop":
                        MarginTop = GetNodeData<Measure>(Property.Value);
                        break;
                    case "Name":
                        Name = GetNodeData<string>(Property.Value);
                        break;
                    case "Rotation":
                        Rotation = GetNodeData<float>(Property.Value);
                        break;
                    case "Scale":
                        Scale = GetNodeData<Vector2>(Property.Value);
                        break;
                    case "TranslationX":
                        TranslationX = GetNodeData<Measure>(Property.Value);
                        break;
                    case "TranslationY":
                        TranslationY = GetNodeData<Measure>(Property.Value);
                        break;
                    case "SoundTemplate":
                        SoundTemplate = GetNodeData<string>(Property.Value);
                        break;
                    case "Tag":
                        Tag = GetNodeData<string>(Property.Value);
                        break;
                }
            }
        }
    }
}
