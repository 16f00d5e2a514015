/*
 * Base types for visual objects that carry a world position, a picking box used for ray selection
 * and a disposed flag. They raise events when the position changes and when the object is
 * disposed. The generic variant also holds a reference to its owning view and clears it on
 * disposal.
 */
using SyraLin.Math;

namespace Frontend.View
{
    public abstract class VisObject : IPositionWorld
    {
        public VisObject(Vector3 _positionWorld)
        {
            // The field is assigned directly, so setting the initial position raises no
            // PositionWorldChanged.
            m_PositionWorld = _positionWorld;
        }

        /// <summary>
        /// Visuals are released first, then the flag is set, then Disposed is raised, so handlers
        /// already see IsDisposed as true.
        /// </summary>
        public virtual void Dispose()
        {
            DisposeVisuals();

            IsDisposed = true;
            FireDisposedEvent();
        }

        public virtual void DisposeVisuals() { }

        public virtual void OnNextFrame(float _deltaTime) { }
        public virtual void OnUIUpdateTick() { }

        #region Events

        public event Changed PositionWorldChanged;

        protected void FireDisposedEvent()
        {
            if (Disposed != null)
            {
                Disposed(this);
            }
        }

        public event Changed<VisObject> Disposed;

        #endregion
        #region ##### MEMBERS #####

        private SyraLin.Math.Vector3 m_PositionWorld;
        private bool m_IsDisposed;
        private PickingBoxVolume m_PickingBoxVolume;

        #endregion

        #region ##### PROPERTIES #####

        public PickingBoxVolume PickingBoxVolume { get { return m_PickingBoxVolume; } set { m_PickingBoxVolume = value; } }
        public bool IsDisposed
        {
            get
            {
                return m_IsDisposed;
            }
            protected set
            {
                m_IsDisposed = value;
            }
        }
        public SyraLin.Math.Vector3 PositionWorld
        {
            get
            {
                return m_PositionWorld;
            }

            set
            {
                // An equal value returns early, so listeners are notified only when the position
                // actually changes.
                if (m_PositionWorld == value)
                {
                    return;
                }

                m_PositionWorld = value;
                if (PositionWorldChanged != null) PositionWorldChanged();
            }
        }

        #endregion
    }

    public abstract class VisObject<T> : VisObject where T : View
    {
        public VisObject(T _view, SyraLin.Math.Vector3 _positionWorld) : base(_positionWorld)
        {
            this.View = _view;
        }

        /// <summary>
        /// Repeats the base steps instead of calling base.Dispose. View is cleared before the event
        /// fires, so Disposed handlers find View null.
        /// </summary>
        public override void Dispose()
        {
            DisposeVisuals();

            this.View = null;
            IsDisposed = true;
            FireDisposedEvent();
        }

        #region ##### MEMBERS #####

        private T m_View;

        #endregion

        #region ##### PROPERTIES #####

        protected T View { get { return m_View; } set { m_View = value; } }

        #endregion
    }
}
