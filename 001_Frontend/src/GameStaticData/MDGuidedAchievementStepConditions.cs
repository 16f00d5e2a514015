/*
 * Defines the static-data shapes of guided achievement step conditions, one class per kind of
 * condition, all meant for XmlSerializer. Each class's parameterless constructor passes its own
 * EGuidedAchievementStepConditionType value to the MDGuidedAchievementStepCondition base, so the
 * kind comes from the class the XML type name resolves to, not from any serialized field. When
 * writing, XmlSerializer leaves out any field whose value equals its DefaultValue. On reading, an
 * absent field keeps whatever the constructor and field initializer left in it. The classes hold
 * only public fields and carry no logic of their own.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace GameStaticData
{
    /// <summary>
    /// The XmlType name is the name XmlSerializer uses for this class's XML type, so renaming the
    /// string changes which data maps here.
    /// </summary>
    [XmlTypeAttribute("RegionObjectInRange")]
    public class MDGuidedAchievementStepConditionRegionObjectInRange : MDGuidedAchievementStepCondition
    {
        [DefaultValue(0)]
        public Double Range;
        [DefaultValue(EResourceType.None)]
        public EResourceType ResourceType;
        [DefaultValue(0)]
        public int MinResourceAmount;
        [DefaultValue(0)]
        public int Amount;
        [DefaultValue(ENumericComparisonType.GreaterOrEqual)]
        public ENumericComparisonType AmountComparisonType = ENumericComparisonType.GreaterOrEqual;
        [DefaultValue(false)]
        public bool LevelOffsetsAbsolute;
        [DefaultValue(0)]
        public int MinLevelOffset;
        [DefaultValue(0)]
        public int MaxLevelOffset;
        [DefaultValue(false)]
        public bool IsConquerable;
        [DefaultValue(EAvmRegionObjectType.Any)]
        public EAvmRegionObjectType TerrainObjectType = EAvmRegionObjectType.Any;
        [DefaultValue(ERegionObjectCheckDirection.Any)]
        public ERegionObjectCheckDirection RegionObjectCheckDirection;

        /// <summary>
        /// The parameterless constructor is required for XmlSerializer to create the instance, and
        /// it is also where the condition kind is fixed.
        /// </summary>
        public MDGuidedAchievementStepConditionRegionObjectInRange() : base(EGuidedAchievementStepConditionType.RegionObjectInRange)
        {
        }
    }

    /// <summary>
    /// The fields mirror the RegionObjectInRange condition, but Range here is an int and an owner
    /// and object type select what is searched.
    /// </summary>
    [XmlTypeAttribute("RegionSupportableObjectInRange")]
    public class MDGuidedAchievementStepConditionRegionSupportableObjectInRange : MDGuidedAchievementStepCondition
    {
        /// <summary>
        /// Range starts at 10 both by initializer and by DefaultValue, so a stored 10 is omitted on
        /// write and still reads back as 10.
        /// </summary>
        [DefaultValue(10)]
        public int Range = 10;
        [DefaultValue(0)]
        public int Amount;
        [DefaultValue(ENumericComparisonType.GreaterOrEqual)]
        public ENumericComparisonType AmountComparisonType = ENumericComparisonType.GreaterOrEqual;
        [DefaultValue(ERegionSearchOwner.None)]
        public ERegionSearchOwner Owner;
        [DefaultValue(ERegionSearchObjectType.None)]
        public ERegionSearchObjectType ObjecType;
        [DefaultValue(ERegionObjectCheckDirection.Any)]
        public ERegionObjectCheckDirection RegionObjectCheckDirection;

        public MDGuidedAchievementStepConditionRegionSupportableObjectInRange() : base(EGuidedAchievementStepConditionType.RegionSupportableObjectInRange)
        {
        }
    }

    /// <summary>
    /// State and target filters are combined with level bounds, a fort check and a distance
    /// comparison in one condition.
    /// </summary>
    [XmlTypeAttribute("CombatState")]
    public class MDGuidedAchievementStepConditionCombatState : MDGuidedAchievementStepCondition
    {
        /// <summary>
        /// Any is the first member and so has the value 0, which matches the DefaultValue on
        /// CombatState without needing an initializer.
        /// </summary>
        public enum ECombatState
        {
            Any,
            None,
            Attack,
            AttackOver,
            Spectate,
            SpectateOver,
        }

        /// <summary>
        /// As a Flags enum, targets can be combined bitwise. For example, CampGrind | Fort is 4 |
        /// 32 = 36.
        /// </summary>
        [Flags]
        public enum ECombatTarget
        {
            /// <summary>
            /// Any is 0 and has no bit set, so it is also the value an unset CombatTarget field
            /// holds.
            /// </summary>
            Any = 0,
            None = 1 << 0,
            CampAny = 1 << 1,
            CampGrind = 1 << 2,
            CampProgress = 1 << 3,
            CampSpeedup = 1 << 4,
            Fort = 1 << 5,
            Outpost = 1 << 6,
            Player = 1 << 7,
            OwnPlayer = 1 << 8,
            CampBoss = 1 << 9,
            /// <summary>
            /// The members run from bit 0 to bit 10, so every listed combination fits well within
            /// an int.
            /// </summary>
            CampItem = 1 << 10,
        }

        [DefaultValue(ECombatState.Any)]
        public ECombatState CombatState;
        [DefaultValue(ECombatTarget.Any)]
        public ECombatTarget CombatTarget;

        [DefaultValue(false)]
        public bool LevelOffsetsAbsolute;
        [DefaultValue(0)]
        public int MinLevel;
        [DefaultValue(0)]
        public int MaxLevel;
        [DefaultValue(false)]
        public bool HasBetterFuelRodCheck;

        [DefaultValue(false)]
        public bool IsConquerableFort;

        [DefaultValue(0)]
        public Double Range;
        /// <summary>
        /// Unlike the other comparisons in this file, the range check defaults to LessOrEqual, and
        /// the initializer matches the DefaultValue.
        /// </summary>
        [DefaultValue(ENumericComparisonType.LessOrEqual)]
        public ENumericComparisonType RangeComparisionType = ENumericComparisonType.LessOrEqual;

        public MDGuidedAchievementStepConditionCombatState() : base(EGuidedAchievementStepConditionType.CombatState)
        {
        }
    }

    /// <summary>
    /// Neither field has a DefaultValue, so XmlSerializer writes both on every save.
    /// </summary>
    [XmlTypeAttribute("AchievementState")]
    public class MDGuidedAchievementStepConditionAchievementState : MDGuidedAchievementStepCondition
    {
        public EAchievement Achievement;
        /// <summary>
        /// The state type is borrowed from the nested enum of
        /// MDAchievementConditionAchievementState, so its members are defined there.
        /// </summary>
        public MDAchievementConditionAchievementState.EAchievementState State;

        public MDGuidedAchievementStepConditionAchievementState() : base(EGuidedAchievementStepConditionType.AchievementState)
        {
        }
    }

    [XmlTypeAttribute("CollectReward")]
    public class MDGuidedAchievementStepConditionCollectReward : MDGuidedAchievementStepCondition
    {
        [DefaultValue(false)]
        public bool IsRewardCollected;

        public MDGuidedAchievementStepConditionCollectReward() : base(EGuidedAchievementStepConditionType.CollectReward)
        {
        }
    }

    /// <summary>
    /// Flags, a direction, a radius band, a resource check and a move distance with its comparison
    /// method all sit together in this single condition.
    /// </summary>
    [XmlTypeAttribute("RegionMoveBase")]
    public class MDGuidedAchievementStepConditionRegionMoveBase : MDGuidedAchievementStepCondition
    {
        [DefaultValue(false)]
        public bool CheckFutureMove;
        [DefaultValue(false)]
        public bool CanMove;
        [DefaultValue(ERegionObjectCheckDirection.Any)]
        public ERegionObjectCheckDirection MoveBaseDirection;
        [DefaultValue(0)]
        public int RadiusMin;
        [DefaultValue(0)]
        public int RadiusMax;
        [DefaultValue(false)]
        public bool PlayerCanAffordMove;
        [DefaultValue(EResourcesCheck.NoCheck)]
        public EResourcesCheck ResourcesCheck;
        [DefaultValue(0)]
        public Double MoveDistance;
        [DefaultValue(false)]
        public bool BaseMoved;
        [DefaultValue(false)]
        public bool BaseAtDifferentCoordThanAtStart;
        /// <summary>
        /// The initializer matches the DefaultValue, so an omitted comparison method reads back as
        /// GreaterOrEqual.
        /// </summary>
        [DefaultValue(ENumericComparisonType.GreaterOrEqual)]
        public ENumericComparisonType MoveDistanceComparisionMethod = ENumericComparisonType.GreaterOrEqual;

        public MDGuidedAchievementStepConditionRegionMoveBase() : base(EGuidedAchievementStepConditionType.RegionMoveBase)
        {
        }
    }

    [XmlTypeAttribute("CombatResult")]
    public class MDGuidedAchievementStepConditionCombatResult : MDGuidedAchievementStepCondition
    {
        /// <summary>
        /// None to AttackerDefeated follow the simulation's result in order, so its value casts to
        /// this one.
        /// </summary>
        public enum ECombatResult
        {
            None,
            HQDestroyed,
            AttackerRetreated,
            AttackerDefeated,
            /// <summary>
            /// Any comes after AttackerDefeated and so has the value 4. A cast from the
            /// simulation's first four results never lands on it.
            /// </summary>
            Any,
        }

        /// <summary>
        /// The initializer makes Any the value when the field is absent; without it, an absent
        /// field would read back as None, which is 0.
        /// </summary>
        [DefaultValue(ECombatResult.Any)]
        public ECombatResult CombatResult = ECombatResult.Any;
        [DefaultValue(EResourceType.None)]
        public EResourceType ResourceType;
        [DefaultValue(0)]
        public int ResourceAmount;
        [DefaultValue(ENumericComparisonType.GreaterOrEqual)]
        public ENumericComparisonType ResourceAmountComparisonType = ENumericComparisonType.GreaterOrEqual;

        public MDGuidedAchievementStepConditionCombatResult() : base(EGuidedAchievementStepConditionType.CombatResult)
        {
        }
    }

    /// <summary>
    /// Its fields match those of CombatCanPlayOut member for member, so the two conditions can be
    /// written the same way in the data.
    /// </summary>
    [XmlTypeAttribute("CombatPlayedOut")]
    public class MDGuidedAchievementStepConditionCombatPlayedOut : MDGuidedAchievementStepCondition
    {
        [DefaultValue(0)]
        public int IMdId;
        [DefaultValue(ECombatPlayOutAmountCheck.Amount)]
        public ECombatPlayOutAmountCheck PlayOutAmountCheck;
        [DefaultValue(0)]
        public int Amount;
        [DefaultValue(ECombatPlayOutType.Any)]
        public ECombatPlayOutType CombatPlayOutType;

        public MDGuidedAchievementStepConditionCombatPlayedOut() : base(EGuidedAchievementStepConditionType.CombatPlayedOut)
        {
        }
    }

    /// <summary>
    /// Only the constructor's condition type tells this class apart from CombatPlayedOut.
    /// </summary>
    [XmlTypeAttribute("CombatCanPlayOut")]
    public class MDGuidedAchievementStepConditionCombatCanPlayOut : MDGuidedAchievementStepCondition
    {
        [DefaultValue(0)]
        public int IMdId;
        [DefaultValue(ECombatPlayOutAmountCheck.Amount)]
        public ECombatPlayOutAmountCheck PlayOutAmountCheck;
        [DefaultValue(0)]
        public int Amount;
        [DefaultValue(ECombatPlayOutType.Any)]
        public ECombatPlayOutType CombatPlayOutType;

        public MDGuidedAchievementStepConditionCombatCanPlayOut() : base(EGuidedAchievementStepConditionType.CombatCanPlayOut)
        {
        }
    }

    /// <summary>
    /// It pairs a play-out type and IMdId with a selected or unselected flag.
    /// </summary>
    [XmlTypeAttribute("CombatPlayOutSelection")]
    public class MDGuidedAchievementStepConditionCombatPlayOutSelection : MDGuidedAchievementStepCondition
    {
        [DefaultValue(ECombatPlayOutType.Any)]
        public ECombatPlayOutType CombatPlayOutType;
        [DefaultValue(0)]
        public int IMdId;
        [DefaultValue(false)]
        public bool IsSelected;

        public MDGuidedAchievementStepConditionCombatPlayOutSelection() : base(EGuidedAchievementStepConditionType.CombatPlayOutSelection)
        {
        }
    }

    /// <summary>
    /// The single flag defaults to false, so XmlSerializer writes it only when it is true.
    /// </summary>
    [XmlTypeAttribute("CombatTWState")]
    public class MDGuidedAchievementStepConditionCombatTWState : MDGuidedAchievementStepCondition
    {
        [DefaultValue(false)]
        public bool TacticalWeaponResourceColleceted;

        public MDGuidedAchievementStepConditionCombatTWState() : base(EGuidedAchievementStepConditionType.CombatTWState)
        {
        }
    }

    /// <summary>
    /// It selects one of two checks through a nested enum.
    /// </summary>
    [XmlTypeAttribute("LetGoHack")]
    public class MDGuidedAchievementStepConditionLetGoHack : MDGuidedAchievementStepCondition
    {
        public enum ELetGoHackCheck
        {
            FortScouted,
            AvmWindowOpened,
        }

        /// <summary>
        /// LetGoHackCheck has no DefaultValue, so it is always written. When it is absent on read,
        /// it stays at FortScouted, the enum's 0 value.
        /// </summary>
        public ELetGoHackCheck LetGoHackCheck;

        public MDGuidedAchievementStepConditionLetGoHack() : base(EGuidedAchievementStepConditionType.LetGoHack)
        {
        }
    }
}
