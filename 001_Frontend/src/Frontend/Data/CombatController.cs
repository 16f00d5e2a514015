/*
 * Runs a client-side combat simulation in one of three modes and keeps the game-state server
 * informed: as attacker, as spectator, or as a local replay of a stored report. Each Start method
 * sends an asynchronous command through DataManager.GameStateCommand (the first lambda sends the
 * request, the second reads the reply). On success it builds a new CombatSimulation, moves State
 * to Pending, starts the simulation and calls Initialise. OnNextFrame must be called every frame:
 * it steps the simulation, raises NextFrame for rendering, and sends interaction batches or end
 * and stop commands depending on State. Spectators are fed by server progress pushes that raise
 * LiveCombatStep and add future interactions, while attackers queue their own interactions in
 * QueuedInteractions until the next update, finish or retreat command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Frontend.Achievements;
using GameStaticData;
using SimulationShared;
using SimulationShared.Combat;
using SimulationShared.Combat.DebugTrace;
using GameStateServer;
using Frontend.DataExtensions;

namespace Frontend.Data
{
    /// <summary>
    /// Holds at most one Simulation at a time; each start path replaces it. Initialise must run
    /// after the new Simulation is assigned, because it reads the combat id from that simulation's
    /// setup.
    /// </summary>
    public class CombatController
    {
        /// <summary>
        /// The switch in OnNextFrame steps the simulation at normal pace only for Attacker,
        /// Observer and Replay; for Idle and Ending, OnNextFrame returns at once.
        /// </summary>
        public enum EControllerState : byte
        {
            Idle,
            /// Game controller is set, but no combat started yet
            Pending,

            /// <summary>
            /// The local player drives the combat: the simulation steps on local time and its
            /// interactions are reported to the server.
            /// </summary>
            Attacker,
            /// <summary>
            /// Watching a combat fed by server progress updates; normal stepping stops once the
            /// simulation reaches LiveCombatStep.
            /// </summary>
            Observer,
            /// <summary>
            /// Set while a gap in update sequence ids forces a new spectate request;
            /// StartSpectatingCombat treats this state as not busy.
            /// </summary>
            Observer_Reconnecting,

            /// <summary>
            /// Waiting for a finish, retreat or stop-spectating reply; OnNextFrame returns
            /// immediately, so nothing steps or is sent meanwhile.
            /// </summary>
            Ending,
            /// <summary>
            /// Plays a stored CombatReport locally with no server traffic.
            /// </summary>
            Replay
        }

        /// <summary>
        /// Handlers receive the previous and new state; the State setter raises this only when the
        /// value actually changes.
        /// </summary>
        public delegate void StateChangeHandler(EControllerState _oldState, EControllerState _newState);
        public event StateChangeHandler ControllerStateChanged;

        /// <summary>
        /// The first argument is elapsed time as a fraction of one simulation step (see
        /// RaiseNextFrame); the second is true only for steps run during the GoToLiveMode catch-up.
        /// </summary>
        public event Changed<float, bool> NextFrame;
        /// <summary>
        /// Raised with true when an observer has caught up and no step has happened for over a
        /// second, and with false when stepping resumes.
        /// </summary>
        public event Changed<bool> ConnectionTimeoutChanged;
        /// <summary>
        /// Raised with the server's code when an update, finish or retreat command fails.
        /// </summary>
        public event Changed<ESimulationErrorCode> CombatError;

        /// <summary>
        /// Null until the first combat starts; each start or replay assigns a new instance.
        /// </summary>
        public CombatSimulation Simulation { get; private set; }
        /// <summary>
        /// Recreated by Initialise for the current Simulation; it answers the lane placement
        /// queries in CanPlaceUnit.
        /// </summary>
        private CombatUtil CombatUtil { get; set; }

        /// <summary>
        /// Copied from the simulation setup in Initialise; it is the key for every server command
        /// and for filtering progress pushes.
        /// </summary>
        public long CombatIdDb { get; private set; }


        public EControllerState State
        {
            get
            {
                return m_eState;
            }
            private set
            {
                // An unchanged assignment returns early, so listeners never see a transition from
                // a state to the same state.
                if (m_eState == value)
                {
                    return;
                }
                EControllerState oldState = m_eState;
                m_eState = value;

                if (ControllerStateChanged != null)
                {
                    ControllerStateChanged(oldState, m_eState);
                }
            }
        }

        /// <summary>
        /// Filled from a successful finish or retreat reply.
        /// </summary>
        public bool HasBeenAttackedBefore { get; private set; }
        /// <summary>
        /// The newest step the server has reported for a spectated combat; normal observer stepping
        /// and the catch-up loop both stop at it.
        /// </summary>
        public long LiveCombatStep { get; private set; }
        /// <summary>
        /// Upper bound up to which OnNextFrame may advance LiveCombatStep by itself when the
        /// attacker is not a player (AttackerPlayerId &lt;= 0).
        /// </summary>
        private long CounterAttackMaxLiveStep { get; set; }
        /// <summary>
        /// Server-side simulation state of a spectated combat; once the observer has caught up,
        /// Ended or RetreatCalled here makes the local simulation retreat too.
        /// </summary>
        public CombatSimulation.ECombatSimulationState LiveCombatState { get; private set; }
        /// <summary>
        /// Empty after Initialise unless the caller keeps it; set from finish or retreat replies
        /// and from progress pushes that carry a report id.
        /// </summary>
        public System.Guid CombatReportGuid { get; private set; }
        public byte[] CombatReportData { get; private set; }
        public CombatReport CombatReport { get; private set; }
        /// <summary>
        /// Filled, like the fields below it, from a successful finish or retreat reply.
        /// </summary>
        public byte AfterCombatDefenderBaseHealthPercent { get; private set; }

        /// Current simulation step of the combat
        public long CurrentCombatStep
        {
            get
            {
                if (Simulation == null)
                {
                    return 0;
                }
                return Simulation.CombatStep;
            }
        }

        public string AttackerPlayerName { get; private set; }
        /// Is positive for player attackers and 0 for npc attackers
        public long AttackerPlayerId { get; private set; }

        public string DefenderPlayerName { get; private set; }
        /// Is positive for player defenders and 0 for npc defenders
        public long DefenderPlayerId { get; private set; }

        public string DefenderOwnerPlayerName { get; private set; }
        /// Is positive for player defenders and 0 for npc defenders
        public long DefenderOwnerPlayerId { get; private set; }


        /// Indicates how much time passed since the current gameplay state was updated
        public float TimeSinceLastStep { get; private set; }

        /// if zero no reward was recieved
        public int AfterCombatLootedProgressResource { get; private set; }

        /// After combat: the health of the defense academy in percent of the completed base
        public byte AfterCombatDefenseAcademyHealthPercent { get; private set; }

        /// <summary>
        /// Copied from the same finish or retreat reply as the other AfterCombat values.
        /// </summary>
        public byte AfterCombatInstantRepairPercent { get; private set; }
        /// <summary>
        /// Write-only: it only stores into m_AfterCombatProgressLootReason.
        /// </summary>
        private EProgressLootReason AfterCombatProgressLootReason { set { m_AfterCombatProgressLootReason = value; } }

        private EControllerState m_eState;
        /// <summary>
        /// Seconds into the current step, passed to RaiseNextFrame so listeners get an
        /// interpolation fraction; it grows by deltaTime between steps and is re-derived after each
        /// step.
        /// </summary>
        private float m_LastUpdateTime;

        /// used to keep track of what has been send to server, in case the player retreats before the combat has ended normally
        private long m_LastUpdateCombatStep;
        /// <summary>
        /// Remembers whether ConnectionTimeoutChanged was last raised with true, so each transition
        /// is raised only once.
        /// </summary>
        private bool m_bConnectionTimeoutDetected;
        private EProgressLootReason m_AfterCombatProgressLootReason;

        private Dictionary<ulong, CombatEntity> m_dCollisionTestDummies = new Dictionary<ulong, CombatEntity>();

        /// Set the time jump back towards live combat time
        public bool GoToLiveMode { get; set; }

        /// <summary>
        /// Seconds since interactions were last sent; an attacker sends an update once it reaches
        /// 1. It is reset inside the request lambdas, not when the reply arrives.
        /// </summary>
        private float TimeSinceLastUpdate { get; set; }

        /// key: step the queued interaction should take place
        private SortedDictionary<long, Queue<CombatUserInteraction>> QueuedInteractions { get; set; }
        /// <summary>
        /// Created only on the attacker path; its trace is read when finishing or retreating, both
        /// of which run only as attacker.
        /// </summary>
        private Tracer Tracer { get; set; }
        /// <summary>
        /// Sequence id of the last applied progress update; a jump of more than one triggers a
        /// reconnect.
        /// </summary>
        private long LastUpdateSequenceId { get; set; }

        /// Initializes the controller
        private void Initialise(EControllerState _state, bool _bResetReportGuid = true)
        {
            // Assigning the state raises ControllerStateChanged, here usually from Pending to the
            // target mode.
            State = _state;
            TimeSinceLastStep = 0;
            TimeSinceLastUpdate = 0;
            // Requires Simulation to be assigned already; every caller sets it first.
            CombatIdDb = Simulation.Setup.CombatIdDb;

            if (_bResetReportGuid)
            {
                CombatReportGuid = System.Guid.Empty;
            }

            // A fresh queue drops any interactions that were never sent.
            QueuedInteractions = new SortedDictionary<long, Queue<CombatUserInteraction>>();
            // Removing the handler first keeps repeated Initialise calls from stacking
            // subscriptions; only Observer mode subscribes again.
            DataManager.GameStateChannel.OnCombatProgressUpdate -= OnCombatProgressUpdate;
            if (_state == EControllerState.Observer)
            {
                DataManager.GameStateChannel.OnCombatProgressUpdate += OnCombatProgressUpdate;
            }

            CombatUtil = new CombatUtil(Simulation);
        }

        public void Dispose()
        {
            // Only drops the progress subscription; a running combat and the current State are
            // left as they are.
            DataManager.GameStateChannel.OnCombatProgressUpdate -= OnCombatProgressUpdate;
        }

        /// Starts a combat, attacking a player for batle data - sends a commands to the server
        /// <param name="_attackerBaseId">Which base you are attacking/defending from</param>
        /// <param name="_defenderBaseId">Which base should be attacked/defended</param>
        /// <param name="_callback">Optional callback with the result of the combat start</param>
        public ESimulationErrorCode StartCombat(long _attackerBaseId, long _defenderBaseId, double _attackCost, int _iAttackerLevel, CombatSetup.ETargetType _targetType, System.Action<ESimulationErrorCode> _callback)
        {
            // Busy while an unfinished simulation exists or a start is already pending.
            if ((Simulation != null && !Simulation.HasEnded) || State == EControllerState.Pending)
            {
                return ESimulationErrorCode.SenderBusy;
            }

            double fOwnSpeedups = DataManager.OwnPlayer.GetResourceCount(EResourceType.SpeedupResource);
            long iPremiumSpendingLimit = 0;
            // When owned speedups fall short, the shortfall is converted into a premium spending
            // limit; for example, a cost of 10 with 7 owned asks the exchange for the premium
            // price of 3 speedups at the attacker's level.
            if (fOwnSpeedups < _attackCost)
            {
                double fMissingAttackCost = _attackCost - fOwnSpeedups;
                // we allow a little overspending
                iPremiumSpendingLimit = MDMain.Instance.Exchange.GetPremiumCostForResource(EResourceType.SpeedupResource, fMissingAttackCost, _iAttackerLevel);
            }

            // The command runs asynchronously, so the Success returned at the end only means it
            // was queued; the real outcome reaches _callback.
            DataManager.GameStateCommand(
                (System.AsyncCallback _async) =>
                {
                    MDCollection<EResourceType, MDResourceAmount> costs = new MDCollection<EResourceType, MDResourceAmount>();
                    costs.Add(new MDResourceAmount() { Id = EResourceType.SpeedupResource, Amount = _attackCost });
                    // The cost is deducted from the local player before the start request is sent,
                    // whatever the server later answers.
                    DataManager.OwnPlayer.RemoveResources(costs, _iAttackerLevel, iPremiumSpendingLimit);

                    // prepare the combat controller
                    DataManager.GameStateChannel.BeginStartCombat(_attackerBaseId, _defenderBaseId, (byte)_targetType, iPremiumSpendingLimit, _async, null);
                },
                (System.IAsyncResult _async) =>
                {
                    StartCombatResult result = DataManager.GameStateChannel.EndStartCombat(_async);
                    ESimulationErrorCode success = (ESimulationErrorCode)result.CommandResult;

                    if (success == ESimulationErrorCode.Success)
                    {
                        // Names and ids come partly from the reply and partly from the
                        // deserialized setup; the attacker is always the local player here.
                        CombatSetup combatSetup = CombatSetup.Deserialize(result.CombatSetup);

                        AttackerPlayerName = DataManager.OwnPlayer.Name;
                        AttackerPlayerId = DataManager.OwnPlayer.PlayerId;

                        DefenderPlayerName = result.DefenderPlayerName;
                        DefenderPlayerId = combatSetup.DefenderPlayerId;

                        DefenderOwnerPlayerName = result.DefenderOwnerPlayerName;
                        DefenderOwnerPlayerId = combatSetup.DefenderOwnerPlayerId;

                        // Only attacker combats get a tracer, whose trace is uploaded with the
                        // finish or retreat command.
                        Tracer = new Tracer(new StreamOutputTracer());
                        Simulation = new CombatSimulation(combatSetup, Tracer);

                        // The callback runs before the state changes and before the simulation
                        // starts, so at that point State is not yet Attacker.
                        if (_callback != null)
                        {
                            _callback(success);
                        }

                        // The order matters: Pending, then the simulation starts, then Initialise
                        // sets Attacker and rebuilds the queue and CombatUtil.
                        State = EControllerState.Pending;
                        Simulation.StartCombat();

                        Initialise(EControllerState.Attacker);

                        // Re-enables achievement UI updates for the attacking player; the
                        // spectator path only calls the update, passing true.
                        AchievementController.Instance.IgnoreUIUpdates = false;
                        AchievementController.Instance.UpdateCurrentAchievement(false);
                    }
                    else
                    {
                        if (_callback != null)
                        {
                            _callback(success);
                        }
                    }
                }
            );

            return ESimulationErrorCode.Success;
        }

        /// Start spectating a combat, for your own combat OR another player combat
        /// <param name="_combatIdDb">The combat ID you want to spectate</param>
        public ESimulationErrorCode StartSpectatingCombat(long _combatIdDb, System.Action<ESimulationErrorCode> _callback)
        {
            // Busy only while an unfinished simulation exists in a state other than Idle or
            // Observer_Reconnecting, so a reconnect can start a new spectate over the running one.
            if((Simulation != null && !Simulation.HasEnded && State != EControllerState.Idle && State != EControllerState.Observer_Reconnecting)){
                return ESimulationErrorCode.SenderBusy;
            }

            DataManager.GameStateCommand(
                (System.AsyncCallback _async) =>
                {
                    DataManager.GameStateChannel.BeginSpectateCombat(_combatIdDb, _async, null);
                },
                (System.IAsyncResult _async) =>
                {
                    // The reply carries the full server combat state: setup, current step,
                    // interactions so far and a sequence id.
                    SpectateCombatResult result = DataManager.GameStateChannel.EndSpectateCombat(_async);
                    ESimulationErrorCode success = (ESimulationErrorCode)result.CommandResult;

                    if (success == ESimulationErrorCode.Success)
                    {
                        CombatSetup combatSetup = CombatSetup.Deserialize(result.CombatState.CombatSetup);

                        AttackerPlayerName = result.AttackerPlayerName;
                        AttackerPlayerId = combatSetup.AttackerPlayerId;

                        DefenderPlayerName = result.DefenderPlayerName;
                        DefenderPlayerId = combatSetup.DefenderPlayerId;

                        DefenderOwnerPlayerName = result.DefenderOwnerPlayerName;
                        DefenderOwnerPlayerId = combatSetup.DefenderOwnerPlayerId;

                        // Spectated combats run without a tracer.
                        Simulation = new CombatSimulation(combatSetup, null);
                        // The observer may step up to this step at once; GoToLiveMode can jump
                        // there quickly.
                        LiveCombatStep = result.CombatState.CombatStep;

                        if (AttackerPlayerId <= 0)
                        {
                            // Only NPC-attacker combats give a maximum step up to which the client
                            // may advance LiveCombatStep itself.
                            CounterAttackMaxLiveStep = result.CombatState.NpcAttackMaxStep;
                        }

                        if (_callback != null)
                        {
                            _callback(success);
                        }

                        State = EControllerState.Pending;
                        Simulation.StartCombat();

                        Initialise(EControllerState.Observer);

                        // Interactions already made on the server are handed to the fresh
                        // simulation as future input after it has started.
                        Simulation.AddFutureUserInteractions(CombatUserInteraction.Deserialize(result.CombatState.UserInteractions));
                        LiveCombatState = (CombatSimulation.ECombatSimulationState)result.CombatState.SimulationState;

                        // Becomes the baseline for gap detection in OnCombatProgressUpdate.
                        LastUpdateSequenceId = result.CombatState.SequenceId;

                        AchievementController.Instance.UpdateCurrentAchievement(true);
                    }
                    else
                    {
                        if (_callback != null)
                        {
                            _callback(success);
                        }
                    }
                }
            );

            return ESimulationErrorCode.Success;
        }

        /// Restarts to spectate combat. This is needed after we lost the connection to the master server during combat.
        public void RestartSpectatingCombat()
        {
            State = EControllerState.Pending;
            // Every interaction seen so far is captured before the restart and handed back
            // afterwards, so the restarted run gets the same input.
            List<CombatUserInteraction> interactions = Simulation.AllInteractions;
            Simulation.StartCombat();
            // Passing false keeps the report guid already received for this combat.
            Initialise(EControllerState.Observer, false);
            Simulation.AddFutureUserInteractions(interactions.ToArray());
        }

        /// Replaying a combat report. The combat gets played out autonomously from start to end in the next frames. 
        public void StartReplayCombat(CombatReport _combatReport, System.Action _callback)
        {
            // A null report does nothing: the state does not change and the callback is not
            // called.
            if (_combatReport != null)
            {
                AttackerPlayerName = _combatReport.DisplayNameAttacker;
                AttackerPlayerId = _combatReport.PlayerIdAttacker;

                DefenderPlayerName = _combatReport.DisplayNameDefender;
                DefenderPlayerId = _combatReport.PlayerIdDefender;

                DefenderOwnerPlayerName = _combatReport.DisplayNameDefenderOwner;
                DefenderOwnerPlayerId = _combatReport.PlayerIdDefenderOwner;

                CombatSetup combatSetup = _combatReport.CombatSetup;

                Simulation = new CombatSimulation(combatSetup, null);

                if (_callback != null)
                {
                    _callback();
                }

                State = EControllerState.Pending;
                Simulation.StartCombat();

                Initialise(EControllerState.Replay);

                // All recorded interactions are supplied up front; OnNextFrame then plays the
                // replay out step by step.
                Simulation.AddFutureUserInteractions(_combatReport.UserInteractions);
            }
        }

        /// Stops a replay combat in case you want to exit out of it before it ended
        public void StopReplayCombat()
        {
            // Purely local: a running simulation is retreated and the state drops to Idle with no
            // server command.
            if (Simulation != null && !Simulation.HasEnded)
            {
                Simulation.Retreat();
            }
            State = EControllerState.Idle;
        }

        public ESimulationErrorCode StopSpectatingCombat()
        {
            // Only an active observer can stop; any other state, including Pending, returns
            // SenderBusy.
            if (State != EControllerState.Observer)
            {
                return ESimulationErrorCode.SenderBusy;
            }

            // The local simulation is retreated at once, but State stays Observer until the server
            // acknowledges.
            if (Simulation != null && !Simulation.HasEnded)
            {
                Simulation.Retreat();
            }

            DataManager.GameStateCommand(
                (System.AsyncCallback _async) =>
                {
                    DataManager.GameStateChannel.BeginStopSpectatingCombat(CombatIdDb, _async, null);
                },
                (System.IAsyncResult _async) =>
                {
                    DataManager.GameStateChannel.EndStopSpectatingCombat(_async);
                    // Idle is set only in the reply handler, after the server call has returned.
                    State = EControllerState.Idle;
                }
            );
            return ESimulationErrorCode.Success;
        }

        public void OnNextFrame(float _deltaTime)
        {
            // TimeSinceLastStep keeps growing in every other state, including Pending and
            // Observer_Reconnecting.
            if (State == EControllerState.Idle || State == EControllerState.Ending)
            {
                return;
            }

            TimeSinceLastStep += _deltaTime;

            #region when time jump enabled
            // Catch-up runs before any per-state logic and regardless of State whenever the
            // simulation lags the live step.
            if (GoToLiveMode && CurrentCombatStep < LiveCombatStep)
            {
                // The loop runs steps minus one times: with 50 steps behind it runs 49 steps this
                // frame, and with 300 behind it is capped at 128 and runs 127.
                long steps = System.Math.Min(LiveCombatStep - CurrentCombatStep, 128);
                while (--steps > 0){
                    Simulation.Step(1);
                    RaiseNextFrame((float)MDMain.Instance.Combat.SecondsPerStep, true);
                }

                // Catch-up ends once fewer than 10 steps remain; normal observer stepping closes
                // the rest.
                if (LiveCombatStep - CurrentCombatStep < 10)
                {
                    GoToLiveMode = false;
                }
                return;
            }
            #endregion

            // With no full step elapsed yet, the else branch only advances the interpolation time.
            if (TimeSinceLastStep >= MDMain.Instance.Combat.SecondsPerStep)
            {
                switch (State)
                {
                    case EControllerState.Attacker:
                    {
                        // With SecondsPerStep 0.1 and 0.35 s accumulated this gives 3 steps; 0.9 s
                        // gives 9, cut to 4, and the remaining 0.5 s stays in TimeSinceLastStep so
                        // the backlog is worked off over later frames.
                        int iSteps = (int)(TimeSinceLastStep / MDMain.Instance.Combat.SecondsPerStep);
                        // sanity check in case we where lagging a lot (we don't want to run forward too much)
                        iSteps = System.Math.Min(iSteps, 4);
                            
                        // One NextFrame is raised before the first step and one more after each
                        // later step, so each step in the batch has one NextFrame.
                        RaiseNextFrame((float)MDMain.Instance.Combat.SecondsPerStep, false);

                        for (int i = 0; i < iSteps; ++i)
                        {
                            Simulation.Step(1);

                            // not necessray for the first one
                            if (i > 0 && NextFrame != null)
                            {
                                RaiseNextFrame((float)MDMain.Instance.Combat.SecondsPerStep, false);
                            }
                        }

                        // Subtracting the steps taken keeps any remainder; continuing the 0.35 s
                        // example leaves 0.05 s, which RaiseNextFrame reports as half a step.
                        TimeSinceLastStep -= iSteps * (float)MDMain.Instance.Combat.SecondsPerStep;
                        m_LastUpdateTime = TimeSinceLastStep % (float)MDMain.Instance.Combat.SecondsPerStep;
                        RaiseNextFrame(m_LastUpdateTime);
                        break;
                    }
                    case EControllerState.Observer:
                    {
                        // An observer advances at most one step per frame and only while behind
                        // the server's live step.
                        if (Simulation.CombatStep < LiveCombatStep)
                        {
                            if (m_bConnectionTimeoutDetected)
                            {
                                m_bConnectionTimeoutDetected = false;
                                if (ConnectionTimeoutChanged != null)
                                {
                                    ConnectionTimeoutChanged(m_bConnectionTimeoutDetected);
                                }
                            }

                            RaiseNextFrame((float)MDMain.Instance.Combat.SecondsPerStep, false);
                            Simulation.Step(1);

                            // The modulo discards whole extra steps instead of queueing them, so
                            // an observer never runs faster than one step per frame here.
                            TimeSinceLastStep %= (float)MDMain.Instance.Combat.SecondsPerStep;
                            m_LastUpdateTime = TimeSinceLastStep;
                            RaiseNextFrame(m_LastUpdateTime);
                        }
                        else
                        {
                            // With an NPC attacker, the client raises the live step by one per
                            // elapsed step up to the bound from the server, so it can keep playing
                            // between pushes.
                            if (Simulation.Setup.AttackerPlayerId <= 0 && LiveCombatStep < CounterAttackMaxLiveStep)
                            {
                                LiveCombatStep += 1;
                            }

                            // Once caught up, TimeSinceLastStep is no longer reduced, so it
                            // exceeds one second when no new live step has arrived for that long.
                            if (!m_bConnectionTimeoutDetected && TimeSinceLastStep > 1)
                            {
                                m_bConnectionTimeoutDetected = true;
                                if (ConnectionTimeoutChanged != null)
                                {
                                    ConnectionTimeoutChanged(m_bConnectionTimeoutDetected);
                                }
                            }

                            // The server combat has ended or been retreated and the observer has
                            // played up to the live step, so the local simulation ends too.
                            switch (LiveCombatState)
                            {
                                case CombatSimulation.ECombatSimulationState.Ended:
                                case CombatSimulation.ECombatSimulationState.RetreatCalled:
                                {
                                    Simulation.Retreat();
                                    break;
                                }
                            }
                        }
                        break;
                    }
                    case EControllerState.Replay:
                    {
                        if (Simulation.HasEnded)
                        {
                            break;
                        }

                        // At step 0 the replay skips ahead to one step before the attacker's first
                        // recorded interaction, leaving out the idle lead-in.
                        if (Simulation.CombatStep == 0)
                        {
                            List<CombatUserInteraction> futureInteractions = Simulation.FutureInteractions;
                            // Only interactions from the attacker count; if there are none, the
                            // replay starts from step 0 as usual.
                            CombatUserInteraction firstPlayerUnitPlayout = futureInteractions.FirstOrDefault(i => i.PlayerId == AttackerPlayerId);
                            if (firstPlayerUnitPlayout != null)
                            {
                                Simulation.StepTo(firstPlayerUnitPlayout.Step - 1);
                            }
                        }

                        RaiseNextFrame((float)MDMain.Instance.Combat.SecondsPerStep, false);
                        Simulation.Step(1);

                        TimeSinceLastStep %= (float)MDMain.Instance.Combat.SecondsPerStep;
                        m_LastUpdateTime = TimeSinceLastStep;
                        RaiseNextFrame(m_LastUpdateTime);

                        break;
                    }
                }
            }
            else
            {
                // Between steps only the interpolation time advances; for example, 0.03 s into a
                // 0.1 s step is reported as 0.3.
                m_LastUpdateTime += _deltaTime;
                RaiseNextFrame(m_LastUpdateTime);
            }

            // Only the attacker reports to the server: an ended simulation triggers the finish
            // command, otherwise a batch of interactions goes out about once per second.
            if (State == EControllerState.Attacker)
            {
                TimeSinceLastUpdate += _deltaTime;

                if (Simulation.HasEnded)
                {
                    SendEndCombatCommand();
                }
                else if (TimeSinceLastUpdate >= 1)
                {
                    SendCombatUpdate();
                }
            }
            else if (Simulation.HasEnded && State == EControllerState.Observer)
            {
                // A finished spectated combat sends stop-spectating; Ending is set inside the
                // request lambda and Idle after the reply.
                DataManager.GameStateCommand(
                    (System.AsyncCallback async) =>
                    {
                        State = EControllerState.Ending;
                        DataManager.GameStateChannel.BeginStopSpectatingCombat(CombatIdDb, async, null);
                    },
                    (System.IAsyncResult async) =>
                    {
                        DataManager.GameStateChannel.EndStopSpectatingCombat(async);
                        State = EControllerState.Idle;
                    }
                );
            }
            else if (Simulation.HasEnded && State == EControllerState.Replay)
            {
                // Replays end locally with no server call.
                State = EControllerState.Idle;
            }
        }

        /// <summary>
        /// Sends every queued interaction with the current step; the optional action runs only when
        /// the server accepts.
        /// </summary>
        private void SendCombatUpdate(System.Action _SuccessAction = null)
        {
            DataManager.GameStateCommand(
                (System.AsyncCallback _async) =>
                {
                    List<CombatUserInteraction> interactions = new List<CombatUserInteraction>();

                    // Queues are keyed by step in a SortedDictionary, so the flattened list is in
                    // step order and, within a step, in the order added.
                    foreach (Queue<CombatUserInteraction> queue in QueuedInteractions.Values)
                    {
                        interactions.AddRange(queue);
                    }

                    TimeSinceLastUpdate = 0;
                    // Records the step already reported; Retreat and SendEndCombatCommand compare
                    // against it to decide whether a last update is needed.
                    m_LastUpdateCombatStep = Simulation.CombatStep;

                    QueuedInteractions.Clear();
                    DataManager.GameStateChannel.BeginUpdateCombat(CombatIdDb, CombatUserInteraction.Serialize(interactions), Simulation.CombatStep, _async, null);
                },
                (System.IAsyncResult _async) =>
                {
                    ESimulationErrorCode success = (ESimulationErrorCode)DataManager.GameStateChannel.EndUpdateCombat(_async);
                    // On failure the error is raised and the success action is skipped, so a
                    // chained finish command is not sent.
                    if (success != ESimulationErrorCode.Success)
                    {
                        if (CombatError != null)
                        {
                            CombatError(success);
                        }
                        return;
                    }
                    else if (_SuccessAction != null)
                    {
                        _SuccessAction();
                    }
                }
            );
        }

        /// Play out a player unit in the combat grid
        public void PlayOutUnit(long _playerId, int _slotId, int _gridPosX, float _gridPosY)
        {
            // Grid coordinates are scaled by GridResolution into the simulation's integer
            // positions; the float Y is truncated by the cast.
            CombatUnitPlayout interaction = new CombatUnitPlayout
            {
                PlayerId = _playerId,
                SlotId = _slotId,
                PositionX = _gridPosX * MDMain.Instance.Combat.GridResolution,
                PositionY = (int)(_gridPosY * MDMain.Instance.Combat.GridResolution)
            };

            // Only interactions the simulation accepts are queued for the server; a rejected one
            // is neither sent nor applied.
            if (Simulation.AddUserInteraction(interaction))
            {
                Queue<CombatUserInteraction> queue;
                // The step is read from the interaction after AddUserInteraction has run, and the
                // queue for that step is created on first use.
                if (!QueuedInteractions.TryGetValue(interaction.Step, out queue))
                {
                    queue = new Queue<CombatUserInteraction>();
                    QueuedInteractions.Add(interaction.Step, queue);
                }

                queue.Enqueue(interaction);
                // Only unit playouts mark CombatUtil dirty; tactical weapons and items leave it as
                // it is.
                CombatUtil.SetDirtyState();
            }
        }

        /// Play out a player tactical weapon in the combat grid
        public void PlayOutTacticalWeapon(long _playerId, int _weaponId, float _gridPosX, float _gridPosY)
        {
            // Same accept-then-queue flow as PlayOutUnit, with both coordinates truncated to
            // integers after scaling.
            CombatTacticalWeaponPlayout interaction = new CombatTacticalWeaponPlayout
            {
                PlayerId = _playerId,
                WeaponId = _weaponId,
                PositionX = (int)(_gridPosX * MDMain.Instance.Combat.GridResolution),
                PositionY = (int)(_gridPosY * MDMain.Instance.Combat.GridResolution)
            };

            if (Simulation.AddUserInteraction(interaction))
            {
                Queue<CombatUserInteraction> queue;
                if (!QueuedInteractions.TryGetValue(interaction.Step, out queue))
                {
                    queue = new Queue<CombatUserInteraction>();
                    QueuedInteractions.Add(interaction.Step, queue);
                }

                queue.Enqueue(interaction);
            }
        }

        /// Use an item in the combat grid
        public void UseItem(long _iPlayerId, short _iIdMDItem, float _fGridPosX, float _fGridPosY)
        {
            // Same accept-then-queue flow as the other playout methods.
            CombatItemUse interaction = new CombatItemUse
            {
                PlayerId = _iPlayerId,
                IdMDItem = _iIdMDItem,
                PositionX = (int)(_fGridPosX * MDMain.Instance.Combat.GridResolution),
                PositionY = (int)(_fGridPosY * MDMain.Instance.Combat.GridResolution)
            };

            if (Simulation.AddUserInteraction(interaction))
            {
                Queue<CombatUserInteraction> queue;
                if (!QueuedInteractions.TryGetValue(interaction.Step, out queue))
                {
                    queue = new Queue<CombatUserInteraction>();
                    QueuedInteractions.Add(interaction.Step, queue);
                }

                queue.Enqueue(interaction);
            }
        }

        /// <summary>
        /// The unit type comes from the attacker slot's MD unit id, then the check matches the
        /// type-based overload.
        /// </summary>
        public bool CanPlaceUnit(int _iSlotId, int _iGridPosX, float _iGridPosY, out float _fNextFreePosY, out BlockedArea[] _blockedAreasInLane)
        {
            // Lane blockers are refreshed on every call so the answer reflects the current
            // entities.
            CombatUtil.UpdateLaneBlockers();

            EUnitType eUnit = (EUnitType)(short)Simulation.AttackerSlots[_iSlotId].MDUnitId;

            _fNextFreePosY = -1;
            long iNextFreePlayoutY = CombatUtil.GetNextFreePlayoutPosition(eUnit, _iGridPosX, (long)(_iGridPosY * MDMain.Instance.Combat.GridResolution), out _blockedAreasInLane);

            if (iNextFreePlayoutY < 0)
            {
                return false;
            }
            else
            {
                _fNextFreePosY = (float)iNextFreePlayoutY / (float)MDMain.Instance.Combat.GridResolution;
                // True only when the requested position is itself free; otherwise the out value
                // suggests the next free Y in grid units, or -1 when the lane has none.
                return _fNextFreePosY == _iGridPosY;
            }
        }

        public bool CanPlaceUnit(EUnitType _eUnit, int _iGridPosX, float _iGridPosY, out float _fNextFreePosY, out BlockedArea[] _blockedAreasInLane)
        {
            // Same as the slot overload but takes the unit type directly, for callers that have no
            // slot.
            CombatUtil.UpdateLaneBlockers();

            _fNextFreePosY = -1;
            long iNextFreePlayoutY = CombatUtil.GetNextFreePlayoutPosition(_eUnit, _iGridPosX, (long)(_iGridPosY * MDMain.Instance.Combat.GridResolution), out _blockedAreasInLane);

            if (iNextFreePlayoutY < 0)
            {
                return false;
            }
            else
            {
                _fNextFreePosY = (float)iNextFreePlayoutY / (float)MDMain.Instance.Combat.GridResolution;
                return _fNextFreePosY == _iGridPosY;
            }
        }

        /// Retreat from a combat
        /// <param name="_callback">will be called afte successfull retreat</param>
        public void Retreat(System.Action _callback)
        {
            // Only an attacker in a Running or Overtime simulation can retreat; any other call
            // does nothing, and the callback is not called.
            if (State != EControllerState.Attacker || (Simulation.State != CombatSimulation.ECombatSimulationState.Running && Simulation.State != CombatSimulation.ECombatSimulationState.Overtime))
            {
                return;
            }

            // Ending is set first so OnNextFrame stops stepping and no periodic update or finish
            // command is sent meanwhile.
            State = EControllerState.Ending;
            Simulation.Retreat();

            // first update server, in case the server side and client side simulations diverged
            if (Simulation.CombatStep > m_LastUpdateCombatStep)
            {
                // Steps simulated since the last update are sent before the retreat, so the server
                // has the final interactions and step.
                DataManager.GameStateCommand(
                    (System.AsyncCallback async) =>
                    {
                        List<CombatUserInteraction> interactions = new List<CombatUserInteraction>();

                        foreach (Queue<CombatUserInteraction> queue in QueuedInteractions.Values)
                        {
                            interactions.AddRange(queue);
                        }

                        TimeSinceLastUpdate = 0;
                        m_LastUpdateCombatStep = Simulation.CombatStep;

                        QueuedInteractions.Clear();
                        DataManager.GameStateChannel.BeginUpdateCombat(CombatIdDb, CombatUserInteraction.Serialize(interactions), Simulation.CombatStep, async, null);
                    },
                    (System.IAsyncResult async) =>
                    {
                        ESimulationErrorCode success = (ESimulationErrorCode)DataManager.GameStateChannel.EndUpdateCombat(async);
                        // The retreat command is chained only if the update succeeds and the local
                        // simulation has ended; otherwise CombatError is raised with the returned
                        // code.
                        if (success == ESimulationErrorCode.Success && Simulation.HasEnded)
                        {
                            SendRetreatCommand(_callback);
                        }
                        else
                        {
                            if (CombatError != null)
                            {
                                CombatError(success);
                            }
                        }
                    }
                );
            }
            else
            {
                // Nothing new since the last update, so the retreat goes out directly.
                SendRetreatCommand(_callback);
            }
        }

        private void SendEndCombatCommand()
        {
            System.Action _successAction = null;
            // Only an attacker finishes a combat; once State is Ending, repeat calls from
            // OnNextFrame return here.
            if (State != EControllerState.Attacker)
            {
                return;
            }

            // first update server, in case the server side and client side simulations diverged
            if (Simulation.CombatStep > m_LastUpdateCombatStep)
            {
                if(_successAction == null){
                    _successAction = ()=>
                    {
                        SendEndCombatCommand();
                    };
                }
                // Unsent steps are flushed first; the success action calls this method again, and
                // the new call then finds the recorded step already current.
                SendCombatUpdate(_successAction);
                return;
            }

            // Ending keeps OnNextFrame from calling this again while the finish command is in
            // flight.
            State = EControllerState.Ending;
            DataManager.GameStateCommand(
                (System.AsyncCallback async) =>
                {
                    // The checks run in order: a destroyed HQ counts as victory even on the last
                    // allowed step, then timeout, then defeat; any other outcome is sent as None.
                    byte reason = (byte)ECombatEndReason.None;

                    if (Simulation.CombatResult == CombatSimulation.ECombatResult.HQDestroyed)
                    {
                        reason = (byte)ECombatEndReason.AttackerVictory;
                    }
                    else if (Simulation.CombatStep >= Simulation.Setup.CombatMaxDurationSteps)
                    {
                        reason = (byte)ECombatEndReason.TimedOut;
                    }
                    else if (Simulation.CombatResult == CombatSimulation.ECombatResult.AttackerDefeated)
                    {
                        reason = (byte)ECombatEndReason.NoMoreAttackerUnits;
                    }

                    // The attacker's simulation trace is uploaded with the finish command.
                    byte[] buffer = Tracer.TraceHandler.GetTrace();
                    DataManager.GameStateChannel.BeginFinishCombat(CombatIdDb, buffer, reason, async, null);

                    TimeSinceLastUpdate = 0;
                    QueuedInteractions.Clear();
                },
                (System.IAsyncResult async) =>
                {
                    // On success the report and after-combat values are stored and State becomes
                    // Idle; on failure State remains Ending.
                    CombatEndResult result = DataManager.GameStateChannel.EndFinishCombat(async);
                    if (result.CommandResult == (byte)ESimulationErrorCode.Success)
                    {
                        CombatReportGuid = new System.Guid(result.ReportGuid);
                        AfterCombatDefenderBaseHealthPercent = result.DefenderBaseHealthPercent;
                        AfterCombatLootedProgressResource = result.iLootedProgressResource;
                        State = EControllerState.Idle;
                        HasBeenAttackedBefore = result.bHasBeenAttackedBofore;
                        AfterCombatDefenseAcademyHealthPercent = result.iDefenseAcedemyHealthPercent;
                        AfterCombatInstantRepairPercent = result.iInstantRepairPercent;
                        AfterCombatProgressLootReason = (EProgressLootReason)result.eProgressResourceLootReason;
                        CombatReportData = result.ReportData;
                        CombatReport = CombatReport.Parse(CombatReportData);
                    }
                    else if (CombatError != null)
                    {
                        CombatError((ESimulationErrorCode)result.CommandResult);
                    }
                }
            );
        }

        private void SendRetreatCommand(System.Action _callback)
        {
            // now send retreat
            DataManager.GameStateCommand(
                (System.AsyncCallback async) =>
                {
                    // The trace is uploaded here as well, whether or not an update was sent first.
                    byte[] buffer = Tracer.TraceHandler.GetTrace();
                    DataManager.GameStateChannel.BeginRetreatFromCombat(CombatIdDb, buffer, async, null);
                },
                (System.IAsyncResult async) =>
                {
                    CombatEndResult result = DataManager.GameStateChannel.EndRetreatFromCombat(async);
                    if (result.CommandResult == (byte)ESimulationErrorCode.Success)
                    {
                        CombatReportGuid = new System.Guid(result.ReportGuid);
                        AfterCombatDefenderBaseHealthPercent = result.DefenderBaseHealthPercent;
                        AfterCombatLootedProgressResource = result.iLootedProgressResource;
                        State = EControllerState.Idle;
                        HasBeenAttackedBefore = result.bHasBeenAttackedBofore;
                        AfterCombatDefenseAcademyHealthPercent = result.iDefenseAcedemyHealthPercent;
                        AfterCombatInstantRepairPercent = result.iInstantRepairPercent;
                        AfterCombatProgressLootReason = (EProgressLootReason)result.eProgressResourceLootReason;
                        CombatReportData = result.ReportData;
                        CombatReport = CombatReport.Parse(CombatReportData);

                        // After a successful retreat every scene entity is reset before the
                        // callback runs.
                        foreach (CombatEntity entity in Simulation.SceneManager.AllEntities.Values)
                        {
                            entity.Reset();
                        }

                        if (_callback != null)
                        {
                            _callback();
                        }
                    }
                    else if (CombatError != null)
                    {
                        CombatError((ESimulationErrorCode)result.CommandResult);
                    }
                }
            );
        }

        /// Is automatically called when combat state changes
        private void OnCombatProgressUpdate(long _combatIdDb, CombatStateData _combatState)
        {
            // Pushes for other combats, or arriving outside Observer mode, are ignored.
            if (_combatIdDb != CombatIdDb || State != EControllerState.Observer)
            {
                return;
            }

            // With 5 applied, a push with id 7 means 6 was missed, so spectating restarts to get
            // the full state; 6, or any id at or below 5, passes this check and is applied.
            if (_combatState.SequenceId - LastUpdateSequenceId > 1)
            {
                // there is a gap which wasn't recieved, restart spectating combat to get all updates
                StopSpectatingCombat();
                // Set after StopSpectatingCombat so StartSpectatingCombat does not report
                // SenderBusy; the stop reply later sets Idle independently.
                State = EControllerState.Observer_Reconnecting;
                StartSpectatingCombat(_combatIdDb, null);

            }
            else
            {
                // Interactions are added as future input, and the live step and state move to the
                // server's values.
                LastUpdateSequenceId = _combatState.SequenceId;
                Simulation.AddFutureUserInteractions(CombatUserInteraction.Deserialize(_combatState.UserInteractions));
                LiveCombatStep = _combatState.CombatStep;

                // The NPC step bound is refreshed only for NPC attackers, matching the start path.
                if (Simulation.Setup.AttackerPlayerId <= 0)
                {
                    CounterAttackMaxLiveStep = _combatState.NpcAttackMaxStep;
                }
                LiveCombatState = (CombatSimulation.ECombatSimulationState)_combatState.SimulationState;

                // A report guid arrives once the server has produced a report; until then the
                // previous value is kept.
                if (_combatState.ReportGuid != null)
                {
                    CombatReportGuid = new System.Guid(_combatState.ReportGuid);
                }
            }
        }

        private void RaiseNextFrame(float _deltaTime, bool _bAdvanceSceneTimer = false)
        {
            if (NextFrame != null)
            {
                // Time is normalised to steps: with SecondsPerStep 0.1, 0.05 s is raised as 0.5.
                NextFrame(_deltaTime / (float)MDMain.Instance.Combat.SecondsPerStep, _bAdvanceSceneTimer);
            }
        }
    }
}
