namespace SyraLin.Base
{
    /// <summary>
    /// Defines and interface for a time component within the engine, such as the physical view timer
    /// </summary>
    public interface ITimer
    {
        /// <summary>
        /// Gets the current time in ms.
        /// This has to updated every frame.
        /// <see cref="Step"/>
        /// </summary>
        float Time { get; }
        /// <summary>
        /// Gets the current delta in ms.
        /// Delta is the elapsed time between two frames.
        /// This has to updated every frame.
        /// <see cref="Step"/>
        /// </summary>
        float Delta { get; }
        /// <summary>
        /// Returns the current time in ms.
        /// </summary>
        /// <returns>The current time in ms</returns>
        float GetTime();
        /// <summary>
        /// Do a time step by updating time and delta.
        /// </summary>
        void Step();
    }
}
