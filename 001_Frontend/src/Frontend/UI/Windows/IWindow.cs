namespace Frontend.UI.Windows
{
    /// <summary>
    /// A interface that is implemented by all windows to be notified about
    /// global window events.
    /// </summary>
    public interface IWindow
    {
        /// <summary>
        /// True if this window is open.
        /// </summary>
        bool IsOpen { get; }

        /// <summary>
        /// Is called every frame update (between Draw and Tick).
        /// </summary>
        /// <param name="deltaTime">Seconds elapsed since last frame. Is the global frame time
        /// scaled by the window time scale factor.</param>
        void OnNextFrame(float deltaTime);

        /// <summary>
        /// Is called from the InGameUIHost once every second with a fixed time step
        /// independend from framerate.
        /// </summary>
        void OnUIUpdateTick();

        /// <summary>
        /// Is called from UIHostFrontend when the zoom factor changed.
        /// </summary>
        void OnCameraZoomFactorChanged();

        /// <summary>
        /// Is called whenever the camera has moved
        /// </summary>
        void OnCameraPositionChanged();
    }
}
