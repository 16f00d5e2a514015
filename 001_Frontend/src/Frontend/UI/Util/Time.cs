using System;
using System.Text;
using SyraLin.Localization;

namespace Frontend.UI.Util
{
    public static class Time
    {
		private static string s_sDayPostfix;
		private static string s_sHourPostfix;
		private static string s_sMinutePostfix;
		private static string s_sSecondPostfix;
		
		/// <summary>
		/// Must run before any format method, otherwise the postfixes are null and render as empty
		/// text.
		/// </summary>
		public static void Init()
		{
			s_sDayPostfix		= Localization.Translate("TimeDaysPostfix");
			s_sHourPostfix		= Localization.Translate("TimeHoursPostfix");
			s_sMinutePostfix 	= Localization.Translate("TimeMinutesPostfix");
			s_sSecondPostfix 	= Localization.Translate("TimeSecondsPostfix");
		}
		
		/// <summary>
		/// Formats the seconds to string.
		/// Example: Show one information less than the given format when data is 0
		/// 500 seconds => 8min 20sec 
		/// 600 seconds => 10min 
		/// 
		/// </summary>
		/// <param name="_iSeconds">amount of seconds</param>
		/// <param name="_bLeadingSecondZeros">if true, additional zeros are added to the left if needed (5s => 05s)</param>
		/// <param name="_bShowZeroSecondaryValue">if true, even a 0 value is shown (10min 0s)</param>
		public static string FormatSeconds(double _iSeconds, bool _bLeadingSecondZeros = false, bool _bShowZeroSecondaryValue = false)
        {
			// Only the two largest nonzero units are shown, e.g. 90061 seconds gives 1 day 1 hour
			// and drops the minutes and seconds.
			string sSeconds;
			TimeSpan oTimeSpan = TimeSpan.FromSeconds(_iSeconds);
			
			if (oTimeSpan.Days > 0)
			{
				if(oTimeSpan.Hours > 0 || _bShowZeroSecondaryValue)
					return String.Format("{0}{1} {2}{3}", oTimeSpan.Days, s_sDayPostfix, oTimeSpan.Hours, s_sHourPostfix);
				else
					return String.Format("{0}{1}", oTimeSpan.Days, s_sDayPostfix);
			}
			
			if (oTimeSpan.Hours > 0)
			{
				if(oTimeSpan.Minutes > 0 || _bShowZeroSecondaryValue)
					return String.Format("{0}{1} {2}{3}", oTimeSpan.Hours, s_sHourPostfix, oTimeSpan.Minutes, s_sMinutePostfix);
				else
					return String.Format("{0}{1}", oTimeSpan.Hours, s_sHourPostfix);
			}
			
			// Padding applies only to the seconds; hours and minutes are never padded here.
			if(_bLeadingSecondZeros)
				sSeconds = oTimeSpan.Seconds.ToString().PadLeft(2, '0');
			else
				sSeconds = oTimeSpan.Seconds.ToString();
				
			if (oTimeSpan.Minutes > 0)
			{
				if(oTimeSpan.Seconds > 0 || _bShowZeroSecondaryValue)
					return String.Format("{0}{1} {2}{3}", oTimeSpan.Minutes, s_sMinutePostfix, sSeconds, s_sSecondPostfix);
				else
					return String.Format("{0}{1}", oTimeSpan.Minutes, s_sMinutePostfix);
			}
			
			return String.Format("{0}{1}", sSeconds, s_sSecondPostfix);
        }
		/// <summary>
		/// Formats the seconds to string.
		/// Example: Show one information less than the given format when data is 0, 
		/// except the last has allways a minimum of 00.
		/// 500 seconds => 8min 20sec 
		/// 600 seconds => 10min 
		/// 
		/// </summary>
		/// <param name="_iSeconds">amount of seconds</param>
		/// <param name="_bLeadingHourZeros">if true, additional zeros are added to the left of the hours if needed (5h => 05h)</param>
		public static string FormatSecondsFull(double _iSeconds, bool _bLeadingHourZeros = true)
		{
			// Once a larger unit is present, every smaller one is printed, padded to two digits;
			// 3661 seconds gives 01h 01min 01sec with a trailing space. Zero seconds gives an
			// empty string.
			TimeSpan timespan = TimeSpan.FromSeconds(_iSeconds);
			StringBuilder stringBuilder = new StringBuilder();
			
			if(timespan.Days > 0)
			{
				stringBuilder.AppendFormat("{0}{1} ", timespan.Days, s_sDayPostfix);
			}
			if(timespan.Hours > 0 || timespan.Days > 0)
			{
				if(_bLeadingHourZeros)
					stringBuilder.AppendFormat("{0:00}{1} ", timespan.Hours, s_sHourPostfix);
				else
					stringBuilder.AppendFormat("{0}{1} ", timespan.Hours, s_sHourPostfix);
			}
			if(timespan.Minutes > 0 || timespan.Days > 0 || timespan.Hours > 0)
			{
				stringBuilder.AppendFormat("{0:00}{1} ", timespan.Minutes, s_sMinutePostfix);
			}
			if(timespan.Seconds > 0 || timespan.Days > 0 || timespan.Hours > 0 || timespan.Minutes > 0)
			{
				stringBuilder.AppendFormat("{0:00}{1} ", timespan.Seconds, s_sSecondPostfix);
			}

			return stringBuilder.ToString();
		}
		
		/// <summary>
		/// Formats a passed time interval to translated String
		/// </summary>
		/// <param name="_then">start of the interval</param>
		/// <param name="_now">end of the interval</param>
		public static string FormatInterval(DateTime _then, DateTime _now)
    	{
	        // A _then later than _now gives a negative span, which falls into the just-now text.
	        TimeSpan  diff = _now - _then;
	        
	        // 24 hours
	        if (diff.TotalHours < 24)
	        {
	            double seconds = diff.TotalSeconds;
	            
	            // less than 2 minutes
	            if (seconds < 120)
	            {
	                return Localization.Translate("Online_justnow");
	            }
	            // less than an hour
	            if (seconds < 60 * 60)
	            {
	                return Localization.TranslateFormat("Online_XMinutesAgo", Math.Floor(diff.TotalMinutes));
	            }
	            // more than an hour
	            else
	            {
	                return Localization.TranslateFormat("Online_XHoursAgo", Math.Floor(diff.TotalHours));
	            }
	        }
	        else
	        {
	            // less than an year
	            if(diff.Days < 365)
	            {
	                return Localization.TranslateFormat("Online_XDaysAgo", Math.Floor(diff.TotalDays));
	            }
	            // more than 1 year
	            else
	            {
	                // Years are counted as 365 days, ignoring leap days; 800 days gives 2 years
	                // and 70 days.
	                int years = (int)Math.Floor(diff.TotalDays) / 365; 
	                int days = (int)Math.Floor(diff.TotalDays) - (years * 365); 
	                
	                return Localization.TranslateFormat("Online_XYearsAndYDaysAgo", years.ToString(), days.ToString());
	            }
	        }
	    }

		public static string FormatDateTime(DateTime _dateTime)
		{
			// These patterns follow the current culture, so output changes with the device locale.
			return _dateTime.ToString("F");
		}
		
		public static string FormatDateTimeShort(DateTime _dateTime)
		{
			return _dateTime.ToString("G");
		}
		
		public static string FormatDateTimeNews(DateTime _dateTime)
		{
			return _dateTime.ToString("m");
		}

		public static string FormatDateTime(DateTime _dateTime, string sFormat)
		{
			return _dateTime.ToString(sFormat);
		}

		public static void ClearStatics()
		{
			s_sSecondPostfix = null;
			s_sMinutePostfix = null;
			s_sHourPostfix = null;
			s_sDayPostfix = null;
		}

		internal static void VersionChangeReset()
		{
			ClearStatics();
		}
	}
}
