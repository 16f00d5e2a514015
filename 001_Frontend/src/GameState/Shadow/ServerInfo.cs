/*
 * Keeps the last server-information values received and forwards changes to a client-side object
 * it owns. ParseUpdateData reads a tagged binary stream: each 32-bit tag names one property, its
 * value follows, and a zero tag ends the block. A differing value is always stored here. It is
 * also pushed to the client through its setter, but only while the client reports CanSync. When
 * any push changed the client, the client is added to the caller's change set, once per block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using SyraLin.Network;

namespace GameState.Shadow
{
	public class ServerInfo: IServerInfo
	{
		private string m_Name;
		private long m_Id;
		private byte m_Mode;
		private DateTime m_StartDate;
		private long m_StartStep;
		private DateTime m_MaintenanceStartDate;
		private bool m_IsPreprodWorld;
		private GameState.ServerInfo m_ClientObject;
		public ServerInfo()
		{
			m_ClientObject = new GameState.ServerInfo(this);
		}

		/// <summary>
		/// Builds a detached shadow from a byte buffer. No client object is created, and the null
		/// change set means nothing is recorded, so only the shadow fields are filled.
		/// </summary>
		public ServerInfo(byte[] data)
		{
			MemoryStream memStream = new MemoryStream(data);
			BinaryReader reader = new BinaryReader(memStream);
			ParseUpdateData(reader, null);
		}

		public GameState.ServerInfo ClientObject
		{
			get{ return m_ClientObject; }
		}

		internal void ParseUpdateData(BinaryReader reader, HashSet<ISync> changedObjects)
		{
			bool changed = false;
			while (true)
			{
				// Example: with Mode stored as 1, the bytes for the Mode tag, the byte 3 and a
				// zero tag set Mode to 3 here. The client gets SetMode(3) if it can sync, and it
				// is added to changedObjects if SetMode returned true.
				uint pm_hash = reader.ReadUInt32();
				switch (pm_hash)
				{
					// Tag zero closes this object's block. The client is reported only if at least
					// one setter returned true, and reporting is skipped when no set was given.
					case 0:
					if(changed && changedObjects!=null)
					{
						changedObjects.Add(m_ClientObject);
					}
					return;
					
					#region Properties
					case 0xFE11D138:
					{
						// A leading zero byte encodes null; otherwise a length-prefixed string
						// follows, as BinaryReader.ReadString expects.
						string value = (reader.ReadByte()==0?null:reader.ReadString());
						if(m_Name!=value)
						{
							m_Name = value;
							if(m_ClientObject!=null)
							{
								// While the client cannot sync, the new value stays only in the
								// shadow, readable through IServerInfo, and changed is left as it
								// was.
								if(m_ClientObject.CanSync)
								{
									changed |= m_ClientObject.SetName(value);
								}
							}
						}
					}
					continue;
					case 0x2ABD43F2:
					{
						long value = reader.ReadInt64();
						if(m_Id!=value)
						{
							m_Id = value;
							if(m_ClientObject!=null)
							{
								if(m_ClientObject.CanSync)
								{
									changed |= m_ClientObject.SetId(value);
								}
							}
						}
					}
					continue;
					case 0x37F8E895:
					{
						byte value = reader.ReadByte();
						if(m_Mode!=value)
						{
							m_Mode = value;
							if(m_ClientObject!=null)
							{
								if(m_ClientObject.CanSync)
								{
									changed |= m_ClientObject.SetMode(value);
								}
							}
						}
					}
					continue;
					case 0xC95D1CBB:
					{
						// Dates travel in the 64-bit form produced by DateTime.ToBinary, so
						// FromBinary restores both ticks and Kind.
						DateTime value = DateTime.FromBinary(reader.ReadInt64());
						if(m_StartDate!=value)
						{
							m_StartDate = value;
							if(m_ClientObject!=null)
							{
								if(m_ClientObject.CanSync)
								{
									changed |= m_ClientObject.SetStartDate(value);
								}
							}
						}
					}
					continue;
					case 0x207AD5FD:
					{
						long value = reader.ReadInt64();
						if(m_StartStep!=value)
						{
							m_StartStep = value;
							if(m_ClientObject!=null)
							{
								if(m_ClientObject.CanSync)
								{
									changed |= m_ClientObject.SetStartStep(value);
								}
							}
						}
					}
					continue;
					case 0xE3190DFD:
					{
						DateTime value = DateTime.FromBinary(reader.ReadInt64());
						if(m_MaintenanceStartDate!=value)
						{
							m_MaintenanceStartDate = value;
							if(m_ClientObject!=null)
							{
								if(m_ClientObject.CanSync)
								{
									changed |= m_ClientObject.SetMaintenanceStartDate(value);
								}
							}
						}
					}
					continue;
					case 0x5948F214:
					{
						bool value = reader.ReadBoolean();
						if(m_IsPreprodWorld!=value)
						{
							m_IsPreprodWorld = value;
							if(m_ClientObject!=null)
							{
								if(m_ClientObject.CanSync)
								{
									changed |= m_ClientObject.SetIsPreprodWorld(value);
								}
							}
						}
					}
					continue;

					#endregion
				}
			}
		}

		/// <summary>
		/// Read-only view of the shadow values through the interface; these return what was last
		/// parsed, not the client's copy.
		/// </summary>
		string IServerInfo.Name { get{ return m_Name; } }
		long IServerInfo.Id { get{ return m_Id; } }
		byte IServerInfo.Mode { get{ return m_Mode; } }
		DateTime IServerInfo.StartDate { get{ return m_StartDate; } }
		long IServerInfo.StartStep { get{ return m_StartStep; } }
		DateTime IServerInfo.MaintenanceStartDate { get{ return m_MaintenanceStartDate; } }
		bool IServerInfo.IsPreprodWorld { get{ return m_IsPreprodWorld; } }

		public event SyraLin.Network.Change OnChange;
	}
}
