// Stand-in for Android.OS.Looper/Handler/SystemClock: a real message queue per looper thread, ordered
// by due time (uptime milliseconds), run by Looper.Loop(); the host runs the main looper.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Android.Runtime;

namespace Android.OS
{
	/// <summary>
	/// Handlers insert work into their looper's queue by due time, after any entry with the same
	/// time; Loop waits on the queue's lock and runs each due item outside it until Quit.
	/// </summary>
	public static class SystemClock
	{
		static readonly Stopwatch s_Clock = Stopwatch.StartNew();
		public static long UptimeMillis() { return s_Clock.ElapsedMilliseconds; }
		/// <summary>
		/// Same clock as UptimeMillis here; Android's elapsedRealtime also counts time spent in
		/// deep sleep.
		/// </summary>
		public static long ElapsedRealtime() { return s_Clock.ElapsedMilliseconds; }
	}

	public sealed class Looper : Java.Lang.Object
	{
		struct Item { public long When; public long Seq; public Action Run; public Handler Owner; }

		static Looper s_Main;
		[ThreadStatic] static Looper t_Current;

		readonly List<Item> m_Queue = new List<Item>();
		long m_Seq;
		bool m_Quit;

		Looper() { Thread = Thread.CurrentThread; }

		public Thread Thread { get; private set; }
		public static Looper MainLooper { get { return s_Main; } }
		public static Looper MyLooper() { return t_Current; }

		public static void Prepare()
		{
			if (t_Current != null)
				throw new InvalidOperationException("Only one Looper may be created per thread");
			t_Current = new Looper();
		}

		public static void PrepareMainLooper()
		{
			Prepare();
			s_Main = t_Current;
		}

		internal void Enqueue(Handler owner, Action run, long when)
		{
			lock (m_Queue) {
				var item = new Item { When = when, Seq = m_Seq++, Run = run, Owner = owner };
				int i = m_Queue.Count;
				while (i > 0 && m_Queue[i - 1].When > when)
					i--;
				m_Queue.Insert(i, item);
				Monitor.PulseAll(m_Queue);
			}
		}

		internal void Remove(Handler owner, Action run)
		{
			lock (m_Queue)
				m_Queue.RemoveAll(x => x.Owner == owner && (run == null || x.Run == run));
		}

		/// <summary>Runs queued work as it falls due until Quit; an exception a handler of
		/// AndroidEnvironment.UnhandledExceptionRaiser does not handle ends the loop.</summary>
		public static void Loop()
		{
			var me = t_Current;
			while (true) {
				Action run;
				lock (me.m_Queue) {
					while (true) {
						if (me.m_Quit)
							return;
						long now = SystemClock.UptimeMillis();
						if (me.m_Queue.Count > 0 && me.m_Queue[0].When <= now)
							break;
						int wait = me.m_Queue.Count > 0 ? (int)Math.Min(int.MaxValue, me.m_Queue[0].When - now) : Timeout.Infinite;
						Monitor.Wait(me.m_Queue, wait);
					}
					run = me.m_Queue[0].Run;
					me.m_Queue.RemoveAt(0);
				}
				try {
					run();
				} catch (Exception e) {
					Console.WriteLine("E/AndroidRuntime: exception on {0}: {1}", me.Thread.Name ?? "main", e);
					if (!AndroidEnvironment.RaiseThrowable(e))
						throw;
				}
			}
		}

		public void Quit()
		{
			lock (m_Queue) {
				m_Quit = true;
				Monitor.PulseAll(m_Queue);
			}
		}
	}

	public class Handler : Java.Lang.Object
	{
		readonly Looper m_Looper;

		public Handler() : this(Looper.MyLooper()) { }

		public Handler(Looper looper)
		{
			if (looper == null)
				throw new InvalidOperationException("Can't create handler inside thread that has not called Looper.prepare()");
			m_Looper = looper;
		}

		public bool Post(Action action) { return PostDelayed(action, 0); }

		public bool PostDelayed(Action action, long delayMillis)
		{
			m_Looper.Enqueue(this, action, SystemClock.UptimeMillis() + Math.Max(0, delayMillis));
			// Always true here; Android returns false when the looper is quitting.
			return true;
		}

		public void RemoveCallbacks(Action action) { m_Looper.Remove(this, action); }
	}
}
