/*
 * Turns seconds, and pairs of UTC times, into short localized text for display. Init must run
 * before FormatSeconds because it loads the unit postfixes from the localization table; until then
 * each postfix is null, and string.Format renders it as nothing. FormatInterval converts both
 * times to local time and picks a relative phrase, a weekday or a month-day string, adding the
 * time of day when the long form is asked for. ClearStaticState nulls every static field.
 * ResetStaticState, which each version-change hook calls, restores only the culture and the
 * separator, so the postfixes need Init again.
 */
using Messenger;
using Magma;
using SyraLin.Localization;
using System;
using System.Globalization;
namespace MessengerFrontend
{
    public static class Time
    {
        
        public static void Init()
        {
            s_sDayPostfix = Localization.Translate("TimeDaysPostfix");
            s_sHourPostfix = Localization.Translate("TimeHoursPostfix");
            s_sMinutePostfix = Localization.Translate("TimeMinutesPostfix");
            s_sSecondPostfix = Localization.Translate("TimeSecondsPostfix");
        }
        
        /// <summary>
        /// Shows at most two units: the largest nonzero one and the one just below it. The lower
        /// unit is dropped when it is zero unless _bShowZeroSecondaryValue is set. For example,
        /// 90061 seconds is 1 day, 1 hour, 1 minute and 1 second and shows only the day and hour
        /// parts, while 3600 shows just the hour part.
        /// </summary>
        public static string FormatSeconds(double _iSeconds, bool _bLeadingSecondZeros = false, bool _bShowZeroSecondaryValue = false)
        {
            TimeSpan time = TimeSpan.FromSeconds(_iSeconds);
            string secondString;
            if ((0 < time.Days))
            {
                if (((0 < time.Hours) 
                            || _bShowZeroSecondaryValue))
                {
                    return string.Format("{0}{1} {2}{3}", time.Days, s_sDayPostfix, time.Hours, s_sHourPostfix);
                }
                else
                {
                    return string.Format("{0}{1}", time.Days, s_sDayPostfix);
                }
            }
            if ((0 < time.Hours))
            {
                if (((0 < time.Minutes) 
                            || _bShowZeroSecondaryValue))
                {
                    return string.Format("{0}{1} {2}{3}", time.Hours, s_sHourPostfix, time.Minutes, s_sMinutePostfix);
                }
                else
                {
                    return string.Format("{0}{1}", time.Hours, s_sHourPostfix);
                }
            }
            // Padding reaches only the minute-and-second and seconds-only forms, so 5 seconds
            // becomes 05; the day and hour forms have already returned.
            if ((_bLeadingSecondZeros == false))
            {
                secondString = time.Seconds.ToString();
            }
            else
            {
                secondString = time.Seconds.ToString().PadLeft(2, '0');
            }
            if ((0 < time.Minutes))
            {
                if (((0 < time.Seconds) 
                            || _bShowZeroSecondaryValue))
                {
                    return string.Format("{0}{1} {2}{3}", time.Minutes, s_sMinutePostfix, secondString, s_sSecondPostfix);
                }
                else
                {
                    return string.Format("{0}{1}", time.Minutes, s_sMinutePostfix);
                }
            }
            // Reached when there is no day, hour or minute part, including zero input, which gives
            // 0 followed by the seconds postfix.
            return string.Format("{0}{1}", secondString, s_sSecondPostfix);
        }


        public static string FormatInterval(DateTime _UTC_then, DateTime _UTC_now, bool _short)
        {
            SetLocale("en-US");
            DateTime then = _UTC_then.ToLocalTime();
            DateTime now = _UTC_now.ToLocalTime();
            TimeSpan difference = now - then;
            String result;
            if ((difference.TotalHours < 24))
            {
                // Compares only the day of the month; within a span under 24 hours, a match means
                // the same calendar day.
                if ((then.Day == now.Day))
                {
                    double iTotalSeconds = difference.TotalSeconds;
                    // A then later than now gives a negative span, which also lands under this
                    // threshold.
                    if ((iTotalSeconds < 120))
                    {
                        return Localization.Translate("Messenger_justnow");
                    }
                    if ((iTotalSeconds < 3600))
                    {
                        // Minutes are rounded up, so 150 seconds (2.5 minutes) shows as 3.
                        return Localization.TranslateFormat("Messenger_XMinutesAgoShort", System.Math.Ceiling(difference.TotalMinutes));
                    }
                    return GetTimeOfDate(then);
                }
                if (_short)
                {
                    return Localization.Translate("Messenger_yesterday");
                }
                return (Localization.Translate("Messenger_yesterday") + (m_sDateTimeSeparator + GetTimeOfDate(then)));
            }
            // This is exact equality, so only a span of precisely 24 hours takes this branch; 25
            // hours falls through to the weekday name.
            if ((difference.TotalDays == 1))
            {
                result = Localization.Translate("Messenger_yesterday");
            }
            else if ((difference.Days < 7))
            {
                // Spans of one to six whole days show the weekday name; seven or more use the
                // month-day pattern.
                result = then.ToString("dddd");
            }
            else
            {
                result = then.ToString("m");
            }
            if ((_short == false))
            {
                result = (result + (m_sDateTimeSeparator + GetTimeOfDate(then)));
            }
            return result;
        }
        
        /// <summary>
        /// Returns the raw hour count as a number string; for example, 90 minutes ahead gives 1.5,
        /// written in the current culture's number format.
        /// </summary>
        public static string FormatRemainingInterval(DateTime _UTC_now, DateTime _UTC_later)
        {
            DateTime later = _UTC_later.ToLocalTime();
            DateTime now = _UTC_now.ToLocalTime();
            TimeSpan difference = later.Subtract(now);
            return difference.TotalHours.ToString();
        }
        
        /// <summary>
        /// Falls back to en-US when the requested name is not a known culture.
        /// </summary>
        private static void SetLocale(string _locale)
        {
            try
            {
                m_CultureInfo = CultureInfo.CreateSpecificCulture(_locale);
            }
            catch (CultureNotFoundException)
            {
                m_CultureInfo = CultureInfo.CreateSpecificCulture("en-US");
            }
        }
        
        /// <summary>
        /// Uses the short time pattern of the current culture.
        /// </summary>
        private static string GetTimeOfDate(DateTime _date)
        {
            return _date.ToString("t");
        }
        /// <summary>
        /// The unit postfixes are loaded by Init and nulled by ClearStaticState; ResetStaticState
        /// does not reload them.
        /// </summary>
        private static string s_sDayPostfix;

        private static string s_sHourPostfix;

        private static string s_sMinutePostfix;

        private static string s_sSecondPostfix;

        private static CultureInfo m_CultureInfo = CultureInfo.CreateSpecificCulture("en-US");

        private static string m_sDateTimeSeparator = ", ";
        public static void ClearStaticState()
        {
            s_sSecondPostfix = null;
            s_sMinutePostfix = null;
            s_sHourPostfix = null;
            s_sDayPostfix = null;
            m_sDateTimeSeparator = null;
            m_CultureInfo = null;
        }
        public static void ResetStaticState()
        {
            m_CultureInfo = CultureInfo.CreateSpecificCulture("en-US");
            m_sDateTimeSeparator = ", ";
        }
        /// <summary>
        /// NoInlining and NoOptimization keep this increment of the version manager's shared
        /// counter as a real call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute((System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization))]
        public static void IncrementResetCounter()
        {
            global::Frontend.VersionManager.ResetCounter++;
        }

        /// <summary>
        /// Version change: culture and separator back to their initial values.
        /// </summary>
        internal static void VersionChangeReset()
        {
            ResetStaticState();
        }

        internal static void VersionChangeRestart()
        {
            ResetStaticState();
        }

        internal static void VersionChangeInit()
        {
            ResetStaticState();
        }
    }
}
