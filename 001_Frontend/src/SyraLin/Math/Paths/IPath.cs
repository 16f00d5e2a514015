/*
 * Path kinds, and a path interface that maps a ratio to a position and reports its length.
 */
using System;

namespace SyraLin.Math.Paths
{
	public enum EPathType
	{
		Linear,
		CatmullRom,
		Bezier
	}

	public interface IPath
	{
		void Dispose();

		Vector3 GetPosition(float _ratio);

		Vector3 LastPoint { get; }

		float Length { get; }

		EPathType Type { get; }
	}
}
