/*
 * Bit flags for FMOD Studio event callback kinds. Each value is a single bit, so one mask can
 * select several kinds.
 */
using System;

namespace FMOD.Studio
{
	[Flags]
	public enum EVENT_CALLBACK_TYPE : uint
	{
		STARTED = 0x00000001, 
		RESTARTED = 0x00000002, 
		STOPPED = 0x00000004, 
		CREATE_PROGRAMMER_SOUND = 0x00000008, 
		DESTROY_PROGRAMMER_SOUND = 0x00000010, 
		PLUGIN_CREATED = 0x00000020, 
		PLUGIN_DESTROYED = 0x00000040, 
		CREATED = 0x00000080, 
		DESTROYED = 0x00000100, 
		START_FAILED = 0x00000200, 
		TIMELINE_MARKER = 0x00000400, 
		TIMELINE_BEAT = 0x00000800, 
		/// <summary>
		/// All bits set, which selects every callback kind.
		/// </summary>
		ALL = 0xFFFFFFFF
	}
}
