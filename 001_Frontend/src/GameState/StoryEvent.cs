/*
 * Mirrors a story event's ids, step range, alliance names and conquest date locally, next to a
 * shadow object. Writes come only through the internal Set methods, each of which returns whether
 * the value differed. Reads go through the explicit IStoryEvent members. Sync lowers a pending
 * counter and, only when it reaches zero, replaces every field with the shadow's value and reports
 * whether any differed. FireChange then notifies OnChange listeners when the caller asks.
 */
using System;
using SyraLin.Network;
using GameState.Shadow;

namespace GameState
{
	public class StoryEvent : IStoryEventChangeable, IStoryEvent, ISync
	{
		private long m_Id;
		private int m_IdMDStoryEvent;
		private long m_StartStep;
		private long m_EndStep;
		private int m_MDPOIId;
		private string m_AllianceOwnerName;
		private string m_AllianceLostName;
		private DateTime m_ConquerDate;
		
		private	GameState.Shadow.StoryEvent m_ShadowObject;
		/// <summary>
		/// CanSync reads this and is true only at zero; Sync lowers it before deciding whether to
		/// copy.
		/// </summary>
		private	int m_SyncCounter = 0;
		
		public StoryEvent(GameState.Shadow.StoryEvent shadow)
		{
			this.m_ShadowObject = shadow;
		}
		
		public GameState.Shadow.StoryEvent Shadow
		{
			get
			{
				return this.m_ShadowObject;
			}
		}
		
		internal bool SetId(long value)
		{
			if (this.m_Id == value)
			{
				return false;
			}
			
			this.m_Id = value;
			return true;
		}
		
		long IStoryEvent.Id
		{
			get
			{
				return this.m_Id;
			}
		}
		internal bool SetIdMDStoryEvent(int value)
		{
			if (this.m_IdMDStoryEvent == value)
			{
				return false;
			}
			
			this.m_IdMDStoryEvent = value;
			return true;
		}
		
		int IStoryEvent.IdMDStoryEvent
		{
			get
			{
				return this.m_IdMDStoryEvent;
			}
		}
		internal bool SetStartStep(long value)
		{
			if (this.m_StartStep == value)
			{
				return false;
			}
			
			this.m_StartStep = value;
			return true;
		}
		
		long IStoryEvent.StartStep
		{
			get
			{
				return this.m_StartStep;
			}
		}
		internal bool SetEndStep(long value)
		{
			if (this.m_EndStep == value)
			{
				return false;
			}
			
			this.m_EndStep = value;
			return true;
		}
		
		long IStoryEvent.EndStep
		{
			get
			{
				return this.m_EndStep;
			}
		}
		internal bool SetMDPOIId(int value)
		{
			if (this.m_MDPOIId == value)
			{
				return false;
			}
			
			this.m_MDPOIId = value;
			return true;
		}
		
		int IStoryEvent.MDPOIId
		{
			get
			{
				return this.m_MDPOIId;
			}
		}
		/// <summary>
		/// The C# string == compares by value, so a separate but equal string returns false. Null
		/// against null also counts as equal.
		/// </summary>
		internal bool SetAllianceOwnerName(string value)
		{
			if (this.m_AllianceOwnerName == value)
			{
				return false;
			}
			
			this.m_AllianceOwnerName = value;
			return true;
		}
		
		string IStoryEvent.AllianceOwnerName
		{
			get
			{
				return this.m_AllianceOwnerName;
			}
		}
		internal bool SetAllianceLostName(string value)
		{
			if (this.m_AllianceLostName == value)
			{
				return false;
			}
			
			this.m_AllianceLostName = value;
			return true;
		}
		
		string IStoryEvent.AllianceLostName
		{
			get
			{
				return this.m_AllianceLostName;
			}
		}
		/// <summary>
		/// DateTime equality compares ticks only, so a value that differs just in Kind is treated
		/// as unchanged and is not stored.
		/// </summary>
		internal bool SetConquerDate(DateTime value)
		{
			if (this.m_ConquerDate == value)
			{
				return false;
			}
			
			this.m_ConquerDate = value;
			return true;
		}
		
		DateTime IStoryEvent.ConquerDate
		{
			get
			{
				return this.m_ConquerDate;
			}
		}
	
		
		#region ISync implementation
		
		internal bool CanSync
		{
			get
			{
				return this.m_SyncCounter == 0;
			}
		}
		
		public event Change OnChange;
		
		internal void FireChange(ChangeReason reason)
		{
			if (this.OnChange != null)
			{
				this.OnChange(reason);
			}
		}
		
		void ISync.FireChange(ChangeReason reason)
		{
			FireChange(reason);
		}
		
		/// <summary>
		/// Compares and copies field by field. For example, shadow EndStep 120 against local 100
		/// stores 120 and returns true even when every other field matches.
		/// </summary>
		bool ISync.Sync()
		{
			this.m_SyncCounter--;
			
			if (this.m_SyncCounter != 0)
			{
				return false;
			}
			
			bool bChanged = false;
			IStoryEvent shadow = this.m_ShadowObject;
			
			if (this.m_Id != shadow.Id)
			{
				this.m_Id = shadow.Id;
				bChanged = true;
			}
			
			if (this.m_IdMDStoryEvent != shadow.IdMDStoryEvent)
			{
				this.m_IdMDStoryEvent = shadow.IdMDStoryEvent;
				bChanged = true;
			}
			
			if (this.m_StartStep != shadow.StartStep)
			{
				this.m_StartStep = shadow.StartStep;
				bChanged = true;
			}
			
			if (this.m_EndStep != shadow.EndStep)
			{
				this.m_EndStep = shadow.EndStep;
				bChanged = true;
			}
			
			if (this.m_MDPOIId != shadow.MDPOIId)
			{
				this.m_MDPOIId = shadow.MDPOIId;
				bChanged = true;
			}
			
			// A null shadow name replaces a non-null local name and counts as a change.
			if (this.m_AllianceOwnerName != shadow.AllianceOwnerName)
			{
				this.m_AllianceOwnerName = shadow.AllianceOwnerName;
				bChanged = true;
			}
			
			if (this.m_AllianceLostName != shadow.AllianceLostName)
			{
				this.m_AllianceLostName = shadow.AllianceLostName;
				bChanged = true;
			}
			
			if (this.m_ConquerDate != shadow.ConquerDate)
			{
				this.m_ConquerDate = shadow.ConquerDate;
				bChanged = true;
			}

			return bChanged;
		}
		#endregion
	}
}
