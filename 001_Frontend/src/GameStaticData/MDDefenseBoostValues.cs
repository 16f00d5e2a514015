/*
 * Holds defense boost tuning numbers. Every field's initializer equals its DefaultValue, so a new
 * instance, an omitted XML element and a value the serializer skipped writing all give the same
 * number. MDGlobals creates one instance by default.
 */
namespace GameStaticData {
public class MDDefenseBoostValues
{
    /// <summary>
    /// With no initializer this field starts at 0, which matches its DefaultValue.
    /// </summary>
    [global::System.ComponentModel.DefaultValueAttribute(0d)]
    public double SegmentBaseValuePercent1;
    
    [global::System.ComponentModel.DefaultValueAttribute((double)7.5)]
    public double RangeMax = 7.5;
    
    [global::System.ComponentModel.DefaultValueAttribute(20)]
    public int ConquerBonusPercent = 20;
    
    [global::System.ComponentModel.DefaultValueAttribute((double)75)]
    public double SpawnCampThresholdPercent = 75;
    
    /// <summary>
    /// 900 seconds is 15 minutes.
    /// </summary>
    [global::System.ComponentModel.DefaultValueAttribute(900)]
    public int DeclineIntervalSeconds = 900;
    
    [global::System.ComponentModel.DefaultValueAttribute(1)]
    public int DeclinePercent = 1;
    
    /// <summary>
    /// The five OwnedFieldsLimitPercent defaults rise 10, 50, 70, 85, 100, and the six
    /// SegmentBaseValuePercent defaults rise 0, 1, 10, 30, 60, 100. This class only stores the two
    /// series and pairs none of them.
    /// </summary>
    [global::System.ComponentModel.DefaultValueAttribute((double)10)]
    public double OwnedFieldsLimitPercent1 = 10;
    
    [global::System.ComponentModel.DefaultValueAttribute((double)50)]
    public double OwnedFieldsLimitPercent2 = 50;
    
    [global::System.ComponentModel.DefaultValueAttribute((double)1)]
    public double SegmentBaseValuePercent2 = 1;
    
    [global::System.ComponentModel.DefaultValueAttribute((double)70)]
    public double OwnedFieldsLimitPercent3 = 70;
    
    [global::System.ComponentModel.DefaultValueAttribute((double)10)]
    public double SegmentBaseValuePercent3 = 10;
    
    [global::System.ComponentModel.DefaultValueAttribute((double)85)]
    public double OwnedFieldsLimitPercent4 = 85;
    
    [global::System.ComponentModel.DefaultValueAttribute((double)30)]
    public double SegmentBaseValuePercent4 = 30;
    
    [global::System.ComponentModel.DefaultValueAttribute((double)100)]
    public double OwnedFieldsLimitPercent5 = 100;
    
    [global::System.ComponentModel.DefaultValueAttribute((double)60)]
    public double SegmentBaseValuePercent5 = 60;
    
    [global::System.ComponentModel.DefaultValueAttribute((double)100)]
    public double SegmentBaseValuePercent6 = 100;
    
    public MDDefenseBoostValues()
    {
    }
}
}//namespace GameStaticData
