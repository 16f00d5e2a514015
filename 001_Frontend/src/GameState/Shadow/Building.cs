/*
 * Keeps the last values the server sent for one building and passes each changed value to a paired
 * client-side GameState.Building. The constructor creates that client object and hands it this
 * instance, so the two exist as a pair from the start. ParseUpdateData is the only method that
 * writes the fields. It decodes a tagged record stream into them, calls the client setter for each
 * value that differs, and adds the client object to the caller's changed set when the record ends.
 * Readers see the stored values only through the explicit IBuilding properties, and the Changeable
 * view is not supported.
 */
using System;
using SyraLin.Network;
using System.IO;
using System.Collections.Generic;

namespace GameState.Shadow
{
	public class Building : IBuilding
	{
		public event Change OnChange;

		/// <summary>
		/// Each field mirrors one tagged property of the update stream and starts at its type
		/// default. A first update that equals that default (0, 0.0 or false) is therefore treated
		/// as no change and never reaches the client setter.
		/// </summary>
		private long m_Id;
		private int m_Coord;
		private Int16 m_UpgradeLevel;
		private int m_MDBuildingId;
		private double m_HitpointRatio;
		private long m_BuildStartStep;
		private double m_ResourceAmount;
		private long m_ResourceStep;
		private double m_ResourceStorage;
		private double m_ResourceDelta;
		private bool m_SparklingNew;
		private bool m_IsConstructionRunning;
		private bool m_IsNewCreatedNotification;
		/// <summary>
		/// Assigned once in the constructor and never reassigned in this class.
		/// </summary>
		private GameState.Building m_ClientObject;

		public Building()
		{
			this.m_ClientObject = new GameState.Building(this);
		}

		public GameState.Building ClientObject
		{
			get { return this.m_ClientObject; }
		}

		/// <summary>
		/// Reads records, each a 32-bit tag followed by a value whose width depends on the tag,
		/// until tag 0 arrives. The reader must be positioned at a tag; on return it sits just past
		/// the 0 tag. A tag without a case here consumes no value bytes, so the stream must carry
		/// only the listed tags or later reads lose their alignment.
		/// </summary>
		internal void ParseUpdateData(BinaryReader reader, HashSet<ISync> changedObjects)
		{
			// Collects the setters' results and is reported only at the end marker, so the
			// building enters changedObjects at most once per record, however many fields differ.
			bool changed = false;
			while (true)
			{
				uint propertyEnum = reader.ReadUInt32();
				switch (propertyEnum)
				{
					case 0: // end of data
						// Passing a null set applies the data without collecting change
						// notifications.
						if (changed && changedObjects != null)
							changedObjects.Add(m_ClientObject);
						return;
					case 717046770: // Id
						{
							long val = reader.ReadInt64();
							// The equality check keeps repeated values away from the client; for
							// example, Id 5 sent twice calls SetId only the first time.
							if (m_Id != val)
							{
								m_Id = val;
								if (m_ClientObject != null)
								{
									// When CanSync is false, the shadow field still takes the new
									// value, but the client is not told and changed stays false
									// for this field. The two objects can then hold different
									// values.
									if (m_ClientObject.CanSync)
										changed |= m_ClientObject.SetId(val);
								}
							}
						}
						break;

					case 2926117113: // Coord
						{
							int val = reader.ReadInt32();
							if (m_Coord != val)
							{
								m_Coord = val;
								if (m_ClientObject != null)
								{
									if (m_ClientObject.CanSync)
										changed |= m_ClientObject.SetCoord(val);
								}
							}
						}
						break;

					case 1791561706: // UpgradeLevel
						{
							// UpgradeLevel is 2 bytes on the wire, unlike the 4-byte ints around
							// it. Reading any other width would shift every tag that follows.
							Int16 val = reader.ReadInt16();
							if (m_UpgradeLevel != val)
							{
								m_UpgradeLevel = val;
								if (m_ClientObject != null)
								{
									if (m_ClientObject.CanSync)
										changed |= m_ClientObject.SetUpgradeLevel(val);
								}
							}
						}
						break;

					case 3926098674: // MDBuildingId
						{
							int val = reader.ReadInt32();
							if (m_MDBuildingId != val)
							{
								m_MDBuildingId = val;
								if (m_ClientObject != null)
								{
									if (m_ClientObject.CanSync)
										changed |= m_ClientObject.SetMDBuildingId(val);
								}
							}
						}
						break;

					case 427039704: // HitpointRatio
						{
							double val = reader.ReadDouble();
							// Doubles are compared exactly. A NaN never equals itself, so it is
							// stored and passed to the setter again on every update that carries
							// it.
							if (m_HitpointRatio != val)
							{
								m_HitpointRatio = val;
								if (m_ClientObject != null)
								{
									if (m_ClientObject.CanSync)
										changed |= m_ClientObject.SetHitpointRatio(val);
								}
							}
						}
						break;

					case 670937651: // BuildStartStep
						{
							long val = reader.ReadInt64();
							if (m_BuildStartStep != val)
							{
								m_BuildStartStep = val;
								if (m_ClientObject != null)
								{
									if (m_ClientObject.CanSync)
										changed |= m_ClientObject.SetBuildStartStep(val);
								}
							}
						}
						break;

					case 3857357570: // ResourceAmount
						{
							double val = reader.ReadDouble();
							if (m_ResourceAmount != val)
							{
								m_ResourceAmount = val;
								if (m_ClientObject != null)
								{
									if (m_ClientObject.CanSync)
										changed |= m_ClientObject.SetResourceAmount(val);
								}
							}
						}
						break;

					case 2525502793: // ResourceStep
						{
							long val = reader.ReadInt64();
							if (m_ResourceStep != val)
							{
								m_ResourceStep = val;
								if (m_ClientObject != null)
								{
									if (m_ClientObject.CanSync)
										changed |= m_ClientObject.SetResourceStep(val);
								}
							}
						}
						break;

					case 583864655: // ResourceStorage
						{
							double val = reader.ReadDouble();
							if (m_ResourceStorage != val)
							{
								m_ResourceStorage = val;
								if (m_ClientObject != null)
								{
									if (m_ClientObject.CanSync)
										changed |= m_ClientObject.SetResourceStorage(val);
								}
							}
						}
						break;

					case 3069790857: // ResourceDelta
						{
							double val = reader.ReadDouble();
							if (m_ResourceDelta != val)
							{
								m_ResourceDelta = val;
								if (m_ClientObject != null)
								{
									if (m_ClientObject.CanSync)
										changed |= m_ClientObject.SetResourceDelta(val);
								}
							}
						}
						break;

					case 3960635826: // SparklingNew
						{
							bool val = reader.ReadBoolean();
							if (m_SparklingNew != val)
							{
								m_SparklingNew = val;
								if (m_ClientObject != null)
								{
									if (m_ClientObject.CanSync)
										changed |= m_ClientObject.SetSparklingNew(val);
								}
							}
						}
						break;

					case 1935122008: // IsConstructionRunning
						{
							bool val = reader.ReadBoolean();
							if (m_IsConstructionRunning != val)
							{
								m_IsConstructionRunning = val;
								if (m_ClientObject != null)
								{
									if (m_ClientObject.CanSync)
										changed |= m_ClientObject.SetIsConstructionRunning(val);
								}
							}
						}
						break;

					case 3285793269: // IsNewCreatedNotification
						{
							bool val = reader.ReadBoolean();
							if (m_IsNewCreatedNotification != val)
							{
								m_IsNewCreatedNotification = val;
								if (m_ClientObject != null)
								{
									if (m_ClientObject.CanSync)
										changed |= m_ClientObject.SetIsNewCreatedNotification(val);
								}
							}
						}
						break;
				}
			}
		}

		/// <summary>
		/// These are explicit implementations, so the values can be read only through an IBuilding
		/// reference, not through a Building variable.
		/// </summary>
		long IBuilding.Id { get { return m_Id; } }
		int IBuilding.Coord { get { return m_Coord; } }
		Int16 IBuilding.UpgradeLevel { get { return m_UpgradeLevel; } }
		int IBuilding.MDBuildingId { get { return m_MDBuildingId; } }
		double IBuilding.HitpointRatio { get { return m_HitpointRatio; } }
		long IBuilding.BuildStartStep { get { return m_BuildStartStep; } }
		double IBuilding.ResourceAmount { get { return m_ResourceAmount; } }
		long IBuilding.ResourceStep { get { return m_ResourceStep; } }
		double IBuilding.ResourceStorage { get { return m_ResourceStorage; } }
		double IBuilding.ResourceDelta { get { return m_ResourceDelta; } }
		bool IBuilding.SparklingNew { get { return m_SparklingNew; } }
		bool IBuilding.IsConstructionRunning { get { return m_IsConstructionRunning; } }
		bool IBuilding.IsNewCreatedNotification { get { return m_IsNewCreatedNotification; } }

		/// <summary>
		/// Throws on every access, so callers must not ask the shadow for a changeable view.
		/// </summary>
		public IBuildingChangeable Changeable { get { throw new NotSupportedException(); } }
	}
}
