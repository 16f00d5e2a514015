/*
 * Requires a given FTUE progress step and is tagged FTUEStep through the base constructor.
 * ComparisonType defaults to Equal.
 */
namespace GameStaticData {
public class MDMissionRequirementFTUEStep : MDMissionRequirement
{
    [global::System.ComponentModel.DefaultValueAttribute(EFTUEProgress.GameStart)]
    public EFTUEProgress	        FTUEProgress;
    
    [global::System.ComponentModel.DefaultValueAttribute(ENumericComparisonType.Equal)]
    public ENumericComparisonType	ComparisonType = ENumericComparisonType.Equal;
    
    
    public MDMissionRequirementFTUEStep() : 
            base(EMissionRequirement.FTUEStep)
    {
    }
}
}//namespace GameStaticData
