namespace Magma.NUI.Animation
{
    /// <summary>
    /// Track types can be track groups or the final ones that define animation.
    /// Animation track is than separated to two parts - begin and end.
    /// </summary>
    public enum TrackType
    {
        /// <summary>
        /// Type not defined.
        /// </summary>
        Undefined,

        // Animation track types

        /// <summary>
        /// Animation track type that stores boolean values. Begin is switch off, end switch on.
        /// </summary>
        Boolean,

        /// <summary>
        /// Animation track type that stores integer values.
        /// </summary>
        Integer,

        /// <summary>
        /// Animation track type that stores floating point values.
        /// </summary>
        Float,

        /// <summary>
        /// Animation track type that stores 2 dimensional vector <see cref="MagmaEngine.Math.Vector2" />.
        /// </summary>
        Vector2,

        /// <summary>
        /// Animation track type that stores 3 dimensional vector <see cref="MagmaEngine.Math.Vector3" />.
        /// </summary>
        Vector3,

        /// <summary>
        /// Animation track type that stores 3 dimensional vector <see cref="MagmaEngine.Math.Vector4" />.
        /// </summary>
        Vector4
    }
}
