using SyraLin.Network;
using System.Collections.Generic;

namespace GameState
{
    /// <summary>
    /// Defines the base server entity. It contains all information needed
    /// from the server to draw it. 
    /// </summary>
    public interface IBase
    {
        /// <summary>
        /// Returns the <see cref="IBaseChangeable"/>.
        /// </summary>
        IBaseChangeable Changeable { get; }

        /// <summary>
        /// Returns the base id.
        /// </summary>
        long Id { get; }

        /// <summary>
        /// Returns the owning player id.
        /// </summary>
        long PlayerId { get; }

        /// <summary>
        /// Returns the player HQ building level (for the victory chances visualization at attack planning).
        /// </summary>
        byte PlayerHqLevel { get; }

        /// <summary>
        /// Returns the base position (index) on the continent.
        /// </summary>
        uint Position { get; }

        /// <summary>
        /// Returns the seed for the buildings positions.
        /// </summary>
        int Seed { get; }

        /// <summary>
        /// Returns the current healthstate of the base.
        /// </summary>
        float Health { get; }

        /// <summary>
        /// Returns the ID of the current attack directed to this base.
        /// </summary>
        long IncomingAttackId { get; }

        /// <summary>
        /// Returns whether the incoming attack against this base is performed by NPCs. <c>True</c>, if the
        /// incoming attack is performed by a NPC attacker, <c>false</c> otherwise.
        /// </summary>
        bool IncomingAttackIsNPC { get; }

        /// <summary>
        /// Returns the PlayerName of the attacker. This is null if this base is attacked by a NPC.
        /// </summary>
        string IncomingAttackPlayerName { get; }

        /// <summary>
        /// Returns the ID of the current attack originating from this base.
        /// </summary>
        long OutgoingAttackId { get; }

        /// <summary>
        /// Returns the step the protection ends.
        /// </summary>
        long ProtectionEndStep { get; }

        /// <summary>
        /// Returns the step this base is (or was) combat active.
        /// </summary>
        long LastCombatStep { get; }

        /// <summary>
        /// Returns the step a player has seen the last combat step of the base.
        /// </summary>
        long LastCombatAcknowledgedStep { get; }

        /// <summary>
        /// Returns the priority to attack the base based on the relative influence
        /// of the npc bases surrounding it.
        /// </summary>
        long ClaimTerritoryPriority { get; }

        /// <summary>
        /// Returns the level of the terrain that is around buildings that were constructed.
        /// </summary>
        byte TerrainLevel { get; }

        /// <summary>
        /// Returns the step the move cool down of the base ends. 
        /// </summary>
        long MoveCoolDownEndStep { get; }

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
        /// Returns <c>true</c> if this base has been attacked, attacked others or received support
        /// recently.
        /// </summary>
        bool HasBeenAttackedRecently { get; }

        /// <summary>
        /// Returns <c>true</c>, if the defensive structures on this base have been hit already.
        /// </summary>
        bool IsDamaged { get; }

        /// <summary>
        /// Returns <c>true</c>, if this base is ghosted due to inactivity.
        /// </summary>
        bool IsGhost { get; }

        /// <summary>
        /// Returns <c>true</c> when the base is currently protected.
        /// </summary>
        bool IsProtected { get; }

        /// <summary>
        /// Returns <c>true</c>, if the base has been respawned from dead state.
        /// </summary>
        bool IsRespawned { get; }

        /// <summary>
        /// Returns <c>true</c>, if the player is suspended at the moment.
        /// </summary>
        bool IsSuspended { get; }

        /// <summary>
        /// Returns <c>true</c> when the base is still on a newbie field.
        /// </summary>
        bool IsOnNewbieField { get; }

        /// <summary>
        /// Returns <c>true</c> when the player has abandoned this ruin.
        /// The server flag is reset right after the next combat end step.
        /// </summary>
        bool IsRuinMarkerVisible { get; }

        /// <summary>
        /// Returns the coordinate of the ruin the player has left.
        /// </summary>
        uint RuinCoord { get; }

        /// <summary>
        /// Returns slot 0 of the base fuel rod.
        /// </summary>
        int FuelRodSlot0 { get; }

        /// <summary>
        /// Returns slot 1 of the base fuel rod.
        /// </summary>
        int FuelRodSlot1 { get; }

        /// <summary>
        /// Returns slot 2 of the base fuel rod.
        /// </summary>
        int FuelRodSlot2 { get; }

        /// <summary>
        /// Returns slot 3 of the base fuel rod.
        /// </summary>
        int FuelRodSlot3 { get; }

        /// <summary>
        /// Returns the active slot of the fuel rod (see <c>SimulationShared.EFuelRodSlot</c>)
        /// </summary>
        short FuelRodActiveSlot { get; }

        /// <summary>
        /// Returns if the fuel rod is used with a double charge
        /// </summary>
        bool FuelRodUseDoubleCharge { get; }

        /// <summary>
        /// Returns the sim step the new active fuel rod slot became active
        /// </summary>
        long FuelRodActiveSlotStartStep { get; }

        /// <summary>
        /// Returns the left double charge for an active dual fuel rod charge with single fuel rod active slot
        /// </summary>
        byte FuelRodDoubleChargeLeftCount { get; }

        /// <summary>
        /// Returns the step the super weapon was launched at.
        /// </summary>
        long SuperWeaponLaunchedStep { get; }

        /// <summary>
        /// Step at which a super weapon was last launched at this base.
        /// </summary>
        long SuperWeaponLastIncomingLaunchedStep { get; }

        /// <summary>
        /// Strength of the support stationed at this base.
        /// </summary>
        short SupportStrength { get; }

        /// <summary>
        /// Returns all buildings on the base.
        /// </summary>
        IEnumerable<IBuilding> AllBuildings { get; }

        /// <summary>
        /// Returns the keys of all buildings on the base.
        /// </summary>
        IEnumerable<int> AllBuildingsKeys { get; }

        /// <summary>
        /// Returns all stationed support units on the base
        /// </summary>
        IEnumerable<ISupportUnit> AllSupportUnits { get; }

        /// <summary>
        /// Returns terrain raw data
        /// </summary>
        byte[] TerrainRawData { get; }


        /// <summary>
        /// Is called whenever a (relevant) state change has happend.
        /// </summary>
        event Change OnChange;
    }

}
