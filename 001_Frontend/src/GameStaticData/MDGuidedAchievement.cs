/*
 * Configures one guided achievement keyed by EAchievement: interrupt and priority flags, combat
 * guidance switches, a deferral behaviour and condition, completion step groups and buttons to
 * disable. Every field initializer matches its DefaultValue, and both lists start empty.
 */
using System.Collections.Generic;

namespace GameStaticData {
[global::System.Xml.Serialization.XmlTypeAttribute("GuidedAchievement")]
public class MDGuidedAchievement : MDCollectionItem<EAchievement>
{
    [global::System.ComponentModel.DefaultValueAttribute(false)]
    public bool InterruptingOthers = false;

    [global::System.ComponentModel.DefaultValueAttribute(false)]
    public bool IsInterruptable = false;
    
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int PriorityOrder = 0;
    
    [global::System.ComponentModel.DefaultValueAttribute(false)]
    public bool ShowGuideWindowInCombat = false;
    
    /// <summary>
    /// Normal is the first member of EDeferredBehaviour and None the first of EDeferredCondition,
    /// so both defaults equal their enum's zero value.
    /// </summary>
    [global::System.ComponentModel.DefaultValueAttribute(EDeferredBehaviour.Normal)]
    public EDeferredBehaviour DeferredBehaviour = EDeferredBehaviour.Normal;
    
    [global::System.ComponentModel.DefaultValueAttribute(EDeferredCondition.None)]
    public EDeferredCondition DeferredCondition = EDeferredCondition.None;
    
    [global::System.ComponentModel.DefaultValueAttribute(false)]
    public bool CombatResultScreenGuidance = false;
    
    public enum EDeferredBehaviour
    {
        Normal,
        DeferredLastStep,
    }
    
    public enum EDeferredCondition
    {
        None,
        TechLevelUpWindowClosed,
        BuildingLevelUpWindowClosed,
        CombatResultClosed,
    }

    /// <summary>
    /// XmlElement makes the items appear as repeated CompletionStepGroup elements directly inside
    /// the achievement, with no wrapping element. DisabledButtons works the same way with
    /// DisabledButton elements.
    /// </summary>
    [global::System.Xml.Serialization.XmlElementAttribute("CompletionStepGroup")]
    public List<MDGuidedAchievementStep> CompletionSteps = new List<MDGuidedAchievementStep>();
    
    [global::System.Xml.Serialization.XmlElementAttribute("DisabledButton")]
    public List<string> DisabledButtons = new List<string>();

    public MDGuidedAchievement()
    {
    }
}
}//namespace GameStaticData
