/*
 * Holds the client-side copy of one player mission, eight plain fields, and keeps it in step with
 * a shadow object passed to the constructor. Values arrive in two ways. Internal setters report
 * whether a field really changed. Sync copies every field from the shadow, but only when the sync
 * counter reaches zero. CanSync reads the same counter, so callers can tell when pushing values
 * through the setters is allowed. FireChange raises OnChange with a reason the caller supplies.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using SyraLin.Network;

namespace GameState
{
	public class PlayerMission: IPlayerMissionChangeable, IPlayerMission, ISync
	{
		private long m_Id;
		private int m_IdMDMission;
		private byte m_State;
		private byte m_HQLevelStart;
		private DateTime m_DateCreated;
		private DateTime m_DateStarted;
		private DateTime m_DateCompleted;
		private int m_Progress;

		/// <summary>
		/// Shadow this object mirrors; Sync reads it through the IPlayerMission interface, so it
		/// must not be null when Sync runs.
		/// </summary>
		private Shadow.PlayerMission m_ShadowObject;
		public PlayerMission(Shadow.PlayerMission shadow)
		{
			m_ShadowObject = shadow;
		}

		public Shadow.PlayerMission Shadow
		{
			get{ return m_ShadowObject; }
		}

		/// <summary>
		/// Each setter returns true only when the stored value differs, so callers can OR the
		/// results together to learn whether anything changed; setting the same value twice reports
		/// false the second time.
		/// </summary>
		internal bool SetId(long value)
		{
			if(m_Id==value)
			{
				return false;
			}

			m_Id = value;
			return true;
		}

		long IPlayerMission.Id { get { return m_Id; } }

		internal bool SetIdMDMission(int value)
		{
			if(m_IdMDMission==value)
			{
				return false;
			}

			m_IdMDMission = value;
			return true;
		}

		int IPlayerMission.IdMDMission { get { return m_IdMDMission; } }

		internal bool SetState(byte value)
		{
			if(m_State==value)
			{
				return false;
			}

			m_State = value;
			return true;
		}

		byte IPlayerMission.State { get { return m_State; } }

		internal bool SetHQLevelStart(byte value)
		{
			if(m_HQLevelStart==value)
			{
				return false;
			}

			m_HQLevelStart = value;
			return true;
		}

		byte IPlayerMission.HQLevelStart { get { return m_HQLevelStart; } }

		internal bool SetDateCreated(DateTime value)
		{
			if(m_DateCreated==value)
			{
				return false;
			}

			m_DateCreated = value;
			return true;
		}

		DateTime IPlayerMission.DateCreated { get { return m_DateCreated; } }

		internal bool SetDateStarted(DateTime value)
		{
			if(m_DateStarted==value)
			{
				return false;
			}

			m_DateStarted = value;
			return true;
		}

		DateTime IPlayerMission.DateStarted { get { return m_DateStarted; } }

		internal bool SetDateCompleted(DateTime value)
		{
			if(m_DateCompleted==value)
			{
				return false;
			}

			m_DateCompleted = value;
			return true;
		}

		DateTime IPlayerMission.DateCompleted { get { return m_DateCompleted; } }

		internal bool SetProgress(int value)
		{
			if(m_Progress==value)
			{
				return false;
			}

			m_Progress = value;
			return true;
		}

		int IPlayerMission.Progress { get { return m_Progress; } }

		/// <summary>
		/// Pending-sync counter: CanSync is true only at zero, and each ISync.Sync call lowers it
		/// by one.
		/// </summary>
		private int m_SyncCounter;
		internal bool CanSync{ get{ return m_SyncCounter==0; }}

		/// <summary>
		/// The subscriber check avoids invoking a null delegate when no handler is attached.
		/// </summary>
		internal void FireChange(SyraLin.Network.ChangeReason reason)
		{
			if(OnChange!=null)
			{
				OnChange(reason);
			}
		}

		void ISync.FireChange(SyraLin.Network.ChangeReason reason)
		{
			FireChange(reason);
		}

		/// <summary>
		/// Only the call that brings the counter to exactly zero copies the fields. For example, at
		/// 2 the first call leaves 1 and returns false, and the second reaches 0 and copies. The
		/// result is true if at least one of the eight fields differed from the shadow.
		/// </summary>
		bool ISync.Sync()
		{
			m_SyncCounter--;
			if(m_SyncCounter!=0)
			{
				return false;
			}

			bool result = false;
			if(m_Id!=((IPlayerMission)m_ShadowObject).Id)
			{
				m_Id = ((IPlayerMission)m_ShadowObject).Id;
				result = true;
			}

			if(m_IdMDMission!=((IPlayerMission)m_ShadowObject).IdMDMission)
			{
				m_IdMDMission = ((IPlayerMission)m_ShadowObject).IdMDMission;
				result = true;
			}

			if(m_State!=((IPlayerMission)m_ShadowObject).State)
			{
				m_State = ((IPlayerMission)m_ShadowObject).State;
				result = true;
			}

			if(m_HQLevelStart!=((IPlayerMission)m_ShadowObject).HQLevelStart)
			{
				m_HQLevelStart = ((IPlayerMission)m_ShadowObject).HQLevelStart;
				result = true;
			}

			if(m_DateCreated!=((IPlayerMission)m_ShadowObject).DateCreated)
			{
				m_DateCreated = ((IPlayerMission)m_ShadowObject).DateCreated;
				result = true;
			}

			if(m_DateStarted!=((IPlayerMission)m_ShadowObject).DateStarted)
			{
				m_DateStarted = ((IPlayerMission)m_ShadowObject).DateStarted;
				result = true;
			}

			if(m_DateCompleted!=((IPlayerMission)m_ShadowObject).DateCompleted)
			{
				m_DateCompleted = ((IPlayerMission)m_ShadowObject).DateCompleted;
				result = true;
			}

			if(m_Progress!=((IPlayerMission)m_ShadowObject).Progress)
			{
				m_Progress = ((IPlayerMission)m_ShadowObject).Progress;
				result = true;
			}

			return result;
		}

		public event SyraLin.Network.Change OnChange;
	}
}
