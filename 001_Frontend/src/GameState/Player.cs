/*
 * Mirrors one player's state on the client, keeping its own copy of each value next to the
 * GameState.Shadow.Player it was built from. Internal Set, Insert and Remove methods write that
 * copy directly. The public setters and the IPlayerChangeable members first demand a current
 * SyraLin.Network.Transaction, enlist this object with it, and raise m_SyncCounter whenever
 * AddObject returns true. ISync.Sync lowers the counter and, once it is back to zero, copies the
 * shadow's plain values, adopts the shadow's FTUE object and hands each flagged keyed collection
 * to the shadow, returning whether anything differed. Readers use the IPlayer interface, and
 * OnChange listeners run only when FireChange is called.
 */
namespace GameState
{
	/// <summary>
	/// Each interface covers one side of the object. IPlayer carries the reads through explicit
	/// members, IPlayerChangeable is what Changeable hands out for edits, and ISync supplies the
	/// Sync and FireChange hooks. Each public property has a single accessor, so code that needs to
	/// both read and write a value goes through the interfaces for one of the two directions.
	/// </summary>
	public class Player : IPlayerChangeable, IPlayer, SyraLin.Network.ISync
	{
		/// <summary>
		/// Identity and profile values. Each has an internal setter that skips the transaction, is
		/// read through IPlayer (some also through a public getter), and is overwritten from the
		/// shadow by every Sync call that brings the counter to zero.
		/// </summary>
		private long m_AccountId;
		private long m_PlayerId;
		private long m_CreationDate;
		private long m_AllianceId;
		private string m_Name;
		private bool m_Anonymous;
		private string m_AllianceName;
		private int m_Rank;
		private int m_AllianceRank;
		private long m_MainBase;
		private short m_FTUEProgress;
		private bool m_IsConcealed;
		private long m_TechPower;
		private bool m_IsNewCreatedNotification;
		/// <summary>
		/// Six resource groups (Coolant, Grind, Progress, Speedup, CommandPoint, SupportPoint) each
		/// hold an Amount, Step, Storage and Delta. Amount, Storage and Delta are doubles and Step
		/// is a long. These 24 fields carry transactional public setters, and so do two byte unlock
		/// fields further down.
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
		private double m_CommandPointResourceAmount;
		private long m_CommandPointResourceStep;
		private double m_CommandPointResourceStorage;
		private double m_CommandPointResourceDelta;
		/// <summary>
		/// Only the CommandPoint and SupportPoint groups have a MaxStorage value. It has no public
		/// setter, so only its internal setter or Sync writes it.
		/// </summary>
		private double m_CommandPointResourceMaxStorage;
		private double m_SupportPointResourceAmount;
		private long m_SupportPointResourceStep;
		private double m_SupportPointResourceStorage;
		private double m_SupportPointResourceDelta;
		private double m_SupportPointResourceMaxStorage;
		/// <summary>
		/// Premium currency totals are longs. Only their internal setters or Sync write them, and
		/// readers see them through IPlayer.
		/// </summary>
		private long m_PremiumCurrencyAmountEarned;
		private long m_PremiumCurrencyAmountPaidSpent;
		/// <summary>
		/// Bytes hold 0 to 255. The first two also have transactional public setters.
		/// ParallelBuildCountMax is written only by its internal setter or by Sync.
		/// </summary>
		private byte m_ResourceBuildingCapacityUnlock;
		private byte m_ItemAdditionalBuilderUnlock;
		private byte m_ParallelBuildCountMax;
		/// <summary>
		/// Scan-item steps and the remaining normal count. None of them has a public setter, and
		/// both Sync paths copy all four from the shadow.
		/// </summary>
		private long m_ScanItemCampsAdvancedUseStep;
		private long m_ScanItemCampsExpertUseStep;
		private byte m_ScanItemCampsNormalAmountLeft;
		private long m_ScanItemCampsNormalUseStep;
		private bool m_HasStarterPackBought;
		private int m_CheatFlags;
		private int m_BurnedFuelRods;
		/// <summary>
		/// ISync.Sync copies these four overflow values from the shadow only on its own path. The
		/// private Sync, used when Frontend.Version.UseOldVersion is true, leaves them as they are.
		/// </summary>
		private double m_ResourceOverflowCoolant;
		private double m_ResourceOverflowGrind;
		private double m_ResourceOverflowProgress;
		private double m_ResourceOverflowSpeedup;
		/// <summary>
		/// These four child objects are taken once from the shadow's nodes in the constructor. Sync
		/// never reassigns them, so they keep referring to the same ClientObject instances for the
		/// life of this Player.
		/// </summary>
		private ClientConfig m_ClientConfig;
		private AchievementsList m_AchievementsList;
		private PlayerStoryEventListHelper m_StoryEventList;
		private PlayerMissionListHelper m_MissionList;
		/// <summary>
		/// Unlike the four fields above, m_FTUE starts null. SetFTUE replaces it, and so does Sync
		/// whenever the shadow's FTUE node yields a different instance.
		/// </summary>
		private PlayerFTUE m_FTUE;
		/// <summary>
		/// Each keyed collection is paired with a bool flag. When the flag is set, the next Sync
		/// that reaches zero passes the dictionary to the matching SyncX method on the shadow and
		/// then clears the flag. The internal Insert and Remove methods never set it; the Force
		/// methods do, and so do the IPlayerChangeable edits to upgrade levels.
		/// </summary>
		private System.Collections.Generic.Dictionary<int, LevelUpgrade> m_UpgradeLevels = new System.Collections.Generic.Dictionary<int, LevelUpgrade>();
		private bool m_SyncUpgradeLevels;
		private System.Collections.Generic.Dictionary<int, SupportReward> m_SupportRewards = new System.Collections.Generic.Dictionary<int, SupportReward>();
		private bool m_SyncSupportRewards;
		private System.Collections.Generic.Dictionary<int, Item> m_Items = new System.Collections.Generic.Dictionary<int, Item>();
		private bool m_SyncItems;
		private System.Collections.Generic.Dictionary<long, SpecialCamp> m_SpecialCamps = new System.Collections.Generic.Dictionary<long, SpecialCamp>();
		private bool m_SyncSpecialCamps;
		/// <summary>
		/// The internal setters store clones of the arrays they receive. The public getters hand
		/// out the stored array itself, so a caller writing to an element changes this Player's
		/// copy. Neither Sync path copies these arrays from the shadow.
		/// </summary>
		private long[] m_StoryEventRead;
		private byte[] m_SuperWeaponTypes;
		private byte[] m_SuperWeaponLevels;
		/// <summary>
		/// The shadow this object mirrors. Both Sync paths read every value they copy from it, and
		/// CommandResult reads it on each access.
		/// </summary>
		private GameState.Shadow.Player m_ShadowObject;
		/// <summary>
		/// Number of times AddObject returned true since the last completed Sync. Each Sync call
		/// subtracts one and copies nothing until the count is back to zero. CanSync reports
		/// whether it already is.
		/// </summary>
		private int m_SyncCounter;
		/// <summary>
		/// Combined delegate of all OnChange handlers, or null when none are attached. FireChange
		/// checks for null before invoking it.
		/// </summary>
		private SyraLin.Network.Change m_OnChange;
		/// <summary>
		/// Only the shadow and its four child ClientObjects are captured here. Every scalar field
		/// keeps its default (0, false or null) until an internal setter or a completed Sync fills
		/// it, and m_FTUE stays null until SetFTUE or Sync assigns it.
		/// </summary>
		public Player(GameState.Shadow.Player shadow)
		{
			m_ShadowObject = shadow;
			m_ClientConfig = shadow.GetClientConfigNode().ClientObject;
			m_AchievementsList = shadow.GetAchievementsListNode().ClientObject;
			m_StoryEventList = shadow.GetStoryEventListNode().ClientObject;
			m_MissionList = shadow.GetMissionListNode().ClientObject;
		}
		/// <summary>
		/// Exposes the shadow object captured in the constructor, the same source that Sync reads
		/// from.
		/// </summary>
		public GameState.Shadow.Player Shadow
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			get { return m_ShadowObject; }
		}
		/// <summary>
		/// Internal setters like this one write the field directly, with no transaction, no change
		/// to m_SyncCounter and no OnChange call. The result says whether the value differed.
		/// Example: with 5 stored, passing 5 returns false and writes nothing; passing 7 returns
		/// true and stores 7.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetAccountId(long value)
		{
			if (m_AccountId == value) return false;
			m_AccountId = value;
			return true;
		}
		public long AccountId
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			get { return m_AccountId; }
		}
		/// <summary>
		/// Returns the same field as the public AccountId getter, for callers that hold only an
		/// IPlayer reference.
		/// </summary>
		long IPlayer.AccountId
		{
			get { return m_AccountId; }
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetPlayerId(long value)
		{
			if (m_PlayerId == value) return false;
			m_PlayerId = value;
			return true;
		}
		public long PlayerId
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			get { return m_PlayerId; }
		}
		long IPlayer.PlayerId
		{
			get { return m_PlayerId; }
		}
		/// <summary>
		/// CreationDate has no public getter; it is readable only through IPlayer.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetCreationDate(long value)
		{
			if (m_CreationDate == value) return false;
			m_CreationDate = value;
			return true;
		}
		long IPlayer.CreationDate
		{
			get { return m_CreationDate; }
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetAllianceId(long value)
		{
			if (m_AllianceId == value) return false;
			m_AllianceId = value;
			return true;
		}
		public long AllianceId
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			get { return m_AllianceId; }
		}
		long IPlayer.AllianceId
		{
			get { return m_AllianceId; }
		}
		/// <summary>
		/// This value is not mirrored. Each read goes straight to the shadow, so it reflects the
		/// shadow at the moment of reading and takes no part in the change check in Sync.
		/// </summary>
		int IPlayer.CommandResult
		{
			get { return m_ShadowObject.CommandResult; }
		}
		/// <summary>
		/// String == compares content rather than reference and accepts null on either side.
		/// Storing null over null returns false, and storing any non-null name over null returns
		/// true.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetName(string value)
		{
			if (m_Name == value) return false;
			m_Name = value;
			return true;
		}
		public string Name
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			get { return m_Name; }
		}
		string IPlayer.Name
		{
			get { return m_Name; }
		}
		/// <summary>
		/// Booleans compare exactly, so repeating the stored flag reports no change and leaves the
		/// field alone.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetAnonymous(bool value)
		{
			if (m_Anonymous == value) return false;
			m_Anonymous = value;
			return true;
		}
		bool IPlayer.Anonymous
		{
			get { return m_Anonymous; }
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetAllianceName(string value)
		{
			if (m_AllianceName == value) return false;
			m_AllianceName = value;
			return true;
		}
		string IPlayer.AllianceName
		{
			get { return m_AllianceName; }
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetRank(int value)
		{
			if (m_Rank == value) return false;
			m_Rank = value;
			return true;
		}
		int IPlayer.Rank
		{
			get { return m_Rank; }
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetAllianceRank(int value)
		{
			if (m_AllianceRank == value) return false;
			m_AllianceRank = value;
			return true;
		}
		int IPlayer.AllianceRank
		{
			get { return m_AllianceRank; }
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetMainBase(long value)
		{
			if (m_MainBase == value) return false;
			m_MainBase = value;
			return true;
		}
		public long MainBase
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			get { return m_MainBase; }
		}
		long IPlayer.MainBase
		{
			get { return m_MainBase; }
		}
		/// <summary>
		/// A short holds -32768 to 32767. A caller holding an int must cast it, and the cast
		/// silently wraps out-of-range values in an unchecked context.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetFTUEProgress(short value)
		{
			if (m_FTUEProgress == value) return false;
			m_FTUEProgress = value;
			return true;
		}
		short IPlayer.FTUEProgress
		{
			get { return m_FTUEProgress; }
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetIsConcealed(bool value)
		{
			if (m_IsConcealed == value) return false;
			m_IsConcealed = value;
			return true;
		}
		bool IPlayer.IsConcealed
		{
			get { return m_IsConcealed; }
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetTechPower(long value)
		{
			if (m_TechPower == value) return false;
			m_TechPower = value;
			return true;
		}
		long IPlayer.TechPower
		{
			get { return m_TechPower; }
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetIsNewCreatedNotification(bool value)
		{
			if (m_IsNewCreatedNotification == value) return false;
			m_IsNewCreatedNotification = value;
			return true;
		}
		bool IPlayer.IsNewCreatedNotification
		{
			get { return m_IsNewCreatedNotification; }
		}
		/// <summary>
		/// Doubles compare with ==, and NaN never equals itself. Storing NaN over NaN therefore
		/// returns true, and Sync counts a NaN on both sides as a difference.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetCoolantResourceAmount(double value)
		{
			if (m_CoolantResourceAmount == value) return false;
			m_CoolantResourceAmount = value;
			return true;
		}
		public double CoolantResourceAmount
		{
#pragma warning disable 618
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			set
			{
				// The equality test comes before the transaction test. Assigning the value already
				// stored is therefore a silent no-op, even when no transaction is open.
				if (m_CoolantResourceAmount == value) return;
				var transaction = SyraLin.Network.Transaction.Current;
				// Without a current transaction this throws a plain System.Exception before
				// anything is written. The field and m_SyncCounter stay as they were.
				if (transaction == null) throw new System.Exception("No Transaction");
				// The counter rises only when AddObject returns true. Example: two writes in one
				// transaction where AddObject returns true and then false leave the counter at 1.
				// One Sync call then brings it to 0 and copies from the shadow.
				if (transaction.AddObject(this))
				{
					++m_SyncCounter;
				}
				// The field is written last, so if enlisting throws, the old value stays in place.
				m_CoolantResourceAmount = value;
			}
#pragma warning restore 618
		}
		double IPlayer.CoolantResourceAmount
		{
			get { return m_CoolantResourceAmount; }
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetCoolantResourceStep(long value)
		{
			if (m_CoolantResourceStep == value) return false;
			m_CoolantResourceStep = value;
			return true;
		}
		/// <summary>
		/// Step fields are longs and compare exactly. Otherwise this setter keeps the same order as
		/// CoolantResourceAmount: equality check, transaction check, enlistment, then the write.
		/// </summary>
		public long CoolantResourceStep
		{
#pragma warning disable 618
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			set
			{
				if (m_CoolantResourceStep == value) return;
				var transaction = SyraLin.Network.Transaction.Current;
				if (transaction == null) throw new System.Exception("No Transaction");
				if (transaction.AddObject(this))
				{
					++m_SyncCounter;
				}
				m_CoolantResourceStep = value;
			}
#pragma warning restore 618
		}
		long IPlayer.CoolantResourceStep
		{
			get { return m_CoolantResourceStep; }
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetCoolantResourceStorage(double value)
		{
			if (m_CoolantResourceStorage == value) return false;
			m_CoolantResourceStorage = value;
			return true;
		}
		/// <summary>
		/// Storage follows the same rules. Setting it does not limit Amount, because no setter here
		/// compares one field against another.
		/// </summary>
		public double CoolantResourceStorage
		{
#pragma warning disable 618
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			set
			{
				if (m_CoolantResourceStorage == value) return;
				var transaction = SyraLin.Network.Transaction.Current;
				if (transaction == null) throw new System.Exception("No Transaction");
				if (transaction.AddObject(this))
				{
					++m_SyncCounter;
				}
				m_CoolantResourceStorage = value;
			}
#pragma warning restore 618
		}
		double IPlayer.CoolantResourceStorage
		{
			get { return m_CoolantResourceStorage; }
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetCoolantResourceDelta(double value)
		{
			if (m_CoolantResourceDelta == value) return false;
			m_CoolantResourceDelta = value;
			return true;
		}
		/// <summary>
		/// Delta is stored as given, with any sign. Nothing here adds it to Amount or applies it
		/// over Step; the values are only kept and compared.
		/// </summary>
		public double CoolantResourceDelta
		{
#pragma warning disable 618
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			set
			{
				if (m_CoolantResourceDelta == value) return;
				var transaction = SyraLin.Network.Transaction.Current;
				if (transaction == null) throw new System.Exception("No Transaction");
				if (transaction.AddObject(this))
				{
					++m_SyncCounter;
				}
				m_CoolantResourceDelta = value;
			}
#pragma warning restore 618
		}
		double IPlayer.CoolantResourceDelta
		{
			get { return m_CoolantResourceDelta; }
		}
		/// <summary>
		/// The Grind group repeats the Coolant pattern field for field. Each value has an internal
		/// setter that reports a change, a transactional public setter, and an explicit IPlayer
		/// getter.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetGrindResourceAmount(double value)
		{
			if (m_GrindResourceAmount == value) return false;
			m_GrindResourceAmount = value;
			return true;
		}
		public double GrindResourceAmount
		{
#pragma warning disable 618
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			set
			{
				if (m_GrindResourceAmount == value) return;
				var transaction = SyraLin.Network.Transaction.Current;
				if (transaction == null) throw new System.Exception("No Transaction");
				if (transaction.AddObject(this))
				{
					++m_SyncCounter;
				}
				m_GrindResourceAmount = value;
			}
#pragma warning restore 618
		}
		double IPlayer.GrindResourceAmount
		{
			get { return m_GrindResourceAmount; }
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetGrindResourceStep(long value)
		{
			if (m_GrindResourceStep == value) return false;
			m_GrindResourceStep = value;
			return true;
		}
		/// <summary>
		/// As with every Step field, a public write enlists this object. Within the same
		/// transaction, a later write to any other transactional field may or may not raise the
		/// counter again, depending only on what AddObject returns.
		/// </summary>
		public long GrindResourceStep
		{
#pragma warning disable 618
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			set
			{
				if (m_GrindResourceStep == value) return;
				var transaction = SyraLin.Network.Transaction.Current;
				if (transaction == null) throw new System.Exception("No Transaction");
				if (transaction.AddObject(this))
				{
					++m_SyncCounter;
				}
				m_GrindResourceStep = value;
			}
#pragma warning restore 618
		}
		long IPlayer.GrindResourceStep
		{
			get { return m_GrindResourceStep; }
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetGrindResourceStorage(double value)
		{
			if (m_GrindResourceStorage == value) return false;
			m_GrindResourceStorage = value;
			return true;
		}
		public double GrindResourceStorage
		{
#pragma warning disable 618
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			set
			{
				if (m_GrindResourceStorage == value) return;
				var transaction = SyraLin.Network.Transaction.Current;
				if (transaction == null) throw new System.Exception("No Transaction");
				if (transaction.AddObject(this))
				{
					++m_SyncCounter;
				}
				m_GrindResourceStorage = value;
			}
#pragma warning restore 618
		}
		double IPlayer.GrindResourceStorage
		{
			get { return m_GrindResourceStorage; }
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetGrindResourceDelta(double value)
		{
			if (m_GrindResourceDelta == value) return false;
			m_GrindResourceDelta = value;
			return true;
		}
		public double GrindResourceDelta
		{
#pragma warning disable 618
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			set
			{
				if (m_GrindResourceDelta == value) return;
				var transaction = SyraLin.Network.Transaction.Current;
				if (transaction == null) throw new System.Exception("No Transaction");
				if (transaction.AddObject(this))
				{
					++m_SyncCounter;
				}
				m_GrindResourceDelta = value;
			}
#pragma warning restore 618
		}
		double IPlayer.GrindResourceDelta
		{
			get { return m_GrindResourceDelta; }
		}
		/// <summary>
		/// The Progress group uses the same pattern. None of the public setters calls FireChange,
		/// so listeners learn of these writes only when FireChange is called.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetProgressResourceAmount(double value)
		{
			if (m_ProgressResourceAmount == value) return false;
			m_ProgressResourceAmount = value;
			return true;
		}
		public double ProgressResourceAmount
		{
#pragma warning disable 618
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			set
			{
				if (m_ProgressResourceAmount == value) return;
				var transaction = SyraLin.Network.Transaction.Current;
				if (transaction == null) throw new System.Exception("No Transaction");
				if (transaction.AddObject(this))
				{
					++m_SyncCounter;
				}
				m_ProgressResourceAmount = value;
			}
#pragma warning restore 618
		}
		double IPlayer.ProgressResourceAmount
		{
			get { return m_ProgressResourceAmount; }
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetProgressResourceStep(long value)
		{
			if (m_ProgressResourceStep == value) return false;
			m_ProgressResourceStep = value;
			return true;
		}
		public long ProgressResourceStep
		{
#pragma warning disable 618
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			set
			{
				if (m_ProgressResourceStep == value) return;
				var transaction = SyraLin.Network.Transaction.Current;
				if (transaction == null) throw new System.Exception("No Transaction");
				if (transaction.AddObject(this))
				{
					++m_SyncCounter;
				}
				m_ProgressResourceStep = value;
			}
#pragma warning restore 618
		}
		long IPlayer.ProgressResourceStep
		{
			get { return m_ProgressResourceStep; }
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetProgressResourceStorage(double value)
		{
			if (m_ProgressResourceStorage == value) return false;
			m_ProgressResourceStorage = value;
			return true;
		}
		public double ProgressResourceStorage
		{
#pragma warning disable 618
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			set
			{
				if (m_ProgressResourceStorage == value) return;
				var transaction = SyraLin.Network.Transaction.Current;
				if (transaction == null) throw new System.Exception("No Transaction");
				if (transaction.AddObject(this))
				{
					++m_SyncCounter;
				}
				m_ProgressResourceStorage = value;
			}
#pragma warning restore 618
		}
		double IPlayer.ProgressResourceStorage
		{
			get { return m_ProgressResourceStorage; }
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetProgressResourceDelta(double value)
		{
			if (m_ProgressResourceDelta == value) return false;
			m_ProgressResourceDelta = value;
			return true;
		}
		public double ProgressResourceDelta
		{
#pragma warning disable 618
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			set
			{
				if (m_ProgressResourceDelta == value) return;
				var transaction = SyraLin.Network.Transaction.Current;
				if (transaction == null) throw new System.Exception("No Transaction");
				if (transaction.AddObject(this))
				{
					++m_SyncCounter;
				}
				m_ProgressResourceDelta = value;
			}
#pragma warning restore 618
		}
		double IPlayer.ProgressResourceDelta
		{
			get { return m_ProgressResourceDelta; }
		}
		/// <summary>
		/// A public write in the Speedup group changes the local field at once. The next completed
		/// Sync overwrites it with the shadow's value if the two differ, so the local value lasts
		/// only until then.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetSpeedupResourceAmount(double value)
		{
			if (m_SpeedupResourceAmount == value) return false;
			m_SpeedupResourceAmount = value;
			return true;
		}
		public double SpeedupResourceAmount
		{
#pragma warning disable 618
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			set
			{
				if (m_SpeedupResourceAmount == value) return;
				var transaction = SyraLin.Network.Transaction.Current;
				if (transaction == null) throw new System.Exception("No Transaction");
				if (transaction.AddObject(this))
				{
					++m_SyncCounter;
				}
				m_SpeedupResourceAmount = value;
			}
#pragma warning restore 618
		}
		double IPlayer.SpeedupResourceAmount
		{
			get { return m_SpeedupResourceAmount; }
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetSpeedupResourceStep(long value)
		{
			if (m_SpeedupResourceStep == value) return false;
			m_SpeedupResourceStep = value;
			return true;
		}
		public long SpeedupResourceStep
		{
#pragma warning disable 618
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			set
			{
				if (m_SpeedupResourceStep == value) return;
				var transaction = SyraLin.Network.Transaction.Current;
				if (transaction == null) throw new System.Exception("No Transaction");
				if (transaction.AddObject(this))
				{
					++m_SyncCounter;
				}
				m_SpeedupResourceStep = value;
			}
#pragma warning restore 618
		}
		long IPlayer.SpeedupResourceStep
		{
			get { return m_SpeedupResourceStep; }
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetSpeedupResourceStorage(double value)
		{
			if (m_SpeedupResourceStorage == value) return false;
			m_SpeedupResourceStorage = value;
			return true;
		}
		public double SpeedupResourceStorage
		{
#pragma warning disable 618
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			set
			{
				if (m_SpeedupResourceStorage == value) return;
				var transaction = SyraLin.Network.Transaction.Current;
				if (transaction == null) throw new System.Exception("No Transaction");
				if (transaction.AddObject(this))
				{
					++m_SyncCounter;
				}
				m_SpeedupResourceStorage = value;
			}
#pragma warning restore 618
		}
		double IPlayer.SpeedupResourceStorage
		{
			get { return m_SpeedupResourceStorage; }
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetSpeedupResourceDelta(double value)
		{
			if (m_SpeedupResourceDelta == value) return false;
			m_SpeedupResourceDelta = value;
			return true;
		}
		public double SpeedupResourceDelta
		{
#pragma warning disable 618
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			set
			{
				if (m_SpeedupResourceDelta == value) return;
				var transaction = SyraLin.Network.Transaction.Current;
				if (transaction == null) throw new System.Exception("No Transaction");
				if (transaction.AddObject(this))
				{
					++m_SyncCounter;
				}
				m_SpeedupResourceDelta = value;
			}
#pragma warning restore 618
		}
		double IPlayer.SpeedupResourceDelta
		{
			get { return m_SpeedupResourceDelta; }
		}
		/// <summary>
		/// The CommandPoint group adds a MaxStorage value to the usual four. Only the four below it
		/// have public setters.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetCommandPointResourceAmount(double value)
		{
			if (m_CommandPointResourceAmount == value) return false;
			m_CommandPointResourceAmount = value;
			return true;
		}
		public double CommandPointResourceAmount
		{
#pragma warning disable 618
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			set
			{
				if (m_CommandPointResourceAmount == value) return;
				var transaction = SyraLin.Network.Transaction.Current;
				if (transaction == null) throw new System.Exception("No Transaction");
				if (transaction.AddObject(this))
				{
					++m_SyncCounter;
				}
				m_CommandPointResourceAmount = value;
			}
#pragma warning restore 618
		}
		double IPlayer.CommandPointResourceAmount
		{
			get { return m_CommandPointResourceAmount; }
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetCommandPointResourceStep(long value)
		{
			if (m_CommandPointResourceStep == value) return false;
			m_CommandPointResourceStep = value;
			return true;
		}
		public long CommandPointResourceStep
		{
#pragma warning disable 618
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			set
			{
				if (m_CommandPointResourceStep == value) return;
				var transaction = SyraLin.Network.Transaction.Current;
				if (transaction == null) throw new System.Exception("No Transaction");
				if (transaction.AddObject(this))
				{
					++m_SyncCounter;
				}
				m_CommandPointResourceStep = value;
			}
#pragma warning restore 618
		}
		long IPlayer.CommandPointResourceStep
		{
			get { return m_CommandPointResourceStep; }
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetCommandPointResourceStorage(double value)
		{
			if (m_CommandPointResourceStorage == value) return false;
			m_CommandPointResourceStorage = value;
			return true;
		}
		public double CommandPointResourceStorage
		{
#pragma warning disable 618
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			set
			{
				if (m_CommandPointResourceStorage == value) return;
				var transaction = SyraLin.Network.Transaction.Current;
				if (transaction == null) throw new System.Exception("No Transaction");
				if (transaction.AddObject(this))
				{
					++m_SyncCounter;
				}
				m_CommandPointResourceStorage = value;
			}
#pragma warning restore 618
		}
		double IPlayer.CommandPointResourceStorage
		{
			get { return m_CommandPointResourceStorage; }
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetCommandPointResourceDelta(double value)
		{
			if (m_CommandPointResourceDelta == value) return false;
			m_CommandPointResourceDelta = value;
			return true;
		}
		/// <summary>
		/// The last transactional setter in this group. The MaxStorage value after it takes a
		/// different route.
		/// </summary>
		public double CommandPointResourceDelta
		{
#pragma warning disable 618
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			set
			{
				if (m_CommandPointResourceDelta == value) return;
				var transaction = SyraLin.Network.Transaction.Current;
				if (transaction == null) throw new System.Exception("No Transaction");
				if (transaction.AddObject(this))
				{
					++m_SyncCounter;
				}
				m_CommandPointResourceDelta = value;
			}
#pragma warning restore 618
		}
		double IPlayer.CommandPointResourceDelta
		{
			get { return m_CommandPointResourceDelta; }
		}
		/// <summary>
		/// MaxStorage has no public setter, so it cannot be changed through the transactional path
		/// used for Amount or Storage. It arrives through this internal setter or through Sync.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetCommandPointResourceMaxStorage(double value)
		{
			if (m_CommandPointResourceMaxStorage == value) return false;
			m_CommandPointResourceMaxStorage = value;
			return true;
		}
		double IPlayer.CommandPointResourceMaxStorage
		{
			get { return m_CommandPointResourceMaxStorage; }
		}
		/// <summary>
		/// The SupportPoint group has the same shape as CommandPoint: four transactional values and
		/// one MaxStorage.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetSupportPointResourceAmount(double value)
		{
			if (m_SupportPointResourceAmount == value) return false;
			m_SupportPointResourceAmount = value;
			return true;
		}
		public double SupportPointResourceAmount
		{
#pragma warning disable 618
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			set
			{
				if (m_SupportPointResourceAmount == value) return;
				var transaction = SyraLin.Network.Transaction.Current;
				if (transaction == null) throw new System.Exception("No Transaction");
				if (transaction.AddObject(this))
				{
					++m_SyncCounter;
				}
				m_SupportPointResourceAmount = value;
			}
#pragma warning restore 618
		}
		double IPlayer.SupportPointResourceAmount
		{
			get { return m_SupportPointResourceAmount; }
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetSupportPointResourceStep(long value)
		{
			if (m_SupportPointResourceStep == value) return false;
			m_SupportPointResourceStep = value;
			return true;
		}
		public long SupportPointResourceStep
		{
#pragma warning disable 618
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			set
			{
				if (m_SupportPointResourceStep == value) return;
				var transaction = SyraLin.Network.Transaction.Current;
				if (transaction == null) throw new System.Exception("No Transaction");
				if (transaction.AddObject(this))
				{
					++m_SyncCounter;
				}
				m_SupportPointResourceStep = value;
			}
#pragma warning restore 618
		}
		long IPlayer.SupportPointResourceStep
		{
			get { return m_SupportPointResourceStep; }
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetSupportPointResourceStorage(double value)
		{
			if (m_SupportPointResourceStorage == value) return false;
			m_SupportPointResourceStorage = value;
			return true;
		}
		public double SupportPointResourceStorage
		{
#pragma warning disable 618
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			set
			{
				if (m_SupportPointResourceStorage == value) return;
				var transaction = SyraLin.Network.Transaction.Current;
				if (transaction == null) throw new System.Exception("No Transaction");
				if (transaction.AddObject(this))
				{
					++m_SyncCounter;
				}
				m_SupportPointResourceStorage = value;
			}
#pragma warning restore 618
		}
		double IPlayer.SupportPointResourceStorage
		{
			get { return m_SupportPointResourceStorage; }
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetSupportPointResourceDelta(double value)
		{
			if (m_SupportPointResourceDelta == value) return false;
			m_SupportPointResourceDelta = value;
			return true;
		}
		public double SupportPointResourceDelta
		{
#pragma warning disable 618
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			set
			{
				if (m_SupportPointResourceDelta == value) return;
				var transaction = SyraLin.Network.Transaction.Current;
				if (transaction == null) throw new System.Exception("No Transaction");
				if (transaction.AddObject(this))
				{
					++m_SyncCounter;
				}
				m_SupportPointResourceDelta = value;
			}
#pragma warning restore 618
		}
		double IPlayer.SupportPointResourceDelta
		{
			get { return m_SupportPointResourceDelta; }
		}
		/// <summary>
		/// Like the CommandPoint MaxStorage, this value is written only here or by Sync, and it is
		/// read through IPlayer.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetSupportPointResourceMaxStorage(double value)
		{
			if (m_SupportPointResourceMaxStorage == value) return false;
			m_SupportPointResourceMaxStorage = value;
			return true;
		}
		double IPlayer.SupportPointResourceMaxStorage
		{
			get { return m_SupportPointResourceMaxStorage; }
		}
		/// <summary>
		/// Premium currency values have only internal setters, so they change locally without a
		/// transaction and are then overwritten by whatever the shadow holds at the next completed
		/// Sync.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetPremiumCurrencyAmountEarned(long value)
		{
			if (m_PremiumCurrencyAmountEarned == value) return false;
			m_PremiumCurrencyAmountEarned = value;
			return true;
		}
		long IPlayer.PremiumCurrencyAmountEarned
		{
			get { return m_PremiumCurrencyAmountEarned; }
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetPremiumCurrencyAmountPaidSpent(long value)
		{
			if (m_PremiumCurrencyAmountPaidSpent == value) return false;
			m_PremiumCurrencyAmountPaidSpent = value;
			return true;
		}
		long IPlayer.PremiumCurrencyAmountPaidSpent
		{
			get { return m_PremiumCurrencyAmountPaidSpent; }
		}
		/// <summary>
		/// Takes a byte, so callers pass 0 to 255. Sync later copies the shadow's byte back over
		/// whatever was written here.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetResourceBuildingCapacityUnlock(byte value)
		{
			if (m_ResourceBuildingCapacityUnlock == value) return false;
			m_ResourceBuildingCapacityUnlock = value;
			return true;
		}
		/// <summary>
		/// One of only two non-resource fields with a transactional public setter. It enlists and
		/// counts exactly as the resource setters do.
		/// </summary>
		public byte ResourceBuildingCapacityUnlock
		{
#pragma warning disable 618
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			set
			{
				if (m_ResourceBuildingCapacityUnlock == value) return;
				var transaction = SyraLin.Network.Transaction.Current;
				if (transaction == null) throw new System.Exception("No Transaction");
				if (transaction.AddObject(this))
				{
					++m_SyncCounter;
				}
				m_ResourceBuildingCapacityUnlock = value;
			}
#pragma warning restore 618
		}
		byte IPlayer.ResourceBuildingCapacityUnlock
		{
			get { return m_ResourceBuildingCapacityUnlock; }
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetItemAdditionalBuilderUnlock(byte value)
		{
			if (m_ItemAdditionalBuilderUnlock == value) return false;
			m_ItemAdditionalBuilderUnlock = value;
			return true;
		}
		public byte ItemAdditionalBuilderUnlock
		{
#pragma warning disable 618
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			set
			{
				if (m_ItemAdditionalBuilderUnlock == value) return;
				var transaction = SyraLin.Network.Transaction.Current;
				if (transaction == null) throw new System.Exception("No Transaction");
				if (transaction.AddObject(this))
				{
					++m_SyncCounter;
				}
				m_ItemAdditionalBuilderUnlock = value;
			}
#pragma warning restore 618
		}
		byte IPlayer.ItemAdditionalBuilderUnlock
		{
			get { return m_ItemAdditionalBuilderUnlock; }
		}
		/// <summary>
		/// ParallelBuildCountMax has no public setter and is read only through IPlayer.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetParallelBuildCountMax(byte value)
		{
			if (m_ParallelBuildCountMax == value) return false;
			m_ParallelBuildCountMax = value;
			return true;
		}
		byte IPlayer.ParallelBuildCountMax
		{
			get { return m_ParallelBuildCountMax; }
		}
		/// <summary>
		/// The three UseStep values are longs, written here or by Sync and read through IPlayer.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetScanItemCampsAdvancedUseStep(long value)
		{
			if (m_ScanItemCampsAdvancedUseStep == value) return false;
			m_ScanItemCampsAdvancedUseStep = value;
			return true;
		}
		long IPlayer.ScanItemCampsAdvancedUseStep
		{
			get { return m_ScanItemCampsAdvancedUseStep; }
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetScanItemCampsExpertUseStep(long value)
		{
			if (m_ScanItemCampsExpertUseStep == value) return false;
			m_ScanItemCampsExpertUseStep = value;
			return true;
		}
		long IPlayer.ScanItemCampsExpertUseStep
		{
			get { return m_ScanItemCampsExpertUseStep; }
		}
		/// <summary>
		/// A byte count, so at most 255 can be stored. A caller that subtracts from 0 and casts
		/// back to byte without overflow checking gets 255.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetScanItemCampsNormalAmountLeft(byte value)
		{
			if (m_ScanItemCampsNormalAmountLeft == value) return false;
			m_ScanItemCampsNormalAmountLeft = value;
			return true;
		}
		byte IPlayer.ScanItemCampsNormalAmountLeft
		{
			get { return m_ScanItemCampsNormalAmountLeft; }
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetScanItemCampsNormalUseStep(long value)
		{
			if (m_ScanItemCampsNormalUseStep == value) return false;
			m_ScanItemCampsNormalUseStep = value;
			return true;
		}
		long IPlayer.ScanItemCampsNormalUseStep
		{
			get { return m_ScanItemCampsNormalUseStep; }
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetHasStarterPackBought(bool value)
		{
			if (m_HasStarterPackBought == value) return false;
			m_HasStarterPackBought = value;
			return true;
		}
		bool IPlayer.HasStarterPackBought
		{
			get { return m_HasStarterPackBought; }
		}
		/// <summary>
		/// Stored as a whole int and compared as one value. Individual bits are neither read nor
		/// set here.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetCheatFlags(int value)
		{
			if (m_CheatFlags == value) return false;
			m_CheatFlags = value;
			return true;
		}
		int IPlayer.CheatFlags
		{
			get { return m_CheatFlags; }
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetBurnedFuelRods(int value)
		{
			if (m_BurnedFuelRods == value) return false;
			m_BurnedFuelRods = value;
			return true;
		}
		int IPlayer.BurnedFuelRods
		{
			get { return m_BurnedFuelRods; }
		}
		/// <summary>
		/// The overflow setters stay the only local way to change these values. When the old Sync
		/// path is selected, the shadow's overflow values are never copied in.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetResourceOverflowCoolant(double value)
		{
			if (m_ResourceOverflowCoolant == value) return false;
			m_ResourceOverflowCoolant = value;
			return true;
		}
		double IPlayer.ResourceOverflowCoolant
		{
			get { return m_ResourceOverflowCoolant; }
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetResourceOverflowGrind(double value)
		{
			if (m_ResourceOverflowGrind == value) return false;
			m_ResourceOverflowGrind = value;
			return true;
		}
		double IPlayer.ResourceOverflowGrind
		{
			get { return m_ResourceOverflowGrind; }
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetResourceOverflowProgress(double value)
		{
			if (m_ResourceOverflowProgress == value) return false;
			m_ResourceOverflowProgress = value;
			return true;
		}
		double IPlayer.ResourceOverflowProgress
		{
			get { return m_ResourceOverflowProgress; }
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetResourceOverflowSpeedup(double value)
		{
			if (m_ResourceOverflowSpeedup == value) return false;
			m_ResourceOverflowSpeedup = value;
			return true;
		}
		double IPlayer.ResourceOverflowSpeedup
		{
			get { return m_ResourceOverflowSpeedup; }
		}
		/// <summary>
		/// Returns the object captured in the constructor from the shadow's ClientConfig node. Sync
		/// does not replace it.
		/// </summary>
		IClientConfig IPlayer.ClientConfig
		{
			get { return m_ClientConfig; }
		}
		IAchievementsList IPlayer.AchievementsList
		{
			get { return m_AchievementsList; }
		}
		IPlayerStoryEventListHelper IPlayer.StoryEventList
		{
			get { return m_StoryEventList; }
		}
		IPlayerMissionListHelper IPlayer.MissionList
		{
			get { return m_MissionList; }
		}
		/// <summary>
		/// Assigns without comparing and returns nothing, and null is accepted. The next completed
		/// Sync replaces the value with the shadow's FTUE ClientObject if that is a different
		/// instance.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal void SetFTUE(PlayerFTUE value)
		{
			m_FTUE = value;
		}
		/// <summary>
		/// Can be null before the first SetFTUE or completed Sync, or when the shadow has no FTUE
		/// node.
		/// </summary>
		IPlayerFTUE IPlayer.FTUE
		{
			get { return m_FTUE; }
		}
		/// <summary>
		/// The indexer overwrites an existing key instead of throwing. This sets no sync flag and
		/// needs no transaction.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal void InsertUpgradeLevels(int index, LevelUpgrade element)
		{
			m_UpgradeLevels[index] = element;
		}
		/// <summary>
		/// Removing an index that is not present does nothing and does not throw.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal void RemoveUpgradeLevels(int index)
		{
			m_UpgradeLevels.Remove(index);
		}
		/// <summary>
		/// Only sets the flag. The shadow's SyncUpgradeLevels runs on the next Sync call that
		/// brings the counter to zero, not here.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal void ForceUpgradeLevelsSync()
		{
			m_SyncUpgradeLevels = true;
		}
		/// <summary>
		/// Returns null when the index is absent. Example: with keys 1 and 2 stored, index 3 gives
		/// null.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		public LevelUpgrade GetUpgradeLevels(int index)
		{
			LevelUpgrade value;
			if (m_UpgradeLevels.TryGetValue(index, out value))
			{
				return value;
			}
			return null;
		}
		/// <summary>
		/// Returns the same LevelUpgrade typed as ILevelUpgrade, with null for an absent index.
		/// </summary>
		ILevelUpgrade IPlayer.GetUpgradeLevels(int index)
		{
			return GetUpgradeLevels(index);
		}
		/// <summary>
		/// Returns the dictionary's live Values view, not a snapshot. IEnumerable covariance lets
		/// LevelUpgrade elements pass as ILevelUpgrade. Enumerating while the dictionary changes
		/// throws InvalidOperationException.
		/// </summary>
		System.Collections.Generic.IEnumerable<ILevelUpgrade> IPlayer.AllUpgradeLevels
		{
			get { return m_UpgradeLevels.Values; }
		}
		/// <summary>
		/// A live Keys view of the same dictionary, with the same rule against changing it while
		/// enumerating.
		/// </summary>
		System.Collections.Generic.IEnumerable<int> IPlayer.AllUpgradeLevelsKeys
		{
			get { return m_UpgradeLevels.Keys; }
		}
		/// <summary>
		/// Creates a new shadow LevelUpgrade and stores its ClientObject under the index.
		/// Dictionary.Add throws ArgumentException on a duplicate index. Because enlistment and the
		/// flag come first, a duplicate still leaves this object enlisted and flagged for sync.
		/// </summary>
		ILevelUpgradeChangeable IPlayerChangeable.AddUpgradeLevels(int index)
		{
			var transaction = SyraLin.Network.Transaction.Current;
			if (transaction == null) throw new System.Exception("No Transaction");
			if (transaction.AddObject(this))
			{
				++m_SyncCounter;
			}
			// The flag makes the next completed Sync pass m_UpgradeLevels to the shadow, so the
			// shadow sees this new entry.
			m_SyncUpgradeLevels = true;
			var shadow = new GameState.Shadow.LevelUpgrade();
			m_UpgradeLevels.Add(index, shadow.ClientObject);
			// The caller gets the same object that was stored, so edits through the returned
			// reference act on the entry in m_UpgradeLevels.
			return shadow.ClientObject;
		}
		/// <summary>
		/// Enlists and flags even when the index is absent. Remove on a missing key then simply
		/// returns false, and the flagged Sync still runs.
		/// </summary>
		void IPlayerChangeable.RemoveUpgradeLevels(int index)
		{
			var transaction = SyraLin.Network.Transaction.Current;
			if (transaction == null) throw new System.Exception("No Transaction");
			if (transaction.AddObject(this))
			{
				++m_SyncCounter;
			}
			m_SyncUpgradeLevels = true;
			m_UpgradeLevels.Remove(index);
		}
		/// <summary>
		/// Uses the same storage rules as InsertUpgradeLevels: an overwrite on a repeated key, no
		/// transaction and no flag. SupportRewards change through these internal methods and
		/// through the shadow's SyncSupportRewards during Sync.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal void InsertSupportRewards(int index, SupportReward element)
		{
			m_SupportRewards[index] = element;
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal void RemoveSupportRewards(int index)
		{
			m_SupportRewards.Remove(index);
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal void ForceSupportRewardsSync()
		{
			m_SyncSupportRewards = true;
		}
		/// <summary>
		/// Returns null when the index is absent.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		public SupportReward GetSupportRewards(int index)
		{
			SupportReward value;
			if (m_SupportRewards.TryGetValue(index, out value))
			{
				return value;
			}
			return null;
		}
		/// <summary>
		/// Returns live views of the dictionary, as AllUpgradeLevels does, typed through covariance
		/// as ISupportReward and int.
		/// </summary>
		System.Collections.Generic.IEnumerable<ISupportReward> IPlayer.AllSupportRewards
		{
			get { return m_SupportRewards.Values; }
		}
		System.Collections.Generic.IEnumerable<int> IPlayer.AllSupportRewardsKeys
		{
			get { return m_SupportRewards.Keys; }
		}
		/// <summary>
		/// Items follow the same Insert, Remove, Force and Get rules, keyed by int.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal void InsertItems(int index, Item element)
		{
			m_Items[index] = element;
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal void RemoveItems(int index)
		{
			m_Items.Remove(index);
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal void ForceItemsSync()
		{
			m_SyncItems = true;
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		public Item GetItems(int index)
		{
			Item value;
			if (m_Items.TryGetValue(index, out value))
			{
				return value;
			}
			return null;
		}
		/// <summary>
		/// A live view of the Item values, exposed as IItem.
		/// </summary>
		System.Collections.Generic.IEnumerable<IItem> IPlayer.AllItems
		{
			get { return m_Items.Values; }
		}
		/// <summary>
		/// SpecialCamps are keyed by long rather than int. Otherwise the same rules apply: the
		/// indexer overwrites, and Remove ignores a missing key.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal void InsertSpecialCamps(long index, SpecialCamp element)
		{
			m_SpecialCamps[index] = element;
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal void RemoveSpecialCamps(long index)
		{
			m_SpecialCamps.Remove(index);
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal void ForceSpecialCampsSync()
		{
			m_SyncSpecialCamps = true;
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		public SpecialCamp GetSpecialCamps(long index)
		{
			SpecialCamp value;
			if (m_SpecialCamps.TryGetValue(index, out value))
			{
				return value;
			}
			return null;
		}
		System.Collections.Generic.IEnumerable<ISpecialCamp> IPlayer.AllSpecialCamps
		{
			get { return m_SpecialCamps.Values; }
		}
		/// <summary>
		/// Stores a clone, so later changes to the caller's array do not reach this Player. It
		/// returns true even when the contents match, and a null argument stores null.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetStoryEventRead(long[] value)
		{
			m_StoryEventRead = value != null ? (long[])value.Clone() : null;
			return true;
		}
		/// <summary>
		/// Returns the stored array itself, so element writes by the caller change this Player's
		/// copy.
		/// </summary>
		public long[] StoryEventRead
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			get { return m_StoryEventRead; }
		}
		/// <summary>
		/// Same cloning rule as SetStoryEventRead. It always returns true and accepts null.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetSuperWeaponTypes(byte[] value)
		{
			m_SuperWeaponTypes = value != null ? (byte[])value.Clone() : null;
			return true;
		}
		public byte[] SuperWeaponTypes
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			get { return m_SuperWeaponTypes; }
		}
		/// <summary>
		/// Cloned independently of SuperWeaponTypes; each array is replaced only by its own setter.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal bool SetSuperWeaponLevels(byte[] value)
		{
			m_SuperWeaponLevels = value != null ? (byte[])value.Clone() : null;
			return true;
		}
		public byte[] SuperWeaponLevels
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			get { return m_SuperWeaponLevels; }
		}
		/// <summary>
		/// True when every enlistment has been matched by a Sync call. Example: after two counted
		/// enlistments and one Sync the counter is 1, so this returns false.
		/// </summary>
		internal bool CanSync
		{
			get { return m_SyncCounter == 0; }
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal void FireChange(SyraLin.Network.ChangeReason reason)
		{
			if (m_OnChange != null)
			{
				m_OnChange(reason);
			}
		}
		/// <summary>
		/// The explicit ISync entry simply forwards to the internal FireChange.
		/// </summary>
		void SyraLin.Network.ISync.FireChange(SyraLin.Network.ChangeReason reason)
		{
			FireChange(reason);
		}
		/// <summary>
		/// Chooses between two copy routines on each call. When Frontend.Version.UseOldVersion is
		/// true, the private Sync does the work and the body below is skipped.
		/// </summary>
		bool SyraLin.Network.ISync.Sync()
		{
			if (Frontend.Version.UseOldVersion)
			{
				return Sync();
			}
			// The decrement happens before the check. Example: with the counter at 2, the first
			// call leaves 1 and returns false with nothing copied; the second call reaches 0 and
			// copies.
			--m_SyncCounter;
			if (m_SyncCounter != 0) return false;
			var changed = false;
			// Reads go through the shadow's IPlayer members, so the shadow answers with the same
			// interface that outside readers use on this object.
			IPlayer shadow = m_ShadowObject;
			if (m_AccountId != shadow.AccountId)
			{
				m_AccountId = shadow.AccountId;
				changed = true;
			}
			if (m_PlayerId != shadow.PlayerId)
			{
				m_PlayerId = shadow.PlayerId;
				changed = true;
			}
			if (m_CreationDate != shadow.CreationDate)
			{
				m_CreationDate = shadow.CreationDate;
				changed = true;
			}
			if (m_AllianceId != shadow.AllianceId)
			{
				m_AllianceId = shadow.AllianceId;
				changed = true;
			}
			// String comparison is by content, so a new but equal name from the shadow is not
			// counted as a change.
			if (m_Name != shadow.Name)
			{
				m_Name = shadow.Name;
				changed = true;
			}
			if (m_Anonymous != shadow.Anonymous)
			{
				m_Anonymous = shadow.Anonymous;
				changed = true;
			}
			if (m_AllianceName != shadow.AllianceName)
			{
				m_AllianceName = shadow.AllianceName;
				changed = true;
			}
			if (m_Rank != shadow.Rank)
			{
				m_Rank = shadow.Rank;
				changed = true;
			}
			if (m_AllianceRank != shadow.AllianceRank)
			{
				m_AllianceRank = shadow.AllianceRank;
				changed = true;
			}
			if (m_MainBase != shadow.MainBase)
			{
				m_MainBase = shadow.MainBase;
				changed = true;
			}
			if (m_FTUEProgress != shadow.FTUEProgress)
			{
				m_FTUEProgress = shadow.FTUEProgress;
				changed = true;
			}
			if (m_IsConcealed != shadow.IsConcealed)
			{
				m_IsConcealed = shadow.IsConcealed;
				changed = true;
			}
			if (m_TechPower != shadow.TechPower)
			{
				m_TechPower = shadow.TechPower;
				changed = true;
			}
			if (m_IsNewCreatedNotification != shadow.IsNewCreatedNotification)
			{
				m_IsNewCreatedNotification = shadow.IsNewCreatedNotification;
				changed = true;
			}
			if (m_CoolantResourceAmount != shadow.CoolantResourceAmount)
			{
				m_CoolantResourceAmount = shadow.CoolantResourceAmount;
				changed = true;
			}
			if (m_CoolantResourceStep != shadow.CoolantResourceStep)
			{
				m_CoolantResourceStep = shadow.CoolantResourceStep;
				changed = true;
			}
			if (m_CoolantResourceStorage != shadow.CoolantResourceStorage)
			{
				m_CoolantResourceStorage = shadow.CoolantResourceStorage;
				changed = true;
			}
			if (m_CoolantResourceDelta != shadow.CoolantResourceDelta)
			{
				m_CoolantResourceDelta = shadow.CoolantResourceDelta;
				changed = true;
			}
			if (m_GrindResourceAmount != shadow.GrindResourceAmount)
			{
				m_GrindResourceAmount = shadow.GrindResourceAmount;
				changed = true;
			}
			if (m_GrindResourceStep != shadow.GrindResourceStep)
			{
				m_GrindResourceStep = shadow.GrindResourceStep;
				changed = true;
			}
			if (m_GrindResourceStorage != shadow.GrindResourceStorage)
			{
				m_GrindResourceStorage = shadow.GrindResourceStorage;
				changed = true;
			}
			if (m_GrindResourceDelta != shadow.GrindResourceDelta)
			{
				m_GrindResourceDelta = shadow.GrindResourceDelta;
				changed = true;
			}
			if (m_ProgressResourceAmount != shadow.ProgressResourceAmount)
			{
				m_ProgressResourceAmount = shadow.ProgressResourceAmount;
				changed = true;
			}
			if (m_ProgressResourceStep != shadow.ProgressResourceStep)
			{
				m_ProgressResourceStep = shadow.ProgressResourceStep;
				changed = true;
			}
			if (m_ProgressResourceStorage != shadow.ProgressResourceStorage)
			{
				m_ProgressResourceStorage = shadow.ProgressResourceStorage;
				changed = true;
			}
			if (m_ProgressResourceDelta != shadow.ProgressResourceDelta)
			{
				m_ProgressResourceDelta = shadow.ProgressResourceDelta;
				changed = true;
			}
			if (m_SpeedupResourceAmount != shadow.SpeedupResourceAmount)
			{
				m_SpeedupResourceAmount = shadow.SpeedupResourceAmount;
				changed = true;
			}
			if (m_SpeedupResourceStep != shadow.SpeedupResourceStep)
			{
				m_SpeedupResourceStep = shadow.SpeedupResourceStep;
				changed = true;
			}
			if (m_SpeedupResourceStorage != shadow.SpeedupResourceStorage)
			{
				m_SpeedupResourceStorage = shadow.SpeedupResourceStorage;
				changed = true;
			}
			if (m_SpeedupResourceDelta != shadow.SpeedupResourceDelta)
			{
				m_SpeedupResourceDelta = shadow.SpeedupResourceDelta;
				changed = true;
			}
			if (m_CommandPointResourceAmount != shadow.CommandPointResourceAmount)
			{
				m_CommandPointResourceAmount = shadow.CommandPointResourceAmount;
				changed = true;
			}
			if (m_CommandPointResourceStep != shadow.CommandPointResourceStep)
			{
				m_CommandPointResourceStep = shadow.CommandPointResourceStep;
				changed = true;
			}
			if (m_CommandPointResourceStorage != shadow.CommandPointResourceStorage)
			{
				m_CommandPointResourceStorage = shadow.CommandPointResourceStorage;
				changed = true;
			}
			if (m_CommandPointResourceDelta != shadow.CommandPointResourceDelta)
			{
				m_CommandPointResourceDelta = shadow.CommandPointResourceDelta;
				changed = true;
			}
			if (m_CommandPointResourceMaxStorage != shadow.CommandPointResourceMaxStorage)
			{
				m_CommandPointResourceMaxStorage = shadow.CommandPointResourceMaxStorage;
				changed = true;
			}
			if (m_SupportPointResourceAmount != shadow.SupportPointResourceAmount)
			{
				m_SupportPointResourceAmount = shadow.SupportPointResourceAmount;
				changed = true;
			}
			if (m_SupportPointResourceStep != shadow.SupportPointResourceStep)
			{
				m_SupportPointResourceStep = shadow.SupportPointResourceStep;
				changed = true;
			}
			if (m_SupportPointResourceStorage != shadow.SupportPointResourceStorage)
			{
				m_SupportPointResourceStorage = shadow.SupportPointResourceStorage;
				changed = true;
			}
			if (m_SupportPointResourceDelta != shadow.SupportPointResourceDelta)
			{
				m_SupportPointResourceDelta = shadow.SupportPointResourceDelta;
				changed = true;
			}
			if (m_SupportPointResourceMaxStorage != shadow.SupportPointResourceMaxStorage)
			{
				m_SupportPointResourceMaxStorage = shadow.SupportPointResourceMaxStorage;
				changed = true;
			}
			if (m_PremiumCurrencyAmountEarned != shadow.PremiumCurrencyAmountEarned)
			{
				m_PremiumCurrencyAmountEarned = shadow.PremiumCurrencyAmountEarned;
				changed = true;
			}
			if (m_PremiumCurrencyAmountPaidSpent != shadow.PremiumCurrencyAmountPaidSpent)
			{
				m_PremiumCurrencyAmountPaidSpent = shadow.PremiumCurrencyAmountPaidSpent;
				changed = true;
			}
			if (m_ResourceBuildingCapacityUnlock != shadow.ResourceBuildingCapacityUnlock)
			{
				m_ResourceBuildingCapacityUnlock = shadow.ResourceBuildingCapacityUnlock;
				changed = true;
			}
			if (m_ItemAdditionalBuilderUnlock != shadow.ItemAdditionalBuilderUnlock)
			{
				m_ItemAdditionalBuilderUnlock = shadow.ItemAdditionalBuilderUnlock;
				changed = true;
			}
			if (m_ParallelBuildCountMax != shadow.ParallelBuildCountMax)
			{
				m_ParallelBuildCountMax = shadow.ParallelBuildCountMax;
				changed = true;
			}
			if (m_ScanItemCampsAdvancedUseStep != shadow.ScanItemCampsAdvancedUseStep)
			{
				m_ScanItemCampsAdvancedUseStep = shadow.ScanItemCampsAdvancedUseStep;
				changed = true;
			}
			if (m_ScanItemCampsExpertUseStep != shadow.ScanItemCampsExpertUseStep)
			{
				m_ScanItemCampsExpertUseStep = shadow.ScanItemCampsExpertUseStep;
				changed = true;
			}
			if (m_ScanItemCampsNormalAmountLeft != shadow.ScanItemCampsNormalAmountLeft)
			{
				m_ScanItemCampsNormalAmountLeft = shadow.ScanItemCampsNormalAmountLeft;
				changed = true;
			}
			if (m_ScanItemCampsNormalUseStep != shadow.ScanItemCampsNormalUseStep)
			{
				m_ScanItemCampsNormalUseStep = shadow.ScanItemCampsNormalUseStep;
				changed = true;
			}
			if (m_HasStarterPackBought != shadow.HasStarterPackBought)
			{
				m_HasStarterPackBought = shadow.HasStarterPackBought;
				changed = true;
			}
			if (m_CheatFlags != shadow.CheatFlags)
			{
				m_CheatFlags = shadow.CheatFlags;
				changed = true;
			}
			if (m_BurnedFuelRods != shadow.BurnedFuelRods)
			{
				m_BurnedFuelRods = shadow.BurnedFuelRods;
				changed = true;
			}
			// These four overflow comparisons are the only ones this path has that the private
			// Sync lacks.
			if (m_ResourceOverflowCoolant != shadow.ResourceOverflowCoolant)
			{
				m_ResourceOverflowCoolant = shadow.ResourceOverflowCoolant;
				changed = true;
			}
			if (m_ResourceOverflowGrind != shadow.ResourceOverflowGrind)
			{
				m_ResourceOverflowGrind = shadow.ResourceOverflowGrind;
				changed = true;
			}
			if (m_ResourceOverflowProgress != shadow.ResourceOverflowProgress)
			{
				m_ResourceOverflowProgress = shadow.ResourceOverflowProgress;
				changed = true;
			}
			if (m_ResourceOverflowSpeedup != shadow.ResourceOverflowSpeedup)
			{
				m_ResourceOverflowSpeedup = shadow.ResourceOverflowSpeedup;
				changed = true;
			}
			// A missing FTUE node gives null, which clears m_FTUE if it was set. GetFTUENode is
			// called twice here.
			var newFTUE = m_ShadowObject.GetFTUENode() != null ? m_ShadowObject.GetFTUENode().ClientObject : null;
			// The comparison is by reference. A different FTUE instance counts as a change even if
			// its contents are equal.
			if (!object.ReferenceEquals(m_FTUE, newFTUE))
			{
				m_FTUE = newFTUE;
				changed = true;
			}
			// Each flag is cleared only after the shadow's SyncX call returns, so if that call
			// throws, the flag stays set for the next completed Sync. The OR keeps an earlier true
			// result in changed.
			if (m_SyncUpgradeLevels)
			{
				changed |= m_ShadowObject.SyncUpgradeLevels(m_UpgradeLevels);
				m_SyncUpgradeLevels = false;
			}
			if (m_SyncSupportRewards)
			{
				changed |= m_ShadowObject.SyncSupportRewards(m_SupportRewards);
				m_SyncSupportRewards = false;
			}
			if (m_SyncItems)
			{
				changed |= m_ShadowObject.SyncItems(m_Items);
				m_SyncItems = false;
			}
			if (m_SyncSpecialCamps)
			{
				changed |= m_ShadowObject.SyncSpecialCamps(m_SpecialCamps);
				m_SyncSpecialCamps = false;
			}
			// The result only reports whether something differed. This method does not call
			// FireChange itself.
			return changed;
		}
		/// <summary>
		/// Checks for a transaction only at the moment of access. The returned reference is this
		/// object, and its mutating members check for a transaction again on each call.
		/// </summary>
		public IPlayerChangeable Changeable
		{
			get
			{
				if (SyraLin.Network.Transaction.Current == null) throw new System.Exception("No Transaction");
				return this;
			}
		}
		/// <summary>
		/// Delegate.Combine with a null list returns the new handler, and Delegate.Remove of the
		/// last handler returns null, which is why FireChange tests for null.
		/// </summary>
		public event SyraLin.Network.Change OnChange
		{
			// MethodImplOptions.Synchronized locks this instance for the duration of add and
			// remove. FireChange reads m_OnChange without that lock.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { m_OnChange = (SyraLin.Network.Change)System.Delegate.Combine(m_OnChange, value); }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { m_OnChange = (SyraLin.Network.Change)System.Delegate.Remove(m_OnChange, value); }
		}
		/// <summary>
		/// Selected by ISync.Sync when Frontend.Version.UseOldVersion is true. It follows the same
		/// steps and counter rule as that method but does not copy the four overflow values, so
		/// they keep whatever the internal setters last wrote.
		/// </summary>
		private bool Sync()
		{
			// Same counter rule: each call subtracts one, and copying starts only when the result
			// is exactly zero.
			--m_SyncCounter;
			if (m_SyncCounter != 0) return false;
			var changed = false;
			// Reads the shadow through IPlayer, exactly as the ISync.Sync path does.
			IPlayer shadow = m_ShadowObject;
			if (m_AccountId != shadow.AccountId)
			{
				m_AccountId = shadow.AccountId;
				changed = true;
			}
			if (m_PlayerId != shadow.PlayerId)
			{
				m_PlayerId = shadow.PlayerId;
				changed = true;
			}
			if (m_CreationDate != shadow.CreationDate)
			{
				m_CreationDate = shadow.CreationDate;
				changed = true;
			}
			if (m_AllianceId != shadow.AllianceId)
			{
				m_AllianceId = shadow.AllianceId;
				changed = true;
			}
			if (m_Name != shadow.Name)
			{
				m_Name = shadow.Name;
				changed = true;
			}
			if (m_Anonymous != shadow.Anonymous)
			{
				m_Anonymous = shadow.Anonymous;
				changed = true;
			}
			if (m_AllianceName != shadow.AllianceName)
			{
				m_AllianceName = shadow.AllianceName;
				changed = true;
			}
			if (m_Rank != shadow.Rank)
			{
				m_Rank = shadow.Rank;
				changed = true;
			}
			if (m_AllianceRank != shadow.AllianceRank)
			{
				m_AllianceRank = shadow.AllianceRank;
				changed = true;
			}
			if (m_MainBase != shadow.MainBase)
			{
				m_MainBase = shadow.MainBase;
				changed = true;
			}
			if (m_FTUEProgress != shadow.FTUEProgress)
			{
				m_FTUEProgress = shadow.FTUEProgress;
				changed = true;
			}
			if (m_IsConcealed != shadow.IsConcealed)
			{
				m_IsConcealed = shadow.IsConcealed;
				changed = true;
			}
			if (m_TechPower != shadow.TechPower)
			{
				m_TechPower = shadow.TechPower;
				changed = true;
			}
			if (m_IsNewCreatedNotification != shadow.IsNewCreatedNotification)
			{
				m_IsNewCreatedNotification = shadow.IsNewCreatedNotification;
				changed = true;
			}
			if (m_CoolantResourceAmount != shadow.CoolantResourceAmount)
			{
				m_CoolantResourceAmount = shadow.CoolantResourceAmount;
				changed = true;
			}
			if (m_CoolantResourceStep != shadow.CoolantResourceStep)
			{
				m_CoolantResourceStep = shadow.CoolantResourceStep;
				changed = true;
			}
			if (m_CoolantResourceStorage != shadow.CoolantResourceStorage)
			{
				m_CoolantResourceStorage = shadow.CoolantResourceStorage;
				changed = true;
			}
			if (m_CoolantResourceDelta != shadow.CoolantResourceDelta)
			{
				m_CoolantResourceDelta = shadow.CoolantResourceDelta;
				changed = true;
			}
			if (m_GrindResourceAmount != shadow.GrindResourceAmount)
			{
				m_GrindResourceAmount = shadow.GrindResourceAmount;
				changed = true;
			}
			if (m_GrindResourceStep != shadow.GrindResourceStep)
			{
				m_GrindResourceStep = shadow.GrindResourceStep;
				changed = true;
			}
			if (m_GrindResourceStorage != shadow.GrindResourceStorage)
			{
				m_GrindResourceStorage = shadow.GrindResourceStorage;
				changed = true;
			}
			if (m_GrindResourceDelta != shadow.GrindResourceDelta)
			{
				m_GrindResourceDelta = shadow.GrindResourceDelta;
				changed = true;
			}
			if (m_ProgressResourceAmount != shadow.ProgressResourceAmount)
			{
				m_ProgressResourceAmount = shadow.ProgressResourceAmount;
				changed = true;
			}
			if (m_ProgressResourceStep != shadow.ProgressResourceStep)
			{
				m_ProgressResourceStep = shadow.ProgressResourceStep;
				changed = true;
			}
			if (m_ProgressResourceStorage != shadow.ProgressResourceStorage)
			{
				m_ProgressResourceStorage = shadow.ProgressResourceStorage;
				changed = true;
			}
			if (m_ProgressResourceDelta != shadow.ProgressResourceDelta)
			{
				m_ProgressResourceDelta = shadow.ProgressResourceDelta;
				changed = true;
			}
			if (m_SpeedupResourceAmount != shadow.SpeedupResourceAmount)
			{
				m_SpeedupResourceAmount = shadow.SpeedupResourceAmount;
				changed = true;
			}
			if (m_SpeedupResourceStep != shadow.SpeedupResourceStep)
			{
				m_SpeedupResourceStep = shadow.SpeedupResourceStep;
				changed = true;
			}
			if (m_SpeedupResourceStorage != shadow.SpeedupResourceStorage)
			{
				m_SpeedupResourceStorage = shadow.SpeedupResourceStorage;
				changed = true;
			}
			if (m_SpeedupResourceDelta != shadow.SpeedupResourceDelta)
			{
				m_SpeedupResourceDelta = shadow.SpeedupResourceDelta;
				changed = true;
			}
			if (m_CommandPointResourceAmount != shadow.CommandPointResourceAmount)
			{
				m_CommandPointResourceAmount = shadow.CommandPointResourceAmount;
				changed = true;
			}
			if (m_CommandPointResourceStep != shadow.CommandPointResourceStep)
			{
				m_CommandPointResourceStep = shadow.CommandPointResourceStep;
				changed = true;
			}
			if (m_CommandPointResourceStorage != shadow.CommandPointResourceStorage)
			{
				m_CommandPointResourceStorage = shadow.CommandPointResourceStorage;
				changed = true;
			}
			if (m_CommandPointResourceDelta != shadow.CommandPointResourceDelta)
			{
				m_CommandPointResourceDelta = shadow.CommandPointResourceDelta;
				changed = true;
			}
			if (m_CommandPointResourceMaxStorage != shadow.CommandPointResourceMaxStorage)
			{
				m_CommandPointResourceMaxStorage = shadow.CommandPointResourceMaxStorage;
				changed = true;
			}
			if (m_SupportPointResourceAmount != shadow.SupportPointResourceAmount)
			{
				m_SupportPointResourceAmount = shadow.SupportPointResourceAmount;
				changed = true;
			}
			if (m_SupportPointResourceStep != shadow.SupportPointResourceStep)
			{
				m_SupportPointResourceStep = shadow.SupportPointResourceStep;
				changed = true;
			}
			if (m_SupportPointResourceStorage != shadow.SupportPointResourceStorage)
			{
				m_SupportPointResourceStorage = shadow.SupportPointResourceStorage;
				changed = true;
			}
			if (m_SupportPointResourceDelta != shadow.SupportPointResourceDelta)
			{
				m_SupportPointResourceDelta = shadow.SupportPointResourceDelta;
				changed = true;
			}
			if (m_SupportPointResourceMaxStorage != shadow.SupportPointResourceMaxStorage)
			{
				m_SupportPointResourceMaxStorage = shadow.SupportPointResourceMaxStorage;
				changed = true;
			}
			if (m_PremiumCurrencyAmountEarned != shadow.PremiumCurrencyAmountEarned)
			{
				m_PremiumCurrencyAmountEarned = shadow.PremiumCurrencyAmountEarned;
				changed = true;
			}
			if (m_PremiumCurrencyAmountPaidSpent != shadow.PremiumCurrencyAmountPaidSpent)
			{
				m_PremiumCurrencyAmountPaidSpent = shadow.PremiumCurrencyAmountPaidSpent;
				changed = true;
			}
			if (m_ResourceBuildingCapacityUnlock != shadow.ResourceBuildingCapacityUnlock)
			{
				m_ResourceBuildingCapacityUnlock = shadow.ResourceBuildingCapacityUnlock;
				changed = true;
			}
			if (m_ItemAdditionalBuilderUnlock != shadow.ItemAdditionalBuilderUnlock)
			{
				m_ItemAdditionalBuilderUnlock = shadow.ItemAdditionalBuilderUnlock;
				changed = true;
			}
			if (m_ParallelBuildCountMax != shadow.ParallelBuildCountMax)
			{
				m_ParallelBuildCountMax = shadow.ParallelBuildCountMax;
				changed = true;
			}
			if (m_ScanItemCampsAdvancedUseStep != shadow.ScanItemCampsAdvancedUseStep)
			{
				m_ScanItemCampsAdvancedUseStep = shadow.ScanItemCampsAdvancedUseStep;
				changed = true;
			}
			if (m_ScanItemCampsExpertUseStep != shadow.ScanItemCampsExpertUseStep)
			{
				m_ScanItemCampsExpertUseStep = shadow.ScanItemCampsExpertUseStep;
				changed = true;
			}
			if (m_ScanItemCampsNormalAmountLeft != shadow.ScanItemCampsNormalAmountLeft)
			{
				m_ScanItemCampsNormalAmountLeft = shadow.ScanItemCampsNormalAmountLeft;
				changed = true;
			}
			if (m_ScanItemCampsNormalUseStep != shadow.ScanItemCampsNormalUseStep)
			{
				m_ScanItemCampsNormalUseStep = shadow.ScanItemCampsNormalUseStep;
				changed = true;
			}
			if (m_HasStarterPackBought != shadow.HasStarterPackBought)
			{
				m_HasStarterPackBought = shadow.HasStarterPackBought;
				changed = true;
			}
			if (m_CheatFlags != shadow.CheatFlags)
			{
				m_CheatFlags = shadow.CheatFlags;
				changed = true;
			}
			if (m_BurnedFuelRods != shadow.BurnedFuelRods)
			{
				m_BurnedFuelRods = shadow.BurnedFuelRods;
				changed = true;
			}
			// Same FTUE handling as the other path: a missing node clears m_FTUE, and a different
			// instance replaces it.
			var newFTUE = m_ShadowObject.GetFTUENode() != null ? m_ShadowObject.GetFTUENode().ClientObject : null;
			if (!object.ReferenceEquals(m_FTUE, newFTUE))
			{
				m_FTUE = newFTUE;
				changed = true;
			}
			// The collection flags are handled as in ISync.Sync. Each flag is cleared after the
			// shadow call, and any true result from it marks the whole Sync as changed.
			if (m_SyncUpgradeLevels)
			{
				changed |= m_ShadowObject.SyncUpgradeLevels(m_UpgradeLevels);
				m_SyncUpgradeLevels = false;
			}
			if (m_SyncSupportRewards)
			{
				changed |= m_ShadowObject.SyncSupportRewards(m_SupportRewards);
				m_SyncSupportRewards = false;
			}
			if (m_SyncItems)
			{
				changed |= m_ShadowObject.SyncItems(m_Items);
				m_SyncItems = false;
			}
			if (m_SyncSpecialCamps)
			{
				changed |= m_ShadowObject.SyncSpecialCamps(m_SpecialCamps);
				m_SyncSpecialCamps = false;
			}
			// Returns whether any copied value, the FTUE reference or a flagged collection
			// differed. Calling FireChange stays with the caller.
			return changed;
		}
	}
}
