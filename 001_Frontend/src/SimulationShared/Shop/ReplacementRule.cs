/*
 * Plain data for a shop item's replacement: target, condition type and parameter string.
 */
using GameStaticData;
using System;

namespace SimulationShared.Shop
{
    public class ReplacementRule
    {
        public String ReplaceWith;
        public EReplaceRuleConditionType Condition;
        public String Parameters;
    }
}
