/*
 * Combinable flags for base and extended audio loading; each state is its own bit.
 */
using System;

namespace Frontend
{
	[Flags]
	public enum AudioLoadState
	{
		BaseAudioLoaded = 1,
		ExtendedAudioNeeded = 2,
		ExtendedAudioLoaded = 4
	}
}
