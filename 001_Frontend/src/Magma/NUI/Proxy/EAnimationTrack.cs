namespace Magma.NUI.Proxy
{
    /// <summary>
    /// Types of animation tracks such as control highlighted, control pressed or control normal.
    /// </summary>
    public enum EAnimationTrack
    {
        #region AnimationTrack Members

        /// <summary>
        /// No animation change
        /// </summary>
        None,

        /// <summary>
        /// Mirrors the Custom states of AnimationState by name, but the numbering differs: here
        /// Custom0Begin is 1. Convert by name, not by casting.
        /// </summary>
        Custom0Begin,
        Custom0End,
        Custom1Begin,
        Custom1End,
        Custom2Begin,
        Custom2End,
        Custom3Begin,
        Custom3End,

        #endregion
    }
}
