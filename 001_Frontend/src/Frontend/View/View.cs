/*
 * Abstract base for screen views. Each view holds a draw scene, a camera, a sound scene, a shadow
 * camera and a list of running view effects, and it converts between screen, world and grid
 * coordinates through the camera and the current viewport size. Activate stores the parameter and
 * marks the view active, Deactivate clears that flag, and OnNextFrame advances and prunes the
 * effects every frame. All grid conversions scale by GridResolution, so changing it shifts every
 * mapping at once. The static PreloadAssets routes preload entries to the resource manager with
 * shared callbacks that ClearHandlers and VersionChangeReset drop.
 */
using System.Collections.Generic;

using SyraLin.Draw;
using SyraLin.Input;
using SyraLin.Math;

using SyraLin.Display;


using Frontend.ExtensionMethods;

namespace Frontend.View
{
    /// <summary>
    /// Empty base for the argument that Activate takes and Parameter returns.
    /// </summary>
    public abstract class ViewParameter
    {
    }

    public abstract class View
    {
        /// <summary>
        /// Set by Activate and kept after Deactivate; subclasses can replace it through Parameter.
        /// </summary>
        private ViewParameter m_ViewParameter = null;

        private bool m_IsActive = false;

        private SyraLin.Draw.Scene m_Scene = null;
        private SyraLin.Camera.BaseCamera m_Camera;
        private SyraLin.Sound.Scene m_SoundScene;

        private List<IViewEffect> m_ViewEffects = new List<IViewEffect>();

        /// <summary>
        /// Default world size of one grid cell on each axis. Every grid conversion below divides or
        /// multiplies by this value.
        /// </summary>
        private Vector3 m_GrdiResolution = new Vector3(10, 10, 10);
        protected Frontend.View.Camera.ShadowCamera m_ShadowCam = new Frontend.View.Camera.ShadowCamera();

        /// <summary>
        /// These delegates are created on first use in PreloadAssets and reused for later loads
        /// until ClearHandlers resets them to null.
        /// </summary>
        private static SyraLin.Draw.ResourceManager.TextureLoaded sLoadTextureCallback;
        private static SyraLin.Draw.ResourceManager.MeshLoaded sLoadMeshCallback;
        private static SyraLin.Draw.ResourceManager.EffectLoaded sLoadEffectCallback;
        private static SyraLin.Draw.ResourceManager.AnimationLoaded sLoadAnimationCallback;
        private static SyraLin.Draw.ResourceManager.EffectSetLoaded sLoadEffectsetCallback;
        private static SyraLin.Draw.ResourceManager.CameraLoaded sLoadCameraCallback;

        #region instance members

        public abstract event Changed ViewLoaded;

        /// <summary>
        /// Each entry's path gets the "DATA:" prefix and is routed by LoadType to the matching
        /// resource manager call; entries of any other type are skipped. Only textures, meshes and
        /// effects pass resSet along, and all the callbacks ignore the loaded result.
        /// </summary>
        internal static void PreloadAssets(
            SyraLin.Draw.ResourceManager resMgr,
            SyraLin.Draw.ResourceSet resSet,
            GameStaticData.MDPreload[] files)
        {
            for (int i = 0; i < files.Length; ++i)
            {
                switch (files[i].LoadType)
                {
                    case GameStaticData.EPreloadType.Texture:
                        resMgr.LoadTexture("DATA:" + files[i].Path,
                            sLoadTextureCallback ?? (sLoadTextureCallback = LoadTexture),
                            null,
                            resSet);
                        break;

                    case GameStaticData.EPreloadType.Mesh:
                        resMgr.LoadMesh("DATA:" + files[i].Path,
                                         sLoadMeshCallback ?? (sLoadMeshCallback = LoadMesh),
                                         null,
                                         resSet);
                        break;

                    case GameStaticData.EPreloadType.Effect:
                        resMgr.LoadEffect("DATA:" + files[i].Path,
                                           sLoadEffectCallback ?? (sLoadEffectCallback = LoadEffect),
                                           null,
                                           resSet);
                        break;

                    case GameStaticData.EPreloadType.Skeleton:
                        resMgr.LoadAnimation("DATA:" + files[i].Path,
                                              sLoadAnimationCallback ?? (sLoadAnimationCallback = LoadAnimation));
                        break;

                    case GameStaticData.EPreloadType.Effectset:
                         resMgr.LoadEffectSet("DATA:" + files[i].Path,
                                               sLoadEffectsetCallback ?? (sLoadEffectsetCallback = LoadEffectset));
                       break;

                     case GameStaticData.EPreloadType.Camera:
                        resMgr.LoadCamera( "DATA:" + files[i].Path,
                                           sLoadCameraCallback ?? (sLoadCameraCallback = LoadCamera) );
                    break;
                }
            }
        }

        /// <summary>
        /// Subclasses overriding this should call base so that Parameter and IsActive stay set.
        /// </summary>
        public virtual void Activate(ViewParameter _parameter)
        {
            m_ViewParameter = _parameter;
            m_IsActive = true;
        }

        public virtual void Deactivate()
        {
            m_IsActive = false;
        }

        public virtual void BecomeVisible()
        { }

        public virtual void OnLowMemory()
        { }

        public virtual void OnNextFrame( float _deltaTime )
        {
            // clean up terminated effects
            for( int i = m_ViewEffects.Count - 1; i >= 0; --i )
            {
                // The loop runs backwards so that RemoveAt doesn't shift entries not yet visited.
                // A disposed effect is dropped without a final tick. Overrides that skip base stop
                // every effect from advancing.
                if( m_ViewEffects[ i ].IsDisposed )
                {
                    m_ViewEffects.RemoveAt( i );
                } else
                {
                    m_ViewEffects[ i ].OnNextFrame( _deltaTime );
                }
            }
        }

        public virtual void OnUIUpdateTick()
        {
        }

        public virtual void OnViewportChanged(float _newWidth, float _newHeight)
        {
        }

        public virtual void DispatchInputEvent(SyraLin.Input.Event e)
        {
        }

        public virtual void Pause()
        {
        }

        public virtual void Resume()
        {
        }

        /// <summary>
        /// Example with energy saving on: lastAction 50 gives 1, 5000 gives 2 and 20000 gives 60.
        /// With it off, 4999 gives 1 and 5000 gives 2.
        /// </summary>
        public virtual int GetFrameTargetInterval(bool allowEnergySave, int lastAction)
        {
            if(allowEnergySave)
            {
                if(lastAction < 100)
                    return 1;
                if(lastAction < 10000)
                    return 2;
                    
                return 60;
            }

            if(lastAction < 5000)
                return 1;
                
            return 2;
        }

        /// <summary>
        /// Lighting is off unless a subclass overrides this.
        /// </summary>
        public virtual bool GetLightOn()
        {
            return false;
        }
        #endregion

        #region view effects

        public void AddViewEffect(IViewEffect _effect, float _delay=0f)
        {
            // A positive delay wraps the effect, and the wrapper is what gets stored and started.
            if( _delay > 0f )
            {
                _effect = new ViewEffectDelayed<View>( this, _effect, _delay );
            }
            // An effect already in the list is neither added again nor restarted.
            if (!m_ViewEffects .Contains(_effect))
            {
                m_ViewEffects .Add(_effect);
                _effect.Start();
            }
        }

        public void ClearViewEffects()
        {
            // Disposing runs over a copy, so an effect that alters m_ViewEffects while disposing
            // can't disturb the enumeration. The list is then cleared in full.
            List<IViewEffect> viewEffects = new List<IViewEffect>(m_ViewEffects);

            foreach (IViewEffect effect in viewEffects)
                effect.Dispose();

            m_ViewEffects .Clear();
        }
        #endregion
        #region properties

        public virtual RenderMode RenderMode
        {
            get
            {
                // Forward rendering unless a subclass overrides this.
                return Frontend.RenderMode.Forward;
            }
        }

        /// <summary>
        /// Checks if a position (XZ) is within the visible viewport. This ignores y-axis position (height).
        /// </summary>
        /// <param name="_position">Position to check</param>
        public bool IsPositionVisible(Vector3 _position)
        {
            Vector2 screenPos = ConvertWorldToScreen(_position);

            // The bounds test treats screen coordinates as centred on the viewport. For an 800 by
            // 600 viewport, X must lie in -400..400 and Y in -300..300.
            float halfWidth = (Application.Instance.ViewportWidth / 2);
            float halfHeight = (Application.Instance.ViewportHeight / 2);

            return (screenPos.X >= -halfWidth &&
                    screenPos.X <= halfWidth &&
                    screenPos.Y >= -halfHeight &&
                    screenPos.Y <= halfHeight);
        }

        /// <summary>
        /// Checks if a position (XZ) is within the visible viewport. This ignores y-axis position (height).
        /// </summary>
        /// <param name="_gridPosition">Grid position to check</param>
        public bool IsGridPositionVisible(IntVector2 _gridPosition)
        {
            // Tests the cell's scaled corner position, not the centre that GetGridFieldCenter
            // returns.
            return IsPositionVisible(_gridPosition.ToVector3X0Y() * GridResolution);
        }
        public Vector3 GetWorldPositionFromRay(Ray _ray, float _iDistance = 0.0f)
        {
            return Camera.GetWorldPositionFromRay(_ray, _iDistance);
        }
        public Ray GetScreenToWorldRay(Vector2 _position, bool _bRaw = false)
        {
            return Camera.GetScreenToWorldRay(_position, Application.Instance.ViewportWidth, Application.Instance.ViewportHeight, _bRaw);
        }
        public Ray GetScreenToWorldRay(float _x, float _y, bool _bRaw = false)
        {
            return Camera.GetScreenToWorldRay(_x, _y, Application.Instance.ViewportWidth, Application.Instance.ViewportHeight, _bRaw);
        }
        public Ray GetScreenToWorldRayPerpendicular(Vector2 _position, bool _bRaw = false)
        {
            return GetScreenToWorldRayPerpendicular(_position.X, _position.Y, _bRaw);
        }
        public Ray GetScreenToWorldRayPerpendicular(float _x, float _y, bool _bRaw = false)
        {
            return Camera.GetScreenToWorldRayPerpendicular(_x, _y, Application.Instance.ViewportWidth, Application.Instance.ViewportHeight, _bRaw);
        }
        public Vector2 ConvertWorldToScreen(Vector3 _vector, bool _bRaw = false)
        {
            return Camera.GetScreenPositionFromWorldPosition(_vector, Application.Instance.ViewportWidth, Application.Instance.ViewportHeight, _bRaw);
        }
        public Vector3 ConvertToRoundedGridPosition(Vector3 _worldPosition)
        {
            // The int casts truncate toward zero. With resolution 10, X 25 gives 2 and X -5 gives
            // 0.
            return new Vector3((int)(_worldPosition.X / GridResolution.X), (int)(_worldPosition.Y / GridResolution.Y), (int)(_worldPosition.Z / GridResolution.Z));
        }

        public IntVector2 ConvertToGridPosition(Vector3 _worldPosition)
        {
            // World Z becomes grid Y and height is dropped. For example, (25, 3, 37) at resolution
            // 10 gives (2, 3).
            return new IntVector2((int)(_worldPosition.X / GridResolution.X), (int)(_worldPosition.Z / GridResolution.Z));
        }

        public virtual Vector3 GetGridFieldCenter(IntVector2 _gridPosition)
        {
            // Example: grid (2, 3) at resolution 10 gives (20, 0, 30) plus half a cell, which is
            // (25, 0, 35).
            return new Vector3(_gridPosition.X, 0, _gridPosition.Y) * GridResolution + GridResolutionHalf2D;
        }

        public virtual void CenterViewOnGridPosition(int _iX, int _iY)
        {
            if (Camera != null)
            {
                // Finds where the ray through the viewport centre meets the world, then moves the
                // camera by the offset to the target's scaled grid corner, so that point ends up
                // at the screen centre. Nothing happens without a camera.
                Vector3 centerOfScreen = GetWorldPositionFromRay(GetScreenToWorldRay(Application.Instance.ViewportWidth / 2.0f, Application.Instance.ViewportHeight / 2.0f));
                Vector3 difference = Vector3.Subtract(new Vector3(_iX, 0, _iY) * GridResolution, centerOfScreen);
                Camera.Position += difference;
            }
        }

        public virtual void CenterViewOnWorldPosition(Vector3 _worldPosition)
        {
            if (Camera != null)
            {
                // Same centre-ray shift as CenterViewOnGridPosition, with a world position as the
                // target.
                Vector3 centerOfScreen = GetWorldPositionFromRay(GetScreenToWorldRay(Application.Instance.ViewportWidth / 2.0f, Application.Instance.ViewportHeight / 2.0f));
                Vector3 difference = Vector3.Subtract(_worldPosition, centerOfScreen);
                Camera.Position += difference;
            }
        }

        public virtual void FocusGridPosition(IntVector2 _targetGridPosition, bool _bSelectEntityOnGridPosition = true)
        {
        }

        public bool IsActive
        {
            get { return m_IsActive; }
        }

        public SyraLin.Draw.Scene Scene
        {
            get { return m_Scene; }
            protected set { m_Scene = value; }
        }

        public SyraLin.Camera.BaseCamera Camera
        {
            get { return m_Camera; }
            protected set { m_Camera = value; }
        }

        /// <summary>
        /// Exposes the shadow camera created with the view through the ICamera interface.
        /// </summary>
        public  SyraLin.Camera.ICamera ShadowCamera
        {
            get { return m_ShadowCam; }
        }

        public virtual SyraLin.Draw.ResourceSet ResourceSet
        {
            // Null unless a subclass supplies its own resource set.
            get { return null;  }
        }

        public SyraLin.Sound.Scene SoundScene
        {
            get { return m_SoundScene; }
            protected set { m_SoundScene = value; }
        }

        /// <summary>
        /// Grid size of in game entities in the three dimensions
        /// </summary>
        public Vector3 GridResolution
        {
            get { return m_GrdiResolution; }
            set { m_GrdiResolution = value; }
        }

        /// <summary>
        /// Grid size of in game entities
        /// </summary>
        public Vector3 GridResolution2D
        {
            // Cell size with height zeroed, for offsets in the XZ plane.
            get { return new Vector3(GridResolution.X, 0, GridResolution.Z); }
        }

        /// <summary>
        /// Half the grid size of in game entities.
        /// </summary>
        public Vector3 GridResolutionHalf2D
        {
            get { return new Vector3(GridResolution.X / 2, 0, GridResolution.Z / 2); }
        }

        /// <summary>
        /// True here; subclasses can override it to keep the view from closing.
        /// </summary>
        public virtual bool CanClose
        {
            get
            {
                return true;
            }
        }

        public ViewParameter Parameter
        {
            get { return m_ViewParameter; }
            protected set { m_ViewParameter = value; }
        }

        #endregion


        private static void LoadTexture(SyraLin.Display.ITexture tex, object ctx) { }

        private static void LoadMesh(SyraLin.Draw.IMesh mesh, object ctx) { }

        private static void LoadEffect(SyraLin.Draw.FX.Effect effect, object ctx) { }

        private static void LoadAnimation(SyraLin.Skeletalanimation.AnimationData effect, object ctx) { }

        private static void LoadEffectset(SyraLin.Draw.FX.EffectSetData effect, object ctx) { }
        private static void LoadCamera( byte[] effect, object ctx ) { }

        public static void ClearHandlers()
        {
            // After this, the next PreloadAssets call creates fresh delegates.
            sLoadCameraCallback = null;
            sLoadEffectsetCallback = null;
            sLoadAnimationCallback = null;
            sLoadEffectCallback = null;
            sLoadMeshCallback = null;
            sLoadTextureCallback = null;
        }

        internal static void VersionChangeReset()
        {
            // A version change only drops the cached load callbacks.
            ClearHandlers();
        }
    }
}
