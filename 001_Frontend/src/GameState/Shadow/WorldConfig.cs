/*
 * Mirrors a set of world-wide settings sent by the server and passes each changed value to a
 * paired GameState.WorldConfig client object built in the constructor. ParseUpdateData reads
 * uint32 tags, each with a fixed-width payload, until a zero tag. For each known tag it stores the
 * value here. When the value differs and the client object allows syncing, it calls the matching
 * setter. The client object is added to the caller's change set at most once per call, at the
 * terminator. When the Frontend.Version.UseOldVersion flag is set, ParseUpdateData_V_1_2_1_Proto
 * reads the stream instead, knowing the same tags except the mission reset time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GameState.Shadow;
using SyraLin.Network;

namespace GameState.Shadow
{
    public class WorldConfig : IWorldConfig
    {
        /// <summary>
        /// Each field holds the last value read for its tag and starts at the type default (false
        /// or zero) until that tag arrives. Incoming data is compared against it, so an unchanged
        /// value never reaches the client object.
        /// </summary>
        private bool m_GlobalCheatsEnabled;
        /// <summary>
        /// One byte on the wire, so any value from 0 to 255.
        /// </summary>
        private byte m_GlobalStarterPackABVariation;
        /// <summary>
        /// Eight bytes on the wire. Only the 1957434898 branch of ParseUpdateData sets it;
        /// ParseUpdateData_V_1_2_1_Proto has no such case.
        /// </summary>
        private long m_MissionResetTime;
        /// <summary>
        /// Four-byte signed integer on the wire.
        /// </summary>
        private int m_PlayerAttackTerritoryCheckRange;
        /// <summary>
        /// Four-byte signed integer on the wire.
        /// </summary>
        private int m_PlayerBaseFuelRodUseSeconds;
        /// <summary>
        /// Eight bytes on the wire. The max and min fields arrive under separate tags in any order
        /// and are stored as sent, without being compared to each other.
        /// </summary>
        private long m_PlayerBaseMoveCoolDownSecondsMax;
        private long m_PlayerBaseMoveCoolDownSecondsMin;
        /// <summary>
        /// Two-byte signed integer, read with ReadInt16.
        /// </summary>
        private short m_PlayerBaseMoveCoolDownMinLevel;
        /// <summary>
        /// Eight-byte IEEE double on the wire.
        /// </summary>
        private double m_PlayerBaseMoveCoolDownThresholdDistance;
        /// <summary>
        /// Eight-byte IEEE double on the wire.
        /// </summary>
        private double m_StoryEventModifier;
        /// <summary>
        /// One byte on the wire.
        /// </summary>
        private byte m_StoryEventPriorityFilter;

        /// <summary>
        /// Only the constructor assigns this, passing this instance, so the null checks before each
        /// setter call pass once construction has finished.
        /// </summary>
        private GameState.WorldConfig m_ClientObject;

        public WorldConfig()
        {
            m_ClientObject = new GameState.WorldConfig(this);
        }

        public GameState.WorldConfig ClientObject
        {
            get
            {
                return m_ClientObject;
            }
        }

        /// <summary>
        /// Each known tag consumes exactly its payload width: 1 byte for the bool and byte fields,
        /// 2 for the short, 4 for the ints, and 8 for the longs and doubles. The changed flag ORs
        /// the setters' results. For example, three tags whose setters return false, true and false
        /// leave it true, and the client object is added once when tag 0 arrives.
        /// </summary>
        internal void ParseUpdateData(BinaryReader reader, HashSet<ISync> changedObjects)
        {
            // The flag is checked once per call, so the whole stream of one call goes through a
            // single parser.
            if(Frontend.Version.UseOldVersion)
            {
                ParseUpdateData_V_1_2_1_Proto(reader, changedObjects);
                return;
            }
            // Becomes true only when a setter returns true. A value that differs here but arrives
            // while CanSync is false updates this object and leaves the flag unchanged.
            var changed = false;
            // read until NULL-terminate
            while (true)
            {
                var nextField = reader.ReadUInt32();
                switch (nextField)
                {
                    case 0: // NULL terminate
                        // Because changedObjects is a HashSet, adding the same client object again
                        // across several calls keeps only one entry.
                        if (changed && changedObjects != null)
                        {
                            changedObjects.Add(m_ClientObject);
                        }
                        return;
                    case 3428890637: //global_cheats_enabled
                        var globalCheatsEnabled = reader.ReadBoolean();
                        // The stored value is compared first, so a repeated value skips the client
                        // call entirely. For example, receiving true twice calls
                        // SetGlobalCheatsEnabled only the first time.
                        if (m_GlobalCheatsEnabled != globalCheatsEnabled)
                        {
                            m_GlobalCheatsEnabled = globalCheatsEnabled;
                            if (null != m_ClientObject)
                            {
                                if (m_ClientObject.CanSync)
                                {
                                    // The field above is already updated even when this line is
                                    // skipped because CanSync is false. In that case the client
                                    // object is not told of this value during this call.
                                    changed |= m_ClientObject.SetGlobalCheatsEnabled(globalCheatsEnabled);
                                }
                            }
                        }
                        break;
                    case 2450759475: //global_starter_pack_ab_variation
                        // ReadByte consumes one byte, and any byte value is accepted as is.
                        var globalStarterPackABVariation = reader.ReadByte();
                        if (m_GlobalStarterPackABVariation != globalStarterPackABVariation)
                        {
                            m_GlobalStarterPackABVariation = globalStarterPackABVariation;
                            if (null != m_ClientObject)
                            {
                                if (m_ClientObject.CanSync)
                                {
                                    changed |= m_ClientObject.SetGlobalStarterPackABVariation(globalStarterPackABVariation);
                                }
                            }
                        }
                        break;
                    case 1957434898: //mission_reset_time
                        // This tag is handled only in this parser. Under the UseOldVersion flag
                        // the field keeps whatever value it last had.
                        var missionResetTime = reader.ReadInt64();
                        if (m_MissionResetTime != missionResetTime)
                        {
                            m_MissionResetTime = missionResetTime;
                            if (null != m_ClientObject)
                            {
                                if (m_ClientObject.CanSync)
                                {
                                    // The setter's result, not the difference found here, decides
                                    // whether this tag counts toward changed.
                                    changed |= m_ClientObject.SetMissionResetTime(missionResetTime);
                                }
                            }
                        }
                        break;
                    case 3989024615: //player_attack_territory_check_range
                        // Four bytes, little-endian as BinaryReader always reads.
                        var playerAttackTerritoryCheckRange = reader.ReadInt32();
                        if (m_PlayerAttackTerritoryCheckRange != playerAttackTerritoryCheckRange)
                        {
                            m_PlayerAttackTerritoryCheckRange = playerAttackTerritoryCheckRange;
                            if (null != m_ClientObject)
                            {
                                if (m_ClientObject.CanSync)
                                {
                                    changed |= m_ClientObject.SetPlayerAttackTerritoryCheckRange(playerAttackTerritoryCheckRange);
                                }
                            }
                        }
                        break;
                    case 2073625143: //player_base_fuel_rod_use_seconds
                        // Four bytes, stored as sent with no range check.
                        var playerBaseFuelRodUseSeconds = reader.ReadInt32();
                        if (m_PlayerBaseFuelRodUseSeconds != playerBaseFuelRodUseSeconds)
                        {
                            m_PlayerBaseFuelRodUseSeconds = playerBaseFuelRodUseSeconds;
                            if (null != m_ClientObject)
                            {
                                if (m_ClientObject.CanSync)
                                {
                                    changed |= m_ClientObject.SetPlayerBaseFuelRodUseSeconds(playerBaseFuelRodUseSeconds);
                                }
                            }
                        }
                        break;
                    case 2745053680: //player_base_move_cool_down_seconds_max
                        // Eight bytes. The min value arrives under its own tag, so after one call
                        // the two may hold values from different updates.
                        var playerBaseMoveCoolDownSecondsMax = reader.ReadInt64();
                        if (m_PlayerBaseMoveCoolDownSecondsMax != playerBaseMoveCoolDownSecondsMax)
                        {
                            m_PlayerBaseMoveCoolDownSecondsMax = playerBaseMoveCoolDownSecondsMax;
                            if (null != m_ClientObject)
                            {
                                if (m_ClientObject.CanSync)
                                {
                                    changed |= m_ClientObject.SetPlayerBaseMoveCoolDownSecondsMax(playerBaseMoveCoolDownSecondsMax);
                                }
                            }
                        }
                        break;
                    case 2677214889: //player_base_move_cool_down_seconds_min
                        // Eight bytes, paired with the max value above but compared only against
                        // its own stored value.
                        var playerBaseMoveCoolDownSecondsMin = reader.ReadInt64();
                        if (m_PlayerBaseMoveCoolDownSecondsMin != playerBaseMoveCoolDownSecondsMin)
                        {
                            m_PlayerBaseMoveCoolDownSecondsMin = playerBaseMoveCoolDownSecondsMin;
                            if (null != m_ClientObject)
                            {
                                if (m_ClientObject.CanSync)
                                {
                                    changed |= m_ClientObject.SetPlayerBaseMoveCoolDownSecondsMin(playerBaseMoveCoolDownSecondsMin);
                                }
                            }
                        }
                        break;
                    case 1515035465: //player_base_move_cool_down_min_level
                        // ReadInt16 consumes two bytes, so the value ranges from -32768 to 32767.
                        var playerBaseMoveCoolDownMinLevel = reader.ReadInt16();
                        if (m_PlayerBaseMoveCoolDownMinLevel != playerBaseMoveCoolDownMinLevel)
                        {
                            m_PlayerBaseMoveCoolDownMinLevel = playerBaseMoveCoolDownMinLevel;
                            if (null != m_ClientObject)
                            {
                                if (m_ClientObject.CanSync)
                                {
                                    changed |= m_ClientObject.SetPlayerBaseMoveCoolDownMinLevel(playerBaseMoveCoolDownMinLevel);
                                }
                            }
                        }
                        break;
                    case 1176298248: //player_base_move_cool_down_threshold_distance
                        // Doubles are compared with !=, so under IEEE rules -0.0 equals 0.0 and a
                        // change of sign on zero is not passed on.
                        var playerBaseMoveCoolDownThresholdDistance = reader.ReadDouble();
                        if (m_PlayerBaseMoveCoolDownThresholdDistance != playerBaseMoveCoolDownThresholdDistance)
                        {
                            m_PlayerBaseMoveCoolDownThresholdDistance = playerBaseMoveCoolDownThresholdDistance;
                            if (null != m_ClientObject)
                            {
                                if (m_ClientObject.CanSync)
                                {
                                    changed |= m_ClientObject.SetPlayerBaseMoveCoolDownThresholdDistance(playerBaseMoveCoolDownThresholdDistance);
                                }
                            }
                        }
                        break;
                    case 1285284960: //story_event_modifier
                        // Eight-byte double with the same comparison rule as the threshold
                        // distance.
                        var storyEventModifier = reader.ReadDouble();
                        if (m_StoryEventModifier != storyEventModifier)
                        {
                            m_StoryEventModifier = storyEventModifier;
                            if (null != m_ClientObject)
                            {
                                if (m_ClientObject.CanSync)
                                {
                                    changed |= m_ClientObject.SetStoryEventModifier(storyEventModifier);
                                }
                            }
                        }
                        break;
                    case 1982014348: //story_event_priority_filter
                        // One byte, handled like the starter pack variation.
                        var storyEventPriorityFilter = reader.ReadByte();
                        if (m_StoryEventPriorityFilter != storyEventPriorityFilter)
                        {
                            m_StoryEventPriorityFilter = storyEventPriorityFilter;
                            if (null != m_ClientObject)
                            {
                                if (m_ClientObject.CanSync)
                                {
                                    changed |= m_ClientObject.SetStoryEventPriorityFilter(storyEventPriorityFilter);
                                }
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// These are explicit interface members, readable only through an IWorldConfig reference
        /// and not through a WorldConfig variable. Each returns the stored value, which is the type
        /// default until its tag has been parsed.
        /// </summary>
        bool IWorldConfig.GlobalCheatsEnabled
        {
            get
            {
                return m_GlobalCheatsEnabled;
            }
        }

        byte IWorldConfig.GlobalStarterPackABVariation
        {
            get
            {
                return m_GlobalStarterPackABVariation;
            }
        }

        /// <summary>
        /// While the UseOldVersion flag is set this does not change, and it stays zero if the tag
        /// never arrived.
        /// </summary>
        long IWorldConfig.MissionResetTime
        {
            get
            {
                return m_MissionResetTime;
            }
        }

        int IWorldConfig.PlayerAttackTerritoryCheckRange
        {
            get
            {
                return m_PlayerAttackTerritoryCheckRange;
            }
        }

        int IWorldConfig.PlayerBaseFuelRodUseSeconds
        {
            get
            {
                return m_PlayerBaseFuelRodUseSeconds;
            }
        }

        /// <summary>
        /// The max and min getters return their fields as stored, with no ordering between them
        /// enforced.
        /// </summary>
        long IWorldConfig.PlayerBaseMoveCoolDownSecondsMax
        {
            get
            {
                return m_PlayerBaseMoveCoolDownSecondsMax;
            }
        }

        long IWorldConfig.PlayerBaseMoveCoolDownSecondsMin
        {
            get
            {
                return m_PlayerBaseMoveCoolDownSecondsMin;
            }
        }

        short IWorldConfig.PlayerBaseMoveCoolDownMinLevel
        {
            get
            {
                return m_PlayerBaseMoveCoolDownMinLevel;
            }
        }

        /// <summary>
        /// Returns the double exactly as last read, with no rounding or clamping.
        /// </summary>
        double IWorldConfig.PlayerBaseMoveCoolDownThresholdDistance
        {
            get
            {
                return m_PlayerBaseMoveCoolDownThresholdDistance;
            }
        }

        double IWorldConfig.StoryEventModifier
        {
            get
            {
                return m_StoryEventModifier;
            }
        }

        byte IWorldConfig.StoryEventPriorityFilter
        {
            get
            {
                return m_StoryEventPriorityFilter;
            }
        }


        /// <summary>
        /// Uses the same loop, payload widths and change rules as ParseUpdateData, but has no case
        /// for tag 1957434898. ParseUpdateData calls it when the flag is set. Because it is
        /// internal, code in the same assembly can also call it directly.
        /// </summary>
        internal void ParseUpdateData_V_1_2_1_Proto(BinaryReader reader, HashSet<ISync> changedObjects)
        {
            var changed = false;
            // read until NULL-terminate
            while (true)
            {
                var nextField = reader.ReadUInt32();
                switch (nextField)
                {
                    // The caller may pass null for changedObjects here as well. The client object
                    // is added only if a setter reported a change.
                    case 0: // NULL terminate
                        if (changed && changedObjects != null)
                        {
                            changedObjects.Add(m_ClientObject);
                        }
                        return;
                    // Every tag here reads the same number of bytes as in ParseUpdateData, so a
                    // stream made only of tags both parsers know is read the same way by either.
                    case 3428890637: //global_cheats_enabled
                        var globalCheatsEnabled = reader.ReadBoolean();
                        if (m_GlobalCheatsEnabled != globalCheatsEnabled)
                        {
                            m_GlobalCheatsEnabled = globalCheatsEnabled;
                            if (null != m_ClientObject)
                            {
                                if (m_ClientObject.CanSync)
                                {
                                    // As in the main parser, the field is updated before the
                                    // CanSync check, so this object can hold a value the client
                                    // object has not received.
                                    changed |= m_ClientObject.SetGlobalCheatsEnabled(globalCheatsEnabled);
                                }
                            }
                        }
                        break;
                    case 2450759475: //global_starter_pack_ab_variation
                        var globalStarterPackABVariation = reader.ReadByte();
                        if (m_GlobalStarterPackABVariation != globalStarterPackABVariation)
                        {
                            m_GlobalStarterPackABVariation = globalStarterPackABVariation;
                            if (null != m_ClientObject)
                            {
                                if (m_ClientObject.CanSync)
                                {
                                    changed |= m_ClientObject.SetGlobalStarterPackABVariation(globalStarterPackABVariation);
                                }
                            }
                        }
                        break;
                    // Four bytes, compared and passed on exactly as in ParseUpdateData.
                    case 3989024615: //player_attack_territory_check_range
                        var playerAttackTerritoryCheckRange = reader.ReadInt32();
                        if (m_PlayerAttackTerritoryCheckRange != playerAttackTerritoryCheckRange)
                        {
                            m_PlayerAttackTerritoryCheckRange = playerAttackTerritoryCheckRange;
                            if (null != m_ClientObject)
                            {
                                if (m_ClientObject.CanSync)
                                {
                                    changed |= m_ClientObject.SetPlayerAttackTerritoryCheckRange(playerAttackTerritoryCheckRange);
                                }
                            }
                        }
                        break;
                    case 2073625143: //player_base_fuel_rod_use_seconds
                        var playerBaseFuelRodUseSeconds = reader.ReadInt32();
                        if (m_PlayerBaseFuelRodUseSeconds != playerBaseFuelRodUseSeconds)
                        {
                            m_PlayerBaseFuelRodUseSeconds = playerBaseFuelRodUseSeconds;
                            if (null != m_ClientObject)
                            {
                                if (m_ClientObject.CanSync)
                                {
                                    changed |= m_ClientObject.SetPlayerBaseFuelRodUseSeconds(playerBaseFuelRodUseSeconds);
                                }
                            }
                        }
                        break;
                    // The max and min cooldowns arrive as separate tags here too, each compared
                    // only against its own stored value.
                    case 2745053680: //player_base_move_cool_down_seconds_max
                        var playerBaseMoveCoolDownSecondsMax = reader.ReadInt64();
                        if (m_PlayerBaseMoveCoolDownSecondsMax != playerBaseMoveCoolDownSecondsMax)
                        {
                            m_PlayerBaseMoveCoolDownSecondsMax = playerBaseMoveCoolDownSecondsMax;
                            if (null != m_ClientObject)
                            {
                                if (m_ClientObject.CanSync)
                                {
                                    changed |= m_ClientObject.SetPlayerBaseMoveCoolDownSecondsMax(playerBaseMoveCoolDownSecondsMax);
                                }
                            }
                        }
                        break;
                    case 2677214889: //player_base_move_cool_down_seconds_min
                        var playerBaseMoveCoolDownSecondsMin = reader.ReadInt64();
                        if (m_PlayerBaseMoveCoolDownSecondsMin != playerBaseMoveCoolDownSecondsMin)
                        {
                            m_PlayerBaseMoveCoolDownSecondsMin = playerBaseMoveCoolDownSecondsMin;
                            if (null != m_ClientObject)
                            {
                                if (m_ClientObject.CanSync)
                                {
                                    changed |= m_ClientObject.SetPlayerBaseMoveCoolDownSecondsMin(playerBaseMoveCoolDownSecondsMin);
                                }
                            }
                        }
                        break;
                    case 1515035465: //player_base_move_cool_down_min_level
                        // Two bytes read with ReadInt16.
                        var playerBaseMoveCoolDownMinLevel = reader.ReadInt16();
                        if (m_PlayerBaseMoveCoolDownMinLevel != playerBaseMoveCoolDownMinLevel)
                        {
                            m_PlayerBaseMoveCoolDownMinLevel = playerBaseMoveCoolDownMinLevel;
                            if (null != m_ClientObject)
                            {
                                if (m_ClientObject.CanSync)
                                {
                                    changed |= m_ClientObject.SetPlayerBaseMoveCoolDownMinLevel(playerBaseMoveCoolDownMinLevel);
                                }
                            }
                        }
                        break;
                    case 1176298248: //player_base_move_cool_down_threshold_distance
                        // Doubles use the same != comparison, so -0.0 and 0.0 count as equal.
                        var playerBaseMoveCoolDownThresholdDistance = reader.ReadDouble();
                        if (m_PlayerBaseMoveCoolDownThresholdDistance != playerBaseMoveCoolDownThresholdDistance)
                        {
                            m_PlayerBaseMoveCoolDownThresholdDistance = playerBaseMoveCoolDownThresholdDistance;
                            if (null != m_ClientObject)
                            {
                                if (m_ClientObject.CanSync)
                                {
                                    changed |= m_ClientObject.SetPlayerBaseMoveCoolDownThresholdDistance(playerBaseMoveCoolDownThresholdDistance);
                                }
                            }
                        }
                        break;
                    case 1285284960: //story_event_modifier
                        var storyEventModifier = reader.ReadDouble();
                        if (m_StoryEventModifier != storyEventModifier)
                        {
                            m_StoryEventModifier = storyEventModifier;
                            if (null != m_ClientObject)
                            {
                                if (m_ClientObject.CanSync)
                                {
                                    changed |= m_ClientObject.SetStoryEventModifier(storyEventModifier);
                                }
                            }
                        }
                        break;
                    case 1982014348: //story_event_priority_filter
                        // One byte. As the last case, it shares the rule that only a setter
                        // returning true marks the call as changed.
                        var storyEventPriorityFilter = reader.ReadByte();
                        if (m_StoryEventPriorityFilter != storyEventPriorityFilter)
                        {
                            m_StoryEventPriorityFilter = storyEventPriorityFilter;
                            if (null != m_ClientObject)
                            {
                                if (m_ClientObject.CanSync)
                                {
                                    changed |= m_ClientObject.SetStoryEventPriorityFilter(storyEventPriorityFilter);
                                }
                            }
                        }
                        break;
                }
            }
        }
    }
}
