/*
 * Highlight record for targets in the game world, such as bases, camps, resource fields,
 * buildings, transporters and combat lanes, plus filters that narrow the target: level offsets,
 * resource amounts, building state, move-base radii, range, owner and comparison modes. The
 * constructor tags the base HighlightType as WorldElement. Every field carries a DefaultValue, so
 * XmlSerializer leaves a field out whenever it equals that value. Where the default is not the
 * type's zero, an initializer keeps an omitted field at that value when it is read back.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace GameStaticData
{
    [XmlType("WorldElement")]
    public class MDGuidedAchievementHighlightWorldElement : MDGuidedAchievementHighlight
    {
        /// <summary>
        /// A bit set: XmlSerializer writes a Flags enum as space-separated names, so OwnBase |
        /// CampAny, which is 1 | 4 = 5, appears in XML as "OwnBase CampAny".
        /// </summary>
        [DefaultValue(EWorldElement.None)]
        public EWorldElement WorldElement;

        [DefaultValue(EWorldElementHighlightType.Info)]
        public EWorldElementHighlightType WorldElementHighlightType;

        /// <summary>
        /// Written to XML only when true.
        /// </summary>
        [DefaultValue(false)]
        public bool WorldElementHighlightForceClickGuidance;

        [DefaultValue(0)]
        public int Amount;

        /// <summary>
        /// Typed as EUnitType rather than int, so the XML holds an EUnitType member name here
        /// despite the field name.
        /// </summary>
        [DefaultValue(EUnitType.None)]
        public EUnitType UnitMDBuildingId;

        [DefaultValue(EBaseSelectionUpgradeability.Any)]
        public EBaseSelectionUpgradeability Upgradeability;

        /// <summary>
        /// Reuses the construction-state enum of the BaseBuildingConstructionState condition, so
        /// both share one list of values and a change to that enum applies here too.
        /// </summary>
        [DefaultValue(MDGuidedAchievementStepConditionBaseBuildingConstructionState.EBuildingConstructionState.Any)]
        public MDGuidedAchievementStepConditionBaseBuildingConstructionState.EBuildingConstructionState BuildingConstructionState;

        [DefaultValue(0)]
        public int Level;

        [DefaultValue(EResourceType.None)]
        public EResourceType ResourceType;

        [DefaultValue(0)]
        public int MinResourceAmount;

        [DefaultValue(false)]
        public bool LevelOffsetsAbsolute;

        [DefaultValue(0)]
        public int MinLevelOffset;

        [DefaultValue(0)]
        public int MaxLevelOffset;

        [DefaultValue(false)]
        public bool CanBeConquered;

        [DefaultValue(0)]
        public int MoveBaseMinRadius;

        [DefaultValue(0)]
        public int MoveBaseMaxRadius;

        [DefaultValue(ERegionObjectCheckDirection.Any)]
        public ERegionObjectCheckDirection CheckDirection;

        [DefaultValue(EResourcesCheck.NoCheck)]
        public EResourcesCheck ResourcesCheck;

        [DefaultValue(0)]
        public int Range;

        [DefaultValue(ERegionSearchOwner.None)]
        public ERegionSearchOwner SupportableOwner;

        [DefaultValue(ERegionSearchObjectType.None)]
        public ERegionSearchObjectType SupportableObjectType;

        [DefaultValue(0)]
        public int CombatLaneId;

        /// <summary>
        /// -1 is both DefaultValue and initializer: a -1 is left out when writing, and the
        /// initializer restores it on reading; without the initializer an omitted element would
        /// come back as 0.
        /// </summary>
        [DefaultValue(-1)]
        public int BuildingMDBuildingId = -1;

        /// <summary>
        /// The initializer matters because DefaultValue only controls writing; without it an
        /// omitted element would read back as the enum's zero member instead of GreaterOrEqual.
        /// </summary>
        [DefaultValue(ENumericComparisonType.GreaterOrEqual)]
        public ENumericComparisonType ComparisonTypeAmount = ENumericComparisonType.GreaterOrEqual;

        [DefaultValue(ENumericComparisonType.GreaterOrEqual)]
        public ENumericComparisonType ComparisonTypeLevel = ENumericComparisonType.GreaterOrEqual;

        /// <summary>
        /// Public and parameterless, which XmlSerializer needs to create the object before filling
        /// its fields.
        /// </summary>
        public MDGuidedAchievementHighlightWorldElement()
            : base(EGuidedAchievementHighlightType.WorldElement)
        {
        }

        /// <summary>
        /// multiple targeting --> gold target, everything else within the second one are red targets
        ///                        only the first one will have a defining visual InGame (text, arrow, whatever) so it is always reachable
        ///                        all the rest are just highlighted
        ///                        During move base the 2nd is always the center.
        /// </summary>
        [Flags]
        public enum EWorldElement : long
        {
            /// <summary>
            /// With Flags, None is the empty set; HasFlag(None) is true for every value, so test
            /// for None by equality.
            /// </summary>
            None                                                       = 0,
	        /// <summary>
	        /// Each member below takes its own single bit, 0 through 40, so any mix combines with |
	        /// without overlap.
	        /// </summary>
	        OwnBase                                                    = 1L << 0,
	        EnemyPlayerBase                                            = 1L << 1,
	        CampAny                                                    = 1L << 2,
	        CampGrind                                                  = 1L << 3,
	        CampProgress                                               = 1L << 4,
	        CampSpeedup                                                = 1L << 5,
	        Fort                                                       = 1L << 6,
	        Ouptpost                                                   = 1L << 7,
	        POI                                                        = 1L << 8,
	        ResourceFieldAny                                           = 1L << 9,
	        ResourceFieldGrind                                         = 1L << 10,
	        ResourceFieldProgress                                      = 1L << 11,
	        ResourceFieldSpeedup                                       = 1L << 12,
	        Headquarters                                               = 1L << 13,
	        AnyBuilding                                                = 1L << 14,
	        Building                                                   = 1L << 15,
            MovableLocation                                            = 1L << 16,
            SupportableObject                                          = 1L << 17,
            DefenseUnit                                                = 1L << 18,
            TransporterOffense                                         = 1L << 19,
            TransporterOffenseAllFilled                                = 1L << 20,
            TransporterOffenseAllFilledMinusOneWith1AssaultSquad       = 1L << 21,
            TransporterOffenseAllFilledMinusOneWith2AssaultSquad       = 1L << 22,
            TransporterOffenseAllFilledMinusOneWith2AssaultSquadMinusOneWith1Grenadier = 1L << 23,
            TransporterOffenseAllEmpty                                 = 1L << 24,
            TransporterOffenseUnitSlotPlusAssaultSquad                 = 1L << 25,
            TransporterOffenseUnitSlotPlusGrenadier                    = 1L << 26,
            TransporterOffenseUnitSlotAllEmptyAdd                      = 1L << 27,
            TransporterOffenseOneFilled                                = 1L << 28,
            TransporterDefense                                         = 1L << 29,
            TransporterDefenseUnitSlotAllEmptyAdd                      = 1L << 30,
            /// <summary>
            /// From this bit upward the values no longer fit in a positive 32-bit int, since 1L
            /// &lt;&lt; 31 is 2147483648, which is why the enum is backed by long.
            /// </summary>
            CombatLaneHQ                                               = 1L << 31,
            CombatLaneHQAdjacent                                       = 1L << 32,
            CombatLaneGuards                                           = 1L << 33,
            CombatLaneId                                               = 1L << 34,
            CombatRowGuards                                            = 1L << 35,
            BaseValid2x2FieldLast4Rows                                 = 1L << 36,
            BaseValid1x1FieldBelowHQ                                   = 1L << 37,
            CombatEveryEnemy                                           = 1L << 38,
            CampBoss                                                   = 1L << 39,
            /// <summary>
            /// Bits 41 to 63 are still free for new members.
            /// </summary>
            CampItem                                                   = 1L << 40,
        }

        public enum EWorldElementHighlightType
        {
            /// <summary>
            /// Info is zero and the DefaultValue, so it is never written.
            /// </summary>
            Info,
            CallToAction,
            /// <summary>
            /// MoveBuilding is 2; appending after it leaves the existing numbers unchanged.
            /// </summary>
            MoveBuilding,
        }
    }
}
