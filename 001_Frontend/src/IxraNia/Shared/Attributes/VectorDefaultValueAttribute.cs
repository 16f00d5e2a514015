/*
 * Holds four float default components, X through W, in private fields that one of two constructors
 * fills.
 */
using System;
namespace IxraNia.Shared.Attributes
{
    public class VectorDefaultValueAttribute : Attribute
    {
        private float defaultValueX;
        private float defaultValueY;
        private float defaultValueZ;
        private float defaultValueW;

        /// <summary>
        /// Copies the single value into all four components, so 0.5 yields (0.5, 0.5, 0.5, 0.5).
        /// </summary>
        public VectorDefaultValueAttribute(float defaultValue)
        {
            this.defaultValueX = defaultValue;
            this.defaultValueY = defaultValue;
            this.defaultValueZ = defaultValue;
            this.defaultValueW = defaultValue;
        }

        /// <summary>
        /// Assigns each component from its own argument, in X, Y, Z, W order.
        /// </summary>
        public VectorDefaultValueAttribute(float x, float y, float z, float w)
        {
            this.defaultValueX = x;
            this.defaultValueY = y;
            this.defaultValueZ = z;
            this.defaultValueW = w;
        }
    }
}
