/*
 * Describes counter-attack tuning loaded through XmlSerializer: attack chances and their growth
 * per hour, playout delays and caps, lookup tables by control ratio, conquered time and forts per
 * player, and army setups. Each army setup has an integer id and a list of weighted variations. A
 * variation gives command points, the tactical weapons it may use, and units keyed by unit type
 * with a level increase chance. The types hold data only.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace GameStaticData
{
    // UnitsType
    [XmlType("CounterAttackUnit")]
    public class MDCounterAttackUnits : MDCollectionItem<EUnitType>
    {
        /// <summary>
        /// The serializer leaves this value out when it is 0, which is also the field's starting
        /// value.
        /// </summary>
        [DefaultValue(0)]
        public Double LevelIncreaseChance;
    }


    //ArmyComposition
    [XmlType("ArmyVariation")]
    public class MDCounterAttackArmyVariation
    {
        public Int32 VariationWeight;
        public Int16 CommandPoints;

        /// <summary>
        /// Units and weapons start as empty collections, so a variation loaded without those
        /// elements still has non-null members.
        /// </summary>
        public MDCollection<EUnitType, MDCounterAttackUnits> Units = new MDCollection<EUnitType, MDCounterAttackUnits>();
        public List<ETacticalWeapon> AvailableTacticalWeapons = new List<ETacticalWeapon>();
    }

    [XmlType("ArmySetup")]
    public class MDCounterAttackArmySetupItem : MDIntCollectionItem
    {
        public List<MDCounterAttackArmyVariation> Variations = new List<MDCounterAttackArmyVariation>();
    }

    [XmlType("CounterAttacksPerHour")]
    public class MDCounterAttacksPerHourItem
    {
        /// <summary>
        /// Table rows are read and written as attributes of one element, not as child elements.
        /// </summary>
        [XmlAttribute]
        public Double NPCControlRatio;
        [XmlAttribute]
        public Int32 AttackAmount;
    }

    [XmlType("ConqueredTimePriority")]
    public class MDConqueredTimePriorityItem
    {
        [XmlAttribute]
        public Double TimeMinutes;
        [XmlAttribute]
        public Double PriorityPercent;
    }

    [XmlType("FortsPerPlayerPriority")]
    public class MDFortsPerPlayerPriorityItem
    {
        [XmlAttribute]
        public Double AmountPerPlayer;
        [XmlAttribute]
        public Double PriorityPercent;
    }

    [XmlType("CounterAttack")]
    public class MDCounterAttack
    {
        internal static void VersionChangeReset()
        {
        }

        public Double AttackBaseChance;
        public Double AttackChanceIncreasePerHour;
        public Double InitialAttackChance;
        public Int32 CounterAttackMaxAmountForInitialChance;
        public Int32 AttackDelaySeconds;
        public Int32 FirstUnitPlayoutDelaySteps;
        public Int32 UnitPlayoutDelayStepsPerApOnGrid;
        public Int32 TacticalWeaponPlayoutDelayMinSteps;
        public Int32 TacticalWeaponPlayoutDelayMaxSteps;
        public Int32 TacticalWeaponPlayoutAreaCap;
        public Double RowDangerFactor;
        public Int32 GuidedAttackPlayoutInterval;
        public Int32 LowAllianceMemberModifier;
        public Double FirstAttackLevelIncrease;
        public Double ConsecutiveAttackLevelIncrease;

        /// <summary>
        /// These three tables have no initializer and stay null when their element is absent from
        /// the XML.
        /// </summary>
        public List<MDCounterAttacksPerHourItem> CounterAttacksPerHourTable;
        public List<MDConqueredTimePriorityItem> ConqueredTimePriorityTable;
        public List<MDFortsPerPlayerPriorityItem> FortsPerPlayerPriorityTable;

        public MDCollection<MDCounterAttackArmySetupItem> ArmySetups = new MDCollection<MDCounterAttackArmySetupItem>();
    }
}
