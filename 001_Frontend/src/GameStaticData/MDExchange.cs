/*
 * Prices conversions between resources using per-level rates loaded from XML. Resource types are
 * first mapped to exchange types; then the first ResourceExchange with the matching From and To
 * pair supplies an MDLevelExchangeRate for the requested level. Time-based costs subtract a free
 * allowance in seconds before dividing by a rate field. Construction and research premium costs
 * are interpolated over the hour breakpoints in TimeExchanges, reached through
 * MDMain.Instance.Exchange. A missing mapping, pair or level, or a zero rate, makes the cost
 * methods return 0.
 */
using Frontend.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace GameStaticData
{
    [XmlType("Exchange")]
    public class MDExchange
    {
        /// <summary>
        /// Searched with FirstOrDefault, so when two entries share a From and To pair only the
        /// first is ever used.
        /// </summary>
        public List<MDResourceExchange> ResourceExchanges = new List<MDResourceExchange>();

        /// <summary>
        /// These are free allowances in seconds, subtracted before a time cost is priced. The
        /// DefaultValue attributes match the initializers, so omitted XML and objects built in code
        /// agree.
        /// </summary>
        [DefaultValue(300)] public Int64 FreeTimeConstruction = 300;
        [DefaultValue(300)] public Int64 FreeTimeResearch = 300;
        [DefaultValue(60)] public Int64 FreeTimeCommandPoints = 60;
        [DefaultValue(60)] public Int64 FreeTimeSupportPoints = 60;
        [DefaultValue(60)] public Int64 FreeTimeSupportFuelRodBurn = 60;

        /// <summary>
        /// Each key is a Double read as hours; MDTimeExchange.GetBounds brackets the remaining
        /// hours between these keys.
        /// </summary>
        public MDCollection<Double, MDTimeExchange> TimeExchanges = new MDCollection<Double, MDTimeExchange>();

        /// <summary>
        /// Looks up the Time to _to pair directly and returns its rate for _level. It returns null
        /// when _to has no exchange type or when the pair or the level is missing.
        /// </summary>
        private MDLevelExchangeRate GetTimeExchangeRate(EResourceType _to, Int32 _level)
        {
            EExchangeType to;
            if (!ConvertFromResourceType(_to, out to))
            {
                return null;
            }

            MDResourceExchange tmpRate =
                    ResourceExchanges.FirstOrDefault(e => e.From == EExchangeType.Time
                                                       && e.To == to);

            return (tmpRate == null) ? null : tmpRate.GetExchangeRateForLevel(_level);
        }

        public Double GetCostFromRecruitOffenseExchangeRateForTime(EResourceType _to, Int32 _level, Double _fTimeSeconds)
        {
            Double fReturnValue = 0d;

            // Example: 360 seconds with the default 60 free gives 300; with RecruitOffense 10 the
            // cost is 30, left unrounded. Times under the allowance clamp to 0 instead of going
            // negative.
            Double fMaxTime = Math.Max(0d, _fTimeSeconds - FreeTimeCommandPoints);

            MDLevelExchangeRate rate = GetTimeExchangeRate(_to, _level);

            if (rate != null)
            {
                // A zero or missing rate leaves the result at 0 instead of dividing by zero.
                if (rate.RecruitOffense != 0d)
                {
                    fReturnValue = fMaxTime / rate.RecruitOffense;
                }
            }

            return fReturnValue;
        }

        public Double GetCostFromRecruitSupportExchangeRateForTime(EResourceType _to, Int32 _level, Double _fTimeSeconds)
        {
            Double fReturnValue = 0d;

            // Same steps as the offense cost, but with FreeTimeSupportPoints and RecruitSupport,
            // and also unrounded.
            Double fMaxTime = Math.Max(0d, _fTimeSeconds - FreeTimeSupportPoints);

            MDLevelExchangeRate rate = GetTimeExchangeRate(_to, _level);

            if (rate != null)
            {
                if (rate.RecruitSupport != 0d)
                {
                    fReturnValue = fMaxTime / rate.RecruitSupport;
                }
            }

            return fReturnValue;
        }

        public Double GetCostFromFuelRodBurnExchangeRateForTime(EResourceType _to, Int32 _level, Double _fTimeSeconds)
        {
            Double fReturnValue = 0d;

            Double fMaxTime = Math.Max(0d, _fTimeSeconds - FreeTimeSupportFuelRodBurn);

            MDLevelExchangeRate rate = GetTimeExchangeRate(_to, _level);

            if (rate != null)
            {
                if (rate.FuelRodBurn != 0d)
                {
                    // Unlike the recruit costs, this one is rounded up: 130 seconds minus 60 free
                    // is 70, and at FuelRodBurn 30 that is 2.33, charged as 3.
                    fReturnValue = Math.Ceiling(fMaxTime / rate.FuelRodBurn);
                }
            }

            return fReturnValue;
        }

        public Int64 GetPremiumCostForResource(EResourceType _from, Double _fAmount, Int32 _iLevel)
        {
            Int64 returnValue = 0;

            // Amount is how much of _from one premium unit covers, so the cost is _fAmount divided
            // by it and rounded up: 250 at Amount 100 costs 3.
            MDLevelExchangeRate rate = GetExchangeRate(_from, EResourceType.Premium, _iLevel);
            if (rate != null)
            {
                if (rate.Amount != 0d)
                {
                    returnValue = (Int64)Math.Ceiling(_fAmount / rate.Amount);
                }
            }
            return returnValue;
        }

        public Int64 GetPremiumCostForResourceRecover(EResourceType _eResourceType, Double _fAmount, Int32 _iLevel)
        {
            Int64 returnValue = 0;

            MDLevelExchangeRate rate = GetExchangeRate(_eResourceType, EResourceType.Premium, _iLevel);
            if (rate != null)
            {
                if (rate.Amount != 0d)
                {
                    EExchangeType eExchangeType;
                    ConvertFromResourceType(_eResourceType, out eExchangeType);

                    // The pair lookup is repeated only to read RecoverFactor; a non-null rate
                    // means the same pair was already found. Example: 250 at Amount 100 with
                    // factor 0.5 is 1.25, charged as 2.
                    double fResult = ResourceExchanges.FirstOrDefault(e => e.From == eExchangeType && e.To == EExchangeType.Premium).RecoverFactor;
                    returnValue = (Int64)Math.Ceiling(_fAmount / rate.Amount * fResult);
                }
            }
            return returnValue;
        }

        public Double GetExchangeAmount(EResourceType _from, EResourceType _to, Double _fAmount, Int32 _iLevel)
        {
            Double returnValue = 0.0d;

            MDLevelExchangeRate rate = GetExchangeRate(_from, _to, _iLevel);
            if (rate != null)
            {
                if (rate.Amount != 0d)
                {
                    // Not rounded, so callers can get fractional amounts; a zero or missing rate
                    // gives 0.
                    returnValue = _fAmount / rate.Amount;
                }
            }

            return returnValue;
        }

        public MDLevelExchangeRate GetExchangeRate(EResourceType _from, EResourceType _to, Int32 _level)
        {
            EExchangeType fromAsExchange;
            EExchangeType toAsExchange;

            // Returns null if either side has no exchange type; because of ||, _to is not
            // converted once _from fails.
            if (!ConvertFromResourceType(_from, out fromAsExchange)
                || !ConvertFromResourceType(_to, out toAsExchange))
            {
                return null;
            }

            return GetExchangeRate(fromAsExchange, toAsExchange, _level);
        }

        public MDLevelExchangeRate GetExchangeRate(EExchangeType _from, EExchangeType _to, Int32 _level)
        {
            // The old-version branch does the same pair lookup, and the default of this class type
            // is null, so a missing pair gives null on both paths.
            if (Frontend.Version.UseOldVersion)
            {
                return GetExchangeRateOldVersion(_from, _to, _level);
            }

            MDResourceExchange tmpRate =
                    ResourceExchanges.FirstOrDefault(e => e.From == _from
                                                       && e.To == _to);

            return (tmpRate == null) ? null : tmpRate.GetExchangeRateForLevel(_level);
        }

        public MDLevelExchangeRate GetExchangeRateOldVersion(EExchangeType _from, EExchangeType _to, Int32 _level)
        {
            MDResourceExchange tmpRate =
                    ResourceExchanges.FirstOrDefault(e => e.From == _from
                                                       && e.To == _to);

            return (tmpRate == null) ? default(MDLevelExchangeRate) : tmpRate.GetExchangeRateForLevel(_level);
        }

        private Boolean ConvertFromResourceType(EResourceType _resourceType, out EExchangeType _exchangeType)
        {
            // The old-version mapping has no Coolant case, so with UseOldVersion set Coolant falls
            // to the default and every Coolant price comes out null or 0.
            if (Frontend.Version.UseOldVersion)
            {
                return ConvertFromResourceTypeOldVersion(_resourceType, out _exchangeType);
            }

            switch (_resourceType)
            {
                case EResourceType.GrindResource:
                    _exchangeType = EExchangeType.GrindResource;
                    break;
                case EResourceType.ProgressResource:
                    _exchangeType = EExchangeType.ProgressResource;
                    break;
                case EResourceType.SpeedupResource:
                    _exchangeType = EExchangeType.SpeedupResource;
                    break;
                case EResourceType.TWResource:
                    _exchangeType = EExchangeType.TWResource;
                    break;
                case EResourceType.Premium:
                    _exchangeType = EExchangeType.Premium;
                    break;
                case EResourceType.CommandPoints:
                    _exchangeType = EExchangeType.CommandPointResource;
                    break;
                case EResourceType.SupportPoints:
                    _exchangeType = EExchangeType.SupportPointResource;
                    break;
                case EResourceType.Coolant:
                    _exchangeType = EExchangeType.Coolant;
                    break;

                // Unmapped resource types yield None and false, which the callers turn into a null
                // rate.
                default:
                    _exchangeType = EExchangeType.None;
                    return false;
            }

            return true;
        }

        private Boolean ConvertFromResourceTypeOldVersion(EResourceType _resourceType, out EExchangeType _exchangeType)
        {
            switch (_resourceType)
            {
                case EResourceType.GrindResource:
                    _exchangeType = EExchangeType.GrindResource;
                    break;
                case EResourceType.ProgressResource:
                    _exchangeType = EExchangeType.ProgressResource;
                    break;
                case EResourceType.SpeedupResource:
                    _exchangeType = EExchangeType.SpeedupResource;
                    break;
                case EResourceType.TWResource:
                    _exchangeType = EExchangeType.TWResource;
                    break;
                case EResourceType.Premium:
                    _exchangeType = EExchangeType.Premium;
                    break;
                case EResourceType.CommandPoints:
                    _exchangeType = EExchangeType.CommandPointResource;
                    break;
                case EResourceType.SupportPoints:
                    _exchangeType = EExchangeType.SupportPointResource;
                    break;

                default:
                    _exchangeType = EExchangeType.None;
                    return false;
            }

            return true;
        }
    }


    [XmlType("ResourceExchange")]
    public class MDResourceExchange
    {
        [XmlAttribute] public EExchangeType From;
        [XmlAttribute] public EExchangeType To;

        /// <summary>
        /// The 0.5 applies both to XML loading without the element and to an object built in code.
        /// </summary>
        [DefaultValue(0.5)]
        public Double RecoverFactor = 0.5;

        /// <summary>
        /// These are the rates per level; with no initializer, the field is only set when the XML
        /// provides it.
        /// </summary>
        public MDCollection<Int32, MDLevelExchangeRate> Rates;

        public MDLevelExchangeRate GetExchangeRateForLevel(Int32 _level)
        {
            // A level missing from Rates gives null; there is no fallback to a nearby level.
            MDLevelExchangeRate tmpRate = Rates.GetByKey(_level);
            return (tmpRate == null) ? default(MDLevelExchangeRate) : tmpRate;
        }
    }

    /// <summary>
    /// Each entry is an hour breakpoint, its Id, with per-hour premium prices for construction and
    /// research.
    /// </summary>
    [XmlType("TimeExchange")]
    public class MDTimeExchange : MDCollectionItem<Double>
    {
        public Double PremiumCostConstruction;
        public Double PremiumCostResearch;

        public static Int64 GetConstructionPremiumExchange(Double _fSecondsLeft)
        {
            // Converts the seconds past the free construction allowance into hours. Example: 5700
            // seconds minus 300 is 5400, which is 1.5 hours.
            Double fResult = Math.Max(0, _fSecondsLeft - MDMain.Instance.Exchange.FreeTimeConstruction) / 3600d;

            Double fTotalPrice = 0d;

            if (fResult > 0d)
            {
                MDTimeExchange pLowerBound;
                MDTimeExchange pUpperBound;

                GetBounds(fResult, out pLowerBound, out pUpperBound);

                if (pUpperBound != null)
                {
                    // Interpolates the per-hour price linearly between the bounds, then multiplies
                    // by the hours. With breakpoints 1 at price 10 and 4 at price 7, 1.5 hours
                    // gives 10 + (7 - 10) * 0.5 / 3 = 9.5 per hour, a total of 14.25, rounded up
                    // to 15.
                    fTotalPrice = fResult * ((pUpperBound.PremiumCostConstruction - pLowerBound.PremiumCostConstruction) * (fResult - pLowerBound.Id) / (pUpperBound.Id - pLowerBound.Id) + pLowerBound.PremiumCostConstruction);
                }
                else
                {
                    // Past the last breakpoint, the lower bound's per-hour price applies flat.
                    // Both branches read pLowerBound, so TimeExchanges must hold a key below the
                    // hour value.
                    fTotalPrice = fResult * pLowerBound.PremiumCostConstruction;
                }
            }

            // Zero or negative remaining time leaves the price at 0.
            return (Int64)Math.Ceiling(fTotalPrice);
        }

        public static Int64 GetResearchPremiumExchange(Double _fSecondsLeft)
        {
            // Same scheme as construction, using FreeTimeResearch and PremiumCostResearch.
            Double fResult = Math.Max(0, _fSecondsLeft - MDMain.Instance.Exchange.FreeTimeResearch) / 3600d;

            Double fTotalPrice = 0d;

            if (fResult > 0d)
            {
                MDTimeExchange pLowerBound;
                MDTimeExchange pUpperBound;

                GetBounds(fResult, out pLowerBound, out pUpperBound);

                if (pUpperBound != null)
                {
                    fTotalPrice = fResult * ((pUpperBound.PremiumCostResearch - pLowerBound.PremiumCostResearch) * (fResult - pLowerBound.Id) / (pUpperBound.Id - pLowerBound.Id) + pLowerBound.PremiumCostResearch);
                }
                else
                {
                    fTotalPrice = fResult * pLowerBound.PremiumCostResearch;
                }
            }

            return (Int64)Math.Ceiling(fTotalPrice);
        }

        /// <summary>
        /// The lower bound is the largest key strictly below _fHoursLeft. The upper bound is the
        /// first key met in collection order strictly above it, which is the nearest one only if
        /// TimeExchanges is sorted ascending.
        /// </summary>
        private static void GetBounds(Double _fHoursLeft, out MDTimeExchange _lowerBound, out MDTimeExchange _upperBound)
        {
            _upperBound = null;
            _lowerBound = null;

            MDExchange dataExchange = MDMain.Instance.Exchange;

            foreach (MDTimeExchange exchange in dataExchange.TimeExchanges)
            {
                // Both tests are strict, so a key equal to the hour value is neither bound. At
                // exactly 4 hours with keys 1 and 4, the upper bound stays null and key 1's flat
                // price applies.
                if ((_lowerBound == null || exchange.Id > _lowerBound.Id) && exchange.Id < _fHoursLeft)
                {
                    _lowerBound = exchange;
                }
                else if (_upperBound == null && exchange.Id > _fHoursLeft)
                {
                    _upperBound = exchange;
                }
            }
        }
    }


    /// <summary>
    /// Holds one set of rates per level. Each field defaults to 0, and the pricing methods above
    /// return 0 when the field they divide by is 0.
    /// </summary>
    [XmlType("LevelRate")]
    public class MDLevelExchangeRate : MDCollectionItem<Int32> // Level
    {
        [XmlAttribute, DefaultValue(0)] public Double Amount;
        [XmlAttribute, DefaultValue(0)] public Double RecruitOffense;
        [XmlAttribute, DefaultValue(0)] public Double RecruitSupport;
        [XmlAttribute, DefaultValue(0)] public Double Construction;
        [XmlAttribute, DefaultValue(0)] public Double ResearchOffense;
        [XmlAttribute, DefaultValue(0)] public Double ResearchSupport;
        [XmlAttribute, DefaultValue(0)] public Double ResearchTacticalWeapons;
        [XmlAttribute, DefaultValue(0)] public Double FuelRodBurn;
    }
}
