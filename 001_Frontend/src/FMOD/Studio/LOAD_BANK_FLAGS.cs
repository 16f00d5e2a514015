/*
 * Bit flags for FMOD Studio bank loading; NORMAL, zero, requests a blocking load.
 */
using System;

namespace FMOD.Studio
{
	[Flags]
	public enum LOAD_BANK_FLAGS : uint
	{
		NORMAL = 0x00000000, 
		NONBLOCKING = 0x00000001, 
		DECOMPRESS_SAMPLES = 0x00000002
	}
}
