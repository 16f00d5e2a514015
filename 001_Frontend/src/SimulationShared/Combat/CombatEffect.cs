/*
 * Base class for timed combat effects that fire at a simulation step and then leave the scene.
 * DoStep runs once per step. When CombatStep reaches ImpactStep, it calls the pre-impact, impact
 * and post-impact hooks in that order, then removes the effect through SceneManager unless a hook
 * has moved ImpactStep past the current step. DoImpact collects targets, raises the Impact event
 * with them, then applies ImpactTarget to each. SceneManager must be assigned before the first
 * impact.
 */
using System;
using System.Collections.Generic;

namespace SimulationShared.Combat
{
    public abstract class CombatEffect
    {
        public ECombatEffectType EffectType { get; private set; }
        public CombatSceneManager SceneManager { get; internal set; }
        public UInt32 SceneId { get; internal set; }
		public event Action<CombatEffect, List<CombatEntity>> Impact;

        public Math.FixedPointVector2 Position { get; private set; }
        public Int64 CreateStep { get; protected set; }
        public Int64 ImpactStep { get; protected set; }

        protected CombatEffect(ECombatEffectType _eCombatEffectType, Math.FixedPointVector2 _position, Int64 _iCreateStep, Math.IntRandom _rnd)
        {
            EffectType = _eCombatEffectType;
            Position = _position;
            CreateStep = _iCreateStep;
            // Unless a subclass sets a later value, the effect hits on the first step processed at
            // or after creation.
            ImpactStep = CreateStep;
            Rnd = _rnd;
        }

        public void DoStep(CombatSimulation _simulation)
        {
            if (_simulation.CombatStep >= ImpactStep)
            {
                DoPreImpact(_simulation.CombatStep);
                DoImpact(_simulation.CombatStep);
                DoPostImpact(_simulation.CombatStep);
                // Checked again because DoPostImpact may push ImpactStep forward to schedule
                // another impact, which keeps the effect alive.
                if (_simulation.CombatStep >= ImpactStep)
                {
                    SceneManager.RemoveEffect(this);
                }
            }
        }
        public virtual void DoPreImpact(Int64 _iCurrentStep)
        {
        }
        public virtual void DoImpact(Int64 _iCurrentStep)
        {
            var targets = CollectTargets();
            OnImpact(targets);
            if (targets != null)
            {
                foreach (var targetUnit in targets)
                {
                    ImpactTarget(targetUnit, false);
                }
            }
        }
        public virtual void DoPostImpact(Int64 _iCurrentStep)
        {
        }

        public abstract List<CombatEntity> CollectTargets();

        public abstract void ImpactTarget(CombatEntity _combatEntity, bool _bRandomMinMaxDamage);
        protected void OnImpact(List<CombatEntity> _targets)
        {
            if (Impact != null)
            {
                Impact(this, _targets);
            }
        }

        protected Math.IntRandom Rnd { get; set; }
    }
}
