/*
 * Plays the visual side of a tactical weapon effect from the combat simulation. The constructor
 * picks a visual by weapon id, plays it at the effect position or across an area, and subscribes
 * to the simulation effect's Impact event. OnNextFrame moves the visual's progress from 0 to 1
 * over a duration taken from master data. OnImpact plays the impact visual, which disposes this
 * entity when it finishes, and gives heal or hit feedback to the targets. If the headquarters is
 * destroyed mid-playout, the entity plays the impact itself once progress reaches 1.
 */
using Frontend.Sound;
using Frontend.View.Camera;
using Frontend.View.Combat.Effects.TacticalWeapons;
using SimulationShared;
using SimulationShared.Combat;
using System;
using System.Collections.Generic;

namespace Frontend.View.Combat.VisEntities
{
    public class VisEffectTacticalWeapon : VisEntity
    {
        /// <summary>
        /// Set while the headquarters is destroyed before the playout has finished, so that
        /// OnNextFrame plays the impact itself once progress reaches 1.
        /// </summary>
        bool m_bNeedSelfImpact;
        /// <summary>
        /// Playout length in seconds: PlayoutDurationTacticalWeapon steps times SecondsPerStep. For
        /// example, 10 steps at 0.1 s per step gives 1 s.
        /// </summary>
        float m_Duration;
        /// <summary>
        /// The visual whose progress and impact this entity drives. It stays null for the two
        /// full-area items, which are handed to the view through AddViewEffect, so the progress and
        /// impact code skips them.
        /// </summary>
        private ITacticalWeaponEffect m_Effect;
        private float m_StartTime;
        TacticalWeaponEffect m_TacticalWeaponEffect;


        public VisEffectTacticalWeapon(CombatView _view, TacticalWeaponEffect _effect)
            : base(EEntityType.EffectTacticalWeapon, _view)
        {
            m_TacticalWeaponEffect = _effect;
            // Dispose removes this handler again.
            m_TacticalWeaponEffect.Impact += OnImpact;
            // Each weapon id gets its own visual. An id that is not listed here leaves m_Effect
            // null and shows nothing.
            switch (m_TacticalWeaponEffect.TacticalWeapon.Id)
            {
                case GameStaticData.ETacticalWeapon.TWDamageSmall:
                    Application.Instance.PlaySoundOnce(AudioEvents.ui_combat_play_out_tactical);
                    TacticalWeaponBombEffect tacticalWeaponBombEffectSmall = new TacticalWeaponBombEffect(_view);
                    tacticalWeaponBombEffectSmall.Play(View.ConvertSimulationPositionToWorldPosition(_effect.Position), _effect.TacticalWeapon.Visuals.ProjectileEffect);
                    m_Effect = tacticalWeaponBombEffectSmall;
                    break;
                case GameStaticData.ETacticalWeapon.TWDamageLarge:
                    Application.Instance.PlaySoundOnce(AudioEvents.ui_combat_play_out_tactical);
                    TacticalWeaponBombEffect tacticalWeaponBombEffectLarge = new TacticalWeaponBombEffect(_view);
                    tacticalWeaponBombEffectLarge.Play(View.ConvertSimulationPositionToWorldPosition(_effect.Position), _effect.TacticalWeapon.Visuals.ProjectileEffect);
                    m_Effect = tacticalWeaponBombEffectLarge;
                    break;
                case GameStaticData.ETacticalWeapon.TWHeal:
                    TacticalWeaponHealEffect tacticalWeaponHealEffect = new TacticalWeaponHealEffect(_view);
                    tacticalWeaponHealEffect.Play(View.ConvertSimulationPositionToWorldPosition(_effect.Position), _effect.TacticalWeapon.Visuals.ProjectileEffect);
                    m_Effect = tacticalWeaponHealEffect;
                    break;
                case GameStaticData.ETacticalWeapon.TWDisable:
                    // TWDisable reuses the bomb visual but plays no sound.
                    TacticalWeaponBombEffect tacticalWeaponBombEffect = new TacticalWeaponBombEffect(_view);
                    tacticalWeaponBombEffect.Play(View.ConvertSimulationPositionToWorldPosition(_effect.Position), _effect.TacticalWeapon.Visuals.ProjectileEffect);
                    m_Effect = tacticalWeaponBombEffect;
                    break;
                case GameStaticData.ETacticalWeapon.ItemDamageFullAreaMinMax:
					TacticalWeaponRocketCarpetEffect tacticalWeaponRocketCarpetFlyOver = new TacticalWeaponRocketCarpetEffect(_view);
					// The rocket carpet spans four grid cells over the ground area.
					tacticalWeaponRocketCarpetFlyOver.Play(View.GridResolution * 4, View.AreaGround, _effect.TacticalWeapon.Visuals.ProjectileEffect);
                    // Adds a camera shake driver timed 0.7 s after the current scene time.
                    View.Camera.AddDriver(new VisCameraDriverShake(2f, 1.25f, 0.04f), View.Scene.Timer.Time + 0.7f);
					View.AddViewEffect(tacticalWeaponRocketCarpetFlyOver, 0f);
					break;
                case GameStaticData.ETacticalWeapon.ItemDisableFullArea:
                    TacticalWeaponRocketCarpetEffect tacticalWeaponRocketCarpetEffect = new TacticalWeaponRocketCarpetEffect(_view);
                    // Same carpet as above, but it covers the base area and adds no camera shake.
                    tacticalWeaponRocketCarpetEffect.Play(View.GridResolution * 4, View.AreaBase, _effect.TacticalWeapon.Visuals.ProjectileEffect);
                    View.AddViewEffect(tacticalWeaponRocketCarpetEffect, 0f);
                    break;
            }

            m_Duration = (float)(GameStaticData.MDMain.Instance.Combat.PlayoutDurationTacticalWeapon * GameStaticData.MDMain.Instance.Combat.SecondsPerStep);
            // Progress in OnNextFrame is measured from this scene time.
            m_StartTime = View.Scene.Timer.Time;
        }

        public override void Dispose()
        {
            // The visual is released first, then the event subscription, and base cleanup runs
            // last.
            if (m_Effect != null)
            {
                m_Effect.Dispose();
                m_Effect = null;
            }

            // Unsubscribing keeps a later Impact from reaching a disposed entity.
            if (m_TacticalWeaponEffect != null)
            {
                m_TacticalWeaponEffect.Impact -= OnImpact;
                m_TacticalWeaponEffect = null;
            }
            base.Dispose();
        }

        public override void DisposeVisuals()
        {
            base.DisposeVisuals();
        }

        public override void OnNextFrame(float _deltaTime)
        {
            base.OnNextFrame(_deltaTime);

            float time = View.Scene.Timer.Time - m_StartTime;
            // Progress is clamped at 1. With a 1 s duration it is 0.5 after 0.5 s and stays 1
            // after 1.5 s.
            float progress = Math.Min(time / m_Duration, 1f);

            if (m_Effect != null)
            {
                m_Effect.Progress = progress;

                // The flag is set only while progress is below 1. Once progress hits 1, the else
                // branch runs a single time because it clears the flag.
                if (View.IsHeadquartersDestroyed && progress < 1f)
                {
                    m_bNeedSelfImpact = true;
                }
                else if (m_bNeedSelfImpact && progress >= 1f)
                {
                    // The completion callback checks IsDisposed because the impact from OnImpact
                    // may already have disposed this entity.
                    m_Effect.PlayImpact(m_TacticalWeaponEffect.TacticalWeapon.Visuals.ImpactEffect, () =>
                    {
                        if (!IsDisposed)
                            Dispose();
                    });
                    m_bNeedSelfImpact = false;
                }
            }
        }

        #region Events

        /// <summary>
        /// Handler for the simulation's Impact event. It plays the impact visual, which disposes
        /// this entity when done, and then gives feedback to each target.
        /// </summary>
        private void OnImpact(CombatEffect _effect, List<CombatEntity> _targets)
        {
            if (m_Effect != null)
            {
                m_Effect.PlayImpact(m_TacticalWeaponEffect.TacticalWeapon.Visuals.ImpactEffect, () =>
                {
                    if (!IsDisposed)
                        Dispose();
                });
            }

            // Only heal and the two damage weapons give feedback to each target. Disable and the
            // full-area items give none.
            switch (m_TacticalWeaponEffect.TacticalWeapon.Id)
            {
                case GameStaticData.ETacticalWeapon.TWHeal:
                    foreach (CombatEntity combatEntity in _targets)
                    {
                        // Targets are looked up by SceneId, and those with no visual entity are
                        // skipped.
                        VisEntity visEntity = View.GetEntityById(combatEntity.SceneId);
                        if (visEntity != null)
                        {
                            switch (visEntity.Type)
                            {
                                case EEntityType.UnitFormation:
                                    ((VisUnitFormation)visEntity).AddHealEffect();
                                    break;
                                case EEntityType.Unit:
                                // Walls are handled as VisUnit, the same as units.
                                case EEntityType.Wall:
                                    ((VisUnit)visEntity).AddHealEffect();
                                    break;
                            }
                        }
                    }
                    break;
                case GameStaticData.ETacticalWeapon.TWDamageSmall:
                // Both damage sizes play the same hit animation once per target.
                case GameStaticData.ETacticalWeapon.TWDamageLarge:
                    foreach (CombatEntity combatEntity in _targets)
                    {
                        VisEntity visEntity = View.GetEntityById(combatEntity.SceneId);
                        if (visEntity != null)
                        {
                            switch (visEntity.Type)
                            {
                                case EEntityType.UnitFormation:
                                    ((VisUnitFormation)visEntity).PlayHitAnimationOnce();
                                    break;
                                case EEntityType.Unit:
                                case EEntityType.Wall:
                                    ((VisUnit)visEntity).PlayHitAnimationOnce();
                                    break;
                            }
                        }
                    }
                    break;
            }
        }    
        #endregion
    }
}
