using System;

namespace SimulationShared.Combat.Math
{
  /// <summary>
  /// Integer trigonometry for the deterministic combat. Radians and degrees are both scaled by
  /// MDMathValues.ShiftMultiplier (512 by default), so PI is MDMathValues.PI and a half circle is
  /// 180 * ShiftMultiplier.
  /// </summary>
  public static class FixedPointMath
  {
    private static long Shift { get { return GameStaticData.MDMain.Instance.Globals.Math.ShiftMultiplier; } }
    private static long PI { get { return GameStaticData.MDMain.Instance.Globals.Math.PI; } }

    public static long CIRCLE { get { return 360L * Shift; } }
    public static long HALF_CIRCLE { get { return 180L * Shift; } }

    /// <summary>
    /// Signed shortest turn from _iFrom to _iTo in fixed-point degrees, in (-HALF_CIRCLE, HALF_CIRCLE].
    /// </summary>
    public static long GetAngleDelta( long _iFrom, long _iTo )
    {
      long iCircle = CIRCLE;
      long iDelta = ( _iTo - _iFrom ) % iCircle;
      if ( iDelta <= -HALF_CIRCLE )
      {
        iDelta += iCircle;
      }
      else if ( iDelta > HALF_CIRCLE )
      {
        iDelta -= iCircle;
      }
      return iDelta;
    }

    public static long RadianToDegree( long _iRadian )
    {
      return _iRadian * HALF_CIRCLE / PI;
    }

    /// <summary>
    /// Floor of the square root; negative input gives 0.
    /// </summary>
    public static long IntSqrt( long _iValue )
    {
      if ( _iValue <= 0 )
      {
        return 0;
      }
      long iRoot = ( long )System.Math.Sqrt( _iValue );
      // The double estimate can be one off for large values; correct it with integer checks.
      while ( iRoot * iRoot > _iValue )
      {
        --iRoot;
      }
      while ( ( iRoot + 1 ) * ( iRoot + 1 ) <= _iValue )
      {
        ++iRoot;
      }
      return iRoot;
    }

    /// <summary>
    /// Angle of (_iX, _iY) in fixed-point radians, in (-PI, PI]. Octant reduction plus the
    /// approximation atan(z) = PI/4 z + 0.273 z (1 - z) on [0, 1]; integer only.
    /// </summary>
    public static long IntAtan2( long _iY, long _iX )
    {
      if ( _iX == 0 && _iY == 0 )
      {
        return 0;
      }
      long iShift = Shift;
      long iPI = PI;
      long iAbsX = System.Math.Abs( _iX );
      long iAbsY = System.Math.Abs( _iY );
      long iAngle;
      if ( iAbsX >= iAbsY )
      {
        iAngle = IntAtanUnit( iAbsY * iShift / iAbsX, iShift, iPI );
      }
      else
      {
        iAngle = iPI / 2 - IntAtanUnit( iAbsX * iShift / iAbsY, iShift, iPI );
      }
      if ( _iX < 0 )
      {
        iAngle = iPI - iAngle;
      }
      return ( _iY < 0 ) ? -iAngle : iAngle;
    }

    private static long IntAtanUnit( long _iZ, long _iShift, long _iPI )
    {
      return _iZ * _iPI / ( 4 * _iShift ) + 273 * _iZ * ( _iShift - _iZ ) / ( 1000 * _iShift );
    }

    /// <summary>
    /// No static fields: every value is read from MDMain when used, so a version change has
    /// nothing to reset or rebuild.
    /// </summary>
    public static void VersionChangeReset()
    {
    }

    public static void VersionChangeRestart()
    {
    }

    public static void VersionChangeInit()
    {
    }
  }
}
