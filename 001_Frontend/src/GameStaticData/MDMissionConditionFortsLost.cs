/*
 * Has the same shape as the conquered-forts condition but is tagged FortsLost. Amount defaults to
 * 1 and ComparisonType to GreaterOrEqual.
 */
namespace GameStaticData {
public class MDMissionConditionFortsLost : MDMissionCondition
{
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int                      StartLevelOffset;

    [global::System.ComponentModel.DefaultValueAttribute(1)]
    public int                      Amount = 1;
    
    [global::System.ComponentModel.DefaultValueAttribute(ENumericComparisonType.GreaterOrEqual)]
    public ENumericComparisonType   ComparisonType = ENumericComparisonType.GreaterOrEqual;
    
    public MDMissionConditionFortsLost() : 
            base(EMissionCondition.FortsLost)
    {
    }
    
    public override long GetMaxProgress()
    {
       // The int Amount widens to long, so 3 gives 3.
       return Amount;
    }
}
}//namespace GameStaticData
