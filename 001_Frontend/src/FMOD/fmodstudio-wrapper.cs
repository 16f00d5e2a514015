/*
 * Wraps the Studio runtime in handle classes: each object keeps a raw pointer through HandleBase
 * and forwards every call to Device with that pointer, returning Device's RESULT unchanged. The
 * handles chain: System.create yields the system, which yields the low-level system, banks, buses
 * and event descriptions; a description yields event instances, and an instance yields parameter
 * and cue instances. Every method that yields a handle follows one pattern: Device fills an
 * IntPtr, and the wrapper is built only when the RESULT is OK, so the out value is null on
 * failure. Enum values reach Device as int (or uint for masks) and come back through casts.
 */
using System;

using Device = FMOD.StandIn.StudioDevice;

namespace FMOD.Studio
{
    /// <summary>
    /// The Studio half of the wrapper: thin handles over the Studio runtime, each call handing the
    /// raw pointer on, as FMOD.System does for the low level runtime.
    /// </summary>
    public class System : HandleBase
    {
        /// <summary>
        /// Static entry point that needs no existing handle; a failed create leaves studiosystem
        /// null, so callers test the RESULT before using it.
        /// </summary>
        public static RESULT create(out System studiosystem)
        {
            IntPtr rawPtr;
            RESULT result = Device.System_Create(out rawPtr);
            studiosystem = result == RESULT.OK ? new System(rawPtr) : null;
            return result;
        }
        public RESULT initialize(int maxchannels, INITFLAGS studioFlags, FMOD.INITFLAGS flags, IntPtr extradriverdata)
        {
            return Device.System_Initialize(rawPtr, maxchannels);
        }
        public RESULT release()
        {
            return Device.System_Release(rawPtr);
        }
        public RESULT update()
        {
            return Device.System_Update(rawPtr);
        }
        public RESULT getLowLevelSystem(out FMOD.System system)
        {
            IntPtr lowLevel;
            // The pointer Device returns here becomes a separate FMOD.System handle for the
            // low-level runtime, not another Studio System.
            RESULT result = Device.System_GetLowLevelSystem(rawPtr, out lowLevel);
            system = result == RESULT.OK ? new FMOD.System(lowLevel) : null;
            return result;
        }
        public RESULT getEventByID(Guid guid, out EventDescription _event)
        {
            IntPtr eventraw;
            RESULT result = Device.System_GetEventByID(rawPtr, guid, out eventraw);
            _event = result == RESULT.OK ? new EventDescription(eventraw) : null;
            return result;
        }
        public RESULT getBusByID(Guid guid, out Bus bus)
        {
            IntPtr busraw;
            RESULT result = Device.System_GetBusByID(rawPtr, guid, out busraw);
            bus = result == RESULT.OK ? new Bus(busraw) : null;
            return result;
        }
        public RESULT setListenerAttributes(int listener, _3D_ATTRIBUTES attributes)
        {
            return Device.System_SetListenerPosition(rawPtr, attributes.position.x, attributes.position.y, attributes.position.z);
        }
        public RESULT loadBankMemory(byte[] buffer, LOAD_BANK_FLAGS flags, out Bank bank)
        {
            IntPtr bankraw;
            RESULT result = Device.System_LoadBankMemory(rawPtr, buffer, out bankraw);
            bank = result == RESULT.OK ? new Bank(bankraw) : null;
            return result;
        }
        /// <summary>
        /// The runtime copies the bank out of the memory, so zeroDataLength is true: no bytes of the
        /// caller's memory stay in use and the view may be closed at once.
        /// </summary>
        public RESULT loadBankMemoryPtr(IntPtr buffer, int length, LOAD_BANK_FLAGS flags, out Bank bank, out bool zeroDataLength)
        {
            IntPtr bankraw;
            RESULT result = Device.System_LoadBankMemory(rawPtr, buffer, length, out bankraw);
            bank = result == RESULT.OK ? new Bank(bankraw) : null;
            // Set to true whatever the RESULT is, so it also reads true when loading failed.
            zeroDataLength = true;
            return result;
        }

        /// <summary>
        /// The pointer goes to HandleBase, whose rawPtr every method of this class forwards.
        /// </summary>
        public System(IntPtr raw) : base(raw) { }
    }

    public class EventDescription : HandleBase
    {
        public RESULT getPath(out string path)
        {
            return Device.EventDescription_GetPath(rawPtr, out path);
        }
        public RESULT getLength(out int length)
        {
            return Device.EventDescription_GetLength(rawPtr, out length);
        }
        public RESULT createInstance(out EventInstance instance)
        {
            IntPtr newPtr;
            RESULT result = Device.EventDescription_CreateInstance(rawPtr, out newPtr);
            instance = result == RESULT.OK ? new EventInstance(newPtr) : null;
            return result;
        }
        /// <summary>
        /// Loading, unloading and querying sample data share EventDescription_SampleData and differ
        /// only in the int passed as the second argument. Load and unload discard the state Device
        /// writes back.
        /// </summary>
        public RESULT loadSampleData()
        {
            int state;
            return Device.EventDescription_SampleData(rawPtr, 1, out state);
        }
        public RESULT unloadSampleData()
        {
            int state;
            return Device.EventDescription_SampleData(rawPtr, -1, out state);
        }
        public RESULT getSampleLoadingState(out LOADING_STATE state)
        {
            int value;
            RESULT result = Device.EventDescription_SampleData(rawPtr, 0, out value);
            // The cast runs even when result is not OK, so state holds whatever int Device wrote;
            // check the RESULT before trusting it.
            state = (LOADING_STATE)value;
            return result;
        }

        public EventDescription(IntPtr raw) : base(raw) { }
    }

    public class EventInstance : HandleBase
    {
        public RESULT start()
        {
            return Device.EventInstance_Start(rawPtr);
        }
        public RESULT stop(STOP_MODE mode)
        {
            // STOP_MODE crosses to Device as its underlying int value.
            return Device.EventInstance_Stop(rawPtr, (int)mode);
        }
        public RESULT release()
        {
            return Device.EventInstance_Release(rawPtr);
        }
        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            int value;
            RESULT result = Device.EventInstance_GetPlaybackState(rawPtr, out value);
            // Same pattern as getSampleLoadingState: the raw int is cast to PLAYBACK_STATE without
            // regard to the RESULT.
            state = (PLAYBACK_STATE)value;
            return result;
        }
        public RESULT getPaused(out bool paused)
        {
            return Device.EventInstance_GetPaused(rawPtr, out paused);
        }
        public RESULT setPaused(bool paused)
        {
            return Device.EventInstance_SetPaused(rawPtr, paused);
        }
        public RESULT getTimelinePosition(out int position)
        {
            return Device.EventInstance_GetTimelinePosition(rawPtr, out position);
        }
        public RESULT setTimelinePosition(int position)
        {
            return Device.EventInstance_SetTimelinePosition(rawPtr, position);
        }
        public RESULT set3DAttributes(_3D_ATTRIBUTES attributes)
        {
            // Device takes the position as three separate floats, read from attributes.position.
            return Device.EventInstance_Set3DPosition(rawPtr, attributes.position.x, attributes.position.y, attributes.position.z);
        }
        public RESULT getParameter(string name, out ParameterInstance instance)
        {
            IntPtr paramraw;
            // A null ParameterInstance comes back for any non-OK RESULT, such as a name Device
            // does not resolve, so check the RESULT before using it.
            RESULT result = Device.EventInstance_GetParameter(rawPtr, name, out paramraw);
            instance = result == RESULT.OK ? new ParameterInstance(paramraw) : null;
            return result;
        }
        public RESULT getCue(string name, out CueInstance instance)
        {
            IntPtr cueraw;
            RESULT result = Device.EventInstance_GetCue(rawPtr, name, out cueraw);
            instance = result == RESULT.OK ? new CueInstance(cueraw) : null;
            return result;
        }
        /// <summary>
        /// The caller keeps the delegate referenced while it is set (see EVENT_CALLBACK); null
        /// clears it.
        /// </summary>
        public RESULT setCallback(EVENT_CALLBACK callback, EVENT_CALLBACK_TYPE callbackmask = EVENT_CALLBACK_TYPE.ALL)
        {
            // A null callback goes to Device as null instead of being wrapped, which is what
            // clears it. Otherwise each call builds a new lambda that casts Device's raw type code
            // to EVENT_CALLBACK_TYPE before invoking the caller's delegate. The mask is cast to
            // uint.
            return Device.EventInstance_SetCallback(rawPtr, callback == null ? null : (type, instance, parameters) => callback((EVENT_CALLBACK_TYPE)type, instance, parameters), (uint)callbackmask);
        }

        public EventInstance(IntPtr raw) : base(raw) { }
    }

    public class ParameterInstance : HandleBase
    {
        public RESULT getValue(out float value)
        {
            return Device.ParameterInstance_GetValue(rawPtr, out value);
        }
        public RESULT setValue(float value)
        {
            // The value is handed to Device as given; no range check happens here.
            return Device.ParameterInstance_SetValue(rawPtr, value);
        }

        public ParameterInstance(IntPtr raw) : base(raw) { }
    }

    public class CueInstance : HandleBase
    {
        public RESULT trigger()
        {
            // A cue handle has this one operation, forwarded with its pointer.
            return Device.CueInstance_Trigger(rawPtr);
        }

        public CueInstance(IntPtr raw) : base(raw) { }
    }

    public class Bank : HandleBase
    {
        public RESULT getLoadingState(out LOADING_STATE state)
        {
            int value;
            // The raw int becomes a LOADING_STATE even when the RESULT is not OK.
            RESULT result = Device.Bank_GetLoadingState(rawPtr, out value);
            state = (LOADING_STATE)value;
            return result;
        }
        public RESULT loadSampleData()
        {
            // Unlike EventDescription, the bank has its own Device call for sample data, which
            // reports no state back; poll getLoadingState for progress.
            return Device.Bank_LoadSampleData(rawPtr);
        }

        public Bank(IntPtr raw) : base(raw) { }
    }

    public class Bus : HandleBase
    {
        public RESULT setFaderLevel(float level)
        {
            // The level reaches Device unchanged; any clamping would happen there.
            return Device.Bus_SetFaderLevel(rawPtr, level);
        }
        public RESULT setMute(bool mute)
        {
            // Muting goes through its own Device call, so it is a separate setting from the fader
            // level set above.
            return Device.Bus_SetMute(rawPtr, mute);
        }

        public Bus(IntPtr raw) : base(raw) { }
    }
}
