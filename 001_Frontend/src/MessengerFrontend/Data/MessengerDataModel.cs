/*
 * Holds process-wide profanity filter settings in static fields and defines the participant
 * records for messenger channels. Text goes through FilterString, which returns it unchanged until
 * a delegate is installed with SetFilterStringDelegate. DisableFilter and ResetToDefaults both
 * clear the delegate, but they leave the active flag false and true respectively. All three
 * version-change hooks restore the defaults. Participant copies the channel, player, name and
 * last-seen values either from a ParticipantData or from separate arguments.
 */
using Messenger;
using System;
using System.Runtime.CompilerServices;

namespace MessengerFrontend.Data
{
    class MessengerProfanityFilter
    {
        public delegate string FilterStringDelegate(string _sText);
        /// <summary>
        /// Shared by all callers; null means no filtering takes place.
        /// </summary>
        static FilterStringDelegate s_FilterStringDelegate = null;
        /// <summary>
        /// FilterString does not check this flag, so it is only read through MessageFilterActive.
        /// </summary>
        static bool s_bMessageFilterActive = true;

        public static string FilterString(string _sText)
        {
            // Without a delegate the input, including null, is returned as is.
            if (s_FilterStringDelegate == null) return _sText;
            return s_FilterStringDelegate(_sText);
        }

        public static bool MessageFilterActive
        {
            get { return s_bMessageFilterActive; }
            set { s_bMessageFilterActive = value; }
        }

        public static void SetFilterStringDelegate(FilterStringDelegate _filterStringDelegate)
        {
            // Replaces any earlier delegate; passing null makes FilterString return its input
            // unchanged.
            s_FilterStringDelegate = _filterStringDelegate;
        }

        public static void DisableFilter()
        {
            s_bMessageFilterActive = false;
            // Leaves the flag false, unlike ResetToDefaults, which sets it back to true.
            s_FilterStringDelegate = null;
        }

        public static void ResetToDefaults()
        {
            s_FilterStringDelegate = null;
            s_bMessageFilterActive = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public static void IncrementResetCounter()
        {
            Frontend.VersionManager.ResetCounter++;
        }

        /// <summary>
        /// Version change: filter active, no delegate (the initial values).
        /// </summary>
        internal static void VersionChangeReset()
        {
            ResetToDefaults();
        }

        internal static void VersionChangeRestart()
        {
            // Same defaults as the other version-change hooks.
            ResetToDefaults();
        }

        internal static void VersionChangeInit()
        {
            ResetToDefaults();
        }
    }

    /// <summary>
    /// Whether a participant still takes part in the channel.
    /// </summary>
    public enum EChannelParticipationState
    {
        Member,
        Left
    }

    public class Participant
    {
        public long ChannelId;
        public long PlayerId;
        public string PlayerName;
        public DateTime LastSeen;
        /// <summary>
        /// Neither constructor sets State, so every new participant starts as Member.
        /// </summary>
        public EChannelParticipationState State = EChannelParticipationState.Member;

        public Participant(Messenger.ParticipantData _data)
        {
            this.ChannelId = _data.ChannelId;
            this.PlayerId = _data.PlayerId;
            this.PlayerName = _data.PlayerName;
            this.LastSeen = _data.LastSeen;
        }

        public Participant(long _iChannelId, long _iPlayerId, string _sPlayerName, DateTime _lastSeen)
        {
            this.ChannelId = _iChannelId;
            this.PlayerId = _iPlayerId;
            this.PlayerName = _sPlayerName;
            this.LastSeen = _lastSeen;
        }
    }
}
