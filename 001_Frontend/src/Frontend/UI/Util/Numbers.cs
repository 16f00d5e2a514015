using SyraLin.Localization;
using System;
using System.Globalization;
using Frontend.Data;

namespace Frontend.UI.Util
{
  /// <summary>
  /// Offers util functions for formatting numbers in NUIs
  /// </summary>
  public static class Numbers
  {
    public enum ERoundingMode
    {
      None,
      Floor,
      Ceiling,
      Round
    }

    private static NumberFormatInfo s_NumberFormatInfo;
    private static string s_sThousandAbbreviation;
    private static string s_sMillionAbbreviation;

    public static void Init()
    {
      // Init must run before any Format call, because the abbreviations and the format info are
      // null until then.
      s_sThousandAbbreviation = Localization.Translate("K");
      s_sMillionAbbreviation = Localization.Translate("M");

      s_NumberFormatInfo = new NumberFormatInfo();
      // Groups are split by a space, for example 1234567 becomes "1 234 567".
      s_NumberFormatInfo.NumberGroupSeparator = " ";
    }

    /// <summary>
    /// Formats an int with thousand separators
    /// </summary>
    /// <param name="_iValue">Value</param>
    /// <returns>Formatted value</returns>
    public static string Format(int _iValue)
    {
      return _iValue.ToString("N0", s_NumberFormatInfo);
    }
    
    /// <summary>
    /// Formats a double after rounding it to an int according to the rounding mode
    /// </summary>
    /// <param name="_fValue">Value</param>
    /// <param name="_eRoundingMode">Rounding mode</param>
    /// <returns>Formatted value</returns>
    public static string Format(double _fValue, ERoundingMode _eRoundingMode = ERoundingMode.Floor)
    {
      string sFormattedValue = null;

      switch(_eRoundingMode)
      {
        case ERoundingMode.Ceiling:
          _fValue = Math.Ceiling(_fValue);
          break;

        case ERoundingMode.Floor:
          _fValue = Math.Floor(_fValue);
          break;

        case ERoundingMode.Round:
          _fValue = Math.Round(_fValue, MidpointRounding.AwayFromZero);
          break;
      }

      // Only None keeps fractional digits. The other modes round first and then use the int
      // overload.
      if(_eRoundingMode == ERoundingMode.None)
      {
        sFormattedValue = _fValue.ToString("G0", s_NumberFormatInfo);
      }
      else
      {
        // Values outside the int range do not fit in this cast. Longs passed in go through double,
        // which is exact only up to 2^53.
        sFormattedValue = Format((int) _fValue);
      }

      return sFormattedValue;
    }

    public static string FormatAbbreviated(long _iValue, long _iMaxUnformatedValue)
    {
      // Values up to the limit are shown in full. Above it, values are truncated to whole
      // thousands or millions: 1999999 becomes "1M" and 15500 becomes "15K".
      if(_iValue > _iMaxUnformatedValue)
      {
        if(_iValue >= 1000000)
        {
          _iValue /= 1000000;
          return string.Format("{0:n0}{1}", _iValue, s_sMillionAbbreviation);
        }
        else if(_iValue >= 1000)
        {
          _iValue /= 1000;
          return string.Format("{0:n0}{1}", _iValue, s_sThousandAbbreviation);
        }
      }

      return Format(_iValue, ERoundingMode.Floor);
    }

    /// <summary>
    /// Formats the distance in the unit of the users country
    /// </summary>
    /// <param name="_fDistanceInKm">Distance in kilometer</param>
    /// <param name="_bShort">True if the short version should be return, false otherwise</param>
    public static string FormatDistance(float _fDistanceInKm, bool _bShort = false)
    {
      // Only the en-us language shows miles. Every other language shows kilometres.
      if (DataManager.GetDefaultLanguage().Equals("en-us", StringComparison.OrdinalIgnoreCase))
      {
        if (_bShort)
        {
          return Localization.TranslateFormat("{0} mi", Format(ConvertDistance(_fDistanceInKm)));
        }

        return Localization.TranslateFormat("{0} miles", Format(ConvertDistance(_fDistanceInKm)));
      }
      else
      {
        if (_bShort)
        {
          return Localization.TranslateFormat("{0} km", Format(ConvertDistance(_fDistanceInKm)));
        }

        return Localization.TranslateFormat("{0} kilometer", Format(ConvertDistance(_fDistanceInKm)));
      }
    }

    public static float ConvertDistance(float _fDistanceInKm)
    {
      if (DataManager.GetDefaultLanguage().Equals("en-us", StringComparison.OrdinalIgnoreCase))
      {
        // Kilometres are multiplied by miles per kilometre. For example, 10 km gives about 6.21
        // mi, which Format floors to "6".
        return _fDistanceInKm * 0.6213712f;
      }

      return _fDistanceInKm;
    }

    public static string GetUnit(bool _bShort = false)
    {
      if (DataManager.GetDefaultLanguage().Equals("en-us", StringComparison.OrdinalIgnoreCase))
      {
        return _bShort ? Localization.Translate("mi") : Localization.Translate("miles");
      }
      else
      {
        return _bShort ? Localization.Translate("km") : Localization.Translate("kilometer");
      }
    }

    /// <summary>
    /// A version change puts the static fields back to their initial values.
    /// </summary>
    internal static void VersionChangeReset()
    {
      s_NumberFormatInfo = default;
      s_sThousandAbbreviation = default;
      s_sMillionAbbreviation = default;
    }
  }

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

    /// <summary>
    /// The distance with the short unit ("km"), the whole text upper-cased on request.
    /// </summary>
    public static string FormatDistance(this float _fDistanceInKm, bool _bUppercaseUnit = false)
    {
      string sText = Numbers.FormatDistance(_fDistanceInKm, true);
      return _bUppercaseUnit ? sText.ToUpperInvariant() : sText;
    }

    public static string FormatSeconds(this int _iSeconds, bool _bLeadingSecondZeros = false, bool _bShowZeroSecondaryValue = false)
    {
      return Time.FormatSeconds(_iSeconds, _bLeadingSecondZeros, _bShowZeroSecondaryValue);
    }
  }
}
