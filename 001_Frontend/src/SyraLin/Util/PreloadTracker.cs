using System;
using System.Collections.Generic;

namespace SyraLin.Util
{
	/// <summary>
	/// Dieser Tracker sammelt Informationen über Lade- und Fortschritts-Methoden,
	/// die dann in bestimmten Prioritäten ausgeführt werden können.
	/// </summary>
	public class PreloadTracker
	{
		#region Member Variables

		/// <summary>
		/// Diese Eintrags-Struktur enthält sowohl eine Lademethode als auch eine
		/// ProgressMethode, die jeweils asynchrone Loads anstoßen und deren
		/// Fortschritt anzeigen.
		/// </summary>
		private struct Entry
		{
			/// <summary>
			/// May be null; only the progress method is called unconditionally.
			/// </summary>
			public BeginLoadMethod		m_Load;
			/// <summary>
			/// Must not be null and should return 0..1.
			/// </summary>
			public LoadProgressMethod	m_Progress;
			/// <summary>
			/// Weight in the weighted mean. A zero factor makes an entry count for nothing.
			/// </summary>
			public float				m_Factor;

			public Entry( BeginLoadMethod _load,
						  LoadProgressMethod _progress,
						  float _fFactor = 1f)
			{
				m_Load		= _load;
				m_Progress	= _progress;
				m_Factor	= _fFactor;
			}
		}

		/// <summary>
		/// Diese Collection gruppiert die Lade-Entries nach ihrer Priorität.
		/// </summary>
		private Dictionary<int, List<Entry>> m_Entries = new Dictionary<int, List<Entry>>();
		/// <summary>
		/// Diese Collection hält die Prioritäten der Lade-Aufgaben in aufsteigender Folge.
		/// </summary>
		private List<int> m_lPriorities = new List<int>();
		/// <summary>
		/// Die Anzahl der verschiedenen Prioritäten.
		/// </summary>
		private int m_iPriorityCount;
		/// <summary>
		/// Die aktuell behandelte Priorität.
		/// </summary>
		private int m_iCurrentPriority = int.MaxValue;
		/// <summary>
		/// Die Anzahl der bereits abgearbeiteten Prioritäten
		/// </summary>
		private int m_iPriorityProcessed;

		#endregion

		/// <summary>
		/// Ein Element wird mit letztlich zwei MethodInvokern hinzugefügt - einer
		/// für das Laden, einer für die Fortschrittsanzeige.
		/// Dadurch können auch async/await Methoden genutzt werden.
		/// </summary>
		/// <param name="_load">Die Methode, die das Laden beginnt. Kann null sein,
		/// wenn von Anfang an mit dem Fortschritt der Lademethode gearbeitet werden soll.</param>
		/// <param name="_progress">Die Methode, die regelmäßig aufgerufen wird um den
		/// Fortschritt zu verfolgen. Muss zwischen 0 und 1 liegen.</param>
		/// <param name="_iPriority">Die Priorität, in der der Ladeprozess gestartet wird -
		/// niedrigere Werte bedeuten höhere Priorität.</param>
		/// <param name="_fFactor">Der Wichtigkeitsfaktor. Höhere Faktoren tragen mehr zur
		/// Berechnung der Fortschrittsmethode bei.</param>
		public void AddElement(	BeginLoadMethod _load,
			LoadProgressMethod _progress,
			int _iPriority,
			float _fFactor = 1f)
		{
			// AddElement and GetProgress lock the same object, so entries can be added while
			// progress is polled.
			lock (this)
			{
				// neue Priorität?
				if (!m_Entries.ContainsKey(_iPriority))
				{
					// Counts distinct priorities and never decreases. It is the divisor of the
					// overall progress.
					m_iPriorityCount++;
					// sortierte Priorität einfügen
					m_lPriorities.Add(_iPriority);
					// Re-sorting after each insert keeps index 0 at the lowest value, which is
					// started first.
					m_lPriorities.Sort();
					// Liste anlegen
					m_Entries[_iPriority] = new List<Entry>();
				}
				m_Entries[_iPriority].Add(new Entry(_load, _progress, _fFactor));
			}
		}

		/// <summary>
		/// Liefert den aktuellen, gewichteten Fortschritt aller enthaltenen Fortschritts-
		/// Methoden. Der Fortschritt ist immer zwischen 0 und 1, wie bei den
		/// LoadProgressMethods.
		/// Der erste Aufruf der Methode stößt alle BeginLoad-Methoden an,
		/// geordnet nach ihrer Priorität. Zu diesem Zeitpunkt liegt also der Fortschritt
		/// noch bei 0 Prozent.
		/// </summary>
		/// <returns>Der gewichtete Fortschritt.</returns>
		public float GetProgress()
		{
			// Weighted sum of the progress values of the current priority.
			float fCompletion = 0f;
			// Sum of the factors, the denominator.
			float fResult = 0f;
			lock (this)
			{
				// GetProgress needs at least one prior AddElement, because m_lPriorities[0] throws
				// on an empty list.
				List<Entry> startEntries = null;
				// erster Aufruf?
				if (m_iCurrentPriority == int.MaxValue)
				{
					// lowest priority value comes first
					m_iCurrentPriority = m_lPriorities[0];
					// remove and fetch the priority
					m_lPriorities.Remove(m_iCurrentPriority);
					// Load methods of a priority start only on the first call after switching to
					// it.
					startEntries = m_Entries[m_iCurrentPriority];
					foreach (Entry e in startEntries)
					{
						if (e.m_Load != null)
						{
							e.m_Load();
						}
					}
				}
				else
				{
					// Later calls only poll progress and do not start the loads again.
					startEntries = m_Entries[m_iCurrentPriority];
				}

				// get overall progress of the current priority *entries*
				foreach (Entry e in startEntries)
				{
					fCompletion += e.m_Progress() * e.m_Factor;
					fResult += e.m_Factor;
				}
			}
			// calculate current priority progress
			float fPriorityProgress = 0f;
			if (fResult == 0f)
			{
				// With all factors zero the priority counts as finished.
				fPriorityProgress = 1f;
			}
			else if (fCompletion == 0f)
			{
				fPriorityProgress = 0f;
			}
			else
			{
				// Example: factors 1 and 3 with progress 1 and 0 give 1/4 = 0.25.
				fPriorityProgress = fCompletion / fResult;
			}
			// calculate overall progress
			fPriorityProgress = (m_iPriorityProcessed + fPriorityProgress) / m_iPriorityCount;

			// switch to next priority?
			if (fCompletion == fResult && m_lPriorities.Count > 0)
			{
				// Switches only when the weighted completion equals the total exactly, so every
				// weighted entry must report exactly 1. The last priority never switches and stays
				// current.
				m_iPriorityProcessed++;
				m_iCurrentPriority = int.MaxValue; // set back to initialization constant
			}

			// The result is (processed + current) / count. Example: 3 priorities, 1 processed,
			// current 0.5 gives 1.5 / 3 = 0.5.
			return fPriorityProgress;
		}
	}
}
