using System;

namespace Frontend.ExtensionMethods
{
    /// <summary>
    /// Range helpers on System.Random for the view effects (flocks, jets, decoration picks).
    /// </summary>
    public static class RandomExtensions
    {
        /// <summary>
        /// An int in [_iMin, _iMax), like Random.Next, so a list count can be passed as the bound.
        /// </summary>
        public static int NextInRange(this Random _rnd, int _iMin, int _iMax)
        {
            return _rnd.Next(_iMin, _iMax);
        }

        /// <summary>
        /// A float in [_fMin, _fMax).
        /// </summary>
        public static float NextInRange(this Random _rnd, float _fMin, float _fMax)
        {
            return _fMin + (float)_rnd.NextDouble() * (_fMax - _fMin);
        }
    }
}
