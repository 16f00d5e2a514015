using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace GameStaticData
{
    /// <summary>
    /// Serialized under the element name "Step".
    /// </summary>
    [XmlType("Step")]
    public class MDGuidedAchievementStep
    {
        [DefaultValue(EActionOnEnterStep.None)]
        public EActionOnEnterStep ActionOnEnterStep;

        /// <summary>
        /// Initializer true matches DefaultValue(true); a missing element therefore reads as true,
        /// not false.
        /// </summary>
        [DefaultValue(true)]
        public bool ActionOnEnterStepDoOnce = true;

        [DefaultValue(false)]
        public bool ForceClickGuidance = false;

        /// <summary>
        /// used when the verification fails in any way, for example the player performed an unexpected action.
        /// </summary>
        [DefaultValue(EFallbackBehaviour.OneStepBack)]
        public EFallbackBehaviour FallbackBehaviour;

        /// <summary>
        /// Only active if FallbackBehaviour.TargetStep
        /// </summary>
        [DefaultValue(0)]
        public int FallbackTargetStep;

        /// <summary>
        /// Completion conditions are always concatenated with AND!
        /// add multiple StepCompletionConditions to the same group to concatenate with OR
        ///
        ///              StepCompletionConditions.[0]  |   AND  |   StepCompletionConditions.[1]
        ///           A  |   OR   |   A 
        ///           A  |   OR   |   B   
        ///           B  |   OR   |   A 
        ///           B  |   OR   |   B  
        /// </summary>
        [XmlElement("StepCompletionConditionGroup")]
        public List<MDGuidedAchievementStepConditionGroup> StepCompletionConditions = new List<MDGuidedAchievementStepConditionGroup>();

        /// <summary>
        /// Stay conditions are always concatenated with AND!
        /// add multiple StepCompletionConditions to the same group to concatenate with OR
        ///
        ///              StepCompletionConditions.[0]  |   AND  |   StepCompletionConditions.[1]
        ///           A  |   OR   |   A 
        ///           A  |   OR   |   B   
        ///           B  |   OR   |   A 
        ///           B  |   OR   |   B  
        /// </summary>
        [XmlElement("StepStayConditionGroup")]
        public List<MDGuidedAchievementStepConditionGroup> StepStayConditions = new List<MDGuidedAchievementStepConditionGroup>();

        /// <summary>
        /// Created up front so a step with no Highlights element still has a non-null group.
        /// </summary>
        [XmlElement("Highlights")]
        public MDGuidedAchievementHighlightGroup Highlights = new MDGuidedAchievementHighlightGroup();

        [XmlElement("Visuals")]
        public MDGuidedAchievementStepVisuals Visuals = new MDGuidedAchievementStepVisuals();

        /// <summary>
        /// Serialized by name; enum names must stay stable for existing data.
        /// </summary>
        public enum EActionOnEnterStep
        {
            None,
            ForceFinishCurrentGuide,
            TriggerGuidedCounterAttack1,
            TriggerGuidedCounterAttack2,
            TriggerGuidedCounterAttack3,
            SetMoveBaseZoom,
            UpdateAchievements,
            FinishAllFreeSpeedupConstrutions
        }

        /// <summary>
        /// OneStepBack is the zero value and the default; TargetStep uses FallbackTargetStep.
        /// </summary>
        public enum EFallbackBehaviour
        {
            OneStepBack,
            Restart,
            TargetStep
        }
    }
}
