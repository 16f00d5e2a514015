using System;
using System.Collections.Generic;

namespace SyraLin.Math.Paths
{
	/// <summary>
	/// Polyline through the points. GetPosition takes the ratio of the length walked, so a
	/// constant ratio step gives a constant speed.
	/// </summary>
	public class PathLinear : IPath
	{
		private List<Vector3> m_Points;

		/// <summary>
		/// m_Distances[i] is the length walked from the first point to point i.
		/// </summary>
		private float[] m_Distances;

		public PathLinear(List<Vector3> _points)
		{
			m_Points = _points;
			m_Distances = new float[_points.Count];
			for (int i = 1; i < _points.Count; ++i)
			{
				m_Distances[i] = m_Distances[i - 1] + Vector3.Distance(_points[i - 1], _points[i]);
			}
		}

		public void Dispose()
		{
			m_Points = null;
			m_Distances = null;
		}

		/// <summary>
		/// The ratio is clamped to 0..1.
		/// </summary>
		public Vector3 GetPosition(float _ratio)
		{
			int last = m_Points.Count - 1;
			float distance = MathTools.Clamp(_ratio, 0f, 1f) * Length;
			// The segment holding the distance; the last segment takes the end point.
			int index = Array.BinarySearch(m_Distances, distance);
			if (index < 0)
				index = ~index - 1;
			if (index >= last)
				return m_Points[last];
			float segment = m_Distances[index + 1] - m_Distances[index];
			float t = segment > 0 ? (distance - m_Distances[index]) / segment : 0;
			return Vector3.Lerp(m_Points[index], m_Points[index + 1], t);
		}

		public Vector3 LastPoint
		{
			get { return m_Points[m_Points.Count - 1]; }
		}

		public float Length
		{
			get { return m_Distances[m_Distances.Length - 1]; }
		}

		public virtual EPathType Type
		{
			get { return EPathType.Linear; }
		}
	}
}
