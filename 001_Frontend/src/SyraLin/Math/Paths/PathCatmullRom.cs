using System;
using System.Collections.Generic;

namespace SyraLin.Math.Paths
{
	/// <summary>
	/// Catmull-Rom spline through all points (the end points are repeated as outer tangent
	/// points), walked by length along a fine polyline of it.
	/// </summary>
	public class PathCatmullRom : PathLinear
	{
		private const int SamplesPerSegment = 16;

		public PathCatmullRom(List<Vector3> _points) : base(Sample(_points))
		{
		}

		public override EPathType Type
		{
			get { return EPathType.CatmullRom; }
		}

		private static List<Vector3> Sample(List<Vector3> _points)
		{
			Interpolation.IInterpolator<Vector3> interpolator = Interpolation.Create<Vector3>();
			List<Vector3> samples = new List<Vector3>();
			int last = _points.Count - 1;
			samples.Add(_points[0]);
			for (int i = 0; i < last; ++i)
			{
				Vector3 p0 = _points[System.Math.Max(i - 1, 0)];
				Vector3 p3 = _points[System.Math.Min(i + 2, last)];
				for (int s = 1; s <= SamplesPerSegment; ++s)
				{
					samples.Add(interpolator.Cubic(p0, _points[i], _points[i + 1], p3, (float)s / SamplesPerSegment));
				}
			}
			return samples;
		}
	}
}
