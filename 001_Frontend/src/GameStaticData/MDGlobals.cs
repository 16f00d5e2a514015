/*
 * Holds game-wide settings loaded from XML: start resources and position, camp spawn chances and
 * weights, POI level bands, despawn and reset timers, and lists of client and server languages,
 * regions, countries and scan settings. Its methods only read these lists. GetServerLanguages
 * joins ServerLanguages to ClientLanguages by ShortName, GetServerRegions copies region names, and
 * the three name lookups search ClientLanguages by Locale or ShortName. The lists have no
 * initializers, so they must be loaded before any of these methods runs, or the methods throw.
 */
using System.Collections.Generic;
using System.Linq;

namespace GameStaticData {
[global::System.Xml.Serialization.XmlTypeAttribute("Globals")]
public class MDGlobals
{
    /// <summary>
    /// DefaultValue only tells XmlSerializer to skip writing 950; it does not set the field.
    /// Without an initializer, a new instance or an omitted element gives 0. Several fields below
    /// follow the same pattern.
    /// </summary>
    [global::System.ComponentModel.DefaultValueAttribute(950)]
    public int StartResourceCoolant;

    public int StartResourceGrind;

    public int StartResourceProgress;

    public int StartResourceSpeedup;

    public int StartResourcePremium;

    [global::System.ComponentModel.DefaultValueAttribute(50)]
    public int StartResourceBuildingGrind;

    public double StartPositionX;

    public double StartPositionY;

    public double EndPositionX;

    public double EndPositionY;

    /// <summary>
    /// By default the increase range runs from Min 1 to Max 3; nothing in this class keeps Min at
    /// or below Max.
    /// </summary>
    [global::System.ComponentModel.DefaultValueAttribute(3)]
    public int CampSpawnFuelRodCalculationIncreaseMax;

    [global::System.ComponentModel.DefaultValueAttribute(1)]
    public int CampSpawnFuelRodCalculationIncreaseMin;

    /// <summary>
    /// The four selection chance defaults, 50, 30, 15 and 5, add up to 100.
    /// </summary>
    [global::System.ComponentModel.DefaultValueAttribute(50)]
    public int CampSpawnFuelRodSelectionChance1;

    [global::System.ComponentModel.DefaultValueAttribute(30)]
    public int CampSpawnFuelRodSelectionChance2;

    [global::System.ComponentModel.DefaultValueAttribute(15)]
    public int CampSpawnFuelRodSelectionChance3;

    [global::System.ComponentModel.DefaultValueAttribute(5)]
    public int CampSpawnFuelRodSelectionChance4;

    [global::System.ComponentModel.DefaultValueAttribute(-4)]
    public int CampSpawnLevelCapOverwriteMax;

    [global::System.ComponentModel.DefaultValueAttribute(-1)]
    public int CampSpawnLevelCapOverwriteMin;

    /// <summary>
    /// The three camp weight defaults, 50, 30 and 20, add up to 100.
    /// </summary>
    [global::System.ComponentModel.DefaultValueAttribute(50)]
    public int CampWeightGrind;

    [global::System.ComponentModel.DefaultValueAttribute(30)]
    public int CampWeightProgress;

    [global::System.ComponentModel.DefaultValueAttribute(20)]
    public int CampWeightSpeedup;

    [global::System.ComponentModel.DefaultValueAttribute((double)8.0)]
    public double FortSupportLevelMin;

    /// <summary>
    /// Fort camp respawn runs from 20 to 35 seconds by default.
    /// </summary>
    [global::System.ComponentModel.DefaultValueAttribute(20)]
    public int FortNPCCampRespawnSecondsMin;

    [global::System.ComponentModel.DefaultValueAttribute(35)]
    public int FortNPCCampRespawnSecondsMax;

    [global::System.ComponentModel.DefaultValueAttribute((double)30.0)]
    public double NPCCampMaxLevel;

    [global::System.ComponentModel.DefaultValueAttribute(4)]
    public int NewbieZoneMaxLevel;

    [global::System.ComponentModel.DefaultValueAttribute((double)10.5)]
    public double MaxPowerRodLootDistance;

    [global::System.ComponentModel.DefaultValueAttribute((double)4.0)]
    public double NPCProgressCampMinLevel;

    /// <summary>
    /// OutpostLevelVariation and the two outpost respawn minute fields have no DefaultValue. The
    /// serializer therefore always writes them, and they are 0 until loaded.
    /// </summary>
    public double OutpostLevelVariation;

    public int OutpostRespawnMinMinutes;

    public int OutpostRespawnMaxMinutes;

    /// <summary>
    /// The three POI level bands default to relevance 0 to 50 with adjustment 0 to 1, 51 to 75 with
    /// adjustment 1 to 2, and 76 to 100 with adjustment 2 to 3. For example, a relevance of 60 lies
    /// inside band 2's range, whose adjustment bounds are 1.0 and 2.0.
    /// </summary>
    [global::System.ComponentModel.DefaultValueAttribute((double)0.0)]
    public double POILevelCalc1RelevanceMin;

    [global::System.ComponentModel.DefaultValueAttribute((double)50.0)]
    public double POILevelCalc1RelevanceMax;

    [global::System.ComponentModel.DefaultValueAttribute((double)0.0)]
    public double POILevelCalc1AdjustmentMin;

    [global::System.ComponentModel.DefaultValueAttribute((double)1.0)]
    public double POILevelCalc1AdjustmentMax;

    [global::System.ComponentModel.DefaultValueAttribute((double)51.0)]
    public double POILevelCalc2RelevanceMin;

    [global::System.ComponentModel.DefaultValueAttribute((double)75.0)]
    public double POILevelCalc2RelevanceMax;

    [global::System.ComponentModel.DefaultValueAttribute((double)1.0)]
    public double POILevelCalc2AdjustmentMin;

    [global::System.ComponentModel.DefaultValueAttribute((double)2.0)]
    public double POILevelCalc2AdjustmentMax;

    [global::System.ComponentModel.DefaultValueAttribute((double)76.0)]
    public double POILevelCalc3RelevanceMin;

    [global::System.ComponentModel.DefaultValueAttribute((double)100.0)]
    public double POILevelCalc3RelevanceMax;

    [global::System.ComponentModel.DefaultValueAttribute((double)2.0)]
    public double POILevelCalc3AdjustmentMin;

    [global::System.ComponentModel.DefaultValueAttribute((double)3.0)]
    public double POILevelCalc3AdjustmentMax;

    [global::System.ComponentModel.DefaultValueAttribute(20)]
    public int ServerMoveCostPremium;

    public int HasBeenAttackedIconDurationHours;

    /// <summary>
    /// Starts at 30 without a DefaultValue, so the serializer writes it every time, and an omitted
    /// element keeps the 30.
    /// </summary>
    public int AllianceMemberLimit = 30;

    /// <summary>
    /// 8640 minutes is 6 days.
    /// </summary>
    [global::System.ComponentModel.DefaultValueAttribute(8640)]
    public int AllianceNewMemberSuperWeaponBlockDurationMinutes;

    /// <summary>
    /// 14400 seconds is 4 hours. The camp and outpost ruins below default to 900 seconds (15
    /// minutes), and player base ruins to 86400 seconds (one day).
    /// </summary>
    [global::System.ComponentModel.DefaultValueAttribute(14400)]
    public int RuinFortDespawnSeconds;

    [global::System.ComponentModel.DefaultValueAttribute(900)]
    public int RuinNPCCampDespawnSeconds;

    [global::System.ComponentModel.DefaultValueAttribute(900)]
    public int RuinOutpostDespawnSeconds;

    [global::System.ComponentModel.DefaultValueAttribute(86400)]
    public int RuinPlayerBaseDespawnSeconds;

    [global::System.ComponentModel.DefaultValueAttribute(5)]
    public int SuperWeaponLevelDifferenceCap;

    [global::System.ComponentModel.DefaultValueAttribute(7200)]
    public int SupportFullShuffleDurationSteps;

    [global::System.ComponentModel.DefaultValueAttribute(1.21)]
    public double SupportAmountReductionPerLevelDifference;

    [global::System.ComponentModel.DefaultValueAttribute(11)]
    public double SupportMaxLevelIncrease;

    [global::System.ComponentModel.DefaultValueAttribute(0.867)]
    public double SupportScaleBase;

    [global::System.ComponentModel.DefaultValueAttribute(20)]
    public int SupportRewardMaxLocations;

    [global::System.ComponentModel.DefaultValueAttribute(0.5)]
    public double SupportRewardStaticDefenseFactor;

    [global::System.ComponentModel.DefaultValueAttribute(0.8)]
    public double SupportRewardDefenderLossFactor;

    [global::System.ComponentModel.DefaultValueAttribute(0.8)]
    public double SupportRewardAttackerLossFactor;

    [global::System.ComponentModel.DefaultValueAttribute(40)]
    public int StartAreaBasesToPlacePercent;

    [global::System.ComponentModel.DefaultValueAttribute(0.75)]
    public double StartAreaCapacityModifier;

    [global::System.ComponentModel.DefaultValueAttribute(20)]
    public int StartAreaMinimumSelectionCapacityPercent;

    [global::System.ComponentModel.DefaultValueAttribute(20)]
    public int StartAreaOverflowBasesToPlaceCount;

    [global::System.ComponentModel.DefaultValueAttribute(20)]
    public int StartAreaSuspensionIfCapacityLessThenPercent;

    [global::System.ComponentModel.DefaultValueAttribute(300)]
    public int StartAreaSuspensionMinOfflineSeconds;

    [global::System.ComponentModel.DefaultValueAttribute(10)]
    public int StartAreaSuspensionOuterPercent;

    [global::System.ComponentModel.DefaultValueAttribute(10)]
    public int StartAreaSuspensionPercent;

    /// <summary>
    /// 604800 seconds is 7 days.
    /// </summary>
    [global::System.ComponentModel.DefaultValueAttribute(604800)]
    public int InactiveProtectedPlayerSuspensionTimeSeconds;

    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int IntroStoryEventId;

    /// <summary>
    /// 86400 seconds is one day.
    /// </summary>
    [global::System.ComponentModel.DefaultValueAttribute(86400)]
    public int StoryEventPauseMinSeconds;

    /// <summary>
    /// Kept as a time-of-day string; nothing in this class parses it, so it passes on exactly as
    /// written in the data.
    /// </summary>
    [global::System.ComponentModel.DefaultValueAttribute("05:00:00")]
    public string ScanItemCampsNormalDailyResetTime;

    /// <summary>
    /// 300 seconds is 5 minutes.
    /// </summary>
    [global::System.ComponentModel.DefaultValueAttribute(300)]
    public int ScanItemCampsNormalPerUseDelaySeconds;

    [global::System.ComponentModel.DefaultValueAttribute(5)]
    public int ScanItemCampsNormalFreeAmountPerIntervall;

    /// <summary>
    /// By default the advanced free use waits 86400 seconds (one day) and the expert one waits
    /// 259200 seconds (3 days).
    /// </summary>
    [global::System.ComponentModel.DefaultValueAttribute(86400)]
    public int ScanItemCampsAdvancedFreeUseDelaySeconds;

    [global::System.ComponentModel.DefaultValueAttribute(259200)]
    public int ScanItemCampsExpertFreeUseDelaySeconds;

    
    /// <summary>
    /// XmlIgnore keeps this field out of XML, so its DefaultValue has no effect. The value stays at
    /// its initializer of 7 unless code sets it.
    /// </summary>
    [global::System.ComponentModel.DefaultValueAttribute(7)]
    [global::System.Xml.Serialization.XmlIgnoreAttribute()]
    public int SupportResetperiodDurationDays = 7;

    /// <summary>
    /// Also kept out of XML, and with no initializer it stays 0 until code assigns it.
    /// </summary>
    [global::System.Xml.Serialization.XmlIgnoreAttribute()]
    public long SupportReferenceDate;

    [global::System.ComponentModel.DefaultValueAttribute("05:00:00")]
    public string MissionResetTime;

    /// <summary>
    /// 2592000 seconds is 30 days.
    /// </summary>
    [global::System.ComponentModel.DefaultValueAttribute(2592000)]
    public long MissionDeleteDelaySeconds;

    /// <summary>
    /// Has no initializer, so it is null unless the XML supplies the list. GetServerLanguages and
    /// the three name lookups dereference it directly.
    /// </summary>
    public List<MDClientLanguage> ClientLanguages;

    public List<MDServerLanguage> ServerLanguages;

    public MDCollection<int, MDServerRegion> ServerRegions;

    public MDCollection<string, MDServerCountry> ServerCountries;

    public MDCollection<EScanSetting, MDScanSetting> ScanSettings;

    public MDCollection<EResourceType, MDResourceRecoverDiamondCost> ResourceRecoverDiamondCosts;

    public List<MDRateMyAppFuelRodTrigger> RateMyAppFuelRodTriggerCounts;

    /// <summary>
    /// Math and DefenseBoostValues start as fresh instances with their own defaults, so reading
    /// them before loading gives those defaults rather than null.
    /// </summary>
    public MDMathValues Math = new MDMathValues();

    public MDDefenseBoostValues DefenseBoostValues = new MDDefenseBoostValues();
    
    /// <summary>
    /// Returns one display name per server language, in ServerLanguages order. Each name is the
    /// NativeName of the first client language with the same ShortName, or else the server
    /// language's own Name. For example, with server languages A and B where only A has a matching
    /// client entry, the result is A's NativeName followed by B's Name.
    /// </summary>
    public string[] GetServerLanguages()
    {
        // The array is sized from ServerLanguages, so an empty list gives an empty array.
        string[] result = new string[ServerLanguages.Count];

        for (int i = 0; i < result.Length; i++)
        {   
            // FirstOrDefault scans ClientLanguages once per server language, so the first matching
            // entry wins when there are duplicates. The ShortName comparison is exact and
            // case-sensitive.
            MDClientLanguage clientLanguage = ClientLanguages.FirstOrDefault(el => el.ShortName == ServerLanguages[i].ShortName);
            if (clientLanguage != null)
            {
                result[i] = clientLanguage.NativeName;
            }
            else
            {
                result[i] = ServerLanguages[i].Name;
            }
        }

        return result;
    }

    /// <summary>
    /// Copies each region's Name in the collection's enumeration order. An empty collection gives
    /// an empty array; a null one throws.
    /// </summary>
    public string[] GetServerRegions()
    {
        List<string> serverRegions = new List<string>();
        foreach (MDServerRegion value in ServerRegions)
        {
            serverRegions.Add(value.Name);
        }
        return serverRegions.ToArray();
    }

    /// <returns> Null if the name was not found </returns>
    public string GetNativeClientLanguageNameByName(string _sName)
    {
        // Stays null and is returned only when no entry matches.
        string clientLanguage = null;

        // Matches the whole Locale string exactly and case-sensitively; the first entry wins on
        // duplicates.
        MDClientLanguage cl = ClientLanguages.FirstOrDefault(el => el.Locale == _sName);
        if (cl != null)
        {
            return cl.NativeName;
        }

        return clientLanguage;
    }

    /// <returns> Null if the shortName was not found </returns>
    public string GetNativeClientLanguageNameByShortName(string _sShortName)
    {
        // Finds the entry by ShortName, then looks it up again by that entry's Locale. If two
        // entries share a Locale, the name returned belongs to the first of them, which need not
        // be the entry found here.
        MDClientLanguage cl = ClientLanguages.FirstOrDefault(el => el.ShortName == _sShortName);
        if(cl != null)
        {
            return GetNativeClientLanguageNameByName(cl.Locale);
        }

        return null;
    }
    
    /// <returns> Null if the name was not found </returns>
    public string GetEnglishClientLanguageNameByName(string _sName)
    {
        // As in the native lookup, this null is the result on a miss.
        string clientLanguage = null;

        MDClientLanguage cl = ClientLanguages.FirstOrDefault(el => el.Locale == _sName);
        if (cl != null)
        {
            // EnglishName is the only name field on MDClientLanguage marked Localize.
            return cl.EnglishName;
        }

        return clientLanguage;
    }
}

/// <summary>
/// Asks for an app rating once the player has burned this many fuel rods.
/// </summary>
[global::System.Xml.Serialization.XmlTypeAttribute("RateMyAppFuelRodTrigger")]
public class MDRateMyAppFuelRodTrigger : MDIntCollectionItem
{
    public int AmountBurnedFuelRods;
}
}//namespace GameStaticData
