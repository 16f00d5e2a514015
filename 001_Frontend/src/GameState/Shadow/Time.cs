/*
 * Shadow for world time settings, an interval and the DateTime of step zero, that parses the same
 * tagged update stream as the other shadows. Each tag selects a field, and a differing value is
 * stored and pushed to the owned client object while it can sync. A zero tag ends the block and
 * adds the client to the change set if it changed.
 */
using System;
using System.IO;
using System.Collections.Generic;
using SyraLin.Network;

namespace GameState.Shadow
{
	public class Time: ITime
	{
		private int m_Interval;
		private DateTime m_ZeroStepTime;
		private GameState.Time m_ClientObject;
		public Time()
		{
			m_ClientObject = new GameState.Time(this);
		}

		public GameState.Time ClientObject
		{
			get{ return m_ClientObject; }
		}

		internal void ParseUpdateData(BinaryReader reader, HashSet<ISync> changedObjects)
		{
			bool changed = false;
			while (true)
			{
				uint pm_hash = reader.ReadUInt32();
				switch (pm_hash)
				{
					case 0:
					if(changed && changedObjects!=null)
					{
						changedObjects.Add(m_ClientObject);
					}
					return;
					
					#region Properties
					case 0xE0B08D9D:
					{
						int value = reader.ReadInt32();
						if(m_Interval!=value)
						{
							m_Interval = value;
							if(m_ClientObject!=null)
							{
								if(m_ClientObject.CanSync)
								{
									changed |= m_ClientObject.SetInterval(value);
								}
							}
						}
					}
					continue;
					case 0x71FBC3F4:
					{
						// Same 64-bit DateTime encoding as the other date fields, restored with
						// FromBinary.
						DateTime value = DateTime.FromBinary(reader.ReadInt64());
						if(m_ZeroStepTime!=value)
						{
							m_ZeroStepTime = value;
							if(m_ClientObject!=null)
							{
								if(m_ClientObject.CanSync)
								{
									changed |= m_ClientObject.SetZeroStepTime(value);
								}
							}
						}
					}
					continue;

					#endregion
				}
			}
		}

		int ITime.Interval { get{ return m_Interval; } }
		DateTime ITime.ZeroStepTime { get{ return m_ZeroStepTime; } }
	}
}
