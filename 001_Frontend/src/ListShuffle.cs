using System;
using System.Collections.Generic;
using System.Linq;
using SimulationShared.Combat.Math;

/// <summary>
/// Extension for list to shuffle <see cref="IList{T}"/>.
/// code from http://stackoverflow.com/questions/273313/randomize-a-listt-in-c-sharp
/// </summary>
public static class ListShuffle
{
    /// <summary>
    /// Shuffles the given List
    /// </summary>
    /// <typeparam name="T">Type of List</typeparam>
    /// <param name="_list">The list</param>
    public static void IntRandomShuffle<T>(this IList<T> _list, IntRandom _rng)
    {
        // In-place Fisher–Yates shuffle driven by IntRandom, so the same generator state gives the
        // same order. Lists of zero or one element are untouched.
        int n    = _list.Count;
        
        while (n > 1)
        {
            n--;
            // k is drawn from 0..n inclusive, letting an element stay in place, which keeps all
            // orders equally likely.
            int k   = _rng.Next(n + 1);
            T temp  = _list[k];

            _list[k]    = _list[n];
            _list[n]    = temp;
        }
    }
}
