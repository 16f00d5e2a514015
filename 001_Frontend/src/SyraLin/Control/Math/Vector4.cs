/*
 * Holds four RequestSingle callbacks and calls them in X, Y, Z, W order on every GetX to build a
 * new SyraLin.Math.Vector4, so each call reads current values.
 */
using System;

namespace SyraLin.Control.Math
{
	public class Vector4
	{
		protected RequestSingle m_X;
		protected RequestSingle m_Y;
		protected RequestSingle m_Z;
		protected RequestSingle m_W;

		public Vector4(RequestSingle x, RequestSingle y, RequestSingle z, RequestSingle w)
		{
			m_X = x;
			m_Y = y;
			m_Z = z;
			m_W = w;
		}

		public SyraLin.Math.Vector4 GetX()
		{
			return new SyraLin.Math.Vector4(m_X(), m_Y(), m_Z(), m_W());
		}
	}
}
