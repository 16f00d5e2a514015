/*
 * Wraps a StaticDecal drawn on terrain, hanging it under a rotation node that is itself a child of
 * a position node, and runs queued effects per effect type. The position node is either created
 * and owned here by the world-position constructor or supplied by the caller; in both cases Update
 * is registered on it as a CallbackAction. Update advances only the first effect of each type and
 * starts the next one when it finishes. Property setters cache their values and forward only
 * changes to the decal, and Dispose tears everything down before raising Disposed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Frontend.View.TerrainDecalSystem.Effects;
using SyraLin.Draw;
using SyraLin.Math;
using SyraLin.Scene;
using SyraLin.Scene.Action;
using SyraLin.Terrain;
using Node = SyraLin.Draw.Node;

namespace Frontend.View.TerrainDecalSystem
{
    public class TerrainDecal
    {
        public static void ReleaseStaticData()
        {
            InstanceDataNoShadow = null;
            InstanceDataShadow = null;
        }

        /// <summary>
        /// Paired with ReleaseStaticData through VersionChangeRestart and VersionChangeReset; Init
        /// reads InstanceDataShadow for non-shadow decals, so the arrays must be set before such
        /// decals are created.
        /// </summary>
        public static void InitStaticData()
        {
            InstanceDataShadow = new uint[1] { 0 };
            InstanceDataNoShadow = new uint[1] { 0xff };
        }

        /// <summary>
        /// The attributes keep the JIT from inlining or optimizing this method, so the increment
        /// stays in its own call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public static void IncrementResetCounter()
        {
            VersionManager.ResetCounter++;
        }

        #region Variables
        public static uint[] InstanceDataShadow = new uint[1] { 0 };
        public static uint[] InstanceDataNoShadow = new uint[1] { 0xff };

        /// <summary>
        /// Raised at the end of Dispose with this decal as the argument.
        /// </summary>
        public event Changed<TerrainDecal> Disposed;

        /// <summary>
        /// One queue per effect type: only the first effect of each list runs, and the next one is
        /// initialized when it finishes.
        /// </summary>
        protected Dictionary<ETerrainDecalEffectType, List<TerrainDecalEffect>> m_Effects = new Dictionary<ETerrainDecalEffectType, List<TerrainDecalEffect>>();

        private Vector3 m_PositionWorld;
        protected Node m_Node;
        protected Node m_NodeRotation;
        protected StaticDecal m_Decal;
        private INodeLink m_ParentLink;
        /// <summary>
        /// True only for the world-position constructor; Dispose removes the node from the scene
        /// only when this decal created it.
        /// </summary>
        private bool m_bOwnNode = false;
        private float m_Rotation;

        /// <summary>
        /// Starts true because the decal is created attached, so Attach does nothing until Detach
        /// has stored a parent link.
        /// </summary>
        private bool m_bIsAttached = true;

        protected Vector4 m_Size;
        protected Vector4 m_Color;
        protected Vector4 m_TextureRange;

        private CallbackAction m_UpdateAction;

        #endregion //Variables

        public TerrainDecal(DecalSystem _system, View _view, Vector3 _worldPosition, string _texture, TerrainDecalSortOrder _order, bool _isShadow = false)
        {
            // The node must exist before PositionWorld is set, because the setter writes the
            // translation into m_Node.
            m_Node = new Node(_view.Scene);
            m_bOwnNode = true;

            // set world position initially
            PositionWorld = _worldPosition;

            Init(_system, _view, m_Node, _texture, _order, _isShadow);
        }

        public TerrainDecal(DecalSystem _system, View _view, Node _node, string _texture, TerrainDecalSortOrder _order, bool _isShadow = false)
        {
            Init(_system, _view, _node, _texture, _order, _isShadow);
        }

        private void Init(DecalSystem _system, View _view, Node _node, string _texture, TerrainDecalSortOrder _order, bool _isShadow = false)
        {
            if (_system == null)
            {
                throw new NullReferenceException(string.Format("DecalSystem null. Texture:{0}", _texture));
            }

            // Create rotation node since rotation should be around model center and not around model pivot
            //  Unfortunately we cannot build the decal matrix manually since it is directly rendered in the decal shader.
            //  This also gives us room for animations using translation matrices.
            m_Color = new Vector4(1f, 1f, 1f, 1f);
            // These values are cached in fields so the Color, Size and TextureRange setters can
            // skip values the decal already has.
            m_Size = new Vector4(-1.5f, -1.5f, 1.5f, 1.5f);
            m_TextureRange = new Vector4(0f, 1f, 1f, 0f);

            // Create update & create nodes (& apply default transformations)
            m_UpdateAction = new CallbackAction(Update);

            m_Node = _node;
            m_Node.AddAction(m_UpdateAction);

            // The decal hangs from the rotation node, which hangs from m_Node: moving m_Node moves
            // both, while Rotation turns only the decal around the node's origin.
            m_NodeRotation = new Node(_view.Scene, new DefaultNodeLink(m_Node));

            m_Decal = new SyraLin.Terrain.StaticDecal(
                _view.Scene,
                _system,
                new DefaultNodeLink(m_NodeRotation))
            {
                Texture = "DATA:" + _texture,
                Size = m_Size,
                Color = m_Color,
                TextureRange = m_TextureRange,
                DecalOrder = (int)_order
            };

            if (_isShadow)
            {
                // Enable only shadow rendering
                m_Decal.DisableRenderPass(0);
                m_Decal.EnableRenderPass(1);
            }
            else
            {
                // by default, decals receive no shadow, so we are setting this as std instance data
                m_Decal.DecalInstanceData = InstanceDataShadow;
            }

        }


        #region Functions
        /// <summary>
        /// Replaces the decal's instance data, including the default that Init assigns to
        /// non-shadow decals.
        /// </summary>
        public void SetInstanceData(uint[] data)
        {
            m_Decal.DecalInstanceData = data;
        }

        /// <summary>
        /// Effects are disposed first, and the update action is removed before m_Node is cleared
        /// because removal goes through m_Node; a caller-supplied node stays in the scene. A second
        /// call finds the fields null and skips them, but raises Disposed again.
        /// </summary>
        public void Dispose()
        {
            ClearEffects();

            if (m_Decal != null)
            {
                m_Decal.RemoveFromScene();
                m_Decal = null;
            }

            if (m_UpdateAction != null)
            {
                m_Node.RemoveAction(m_UpdateAction);
                m_UpdateAction = null;
            }

            if (m_Node != null)
            {
                if (m_bOwnNode == true) { m_Node.RemoveFromScene(); }
                m_Node = null;
            }

            if (m_NodeRotation != null)
            {
                m_NodeRotation.RemoveFromScene();
                m_NodeRotation = null;
            }

            if (Disposed != null)
            {
                Disposed(this);
            }
        }

        public virtual void Attach()
        {
            if (m_bIsAttached)
            {
                return;
            }
            m_Decal.ReparentNode(m_ParentLink);
            m_bIsAttached = true;
        }


        public virtual void Detach()
        {
            if (!m_bIsAttached)
            {
                return;
            }
            // Saves the parent link before removal so Attach can reparent the decal to it.
            m_ParentLink = m_Decal.ParentLink;
            m_Decal.RemoveFromScene();
            m_bIsAttached = false;
        }
        #endregion //Functions

        #region Properties
        public SyraLin.Scene.Scene Scene { get { return m_Decal.Scene; } }

        /// <summary>
        /// Opacity is the W component of the color; the setter goes through Color, so an unchanged
        /// value does nothing.
        /// </summary>
        public float Opacity
        {
            get { return m_Color.W; }
            set { Color = new Vector4(m_Color.XYZ, value); }
        }
        public string Texture
        {
            set { m_Decal.Texture = "DATA:" + value; }
        }

        public Vector4 TextureRange
        {
            set 
            {
                if (value == m_TextureRange)
                {
                    return;
                }
                m_TextureRange = value;

                m_Decal.TextureRange = m_TextureRange; 
            }
        }

        public Vector4 Color
        {
            set 
            {
                if (value == m_Color)
                {
                    return;
                }
                m_Color = value;

                m_Decal.Color = m_Color; 
            }
        }

        public Vector4 Size
        {
            get { return m_Size; }
            set
            {
                if (value == m_Size)
                {
                    return;
                }
                m_Size = value;

                m_Decal.Size = m_Size; 
            }
        }

        public float Rotation
        {
            set 
            {
                if (m_Rotation == value)
                {
                    return;
                }
                m_Rotation = value;

                // Rotates around the Y axis on the rotation node only, leaving the position node
                // untouched.
                m_NodeRotation.SetLocalCoordinates(new CoordinateSystem(Matrix.FromRotationY(m_Rotation))); 
            }
        }

        /// <summary>
        /// For a caller-supplied node, setting this overwrites that node's local coordinates with a
        /// pure translation.
        /// </summary>
        public Vector3 PositionWorld
        {
            set
            {
                if (m_PositionWorld == value)
                {
                    return;
                }

                m_PositionWorld = value;
                UpdatePosition();
            }
        }
        #endregion //Properties

        #region private functions
        private void UpdatePosition()
        {
            m_Node.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(m_PositionWorld)));
        }

        /// <summary>
        /// Only an effect added to an empty list is initialized at once; later ones of the same
        /// type wait. Adding fade A then fade B sets A's first opacity now and B's when A finishes.
        /// After ClearEffectType the list is empty again, so the next effect of that type starts
        /// immediately.
        /// </summary>
        public void AddEffect(TerrainDecalEffect _effect)
        {
            List<TerrainDecalEffect> list;
            if (!m_Effects.TryGetValue(_effect.Type, out list))
            {
                list = new List<TerrainDecalEffect>();
                m_Effects.Add(_effect.Type, list);
            }

            if (list.Count == 0)
            {
                _effect.Init(this);
            }

            list.Add(_effect);
        }

        public void ClearEffects()
        {
            foreach (List<TerrainDecalEffect> list in m_Effects.Values)
            {
                foreach (TerrainDecalEffect effect in list)
                {
                    effect.Dispose();
                }
            }
            m_Effects.Clear();
        }

        /// <summary>
        /// Keeps the emptied list in m_Effects, which AddEffect then treats as idle.
        /// </summary>
        public void ClearEffectType(ETerrainDecalEffectType _type)
        {
            List<TerrainDecalEffect> list;
            if (m_Effects.TryGetValue(_type, out list))
            {
                foreach (TerrainDecalEffect effect in list)
                {
                    effect.Dispose();
                }
                list.Clear();
            }
        }

        /// <summary>
        /// Advances each effect type independently; a finished effect either hands over to the next
        /// queued one of its type or, if it has DestroyDecal set, disposes the whole decal.
        /// </summary>
        public void Update()
        {
            foreach (List<TerrainDecalEffect> list in m_Effects.Values)
            {
                if (list.Count > 0)
                {
                    list[0].Update();

                    if (list[0].IsFinished)
                    {
                        if (!list[0].DestroyDecal)
                        {
                            list.RemoveAt(0);
                            if (list.Count > 0)
                            {
                                list[0].Init(this);
                            }
                        }
                        else
                        {
                            // Dispose clears m_Effects, which invalidates this foreach over its
                            // values, so Update has to return at once.
                            Dispose();
                            return;
                        }
                    }
                }
            }
        }
        #endregion //private functions

        internal static void VersionChangeReset()
        {
            ReleaseStaticData();
        }

        internal static void VersionChangeRestart()
        {
            InitStaticData();
        }

        internal static void VersionChangeInit()
        {
            IncrementResetCounter();
        }
    }
}
