/*
 * Describes a mission condition on conquered forts, which the constructor tags FortsConquered.
 * GetMaxProgress reports Amount, 1 by default, as the progress target.
 */
namespace GameStaticData {
public class MDMissionConditionFortsConquered : MDMissionCondition
{
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int                      StartLevelOffset;

    [global::System.ComponentModel.DefaultValueAttribute(1)]
    public int                      Amount = 1;
    
    [global::System.ComponentModel.DefaultValueAttribute(ENumericComparisonType.GreaterOrEqual)]
    public ENumericComparisonType	ComparisonType = ENumericComparisonType.GreaterOrEqual;
    
    public MDMissionConditionFortsConquered() : 
            base(EMissionCondition.FortsConquered)
    {
    }
    
    /// <summary>
    /// An Amount of 5 gives a max progress of 5. The int widens to long, and zero or negative
    /// amounts pass through unchanged.
    /// </summary>
    public override long GetMaxProgress()
    {
    
       return Amount;
    }
}
}//namespace GameStaticData
