/*
 * Holds an integer minimum and maximum in private fields written through setter-only properties;
 * the constructor stores both as given and never compares them.
 */
using System;

namespace IxraNia.Shared.Attributes
{
    public class IntegerRangeAttribute : Attribute
    {
        private int minValue;
        private int maxValue;
        protected int Min { set => minValue = value; }
        protected int Max { set => maxValue = value; }


        public IntegerRangeAttribute(int min, int max)
        {
            Min = min;
            Max = max;
        }
    }
}
