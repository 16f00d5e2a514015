/*
 * Creating a transaction while another is current throws; Commit, Dispose and the static resets
 * clear the current one. On Commit, added objects are notified with ClientAction. Disposing
 * without a commit re-syncs them and notifies the ones that changed.
 */
using System;
using System.Collections.Generic;

namespace SyraLin.Network
{
	public class Transaction : IDisposable
	{
		[SyraLin.Base.MergerCustomReset]
		internal static void VersionChangeReset()
		{
			s_Current = null;
		}

		static Transaction s_Current;

		HashSet<ISync> m_Objects = new HashSet<ISync>();
		bool m_IsCommited = false;

		public Transaction()
		{
			if (s_Current != null) throw new Exception("Transaction already active");
			s_Current = this;
		}

		public void Dispose()
		{
			if (!m_IsCommited)
			{
				Rollback();
			}

			s_Current = null;
		}

		public void Commit()
		{
			s_Current = null;

			foreach (ISync o in m_Objects)
			{
				o.FireChange(ChangeReason.ClientAction);
			}

			m_IsCommited = true;
		}

		public void Rollback()
		{
			SyncAll();
		}

		/// <summary>
		/// Every object syncs before any is notified, so handlers see all objects already synced.
		/// </summary>
		public void SyncAll()
		{
			List<ISync> fireObjects = new List<ISync>();
			foreach (ISync o in m_Objects)
			{
				if (o.Sync())
				{
					fireObjects.Add(o);
				}
			}

			foreach (ISync o in fireObjects)
			{
				o.FireChange(ChangeReason.Syncronisation);
			}
		}

		public static Transaction Current {
			get { 
				return s_Current;
			}
		}

		/// <summary>
		/// Returns false for an object that was already added.
		/// </summary>
		public bool AddObject(ISync sync)
		{
			if (m_Objects.Contains(sync))
			{
				return false;
			}

			m_Objects.Add(sync);
			return true;
		}

		public static void hmz()
		{
		    s_Current = null;
		}
	}
}
