/*
 * Abstract base for a UI layer that keeps a list of windows and forwards camera zoom, camera
 * position, per-frame and UI-tick notifications to those that are open, but only while the layer
 * is active. Activate and Deactivate flip the active flag and call the subclass hooks only when
 * the state actually changes. The generic subclass ties a layer to a view object given at
 * construction.
 */
using System;
using System.Collections.Generic;

namespace Frontend.UI
{
    public abstract class UI
    {
        public bool IsActive { get; protected set; }

        /// <summary>
        /// AttachWindow skips windows already present, so each window appears at most once and one
        /// Remove in DetachWindow takes it out.
        /// </summary>
        protected List<Frontend.UI.Windows.IWindow> m_Windows = new List<Frontend.UI.Windows.IWindow>();

        public UI()
        {
            IsActive = false;
        }

        public void Activate()
        {
            // A second call does nothing, so ActivateInternal runs only on a change from inactive
            // to active.
            if (IsActive)
            {
                return;
            }
            IsActive = true;
            ActivateInternal();
        }

        protected virtual void ActivateInternal()
        {
        }

        public void Deactivate()
        {
            if (!IsActive)
            {
                return;
            }
            IsActive = false;
            DeactiveInternal();
        }

        protected virtual void DeactiveInternal()
        {
        }


        public void AttachWindow(Frontend.UI.Windows.IWindow _window)
        {
            if (!m_Windows.Contains(_window))
            {
                m_Windows.Add(_window);
            }
        }

        public void DetachWindow(Frontend.UI.Windows.IWindow _window)
        {
            m_Windows.Remove(_window);
        }

        public void OnCameraZoomFactorChanged()
        {
            if (!IsActive)
            {
                return;
            }
            // Walking down from the last index lets the current window detach itself during its
            // callback without the loop indexing past the list end; closed windows are skipped.
            for (int i = m_Windows.Count - 1; i >= 0; i--)
            {
                if (m_Windows[i].IsOpen)
                {
                    m_Windows[i].OnCameraZoomFactorChanged();
                }
            }
        }

        public void OnCameraPositionChanged()
        {
            if (!IsActive)
            {
                return;
            }
            for (int i = m_Windows.Count - 1; i >= 0; i--)
            {
                if (m_Windows[i].IsOpen)
                {
                    m_Windows[i].OnCameraPositionChanged();
                }
            }
        }

        public virtual void OnNextFrame(float _deltaTime)
        {
            if (!IsActive)
            {
                return;
            }
            for (int i = m_Windows.Count - 1; i >= 0; i--)
            {
                if (m_Windows[i].IsOpen)
                {
                    m_Windows[i].OnNextFrame(_deltaTime);
                }
            }
            // Subclass per-frame work runs only after every open window has had its OnNextFrame.
            OnNextFrameInternal(_deltaTime);
        }

        public virtual void OnNextFrameInternal(float _deltaTime)
        {
        }

        public virtual void OnUIUpdateTick()
        {
            if (!IsActive)
            {
                return;
            }
            for (int i = m_Windows.Count - 1; i >= 0; i--)
            {
                if (m_Windows[i].IsOpen)
                {
                    m_Windows[i].OnUIUpdateTick();
                }
            }
        }
    }

    public abstract class UI<T> : UI where T : Frontend.View.View
    {
        public T View { get; private set; }

        /// <summary>
        /// The base constructor runs first, so the layer starts inactive with no windows.
        /// </summary>
        public UI(T _view)
        {
            View = _view;
        }
    }
}
