/*
 * Holds the string and integer from an earned-currency callback as event data.
 */
using System;
using Android.Runtime;

namespace Com.Beldarex
{
	public class TJEarnedCurrencyEventArgs : EventArgs
	{
		string p0;

		int p1;

		public TJEarnedCurrencyEventArgs (string p0, int p1)
		{
			this.p0 = p0;
			this.p1 = p1;
		}
	}
}
