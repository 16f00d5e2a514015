/*
 * Drives the visuals and sound of a combat vehicle: dust trails at mesh locators, a looping
 * movement sound whose Speed parameter follows the simulated speed, steamroll lift and damage
 * effects, and a shake on hit. The constructor subscribes to SteamrollingChanged only when the
 * unit data has steamroll damage entries, and to SpeedChanged only when the movement sound
 * identifier resolves. DisposeVisuals and DisposeMoveSoundNode undo those subscriptions under the
 * same conditions. InitVisuals creates the trail effects, and move start and stop switch them
 * between the perform and prepare phases. Defensive units that can move get a fixed facing chosen
 * from their grid cell.
 */
namespace Frontend.View.Combat.VisEntities
{
    using Frontend.View.Combat.Effects;
    using GameStaticData;
    using SyraLin.Draw;
    using SyraLin.Math;
    using SyraLin.Scene;
    using SyraLin.Sound;
    using SimulationShared.Combat;
    using SimulationShared.Combat.Math;
    using System;
    using System.Collections.Generic;
    using global::Frontend.Sound;
    using Node = SyraLin.Sound.Node;

    /// <summary>
    /// Defines the <see cref="VisUnitVehicle" />
    /// </summary>
    public class VisUnitVehicle : VisUnit
    {
        #region Fields

        /// <summary>
        /// Sound parameter that carries the ratio of current speed to configured movement speed; it
        /// is forced to 0 on move stop, temporary disable and disposal.
        /// </summary>
        private readonly string s_SpeedParameterName = "Speed";

        /// <summary>
        /// One dust effect per Dust locator of the mesh; filled in InitVisuals, then disposed and
        /// cleared in DisposeVisuals.
        /// </summary>
        private List<VisEffect> m_TrailEffects = new List<VisEffect>();

        /// <summary>
        /// Created on a hit only when none exists or the previous one is disposed, so at most one
        /// shake runs at a time.
        /// </summary>
        private UnitShake m_ShakeEffect;

        /// <summary>
        /// Exists only when the unit has steamroll damage entries; OnSteamrollingChanged uses it
        /// without a null check, which holds because the handler is subscribed under the same
        /// condition that creates it.
        /// </summary>
        private VisEffect m_SteamrollLiftEffect;

        /// <summary>
        /// Created fresh each time steamrolling starts, inside the lift prepare callback, and
        /// disposed when the lift impact phase finishes.
        /// </summary>
        private VisEffect m_SteamrollDamageEffect;

        /// <summary>
        /// Stays null when the movement sound identifier is invalid, and is nulled again on
        /// disposal; every use checks for null.
        /// </summary>
        private Node m_MoveSoundNode;

        /// <summary>
        /// Sound parameter set to 1 while the unit steamrolls and to 0 when it stops.
        /// </summary>
        private readonly string s_SteamrollParameterName = "Obstacle";

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="VisUnitVehicle"/> class.
        /// </summary>
        /// <param name="_view">The view<see cref="CombatView"/></param>
        /// <param name="_combatEntity">The _combatEntity<see cref="CombatEntity"/></param>
        public VisUnitVehicle ( CombatView _view, CombatEntity _combatEntity )
            : base ( _view, _combatEntity, Vector3.Zero, false )
        {
            // The same test appears in DisposeVisuals, so the unsubscribe there matches this
            // subscribe.
            if ( 0 < _combatEntity.MDUnit.SteamrollDamage.Count || 0 < _combatEntity.MDUnit.SteamrollCategoryDamage.Count )
            {
                CombatEntity.SteamrollingChanged += OnSteamrollingChanged;

                m_SteamrollLiftEffect = new VisEffect ( View.Scene, View.SoundScene, MDMain.Instance.Combat.Effects.SteamrollLift, MeshNode, 0, false );
            }

            // Defensive movers get a left or right facing that depends only on their grid cell, so
            // the same cell always yields the same facing.
            if ( CombatEntity.MDUnit.Side == ECombatSide.Defense && CombatEntity.MDUnit.CanMove )
            {

                // Z is negated before the world position is converted to a grid cell.
                IntVector2 isoPosition = View.ConvertToGridPosition ( PositionWorld * new Vector3 ( 1f, 1f, -1f ) );

                // Seeding with the cell index makes the draw below repeat for the same cell.
                IntRandom random = new IntRandom ( (ulong)isoPosition.ToInt () );

                // A draw of 0 picks 90 degrees with aiming offset 270 and view Right; any other
                // value picks 270 degrees, offset 90 and view Left.
                bool bRotate90 = random.Next ( 2 ) == 0;

                Rotation = Quaternion.FromRotationY ( MathTools.DegreesToRadians ( bRotate90 ? 90 : 270 ) );

                AimingAngleOffset = bRotate90 ? 270 : 90;

                ViewDirection = bRotate90 ? EDirection.Right : EDirection.Left;
            }

            Identifier moveSoundIdentifier = AudioEvents.GetIdentifier ( CombatEntity.MDUnit.Visuals.MovementSound );

            if ( moveSoundIdentifier != Identifier.Invalid )
            {
                // The node is linked to GridNode, so the sound follows the unit, and KeyOff with
                // Release lets the sound tail out when it is stopped.
                m_MoveSoundNode = new Node ( View.SoundScene, new DefaultNodeLink ( GridNode ), SyraLin.Sound.Node.EStopMode.KeyOff, SyraLin.Sound.Node.EStoppedBehavior.Release );
                // When loading completes, the sound starts at speed 0 so it is silent until the
                // first SpeedChanged.
                m_MoveSoundNode.Load ( moveSoundIdentifier, n =>
                {
                    n.SetParameter ( s_SpeedParameterName, 0f );
                    n.Start ( SyraLin.Sound.Node.EStartMode.RestartIfStarted );
                }, SyraLin.Sound.Node.ELoadBehavior.Replace );
                GridNode.AddAction ( m_MoveSoundNode );
                // Subscribed only here, where the node exists, because UpdateMovementSound
                // dereferences the node.
                CombatEntity.SpeedChanged += OnSpeedChanged;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The OnStateChanged
        /// </summary>
        /// <param name="_entity">The _entity<see cref="CombatEntity"/></param>
        protected override void OnStateChanged ( CombatEntity _entity )
        {
            // Base handling runs first; the sound reaction follows.
            base.OnStateChanged ( _entity );

            if ( m_MoveSoundNode != null )
            {
                // Evacuation or destruction keys the sound off; a temporary disable only zeroes
                // the speed and leaves the sound running.
                if ( CombatEntity.EUnitState.WaitingForEvac == _entity.State || CombatEntity.EUnitState.Destroyed == _entity.State )
                {
                    m_MoveSoundNode.Stop ( SyraLin.Sound.Node.EStopMode.KeyOff );
                }
                else
                {
                    if ( CombatEntity.EUnitState.TemporaryDisabled == _entity.State )
                    {
                        m_MoveSoundNode.SetParameter ( s_SpeedParameterName, 0f );
                    }
                }
            }
        }

        /// <summary>
        /// The OnSpeedChanged
        /// </summary>
        /// <param name="_entity">The _entity<see cref="CombatEntity"/></param>
        private void OnSpeedChanged ( CombatEntity _entity )
        {
            UpdateMovementSound ();
        }

        /// <summary>
        /// The UpdateMovementSound
        /// </summary>
        private void UpdateMovementSound ()
        {
            // Example: a speed of 3 with IntMovementSpeed 6 gives 0.5, and a unit at full speed
            // gives 1.
            float speedRatio = CombatEntity.Speed / (float)CombatEntity.MDUnit.IntMovementSpeed;

            m_MoveSoundNode.SetParameter ( s_SpeedParameterName, speedRatio );
        }

        /// <summary>
        /// The Dispose
        /// </summary>
        public override void Dispose ()
        {
            // The sound node goes first because DisposeMoveSoundNode still uses GridNode and
            // CombatEntity.
            DisposeMoveSoundNode ();

            base.Dispose ();
        }

        /// <summary>
        /// The DisposeMoveSoundNode
        /// </summary>
        private void DisposeMoveSoundNode ()
        {
            if ( m_MoveSoundNode != null )
            {
                // The node is detached from GridNode, zeroed and stopped immediately with no
                // release, then disposed.
                GridNode.RemoveAction ( m_MoveSoundNode );
                m_MoveSoundNode.SetParameter ( s_SpeedParameterName, 0f );
                m_MoveSoundNode.Stop ( SyraLin.Sound.Node.EStopMode.Immediate );
                m_MoveSoundNode.Dispose ( true );
                // Nulling the node makes a later call a no-op, for example Dispose after
                // StopAllSounds.
                m_MoveSoundNode = null;

                // The unsubscribe sits inside the null check, matching the constructor, which
                // subscribes only when it creates the node.
                CombatEntity.SpeedChanged -= OnSpeedChanged;
            }
        }

        /// <summary>
        /// The StopAllSounds
        /// </summary>
        public override void StopAllSounds ()
        {
            base.StopAllSounds ();
            // The node is destroyed rather than paused, so the movement sound does not return for
            // this unit afterwards.
            DisposeMoveSoundNode ();
        }

        /// <summary>
        /// The DisposeVisuals
        /// </summary>
        public override void DisposeVisuals ()
        {
            foreach ( var entry in m_TrailEffects )
            {
                entry.Dispose ();
            }

            m_TrailEffects.Clear ();

            if ( m_SteamrollLiftEffect != null )
            {
                m_SteamrollLiftEffect.Dispose ();
                m_SteamrollLiftEffect = null;
            }

            if ( m_SteamrollDamageEffect != null )
            {
                m_SteamrollDamageEffect.Dispose ();
                m_SteamrollDamageEffect = null;
            }

            // CombatEntity is checked for null before the same steamroll condition used in the
            // constructor decides the unsubscribe.
            if ( CombatEntity != null )
            {
                if ( 0 < CombatEntity.MDUnit.SteamrollDamage.Count || 0 < CombatEntity.MDUnit.SteamrollCategoryDamage.Count )
                {
                    CombatEntity.SteamrollingChanged -= OnSteamrollingChanged;
                }
            }

            if ( m_ShakeEffect != null )
            {
                m_ShakeEffect.Dispose ();
                m_ShakeEffect = null;
            }

            base.DisposeVisuals ();
        }

        /// <summary>
        /// The InitVisuals
        /// </summary>
        public override void InitVisuals ()
        {
            base.InitVisuals ();

            // Each Dust locator gets its own draw node linked to MeshNode at that locator, with a
            // dust effect on it.
            List<uint> dustLocators = MDMeshInfo.Locators.Dust;

            foreach ( var entry in dustLocators )
            {
                VisEffect tVisEffect = new VisEffect ( View.Scene, View.SoundScene, MDMain.Instance.Combat.Effects.Dust, new SyraLin.Draw.Node ( View.Scene, new LocatorNodeLink ( MeshNode, entry ), finalConstructor: true ), 500 );

                m_TrailEffects.Add ( tVisEffect );
            }
        }

        /// <summary>
        /// The OnUnitMoveStart
        /// </summary>
        protected override void OnUnitMoveStart ()
        {
            base.OnUnitMoveStart ();

            foreach ( var entry in m_TrailEffects )
            {
                // Trails play their perform phase while the unit moves.
                entry.PlayPhase ( CRCs.Effect.PhasePerform, 0f, 0f, null );
            }
        }

        /// <summary>
        /// The OnUnitMoveStop
        /// </summary>
        protected override void OnUnitMoveStop ()
        {
            base.OnUnitMoveStop ();

            if ( m_MoveSoundNode != null )
            {
                // The speed parameter is zeroed so the sound idles even if no SpeedChanged
                // follows.
                m_MoveSoundNode.SetParameter ( s_SpeedParameterName, 0f );
            }

            foreach ( var entry in m_TrailEffects )
            {
                // Trails go back to the prepare phase when the unit stops.
                entry.PlayPhase ( CRCs.Effect.PhasePrepare, 0f, 0f, null );
            }
        }

        /// <summary>
        /// The OnSteamrollingChanged
        /// </summary>
        /// <param name="_entity">The _entity<see cref="CombatEntity"/></param>
        private void OnSteamrollingChanged ( CombatEntity _entity )
        {
            if ( _entity.IsSteamrolling )
            {
                List<uint> locators = new List<uint> ();

                // Only defensive units pick locators: moving toward +X with view Left uses
                // SteamrollBack, and with view Right uses SteamrollFront; other directions swap
                // them. For other sides the list stays empty.
                if ( _entity.MDUnit.Side == ECombatSide.Defense )
                {
                    if ( _entity.MoveDirection.X > 0 )
                    {
                        locators = ViewDirection == EDirection.Left ? MDMeshInfo.Locators.SteamrollBack : MDMeshInfo.Locators.SteamrollFront;
                    }
                    else
                    {
                        locators = ViewDirection == EDirection.Left ? MDMeshInfo.Locators.SteamrollFront : MDMeshInfo.Locators.SteamrollBack;
                    }
                }

                // After the single lift prepare, the callback places the damage effect at the
                // first chosen locator. With an empty list, no damage effect is created.
                m_SteamrollLiftEffect.SchedulePhase ( CRCs.Effect.PhasePrepare, 1, 0f, 0f, delegate ( bool _bIsRollback )
                {
                    if ( locators.Count > 0 )
                    {
                        m_SteamrollDamageEffect = new VisEffect ( View.Scene, View.SoundScene, MDMain.Instance.Combat.Effects.SteamrollDamage, new SyraLin.Draw.Node ( View.Scene, new LocatorNodeLink ( MeshNode, locators[ 0 ] ), finalConstructor: true ), 0 );
                        m_SteamrollDamageEffect.SchedulePhase ( CRCs.Effect.PhasePrepare, int.MaxValue, 0f, 0f, null );
                    }
                } );

                // The lift then holds in perform, scheduled with int.MaxValue, until PhaseImpact
                // is played when steamrolling ends.
                m_SteamrollLiftEffect.SchedulePhase ( CRCs.Effect.PhasePerform, int.MaxValue, 0f, 0f, null );

                if ( m_MoveSoundNode != null )
                {
                    m_MoveSoundNode.SetParameter ( s_SteamrollParameterName, 1f );
                }
            }
            else
            {
                // The impact phase ends the lift; its callback resets the lift and frees the
                // damage effect, and the null checks cover fields that DisposeVisuals has already
                // cleared.
                m_SteamrollLiftEffect.PlayPhase ( CRCs.Effect.PhaseImpact, 0f, 0f, delegate ( bool _bIsRollback )
                {
                    if ( m_SteamrollLiftEffect != null )
                    {
                        m_SteamrollLiftEffect.ResetPhase ();
                    }

                    if ( m_SteamrollDamageEffect != null )
                    {
                        m_SteamrollDamageEffect.Dispose ();
                        m_SteamrollDamageEffect = null;
                    }
                } );

                if ( m_MoveSoundNode != null )
                {
                    m_MoveSoundNode.SetParameter ( s_SteamrollParameterName, 0f );
                }
            }
        }

        /// <summary>
        /// The PlayHitAnimationOnce
        /// </summary>
        public override void PlayHitAnimationOnce ()
        {
            base.PlayHitAnimationOnce ();

            // A new shake is made only when no live one exists, so repeated hits do not stack
            // shakes.
            if ( m_ShakeEffect == null || m_ShakeEffect.IsDisposed )
            {
                m_ShakeEffect = new UnitShake ( View, this, 0.3f, 0.05f, 0.05f );
                View.AddViewEffect ( m_ShakeEffect, 0f );
            }
        }

        #endregion
    }
}
