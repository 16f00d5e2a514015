using System;

namespace SyraLin.Math.Attributes
{
    /// <summary>
    /// Attribute to mark Fields in math objects that can are allowed to be animated.
    /// </summary>
    public class CanAnimateAttribute : Attribute
    {

        /// <summary>
        /// Marker only; no arguments or stored data.
        /// </summary>
        public CanAnimateAttribute()
        {

        }


    }


    /// <summary>
    /// Attribute to mark math objects than can be interpolated between two versions of themselfs.
    /// </summary>
    public class CanInterpolateAttribute : Attribute
    {

        /// <summary>
        /// Marker only; no arguments or stored data.
        /// </summary>
        public CanInterpolateAttribute()
        {

        }
    }
}
