/*
 * Holds one float step value, written once by the constructor through a private setter-only
 * property.
 */
using System;

namespace IxraNia.Shared.Attributes
{
    public class StepHintAttribute : Attribute
    {
        private float stepValue;
        private float Step { set => stepValue = value; }

        public StepHintAttribute(float step)
        {
            Step = step;
        }
    }
}
