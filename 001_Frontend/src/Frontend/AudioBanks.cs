/*
 * Static table of sound bank identifiers, each pairing a bank path with an ID string. The table is
 * built once at type initialization, and the version-change hooks forward to Initialize and Reset.
 */
using System.Runtime.CompilerServices;
using SyraLin.Sound;

namespace Frontend
{
	namespace Sound
	{
		public static class AudioBanks
		{
			public static readonly Identifier Strings = new Identifier ("bank:/master.strings", "981d20d4-717b-4c42-8649-8afef1f30698");
			public static readonly Identifier Master = new Identifier ("bank:/master", "c3130c4a-2b88-46d7-9368-4cc4e62bf50a");
			public static readonly Identifier Package1MusicIntro = new Identifier ("bank:/package1_music_intro", "0f17125d-59a8-41eb-bf87-df5d5ba5e4c0");
			public static readonly Identifier Package1MusicL = new Identifier ("bank:/package1_music_l", "6a18288f-381e-43fe-9a32-d0c54d14de95");
			public static readonly Identifier Package1Sfx = new Identifier ("bank:/package1_sfx", "bedb8eb9-5fe2-48d4-aded-5ac19d802e4d");
			public static readonly Identifier Package2MusicH = new Identifier ("bank:/package2_music_h", "7f239c7a-94b6-4ed1-a620-f44294af116c");
			public static readonly Identifier Package2MusicL = new Identifier ("bank:/package2_music_l", "aebe7876-6892-4be5-9420-53cda57693ca");
			public static readonly Identifier Package2Sfx = new Identifier ("bank:/package2_sfx", "00f61d58-aa28-4964-9044-417afe592a0d");

			public static void Initialize ()
			{
			}

			/// <summary>
			/// These flags stop the JIT from inlining or optimizing Reset, so every call runs as
			/// its own method and performs the increment.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
			public static void Reset ()
			{
				VersionManager.ResetCounter++;
			}

			/// <summary>
			/// The bank identifiers are read-only: nothing to clear on a version change.
			/// </summary>
			internal static void VersionChangeReset ()
			{
			}

			internal static void VersionChangeRestart ()
			{
				// Initialize has an empty body, so the read-only identifiers keep their values on
				// restart.
				Initialize();
			}

			internal static void VersionChangeInit ()
			{
				// Each version-change init raises VersionManager.ResetCounter by one through
				// Reset.
				Reset();
			}
		}
	}
}
