using System;
using System.Collections.Generic;

namespace SyraLin.Math.Paths
{
	/// <summary>
	/// Point lists for the path classes. Directions are unit vectors; Y is up.
	/// </summary>
	public static class PathGenerator
	{
		private const int CurvePoints = 5;

		/// <summary>
		/// From _start along _direction for _length, bowing towards _sideway by up to
		/// _arc * _length at the middle (a parabola).
		/// </summary>
		public static List<Vector3> CreateCurve(Vector3 _start, Vector3 _direction, Vector3 _sideway, float _length, float _arc)
		{
			List<Vector3> points = new List<Vector3>(CurvePoints);
			for (int i = 0; i < CurvePoints; ++i)
			{
				float t = (float)i / (CurvePoints - 1);
				points.Add(_start + _direction * (_length * t) + _sideway * (_arc * _length * 4 * t * (1 - t)));
			}
			return points;
		}

		/// <summary>
		/// _turns horizontal circles of _radius, beginning at _start heading along _direction and
		/// turning right, climbing _height in all; _pointsPerTurn points per circle.
		/// </summary>
		public static List<Vector3> CreateSpiralPoints(Vector3 _start, Vector3 _direction, float _radius, float _height, int _pointsPerTurn, int _turns)
		{
			Vector3 side = Vector3.Cross(Vector3.UnitY, _direction).Normalized;
			Vector3 center = _start + side * _radius;
			int count = _pointsPerTurn * _turns;
			List<Vector3> points = new List<Vector3>(count + 1);
			for (int i = 0; i <= count; ++i)
			{
				float angle = MathTools.TWO_PI * i / _pointsPerTurn;
				points.Add(center + (side * -(float)System.Math.Cos(angle) + _direction * (float)System.Math.Sin(angle)) * _radius
					+ Vector3.UnitY * (_height * i / count));
			}
			return points;
		}

		/// <summary>
		/// One vertical loop of _radius, beginning at _start heading along _direction and
		/// pulling up, with _count points; it ends at _start and leaves along _direction.
		/// </summary>
		public static List<Vector3> CreateLoopingPoints(Vector3 _start, Vector3 _direction, float _radius, int _count)
		{
			Vector3 center = _start + Vector3.UnitY * _radius;
			List<Vector3> points = new List<Vector3>(_count + 2);
			for (int i = 0; i <= _count; ++i)
			{
				float angle = MathTools.TWO_PI * i / _count;
				points.Add(center + (Vector3.UnitY * -(float)System.Math.Cos(angle) + _direction * (float)System.Math.Sin(angle)) * _radius);
			}
			points.Add(_start + _direction * _radius);
			return points;
		}
	}
}
