/*
 * Generates repeatable pseudo-random numbers; each call advances Seed.
 */
using System;

namespace SimulationShared.Combat.Math
{
  public class IntRandom
  {
    public UInt64 Seed { get; set; }

    public IntRandom( UInt64 _iSeed )
    {
      this.Seed = _iSeed;
    }

    public UInt64 Next()
    {
      // Simplified XorShift by Marsaglia
      Seed ^= Seed >> 12;
      Seed ^= Seed << 25;
      Seed ^= Seed >> 27;
      return Seed * 2685821657736338717ul;
    }

    public int Next( int _iUpperLimit )
    {
      if ( _iUpperLimit == 0 )
      {
        return 0;
      }
      // Clearing the sign bit turns a negative limit positive; e.g. a limit of 6 yields 0 to 5.
      return ( int )( Next() % ( UInt32 )( _iUpperLimit & int.MaxValue ) );
    }
  }
}
