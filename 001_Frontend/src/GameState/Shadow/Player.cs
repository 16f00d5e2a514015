/*
 * Holds a player's state as the server sends it and mirrors each change onto a paired client-side
 * GameState.Player. ParseUpdateData, or ParseUpdateDataLegacy when Frontend.Version.UseOldVersion
 * is set, reads four-byte action tags from a BinaryReader until a zero tag. Scalar tags overwrite
 * a private field. Node tags hand the same reader to a child. Container tags add or drop keyed
 * children. Each change is stored here first and pushed to the client object only while its
 * CanSync is true. The Sync methods rebuild a client dictionary from the matching shadow
 * dictionary, and the explicit IPlayer members expose the stored values read-only.
 */
namespace GameState.Shadow
{
	/// <summary>
	/// IPlayer is implemented explicitly, so the scalar values can only be read through an IPlayer
	/// reference. Fields are reassigned only in the constructor and the two parse methods, never
	/// through the interface.
	/// </summary>
	public class Player : IPlayer
	{
		/// <summary>
		/// These identity values are each read as an eight-byte Int64 by their own tag. Only the
		/// parsers assign them, so they stay zero until the first matching tag arrives.
		/// </summary>
		private long m_AccountId;
		private long m_PlayerId;
		private long m_CreationDate;
		private long m_AllianceId;
		/// <summary>
		/// Both strings arrive behind a presence byte, so null is a legal stored value and the
		/// IPlayer getters can return it.
		/// </summary>
		private string m_Name;
		private bool m_Anonymous;
		private string m_AllianceName;
		/// <summary>
		/// These are Int32 values, four bytes each on the wire.
		/// </summary>
		private int m_Rank;
		private int m_AllianceRank;
		private long m_MainBase;
		/// <summary>
		/// FTUEProgress is the only Int16 field, so its tag carries a two-byte payload.
		/// </summary>
		private short m_FTUEProgress;
		private bool m_IsConcealed;
		private long m_TechPower;
		private bool m_IsNewCreatedNotification;
		/// <summary>
		/// Each resource is held as four values, and each value has its own tag. Amount, Storage
		/// and Delta are doubles, eight bytes each. Step is an Int64. One update can therefore
		/// change one of the four and leave the rest as they were.
		/// </summary>
		private double m_CoolantResourceAmount;
		private long m_CoolantResourceStep;
		private double m_CoolantResourceStorage;
		private double m_CoolantResourceDelta;
		private double m_GrindResourceAmount;
		private long m_GrindResourceStep;
		private double m_GrindResourceStorage;
		private double m_GrindResourceDelta;
		private double m_ProgressResourceAmount;
		private long m_ProgressResourceStep;
		private double m_ProgressResourceStorage;
		private double m_ProgressResourceDelta;
		private double m_SpeedupResourceAmount;
		private long m_SpeedupResourceStep;
		private double m_SpeedupResourceStorage;
		private double m_SpeedupResourceDelta;
		/// <summary>
		/// Command points and support points add a MaxStorage double to the same four-value
		/// pattern, giving five tags per resource.
		/// </summary>
		private double m_CommandPointResourceAmount;
		private long m_CommandPointResourceStep;
		private double m_CommandPointResourceStorage;
		private double m_CommandPointResourceDelta;
		private double m_CommandPointResourceMaxStorage;
		private double m_SupportPointResourceAmount;
		private long m_SupportPointResourceStep;
		private double m_SupportPointResourceStorage;
		private double m_SupportPointResourceDelta;
		private double m_SupportPointResourceMaxStorage;
		/// <summary>
		/// The two premium-currency counters are Int64 values and are read and compared like the
		/// identity fields.
		/// </summary>
		private long m_PremiumCurrencyAmountEarned;
		private long m_PremiumCurrencyAmountPaidSpent;
		/// <summary>
		/// Byte fields carry one byte on the wire, so their values run from 0 to 255.
		/// </summary>
		private byte m_ResourceBuildingCapacityUnlock;
		private byte m_ItemAdditionalBuilderUnlock;
		private byte m_ParallelBuildCountMax;
		private long m_ScanItemCampsAdvancedUseStep;
		private long m_ScanItemCampsExpertUseStep;
		private byte m_ScanItemCampsNormalAmountLeft;
		private long m_ScanItemCampsNormalUseStep;
		/// <summary>
		/// Booleans use BinaryReader.ReadBoolean, which reads one byte and returns true for any
		/// non-zero byte.
		/// </summary>
		private bool m_HasStarterPackBought;
		private int m_CheatFlags;
		private int m_BurnedFuelRods;
		/// <summary>
		/// Only ParseUpdateData reads these four overflow doubles. ParseUpdateDataLegacy has no
		/// case for their tags, so under the old format they keep whatever value they last had.
		/// </summary>
		private double m_ResourceOverflowCoolant;
		private double m_ResourceOverflowGrind;
		private double m_ResourceOverflowProgress;
		private double m_ResourceOverflowSpeedup;
		/// <summary>
		/// These child nodes are created once in the constructor and never replaced, so the node
		/// tags call their ParseUpdateData without a null check. Only m_FTUE can be null; it is
		/// created and dropped by its own tags.
		/// </summary>
		private ClientConfig m_ClientConfig;
		private AchievementsList m_AchievementsList;
		private PlayerStoryEventListHelper m_StoryEventList;
		private PlayerMissionListHelper m_MissionList;
		private PlayerFTUE m_FTUE;
		/// <summary>
		/// For these keyed children, each insert or remove tag reads its key first: an Int32 for
		/// the first three dictionaries and an Int64 for m_SpecialCamps.
		/// </summary>
		private System.Collections.Generic.Dictionary<int, LevelUpgrade> m_UpgradeLevels;
		private System.Collections.Generic.Dictionary<int, SupportReward> m_SupportRewards;
		private System.Collections.Generic.Dictionary<int, Item> m_Items;
		private System.Collections.Generic.Dictionary<long, SpecialCamp> m_SpecialCamps;
		/// <summary>
		/// Each of these arrays is replaced as a whole by its tag, never edited in place. A
		/// negative wire length leaves it null, and so does never receiving the tag.
		/// </summary>
		private long[] m_StoryEventRead;
		private byte[] m_SuperWeaponTypes;
		private byte[] m_SuperWeaponLevels;
		
		/// <summary>
		/// The paired client object is set in the constructor and never reassigned. The parsers
		/// read CanSync on it before pushing any value.
		/// </summary>
		private GameState.Player m_ClientObject;
		public GameState.Player ClientObject { get { return m_ClientObject; } }

		/// <summary>
		/// The paired client object is created here and given this shadow.
		/// </summary>
		public Player()
		{
			m_ClientConfig = new ClientConfig();
			m_AchievementsList = new AchievementsList();
			m_StoryEventList = new PlayerStoryEventListHelper();
			m_MissionList = new PlayerMissionListHelper();
			m_UpgradeLevels = new System.Collections.Generic.Dictionary<int, LevelUpgrade>();
			m_SupportRewards = new System.Collections.Generic.Dictionary<int, SupportReward>();
			m_Items = new System.Collections.Generic.Dictionary<int, Item>();
			m_SpecialCamps = new System.Collections.Generic.Dictionary<long, SpecialCamp>();
			// This line runs last, after every container is allocated. If the client constructor
			// reads from the shadow it receives, it finds non-null collections.
			m_ClientObject = new GameState.Player(this);
		}
		
		/// <summary>
		/// The reader must be positioned at the first tag of this player's data. On return it sits
		/// just past the zero tag, so the caller can go on reading whatever follows. changedObjects
		/// may be null; changes are then applied but not reported. If the stream ends before the
		/// zero tag, BinaryReader throws EndOfStreamException, and the fields parsed up to that
		/// point keep their new values.
		/// </summary>
		internal void ParseUpdateData(
			System.IO.BinaryReader reader,
			System.Collections.Generic.HashSet<SyraLin.Network.ISync> changedObjects
		)
		{
			// The format is chosen on every call. Both readers write the same fields, so a switch
			// between formats between calls keeps the state already parsed.
			if (Frontend.Version.UseOldVersion)
			{
				ParseUpdateDataLegacy(reader, changedObjects);
				return;
			}
	        // changed collects only this node's own field pushes, child creations and child
	        // removals. Children are given changedObjects directly, and their internal changes
	        // never reach this flag.
	        bool changed = false;
	        while (true) /* Client data loop. */
	        {
	            // Each tag is a little-endian UInt32. Each case must consume exactly its own
	            // payload, otherwise the next read takes payload bytes as a tag and the rest of
	            // the update is misread.
	            uint action = reader.ReadUInt32();
	            switch (action) /* Action loop. */
	            {
				// The client object is added, not this shadow, so whoever processes changedObjects
				// receives client-side objects. Nothing is added when nothing changed. For
				// example, an update that only resends the current Rank adds nothing.
				case 0 /* ClientUpdateEnd */:
					if (changed && changedObjects != null)
					{
						changedObjects.Add(m_ClientObject);
					}
					return; /* Client data loop. */
	            // Every scalar case follows the same pattern. The value is stored only when it
	            // differs, and it is pushed to the client only then and only while CanSync is
	            // true. With CanSync false, the shadow takes the new value, the client keeps its
	            // old one and changed stays false. The client setter's return value decides
	            // whether the change is reported.
	            case 3761189195 /* AccountIdUpdated */: /* Field action. */
	                {
	                    // The reader takes eight bytes in little-endian order, as
	                    // BinaryReader.ReadInt64 defines.
	                    long data = reader.ReadInt64();
	                    if (m_AccountId != data)
	                    {
	                        m_AccountId = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetAccountId(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            // This case reads the same eight-byte Int64 payload as AccountId and follows the
	            // same compare, store and push steps.
	            case 2073149053 /* PlayerIdUpdated */: /* Field action. */
	                {
	                    long data = reader.ReadInt64();
	                    if (m_PlayerId != data)
	                    {
	                        m_PlayerId = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetPlayerId(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            // The value is compared as a raw Int64. Any different number, including a negative
	            // one, is stored and pushed as it is.
	            case 617396009 /* CreationDateUpdated */: /* Field action. */
	                {
	                    long data = reader.ReadInt64();
	                    if (m_CreationDate != data)
	                    {
	                        m_CreationDate = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetCreationDate(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            // The alliance id and alliance name have separate tags. One update may change one
	            // without the other, so the shadow can hold an id and a name from different
	            // updates.
	            case 1485758306 /* AllianceIdUpdated */: /* Field action. */
	                {
	                    long data = reader.ReadInt64();
	                    if (m_AllianceId != data)
	                    {
	                        m_AllianceId = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetAllianceId(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 4262580536 /* NameUpdated */: /* Field action. */
	                {
	                    // A presence byte comes first. A 0 means null and no further bytes follow.
	                    // Any other value is followed by a BinaryReader string: a 7-bit encoded
	                    // byte length, then the characters in the reader's encoding. With a UTF-8
	                    // reader, 01 03 61 62 63 gives "abc", and a lone 00 gives null.
	                    string data = reader.ReadByte() == 0 ? null : reader.ReadString();
	                    // The string != operator compares contents. Resending the same text is not
	                    // a change, but going from null to text, or from text to null, is.
	                    if (m_Name != data)
	                    {
	                        m_Name = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetName(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            // ReadBoolean consumes one byte. A payload byte of 02 reads as true, just like 01.
	            case 1086353165 /* AnonymousUpdated */: /* Field action. */
	                {
	                    bool data = reader.ReadBoolean();
	                    if (m_Anonymous != data)
	                    {
	                        m_Anonymous = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetAnonymous(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            // This case uses the same presence-byte encoding and null handling as Name.
	            case 1995044478 /* AllianceNameUpdated */: /* Field action. */
	                {
	                    string data = reader.ReadByte() == 0 ? null : reader.ReadString();
	                    if (m_AllianceName != data)
	                    {
	                        m_AllianceName = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetAllianceName(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            // The four payload bytes are read as a signed Int32, so a value above int.MaxValue
	            // sent unsigned would arrive negative.
	            case 676022235 /* RankUpdated */: /* Field action. */
	                {
	                    int data = reader.ReadInt32();
	                    if (m_Rank != data)
	                    {
	                        m_Rank = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetRank(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            // This case is read and compared exactly like Rank but stored in its own field, so
	            // the two ranks update independently.
	            case 2696110237 /* AllianceRankUpdated */: /* Field action. */
	                {
	                    int data = reader.ReadInt32();
	                    if (m_AllianceRank != data)
	                    {
	                        m_AllianceRank = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetAllianceRank(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            // MainBase travels as an eight-byte Int64 like the identity fields.
	            case 2990561017 /* MainBaseUpdated */: /* Field action. */
	                {
	                    long data = reader.ReadInt64();
	                    if (m_MainBase != data)
	                    {
	                        m_MainBase = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetMainBase(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            // This is the only two-byte payload. For example, bytes 05 00 read as 5, and FF FF
	            // reads as -1.
	            case 427900644 /* FTUEProgressUpdated */: /* Field action. */
	                {
	                    short data = reader.ReadInt16();
	                    if (m_FTUEProgress != data)
	                    {
	                        m_FTUEProgress = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetFTUEProgress(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            // One byte is read. Only a switch between zero and non-zero counts as a change,
	            // because both sides are compared as bool.
	            case 2702249784 /* IsConcealedUpdated */: /* Field action. */
	                {
	                    bool data = reader.ReadBoolean();
	                    if (m_IsConcealed != data)
	                    {
	                        m_IsConcealed = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetIsConcealed(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            // TechPower is an eight-byte Int64 under the shared scalar pattern.
	            case 2737613053 /* TechPowerUpdated */: /* Field action. */
	                {
	                    long data = reader.ReadInt64();
	                    if (m_TechPower != data)
	                    {
	                        m_TechPower = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetTechPower(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            // This boolean follows the same one-byte rule as the other flags. A repeated true
	            // payload is not pushed again.
	            case 3285793269 /* IsNewCreatedNotificationUpdated */: /* Field action. */
	                {
	                    bool data = reader.ReadBoolean();
	                    if (m_IsNewCreatedNotification != data)
	                    {
	                        m_IsNewCreatedNotification = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetIsNewCreatedNotification(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            // Doubles are compared with !=. A NaN never equals the stored NaN, so it is stored
	            // and pushed again on every resend. 0.0 and -0.0 compare equal, so a change
	            // between them is dropped.
	            case 464555366 /* CoolantResourceAmountUpdated */: /* Field action. */
	                {
	                    double data = reader.ReadDouble();
	                    if (m_CoolantResourceAmount != data)
	                    {
	                        m_CoolantResourceAmount = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetCoolantResourceAmount(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            // Step values are Int64, unlike the doubles around them, so this tag carries eight
	            // bytes read as an integer, not as a double.
	            case 628456660 /* CoolantResourceStepUpdated */: /* Field action. */
	                {
	                    long data = reader.ReadInt64();
	                    if (m_CoolantResourceStep != data)
	                    {
	                        m_CoolantResourceStep = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetCoolantResourceStep(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            // Storage is a double and is pushed on its own. Nothing here checks it against
	            // Amount or MaxStorage.
	            case 1760357912 /* CoolantResourceStorageUpdated */: /* Field action. */
	                {
	                    double data = reader.ReadDouble();
	                    if (m_CoolantResourceStorage != data)
	                    {
	                        m_CoolantResourceStorage = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetCoolantResourceStorage(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            // Delta is stored as sent. The shadow never derives it from Amount or Step.
	            case 955537425 /* CoolantResourceDeltaUpdated */: /* Field action. */
	                {
	                    double data = reader.ReadDouble();
	                    if (m_CoolantResourceDelta != data)
	                    {
	                        m_CoolantResourceDelta = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetCoolantResourceDelta(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            // This is the grind resource's Amount value: same eight-byte double payload and
	            // same pattern as the coolant Amount.
	            case 3858840445 /* GrindResourceAmountUpdated */: /* Field action. */
	                {
	                    double data = reader.ReadDouble();
	                    if (m_GrindResourceAmount != data)
	                    {
	                        m_GrindResourceAmount = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetGrindResourceAmount(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 3168837043 /* GrindResourceStepUpdated */: /* Field action. */
	                {
	                    long data = reader.ReadInt64();
	                    if (m_GrindResourceStep != data)
	                    {
	                        m_GrindResourceStep = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetGrindResourceStep(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 3799291458 /* GrindResourceStorageUpdated */: /* Field action. */
	                {
	                    double data = reader.ReadDouble();
	                    if (m_GrindResourceStorage != data)
	                    {
	                        m_GrindResourceStorage = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetGrindResourceStorage(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 3954915595 /* GrindResourceDeltaUpdated */: /* Field action. */
	                {
	                    double data = reader.ReadDouble();
	                    if (m_GrindResourceDelta != data)
	                    {
	                        m_GrindResourceDelta = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetGrindResourceDelta(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            // This is the progress resource's Amount value: the same four-value layout with
	            // its own set of tags.
	            case 3952681767 /* ProgressResourceAmountUpdated */: /* Field action. */
	                {
	                    double data = reader.ReadDouble();
	                    if (m_ProgressResourceAmount != data)
	                    {
	                        m_ProgressResourceAmount = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetProgressResourceAmount(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 3242213604 /* ProgressResourceStepUpdated */: /* Field action. */
	                {
	                    long data = reader.ReadInt64();
	                    if (m_ProgressResourceStep != data)
	                    {
	                        m_ProgressResourceStep = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetProgressResourceStep(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 1774696112 /* ProgressResourceStorageUpdated */: /* Field action. */
	                {
	                    double data = reader.ReadDouble();
	                    if (m_ProgressResourceStorage != data)
	                    {
	                        m_ProgressResourceStorage = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetProgressResourceStorage(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 516513153 /* ProgressResourceDeltaUpdated */: /* Field action. */
	                {
	                    double data = reader.ReadDouble();
	                    if (m_ProgressResourceDelta != data)
	                    {
	                        m_ProgressResourceDelta = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetProgressResourceDelta(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            // This is the speedup resource's Amount value, laid out like the other resources'
	            // Amount values.
	            case 2335562715 /* SpeedupResourceAmountUpdated */: /* Field action. */
	                {
	                    double data = reader.ReadDouble();
	                    if (m_SpeedupResourceAmount != data)
	                    {
	                        m_SpeedupResourceAmount = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetSpeedupResourceAmount(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 3674783157 /* SpeedupResourceStepUpdated */: /* Field action. */
	                {
	                    long data = reader.ReadInt64();
	                    if (m_SpeedupResourceStep != data)
	                    {
	                        m_SpeedupResourceStep = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetSpeedupResourceStep(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 3719079039 /* SpeedupResourceStorageUpdated */: /* Field action. */
	                {
	                    double data = reader.ReadDouble();
	                    if (m_SpeedupResourceStorage != data)
	                    {
	                        m_SpeedupResourceStorage = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetSpeedupResourceStorage(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 46101534 /* SpeedupResourceDeltaUpdated */: /* Field action. */
	                {
	                    double data = reader.ReadDouble();
	                    if (m_SpeedupResourceDelta != data)
	                    {
	                        m_SpeedupResourceDelta = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetSpeedupResourceDelta(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            // This tag starts the command-point values, which include a MaxStorage case the
	            // first four resources lack.
	            case 1984804069 /* CommandPointResourceAmountUpdated */: /* Field action. */
	                {
	                    double data = reader.ReadDouble();
	                    if (m_CommandPointResourceAmount != data)
	                    {
	                        m_CommandPointResourceAmount = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetCommandPointResourceAmount(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 2543377057 /* CommandPointResourceStepUpdated */: /* Field action. */
	                {
	                    long data = reader.ReadInt64();
	                    if (m_CommandPointResourceStep != data)
	                    {
	                        m_CommandPointResourceStep = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetCommandPointResourceStep(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 472957371 /* CommandPointResourceStorageUpdated */: /* Field action. */
	                {
	                    double data = reader.ReadDouble();
	                    if (m_CommandPointResourceStorage != data)
	                    {
	                        m_CommandPointResourceStorage = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetCommandPointResourceStorage(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 405352452 /* CommandPointResourceDeltaUpdated */: /* Field action. */
	                {
	                    double data = reader.ReadDouble();
	                    if (m_CommandPointResourceDelta != data)
	                    {
	                        m_CommandPointResourceDelta = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetCommandPointResourceDelta(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            // MaxStorage is a separate double with its own tag. The parser does not tie it to
	            // the Storage value above.
	            case 4062370892 /* CommandPointResourceMaxStorageUpdated */: /* Field action. */
	                {
	                    double data = reader.ReadDouble();
	                    if (m_CommandPointResourceMaxStorage != data)
	                    {
	                        m_CommandPointResourceMaxStorage = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetCommandPointResourceMaxStorage(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            // These are the support-point values, a five-tag set matching the command points.
	            case 2959049547 /* SupportPointResourceAmountUpdated */: /* Field action. */
	                {
	                    double data = reader.ReadDouble();
	                    if (m_SupportPointResourceAmount != data)
	                    {
	                        m_SupportPointResourceAmount = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetSupportPointResourceAmount(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 2021034035 /* SupportPointResourceStepUpdated */: /* Field action. */
	                {
	                    long data = reader.ReadInt64();
	                    if (m_SupportPointResourceStep != data)
	                    {
	                        m_SupportPointResourceStep = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetSupportPointResourceStep(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 764960099 /* SupportPointResourceStorageUpdated */: /* Field action. */
	                {
	                    double data = reader.ReadDouble();
	                    if (m_SupportPointResourceStorage != data)
	                    {
	                        m_SupportPointResourceStorage = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetSupportPointResourceStorage(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 113716286 /* SupportPointResourceDeltaUpdated */: /* Field action. */
	                {
	                    double data = reader.ReadDouble();
	                    if (m_SupportPointResourceDelta != data)
	                    {
	                        m_SupportPointResourceDelta = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetSupportPointResourceDelta(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 1950438969 /* SupportPointResourceMaxStorageUpdated */: /* Field action. */
	                {
	                    double data = reader.ReadDouble();
	                    if (m_SupportPointResourceMaxStorage != data)
	                    {
	                        m_SupportPointResourceMaxStorage = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetSupportPointResourceMaxStorage(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            // Both premium counters are eight-byte Int64 payloads. Earned and PaidSpent are
	            // updated by separate tags and never summed here.
	            case 2386915446 /* PremiumCurrencyAmountEarnedUpdated */: /* Field action. */
	                {
	                    long data = reader.ReadInt64();
	                    if (m_PremiumCurrencyAmountEarned != data)
	                    {
	                        m_PremiumCurrencyAmountEarned = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetPremiumCurrencyAmountEarned(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 3081870034 /* PremiumCurrencyAmountPaidSpentUpdated */: /* Field action. */
	                {
	                    long data = reader.ReadInt64();
	                    if (m_PremiumCurrencyAmountPaidSpent != data)
	                    {
	                        m_PremiumCurrencyAmountPaidSpent = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetPremiumCurrencyAmountPaidSpent(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            // The byte payload is stored as is. For example, a byte of 03 stores 3, and an FF
	            // stores 255.
	            case 69377346 /* ResourceBuildingCapacityUnlockUpdated */: /* Field action. */
	                {
	                    byte data = reader.ReadByte();
	                    if (m_ResourceBuildingCapacityUnlock != data)
	                    {
	                        m_ResourceBuildingCapacityUnlock = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetResourceBuildingCapacityUnlock(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 2383058114 /* ItemAdditionalBuilderUnlockUpdated */: /* Field action. */
	                {
	                    byte data = reader.ReadByte();
	                    if (m_ItemAdditionalBuilderUnlock != data)
	                    {
	                        m_ItemAdditionalBuilderUnlock = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetItemAdditionalBuilderUnlock(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            // ParallelBuildCountMax is a single byte like the unlock fields, so its values are
	            // limited to 0 to 255.
	            case 2254267588 /* ParallelBuildCountMaxUpdated */: /* Field action. */
	                {
	                    byte data = reader.ReadByte();
	                    if (m_ParallelBuildCountMax != data)
	                    {
	                        m_ParallelBuildCountMax = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetParallelBuildCountMax(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            // The three scan use-step values are Int64 and are handled independently of the
	            // byte counter between them.
	            case 4067942735 /* ScanItemCampsAdvancedUseStepUpdated */: /* Field action. */
	                {
	                    long data = reader.ReadInt64();
	                    if (m_ScanItemCampsAdvancedUseStep != data)
	                    {
	                        m_ScanItemCampsAdvancedUseStep = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetScanItemCampsAdvancedUseStep(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 1854291248 /* ScanItemCampsExpertUseStepUpdated */: /* Field action. */
	                {
	                    long data = reader.ReadInt64();
	                    if (m_ScanItemCampsExpertUseStep != data)
	                    {
	                        m_ScanItemCampsExpertUseStep = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetScanItemCampsExpertUseStep(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            // This is a byte, so the count carried by this tag cannot exceed 255.
	            case 4235650283 /* ScanItemCampsNormalAmountLeftUpdated */: /* Field action. */
	                {
	                    byte data = reader.ReadByte();
	                    if (m_ScanItemCampsNormalAmountLeft != data)
	                    {
	                        m_ScanItemCampsNormalAmountLeft = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetScanItemCampsNormalAmountLeft(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 2154245119 /* ScanItemCampsNormalUseStepUpdated */: /* Field action. */
	                {
	                    long data = reader.ReadInt64();
	                    if (m_ScanItemCampsNormalUseStep != data)
	                    {
	                        m_ScanItemCampsNormalUseStep = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetScanItemCampsNormalUseStep(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            // This one-byte boolean uses the same zero or non-zero rule as the other flags.
	            case 562354109 /* HasStarterPackBoughtUpdated */: /* Field action. */
	                {
	                    bool data = reader.ReadBoolean();
	                    if (m_HasStarterPackBought != data)
	                    {
	                        m_HasStarterPackBought = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetHasStarterPackBought(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            // The Int32 is stored as one value. No bits are inspected or masked here.
	            case 1478740115 /* CheatFlagsUpdated */: /* Field action. */
	                {
	                    int data = reader.ReadInt32();
	                    if (m_CheatFlags != data)
	                    {
	                        m_CheatFlags = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetCheatFlags(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            // This is the last Int32 scalar. The cases after it carry overflow doubles that
	            // only this parser handles.
	            case 2507066775 /* BurnedFuelRodsUpdated */: /* Field action. */
	                {
	                    int data = reader.ReadInt32();
	                    if (m_BurnedFuelRods != data)
	                    {
	                        m_BurnedFuelRods = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetBurnedFuelRods(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            // ParseUpdateDataLegacy has no matching case for any of the four overflow tags
	            // that start here.
	            case 2035788104 /* ResourceOverflowCoolantUpdated */: /* Field action. */
	                {
	                    double data = reader.ReadDouble();
	                    if (m_ResourceOverflowCoolant != data)
	                    {
	                        m_ResourceOverflowCoolant = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetResourceOverflowCoolant(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 3683989094 /* ResourceOverflowGrindUpdated */: /* Field action. */
	                {
	                    double data = reader.ReadDouble();
	                    if (m_ResourceOverflowGrind != data)
	                    {
	                        m_ResourceOverflowGrind = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetResourceOverflowGrind(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 3777309312 /* ResourceOverflowProgressUpdated */: /* Field action. */
	                {
	                    double data = reader.ReadDouble();
	                    if (m_ResourceOverflowProgress != data)
	                    {
	                        m_ResourceOverflowProgress = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetResourceOverflowProgress(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 1931550603 /* ResourceOverflowSpeedupUpdated */: /* Field action. */
	                {
	                    double data = reader.ReadDouble();
	                    if (m_ResourceOverflowSpeedup != data)
	                    {
	                        m_ResourceOverflowSpeedup = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetResourceOverflowSpeedup(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            // The child reads its own payload from the same reader. When it returns, the
	            // reader is past that payload and this loop reads the next tag. Node updates do
	            // not set changed for this player.
	            case 3796009369 /* ClientConfigUpdated */ : /* Node action. */
	                m_ClientConfig.ParseUpdateData(reader, changedObjects);
	                break; /* Action loop. */
	            case 2641734903 /* AchievementsListUpdated */ : /* Node action. */
	                m_AchievementsList.ParseUpdateData(reader, changedObjects);
	                break; /* Action loop. */
	            case 3673041544 /* StoryEventListUpdated */ : /* Node action. */
	                m_StoryEventList.ParseUpdateData(reader, changedObjects);
	                break; /* Action loop. */
	            case 3026736754 /* MissionListUpdated */ : /* Node action. */
	                m_MissionList.ParseUpdateData(reader, changedObjects);
	                break; /* Action loop. */
	            case 905200287 /* FTUEUpdated */ : /* Node action. */
					// The node is created on the first FTUEUpdated tag. Creation counts as a
					// change even when CanSync is false and the client object is not given the new
					// node.
					if (m_FTUE == null)
					{
						m_FTUE = new PlayerFTUE();
						changed = true;
			            if (m_ClientObject != null && m_ClientObject.CanSync)
			            {
			            	m_ClientObject.SetFTUE(m_FTUE.ClientObject);
			            }
					}
	                // This call runs for a new node and for an existing one, so the payload is
	                // consumed either way.
	                m_FTUE.ParseUpdateData(reader, changedObjects);
	                break; /* Action loop. */
	            // This tag has no payload. A delete for a node that is absent is ignored and
	            // reports nothing. A later FTUEUpdated creates a fresh PlayerFTUE instead of
	            // bringing back the old one.
	            case 4277044548 /* FTUEDeleted */ : /* Node destroyed action. */
	                if (m_FTUE != null)
	                {
						m_FTUE = null;
						changed = true;
			            if (m_ClientObject != null && m_ClientObject.CanSync)
			            {
			            	m_ClientObject.SetFTUE(null);
			            }
	                }
	                break; /* Action loop. */
	            // The tag carries the key, then the child's payload. If the key is already
	            // present, only the child is updated, so a repeated insert acts as an update and
	            // does not set changed.
	            case 1538985314 /* UpgradeLevelsInserted */ : /* Node container action. */
	                {
	                    int data = reader.ReadInt32();
	                    LevelUpgrade current;
	                    if (!m_UpgradeLevels.TryGetValue(data, out current))
	                    {
	                        // A client-side object with this key is looked for first. Reusing its
	                        // Shadow keeps exactly one shadow per client object instead of
	                        // creating a second, unlinked pair.
	                        GameState.LevelUpgrade temp = (m_ClientObject == null ? null : m_ClientObject.GetUpgradeLevels(data));
	                        if (temp != null) // Local creation completes that very same update.
	                        {
	                            current = temp.Shadow;
	                        }
	                        else
	                        {
	                            current = new LevelUpgrade();
	                        }
	                        // The child is registered before the client is told. The client's
	                        // insert, or a later reconciliation by SyncUpgradeLevels, then finds
	                        // the key in m_UpgradeLevels.
	                        m_UpgradeLevels.Add(data, current);
	                        if (m_ClientObject != null)
	                        {
	                            // While CanSync is false, the insert is not pushed on its own.
	                            // ForceUpgradeLevelsSync is called instead, and SyncUpgradeLevels
	                            // is the method that can rebuild the client dictionary from
	                            // m_UpgradeLevels.
	                            if (m_ClientObject.CanSync)
	                            {
	                                m_ClientObject.InsertUpgradeLevels(data, current.ClientObject);
	                            }
	                            else
	                            {
	                                m_ClientObject.ForceUpgradeLevelsSync();
	                            }
	                        }
	                        // changed is set in both branches, so the insert is reported even when
	                        // the client has not yet received the new entry.
	                        changed = true;
	                    }
	                    // The child is parsed after registration, so its own field updates land on
	                    // the instance that is already stored and linked to the client.
	                    current.ParseUpdateData(reader, changedObjects);
	                }
	                break; /* Action loop. */
	            // Only the key is read; there is no child payload. Remove returns false for an
	            // unknown key, so a duplicate or stray remove does nothing and reports nothing.
	            case 1032602794 /* UpgradeLevelsRemoved */ : /* Node container action. */
	                {
	                    int data = reader.ReadInt32();
	                    if (m_UpgradeLevels.Remove(data))
	                    {
	                        // While CanSync is false, the removal goes through the forced-sync
	                        // path, matching how inserts are handled.
	                        if (m_ClientObject.CanSync)
	                        {
	                            m_ClientObject.RemoveUpgradeLevels(data);
	                        }
	                        else
	                        {
	                            m_ClientObject.ForceUpgradeLevelsSync();
	                        }
		                    changed = true;
	                    }
	                }
	                break; /* Action loop. */
	            // The steps match the upgrade-level insert, applied to SupportReward children
	            // keyed by an Int32.
	            case 2586990592 /* SupportRewardsInserted */ : /* Node container action. */
	                {
	                    int data = reader.ReadInt32();
	                    SupportReward current;
	                    if (!m_SupportRewards.TryGetValue(data, out current))
	                    {
	                        GameState.SupportReward temp = (m_ClientObject == null ? null : m_ClientObject.GetSupportRewards(data));
	                        if (temp != null) // Local creation completes that very same update.
	                        {
	                            current = temp.Shadow;
	                        }
	                        else
	                        {
	                            current = new SupportReward();
	                        }
	                        m_SupportRewards.Add(data, current);
	                        if (m_ClientObject != null)
	                        {
	                            if (m_ClientObject.CanSync)
	                            {
	                                m_ClientObject.InsertSupportRewards(data, current.ClientObject);
	                            }
	                            else
	                            {
	                                m_ClientObject.ForceSupportRewardsSync();
	                            }
	                        }
	                        changed = true;
	                    }
	                    current.ParseUpdateData(reader, changedObjects);
	                }
	                break; /* Action loop. */
	            // The key is read and removed exactly as in the upgrade-level removal, against
	            // m_SupportRewards.
	            case 2666646923 /* SupportRewardsRemoved */ : /* Node container action. */
	                {
	                    int data = reader.ReadInt32();
	                    if (m_SupportRewards.Remove(data))
	                    {
	                        if (m_ClientObject.CanSync)
	                        {
	                            m_ClientObject.RemoveSupportRewards(data);
	                        }
	                        else
	                        {
	                            m_ClientObject.ForceSupportRewardsSync();
	                        }
		                    changed = true;
	                    }
	                }
	                break; /* Action loop. */
	            // The steps match the other container inserts, applied to Item children keyed by
	            // an Int32.
	            case 551536201 /* ItemsInserted */ : /* Node container action. */
	                {
	                    int data = reader.ReadInt32();
	                    Item current;
	                    if (!m_Items.TryGetValue(data, out current))
	                    {
	                        GameState.Item temp = (m_ClientObject == null ? null : m_ClientObject.GetItems(data));
	                        if (temp != null) // Local creation completes that very same update.
	                        {
	                            current = temp.Shadow;
	                        }
	                        else
	                        {
	                            current = new Item();
	                        }
	                        m_Items.Add(data, current);
	                        if (m_ClientObject != null)
	                        {
	                            if (m_ClientObject.CanSync)
	                            {
	                                m_ClientObject.InsertItems(data, current.ClientObject);
	                            }
	                            else
	                            {
	                                m_ClientObject.ForceItemsSync();
	                            }
	                        }
	                        changed = true;
	                    }
	                    current.ParseUpdateData(reader, changedObjects);
	                }
	                break; /* Action loop. */
	            // An Item removal reads a four-byte key. A key that was never inserted is ignored.
	            case 2437667105 /* ItemsRemoved */ : /* Node container action. */
	                {
	                    int data = reader.ReadInt32();
	                    if (m_Items.Remove(data))
	                    {
	                        if (m_ClientObject.CanSync)
	                        {
	                            m_ClientObject.RemoveItems(data);
	                        }
	                        else
	                        {
	                            m_ClientObject.ForceItemsSync();
	                        }
		                    changed = true;
	                    }
	                }
	                break; /* Action loop. */
	            // Special camps use an eight-byte Int64 key. Otherwise the insert steps match the
	            // Int32-keyed containers.
	            case 999616041 /* SpecialCampsInserted */ : /* Node container action. */
	                {
	                    long data = reader.ReadInt64();
	                    SpecialCamp current;
	                    if (!m_SpecialCamps.TryGetValue(data, out current))
	                    {
	                        GameState.SpecialCamp temp = (m_ClientObject == null ? null : m_ClientObject.GetSpecialCamps(data));
	                        if (temp != null) // Local creation completes that very same update.
	                        {
	                            current = temp.Shadow;
	                        }
	                        else
	                        {
	                            current = new SpecialCamp();
	                        }
	                        m_SpecialCamps.Add(data, current);
	                        if (m_ClientObject != null)
	                        {
	                            if (m_ClientObject.CanSync)
	                            {
	                                m_ClientObject.InsertSpecialCamps(data, current.ClientObject);
	                            }
	                            else
	                            {
	                                m_ClientObject.ForceSpecialCampsSync();
	                            }
	                        }
	                        changed = true;
	                    }
	                    current.ParseUpdateData(reader, changedObjects);
	                }
	                break; /* Action loop. */
	            // The removal key is also an Int64, so this tag consumes eight bytes before the
	            // next tag.
	            case 3705860945 /* SpecialCampsRemoved */ : /* Node container action. */
	                {
	                    long data = reader.ReadInt64();
	                    if (m_SpecialCamps.Remove(data))
	                    {
	                        if (m_ClientObject.CanSync)
	                        {
	                            m_ClientObject.RemoveSpecialCamps(data);
	                        }
	                        else
	                        {
	                            m_ClientObject.ForceSpecialCampsSync();
	                        }
		                    changed = true;
	                    }
	                }
	                break; /* Action loop. */
	            // An Int32 length comes first, then the elements. For example, a length of 2
	            // followed by two eight-byte values gives a two-element array, 0 gives an empty
	            // array, and -1 gives null. The array is rebuilt and pushed even when identical,
	            // so only the client setter's return decides changed.
	            case 108106743 /* StoryEventReadUpdated */ : /* Field array action. */
	                {
	                    int arrayLength = reader.ReadInt32();
                        if (arrayLength >= 0)
                        {
                            // A new array is allocated each time. An array handed out earlier
                            // through StoryEventRead keeps its old contents and is not updated.
                            m_StoryEventRead = new long[arrayLength];
                            for (int i = 0; i < arrayLength; i++)
                            {
                                m_StoryEventRead[i] = reader.ReadInt64();
                            }
                        }
                        else
                        {
                            m_StoryEventRead = null;
                        }
                        if (m_ClientObject != null && m_ClientObject.CanSync)
                        {
                            changed |= m_ClientObject.SetStoryEventRead(m_StoryEventRead);
                        }
	                }
	                break; /* Action loop. */
	            // Each element is one byte. For example, a length of 3 is followed by exactly
	            // three bytes.
	            case 2581829228 /* SuperWeaponTypesUpdated */ : /* Field array action. */
	                {
	                    int arrayLength = reader.ReadInt32();
                        if (arrayLength >= 0)
                        {
                            m_SuperWeaponTypes = new byte[arrayLength];
                            for (int i = 0; i < arrayLength; i++)
                            {
                                m_SuperWeaponTypes[i] = reader.ReadByte();
                            }
                        }
                        else
                        {
                            m_SuperWeaponTypes = null;
                        }
                        if (m_ClientObject != null && m_ClientObject.CanSync)
                        {
                            changed |= m_ClientObject.SetSuperWeaponTypes(m_SuperWeaponTypes);
                        }
	                }
	                break; /* Action loop. */
	            // This case uses the same length-prefix rules as SuperWeaponTypes. The two byte
	            // arrays are sent by separate tags, so the code does not keep their lengths equal.
	            case 4248283865 /* SuperWeaponLevelsUpdated */ : /* Field array action. */
	                {
	                    int arrayLength = reader.ReadInt32();
                        if (arrayLength >= 0)
                        {
                            m_SuperWeaponLevels = new byte[arrayLength];
                            for (int i = 0; i < arrayLength; i++)
                            {
                                m_SuperWeaponLevels[i] = reader.ReadByte();
                            }
                        }
                        else
                        {
                            m_SuperWeaponLevels = null;
                        }
                        if (m_ClientObject != null && m_ClientObject.CanSync)
                        {
                            changed |= m_ClientObject.SetSuperWeaponLevels(m_SuperWeaponLevels);
                        }
	                }
	                break; /* Action loop. */
				}
			}
		}
		
		/// <summary>
		/// Set by GameStateAccess from the server's reply to the fetch this node was read from.
		/// </summary>
		internal int CommandResult { get; set; }
		/// <summary>
		/// These getters read the fields directly. The values reflect the last parsed update even
		/// while the client object's copy lags because CanSync was false.
		/// </summary>
		int IPlayer.CommandResult { get { return CommandResult; } }
		long IPlayer.AccountId { get { return m_AccountId; } }
		long IPlayer.PlayerId { get { return m_PlayerId; } }
		long IPlayer.CreationDate { get { return m_CreationDate; } }
		long IPlayer.AllianceId { get { return m_AllianceId; } }
		string IPlayer.Name { get { return m_Name; } }
		bool IPlayer.Anonymous { get { return m_Anonymous; } }
		string IPlayer.AllianceName { get { return m_AllianceName; } }
		int IPlayer.Rank { get { return m_Rank; } }
		int IPlayer.AllianceRank { get { return m_AllianceRank; } }
		long IPlayer.MainBase { get { return m_MainBase; } }
		short IPlayer.FTUEProgress { get { return m_FTUEProgress; } }
		bool IPlayer.IsConcealed { get { return m_IsConcealed; } }
		long IPlayer.TechPower { get { return m_TechPower; } }
		bool IPlayer.IsNewCreatedNotification { get { return m_IsNewCreatedNotification; } }
		double IPlayer.CoolantResourceAmount { get { return m_CoolantResourceAmount; } }
		long IPlayer.CoolantResourceStep { get { return m_CoolantResourceStep; } }
		double IPlayer.CoolantResourceStorage { get { return m_CoolantResourceStorage; } }
		double IPlayer.CoolantResourceDelta { get { return m_CoolantResourceDelta; } }
		double IPlayer.GrindResourceAmount { get { return m_GrindResourceAmount; } }
		long IPlayer.GrindResourceStep { get { return m_GrindResourceStep; } }
		double IPlayer.GrindResourceStorage { get { return m_GrindResourceStorage; } }
		double IPlayer.GrindResourceDelta { get { return m_GrindResourceDelta; } }
		double IPlayer.ProgressResourceAmount { get { return m_ProgressResourceAmount; } }
		long IPlayer.ProgressResourceStep { get { return m_ProgressResourceStep; } }
		double IPlayer.ProgressResourceStorage { get { return m_ProgressResourceStorage; } }
		double IPlayer.ProgressResourceDelta { get { return m_ProgressResourceDelta; } }
		double IPlayer.SpeedupResourceAmount { get { return m_SpeedupResourceAmount; } }
		long IPlayer.SpeedupResourceStep { get { return m_SpeedupResourceStep; } }
		double IPlayer.SpeedupResourceStorage { get { return m_SpeedupResourceStorage; } }
		double IPlayer.SpeedupResourceDelta { get { return m_SpeedupResourceDelta; } }
		double IPlayer.CommandPointResourceAmount { get { return m_CommandPointResourceAmount; } }
		long IPlayer.CommandPointResourceStep { get { return m_CommandPointResourceStep; } }
		double IPlayer.CommandPointResourceStorage { get { return m_CommandPointResourceStorage; } }
		double IPlayer.CommandPointResourceDelta { get { return m_CommandPointResourceDelta; } }
		double IPlayer.CommandPointResourceMaxStorage { get { return m_CommandPointResourceMaxStorage; } }
		double IPlayer.SupportPointResourceAmount { get { return m_SupportPointResourceAmount; } }
		long IPlayer.SupportPointResourceStep { get { return m_SupportPointResourceStep; } }
		double IPlayer.SupportPointResourceStorage { get { return m_SupportPointResourceStorage; } }
		double IPlayer.SupportPointResourceDelta { get { return m_SupportPointResourceDelta; } }
		double IPlayer.SupportPointResourceMaxStorage { get { return m_SupportPointResourceMaxStorage; } }
		long IPlayer.PremiumCurrencyAmountEarned { get { return m_PremiumCurrencyAmountEarned; } }
		long IPlayer.PremiumCurrencyAmountPaidSpent { get { return m_PremiumCurrencyAmountPaidSpent; } }
		byte IPlayer.ResourceBuildingCapacityUnlock { get { return m_ResourceBuildingCapacityUnlock; } }
		byte IPlayer.ItemAdditionalBuilderUnlock { get { return m_ItemAdditionalBuilderUnlock; } }
		byte IPlayer.ParallelBuildCountMax { get { return m_ParallelBuildCountMax; } }
		long IPlayer.ScanItemCampsAdvancedUseStep { get { return m_ScanItemCampsAdvancedUseStep; } }
		long IPlayer.ScanItemCampsExpertUseStep { get { return m_ScanItemCampsExpertUseStep; } }
		byte IPlayer.ScanItemCampsNormalAmountLeft { get { return m_ScanItemCampsNormalAmountLeft; } }
		long IPlayer.ScanItemCampsNormalUseStep { get { return m_ScanItemCampsNormalUseStep; } }
		bool IPlayer.HasStarterPackBought { get { return m_HasStarterPackBought; } }
		int IPlayer.CheatFlags { get { return m_CheatFlags; } }
		int IPlayer.BurnedFuelRods { get { return m_BurnedFuelRods; } }
		double IPlayer.ResourceOverflowCoolant { get { return m_ResourceOverflowCoolant; } }
		double IPlayer.ResourceOverflowGrind { get { return m_ResourceOverflowGrind; } }
		double IPlayer.ResourceOverflowProgress { get { return m_ResourceOverflowProgress; } }
		double IPlayer.ResourceOverflowSpeedup { get { return m_ResourceOverflowSpeedup; } }
		
		/// <summary>
		/// Each internal Get...Node method and its IPlayer property return the same instance. For
		/// FTUE, both return null before the first FTUEUpdated tag and after FTUEDeleted.
		/// </summary>
		internal ClientConfig GetClientConfigNode() { return m_ClientConfig; }
		IClientConfig IPlayer.ClientConfig { get { return m_ClientConfig; } }
		internal AchievementsList GetAchievementsListNode() { return m_AchievementsList; }
		IAchievementsList IPlayer.AchievementsList { get { return m_AchievementsList; } }
		internal PlayerStoryEventListHelper GetStoryEventListNode() { return m_StoryEventList; }
		IPlayerStoryEventListHelper IPlayer.StoryEventList { get { return m_StoryEventList; } }
		internal PlayerMissionListHelper GetMissionListNode() { return m_MissionList; }
		IPlayerMissionListHelper IPlayer.MissionList { get { return m_MissionList; } }
		internal PlayerFTUE GetFTUENode() { return m_FTUE; }
		IPlayerFTUE IPlayer.FTUE { get { return m_FTUE; } }
		
		/// <summary>
		/// A key that is not present returns null instead of throwing.
		/// </summary>
		ILevelUpgrade IPlayer.GetUpgradeLevels(int index)
		{
			LevelUpgrade current;
			if (m_UpgradeLevels.TryGetValue(index, out current)) { return current; }
			return null;
		}
		
		/// <summary>
		/// These are live views of the dictionary, not snapshots. They reflect later inserts and
		/// removals, and enumerating one while a parse changes m_UpgradeLevels throws
		/// InvalidOperationException.
		/// </summary>
		System.Collections.Generic.IEnumerable<ILevelUpgrade> IPlayer.AllUpgradeLevels { get { return m_UpgradeLevels.Values; } }
		System.Collections.Generic.IEnumerable<int> IPlayer.AllUpgradeLevelsKeys { get { return m_UpgradeLevels.Keys; } }
		
		/// <summary>
		/// Two passes make clientContainer hold exactly the keys of m_UpgradeLevels, each added key
		/// paired with its shadow's ClientObject. Example: shadow keys {1,2,5} and client keys
		/// {2,3}. Pass one adds 1 and 5, pass two removes 3, the result is {1,2,5} and the method
		/// returns true. A key present on both sides keeps its existing client value. The method
		/// returns false when the key sets already match.
		/// </summary>
		internal bool SyncUpgradeLevels(System.Collections.Generic.Dictionary<int, GameState.LevelUpgrade> clientContainer)
		{
	        bool changed = false;
			// Loop through all the shadow objects to see if we need to insert any new objects into the real object.
			foreach (var pair in m_UpgradeLevels)
			{
				if (!clientContainer.ContainsKey(pair.Key)) // Only add if it isn't already there.
				{
					changed = true;
					clientContainer.Add(pair.Key, pair.Value.ClientObject); // Push both key and value into the real object.
				}
			}
			// Loop through all the real objects to see if we need to remove any objects.
	        System.Collections.Generic.List<int> toRemove = new System.Collections.Generic.List<int>();
			// This pass runs after the add pass. Keys just added exist in m_UpgradeLevels, so they
			// are never picked for removal.
			foreach (var pair in clientContainer)
			{
				if (!m_UpgradeLevels.ContainsKey(pair.Key)) // Only remove if it is no longer there.
				{
					changed = true;
					toRemove.Add(pair.Key); // Can't remove the object in this enumerator.
				}
			}
			foreach (int key in toRemove) { clientContainer.Remove(key); } // Do the fix-up here, after the iterator is done.
			return changed;
		}
		
		/// <summary>
		/// These are live views over m_SupportRewards, with the same rule about enumerating during
		/// a parse.
		/// </summary>
		System.Collections.Generic.IEnumerable<ISupportReward> IPlayer.AllSupportRewards { get { return m_SupportRewards.Values; } }
		System.Collections.Generic.IEnumerable<int> IPlayer.AllSupportRewardsKeys { get { return m_SupportRewards.Keys; } }
		
		/// <summary>
		/// This applies the same two-pass rebuild to support rewards. Example: shadow keys {4} and
		/// client keys {} adds 4 and returns true. Shadow keys {} and client keys {4} removes 4 and
		/// returns true.
		/// </summary>
		internal bool SyncSupportRewards(System.Collections.Generic.Dictionary<int, GameState.SupportReward> clientContainer)
		{
	        bool changed = false;
			// Loop through all the shadow objects to see if we need to insert any new objects into the real object.
			foreach (var pair in m_SupportRewards)
			{
				if (!clientContainer.ContainsKey(pair.Key)) // Only add if it isn't already there.
				{
					changed = true;
					clientContainer.Add(pair.Key, pair.Value.ClientObject); // Push both key and value into the real object.
				}
			}
			// Loop through all the real objects to see if we need to remove any objects.
	        System.Collections.Generic.List<int> toRemove = new System.Collections.Generic.List<int>();
			foreach (var pair in clientContainer)
			{
				if (!m_SupportRewards.ContainsKey(pair.Key)) // Only remove if it is no longer there.
				{
					changed = true;
					toRemove.Add(pair.Key); // Can't remove the object in this enumerator.
				}
			}
			foreach (int key in toRemove) { clientContainer.Remove(key); } // Do the fix-up here, after the iterator is done.
			return changed;
		}
		
		/// <summary>
		/// This is a live view of the item values. Unlike upgrade levels and support rewards, no
		/// key enumeration is offered.
		/// </summary>
		System.Collections.Generic.IEnumerable<IItem> IPlayer.AllItems { get { return m_Items.Values; } }
		
		/// <summary>
		/// This applies the same two-pass rebuild to items. When both key sets are equal, neither
		/// pass changes anything and the result is false.
		/// </summary>
		internal bool SyncItems(System.Collections.Generic.Dictionary<int, GameState.Item> clientContainer)
		{
	        bool changed = false;
			// Loop through all the shadow objects to see if we need to insert any new objects into the real object.
			foreach (var pair in m_Items)
			{
				if (!clientContainer.ContainsKey(pair.Key)) // Only add if it isn't already there.
				{
					changed = true;
					clientContainer.Add(pair.Key, pair.Value.ClientObject); // Push both key and value into the real object.
				}
			}
			// Loop through all the real objects to see if we need to remove any objects.
	        System.Collections.Generic.List<int> toRemove = new System.Collections.Generic.List<int>();
			foreach (var pair in clientContainer)
			{
				if (!m_Items.ContainsKey(pair.Key)) // Only remove if it is no longer there.
				{
					changed = true;
					toRemove.Add(pair.Key); // Can't remove the object in this enumerator.
				}
			}
			foreach (int key in toRemove) { clientContainer.Remove(key); } // Do the fix-up here, after the iterator is done.
			return changed;
		}
		
		/// <summary>
		/// This is a live view over m_SpecialCamps, whose keys are Int64.
		/// </summary>
		System.Collections.Generic.IEnumerable<ISpecialCamp> IPlayer.AllSpecialCamps { get { return m_SpecialCamps.Values; } }
		
		/// <summary>
		/// This applies the same two-pass rebuild with Int64 keys. Example: shadow keys {10,20} and
		/// client keys {20,30} adds 10, removes 30 and returns true.
		/// </summary>
		internal bool SyncSpecialCamps(System.Collections.Generic.Dictionary<long, GameState.SpecialCamp> clientContainer)
		{
	        bool changed = false;
			// Loop through all the shadow objects to see if we need to insert any new objects into the real object.
			foreach (var pair in m_SpecialCamps)
			{
				if (!clientContainer.ContainsKey(pair.Key)) // Only add if it isn't already there.
				{
					changed = true;
					clientContainer.Add(pair.Key, pair.Value.ClientObject); // Push both key and value into the real object.
				}
			}
			// Loop through all the real objects to see if we need to remove any objects.
	        System.Collections.Generic.List<long> toRemove = new System.Collections.Generic.List<long>();
			foreach (var pair in clientContainer)
			{
				if (!m_SpecialCamps.ContainsKey(pair.Key)) // Only remove if it is no longer there.
				{
					changed = true;
					toRemove.Add(pair.Key); // Can't remove the object in this enumerator.
				}
			}
			foreach (long key in toRemove) { clientContainer.Remove(key); } // Do the fix-up here, after the iterator is done.
			return changed;
		}
		
		/// <summary>
		/// The stored arrays are returned themselves, not copies. They can be null, and a later
		/// array tag replaces them instead of changing the one returned.
		/// </summary>
		public long[] StoryEventRead { get { return m_StoryEventRead; } }
		public byte[] SuperWeaponTypes { get { return m_SuperWeaponTypes; } }
		public byte[] SuperWeaponLevels { get { return m_SuperWeaponLevels; } }
		
		/// <summary>
		/// Every read throws NotSupportedException, so callers cannot obtain a changeable view from
		/// this shadow.
		/// </summary>
		public IPlayerChangeable Changeable { get { throw new System.NotSupportedException(); } }
		/// <summary>
		/// This is the backing delegate for OnChange. It is only read and replaced through the
		/// CompareExchange loops below.
		/// </summary>
		private SyraLin.Network.Change m_OnChange;
		public event SyraLin.Network.Change OnChange
		{
			// The handler is added without a lock. The handler is combined with the delegate read,
			// and the result is published only if m_OnChange still holds that delegate; otherwise
			// the loop retries with the value CompareExchange returned. Example: two threads add A
			// and B at once. One exchange fails, its retry combines with the list that already
			// holds the other handler, and neither handler is lost.
			add
			{
				SyraLin.Network.Change initial = m_OnChange;
				SyraLin.Network.Change current;
				do
				{
					current = initial;
					var updated = (SyraLin.Network.Change)System.Delegate.Combine(current, value);
					initial = System.Threading.Interlocked.CompareExchange(ref m_OnChange, updated, current);
				} while (initial != current);
			}
			// Removal uses the same retry loop with Delegate.Remove. Removing a handler that was
			// never added leaves the delegate unchanged, and the exchange succeeds on the first
			// pass.
			remove
			{
				SyraLin.Network.Change initial = m_OnChange;
				SyraLin.Network.Change current;
				do
				{
					current = initial;
					var updated = (SyraLin.Network.Change)System.Delegate.Remove(current, value);
					initial = System.Threading.Interlocked.CompareExchange(ref m_OnChange, updated, current);
				} while (initial != current);
			}
		}
		
		/// <summary>
		/// This reads the old format, chosen by ParseUpdateData when Frontend.Version.UseOldVersion
		/// is set. It takes the same tags with the same payloads, except that it has no cases for
		/// the four ResourceOverflow tags or MissionListUpdated. Under this format those values are
		/// therefore never changed by this method.
		/// </summary>
		internal void ParseUpdateDataLegacy(
			System.IO.BinaryReader reader,
			System.Collections.Generic.HashSet<SyraLin.Network.ISync> changedObjects
		)
		{
	        // As in the newer parser, only this node's own pushes, child creations and child
	        // removals raise this flag.
	        bool changed = false;
	        while (true) /* Client data loop. */
	        {
	            // Tag size and byte order are the same as in ParseUpdateData, so a stream in
	            // either format uses four-byte little-endian tags.
	            uint action = reader.ReadUInt32();
	            switch (action) /* Action loop. */
	            {
				// This ends the loop the same way: the client object is added only if something
				// changed and changedObjects is not null.
				case 0 /* ClientUpdateEnd */:
					if (changed && changedObjects != null)
					{
						changedObjects.Add(m_ClientObject);
					}
					return; /* Client data loop. */
	            // Each scalar case here uses the same tag number and payload width as its
	            // counterpart in ParseUpdateData, so the two switches must be edited together.
	            case 3761189195 /* AccountIdUpdated */: /* Field action. */
	                {
	                    long data = reader.ReadInt64();
	                    if (m_AccountId != data)
	                    {
	                        m_AccountId = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetAccountId(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 2073149053 /* PlayerIdUpdated */: /* Field action. */
	                {
	                    long data = reader.ReadInt64();
	                    if (m_PlayerId != data)
	                    {
	                        m_PlayerId = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetPlayerId(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 617396009 /* CreationDateUpdated */: /* Field action. */
	                {
	                    long data = reader.ReadInt64();
	                    if (m_CreationDate != data)
	                    {
	                        m_CreationDate = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetCreationDate(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 1485758306 /* AllianceIdUpdated */: /* Field action. */
	                {
	                    long data = reader.ReadInt64();
	                    if (m_AllianceId != data)
	                    {
	                        m_AllianceId = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetAllianceId(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 4262580536 /* NameUpdated */: /* Field action. */
	                {
	                    // A presence byte of 0 gives null. Otherwise a length-prefixed string
	                    // follows, exactly as in the newer format.
	                    string data = reader.ReadByte() == 0 ? null : reader.ReadString();
	                    if (m_Name != data)
	                    {
	                        m_Name = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetName(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 1086353165 /* AnonymousUpdated */: /* Field action. */
	                {
	                    bool data = reader.ReadBoolean();
	                    if (m_Anonymous != data)
	                    {
	                        m_Anonymous = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetAnonymous(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 1995044478 /* AllianceNameUpdated */: /* Field action. */
	                {
	                    string data = reader.ReadByte() == 0 ? null : reader.ReadString();
	                    if (m_AllianceName != data)
	                    {
	                        m_AllianceName = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetAllianceName(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 676022235 /* RankUpdated */: /* Field action. */
	                {
	                    int data = reader.ReadInt32();
	                    if (m_Rank != data)
	                    {
	                        m_Rank = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetRank(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 2696110237 /* AllianceRankUpdated */: /* Field action. */
	                {
	                    int data = reader.ReadInt32();
	                    if (m_AllianceRank != data)
	                    {
	                        m_AllianceRank = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetAllianceRank(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 2990561017 /* MainBaseUpdated */: /* Field action. */
	                {
	                    long data = reader.ReadInt64();
	                    if (m_MainBase != data)
	                    {
	                        m_MainBase = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetMainBase(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 427900644 /* FTUEProgressUpdated */: /* Field action. */
	                {
	                    // The FTUE progress payload is still two bytes in this format.
	                    short data = reader.ReadInt16();
	                    if (m_FTUEProgress != data)
	                    {
	                        m_FTUEProgress = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetFTUEProgress(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 2702249784 /* IsConcealedUpdated */: /* Field action. */
	                {
	                    bool data = reader.ReadBoolean();
	                    if (m_IsConcealed != data)
	                    {
	                        m_IsConcealed = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetIsConcealed(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 2737613053 /* TechPowerUpdated */: /* Field action. */
	                {
	                    long data = reader.ReadInt64();
	                    if (m_TechPower != data)
	                    {
	                        m_TechPower = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetTechPower(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 3285793269 /* IsNewCreatedNotificationUpdated */: /* Field action. */
	                {
	                    bool data = reader.ReadBoolean();
	                    if (m_IsNewCreatedNotification != data)
	                    {
	                        m_IsNewCreatedNotification = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetIsNewCreatedNotification(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 464555366 /* CoolantResourceAmountUpdated */: /* Field action. */
	                {
	                    // The resource doubles use the same != comparison, with the same NaN and
	                    // signed-zero behaviour.
	                    double data = reader.ReadDouble();
	                    if (m_CoolantResourceAmount != data)
	                    {
	                        m_CoolantResourceAmount = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetCoolantResourceAmount(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 628456660 /* CoolantResourceStepUpdated */: /* Field action. */
	                {
	                    long data = reader.ReadInt64();
	                    if (m_CoolantResourceStep != data)
	                    {
	                        m_CoolantResourceStep = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetCoolantResourceStep(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 1760357912 /* CoolantResourceStorageUpdated */: /* Field action. */
	                {
	                    double data = reader.ReadDouble();
	                    if (m_CoolantResourceStorage != data)
	                    {
	                        m_CoolantResourceStorage = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetCoolantResourceStorage(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 955537425 /* CoolantResourceDeltaUpdated */: /* Field action. */
	                {
	                    double data = reader.ReadDouble();
	                    if (m_CoolantResourceDelta != data)
	                    {
	                        m_CoolantResourceDelta = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetCoolantResourceDelta(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 3858840445 /* GrindResourceAmountUpdated */: /* Field action. */
	                {
	                    double data = reader.ReadDouble();
	                    if (m_GrindResourceAmount != data)
	                    {
	                        m_GrindResourceAmount = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetGrindResourceAmount(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 3168837043 /* GrindResourceStepUpdated */: /* Field action. */
	                {
	                    long data = reader.ReadInt64();
	                    if (m_GrindResourceStep != data)
	                    {
	                        m_GrindResourceStep = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetGrindResourceStep(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 3799291458 /* GrindResourceStorageUpdated */: /* Field action. */
	                {
	                    double data = reader.ReadDouble();
	                    if (m_GrindResourceStorage != data)
	                    {
	                        m_GrindResourceStorage = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetGrindResourceStorage(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 3954915595 /* GrindResourceDeltaUpdated */: /* Field action. */
	                {
	                    double data = reader.ReadDouble();
	                    if (m_GrindResourceDelta != data)
	                    {
	                        m_GrindResourceDelta = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetGrindResourceDelta(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 3952681767 /* ProgressResourceAmountUpdated */: /* Field action. */
	                {
	                    double data = reader.ReadDouble();
	                    if (m_ProgressResourceAmount != data)
	                    {
	                        m_ProgressResourceAmount = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetProgressResourceAmount(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 3242213604 /* ProgressResourceStepUpdated */: /* Field action. */
	                {
	                    long data = reader.ReadInt64();
	                    if (m_ProgressResourceStep != data)
	                    {
	                        m_ProgressResourceStep = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetProgressResourceStep(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 1774696112 /* ProgressResourceStorageUpdated */: /* Field action. */
	                {
	                    double data = reader.ReadDouble();
	                    if (m_ProgressResourceStorage != data)
	                    {
	                        m_ProgressResourceStorage = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetProgressResourceStorage(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 516513153 /* ProgressResourceDeltaUpdated */: /* Field action. */
	                {
	                    double data = reader.ReadDouble();
	                    if (m_ProgressResourceDelta != data)
	                    {
	                        m_ProgressResourceDelta = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetProgressResourceDelta(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 2335562715 /* SpeedupResourceAmountUpdated */: /* Field action. */
	                {
	                    double data = reader.ReadDouble();
	                    if (m_SpeedupResourceAmount != data)
	                    {
	                        m_SpeedupResourceAmount = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetSpeedupResourceAmount(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 3674783157 /* SpeedupResourceStepUpdated */: /* Field action. */
	                {
	                    long data = reader.ReadInt64();
	                    if (m_SpeedupResourceStep != data)
	                    {
	                        m_SpeedupResourceStep = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetSpeedupResourceStep(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 3719079039 /* SpeedupResourceStorageUpdated */: /* Field action. */
	                {
	                    double data = reader.ReadDouble();
	                    if (m_SpeedupResourceStorage != data)
	                    {
	                        m_SpeedupResourceStorage = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetSpeedupResourceStorage(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 46101534 /* SpeedupResourceDeltaUpdated */: /* Field action. */
	                {
	                    double data = reader.ReadDouble();
	                    if (m_SpeedupResourceDelta != data)
	                    {
	                        m_SpeedupResourceDelta = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetSpeedupResourceDelta(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            // The command-point and support-point sets here also include their MaxStorage
	            // tags.
	            case 1984804069 /* CommandPointResourceAmountUpdated */: /* Field action. */
	                {
	                    double data = reader.ReadDouble();
	                    if (m_CommandPointResourceAmount != data)
	                    {
	                        m_CommandPointResourceAmount = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetCommandPointResourceAmount(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 2543377057 /* CommandPointResourceStepUpdated */: /* Field action. */
	                {
	                    long data = reader.ReadInt64();
	                    if (m_CommandPointResourceStep != data)
	                    {
	                        m_CommandPointResourceStep = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetCommandPointResourceStep(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 472957371 /* CommandPointResourceStorageUpdated */: /* Field action. */
	                {
	                    double data = reader.ReadDouble();
	                    if (m_CommandPointResourceStorage != data)
	                    {
	                        m_CommandPointResourceStorage = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetCommandPointResourceStorage(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 405352452 /* CommandPointResourceDeltaUpdated */: /* Field action. */
	                {
	                    double data = reader.ReadDouble();
	                    if (m_CommandPointResourceDelta != data)
	                    {
	                        m_CommandPointResourceDelta = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetCommandPointResourceDelta(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 4062370892 /* CommandPointResourceMaxStorageUpdated */: /* Field action. */
	                {
	                    double data = reader.ReadDouble();
	                    if (m_CommandPointResourceMaxStorage != data)
	                    {
	                        m_CommandPointResourceMaxStorage = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetCommandPointResourceMaxStorage(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 2959049547 /* SupportPointResourceAmountUpdated */: /* Field action. */
	                {
	                    double data = reader.ReadDouble();
	                    if (m_SupportPointResourceAmount != data)
	                    {
	                        m_SupportPointResourceAmount = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetSupportPointResourceAmount(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 2021034035 /* SupportPointResourceStepUpdated */: /* Field action. */
	                {
	                    long data = reader.ReadInt64();
	                    if (m_SupportPointResourceStep != data)
	                    {
	                        m_SupportPointResourceStep = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetSupportPointResourceStep(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 764960099 /* SupportPointResourceStorageUpdated */: /* Field action. */
	                {
	                    double data = reader.ReadDouble();
	                    if (m_SupportPointResourceStorage != data)
	                    {
	                        m_SupportPointResourceStorage = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetSupportPointResourceStorage(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 113716286 /* SupportPointResourceDeltaUpdated */: /* Field action. */
	                {
	                    double data = reader.ReadDouble();
	                    if (m_SupportPointResourceDelta != data)
	                    {
	                        m_SupportPointResourceDelta = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetSupportPointResourceDelta(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 1950438969 /* SupportPointResourceMaxStorageUpdated */: /* Field action. */
	                {
	                    double data = reader.ReadDouble();
	                    if (m_SupportPointResourceMaxStorage != data)
	                    {
	                        m_SupportPointResourceMaxStorage = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetSupportPointResourceMaxStorage(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 2386915446 /* PremiumCurrencyAmountEarnedUpdated */: /* Field action. */
	                {
	                    long data = reader.ReadInt64();
	                    if (m_PremiumCurrencyAmountEarned != data)
	                    {
	                        m_PremiumCurrencyAmountEarned = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetPremiumCurrencyAmountEarned(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 3081870034 /* PremiumCurrencyAmountPaidSpentUpdated */: /* Field action. */
	                {
	                    long data = reader.ReadInt64();
	                    if (m_PremiumCurrencyAmountPaidSpent != data)
	                    {
	                        m_PremiumCurrencyAmountPaidSpent = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetPremiumCurrencyAmountPaidSpent(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            // The byte fields keep their one-byte payloads under this format.
	            case 69377346 /* ResourceBuildingCapacityUnlockUpdated */: /* Field action. */
	                {
	                    byte data = reader.ReadByte();
	                    if (m_ResourceBuildingCapacityUnlock != data)
	                    {
	                        m_ResourceBuildingCapacityUnlock = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetResourceBuildingCapacityUnlock(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 2383058114 /* ItemAdditionalBuilderUnlockUpdated */: /* Field action. */
	                {
	                    byte data = reader.ReadByte();
	                    if (m_ItemAdditionalBuilderUnlock != data)
	                    {
	                        m_ItemAdditionalBuilderUnlock = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetItemAdditionalBuilderUnlock(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 2254267588 /* ParallelBuildCountMaxUpdated */: /* Field action. */
	                {
	                    byte data = reader.ReadByte();
	                    if (m_ParallelBuildCountMax != data)
	                    {
	                        m_ParallelBuildCountMax = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetParallelBuildCountMax(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 4067942735 /* ScanItemCampsAdvancedUseStepUpdated */: /* Field action. */
	                {
	                    long data = reader.ReadInt64();
	                    if (m_ScanItemCampsAdvancedUseStep != data)
	                    {
	                        m_ScanItemCampsAdvancedUseStep = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetScanItemCampsAdvancedUseStep(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 1854291248 /* ScanItemCampsExpertUseStepUpdated */: /* Field action. */
	                {
	                    long data = reader.ReadInt64();
	                    if (m_ScanItemCampsExpertUseStep != data)
	                    {
	                        m_ScanItemCampsExpertUseStep = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetScanItemCampsExpertUseStep(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 4235650283 /* ScanItemCampsNormalAmountLeftUpdated */: /* Field action. */
	                {
	                    byte data = reader.ReadByte();
	                    if (m_ScanItemCampsNormalAmountLeft != data)
	                    {
	                        m_ScanItemCampsNormalAmountLeft = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetScanItemCampsNormalAmountLeft(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 2154245119 /* ScanItemCampsNormalUseStepUpdated */: /* Field action. */
	                {
	                    long data = reader.ReadInt64();
	                    if (m_ScanItemCampsNormalUseStep != data)
	                    {
	                        m_ScanItemCampsNormalUseStep = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetScanItemCampsNormalUseStep(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            case 562354109 /* HasStarterPackBoughtUpdated */: /* Field action. */
	                {
	                    bool data = reader.ReadBoolean();
	                    if (m_HasStarterPackBought != data)
	                    {
	                        m_HasStarterPackBought = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetHasStarterPackBought(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            // The Int32 payload is stored without inspection, as in the newer parser.
	            case 1478740115 /* CheatFlagsUpdated */: /* Field action. */
	                {
	                    int data = reader.ReadInt32();
	                    if (m_CheatFlags != data)
	                    {
	                        m_CheatFlags = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetCheatFlags(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            // This is the last scalar case in this format. The overflow doubles that follow it
	            // in ParseUpdateData have no cases here.
	            case 2507066775 /* BurnedFuelRodsUpdated */: /* Field action. */
	                {
	                    int data = reader.ReadInt32();
	                    if (m_BurnedFuelRods != data)
	                    {
	                        m_BurnedFuelRods = data;
	                        if (m_ClientObject != null && m_ClientObject.CanSync)
	                        {
	                            changed |= m_ClientObject.SetBurnedFuelRods(data);
	                        }
	                    }
	                }
	                break; /* Action loop. */
	            // Child nodes parse their own payloads from the shared reader, as in the newer
	            // format.
	            case 3796009369 /* ClientConfigUpdated */ : /* Node action. */
	                m_ClientConfig.ParseUpdateData(reader, changedObjects);
	                break; /* Action loop. */
	            case 2641734903 /* AchievementsListUpdated */ : /* Node action. */
	                m_AchievementsList.ParseUpdateData(reader, changedObjects);
	                break; /* Action loop. */
	            // After the story event list, the switch goes straight to FTUE. m_MissionList is
	            // never passed the reader in this format.
	            case 3673041544 /* StoryEventListUpdated */ : /* Node action. */
	                m_StoryEventList.ParseUpdateData(reader, changedObjects);
	                break; /* Action loop. */
	            // Creation sets changed even without CanSync, exactly as in ParseUpdateData.
	            case 905200287 /* FTUEUpdated */ : /* Node action. */
					if (m_FTUE == null)
					{
						m_FTUE = new PlayerFTUE();
						changed = true;
			            if (m_ClientObject != null && m_ClientObject.CanSync)
			            {
			            	m_ClientObject.SetFTUE(m_FTUE.ClientObject);
			            }
					}
	                m_FTUE.ParseUpdateData(reader, changedObjects);
	                break; /* Action loop. */
	            // This tag has no payload. A delete of an absent node does nothing.
	            case 4277044548 /* FTUEDeleted */ : /* Node destroyed action. */
	                if (m_FTUE != null)
	                {
						m_FTUE = null;
						changed = true;
			            if (m_ClientObject != null && m_ClientObject.CanSync)
			            {
			            	m_ClientObject.SetFTUE(null);
			            }
	                }
	                break; /* Action loop. */
	            // An existing key only updates its child. A new key reuses a client-side object's
	            // Shadow when one exists and otherwise creates a new LevelUpgrade.
	            case 1538985314 /* UpgradeLevelsInserted */ : /* Node container action. */
	                {
	                    int data = reader.ReadInt32();
	                    LevelUpgrade current;
	                    if (!m_UpgradeLevels.TryGetValue(data, out current))
	                    {
	                        GameState.LevelUpgrade temp = (m_ClientObject == null ? null : m_ClientObject.GetUpgradeLevels(data));
	                        if (temp != null) // Local creation completes that very same update.
	                        {
	                            current = temp.Shadow;
	                        }
	                        else
	                        {
	                            current = new LevelUpgrade();
	                        }
	                        m_UpgradeLevels.Add(data, current);
	                        if (m_ClientObject != null)
	                        {
	                            if (m_ClientObject.CanSync)
	                            {
	                                m_ClientObject.InsertUpgradeLevels(data, current.ClientObject);
	                            }
	                            else
	                            {
	                                m_ClientObject.ForceUpgradeLevelsSync();
	                            }
	                        }
	                        changed = true;
	                    }
	                    current.ParseUpdateData(reader, changedObjects);
	                }
	                break; /* Action loop. */
	            // Only the key is read. Unknown keys are ignored without setting changed.
	            case 1032602794 /* UpgradeLevelsRemoved */ : /* Node container action. */
	                {
	                    int data = reader.ReadInt32();
	                    if (m_UpgradeLevels.Remove(data))
	                    {
	                        if (m_ClientObject.CanSync)
	                        {
	                            m_ClientObject.RemoveUpgradeLevels(data);
	                        }
	                        else
	                        {
	                            m_ClientObject.ForceUpgradeLevelsSync();
	                        }
		                    changed = true;
	                    }
	                }
	                break; /* Action loop. */
	            // Support rewards use the same insert steps as upgrade levels, with an Int32 key.
	            case 2586990592 /* SupportRewardsInserted */ : /* Node container action. */
	                {
	                    int data = reader.ReadInt32();
	                    SupportReward current;
	                    if (!m_SupportRewards.TryGetValue(data, out current))
	                    {
	                        GameState.SupportReward temp = (m_ClientObject == null ? null : m_ClientObject.GetSupportRewards(data));
	                        if (temp != null) // Local creation completes that very same update.
	                        {
	                            current = temp.Shadow;
	                        }
	                        else
	                        {
	                            current = new SupportReward();
	                        }
	                        m_SupportRewards.Add(data, current);
	                        if (m_ClientObject != null)
	                        {
	                            if (m_ClientObject.CanSync)
	                            {
	                                m_ClientObject.InsertSupportRewards(data, current.ClientObject);
	                            }
	                            else
	                            {
	                                m_ClientObject.ForceSupportRewardsSync();
	                            }
	                        }
	                        changed = true;
	                    }
	                    current.ParseUpdateData(reader, changedObjects);
	                }
	                break; /* Action loop. */
	            case 2666646923 /* SupportRewardsRemoved */ : /* Node container action. */
	                {
	                    int data = reader.ReadInt32();
	                    if (m_SupportRewards.Remove(data))
	                    {
	                        if (m_ClientObject.CanSync)
	                        {
	                            m_ClientObject.RemoveSupportRewards(data);
	                        }
	                        else
	                        {
	                            m_ClientObject.ForceSupportRewardsSync();
	                        }
		                    changed = true;
	                    }
	                }
	                break; /* Action loop. */
	            // Item inserts keep the same key width and steps as in ParseUpdateData.
	            case 551536201 /* ItemsInserted */ : /* Node container action. */
	                {
	                    int data = reader.ReadInt32();
	                    Item current;
	                    if (!m_Items.TryGetValue(data, out current))
	                    {
	                        GameState.Item temp = (m_ClientObject == null ? null : m_ClientObject.GetItems(data));
	                        if (temp != null) // Local creation completes that very same update.
	                        {
	                            current = temp.Shadow;
	                        }
	                        else
	                        {
	                            current = new Item();
	                        }
	                        m_Items.Add(data, current);
	                        if (m_ClientObject != null)
	                        {
	                            if (m_ClientObject.CanSync)
	                            {
	                                m_ClientObject.InsertItems(data, current.ClientObject);
	                            }
	                            else
	                            {
	                                m_ClientObject.ForceItemsSync();
	                            }
	                        }
	                        changed = true;
	                    }
	                    current.ParseUpdateData(reader, changedObjects);
	                }
	                break; /* Action loop. */
	            case 2437667105 /* ItemsRemoved */ : /* Node container action. */
	                {
	                    int data = reader.ReadInt32();
	                    if (m_Items.Remove(data))
	                    {
	                        if (m_ClientObject.CanSync)
	                        {
	                            m_ClientObject.RemoveItems(data);
	                        }
	                        else
	                        {
	                            m_ClientObject.ForceItemsSync();
	                        }
		                    changed = true;
	                    }
	                }
	                break; /* Action loop. */
	            // Special camps read an eight-byte key here as well.
	            case 999616041 /* SpecialCampsInserted */ : /* Node container action. */
	                {
	                    long data = reader.ReadInt64();
	                    SpecialCamp current;
	                    if (!m_SpecialCamps.TryGetValue(data, out current))
	                    {
	                        GameState.SpecialCamp temp = (m_ClientObject == null ? null : m_ClientObject.GetSpecialCamps(data));
	                        if (temp != null) // Local creation completes that very same update.
	                        {
	                            current = temp.Shadow;
	                        }
	                        else
	                        {
	                            current = new SpecialCamp();
	                        }
	                        m_SpecialCamps.Add(data, current);
	                        if (m_ClientObject != null)
	                        {
	                            if (m_ClientObject.CanSync)
	                            {
	                                m_ClientObject.InsertSpecialCamps(data, current.ClientObject);
	                            }
	                            else
	                            {
	                                m_ClientObject.ForceSpecialCampsSync();
	                            }
	                        }
	                        changed = true;
	                    }
	                    current.ParseUpdateData(reader, changedObjects);
	                }
	                break; /* Action loop. */
	            // Removal reads the Int64 key and reports only when a child was actually removed.
	            case 3705860945 /* SpecialCampsRemoved */ : /* Node container action. */
	                {
	                    long data = reader.ReadInt64();
	                    if (m_SpecialCamps.Remove(data))
	                    {
	                        if (m_ClientObject.CanSync)
	                        {
	                            m_ClientObject.RemoveSpecialCamps(data);
	                        }
	                        else
	                        {
	                            m_ClientObject.ForceSpecialCampsSync();
	                        }
		                    changed = true;
	                    }
	                }
	                break; /* Action loop. */
	            // An Int32 length comes first. A negative length gives null, zero gives an empty
	            // array, and n is followed by n eight-byte values.
	            case 108106743 /* StoryEventReadUpdated */ : /* Field array action. */
	                {
	                    int arrayLength = reader.ReadInt32();
                        if (arrayLength >= 0)
                        {
                            m_StoryEventRead = new long[arrayLength];
                            for (int i = 0; i < arrayLength; i++)
                            {
                                m_StoryEventRead[i] = reader.ReadInt64();
                            }
                        }
                        else
                        {
                            m_StoryEventRead = null;
                        }
                        if (m_ClientObject != null && m_ClientObject.CanSync)
                        {
                            changed |= m_ClientObject.SetStoryEventRead(m_StoryEventRead);
                        }
	                }
	                break; /* Action loop. */
	            // This case uses one byte per element, with the same length rules, and replaces
	            // the array on every tag.
	            case 2581829228 /* SuperWeaponTypesUpdated */ : /* Field array action. */
	                {
	                    int arrayLength = reader.ReadInt32();
                        if (arrayLength >= 0)
                        {
                            m_SuperWeaponTypes = new byte[arrayLength];
                            for (int i = 0; i < arrayLength; i++)
                            {
                                m_SuperWeaponTypes[i] = reader.ReadByte();
                            }
                        }
                        else
                        {
                            m_SuperWeaponTypes = null;
                        }
                        if (m_ClientObject != null && m_ClientObject.CanSync)
                        {
                            changed |= m_ClientObject.SetSuperWeaponTypes(m_SuperWeaponTypes);
                        }
	                }
	                break; /* Action loop. */
	            // The array is rebuilt and pushed even when identical. Whether anything is
	            // reported depends only on the client setter's return.
	            case 4248283865 /* SuperWeaponLevelsUpdated */ : /* Field array action. */
	                {
	                    int arrayLength = reader.ReadInt32();
                        if (arrayLength >= 0)
                        {
                            m_SuperWeaponLevels = new byte[arrayLength];
                            for (int i = 0; i < arrayLength; i++)
                            {
                                m_SuperWeaponLevels[i] = reader.ReadByte();
                            }
                        }
                        else
                        {
                            m_SuperWeaponLevels = null;
                        }
                        if (m_ClientObject != null && m_ClientObject.CanSync)
                        {
                            changed |= m_ClientObject.SetSuperWeaponLevels(m_SuperWeaponLevels);
                        }
	                }
	                break; /* Action loop. */
				}
			}
		}
	}
}
