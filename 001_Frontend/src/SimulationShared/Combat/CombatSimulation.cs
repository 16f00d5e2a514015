namespace SimulationShared.Combat
{
	using System;
	using System.Collections.Generic;
	using GameStaticData;
	using SimulationShared.Combat.DebugTrace;
	using SimulationShared.Combat.Math;

	/// <summary>
	/// Deterministic step simulation of one combat, built from a CombatSetup. Client and server run
	/// the same steps with the same user interactions, so both reach the same result; the tracer
	/// gets one state checksum per step to compare them.
	/// </summary>
	public class CombatSimulation
	{
		public enum ECombatResult : byte
		{
			None = 0,
			HQDestroyed = 1,
			AttackerRetreated = 2,
			AttackerDefeated = 3
		}

		/// <summary>
		/// Also the byte the server sends as SimulationState of a running combat.
		/// </summary>
		public enum ECombatSimulationState : byte
		{
			NotStarted = 0,
			Running = 1,
			Overtime = 2,
			RetreatCalled = 3,
			Ended = 4
		}

		#region Events

		public event Action<CombatSimulation, CombatUnitSlot> AttackSlotChanged;
		public event Action<long> CommandPointsChanged;
		public event Action<long> TacticalWeaponResourceChanged;
		public event Action<int> TacticalWeaponCostChanged;
		public event Action<byte> ItemPointsCommonChanged;
		public event Action<byte> ItemPointsEpicChanged;
		public event Action<short> ItemUsed;

		#endregion

		#region Fields

		private Tracer m_Tracer;
		private IntRandom m_Random;
		private List<CombatUserInteraction> m_FutureInteractions = new List<CombatUserInteraction>();
		private List<CombatUserInteraction> m_AllInteractions = new List<CombatUserInteraction>();
		private List<MDStoryModifier> m_StoryModifiers;
		private Queue<CombatUnitSlot> m_PendingSupporters = new Queue<CombatUnitSlot>();
		private CombatEntity m_Spawner;
		private long m_iNextSupporterStep;
		private int m_iHqStart;
		private int m_iVictoryUnitsStart;
		private int m_iVictoryUnitsLeft;
		private bool m_bAttackerHasPlayed;
		private bool m_bDoubleAttackChargeUsed;
		private long m_iCommandPoints;
		private long m_iTacticalWeaponResourceAmount;
		private byte m_iItemPointsCommon;
		private byte m_iItemPointsEpic;

		#endregion

		#region Properties

		public CombatSetup Setup { get; private set; }
		public CombatSceneManager SceneManager { get; private set; }
		public long CombatStep { get; private set; }
		public ECombatSimulationState State { get; private set; }
		public ECombatResult CombatResult { get; private set; }
		public bool HasEnded { get { return State == ECombatSimulationState.Ended; } }

		/// <summary>
		/// Attacker unit slots by slot id.
		/// </summary>
		public Dictionary<int, CombatUnitSlot> AttackerSlots { get; private set; }

		/// <summary>
		/// Headquarters of the defender still standing.
		/// </summary>
		public int HqCount { get; private set; }

		public long CommandPoints
		{
			get { return m_iCommandPoints; }
			private set
			{
				if (m_iCommandPoints != value)
				{
					m_iCommandPoints = value;
					if (CommandPointsChanged != null)
					{
						CommandPointsChanged(value);
					}
				}
			}
		}

		public long TacticalWeaponResourceAmount
		{
			get { return m_iTacticalWeaponResourceAmount; }
			private set
			{
				if (m_iTacticalWeaponResourceAmount != value)
				{
					m_iTacticalWeaponResourceAmount = value;
					if (TacticalWeaponResourceChanged != null)
					{
						TacticalWeaponResourceChanged(value);
					}
				}
			}
		}

		/// <summary>
		/// Tactical weapon resource the defender's units hold as destruction reward, the most the
		/// attacker can collect in this combat.
		/// </summary>
		public double TacticalWeaponResourceTotal { get; private set; }

		/// <summary>
		/// Play-outs so far per tactical weapon id; the next play-out costs the energy for this count.
		/// </summary>
		public Dictionary<int, int> TacticalWeaponPlayoutAmounts { get; private set; }

		/// <summary>
		/// Loot and destruction rewards the attacker collected, tactical weapon resource excluded.
		/// </summary>
		public Dictionary<EResourceType, long> AttackerResourceRewards { get; private set; }

		/// <summary>
		/// Uses so far per item id.
		/// </summary>
		public Dictionary<short, byte> ItemUseAmount { get; private set; }

		public byte ItemPointsCommon
		{
			get { return m_iItemPointsCommon; }
			private set
			{
				if (m_iItemPointsCommon != value)
				{
					m_iItemPointsCommon = value;
					if (ItemPointsCommonChanged != null)
					{
						ItemPointsCommonChanged(value);
					}
				}
			}
		}

		public byte ItemPointsEpic
		{
			get { return m_iItemPointsEpic; }
			private set
			{
				if (m_iItemPointsEpic != value)
				{
					m_iItemPointsEpic = value;
					if (ItemPointsEpicChanged != null)
					{
						ItemPointsEpicChanged(value);
					}
				}
			}
		}

		/// <summary>
		/// True while an item use waits in the queue for its step.
		/// </summary>
		public bool ItemUseEnqeued
		{
			get { return m_FutureInteractions.Exists(i => i.Type == EUserInteractionType.ItemUse); }
		}

		/// <summary>
		/// Interactions not executed yet, in step order.
		/// </summary>
		public List<CombatUserInteraction> FutureInteractions
		{
			get { return m_FutureInteractions; }
		}

		/// <summary>
		/// A copy of every interaction added since StartCombat, executed or not.
		/// </summary>
		public List<CombatUserInteraction> AllInteractions
		{
			get { return new List<CombatUserInteraction>(m_AllInteractions); }
		}

		#endregion

		#region Constructors

		public CombatSimulation(CombatSetup _setup, Tracer _tracer)
		{
			Setup = _setup;
			m_Tracer = _tracer;
			AttackerSlots = new Dictionary<int, CombatUnitSlot>();
			TacticalWeaponPlayoutAmounts = new Dictionary<int, int>();
			AttackerResourceRewards = new Dictionary<EResourceType, long>();
			ItemUseAmount = new Dictionary<short, byte>();
			// The scene manager lives as long as the simulation, so listeners that subscribe
			// before StartCombat also see the initial setup and any restart.
			SceneManager = new CombatSceneManager(_setup, _tracer);
			SceneManager.UnitAdded += OnUnitAdded;
			SceneManager.UnitRemoved += OnUnitRemoved;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// (Re)builds the combat from the setup at step 0: defenders placed, counters reset, every
		/// interaction dropped.
		/// </summary>
		public void StartCombat()
		{
			State = ECombatSimulationState.NotStarted;
			SceneManager.Clear();
			CombatStep = 0;
			CombatResult = ECombatResult.None;
			m_FutureInteractions.Clear();
			m_AllInteractions.Clear();
			// The seed comes from the combat id, so server and client draw the same numbers; an
			// odd seed keeps the xorshift state from being zero.
			m_Random = new IntRandom(((UInt64)Setup.CombatIdDb << 1) | 1UL);
			m_bAttackerHasPlayed = false;
			m_bDoubleAttackChargeUsed = false;

			AttackerSlots.Clear();
			foreach (CombatUnitSlot slot in Setup.AttackerSlots)
			{
				AttackerSlots[slot.SlotId] = slot;
			}
			TacticalWeaponPlayoutAmounts.Clear();
			AttackerResourceRewards.Clear();
			ItemUseAmount.Clear();
			CommandPoints = Setup.CommandPoints;
			TacticalWeaponResourceAmount = 0;
			ItemPointsCommon = (byte)MDMain.Instance.Combat.ItemPointsCommon;
			ItemPointsEpic = (byte)MDMain.Instance.Combat.ItemPointsEpic;

			m_StoryModifiers = null;
			if (Setup.ActiveStoryId > 0)
			{
				MDStoryEvent storyEvent = MDMain.Instance.StoryEvents.GetById(Setup.ActiveStoryId);
				if (storyEvent != null)
				{
					m_StoryModifiers = storyEvent.Modifiers;
				}
			}

			HqCount = 0;
			m_iVictoryUnitsLeft = 0;
			m_Spawner = null;
			double fTacticalWeaponResource = 0;
			foreach (CombatDefender defender in Setup.DefenderEntities)
			{
				MDUnit mdUnit = MDMain.Instance.Units.GetByKey((EUnitType)defender.MDUnitId);
				CombatEntity entity = SceneManager.AddEntity(new CombatEntity(this, defender, GetUnitModifier(mdUnit.Id)), CombatSceneManager.EUnitChangeReason.InitialSetup);
				if (entity.State == CombatEntity.EUnitState.Destroyed)
				{
					continue;
				}
				if (mdUnit.IsHeadquarters)
				{
					HqCount++;
				}
				if (mdUnit.CountsForDestructionVictory)
				{
					m_iVictoryUnitsLeft++;
				}
				if (mdUnit.IsDefenseSpawner && m_Spawner == null)
				{
					m_Spawner = entity;
				}
				if (mdUnit.DestructionReward != null && mdUnit.DestructionReward.Id == EResourceType.TWResource)
				{
					fTacticalWeaponResource += mdUnit.DestructionReward.Amount;
				}
			}
			m_iHqStart = HqCount;
			m_iVictoryUnitsStart = m_iVictoryUnitsLeft;
			// Without tactical weapons in the setup no tactical weapon resource is rewarded.
			TacticalWeaponResourceTotal = (Setup.TacticalWeapons.Count > 0) ? fTacticalWeaponResource : 0;

			m_PendingSupporters.Clear();
			foreach (CombatUnitSlot supporter in Setup.Supporters)
			{
				m_PendingSupporters.Enqueue(supporter);
			}
			m_iNextSupporterStep = 0;

			State = ECombatSimulationState.Running;
		}

		/// <summary>
		/// Runs up to _iSteps steps; stops early when the combat ends.
		/// </summary>
		public void Step(int _iSteps)
		{
			for (int i = 0; i < _iSteps && !HasEnded; ++i)
			{
				DoStep();
			}
		}

		/// <summary>
		/// Runs steps until CombatStep reaches _iStep or the combat ends.
		/// </summary>
		public void StepTo(long _iStep)
		{
			while (CombatStep < _iStep && !HasEnded)
			{
				DoStep();
			}
		}

		/// <summary>
		/// Ends the combat at once with AttackerRetreated; an ended combat keeps its result.
		/// </summary>
		public void Retreat()
		{
			if (HasEnded)
			{
				return;
			}
			State = ECombatSimulationState.RetreatCalled;
			End(ECombatResult.AttackerRetreated);
		}

		/// <summary>
		/// Queues an interaction of the local attacker for the current step. Returns false, and
		/// queues nothing, when the combat is not running or the interaction is not affordable or
		/// not valid.
		/// </summary>
		public bool AddUserInteraction(CombatUserInteraction _interaction)
		{
			if (State != ECombatSimulationState.Running && State != ECombatSimulationState.Overtime)
			{
				return false;
			}
			_interaction.Step = CombatStep;
			CombatTacticalWeaponPlayout twPlayout = _interaction as CombatTacticalWeaponPlayout;
			if (twPlayout != null)
			{
				CombatTacticalWeaponSlot twSlot = Setup.TacticalWeapons.Find(s => s.WeaponId == twPlayout.WeaponId);
				if (twSlot == null)
				{
					return false;
				}
				twPlayout.WeaponLevel = twSlot.WeaponLevel;
			}
			if (!CanExecute(_interaction, m_FutureInteractions))
			{
				return false;
			}
			_interaction.IsValidated = true;
			Enqueue(_interaction);
			return true;
		}

		/// <summary>
		/// Adds interactions recorded elsewhere (server updates, reports). Known ones are skipped;
		/// each is checked again when its step is executed.
		/// </summary>
		public void AddFutureUserInteractions(CombatUserInteraction[] _interactions)
		{
			if (_interactions == null)
			{
				return;
			}
			foreach (CombatUserInteraction interaction in _interactions)
			{
				if (interaction != null && !m_AllInteractions.Exists(i => i.Equals(interaction)))
				{
					Enqueue(interaction);
				}
			}
		}

		/// <summary>
		/// Energy the next play-out of the tactical weapon costs; int.MaxValue for an unknown weapon.
		/// </summary>
		public int GetTacticalWeaponPlayoutCost(int _iTacticalWeaponId)
		{
			MDTacticalWeapon mdWeapon = MDMain.Instance.TacticalWeapons.GetByKey((ETacticalWeapon)_iTacticalWeaponId);
			if (mdWeapon == null)
			{
				return int.MaxValue;
			}
			int iPlayouts;
			TacticalWeaponPlayoutAmounts.TryGetValue(_iTacticalWeaponId, out iPlayouts);
			return mdWeapon.GetActivationEnergyCost(iPlayouts);
		}

		/// <summary>
		/// CombatSimulation keeps no static state, so a version change has nothing to reset.
		/// </summary>
		public static void VersionChangeReset()
		{
		}

		#endregion

		#region Simulation

		private void DoStep()
		{
			// Interactions of this step come first, in the order they were queued.
			while (m_FutureInteractions.Count > 0 && m_FutureInteractions[0].Step <= CombatStep)
			{
				CombatUserInteraction interaction = m_FutureInteractions[0];
				m_FutureInteractions.RemoveAt(0);
				if (CanExecute(interaction, null))
				{
					Execute(interaction);
				}
			}

			SpawnSupporters();

			List<CombatEntity> entities = GetSortedEntities();
			foreach (CombatEntity entity in entities)
			{
				entity.DoStep();
			}
			foreach (CombatEntity entity in entities)
			{
				if (entity.State == CombatEntity.EUnitState.Active)
				{
					entity.DoSteamrolling();
				}
			}
			foreach (CombatProjectile projectile in SceneManager.Projectiles.ToArray())
			{
				projectile.DoStep(this);
				if (CombatStep >= projectile.EndStep)
				{
					SceneManager.RemoveProjectile(projectile);
				}
			}
			foreach (CombatEffect effect in SceneManager.Effects.ToArray())
			{
				effect.DoStep(this);
			}

			// Aiming is projected once every unit has moved; the changes are reported together.
			foreach (CombatEntity entity in GetSortedEntities())
			{
				if (entity.State == CombatEntity.EUnitState.Active && entity.MDUnit.Weapon != null && entity.MDUnit.Side != ECombatSide.Neutral)
				{
					entity.TurnToTargetProjected();
				}
			}
			List<CombatEntity> turned = new List<CombatEntity>(SceneManager.AimingAngleChangedEntities);
			SceneManager.AimingAngleChangedEntities.Clear();
			turned.Sort((a, b) => a.SceneId.CompareTo(b.SceneId));
			foreach (CombatEntity entity in turned)
			{
				entity.OnAimingAngleChanged();
			}

			if (m_Tracer != null)
			{
				m_Tracer.TraceStep(CombatStep, GetChecksum());
			}

			CombatStep++;

			if (State == ECombatSimulationState.Running && CombatStep >= (long)MDMain.Instance.Combat.StandardDurationSeconds * MDMain.Instance.Combat.StepsPerSecond)
			{
				State = ECombatSimulationState.Overtime;
			}
			if (IsDefenderDefeated())
			{
				End(ECombatResult.HQDestroyed);
			}
			else if (Setup.CombatMaxDurationSteps > 0 && CombatStep >= Setup.CombatMaxDurationSteps)
			{
				End(ECombatResult.AttackerDefeated);
			}
			else if (IsAttackerDefeated())
			{
				End(ECombatResult.AttackerDefeated);
			}
		}

		private void End(ECombatResult _eResult)
		{
			CombatResult = _eResult;
			State = ECombatSimulationState.Ended;
		}

		private List<CombatEntity> GetSortedEntities()
		{
			List<CombatEntity> entities = new List<CombatEntity>(SceneManager.AllEntities.Values);
			entities.Sort((a, b) => a.SceneId.CompareTo(b.SceneId));
			return entities;
		}

		/// <summary>
		/// The defender is beaten when all headquarters fell or, for a base without one, when every
		/// unit counting for the destruction victory fell.
		/// </summary>
		private bool IsDefenderDefeated()
		{
			if (m_iHqStart > 0)
			{
				return HqCount <= 0;
			}
			return m_iVictoryUnitsStart > 0 && m_iVictoryUnitsLeft <= 0;
		}

		/// <summary>
		/// The attacker is beaten once he played, has no unit left on the field or queued, and
		/// cannot pay any further unit.
		/// </summary>
		private bool IsAttackerDefeated()
		{
			if (!m_bAttackerHasPlayed || SceneManager.MovingAttacker.Count > 0 || m_FutureInteractions.Count > 0)
			{
				return false;
			}
			if (Setup.CheatFlags.HasFlag(ECheatFlag.UnitPlayoutNoCosts))
			{
				return false;
			}
			foreach (CombatUnitSlot slot in AttackerSlots.Values)
			{
				if (slot.MDUnit != null && slot.MDUnit.CommandPointCost <= CommandPoints)
				{
					return false;
				}
			}
			return true;
		}

		private void SpawnSupporters()
		{
			if (m_PendingSupporters.Count == 0 || !m_bAttackerHasPlayed || m_Spawner == null || m_Spawner.State != CombatEntity.EUnitState.Active || CombatStep < m_iNextSupporterStep)
			{
				return;
			}
			CombatUnitSlot supporter = m_PendingSupporters.Dequeue();
			MDUnit mdUnit = MDMain.Instance.Units.GetByKey((EUnitType)supporter.MDUnitId);
			if (mdUnit != null)
			{
				SceneManager.AddEntity(new CombatEntity(this, supporter, m_Spawner.Position.X, m_Spawner.Position.Y, CombatEntity.EUnitState.Spawning, GetUnitModifier(mdUnit.Id)), CombatSceneManager.EUnitChangeReason.PlayedOut);
			}
			m_iNextSupporterStep = CombatStep + MDMain.Instance.Combat.MinSpawnDelay;
		}

		/// <summary>
		/// FNV-1a over the counters and every entity's id, hitpoints, position and state.
		/// </summary>
		private ulong GetChecksum()
		{
			ulong iHash = 14695981039346656037UL;
			iHash = Hash(iHash, CombatStep);
			iHash = Hash(iHash, CommandPoints);
			iHash = Hash(iHash, TacticalWeaponResourceAmount);
			foreach (CombatEntity entity in GetSortedEntities())
			{
				iHash = Hash(iHash, entity.SceneId);
				iHash = Hash(iHash, entity.HitpointsCurrent);
				iHash = Hash(iHash, entity.Position.X);
				iHash = Hash(iHash, entity.Position.Y);
				iHash = Hash(iHash, (long)entity.State);
			}
			return iHash;
		}

		private static ulong Hash(ulong _iHash, long _iValue)
		{
			for (int i = 0; i < 8; ++i)
			{
				_iHash = (_iHash ^ (ulong)((_iValue >> (i * 8)) & 0xFF)) * 1099511628211UL;
			}
			return _iHash;
		}

		#endregion

		#region Interactions

		private void Enqueue(CombatUserInteraction _interaction)
		{
			m_AllInteractions.Add(_interaction);
			// Stable insert after every interaction of the same or an earlier step.
			int iIndex = m_FutureInteractions.FindLastIndex(i => i.Step <= _interaction.Step) + 1;
			m_FutureInteractions.Insert(iIndex, _interaction);
		}

		/// <summary>
		/// Checks an interaction against the current counters less what _pending interactions will
		/// already spend. Positions are tested one unit right, as CombatSceneManager.CanPlaceUnit
		/// does, so the left lane (x on the area border) counts as inside.
		/// </summary>
		private bool CanExecute(CombatUserInteraction _interaction, List<CombatUserInteraction> _pending)
		{
			long iCommandPoints = CommandPoints;
			long iTacticalWeaponResource = TacticalWeaponResourceAmount;
			int iItemPointsCommon = ItemPointsCommon;
			int iItemPointsEpic = ItemPointsEpic;
			Dictionary<int, int> twPlayouts = new Dictionary<int, int>(TacticalWeaponPlayoutAmounts);
			Dictionary<short, int> itemUses = new Dictionary<short, int>();
			foreach (var pair in ItemUseAmount)
			{
				itemUses[pair.Key] = pair.Value;
			}
			bool bDoubleAttackChargeUsed = m_bDoubleAttackChargeUsed;
			if (_pending != null)
			{
				foreach (CombatUserInteraction pending in _pending)
				{
					Spend(pending, ref iCommandPoints, ref iTacticalWeaponResource, ref iItemPointsCommon, ref iItemPointsEpic, twPlayouts, itemUses, ref bDoubleAttackChargeUsed);
				}
			}
			if (!Spend(_interaction, ref iCommandPoints, ref iTacticalWeaponResource, ref iItemPointsCommon, ref iItemPointsEpic, twPlayouts, itemUses, ref bDoubleAttackChargeUsed))
			{
				return false;
			}
			return !_interaction.NeedsCoordinateValidation() || Setup.GetBaseArea().Intersects(_interaction.PositionX + 1, _interaction.PositionY);
		}

		/// <summary>
		/// Takes the cost of one interaction from the given counters; false when it cannot be paid
		/// or does not apply to this combat.
		/// </summary>
		private bool Spend(CombatUserInteraction _interaction, ref long _iCommandPoints, ref long _iTacticalWeaponResource, ref int _iItemPointsCommon, ref int _iItemPointsEpic, Dictionary<int, int> _twPlayouts, Dictionary<short, int> _itemUses, ref bool _bDoubleAttackChargeUsed)
		{
			switch (_interaction.Type)
			{
				case EUserInteractionType.UnitPlayout:
				{
					CombatUnitSlot slot;
					if (!AttackerSlots.TryGetValue(((CombatUnitPlayout)_interaction).SlotId, out slot) || slot.MDUnit == null)
					{
						return false;
					}
					if (!Setup.CheatFlags.HasFlag(ECheatFlag.UnitPlayoutNoCosts))
					{
						if (_iCommandPoints < slot.MDUnit.CommandPointCost)
						{
							return false;
						}
						_iCommandPoints -= slot.MDUnit.CommandPointCost;
					}
					return true;
				}
				case EUserInteractionType.TacticalWeaponPlayout:
				{
					CombatTacticalWeaponPlayout twPlayout = (CombatTacticalWeaponPlayout)_interaction;
					MDTacticalWeapon mdWeapon = MDMain.Instance.TacticalWeapons.GetByKey((ETacticalWeapon)twPlayout.WeaponId);
					if (mdWeapon == null || mdWeapon.ItemUseOnly || !Setup.TacticalWeapons.Exists(s => s.WeaponId == twPlayout.WeaponId))
					{
						return false;
					}
					int iPlayouts;
					_twPlayouts.TryGetValue(twPlayout.WeaponId, out iPlayouts);
					if (!Setup.CheatFlags.HasFlag(ECheatFlag.TacticalWeaponsNoCosts))
					{
						int iCost = mdWeapon.GetActivationEnergyCost(iPlayouts);
						if (_iTacticalWeaponResource < iCost)
						{
							return false;
						}
						_iTacticalWeaponResource -= iCost;
					}
					_twPlayouts[twPlayout.WeaponId] = iPlayouts + 1;
					return true;
				}
				case EUserInteractionType.ItemUse:
				{
					short iItemId = ((CombatItemUse)_interaction).IdMDItem;
					short iItemsOwned;
					MDItem mdItem = MDMain.Instance.Items.GetById(iItemId);
					if (mdItem == null || !mdItem.IsCategoryCombat || Setup.Items == null || !Setup.Items.TryGetValue(iItemId, out iItemsOwned))
					{
						return false;
					}
					int iUses;
					_itemUses.TryGetValue(iItemId, out iUses);
					if (iUses >= iItemsOwned)
					{
						return false;
					}
					if (mdItem.Rarity == EItemRarity.Rare || mdItem.Rarity == EItemRarity.Epic)
					{
						if (_iItemPointsEpic < mdItem.Cost)
						{
							return false;
						}
						_iItemPointsEpic -= mdItem.Cost;
					}
					else
					{
						if (_iItemPointsCommon < mdItem.Cost)
						{
							return false;
						}
						_iItemPointsCommon -= mdItem.Cost;
					}
					_itemUses[iItemId] = iUses + 1;
					return true;
				}
				case EUserInteractionType.DoubleAttackChargeUse:
				{
					if (!Setup.HasDoubleAttackCharge || _bDoubleAttackChargeUsed)
					{
						return false;
					}
					_bDoubleAttackChargeUsed = true;
					return true;
				}
			}
			return false;
		}

		private void Execute(CombatUserInteraction _interaction)
		{
			switch (_interaction.Type)
			{
				case EUserInteractionType.UnitPlayout:
				{
					CombatUnitSlot slot = AttackerSlots[((CombatUnitPlayout)_interaction).SlotId];
					if (!Setup.CheatFlags.HasFlag(ECheatFlag.UnitPlayoutNoCosts))
					{
						CommandPoints -= slot.MDUnit.CommandPointCost;
					}
					m_bAttackerHasPlayed = true;
					SceneManager.AddEntity(new CombatEntity(this, slot, _interaction.PositionX, _interaction.PositionY, CombatEntity.EUnitState.Spawning, GetUnitModifier(slot.MDUnit.Id)), CombatSceneManager.EUnitChangeReason.PlayedOut);
					if (AttackSlotChanged != null)
					{
						AttackSlotChanged(this, slot);
					}
					break;
				}
				case EUserInteractionType.TacticalWeaponPlayout:
				{
					CombatTacticalWeaponPlayout twPlayout = (CombatTacticalWeaponPlayout)_interaction;
					if (!Setup.CheatFlags.HasFlag(ECheatFlag.TacticalWeaponsNoCosts))
					{
						TacticalWeaponResourceAmount -= GetTacticalWeaponPlayoutCost(twPlayout.WeaponId);
					}
					int iPlayouts;
					TacticalWeaponPlayoutAmounts.TryGetValue(twPlayout.WeaponId, out iPlayouts);
					TacticalWeaponPlayoutAmounts[twPlayout.WeaponId] = iPlayouts + 1;
					ETacticalWeapon eWeapon = (ETacticalWeapon)twPlayout.WeaponId;
					SceneManager.AddEffect(new TacticalWeaponEffect(new FixedPointVector2(twPlayout.PositionX, twPlayout.PositionY), eWeapon, (short)twPlayout.WeaponLevel, CombatStep, GetTacticalWeaponModifier(eWeapon), m_Random));
					if (TacticalWeaponCostChanged != null)
					{
						TacticalWeaponCostChanged(twPlayout.WeaponId);
					}
					break;
				}
				case EUserInteractionType.ItemUse:
				{
					ExecuteItemUse((CombatItemUse)_interaction);
					break;
				}
				case EUserInteractionType.DoubleAttackChargeUse:
				{
					m_bDoubleAttackChargeUsed = true;
					break;
				}
			}
		}

		private void ExecuteItemUse(CombatItemUse _itemUse)
		{
			MDItem mdItem = MDMain.Instance.Items.GetById(_itemUse.IdMDItem);
			if (mdItem.Rarity == EItemRarity.Rare || mdItem.Rarity == EItemRarity.Epic)
			{
				ItemPointsEpic -= (byte)mdItem.Cost;
			}
			else
			{
				ItemPointsCommon -= (byte)mdItem.Cost;
			}
			byte iUses;
			ItemUseAmount.TryGetValue(_itemUse.IdMDItem, out iUses);
			ItemUseAmount[_itemUse.IdMDItem] = (byte)(iUses + 1);

			// Items act at the attacker's HQ level, within the item's level range.
			short iLevel = (short)System.Math.Min(mdItem.LevelMax, System.Math.Max(mdItem.LevelMin, (int)Setup.OffenseHQLevel));
			FixedPointVector2 position = new FixedPointVector2(_itemUse.PositionX, _itemUse.PositionY);
			foreach (MDItemEffectBase itemEffect in mdItem.Effects)
			{
				switch (itemEffect.ItemEffect)
				{
					case EItemEffect.CombatTacticalWeaponPlayout:
					{
						ETacticalWeapon eWeapon = ((MDItemEffectCombatTacticalWeaponPlayout)itemEffect).TacticalWeapon;
						SceneManager.AddEffect(new CombatEffectItem(position, eWeapon, iLevel, CombatStep, GetTacticalWeaponModifier(eWeapon), m_Random));
						break;
					}
					case EItemEffect.CombatUnitPlacement:
					{
						MDUnit mdUnit = MDMain.Instance.Units.GetByKey(((MDItemEffectCombatUnitPlacement)itemEffect).UnitType);
						if (mdUnit != null)
						{
							m_bAttackerHasPlayed = true;
							SceneManager.AddEntity(new CombatEntity(this, mdUnit, position, CombatEntity.EUnitState.Spawning, GetUnitModifier(mdUnit.Id)), CombatSceneManager.EUnitChangeReason.PlayedOut);
						}
						break;
					}
					case EItemEffect.GrantCommandPoints:
					{
						CommandPoints += ((MDItemEffectGrantCommandPoints)itemEffect).Amount;
						break;
					}
					case EItemEffect.GrantTacticalWeaponPoints:
					{
						TacticalWeaponResourceAmount += ((MDItemEffectGrantTacticalWeaponPoints)itemEffect).Amount;
						break;
					}
				}
			}
			if (ItemUsed != null)
			{
				ItemUsed(_itemUse.IdMDItem);
			}
		}

		#endregion

		#region Scene Events

		private void OnUnitAdded(CombatEntity _entity, CombatSceneManager.EUnitChangeReason _reason)
		{
			if (_entity.State != CombatEntity.EUnitState.Destroyed && _entity.MDUnit.Side != ECombatSide.Offense)
			{
				_entity.LootDispended += OnLootDispended;
				_entity.DestructionRewardDispended += OnLootDispended;
			}
		}

		private void OnUnitRemoved(CombatEntity _entity, CombatSceneManager.EUnitChangeReason _reason)
		{
			if (_reason == CombatSceneManager.EUnitChangeReason.Destroyed)
			{
				if (_entity.MDUnit.Side == ECombatSide.Offense)
				{
					return;
				}
				if (_entity.MDUnit.IsHeadquarters)
				{
					HqCount--;
				}
				if (_entity.MDUnit.CountsForDestructionVictory)
				{
					m_iVictoryUnitsLeft--;
				}
			}
			else if (_reason == CombatSceneManager.EUnitChangeReason.Evacuated && !Setup.CheatFlags.HasFlag(ECheatFlag.UnitPlayoutNoCosts))
			{
				// An evacuated unit gives its command points back.
				CommandPoints += _entity.MDUnit.CommandPointCost;
			}
		}

		/// <summary>
		/// Tactical weapon resource goes to the play-out counter, everything else to the rewards.
		/// </summary>
		private void OnLootDispended(CombatEntity _entity, EResourceType _eType, long _iAmount)
		{
			if (_eType == EResourceType.TWResource)
			{
				TacticalWeaponResourceAmount += _iAmount;
				return;
			}
			long iCollected;
			AttackerResourceRewards.TryGetValue(_eType, out iCollected);
			AttackerResourceRewards[_eType] = iCollected + _iAmount;
		}

		private MDStoryUnitModifier GetUnitModifier(EUnitType _eUnit)
		{
			if (m_StoryModifiers == null)
			{
				return null;
			}
			foreach (MDStoryModifier modifier in m_StoryModifiers)
			{
				MDStoryUnitModifier unitModifier = modifier as MDStoryUnitModifier;
				if (unitModifier != null && unitModifier.UnitType == _eUnit)
				{
					return unitModifier;
				}
			}
			return null;
		}

		private MDStoryTacticalWeaponModifier GetTacticalWeaponModifier(ETacticalWeapon _eWeapon)
		{
			if (m_StoryModifiers == null)
			{
				return null;
			}
			foreach (MDStoryModifier modifier in m_StoryModifiers)
			{
				MDStoryTacticalWeaponModifier weaponModifier = modifier as MDStoryTacticalWeaponModifier;
				if (weaponModifier != null && weaponModifier.TacticalWeapon == _eWeapon)
				{
					return weaponModifier;
				}
			}
			return null;
		}

		#endregion
	}
}
