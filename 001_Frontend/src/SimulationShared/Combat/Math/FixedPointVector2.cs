/*
 * Holds an integer 2D vector for the combat math. Coordinates are ints, the distance, dot and
 * cross helpers work in long, and the operators build new instances rather than changing their
 * operands. Equality compares coordinates across ==, != and both Equals methods. The shared Zero
 * lives in a static field that ClearStatics empties, while InitStatics and each VersionChange
 * method rebuild it.
 */
using System;
using System.Runtime.CompilerServices;

namespace SimulationShared.Combat.Math
{
  public class FixedPointVector2
  {
    /// <summary>
    /// Every read of Zero returns this same instance, so a write through its X or Y setter is seen
    /// by every later reader.
    /// </summary>
    private static FixedPointVector2 s_Zero = new FixedPointVector2( 0, 0 );
    public static FixedPointVector2 Zero { get { return s_Zero; } }

    private int m_iX;
    public int X { get { return m_iX; } set { m_iX = value; } }

    private int m_iY;
    public int Y { get { return m_iY; } set { m_iY = value; } }

    public FixedPointVector2( int _iX, int _iY )
    {
      m_iX = _iX;
      m_iY = _iY;
    }

    public FixedPointVector2( FixedPointVector2 _fixedV )
    {
      m_iX = _fixedV.X;
      m_iY = _fixedV.Y;
    }

    public static long GetDistanceSquared( int _iX1, int _iY1, int _iX2, int _iY2 )
    {
      long iXDiff = _iX1 - _iX2;
      long iYDiff = _iY1 - _iY2;
      return ( iXDiff * iXDiff ) + ( iYDiff * iYDiff );
    }

    public static long GetDistance( FixedPointVector2 _v1, FixedPointVector2 _v2 )
    {
      return GetDistance( _v1.X, _v1.Y, _v2.X, _v2.Y );
    }

    /// <summary>
    /// Takes FixedPointMath.IntSqrt of the squared distance, so (0,0) to (3,4) gives 9 + 16 = 25
    /// and then 5.
    /// </summary>
    public static long GetDistance( int _iX1, int _iY1, int _iX2, int _iY2 )
    {
      return FixedPointMath.IntSqrt( GetDistanceSquared( _iX1, _iY1, _iX2, _iY2 ) );
    }

    public static long GetDistanceSquared( FixedPointVector2 _v1, FixedPointVector2 _v2 )
    {
      return GetDistanceSquared( _v1.X, _v1.Y, _v2.X, _v2.Y );
    }

    public static long Dot( FixedPointVector2 _a, FixedPointVector2 _b )
    {
      // The products are formed in long, not int; e.g. (2,3)·(4,5) = 8 + 15 = 23.
      return ( long )_a.X * ( long )_b.X + ( long )_a.Y * ( long )_b.Y;
    }

    public static long Cross( FixedPointVector2 _a, FixedPointVector2 _b )
    {
      // E.g. (1,0)×(0,1) = 1, and swapping the arguments gives −1.
      return ( long )_a.X * ( long )_b.Y - ( long )_a.Y * ( long )_b.X;
    }

    public static long Angle( FixedPointVector2 _a, FixedPointVector2 _b )
    {
      // Cross and dot of _b then _a scale as the sine and cosine of the angle between them, so the
      // sign follows the turn from _b to _a, and swapping the arguments flips it.
      return FixedPointMath.IntAtan2( Cross( _b, _a ), Dot( _b, _a ) );
    }

    public override string ToString()
    {
      return string.Format( "X: {0} / Y: {1}", m_iX, m_iY );
    }

    public override int GetHashCode()
    {
      // Equal vectors hash alike, but swapped coordinates collide: (1,2) and (2,1) both hash to 3.
      return m_iX ^ m_iY;
    }

    public override bool Equals( Object obj )
    {
      if ( obj == null )
      {
        return false;
      }
      FixedPointVector2 fixedP = obj as FixedPointVector2;
      if ( ( object )fixedP == null )
      {
        return false;
      }
      return ( fixedP.m_iX == m_iX ) && ( fixedP.m_iY == m_iY );
    }

    public bool Equals( FixedPointVector2 _other )
    {
      if ( ( object )_other == null )
      {
        return false;
      }
      return ( _other.m_iX == m_iX ) && ( _other.m_iY == m_iY );
    }

    public bool IsZero()
    {
      return ( ( m_iX == 0 ) && ( m_iY == 0 ) );
    }

    public static bool operator ==( FixedPointVector2 _a, FixedPointVector2 _b )
    {
      if ( System.Object.ReferenceEquals( _a, _b ) )
      {
        return true;
      }
      // Casting to object keeps these null checks from calling this operator again, which would
      // recurse; the ReferenceEquals test above already returns true when both are null.
      if ( ( ( object )_a == null ) || ( object )_b == null )
      {
        return false;
      }
      return ( _a.m_iX == _b.m_iX ) && ( _a.m_iY == _b.m_iY );
    }

    public static bool operator !=( FixedPointVector2 _a, FixedPointVector2 _b )
    {
      return !( _a == _b );
    }

    /// <summary>
    /// The +, - and * operators each return a fresh vector and leave their operands unchanged.
    /// </summary>
    public static FixedPointVector2 operator +( FixedPointVector2 _a, FixedPointVector2 _b )
    {
      return new FixedPointVector2( ( _a.X + _b.X ), ( _a.Y + _b.Y ) );
    }

    public static FixedPointVector2 operator -( FixedPointVector2 _a, FixedPointVector2 _b )
    {
      return new FixedPointVector2( ( _a.X - _b.X ), ( _a.Y - _b.Y ) );
    }

    public static FixedPointVector2 operator *( FixedPointVector2 _a, int _s )
    {
      return new FixedPointVector2( _a.X * _s, _a.Y * _s );
    }

    public static void ClearStatics()
    {
      // After this, Zero returns null until InitStatics runs.
      s_Zero = null;
    }

    public static void InitStatics()
    {
      s_Zero = new FixedPointVector2( 0, 0 );
    }

    [MethodImpl( MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization )]
    public static void CountReset()
    {
      Frontend.VersionManager.ResetCounter++;
    }

    /// <summary>
    /// Called by Frontend.VersionManager on a build switch: Zero is built again as the static
    /// initializer builds it.
    /// </summary>
    public static void VersionChangeReset()
    {
      InitStatics();
      CountReset();
    }

    public static void VersionChangeRestart()
    {
      InitStatics();
    }

    public static void VersionChangeInit()
    {
      InitStatics();
    }
  }
}
