namespace Magma.NUI.Animation
{
    /// <summary>
    /// Track defining states of animation changes.
    /// </summary>
    public interface ITrack
    {
        /// <summary>
        /// Gets current state of track either begin or end state (e.g. ControlPressed or ControlNormal).
        /// </summary>
        AnimationState State { get; }

        /// <summary>
        /// Gets last animation state such as if track change from ControlPressed to ControlNormal it is ControlPressed.
        /// </summary>
        AnimationState NextState { get; }

        /// <summary>
        /// Retrieves time [ms] of animation last keyframe.
        /// </summary>
        int GetLastAnimationKeyFrame();

    }
}
