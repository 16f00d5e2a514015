using System;
using System.Collections.Generic;

namespace SyraLin.Math.Paths
{
	/// <summary>
	/// One Bezier curve with all points as control points: it starts at the first and ends at
	/// the last point. Walked by length along a fine polyline of it.
	/// </summary>
	public class PathBezier : PathLinear
	{
		private const int Samples = 64;

		public PathBezier(List<Vector3> _points) : base(Sample(_points))
		{
		}

		public override EPathType Type
		{
			get { return EPathType.Bezier; }
		}

		private static List<Vector3> Sample(List<Vector3> _points)
		{
			Vector3[] points = _points.ToArray();
			List<Vector3> samples = new List<Vector3>(Samples + 1);
			for (int s = 0; s <= Samples; ++s)
			{
				samples.Add(MathTools.GetBezierPoint((float)s / Samples, points, 0, points.Length));
			}
			return samples;
		}
	}
}
