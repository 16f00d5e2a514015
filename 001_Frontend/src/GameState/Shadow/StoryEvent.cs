/*
 * Keeps a shadow copy of a story event's ids, start and end steps, two alliance names and a date,
 * read from a binary update stream. ParseUpdateData loops over pairs of a UInt32 field id and a
 * value until id 0. It stores each differing value and, while CanSync allows, forwards it to the
 * GameState.StoryEvent created in the constructor. The per-record changes flag decides whether
 * that client goes into changedObjects when the record ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SyraLin.Network;

namespace GameState.Shadow
{
	public class StoryEvent : IStoryEvent
	{
		private long m_Id;
		private int m_IdMDStoryEvent;
		private long m_StartStep;
		private long m_EndStep;
		private int m_MDPOIId;
		private string m_AllianceOwnerName;
		private string m_AllianceLostName;
		private DateTime m_ConquerDate;

        public StoryEvent()
        {
            m_ClientObject = new GameState.StoryEvent(this);
        }

        private GameState.StoryEvent m_ClientObject;
        public GameState.StoryEvent ClientObject
        {
            get { return m_ClientObject; }
        }

		internal void ParseUpdateData(BinaryReader reader, HashSet<ISync> changedObjects)
		{
			bool changes = false;
			while (true)
			{
				// An id not handled below reads no value bytes, so only these ids may appear in a
				// story event record.
				uint fieldId = reader.ReadUInt32();
				switch (fieldId)
				{
					case 0:
						if (changes && changedObjects != null)
						{
							changedObjects.Add(m_ClientObject);
						}
						return;

					case 717046770:
					{
						long value = reader.ReadInt64();
						if (m_Id != value)
						{
							m_Id = value;
							if (m_ClientObject != null && m_ClientObject.CanSync)
							{
								changes |= m_ClientObject.SetId(value);
							}
						}
						break;
					}

					case 2775797757:
					{
						int value = reader.ReadInt32();
						if (m_IdMDStoryEvent != value)
						{
							m_IdMDStoryEvent = value;
							if (m_ClientObject != null && m_ClientObject.CanSync)
							{
								changes |= m_ClientObject.SetIdMDStoryEvent(value);
							}
						}
						break;
					}

					case 544921085:
					{
						// The start and end steps are separate Int64 fields; nothing here checks
						// that the end step is after the start step.
						long value = reader.ReadInt64();
						if (m_StartStep != value)
						{
							m_StartStep = value;
							if (m_ClientObject != null && m_ClientObject.CanSync)
							{
								changes |= m_ClientObject.SetStartStep(value);
							}
						}
						break;
					}

					case 400339993:
					{
						long value = reader.ReadInt64();
						if (m_EndStep != value)
						{
							m_EndStep = value;
							if (m_ClientObject != null && m_ClientObject.CanSync)
							{
								changes |= m_ClientObject.SetEndStep(value);
							}
						}
						break;
					}

					case 3274892127:
					{
						int value = reader.ReadInt32();
						if (m_MDPOIId != value)
						{
							m_MDPOIId = value;
							if (m_ClientObject != null && m_ClientObject.CanSync)
							{
								changes |= m_ClientObject.SetMDPOIId(value);
							}
						}
						break;
					}

					case 1016815214:
					{
						// A presence byte precedes each name: 0 means null with no string bytes
						// after it, and any other value is followed by a length-prefixed string. A
						// null name and an empty name are therefore different values and compare
						// as unequal.
						string value = reader.ReadByte() == 0 ? null : reader.ReadString();
						if (m_AllianceOwnerName != value)
						{
							m_AllianceOwnerName = value;
							if (m_ClientObject != null && m_ClientObject.CanSync)
							{
								changes |= m_ClientObject.SetAllianceOwnerName(value);
							}
						}
						break;
					}

					case 2216965280:
					{
						string value = reader.ReadByte() == 0 ? null : reader.ReadString();
						if (m_AllianceLostName != value)
						{
							m_AllianceLostName = value;
							if (m_ClientObject != null && m_ClientObject.CanSync)
							{
								changes |= m_ClientObject.SetAllianceLostName(value);
							}
						}
						break;
					}

					case 3188313941:
					{
						// The Int64 is in DateTime.ToBinary form, which carries both ticks and
						// Kind. DateTime's != compares ticks only, so a change of Kind alone is
						// not stored or forwarded.
						DateTime value = DateTime.FromBinary(reader.ReadInt64());
						if (m_ConquerDate != value)
						{
							m_ConquerDate = value;
							if (m_ClientObject != null && m_ClientObject.CanSync)
							{
								changes |= m_ClientObject.SetConquerDate(value);
							}
						}
						break;
					}
				}
			}
		}

		#region Implementation of IStoryEvent


	  #region Implementation of IStoryEvent

	  long IStoryEvent.Id
	  {
	    get { return m_Id; }
	  }

	  int IStoryEvent.IdMDStoryEvent
	  {
	    get { return m_IdMDStoryEvent; }
	  }

	  long IStoryEvent.StartStep
	  {
	    get { return m_StartStep; }
	  }

	  long IStoryEvent.EndStep
	  {
	    get { return m_EndStep; }
	  }

	  int IStoryEvent.MDPOIId
	  {
	    get { return m_MDPOIId; }
	  }

	  string IStoryEvent.AllianceOwnerName
	  {
	    get { return m_AllianceOwnerName; }
	  }

	  string IStoryEvent.AllianceLostName
	  {
	    get { return m_AllianceLostName; }
	  }

	  DateTime IStoryEvent.ConquerDate
	  {
	    get { return m_ConquerDate; }
	  }
	  #endregion
		#endregion

	  #region Implementation of IChangeable

	  public event Change OnChange;

	  #endregion
	}
}
