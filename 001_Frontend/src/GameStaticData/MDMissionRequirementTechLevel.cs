/*
 * Requires a tech level and is tagged TechLevel through the base constructor. Level defaults to 1
 * and ComparisonType to Equal.
 */
namespace GameStaticData {
public class MDMissionRequirementTechLevel : MDMissionRequirement
{
    [global::System.ComponentModel.DefaultValueAttribute(1)]
    public int                      Level = 1;
    
    [global::System.ComponentModel.DefaultValueAttribute(ENumericComparisonType.Equal)]
    public ENumericComparisonType	ComparisonType = ENumericComparisonType.Equal;
    
    public MDMissionRequirementTechLevel() : 
            base(EMissionRequirement.TechLevel)
    {
    }
}
}//namespace GameStaticData
