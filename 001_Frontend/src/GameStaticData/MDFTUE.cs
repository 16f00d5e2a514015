/*
 * Defines FTUE setup data loaded through XmlSerializer. MDFTUE is the root: it holds movement and
 * cost numbers, the progress steps at which features turn on, and keyed collections of UI unlocks,
 * phases and fog bubbles. Each phase is keyed by progress and sets the current fog bubble, cleanup
 * and fog flags, and camps keyed by camp id. A camp gives a type, two variations, a level,
 * respawn, a spawn bubble and a loot item.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace GameStaticData
{
    [XmlType("CampData")]
    public class MDFTUEPhaseCampData : MDCollectionItem<EPersonalCampID>
    {
        public ENPCBaseType Type;

        public ENPCCampUnitVariation VariationA;
        public ENPCCampUnitVariation VariationB;

        public Double Level;

        [DefaultValue(false)]
        public Boolean Respawn;

        [DefaultValue(EFOWBubble.None)]
        public EFOWBubble SpawnRemote = EFOWBubble.None;

        public MDItemReference LootItem;
    }


    [XmlType("PhaseData")]
    public class MDFTUEPhaseData : MDCollectionItem<EFTUEProgress>
    {
        public EFOWBubble CurrentBubble;

        /// <summary>
        /// -1 is both the initializer and the serializer default, so absent XML yields -1 and -1 is
        /// never written.
        /// </summary>
        [DefaultValue(-1)]
        public Int32 ShowBlockerIndex = -1;

        [DefaultValue(false)]
        public Boolean CleanupPreviousCamps;

        [DefaultValue(false)]
        public Boolean CleanupRuins;

        /// <summary>
        /// Unlike its neighbours, this field has no DefaultValue, so the serializer writes it even
        /// when it is false.
        /// </summary>
        public Boolean NoFOWinNewbieArea;

        [DefaultValue(false)]
        public Boolean NoFOW;

        [DefaultValue(false)]
        public Boolean DoNotConsumeItemsAfterLostCombat;

        public MDCollection<EPersonalCampID, MDFTUEPhaseCampData> Camps = new MDCollection<EPersonalCampID, MDFTUEPhaseCampData>();
    }


    [XmlType("FOWBubbleData")]
    public class MDFOWBubbleData : MDCollectionItem<EFOWBubble>
    {
        /// <summary>
        /// The fog radius per bubble is read from an attribute.
        /// </summary>
        [XmlAttribute]
        public Single FOWRadius;
    }


    [XmlType("UIUnlock")]
    public class MDUIUnlock : MDCollectionItem<EUIUnlockableComponents>
    {
        [XmlAttribute]
        public EFTUEProgress Phase;
    }


    [XmlType("FTUE")]
    public class MDFTUE
    {
        /* ------------------------------
         * GAME MECHANICS
         * ------------------------------
         */
        public Int32 GuidedMoveOptimalDistance;
        public Int32 GuidedMoveMinimalDistance;

        public Int32 BaseMoveCost;

        /// <summary>
        /// Serialization default 4 is matched by the initializer, so an object built in code and
        /// omitted XML both start at 4 and writes are skipped only at 4.
        /// </summary>
        [DefaultValue(4)]
        public Int32 BuildingOrUnitInfoLevelAvailable = 4;

        /// <summary>
        /// These thresholds have initializers but no DefaultValue, so the values here stand when
        /// the XML omits them and they are always written out.
        /// </summary>
        public EFTUEProgress ScanItemCampsFeatureEnable = EFTUEProgress.S4_AfterDefeatLastCamps;

        public EFTUEProgress TerritoryGamePlayEnabled = EFTUEProgress.S6_AfterBossBattle7;

        public EFTUEProgress BaseMoveReducedCost = EFTUEProgress.S4_AfterUseConsumableAndKillBossCamp4;

        /* ------------------------------
         * GAME MECHANICS
         * ------------------------------
         */

        public MDCollection<EUIUnlockableComponents, MDUIUnlock> UIUnlocks = new MDCollection<EUIUnlockableComponents, MDUIUnlock>();

        public MDCollection<EFTUEProgress, MDFTUEPhaseData> Phases = new MDCollection<EFTUEProgress, MDFTUEPhaseData>();

        public MDCollection<EFOWBubble, MDFOWBubbleData> FOWBubbles = new MDCollection<EFOWBubble, MDFOWBubbleData>();
    }
}
