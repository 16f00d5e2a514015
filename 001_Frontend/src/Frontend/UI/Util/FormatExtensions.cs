using SyraLin.Localization;

namespace Frontend.UI.Util
{
    /// <summary>
    /// Extension forms of the localisation and number/time formatting helpers, so a tag or value
    /// can be written first: "Tag".Translate(), fValue.Format(), iSeconds.FormatSeconds().
    /// </summary>
    public static class FormatExtensions
    {
        public static string Translate(this string _sTag)
        {
            return Localization.Translate(_sTag);
        }

        public static string TranslateFormat(this string _sTag, params object[] _aParams)
        {
            return Localization.TranslateFormat(_sTag, _aParams);
        }

        public static string DynamicTranslate(this string _sTag)
        {
            return Localization.DynamicTranslate(_sTag);
        }

        public static string Format(this int _iValue)
        {
            return Numbers.Format(_iValue);
        }

        public static string Format(this double _fValue, Numbers.ERoundingMode _eRoundingMode = Numbers.ERoundingMode.Floor)
        {
            return Numbers.Format(_fValue, _eRoundingMode);
        }

        public static string FormatAbbreviated(this int _iValue, long _iMaxUnformatedValue)
        {
            return Numbers.FormatAbbreviated(_iValue, _iMaxUnformatedValue);
        }

        public static string FormatAbbreviated(this long _iValue, long _iMaxUnformatedValue)
        {
            return Numbers.FormatAbbreviated(_iValue, _iMaxUnformatedValue);
        }

        public static string FormatDistance(this float _fDistanceInKm, bool _bShort = false)
        {
            return Numbers.FormatDistance(_fDistanceInKm, _bShort);
        }

        public static string FormatSeconds(this int _iSeconds, bool _bLeadingSecondZeros = false, bool _bShowZeroSecondaryValue = false)
        {
            return Time.FormatSeconds(_iSeconds, _bLeadingSecondZeros, _bShowZeroSecondaryValue);
        }
    }
}
