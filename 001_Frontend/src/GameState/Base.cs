/*
 * Keeps a client-side copy of one base's state next to a shadow object and pulls that copy up to
 * date from the shadow. Readers use the explicit IBase getters. Internal Set* methods write fields
 * directly and report whether the value changed. Edits through IBaseChangeable or the IsRespawned
 * setter need Transaction.Current; they register the object with it, count that registration and
 * flag collections for sync. ISync.Sync then copies scalar fields from the shadow, hands flagged
 * collections to the shadow, and reports whether anything differed, and callers can raise OnChange
 * through FireChange.
 */
using System;
using System.Collections.Generic;
using SyraLin.Network;

namespace GameState
{
	/// <summary>
	/// Serves three views over one set of fields: IBase for reading, IBaseChangeable for edits
	/// inside a transaction, and ISync for the transaction to call back when it pulls the shadow's
	/// values in.
	/// </summary>
	public class Base : IBaseChangeable, IBase, ISync
	{
		/// <summary>
		/// Each scalar field here has an internal Set* writer and an explicit IBase getter, and
		/// Sync overwrites each one with the shadow's value, so a direct write only lasts until the
		/// next Sync that does work.
		/// </summary>
		private long m_Id;
		private long m_PlayerId;
		private byte m_PlayerHqLevel;
		private uint m_Position;
		private int m_Seed;
		private float m_Health;
		private long m_IncomingAttackId;
		private bool m_IncomingAttackIsNPC;
		private string m_IncomingAttackPlayerName;
		private long m_OutgoingAttackId;
		private long m_ProtectionEndStep;
		private long m_LastCombatStep;
		private long m_LastCombatAcknowledgedStep;
		private long m_ClaimTerritoryPriority;
		private byte m_TerrainLevel;
		private long m_MoveCoolDownEndStep;
		private double m_DefenseBoostBase;
		private long m_DefenseBoostStep;
		private double m_DefenseBoostMin;
		private double m_DefenseBoostDelta;
		private bool m_HasBeenAttackedRecently;
		private bool m_IsDamaged;
		private bool m_IsGhost;
		private bool m_IsProtected;
		private bool m_IsRespawned;
		private bool m_IsSuspended;
		private bool m_IsOnNewbieField;
		private bool m_IsRuinMarkerVisible;
		private uint m_RuinCoord;
		private int m_FuelRodSlot0;
		private int m_FuelRodSlot1;
		private int m_FuelRodSlot2;
		private int m_FuelRodSlot3;
		private short m_FuelRodActiveSlot;
		private bool m_FuelRodUseDoubleCharge;
		private long m_FuelRodActiveSlotStartStep;
		private byte m_FuelRodDoubleChargeLeftCount;
		private long m_SuperWeaponLaunchedStep;
		private long m_SuperWeaponLastIncomingLaunchedStep;
		private short m_SupportStrength;
		/// <summary>
		/// Keyed by the caller's index, not by position. AddBuildings fills it with the client
		/// objects of newly made shadow buildings, while the internal Insert and Remove methods
		/// edit it without touching the transaction or the sync flag.
		/// </summary>
		private Dictionary<int, Building> m_Buildings = new Dictionary<int, Building>();
		/// <summary>
		/// Set by AddBuildings, IBaseChangeable.RemoveBuildings and ForceBuildingsSync; while true,
		/// the next Sync that does work hands m_Buildings to the shadow's SyncBuildings and then
		/// clears the flag.
		/// </summary>
		private bool m_SyncBuildings;
		/// <summary>
		/// Same layout as m_Buildings; here only the internal methods and the shadow's
		/// SyncSupportUnits, through Sync, work with it.
		/// </summary>
		private Dictionary<int, SupportUnit> m_SupportUnits = new Dictionary<int, SupportUnit>();
		private bool m_SyncSupportUnits;
		/// <summary>
		/// Holds a copy of the array passed to SetTerrainRawData; Sync does not read or change it.
		/// </summary>
		private byte[] m_TerrainRawData;
		/// <summary>
		/// The source Sync copies from; it is set in the constructor and nothing here replaces it.
		/// </summary>
		private GameState.Shadow.Base m_ShadowObject;
		/// <summary>
		/// Goes up each time a transaction reports taking this object on; Sync does work only on
		/// the call that brings it back to zero, and CanSync is true only at zero.
		/// </summary>
		private int m_SyncCounter;
		
		/// <summary>
		/// Stores the shadow as given and reads nothing from it, so every field keeps its default
		/// until a Set* call or a Sync that does work.
		/// </summary>
		public Base(GameState.Shadow.Base shadow)
		{
			m_ShadowObject = shadow;
		}
		
		public GameState.Shadow.Base Shadow
		{
			get { return m_ShadowObject; }
		}
		
		/// <summary>
		/// Like each Set* method below, writes the field without a transaction or sync counter and
		/// returns true only when the value actually changed; for example, SetId(5) on a base whose
		/// Id is already 5 returns false and leaves the field as is.
		/// </summary>
		internal bool SetId(long value)
		{
			if (m_Id == value)
				return false;
	
			m_Id = value;
			return true;
		}
		
		long IBase.Id
		{
			get { return m_Id; }
		}

		internal bool SetPlayerId(long value)
		{
			if (m_PlayerId == value)
				return false;
	
			m_PlayerId = value;
			return true;
		}
		
		long IBase.PlayerId
		{
			get { return m_PlayerId; }
		}

		internal bool SetPlayerHqLevel(byte value)
		{
			if (m_PlayerHqLevel == value)
				return false;
	
			m_PlayerHqLevel = value;
			return true;
		}
		
		byte IBase.PlayerHqLevel
		{
			get { return m_PlayerHqLevel; }
		}

		internal bool SetPosition(uint value)
		{
			if (m_Position == value)
				return false;
	
			m_Position = value;
			return true;
		}
		
		uint IBase.Position
		{
			get { return m_Position; }
		}

		internal bool SetSeed(int value)
		{
			if (m_Seed == value)
				return false;
	
			m_Seed = value;
			return true;
		}
		
		int IBase.Seed
		{
			get { return m_Seed; }
		}

		/// <summary>
		/// Float == is used, so passing NaN always reports a change because NaN never equals
		/// itself; the double DefenseBoost setters behave the same way.
		/// </summary>
		internal bool SetHealth(float value)
		{
			if (m_Health == value)
				return false;
	
			m_Health = value;
			return true;
		}
		
		float IBase.Health
		{
			get { return m_Health; }
		}

		internal bool SetIncomingAttackId(long value)
		{
			if (m_IncomingAttackId == value)
				return false;
	
			m_IncomingAttackId = value;
			return true;
		}
		
		long IBase.IncomingAttackId
		{
			get { return m_IncomingAttackId; }
		}

		internal bool SetIncomingAttackIsNPC(bool value)
		{
			if (m_IncomingAttackIsNPC == value)
				return false;
	
			m_IncomingAttackIsNPC = value;
			return true;
		}
		
		bool IBase.IncomingAttackIsNPC
		{
			get { return m_IncomingAttackIsNPC; }
		}

		/// <summary>
		/// String == compares contents, not references, so an equal name from another string
		/// instance returns false, and null equals null.
		/// </summary>
		internal bool SetIncomingAttackPlayerName(string value)
		{
			if (m_IncomingAttackPlayerName == value)
				return false;
	
			m_IncomingAttackPlayerName = value;
			return true;
		}
		
		string IBase.IncomingAttackPlayerName
		{
			get { return m_IncomingAttackPlayerName; }
		}

		internal bool SetOutgoingAttackId(long value)
		{
			if (m_OutgoingAttackId == value)
				return false;
	
			m_OutgoingAttackId = value;
			return true;
		}
		
		long IBase.OutgoingAttackId
		{
			get { return m_OutgoingAttackId; }
		}

		internal bool SetProtectionEndStep(long value)
		{
			if (m_ProtectionEndStep == value)
				return false;
	
			m_ProtectionEndStep = value;
			return true;
		}
		
		long IBase.ProtectionEndStep
		{
			get { return m_ProtectionEndStep; }
		}

		internal bool SetLastCombatStep(long value)
		{
			if (m_LastCombatStep == value)
				return false;
	
			m_LastCombatStep = value;
			return true;
		}
		
		long IBase.LastCombatStep
		{
			get { return m_LastCombatStep; }
		}

		internal bool SetLastCombatAcknowledgedStep(long value)
		{
			if (m_LastCombatAcknowledgedStep == value)
				return false;
	
			m_LastCombatAcknowledgedStep = value;
			return true;
		}
		
		long IBase.LastCombatAcknowledgedStep
		{
			get { return m_LastCombatAcknowledgedStep; }
		}

		internal bool SetClaimTerritoryPriority(long value)
		{
			if (m_ClaimTerritoryPriority == value)
				return false;
	
			m_ClaimTerritoryPriority = value;
			return true;
		}
		
		long IBase.ClaimTerritoryPriority
		{
			get { return m_ClaimTerritoryPriority; }
		}

		internal bool SetTerrainLevel(byte value)
		{
			if (m_TerrainLevel == value)
				return false;
	
			m_TerrainLevel = value;
			return true;
		}
		
		byte IBase.TerrainLevel
		{
			get { return m_TerrainLevel; }
		}

		internal bool SetMoveCoolDownEndStep(long value)
		{
			if (m_MoveCoolDownEndStep == value)
				return false;
	
			m_MoveCoolDownEndStep = value;
			return true;
		}
		
		long IBase.MoveCoolDownEndStep
		{
			get { return m_MoveCoolDownEndStep; }
		}

		internal bool SetDefenseBoostBase(double value)
		{
			if (m_DefenseBoostBase == value)
				return false;
	
			m_DefenseBoostBase = value;
			return true;
		}
		
		double IBase.DefenseBoostBase
		{
			get { return m_DefenseBoostBase; }
		}

		internal bool SetDefenseBoostStep(long value)
		{
			if (m_DefenseBoostStep == value)
				return false;
	
			m_DefenseBoostStep = value;
			return true;
		}
		
		long IBase.DefenseBoostStep
		{
			get { return m_DefenseBoostStep; }
		}

		internal bool SetDefenseBoostMin(double value)
		{
			if (m_DefenseBoostMin == value)
				return false;
	
			m_DefenseBoostMin = value;
			return true;
		}
		
		double IBase.DefenseBoostMin
		{
			get { return m_DefenseBoostMin; }
		}

		internal bool SetDefenseBoostDelta(double value)
		{
			if (m_DefenseBoostDelta == value)
				return false;
	
			m_DefenseBoostDelta = value;
			return true;
		}
		
		double IBase.DefenseBoostDelta
		{
			get { return m_DefenseBoostDelta; }
		}

		internal bool SetHasBeenAttackedRecently(bool value)
		{
			if (m_HasBeenAttackedRecently == value)
				return false;
	
			m_HasBeenAttackedRecently = value;
			return true;
		}
		
		bool IBase.HasBeenAttackedRecently
		{
			get { return m_HasBeenAttackedRecently; }
		}

		internal bool SetIsDamaged(bool value)
		{
			if (m_IsDamaged == value)
				return false;
	
			m_IsDamaged = value;
			return true;
		}
		
		bool IBase.IsDamaged
		{
			get { return m_IsDamaged; }
		}

		internal bool SetIsGhost(bool value)
		{
			if (m_IsGhost == value)
				return false;
	
			m_IsGhost = value;
			return true;
		}
		
		bool IBase.IsGhost
		{
			get { return m_IsGhost; }
		}

		internal bool SetIsProtected(bool value)
		{
			if (m_IsProtected == value)
				return false;
	
			m_IsProtected = value;
			return true;
		}
		
		bool IBase.IsProtected
		{
			get { return m_IsProtected; }
		}

		internal bool SetIsRespawned(bool value)
		{
			if (m_IsRespawned == value)
				return false;
	
			m_IsRespawned = value;
			return true;
		}

		/// <summary>
		/// Unlike the Set* methods, this setter is public and needs a transaction: the object is
		/// registered first and only then is the field written. Sync later copies the shadow's
		/// IsRespawned over this value.
		/// </summary>
		public bool IsRespawned
		{
			set
			{
				// Returning before the transaction check lets a caller set the current value again
				// even with no transaction open.
				if (m_IsRespawned == value)
					return;

				if (Transaction.Current == null)
					throw new Exception("No Transaction");

				// Each true result from AddObject adds one to the counter, and one Sync call takes
				// it back down; with two increments, the first Sync leaves 1 and returns false,
				// and the second reaches 0 and copies.
				if (Transaction.Current.AddObject(this))
					++m_SyncCounter;

				m_IsRespawned = value;
			}
		}
		
		bool IBase.IsRespawned
		{
			get { return m_IsRespawned; }
		}

		internal bool SetIsSuspended(bool value)
		{
			if (m_IsSuspended == value)
				return false;
	
			m_IsSuspended = value;
			return true;
		}
		
		bool IBase.IsSuspended
		{
			get { return m_IsSuspended; }
		}

		internal bool SetIsOnNewbieField(bool value)
		{
			if (m_IsOnNewbieField == value)
				return false;
	
			m_IsOnNewbieField = value;
			return true;
		}
		
		bool IBase.IsOnNewbieField
		{
			get { return m_IsOnNewbieField; }
		}

		internal bool SetIsRuinMarkerVisible(bool value)
		{
			if (m_IsRuinMarkerVisible == value)
				return false;
	
			m_IsRuinMarkerVisible = value;
			return true;
		}
		
		bool IBase.IsRuinMarkerVisible
		{
			get { return m_IsRuinMarkerVisible; }
		}

		internal bool SetRuinCoord(uint value)
		{
			if (m_RuinCoord == value)
				return false;
	
			m_RuinCoord = value;
			return true;
		}
		
		uint IBase.RuinCoord
		{
			get { return m_RuinCoord; }
		}

		internal bool SetFuelRodSlot0(int value)
		{
			if (m_FuelRodSlot0 == value)
				return false;
	
			m_FuelRodSlot0 = value;
			return true;
		}
		
		int IBase.FuelRodSlot0
		{
			get { return m_FuelRodSlot0; }
		}

		internal bool SetFuelRodSlot1(int value)
		{
			if (m_FuelRodSlot1 == value)
				return false;
	
			m_FuelRodSlot1 = value;
			return true;
		}
		
		int IBase.FuelRodSlot1
		{
			get { return m_FuelRodSlot1; }
		}

		internal bool SetFuelRodSlot2(int value)
		{
			if (m_FuelRodSlot2 == value)
				return false;
	
			m_FuelRodSlot2 = value;
			return true;
		}
		
		int IBase.FuelRodSlot2
		{
			get { return m_FuelRodSlot2; }
		}

		internal bool SetFuelRodSlot3(int value)
		{
			if (m_FuelRodSlot3 == value)
				return false;
	
			m_FuelRodSlot3 = value;
			return true;
		}
		
		int IBase.FuelRodSlot3
		{
			get { return m_FuelRodSlot3; }
		}

		internal bool SetFuelRodActiveSlot(short value)
		{
			if (m_FuelRodActiveSlot == value)
				return false;
	
			m_FuelRodActiveSlot = value;
			return true;
		}
		
		short IBase.FuelRodActiveSlot
		{
			get { return m_FuelRodActiveSlot; }
		}

		internal bool SetFuelRodUseDoubleCharge(bool value)
		{
			if (m_FuelRodUseDoubleCharge == value)
				return false;
	
			m_FuelRodUseDoubleCharge = value;
			return true;
		}
		
		bool IBase.FuelRodUseDoubleCharge
		{
			get { return m_FuelRodUseDoubleCharge; }
		}

		internal bool SetFuelRodActiveSlotStartStep(long value)
		{
			if (m_FuelRodActiveSlotStartStep == value)
				return false;
	
			m_FuelRodActiveSlotStartStep = value;
			return true;
		}
		
		long IBase.FuelRodActiveSlotStartStep
		{
			get { return m_FuelRodActiveSlotStartStep; }
		}

		internal bool SetFuelRodDoubleChargeLeftCount(byte value)
		{
			if (m_FuelRodDoubleChargeLeftCount == value)
				return false;
	
			m_FuelRodDoubleChargeLeftCount = value;
			return true;
		}
		
		byte IBase.FuelRodDoubleChargeLeftCount
		{
			get { return m_FuelRodDoubleChargeLeftCount; }
		}

		internal bool SetSuperWeaponLaunchedStep(long value)
		{
			if (m_SuperWeaponLaunchedStep == value)
				return false;
	
			m_SuperWeaponLaunchedStep = value;
			return true;
		}
		
		long IBase.SuperWeaponLaunchedStep
		{
			get { return m_SuperWeaponLaunchedStep; }
		}

		internal bool SetSuperWeaponLastIncomingLaunchedStep(long value)
		{
			if (m_SuperWeaponLastIncomingLaunchedStep == value)
				return false;
	
			m_SuperWeaponLastIncomingLaunchedStep = value;
			return true;
		}
		
		long IBase.SuperWeaponLastIncomingLaunchedStep
		{
			get { return m_SuperWeaponLastIncomingLaunchedStep; }
		}

		internal bool SetSupportStrength(short value)
		{
			if (m_SupportStrength == value)
				return false;
	
			m_SupportStrength = value;
			return true;
		}
		
		short IBase.SupportStrength
		{
			get { return m_SupportStrength; }
		}

		/// <summary>
		/// Uses the indexer, so an existing entry at the same index is replaced rather than
		/// throwing; no transaction or sync flag is involved.
		/// </summary>
		internal void InsertBuildings(int index, Building element)
		{
			m_Buildings[index] = element;
		}
		
		internal void RemoveBuildings(int index)
		{
			m_Buildings.Remove(index);
		}
		
		/// <summary>
		/// Makes the next Sync that does work pass the dictionary to the shadow even when no
		/// transactional edit touched it.
		/// </summary>
		internal void ForceBuildingsSync()
		{
			m_SyncBuildings = true;
		}

		/// <summary>
		/// Returns null for an unknown index instead of throwing.
		/// </summary>
		public Building GetBuildings(int index)
		{
			Building value;
			return m_Buildings.TryGetValue(index, out value) ? value : null;
		}

		/// <summary>
		/// Exposes the dictionary's live value collection, so it shows later edits, and enumerating
		/// it while entries are added or removed throws InvalidOperationException.
		/// </summary>
		IEnumerable<IBuilding> IBase.AllBuildings
		{
			get { return m_Buildings.Values; }
		}

		IEnumerable<int> IBase.AllBuildingsKeys
		{
			get { return m_Buildings.Keys; }
		}

		/// <summary>
		/// Requires a transaction, registers the object and flags the buildings before creating
		/// anything. The new element is a shadow building whose ClientObject is both stored here
		/// and returned. Dictionary.Add throws ArgumentException for an index already in use, and
		/// by then the counter and flag have already been set.
		/// </summary>
		IBuildingChangeable IBaseChangeable.AddBuildings(int index)
		{
			if (Transaction.Current == null)
				throw new Exception("No Transaction");

			if (Transaction.Current.AddObject(this))
				++m_SyncCounter;

			m_SyncBuildings = true;

			GameState.Shadow.Building element = new GameState.Shadow.Building();
			m_Buildings.Add(index, element.ClientObject);
			return element.ClientObject;
		}

		/// <summary>
		/// Follows the same transaction steps as AddBuildings; removing an index that is not
		/// present leaves the dictionary unchanged, but the object is still registered and flagged.
		/// </summary>
		void IBaseChangeable.RemoveBuildings(int index)
		{
			if (Transaction.Current == null)
				throw new Exception("No Transaction");

			if (Transaction.Current.AddObject(this))
				++m_SyncCounter;

			m_SyncBuildings = true;
			m_Buildings.Remove(index);
		}
		
		internal void InsertSupportUnits(int index, SupportUnit element)
		{
			m_SupportUnits[index] = element;
		}
		
		internal void RemoveSupportUnits(int index)
		{
			m_SupportUnits.Remove(index);
		}
		
		internal void ForceSupportUnitsSync()
		{
			m_SyncSupportUnits = true;
		}

		public SupportUnit GetSupportUnits(int index)
		{
			SupportUnit value;
			return m_SupportUnits.TryGetValue(index, out value) ? value : null;
		}

		IEnumerable<ISupportUnit> IBase.AllSupportUnits
		{
			get { return m_SupportUnits.Values; }
		}

		/// <summary>
		/// Cloning means later edits to the caller's array do not reach this object; null clears
		/// the data, and the method returns true even when the contents are equal.
		/// </summary>
		internal bool SetTerrainRawData(byte[] value)
		{
			m_TerrainRawData = value != null ? (byte[])value.Clone() : null;
			return true;
		}

		/// <summary>
		/// Returns the stored array itself, not a copy.
		/// </summary>
		public byte[] TerrainRawData
		{
			get { return m_TerrainRawData; }
		}

		/// <summary>
		/// True when no registration is waiting for its Sync; this is the counter value Sync needs
		/// to reach before it copies.
		/// </summary>
		internal bool CanSync
		{
			get { return m_SyncCounter == 0; }
		}
		
		/// <summary>
		/// Copying the delegate to a local before the null check means an unsubscribe between the
		/// check and the call cannot leave a null to invoke.
		/// </summary>
		internal void FireChange(ChangeReason reason)
		{
			Change handler = OnChange;
			if (handler != null)
				handler(reason);
		}
		
		void ISync.FireChange(ChangeReason reason)
		{
			FireChange(reason);
		}
		
		/// <summary>
		/// Pulls the shadow's values into this object and reports whether any of them differed.
		/// </summary>
		bool ISync.Sync()
		{
			// Decrements first, so any call that leaves the counter non-zero returns false with
			// nothing copied; called with the counter at 0, it drops to -1 and also returns false.
			if (--m_SyncCounter != 0)
				return false;

			bool changed = false;
			// Viewing the shadow as IBase lets each comparison below use the same member names as
			// this class's own getters.
			IBase shadow = m_ShadowObject;

			// Each line compares one field with the shadow, copies it on a difference and sets
			// changed; a field added to the class needs its own line here, or Sync will leave it
			// at its client value.
			if (m_Id != shadow.Id) { m_Id = shadow.Id; changed = true; }
			if (m_PlayerId != shadow.PlayerId) { m_PlayerId = shadow.PlayerId; changed = true; }
			if (m_PlayerHqLevel != shadow.PlayerHqLevel) { m_PlayerHqLevel = shadow.PlayerHqLevel; changed = true; }
			if (m_Position != shadow.Position) { m_Position = shadow.Position; changed = true; }
			if (m_Seed != shadow.Seed) { m_Seed = shadow.Seed; changed = true; }
			// Float comparison, so a NaN health on both sides counts as a change on every sync.
			if (m_Health != shadow.Health) { m_Health = shadow.Health; changed = true; }
			if (m_IncomingAttackId != shadow.IncomingAttackId) { m_IncomingAttackId = shadow.IncomingAttackId; changed = true; }
			if (m_IncomingAttackIsNPC != shadow.IncomingAttackIsNPC) { m_IncomingAttackIsNPC = shadow.IncomingAttackIsNPC; changed = true; }
			if (m_IncomingAttackPlayerName != shadow.IncomingAttackPlayerName) { m_IncomingAttackPlayerName = shadow.IncomingAttackPlayerName; changed = true; }
			if (m_OutgoingAttackId != shadow.OutgoingAttackId) { m_OutgoingAttackId = shadow.OutgoingAttackId; changed = true; }
			if (m_ProtectionEndStep != shadow.ProtectionEndStep) { m_ProtectionEndStep = shadow.ProtectionEndStep; changed = true; }
			if (m_LastCombatStep != shadow.LastCombatStep) { m_LastCombatStep = shadow.LastCombatStep; changed = true; }
			if (m_LastCombatAcknowledgedStep != shadow.LastCombatAcknowledgedStep) { m_LastCombatAcknowledgedStep = shadow.LastCombatAcknowledgedStep; changed = true; }
			if (m_ClaimTerritoryPriority != shadow.ClaimTerritoryPriority) { m_ClaimTerritoryPriority = shadow.ClaimTerritoryPriority; changed = true; }
			if (m_TerrainLevel != shadow.TerrainLevel) { m_TerrainLevel = shadow.TerrainLevel; changed = true; }
			if (m_MoveCoolDownEndStep != shadow.MoveCoolDownEndStep) { m_MoveCoolDownEndStep = shadow.MoveCoolDownEndStep; changed = true; }
			if (m_DefenseBoostBase != shadow.DefenseBoostBase) { m_DefenseBoostBase = shadow.DefenseBoostBase; changed = true; }
			if (m_DefenseBoostStep != shadow.DefenseBoostStep) { m_DefenseBoostStep = shadow.DefenseBoostStep; changed = true; }
			if (m_DefenseBoostMin != shadow.DefenseBoostMin) { m_DefenseBoostMin = shadow.DefenseBoostMin; changed = true; }
			if (m_DefenseBoostDelta != shadow.DefenseBoostDelta) { m_DefenseBoostDelta = shadow.DefenseBoostDelta; changed = true; }
			if (m_HasBeenAttackedRecently != shadow.HasBeenAttackedRecently) { m_HasBeenAttackedRecently = shadow.HasBeenAttackedRecently; changed = true; }
			if (m_IsDamaged != shadow.IsDamaged) { m_IsDamaged = shadow.IsDamaged; changed = true; }
			if (m_IsGhost != shadow.IsGhost) { m_IsGhost = shadow.IsGhost; changed = true; }
			if (m_IsProtected != shadow.IsProtected) { m_IsProtected = shadow.IsProtected; changed = true; }
			if (m_IsRespawned != shadow.IsRespawned) { m_IsRespawned = shadow.IsRespawned; changed = true; }
			if (m_IsSuspended != shadow.IsSuspended) { m_IsSuspended = shadow.IsSuspended; changed = true; }
			if (m_IsOnNewbieField != shadow.IsOnNewbieField) { m_IsOnNewbieField = shadow.IsOnNewbieField; changed = true; }
			if (m_IsRuinMarkerVisible != shadow.IsRuinMarkerVisible) { m_IsRuinMarkerVisible = shadow.IsRuinMarkerVisible; changed = true; }
			if (m_RuinCoord != shadow.RuinCoord) { m_RuinCoord = shadow.RuinCoord; changed = true; }
			if (m_FuelRodSlot0 != shadow.FuelRodSlot0) { m_FuelRodSlot0 = shadow.FuelRodSlot0; changed = true; }
			if (m_FuelRodSlot1 != shadow.FuelRodSlot1) { m_FuelRodSlot1 = shadow.FuelRodSlot1; changed = true; }
			if (m_FuelRodSlot2 != shadow.FuelRodSlot2) { m_FuelRodSlot2 = shadow.FuelRodSlot2; changed = true; }
			if (m_FuelRodSlot3 != shadow.FuelRodSlot3) { m_FuelRodSlot3 = shadow.FuelRodSlot3; changed = true; }
			if (m_FuelRodActiveSlot != shadow.FuelRodActiveSlot) { m_FuelRodActiveSlot = shadow.FuelRodActiveSlot; changed = true; }
			if (m_FuelRodUseDoubleCharge != shadow.FuelRodUseDoubleCharge) { m_FuelRodUseDoubleCharge = shadow.FuelRodUseDoubleCharge; changed = true; }
			if (m_FuelRodActiveSlotStartStep != shadow.FuelRodActiveSlotStartStep) { m_FuelRodActiveSlotStartStep = shadow.FuelRodActiveSlotStartStep; changed = true; }
			if (m_FuelRodDoubleChargeLeftCount != shadow.FuelRodDoubleChargeLeftCount) { m_FuelRodDoubleChargeLeftCount = shadow.FuelRodDoubleChargeLeftCount; changed = true; }
			if (m_SuperWeaponLaunchedStep != shadow.SuperWeaponLaunchedStep) { m_SuperWeaponLaunchedStep = shadow.SuperWeaponLaunchedStep; changed = true; }
			if (m_SuperWeaponLastIncomingLaunchedStep != shadow.SuperWeaponLastIncomingLaunchedStep) { m_SuperWeaponLastIncomingLaunchedStep = shadow.SuperWeaponLastIncomingLaunchedStep; changed = true; }
			if (m_SupportStrength != shadow.SupportStrength) { m_SupportStrength = shadow.SupportStrength; changed = true; }
			// The collections are reconciled only when flagged. The |= keeps an earlier true
			// result, and clearing the flag after the shadow call makes the next Sync skip them
			// unless something flags them again.
			if (m_SyncBuildings)
			{
				changed |= m_ShadowObject.SyncBuildings(m_Buildings);
				m_SyncBuildings = false;
			}
			if (m_SyncSupportUnits)
			{
				changed |= m_ShadowObject.SyncSupportUnits(m_SupportUnits);
				m_SyncSupportUnits = false;
			}
			return changed;
		}
		
		/// <summary>
		/// The transaction is checked when this view is fetched, and each mutating member checks
		/// again, since the returned reference can be kept and used later.
		/// </summary>
		public IBaseChangeable Changeable
		{
			get
			{
				if (Transaction.Current == null)
					throw new Exception("No Transaction");
				return this;
			}
		}
		
		/// <summary>
		/// Raised only through FireChange; Sync does not raise it, so whoever calls Sync decides
		/// when to fire it.
		/// </summary>
		public event Change OnChange;
	}
}
