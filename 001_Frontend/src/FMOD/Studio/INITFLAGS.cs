/*
 * Bit flags for FMOD Studio system setup; NORMAL sets no bits.
 */
using System;

namespace FMOD.Studio
{
	[Flags]
	public enum INITFLAGS : uint
	{
		NORMAL = 0x00000000, 
		LIVEUPDATE = 0x00000001, 
		ALLOW_MISSING_PLUGINS = 0x00000002, 
		SYNCHRONOUS_UPDATE = 0x00000004
	}
}
