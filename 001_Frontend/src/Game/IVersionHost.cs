using Android.Views;

namespace Game
{
    /// <summary>
    /// Facade to hide the implementaion of the game's host view.
    /// </summary>
    public interface IVersionHost
    {
        /// <summary>
        /// Android view group that holds the game's content.
        /// </summary>
        ViewGroup RootGroup { get; }
        /// <summary>
        /// Updates the loading progress shown while the game starts.
        /// </summary>
        void SetProgress(float value);
        /// <summary>
        /// fadeoutTime defaults to 0.
        /// </summary>
        void SplashFadeOut( int fadeoutTime = 0);
        void ShowSplash ();
        /// <summary>
        /// Restarts the host for the given version and reports whether the restart was started.
        /// </summary>
        bool Restart(int version);
    }
}
