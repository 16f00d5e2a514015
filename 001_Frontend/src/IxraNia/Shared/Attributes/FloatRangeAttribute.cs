/*
 * Holds a float minimum and maximum in private fields written through setter-only properties; the
 * constructor stores both as given and never compares them.
 */
using System;

namespace IxraNia.Shared.Attributes
{
    public class FloatRangeAttribute : Attribute
    {
        private float minValue;
        private float maxValue;
        protected float Min { set => minValue = value; }
        protected float Max { set => maxValue = value; }


        public FloatRangeAttribute(float min, float max)
        {
            Min = min;
            Max = max;
        }
    }
}
