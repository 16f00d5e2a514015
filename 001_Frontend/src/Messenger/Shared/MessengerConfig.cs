/*
 * Holds the messenger limits as static properties: channel names of 1 to 14 characters, 50
 * participants and 100 history entries per channel, and message content of 1 to 140 characters. It
 * also holds 100 channels per user, 5 user names per message and a cleanup interval of 900
 * seconds. The static constructor and AotBlockInit write the same values, AotBlockClear sets every
 * one to 0, and the three VersionChange methods restore them through AotBlockInit.
 */
namespace Messenger.Shared
{
	public class MessengerConfig
	{
		static MessengerConfig()
		{
			ChannelMaxNameLength = 14;
			ChannelMinNameLength = 1;
			ChannelMaxParticipants = 50;
			ChannelMaxHistorySize = 100;
			MessageMaxContentLength = 140;
			MessageMinContentLength = 1;
			UserMaxChannels = 100;
			MaxUserNamesListedInMessage = 5;
			MemoryCleanupIntervalSeconds = 15 * 60;
		}

		public static int ChannelMaxNameLength { get; private set; }
		public static int ChannelMinNameLength { get; private set; }

		public static int ChannelMaxParticipants { get; private set; }

		/// <summary>
		/// Private, so only this class can read it, unlike most of the limits.
		/// </summary>
		static int ChannelMaxHistorySize { set; get; }

		public static int MessageMaxContentLength { get; private set; }

		public static int MessageMinContentLength { get; private set; }

		public static int UserMaxChannels { get; private set; }

		public static int MaxUserNamesListedInMessage { get; private set; }

		static int MemoryCleanupIntervalSeconds { set; get; }

		/// <summary>
		/// After this runs every limit reads 0, both maxima included, until AotBlockInit or a
		/// VersionChange method runs again.
		/// </summary>
		public static void AotBlockClear()
		{
			MemoryCleanupIntervalSeconds = 0;
			MaxUserNamesListedInMessage = 0;
			UserMaxChannels = 0;
			MessageMinContentLength = 0;
			MessageMaxContentLength = 0;
			ChannelMaxHistorySize = 0;
			ChannelMaxParticipants = 0;
			ChannelMinNameLength = 0;
			ChannelMaxNameLength = 0;
		}

		/// <summary>
		/// A value changed here has to change in the static constructor too, or a version change
		/// would leave different limits than a fresh start.
		/// </summary>
		public static void AotBlockInit()
		{
			ChannelMaxNameLength = 14;
			ChannelMinNameLength = 1;
			ChannelMaxParticipants = 50;
			ChannelMaxHistorySize = 100;
			MessageMaxContentLength = 140;
			MessageMinContentLength = 1;
			UserMaxChannels = 100;
			MaxUserNamesListedInMessage = 5;
			MemoryCleanupIntervalSeconds = 15 * 60;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
		public static void CctorBlocks()
		{
			// Only increments Frontend.VersionManager.ResetCounter and touches no limit.
			Frontend.VersionManager.ResetCounter++;
		}


		/// <summary>
		/// Version change: the limits back to the values the static constructor sets.
		/// </summary>
		internal static void VersionChangeReset()
		{
			AotBlockInit();
		}

		internal static void VersionChangeRestart()
		{
			AotBlockInit();
		}

		internal static void VersionChangeInit()
		{
			AotBlockInit();
		}
	}
}
