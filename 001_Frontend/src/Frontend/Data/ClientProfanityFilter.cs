/*
 * Loads a word list file through Manager.Load and, in the load callback, feeds it to
 * SimProfanityFilter; FilterString then masks matched spans with asterisks. The state moves from
 * None to InitStarted in Initialize and to InitDone in cbLoadDone, and Initialized reports only
 * InitDone. ResetMemory returns the state to None so that a later Initialize loads the list again.
 */
using System;
using System.Collections.Generic;
using SyraLin.Storage;
using SimulationShared;

namespace Frontend.Data
{

	public static class ClientProfanityFilter
	{
		enum EInitState
		{
			None,
			InitStarted,
			InitDone
		}
		static EInitState s_eInitialized = EInitState.None;

		public static void Initialize()
		{
			// Calls made while loading or after loading return early, so the list is requested at
			// most once per reset.
			if (s_eInitialized != EInitState.None)
			{
				return;
			}
			s_eInitialized = EInitState.InitStarted;

			string sPath = @"DATA:Binary/BadWordList.txt";
			if (s_data == null)
				s_data = cbLoadDone;
			Manager.Load(sPath, s_data);
		}


		public static string FilterString(string _sText)
		{
			var aBadWords = CheckForBadWord(_sText);
			if (aBadWords != null)
			{
				var sb = new System.Text.StringBuilder(_sText);

				foreach (var iter in aBadWords)
				{
					// A tuple is treated as exclusive start and inclusive end: (2,5) masks indices
					// 3 to 5, which is three characters. Masking keeps the text length, so later
					// spans stay aligned.
					int nStart = iter.Item1 + 1;
					int nLength = iter.Item2 - iter.Item1;

					sb.Remove(nStart, nLength);
					sb.Insert(nStart, new string('*', nLength));
				}
				_sText = sb.ToString();
			}
			return _sText;
		}

		public static List<Tuple<int, int>> CheckForBadWord(string _sText)
		{
			return SimProfanityFilter.CheckForBadWord(_sText);
		}

		static SyraLin.Storage.MemoryBlockLoaded s_data;

		public static bool Initialized { get { return s_eInitialized == EInitState.InitDone; } }

		public static void ResetMemory()
		{
			s_data = null;
			s_eInitialized = EInitState.None;
		}
		public static void ResetListeners() { }
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoOptimization | System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static void IncrementResetCounter() { VersionManager.ResetCounter++; }
		static void cbLoadDone(string _sourcePath, IMemoryBlock _data)
		{
			if (_data != null)
			{
				var stream = _data.GetStream();
				var sr = new System.IO.StreamReader(stream);
				SimProfanityFilter.Load(sr);
				_data.Dispose();
			}
			// This runs even when no data arrived, so Initialized can be true with no list loaded.
			s_eInitialized = EInitState.InitDone;
		}

		internal static void VersionChangeReset()
		{
			ResetMemory();
		}

		internal static void VersionChangeRestart()
		{
			ResetListeners();
		}

		internal static void VersionChangeInit()
		{
			IncrementResetCounter();
		}
	}
}
