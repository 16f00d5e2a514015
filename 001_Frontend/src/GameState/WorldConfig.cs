/*
 * Mirrors eleven configuration values of mixed types (bool, Byte, Int16, Int32, Int64 and Double)
 * from a shadow object. Each setter stores a value only when it differs and reports whether it
 * did, and readers see the values through explicit IWorldConfig properties. Sync, once the counter
 * reaches zero, copies every value that differs from the shadow and returns true if any moved.
 * When Frontend.Version.UseOldVersion is set, Sync defers wholly to OldSync, which follows the
 * same steps but leaves MissionResetTime out.
 */
namespace GameState
{
    using System;
    using SyraLin.Network;

    public class WorldConfig
        : IWorldConfigChangeable, IWorldConfig, ISync
    {
        /// <summary>
        /// Only the shadow is stored. Every value starts at its type default, false or zero, until
        /// a setter or Sync assigns it.
        /// </summary>
        public WorldConfig(Shadow.WorldConfig shadow)
        {
            m_ShadowObject = shadow;
        }

        #region GlobalCheatsEnabled

        /// <summary>
        /// Returns true only when the flag actually flips, so callers can fire OnChange only for
        /// real changes.
        /// </summary>
        internal bool SetGlobalCheatsEnabled(bool value)
        {
            if (m_GlobalCheatsEnabled == value)
            {
                return false;
            }

            m_GlobalCheatsEnabled = value;
            return true;
        }

        private bool m_GlobalCheatsEnabled;

        bool IWorldConfig.GlobalCheatsEnabled
        {
            get
            {
                return m_GlobalCheatsEnabled;
            }
        }

        #endregion

        #region GlobalStarterPackABVariation

        /// <summary>
        /// Byte comparison over the range 0 to 255; storing the same byte again returns false.
        /// </summary>
        internal bool SetGlobalStarterPackABVariation(Byte value)
        {
            if (m_GlobalStarterPackABVariation == value)
            {
                return false;
            }

            m_GlobalStarterPackABVariation = value;
            return true;
        }

        private Byte m_GlobalStarterPackABVariation;

        Byte IWorldConfig.GlobalStarterPackABVariation
        {
            get
            {
                return m_GlobalStarterPackABVariation;
            }
        }

        #endregion

        #region MissionResetTime

        /// <summary>
        /// Compared exactly as an Int64. While UseOldVersion is set, this value changes only
        /// through this setter, because OldSync never copies it from the shadow.
        /// </summary>
        internal bool SetMissionResetTime(Int64 value)
        {
            if (m_MissionResetTime == value)
            {
                return false;
            }

            m_MissionResetTime = value;
            return true;
        }

        private Int64 m_MissionResetTime;

        Int64 IWorldConfig.MissionResetTime
        {
            get
            {
                return m_MissionResetTime;
            }
        }

        #endregion

        #region PlayerAttackTerritoryCheckRange

        /// <summary>
        /// Plain Int32 equality: 10 then 12 stores 12 and returns true.
        /// </summary>
        internal bool SetPlayerAttackTerritoryCheckRange(Int32 value)
        {
            if (m_PlayerAttackTerritoryCheckRange == value)
            {
                return false;
            }

            m_PlayerAttackTerritoryCheckRange = value;
            return true;
        }

        private Int32 m_PlayerAttackTerritoryCheckRange;

        Int32 IWorldConfig.PlayerAttackTerritoryCheckRange
        {
            get
            {
                return m_PlayerAttackTerritoryCheckRange;
            }
        }

        #endregion

        #region PlayerBaseFuelRodUseSeconds

        /// <summary>
        /// Zero and negative values are stored like any other, because the setter makes no range
        /// check.
        /// </summary>
        internal bool SetPlayerBaseFuelRodUseSeconds(Int32 value)
        {
            if (m_PlayerBaseFuelRodUseSeconds == value)
            {
                return false;
            }

            m_PlayerBaseFuelRodUseSeconds = value;
            return true;
        }

        private Int32 m_PlayerBaseFuelRodUseSeconds;

        Int32 IWorldConfig.PlayerBaseFuelRodUseSeconds
        {
            get
            {
                return m_PlayerBaseFuelRodUseSeconds;
            }
        }

        #endregion

        #region PlayerBaseMoveCoolDownSecondsMax

        /// <summary>
        /// Max and Min are set and compared independently; neither setter looks at the other value.
        /// </summary>
        internal bool SetPlayerBaseMoveCoolDownSecondsMax(Int64 value)
        {
            if (m_PlayerBaseMoveCoolDownSecondsMax == value)
            {
                return false;
            }

            m_PlayerBaseMoveCoolDownSecondsMax = value;
            return true;
        }

        private Int64 m_PlayerBaseMoveCoolDownSecondsMax;

        Int64 IWorldConfig.PlayerBaseMoveCoolDownSecondsMax
        {
            get
            {
                return m_PlayerBaseMoveCoolDownSecondsMax;
            }
        }

        #endregion

        #region PlayerBaseMoveCoolDownSecondsMin

        internal bool SetPlayerBaseMoveCoolDownSecondsMin(Int64 value)
        {
            if (m_PlayerBaseMoveCoolDownSecondsMin == value)
            {
                return false;
            }

            m_PlayerBaseMoveCoolDownSecondsMin = value;
            return true;
        }

        private Int64 m_PlayerBaseMoveCoolDownSecondsMin;

        Int64 IWorldConfig.PlayerBaseMoveCoolDownSecondsMin
        {
            get
            {
                return m_PlayerBaseMoveCoolDownSecondsMin;
            }
        }

        #endregion

        #region PlayerBaseMoveCoolDownMinLevel

        /// <summary>
        /// The field is Int16, so values run from -32768 to 32767 and callers must narrow wider
        /// numbers before calling.
        /// </summary>
        internal bool SetPlayerBaseMoveCoolDownMinLevel(Int16 value)
        {
            if (m_PlayerBaseMoveCoolDownMinLevel == value)
            {
                return false;
            }

            m_PlayerBaseMoveCoolDownMinLevel = value;
            return true;
        }

        private Int16 m_PlayerBaseMoveCoolDownMinLevel;

        Int16 IWorldConfig.PlayerBaseMoveCoolDownMinLevel
        {
            get
            {
                return m_PlayerBaseMoveCoolDownMinLevel;
            }
        }

        #endregion

        #region PlayerBaseMoveCoolDownThresholdDistance

        /// <summary>
        /// Double equality is exact. The sum 0.1 + 0.2 differs from 0.3, so that pair counts as a
        /// change, and NaN never equals itself, so passing NaN returns true on every call.
        /// </summary>
        internal bool SetPlayerBaseMoveCoolDownThresholdDistance(Double value)
        {
            if (m_PlayerBaseMoveCoolDownThresholdDistance == value)
            {
                return false;
            }

            m_PlayerBaseMoveCoolDownThresholdDistance = value;
            return true;
        }

        private Double m_PlayerBaseMoveCoolDownThresholdDistance;

        Double IWorldConfig.PlayerBaseMoveCoolDownThresholdDistance
        {
            get
            {
                return m_PlayerBaseMoveCoolDownThresholdDistance;
            }
        }

        #endregion

        #region StoryEventModifier

        /// <summary>
        /// Uses the same exact Double comparison as the threshold distance. -0.0 equals 0.0, so
        /// switching between the two is not a change and the old sign stays stored.
        /// </summary>
        internal bool SetStoryEventModifier(Double value)
        {
            if (m_StoryEventModifier == value)
            {
                return false;
            }

            m_StoryEventModifier = value;
            return true;
        }

        private Double m_StoryEventModifier;

        Double IWorldConfig.StoryEventModifier
        {
            get
            {
                return m_StoryEventModifier;
            }
        }

        #endregion

        #region StoryEventPriorityFilter

        /// <summary>
        /// Byte compare-and-store, as for the starter pack variation.
        /// </summary>
        internal bool SetStoryEventPriorityFilter(Byte value)
        {
            if (m_StoryEventPriorityFilter == value)
            {
                return false;
            }

            m_StoryEventPriorityFilter = value;
            return true;
        }

        private Byte m_StoryEventPriorityFilter;

        Byte IWorldConfig.StoryEventPriorityFilter
        {
            get
            {
                return m_StoryEventPriorityFilter;
            }
        }

        #endregion

        private GameState.Shadow.WorldConfig m_ShadowObject;
        /// <summary>
        /// Reports whether the counter is at zero now. Sync decrements before it tests, so it
        /// copies when it finds the counter at 1.
        /// </summary>
        internal bool CanSync
        {
            get
            { return this.m_SyncCounter == 0; }
        }

        private event SyraLin.Network.Change OnChange;

        /// <summary>
        /// Calls each handler with the reason; with no handlers attached, the null check skips the
        /// call.
        /// </summary>
        internal void FireChange(SyraLin.Network.ChangeReason reason)
        {
            if (this.OnChange != null)
            {
                this.OnChange(reason);
            }
        }

        void ISync.FireChange(SyraLin.Network.ChangeReason reason)
        {
            this.FireChange(reason);
        }

		private Int32 m_SyncCounter;
        bool ISync.Sync()
        {
// When the flag is set, control leaves before the decrement, so the counter change and all copying
// happen inside OldSync instead.
if(Frontend.Version.UseOldVersion) { return this.OldSync(); }
			// Decrements first and continues only on exactly zero: 1 becomes 0 and copies, while 2
			// becomes 1 and returns false.
			--this.m_SyncCounter;
            if (this.m_SyncCounter != 0)
            {
                return false;
            }

            // Each block below reads one value through the shadow's IWorldConfig view, overwrites
            // the field when they differ and sets changes. Every block runs, so all differing
            // values are copied in one pass.
            var changes = false;

            if (m_GlobalCheatsEnabled != ((IWorldConfig)m_ShadowObject).GlobalCheatsEnabled)
            {
                m_GlobalCheatsEnabled = ((IWorldConfig)m_ShadowObject).GlobalCheatsEnabled;
                changes = true;
            }

            if (m_GlobalStarterPackABVariation != ((IWorldConfig)m_ShadowObject).GlobalStarterPackABVariation)
            {
                m_GlobalStarterPackABVariation = ((IWorldConfig)m_ShadowObject).GlobalStarterPackABVariation;
                changes = true;
            }

            // This block is the one that OldSync lacks.
            if (m_MissionResetTime != ((IWorldConfig)m_ShadowObject).MissionResetTime)
            {
                m_MissionResetTime = ((IWorldConfig)m_ShadowObject).MissionResetTime;
                changes = true;
            }

            if (m_PlayerAttackTerritoryCheckRange != ((IWorldConfig)m_ShadowObject).PlayerAttackTerritoryCheckRange)
            {
                m_PlayerAttackTerritoryCheckRange = ((IWorldConfig)m_ShadowObject).PlayerAttackTerritoryCheckRange;
                changes = true;
            }

            if (m_PlayerBaseFuelRodUseSeconds != ((IWorldConfig)m_ShadowObject).PlayerBaseFuelRodUseSeconds)
            {
                m_PlayerBaseFuelRodUseSeconds = ((IWorldConfig)m_ShadowObject).PlayerBaseFuelRodUseSeconds;
                changes = true;
            }

            if (m_PlayerBaseMoveCoolDownSecondsMax != ((IWorldConfig)m_ShadowObject).PlayerBaseMoveCoolDownSecondsMax)
            {
                m_PlayerBaseMoveCoolDownSecondsMax = ((IWorldConfig)m_ShadowObject).PlayerBaseMoveCoolDownSecondsMax;
                changes = true;
            }

            if (m_PlayerBaseMoveCoolDownSecondsMin != ((IWorldConfig)m_ShadowObject).PlayerBaseMoveCoolDownSecondsMin)
            {
                m_PlayerBaseMoveCoolDownSecondsMin = ((IWorldConfig)m_ShadowObject).PlayerBaseMoveCoolDownSecondsMin;
                changes = true;
            }

            if (m_PlayerBaseMoveCoolDownMinLevel != ((IWorldConfig)m_ShadowObject).PlayerBaseMoveCoolDownMinLevel)
            {
                m_PlayerBaseMoveCoolDownMinLevel = ((IWorldConfig)m_ShadowObject).PlayerBaseMoveCoolDownMinLevel;
                changes = true;
            }

            // Double inequality means a NaN from the shadow never equals the stored copy, so this
            // block reports a change on every pass while the value stays NaN.
            if (m_PlayerBaseMoveCoolDownThresholdDistance != ((IWorldConfig)m_ShadowObject).PlayerBaseMoveCoolDownThresholdDistance)
            {
                m_PlayerBaseMoveCoolDownThresholdDistance = ((IWorldConfig)m_ShadowObject).PlayerBaseMoveCoolDownThresholdDistance;
                changes = true;
            }

            if (m_StoryEventModifier != ((IWorldConfig)m_ShadowObject).StoryEventModifier)
            {
                m_StoryEventModifier = ((IWorldConfig)m_ShadowObject).StoryEventModifier;
                changes = true;
            }

            if (m_StoryEventPriorityFilter != ((IWorldConfig)m_ShadowObject).StoryEventPriorityFilter)
            {
                m_StoryEventPriorityFilter = ((IWorldConfig)m_ShadowObject).StoryEventPriorityFilter;
                changes = true;
            }

            // True if at least one of the eleven values moved; a difference in MissionResetTime
            // alone is enough.
            return changes;
        }

        /// <summary>
        /// Uses the same counter rule and compare-and-copy steps as Sync, but over ten values.
        /// MissionResetTime is never read from the shadow here, so a shadow change to that value
        /// alone makes this return false.
        /// </summary>
        bool OldSync()
        {
			--this.m_SyncCounter;
            if (this.m_SyncCounter != 0)
            {
                return false;
            }

            var changes = false;

            if (m_GlobalCheatsEnabled != ((IWorldConfig)m_ShadowObject).GlobalCheatsEnabled)
            {
                m_GlobalCheatsEnabled = ((IWorldConfig)m_ShadowObject).GlobalCheatsEnabled;
                changes = true;
            }

            if (m_GlobalStarterPackABVariation != ((IWorldConfig)m_ShadowObject).GlobalStarterPackABVariation)
            {
                m_GlobalStarterPackABVariation = ((IWorldConfig)m_ShadowObject).GlobalStarterPackABVariation;
                changes = true;
            }

            // The blocks follow the order used in Sync, with the MissionResetTime block missing
            // between the starter pack variation and the territory check range.
            if (m_PlayerAttackTerritoryCheckRange != ((IWorldConfig)m_ShadowObject).PlayerAttackTerritoryCheckRange)
            {
                m_PlayerAttackTerritoryCheckRange = ((IWorldConfig)m_ShadowObject).PlayerAttackTerritoryCheckRange;
                changes = true;
            }

            if (m_PlayerBaseFuelRodUseSeconds != ((IWorldConfig)m_ShadowObject).PlayerBaseFuelRodUseSeconds)
            {
                m_PlayerBaseFuelRodUseSeconds = ((IWorldConfig)m_ShadowObject).PlayerBaseFuelRodUseSeconds;
                changes = true;
            }

            if (m_PlayerBaseMoveCoolDownSecondsMax != ((IWorldConfig)m_ShadowObject).PlayerBaseMoveCoolDownSecondsMax)
            {
                m_PlayerBaseMoveCoolDownSecondsMax = ((IWorldConfig)m_ShadowObject).PlayerBaseMoveCoolDownSecondsMax;
                changes = true;
            }

            if (m_PlayerBaseMoveCoolDownSecondsMin != ((IWorldConfig)m_ShadowObject).PlayerBaseMoveCoolDownSecondsMin)
            {
                m_PlayerBaseMoveCoolDownSecondsMin = ((IWorldConfig)m_ShadowObject).PlayerBaseMoveCoolDownSecondsMin;
                changes = true;
            }

            if (m_PlayerBaseMoveCoolDownMinLevel != ((IWorldConfig)m_ShadowObject).PlayerBaseMoveCoolDownMinLevel)
            {
                m_PlayerBaseMoveCoolDownMinLevel = ((IWorldConfig)m_ShadowObject).PlayerBaseMoveCoolDownMinLevel;
                changes = true;
            }

            // Like Sync, a NaN here from the shadow makes every pass report a change.
            if (m_PlayerBaseMoveCoolDownThresholdDistance != ((IWorldConfig)m_ShadowObject).PlayerBaseMoveCoolDownThresholdDistance)
            {
                m_PlayerBaseMoveCoolDownThresholdDistance = ((IWorldConfig)m_ShadowObject).PlayerBaseMoveCoolDownThresholdDistance;
                changes = true;
            }

            if (m_StoryEventModifier != ((IWorldConfig)m_ShadowObject).StoryEventModifier)
            {
                m_StoryEventModifier = ((IWorldConfig)m_ShadowObject).StoryEventModifier;
                changes = true;
            }

            if (m_StoryEventPriorityFilter != ((IWorldConfig)m_ShadowObject).StoryEventPriorityFilter)
            {
                m_StoryEventPriorityFilter = ((IWorldConfig)m_ShadowObject).StoryEventPriorityFilter;
                changes = true;
            }

            // True if any of the ten compared values differed.
            return changes;
        }
    } // class WorldConfig
} // namespace GameState
