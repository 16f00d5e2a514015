using System;
using System.Diagnostics;

namespace Magma.Math
{
	/// <summary>
	/// Smooths a value fed at irregular times: the sample moves towards the last fed value
	/// exponentially, closing about 63% of the gap per time constant.
	/// </summary>
	public class LowpassFilter
	{
		private readonly double m_TimeConstantSeconds;
		private readonly Stopwatch m_Clock = Stopwatch.StartNew();
		private double m_LastSeconds;
		private float m_Target;
		private float m_Value;
		private bool m_HasValue;

		public LowpassFilter(TimeSpan _timeConstant)
		{
			m_TimeConstantSeconds = _timeConstant.TotalSeconds;
		}

		/// <summary>
		/// Sets the value the filter moves towards; the first value is taken at once
		/// </summary>
		public void Feed(float _value)
		{
			Advance();
			m_Target = _value;
			if (!m_HasValue)
			{
				m_Value = _value;
				m_HasValue = true;
			}
		}

		/// <summary>
		/// The smoothed value now
		/// </summary>
		public float Sample()
		{
			Advance();
			return m_Value;
		}

		private void Advance()
		{
			double now = m_Clock.Elapsed.TotalSeconds;
			double elapsed = now - m_LastSeconds;
			m_LastSeconds = now;
			if (m_TimeConstantSeconds <= 0)
			{
				m_Value = m_Target;
				return;
			}
			m_Value += (float)((m_Target - m_Value) * (1 - System.Math.Exp(-elapsed / m_TimeConstantSeconds)));
		}
	}
}
