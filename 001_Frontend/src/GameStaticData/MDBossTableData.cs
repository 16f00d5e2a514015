/*
 * Describes one boss entry, keyed through MDIntCollectionItem, with its level, variation, loot,
 * spawn delay bounds and newbie data. All instances share two private static caches: a sequence
 * list and its comparison. Reset clears both, and VersionChangeReset only forwards to Reset, so
 * after either call whatever fills the caches must rebuild them from nothing.
 */
using System;
using System.Collections.Generic;

namespace GameStaticData {
[global::System.Xml.Serialization.XmlTypeAttribute("BossTableData")]
public class MDBossTableData : MDIntCollectionItem
{
    public double               Level;
    public ENPCCampUnitVariation Variation;
    public MDItemReference      LootItem;
    public int                  AttackLevelRequierement;
    public int                  SequenceNumber;
    
    /// <summary>
    /// DefaultValue(0) lets XmlSerializer skip writing a zero delay. Zero is also the field's own
    /// starting value, so an omitted element reads back as 0.
    /// </summary>
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int                  SpawnDelaySecodsMin;

    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int                  SpawnDelaySecodsMax;
    
    public MDNewbieBossData     NewbieBossData;

    [global::System.Xml.Serialization.XmlIgnoreAttribute()]
    static List<MDBossTableData> s_lBossSequence;

    static Comparison<MDBossTableData> s_BossSequenceComparison;

    
    public MDBossTableData()
    {}
    
    public static void Reset()
    {
        s_BossSequenceComparison = null;
        s_lBossSequence = null;
    }

    internal static void VersionChangeReset()
    {
        Reset();
    }
}
}//namespace GameStaticData
