/*
 * Holds three RequestSingle callbacks and calls them in X, Y, Z order on every GetX to build a new
 * SyraLin.Math.Vector3.
 */
using System;

namespace SyraLin.Control.Math
{
	public class Vector3
	{
		protected RequestSingle m_X;
		protected RequestSingle m_Y;
		protected RequestSingle m_Z;

		public Vector3(RequestSingle x, RequestSingle y, RequestSingle z)
		{
			m_X = x;
			m_Y = y;
			m_Z = z;
		}

		public SyraLin.Math.Vector3 GetX()
		{
			return new SyraLin.Math.Vector3(m_X(), m_Y(), m_Z());
		}
	}
}
