/*
 * Signature FMOD Studio uses for event callbacks, receiving native instance and parameter
 * pointers.
 */
using System;

namespace FMOD.Studio
{
	public delegate RESULT EVENT_CALLBACK(EVENT_CALLBACK_TYPE type, IntPtr eventInstance, IntPtr parameters);
}
