using System.Collections;

namespace Magma.NUI.Animation
{
    /// <summary>
    /// Animation that contains several tracks that can be asigned to UI elements.
    /// </summary>
    public interface IAnimation
    {
        /// <summary>
        /// Animation tracks such as control is highlighted or pressed.
        /// </summary>
        IList Tracks { get; }

        /// <summary>
        /// Gets current animation track.
        /// </summary>
        ITrack CurrentTrack { get; }


        /// <summary>
        /// Plays the track going from fromState to toState.
        /// </summary>
        void PlayTrack(AnimationState fromState, AnimationState toState);

        /// <summary>
        /// Position in milliseconds within the current track.
        /// </summary>
        void Seek(int milliseconds);
    }
}
