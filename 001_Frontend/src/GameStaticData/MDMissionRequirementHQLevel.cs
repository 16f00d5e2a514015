/*
 * Requires an HQ level and is tagged HQLevel through the base constructor. Level defaults to 1 and
 * ComparisonType to Equal.
 */
namespace GameStaticData {
public class MDMissionRequirementHQLevel : MDMissionRequirement
{
    [global::System.ComponentModel.DefaultValueAttribute(1)]
    public int                      Level = 1;
    
    [global::System.ComponentModel.DefaultValueAttribute(ENumericComparisonType.Equal)]
    public ENumericComparisonType	ComparisonType = ENumericComparisonType.Equal;
    
    public MDMissionRequirementHQLevel() : 
            base(EMissionRequirement.HQLevel)
    {
    }
}
}//namespace GameStaticData
