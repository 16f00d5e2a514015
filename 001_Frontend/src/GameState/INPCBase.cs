using SyraLin.Network;
using System;
using System.Collections.Generic;
namespace GameState
{
    /// <summary>
    /// The interface for the NPC base server entity.
    /// </summary>
    public interface INPCBase
    {
        /// <summary>
        /// Returns the base id.
        /// </summary>
        long Id { get; }

        /// <summary>
        /// Returns <c>true</c>, if the NPC Camp is visible on the region, otherwise <c>false</c>
        /// </summary>
        bool IsVisibleOnRegion { get; }

        /// <summary>
        /// Returns the NPC center position (index) on the region.
        /// </summary>
        uint Position { get; }

        /// <summary>
        /// Returns the NPC center position (index) 
        /// from where fire units project thier fire vector
        /// </summary>
        uint PositionImpact { get; }

        /// <summary>
        /// Returns the seed for the buildings positions.
        /// </summary>
        int Seed { get; }

        /// <summary>
        /// Returns the NPC level. Note that not all NPC bases have a level != zero.
        /// </summary>
        byte Level { get; }

        /// <summary>
        /// Returns the current healthstate of the base.
        /// </summary>
        float Health { get; }

        /// <summary>
        /// Returns the ID of the current attack directed to this base.
        /// </summary>
        long IncomingAttackId { get; }

        /// <summary>
        /// Returns the ID of the current attack originating from this base.
        /// </summary>
        long OutgoingAttackId { get; }

        /// <summary>
        /// Returns the type of this NPC base.
        /// </summary>
        byte Type { get; }

        /// <summary>
        /// Returns <c>true</c> when we have been attacked recently.
        /// </summary>
        bool HasBeenAttackedRecently { get; }

        /// <summary>
        /// Returns the step this NPC base is (or was) combat active.
        /// </summary>
        long LastCombatStep { get; }

        /// <summary>
        /// Returns <c>true</c>, if the defensive structures on this NPC base have been hit already.
        /// </summary>
        bool IsDamaged { get; }

        /// <summary>
        /// Returns the amount of grind resource accounted to the last attacker and under his ownership from
        /// the last successful attack on an NPCBase.
        /// </summary>
        long AmountLootedGrind { get; }

        /// <summary>
        /// Returns the amount of signalium fuel accounted to the last attacker and under his ownership from
        /// the last successful attack on an NPCBase.
        /// </summary>
        long AmountLootedSpeedup { get; }

        /// <summary>
        /// Returns the id of the specialized item the player has found during this attack
        /// </summary>
        short IdMDItemLoot { get; }

        /// <summary>
        /// Returns the priority to attack the NPC based on the relative influence
        /// of the other npc bases surrounding it.
        /// </summary>
        long ClaimTerritoryPriority { get; }


        /// <summary>
        /// Returns the owning player id (if this is a conquered NPC base).
        /// </summary>
        long OwnerPlayerId { get; }

        /// <summary>
        /// Returns the owning player's base id (if player-owned NPC base).
        /// </summary>
        long OwnerPlayerBaseId { get; }

        /// <summary>
        /// Returns the owning NPC base id (if NPC-owned player base).
        /// </summary>
        long OwnerNPCBaseId { get; }

        /// <summary>
        /// Returns the owning alliance id (if NPC is owned by an alliance).
        /// </summary>
        long OwnerAllianceId { get; }

        /// <summary>
        /// Returns the step the NPC has been spawned.
        /// </summary>
        long SpawnStep { get; }

        /// <summary>
        /// Returns the step that the super weapon launched the last time at this base.
        /// </summary>
        long SuperWeaponLastIncomingLaunchedStep { get; }

        /// <summary>
        /// Returns the type of stationary defense units that are meant to be shown
        /// on this npc base in this instancee
        /// </summary>
        byte NPCCampUnitVariation { get; }

        /// <summary>
        /// Returns the <c>DefenseBoostBase</c>.
        /// </summary>
        double DefenseBoostBase { get; }

        /// <summary>
        /// Returns the <c>DefenseBoostStep</c>.
        /// </summary>
        long DefenseBoostStep { get; }

        /// <summary>
        /// Returns the <c>DefenseBoostMin</c>.
        /// </summary>
        double DefenseBoostMin { get; }

        /// <summary>
        /// Returns the <c>DefenseBoostDelta</c>.
        /// </summary>
        double DefenseBoostDelta { get; }

        /// <summary>
        /// Returns the support strength
        /// </summary>
        short SupportStrength { get; }


        /// <summary>
        /// Returns the all stationary defense units (missing ones).
        /// </summary>
        IEnumerable<INPCUnit> AllStationaryDefenseUnits { get; }


        /// <summary>
        /// Returns the all incoming support units for this npc base.
        /// </summary>
        IEnumerable<ISupportUnit> AllIncomingSupportUnits { get; }

        /// <summary>
        /// Returm terrain raw data
        /// </summary>
        byte[] TerrainRawData { get; }


        /// <summary>
        /// Is called whenever a (relevant) state change has happend.
        /// </summary>
        event Change OnChange;
    }

    /// <summary>
    /// Client-side view of the INPCBase server entity; the client object syncs it from its shadow.
    /// </summary>
    public interface INPCBaseChangeable : INPCBase, SyraLin.Network.ISync
    {
    }
}
