namespace Frontend.View.Combat.VisEntities
{
    using global::Frontend.View.Combat.Effects;
    using SyraLin.Math;
    using SyraLin.Scene;
    using SimulationShared.Combat;
    using System;

    /// <summary>
    /// Defines the <see cref="VisWall" />
    /// </summary>
    public class VisWall : VisUnit
    {
        #region Fields

        private UnitShake m_ShakeEffect;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="VisWall"/> class.
        /// </summary>
        /// <param name="_view">The view<see cref="CombatView"/></param>
        /// <param name="_combatEntity">The _combatEntity<see cref="CombatEntity"/></param>
        public VisWall ( CombatView _view, CombatEntity _combatEntity )
            : base ( _view, _combatEntity, Vector3.Zero, false )
        {
            // Marks this unit as a wall so code checking Type can tell walls from other units.
            Type = EEntityType.Wall;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The Dispose
        /// </summary>
        public override void Dispose ()
        {
            base.Dispose ();
        }

        /// <summary>
        /// The DisposeVisuals
        /// </summary>
        public override void DisposeVisuals ()
        {
            if ( m_ShakeEffect != null )
            {
                m_ShakeEffect.Dispose ();
                m_ShakeEffect = null;
            }

            base.DisposeVisuals ();
        }

        /// <summary>
        /// The PlayHitAnimationOnce
        /// </summary>
        public override void PlayHitAnimationOnce ()
        {
            base.PlayHitAnimationOnce ();

            // One shake at a time: hits during a running shake are ignored visually.
            if ( m_ShakeEffect == null || m_ShakeEffect.IsDisposed )
            {
                m_ShakeEffect = new UnitShake ( View, this, 0.3f, 0.05f, 0.05f );
                View.AddViewEffect ( m_ShakeEffect, 0f );
            }
        }

        #endregion
    }
}
