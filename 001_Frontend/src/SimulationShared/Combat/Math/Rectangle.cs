/*
 * Models an integer rectangle anchored at its top-left Position, with Bottom and Right derived
 * from Height and Width. It tests overlap with rectangles, points and circles, and measures the
 * squared distance to a point.
 */
using System;
using System.Linq;

namespace SimulationShared.Combat.Math
{
	public class Rectangle
	{
		private FixedPointVector2 m_Position;
		public FixedPointVector2 Position { get { return m_Position; } set { m_Position = value; } }

		public Int32 X { get { return m_Position.X; } }
		public Int32 Y { get { return m_Position.Y; } }

		private FixedPointVector2 m_Size;

		public Int32 Width { get { return m_Size.X; } }
		public Int32 Height { get { return m_Size.Y; } }

		public Int32 Top { get { return Y; } }
		public Int32 Left { get { return X; } }
		public Int32 Bottom { get { return Top + Height; } }
		public Int32 Right { get { return Left + Width; } }

		public static long GetDistanceSquared( Rectangle _r, FixedPointVector2 _p )
		{
			// Subtracts the half extents from the point's offset to the centre and clamps at 0;
			// e.g. rectangle (0,0,10,10) and point (15,5) give dx 5 and dy 0, so 25.
			long iDx = System.Math.Max( 0, System.Math.Abs( _r.X + _r.Width / 2 - _p.X ) - _r.Width / 2 );
			long iDy = System.Math.Max( 0, System.Math.Abs( _r.Y + _r.Height / 2 - _p.Y ) - _r.Height / 2 );

			return ( iDx * iDx + iDy * iDy );
		}

		public Rectangle( int _iX, int _iY, int _iWidth, int _iHeight )
		{
			m_Position = new FixedPointVector2( _iX, _iY );
			m_Size = new FixedPointVector2( _iWidth, _iHeight );
		}

		public Rectangle( FixedPointVector2 _position, int _iWidth, int _iHeight )
		{
			// The caller's vector instance is kept, not copied, so changing its X or Y moves this
			// rectangle.
			m_Position = _position;
			m_Size = new FixedPointVector2( _iWidth, _iHeight );
		}

		public bool Intersects( Rectangle _rect )
		{
			return Intersects( _rect.Left, _rect.Top, _rect.Right, _rect.Bottom );
		}

		public bool Intersects( Int32 _iLeft, Int32 _iTop, Int32 _iRight, Int32 _iBottom )
		{
			// The strict comparisons mean rectangles that only share an edge, such as (0,0,10,10)
			// and (10,0,5,5), do not intersect.
			return ( ( Right > _iLeft ) && ( Left < _iRight ) && ( Top < _iBottom ) && ( Bottom > _iTop ) );
		}

		public bool Intersects( FixedPointVector2 _point )
		{
			return Intersects( _point.X, _point.Y );
		}

		public bool Intersects( Int32 _iX, Int32 _iY )
		{
			// Points on the border count as outside; e.g. (0,5) against (0,0,10,10) fails Left <
			// 0.
			return ( ( Right > _iX ) && ( Left < _iX ) && ( Top < _iY ) && ( Bottom > _iY ) );
		}

		public bool Intersects( Circle _circle )
		{
			if ( Intersects( _circle.Center ) )
			{
				return true;
			}
			if ( _circle.Intersects( Left, Top ) || _circle.Intersects( Left, Bottom ) || _circle.Intersects( Right, Bottom ) || _circle.Intersects( Right, Top ) )
			{
				return true;
			}
			// Catches a circle that crosses one side without holding a corner, and without the
			// rectangle holding its centre: the centre lies within that side's span and closer
			// than Radius to its edge.
			if ( ( _circle.Center.X > Left && _circle.Center.X < Right && ( System.Math.Abs( Top - _circle.Center.Y ) < _circle.Radius || System.Math.Abs( Bottom - _circle.Center.Y ) < _circle.Radius ) )
				|| ( _circle.Center.Y > Top && _circle.Center.Y < Bottom && ( System.Math.Abs( Left - _circle.Center.X ) < _circle.Radius || System.Math.Abs( Right - _circle.Center.X ) < _circle.Radius ) ) )
			{
				return true;
			}

			return false;
		}
	}
}
