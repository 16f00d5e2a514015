// Stand-in for the FMOD Studio runtime (fmodstudio) behind the game's FMOD.Studio wrapper: a managed sound device without audio output.
// A bank is UTF-8 text, one entry a line: "<guid> <path> [<length ms>] [param:<name>]... [cue:<name>]..." (paths "event:/..." or "bus:/...");
// a line that does not start with a GUID is skipped. Events play for their length on the device clock (0 = until stopped).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace FMOD.StandIn
{
	public delegate RESULT EventCallback(uint type, IntPtr eventInstance, IntPtr parameters);

	public static class StudioDevice
	{
		// Values of the wrapper's FMOD.Studio enums (LOADING_STATE, PLAYBACK_STATE, STOP_MODE, EVENT_CALLBACK_TYPE).
		public const int UNLOADED = 1, LOADED = 3;
		public const int PLAYING = 0, STOPPED = 2, STARTING = 3, STOPPING = 4;
		public const int STOP_IMMEDIATE = 1;
		public const uint CB_STARTED = 1, CB_RESTARTED = 2, CB_STOPPED = 4;

		class Sys { public IntPtr LowLevel; public Stopwatch Clock = Stopwatch.StartNew(); public long LastMs; public float[] Listener = new float[3]; }
		class Bank { public Sys Owner; public List<Entry> Entries = new List<Entry>(); public bool SamplesLoaded; }
		class Entry { public Guid Id; public string Path; public int LengthMs; public List<string> Params = new List<string>(); public List<string> Cues = new List<string>(); public int SampleUsers; public Bank Bank; public IntPtr Handle; public float Fader = 1f; public bool Mute; }
		class Inst
		{
			public Entry Desc; public Sys Owner; public int State = STOPPED; public double PosMs; public bool Paused, Released;
			public float[] Position = new float[3];
			public Dictionary<string, float> Params = new Dictionary<string, float>();
			public EventCallback Callback; public uint Mask; public List<uint> Pending = new List<uint>();
			public Dictionary<string, IntPtr> Parts = new Dictionary<string, IntPtr>();
		}
		class Param { public Inst Owner; public string Name; }
		class Cue { public Inst Owner; }

		static readonly object s_Lock = new object();
		static readonly Dictionary<IntPtr, object> s_Handles = new Dictionary<IntPtr, object>();
		static long s_NextHandle = 0x1000;

		static IntPtr Add(object o) { IntPtr h = new IntPtr(s_NextHandle += 0x10); s_Handles[h] = o; return h; }
		static T Get<T>(IntPtr h) where T : class { object o; return s_Handles.TryGetValue(h, out o) ? o as T : null; }
		static IEnumerable<Entry> Entries(Sys sys) { foreach (object o in s_Handles.Values) { Bank b = o as Bank; if (b != null && b.Owner == sys) foreach (Entry e in b.Entries) yield return e; } }

		public static RESULT System_Create(out IntPtr system)
		{
			lock (s_Lock) { Sys sys = new Sys(); system = Add(sys); sys.LowLevel = Add(new object()); }
			return RESULT.OK;
		}
		public static RESULT System_Initialize(IntPtr system, int maxChannels)
		{
			lock (s_Lock) return Get<Sys>(system) == null ? RESULT.ERR_INVALID_HANDLE : maxChannels > 0 ? RESULT.OK : RESULT.ERR_INVALID_PARAM;
		}
		public static RESULT System_GetLowLevelSystem(IntPtr system, out IntPtr lowLevel)
		{
			lock (s_Lock) { Sys sys = Get<Sys>(system); lowLevel = sys != null ? sys.LowLevel : IntPtr.Zero; return sys != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE; }
		}
		public static RESULT System_Release(IntPtr system)
		{
			lock (s_Lock)
			{
				Sys sys = Get<Sys>(system);
				if (sys == null) return RESULT.ERR_INVALID_HANDLE;
				var owned = new List<IntPtr>();
				foreach (var kv in s_Handles)
					if (kv.Value == sys || (kv.Value as Bank)?.Owner == sys || (kv.Value as Inst)?.Owner == sys || (kv.Value as Param)?.Owner.Owner == sys || (kv.Value as Cue)?.Owner.Owner == sys) owned.Add(kv.Key);
				foreach (IntPtr h in owned) s_Handles.Remove(h);
				return RESULT.OK;
			}
		}

		/// <summary>Advances the clock of every playing event, ends those past their length, then calls the queued callbacks (outside the lock).</summary>
		public static RESULT System_Update(IntPtr system)
		{
			var calls = new List<KeyValuePair<IntPtr, Inst>>();
			lock (s_Lock)
			{
				Sys sys = Get<Sys>(system);
				if (sys == null) return RESULT.ERR_INVALID_HANDLE;
				long now = sys.Clock.ElapsedMilliseconds;
				long delta = now - sys.LastMs;
				sys.LastMs = now;
				foreach (var kv in s_Handles)
				{
					Inst i = kv.Value as Inst;
					if (i == null || i.Owner != sys) continue;
					if (i.State == STARTING) { i.State = PLAYING; i.Pending.Add(CB_STARTED); }
					else if (i.State == STOPPING) End(i);
					else if (i.State == PLAYING && !i.Paused)
					{
						i.PosMs += delta;
						if (i.Desc.LengthMs > 0 && i.PosMs >= i.Desc.LengthMs) End(i);
					}
					if (i.Pending.Count > 0 || (i.Released && i.State == STOPPED)) calls.Add(new KeyValuePair<IntPtr, Inst>(kv.Key, i));
				}
				foreach (var c in calls)
				{
					if (!c.Value.Released || c.Value.State != STOPPED) continue;
					s_Handles.Remove(c.Key);
					foreach (IntPtr part in c.Value.Parts.Values) s_Handles.Remove(part);
				}
			}
			foreach (var c in calls)
			{
				uint[] types; EventCallback cb; uint mask;
				lock (s_Lock) { types = c.Value.Pending.ToArray(); c.Value.Pending.Clear(); cb = c.Value.Callback; mask = c.Value.Mask; }
				if (cb != null) foreach (uint t in types) if ((t & mask) != 0) cb(t, c.Key, IntPtr.Zero);
			}
			return RESULT.OK;
		}
		static void End(Inst i) { i.State = STOPPED; i.PosMs = 0; i.Pending.Add(CB_STOPPED); }

		public static RESULT System_SetListenerPosition(IntPtr system, float x, float y, float z)
		{
			lock (s_Lock) { Sys sys = Get<Sys>(system); if (sys == null) return RESULT.ERR_INVALID_HANDLE; sys.Listener[0] = x; sys.Listener[1] = y; sys.Listener[2] = z; return RESULT.OK; }
		}

		/// <summary>Reads the bank's listing from memory (copied: the caller may free it at once).</summary>
		public static RESULT System_LoadBankMemory(IntPtr system, IntPtr data, int length, out IntPtr bank)
		{
			byte[] bytes = new byte[Math.Max(length, 0)];
			if (length > 0) Marshal.Copy(data, bytes, 0, length);
			return System_LoadBankMemory(system, bytes, out bank);
		}
		public static RESULT System_LoadBankMemory(IntPtr system, byte[] data, out IntPtr bank)
		{
			bank = IntPtr.Zero;
			lock (s_Lock)
			{
				Sys sys = Get<Sys>(system);
				if (sys == null) return RESULT.ERR_INVALID_HANDLE;
				if (data == null) return RESULT.ERR_INVALID_PARAM;
				// Loading the same data twice gives a second bank here. FMOD Studio refuses a bank
				// that is already loaded with ERR_EVENT_ALREADY_LOADED.
				Bank b = new Bank { Owner = sys };
				foreach (string line in Encoding.UTF8.GetString(data).Split('\n'))
				{
					string[] t = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
					Guid id;
					if (t.Length < 2 || !Guid.TryParse(t[0], out id)) continue;
					Entry e = new Entry { Id = id, Path = t[1], Bank = b };
					for (int k = 2; k < t.Length; ++k)
					{
						if (t[k].StartsWith("param:")) e.Params.Add(t[k].Substring(6));
						else if (t[k].StartsWith("cue:")) e.Cues.Add(t[k].Substring(4));
						else int.TryParse(t[k], out e.LengthMs);
					}
					b.Entries.Add(e);
				}
				bank = Add(b);
				return RESULT.OK;
			}
		}
		public static RESULT Bank_GetLoadingState(IntPtr bank, out int state)
		{
			lock (s_Lock) { state = Get<Bank>(bank) != null ? LOADED : UNLOADED; return Get<Bank>(bank) != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE; }
		}
		public static RESULT Bank_LoadSampleData(IntPtr bank)
		{
			lock (s_Lock) { Bank b = Get<Bank>(bank); if (b == null) return RESULT.ERR_INVALID_HANDLE; b.SamplesLoaded = true; return RESULT.OK; }
		}

		static RESULT Find(IntPtr system, Guid id, string prefix, out IntPtr handle)
		{
			handle = IntPtr.Zero;
			Sys sys = Get<Sys>(system);
			if (sys == null) return RESULT.ERR_INVALID_HANDLE;
			foreach (Entry e in Entries(sys))
			{
				if (e.Id != id || !e.Path.StartsWith(prefix)) continue;
				if (e.Handle == IntPtr.Zero) e.Handle = Add(e);
				handle = e.Handle;
				return RESULT.OK;
			}
			return RESULT.ERR_EVENT_NOTFOUND;
		}
		public static RESULT System_GetEventByID(IntPtr system, Guid id, out IntPtr description) { lock (s_Lock) return Find(system, id, "event:", out description); }
		public static RESULT System_GetBusByID(IntPtr system, Guid id, out IntPtr bus) { lock (s_Lock) return Find(system, id, "bus:", out bus); }

		/// <summary>Buses only keep their fader and mute, there is no mix to apply them to.</summary>
		public static RESULT Bus_SetFaderLevel(IntPtr bus, float level)
		{
			lock (s_Lock)
			{
				Entry e = Get<Entry>(bus);
				if (e == null) return RESULT.ERR_INVALID_HANDLE;
				if (!(level >= 0f)) return RESULT.ERR_INVALID_PARAM;
				e.Fader = level;
				return RESULT.OK;
			}
		}
		public static RESULT Bus_SetMute(IntPtr bus, bool mute)
		{
			lock (s_Lock) { Entry e = Get<Entry>(bus); if (e == null) return RESULT.ERR_INVALID_HANDLE; e.Mute = mute; return RESULT.OK; }
		}

		public static RESULT EventDescription_GetPath(IntPtr description, out string path)
		{
			lock (s_Lock) { Entry e = Get<Entry>(description); path = e?.Path; return e != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE; }
		}
		public static RESULT EventDescription_GetLength(IntPtr description, out int length)
		{
			lock (s_Lock) { Entry e = Get<Entry>(description); length = e != null ? e.LengthMs : 0; return e != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE; }
		}
		/// <summary>Sample data is counted per load/unload pair; it counts as loaded while a user holds it or its bank loaded all samples.</summary>
		public static RESULT EventDescription_SampleData(IntPtr description, int change, out int state)
		{
			lock (s_Lock)
			{
				Entry e = Get<Entry>(description);
				state = UNLOADED;
				if (e == null) return RESULT.ERR_INVALID_HANDLE;
				e.SampleUsers = Math.Max(0, e.SampleUsers + change);
				state = e.SampleUsers > 0 || e.Bank.SamplesLoaded ? LOADED : UNLOADED;
				return RESULT.OK;
			}
		}
		public static RESULT EventDescription_CreateInstance(IntPtr description, out IntPtr instance)
		{
			lock (s_Lock)
			{
				Entry e = Get<Entry>(description);
				instance = e != null ? Add(new Inst { Desc = e, Owner = e.Bank.Owner }) : IntPtr.Zero;
				return e != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
			}
		}

		public static RESULT EventInstance_Start(IntPtr instance)
		{
			lock (s_Lock)
			{
				Inst i = Get<Inst>(instance);
				if (i == null) return RESULT.ERR_INVALID_HANDLE;
				if (i.State != STOPPED) i.Pending.Add(CB_RESTARTED);
				i.State = STARTING;
				i.PosMs = 0;
				return RESULT.OK;
			}
		}
		public static RESULT EventInstance_Stop(IntPtr instance, int mode)
		{
			lock (s_Lock)
			{
				Inst i = Get<Inst>(instance);
				if (i == null) return RESULT.ERR_INVALID_HANDLE;
				if (i.State == STOPPED) return RESULT.OK;
				// A stop other than STOP_IMMEDIATE ends at the next System_Update here, unlike
				// FMOD Studio, which lets an event with a fade-out play that fade before it
				// reports STOPPED.
				if (mode == STOP_IMMEDIATE) End(i); else i.State = STOPPING;
				return RESULT.OK;
			}
		}
		public static RESULT EventInstance_Release(IntPtr instance)
		{
			lock (s_Lock)
			{
				Inst i = Get<Inst>(instance);
				if (i == null) return RESULT.ERR_INVALID_HANDLE;
				i.Released = true;
				return RESULT.OK;
			}
		}
		public static RESULT EventInstance_GetPlaybackState(IntPtr instance, out int state)
		{
			lock (s_Lock) { Inst i = Get<Inst>(instance); state = i != null ? i.State : STOPPED; return i != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE; }
		}
		public static RESULT EventInstance_SetPaused(IntPtr instance, bool paused)
		{
			lock (s_Lock) { Inst i = Get<Inst>(instance); if (i == null) return RESULT.ERR_INVALID_HANDLE; i.Paused = paused; return RESULT.OK; }
		}
		public static RESULT EventInstance_GetPaused(IntPtr instance, out bool paused)
		{
			lock (s_Lock) { Inst i = Get<Inst>(instance); paused = i != null && i.Paused; return i != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE; }
		}
		public static RESULT EventInstance_SetTimelinePosition(IntPtr instance, int position)
		{
			lock (s_Lock)
			{
				Inst i = Get<Inst>(instance);
				if (i == null) return RESULT.ERR_INVALID_HANDLE;
				if (position < 0) return RESULT.ERR_INVALID_PARAM;
				i.PosMs = i.Desc.LengthMs > 0 ? Math.Min(position, i.Desc.LengthMs) : position;
				return RESULT.OK;
			}
		}
		public static RESULT EventInstance_GetTimelinePosition(IntPtr instance, out int position)
		{
			lock (s_Lock) { Inst i = Get<Inst>(instance); position = i != null ? (int)i.PosMs : 0; return i != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE; }
		}
		public static RESULT EventInstance_Set3DPosition(IntPtr instance, float x, float y, float z)
		{
			lock (s_Lock) { Inst i = Get<Inst>(instance); if (i == null) return RESULT.ERR_INVALID_HANDLE; i.Position[0] = x; i.Position[1] = y; i.Position[2] = z; return RESULT.OK; }
		}
		public static RESULT EventInstance_SetCallback(IntPtr instance, EventCallback callback, uint mask)
		{
			lock (s_Lock) { Inst i = Get<Inst>(instance); if (i == null) return RESULT.ERR_INVALID_HANDLE; i.Callback = callback; i.Mask = mask; return RESULT.OK; }
		}
		public static RESULT EventInstance_GetParameter(IntPtr instance, string name, out IntPtr parameter)
		{
			lock (s_Lock)
			{
				Inst i = Get<Inst>(instance);
				parameter = IntPtr.Zero;
				if (i == null) return RESULT.ERR_INVALID_HANDLE;
				if (!i.Desc.Params.Contains(name)) return RESULT.ERR_EVENT_NOTFOUND;
				parameter = Part(i, "param:" + name, () => new Param { Owner = i, Name = name });
				return RESULT.OK;
			}
		}
		static IntPtr Part(Inst i, string key, Func<object> create)
		{
			IntPtr h;
			if (!i.Parts.TryGetValue(key, out h)) i.Parts[key] = h = Add(create());
			return h;
		}
		public static RESULT ParameterInstance_SetValue(IntPtr parameter, float value)
		{
			lock (s_Lock) { Param p = Get<Param>(parameter); if (p == null) return RESULT.ERR_INVALID_HANDLE; p.Owner.Params[p.Name] = value; return RESULT.OK; }
		}
		public static RESULT ParameterInstance_GetValue(IntPtr parameter, out float value)
		{
			lock (s_Lock)
			{
				Param p = Get<Param>(parameter);
				value = 0f;
				if (p == null) return RESULT.ERR_INVALID_HANDLE;
				p.Owner.Params.TryGetValue(p.Name, out value);
				return RESULT.OK;
			}
		}
		public static RESULT EventInstance_GetCue(IntPtr instance, string name, out IntPtr cue)
		{
			lock (s_Lock)
			{
				Inst i = Get<Inst>(instance);
				cue = IntPtr.Zero;
				if (i == null) return RESULT.ERR_INVALID_HANDLE;
				if (!i.Desc.Cues.Contains(name)) return RESULT.ERR_EVENT_NOTFOUND;
				cue = Part(i, "cue:" + name, () => new Cue { Owner = i });
				return RESULT.OK;
			}
		}
		/// <summary>Triggering a cue releases the event's sustain: a playing event then plays out and stops.</summary>
		public static RESULT CueInstance_Trigger(IntPtr cue)
		{
			lock (s_Lock)
			{
				Cue c = Get<Cue>(cue);
				if (c == null) return RESULT.ERR_INVALID_HANDLE;
				// Here the event ends at the next System_Update, whatever length it has left. In
				// FMOD Studio, triggering a cue only lets the timeline move past its sustain
				// points, and the event plays on from there.
				if (c.Owner.State != STOPPED) c.Owner.State = STOPPING;
				return RESULT.OK;
			}
		}
	}
}
