/*
 * Applies a tactical weapon from static data at a position, healing, damaging or disabling units
 * of its target sides within its range. Construction looks the weapon up in MDMain and sets the
 * first impact one playout duration after creation. DoPreImpact records the first impact step. For
 * heal weapons, DoPostImpact reschedules ImpactStep so the effect pulses several times before the
 * base class removes it. An optional story modifier raises heal and damage by a percentage and
 * lengthens disables.
 */
using System;
using System.Collections.Generic;
using Game;

namespace SimulationShared.Combat
{
    public class TacticalWeaponEffect : CombatEffect
    {
        /// <summary>
        /// Null until the first impact; the heal pulse window is measured from this step.
        /// </summary>
        private Int64? FirstImpactStep { get; set; }
        public Int16 WeaponLevel { get; private set; }
        public GameStaticData.MDTacticalWeapon TacticalWeapon { get; private set; }
        public GameStaticData.MDStoryTacticalWeaponModifier StoryModifier { get; private set; }
        public TacticalWeaponEffect(Math.FixedPointVector2 _position, GameStaticData.ETacticalWeapon _eWeapon, Int16 _iWeaponLevel, Int64 _iCreateStep, GameStaticData.MDStoryTacticalWeaponModifier _storyModifier, Math.IntRandom _rnd)
            : base(ECombatEffectType.TacticalWeaponEffect, _position, _iCreateStep, _rnd)
        {
            TacticalWeapon = GameStaticData.MDMain.Instance.TacticalWeapons.GetByKey(_eWeapon);
            WeaponLevel = _iWeaponLevel;
            // For example, an effect created at step 200 with a playout duration of 30 steps first
            // impacts at step 230.
            ImpactStep = CreateStep + GameStaticData.MDMain.Instance.Combat.PlayoutDurationTacticalWeapon;
            StoryModifier = _storyModifier;
        }

        public override List<CombatEntity> CollectTargets()
        {
            var targets = new List<CombatEntity>();
            foreach (var targetSide in TacticalWeapon.Targets)
            {
                targets.AddRange(SceneManager.GetUnitsInRadiusOptimized(Position, 0, TacticalWeapon.IntRange, targetSide.Side));
            }
            return targets;
        }

        public override void DoPreImpact(Int64 _iCurrentStep)
        {
            base.DoPreImpact(_iCurrentStep);
            if (FirstImpactStep == null)
                FirstImpactStep = _iCurrentStep;
        }
        public override void ImpactTarget(CombatEntity _entity, bool _bRandomMinMaxDamage)
        {
            switch (TacticalWeapon.WeaponType)
            {
                case GameStaticData.ETacticalWeaponType.Heal:
                    var healWeapon = TacticalWeapon as GameStaticData.MDTacticalWeaponHeal;
                    var amountHealLevel = healWeapon.GetHealAmount(WeaponLevel);
                    // Uses integer percentage math: heal 50 with a 20 percent bonus gives 50 × 120
                    // / 100 = 60. That total is then scaled by HpResolution and split evenly over
                    // the pulses; for example, 60 × 100 / 3 = 2000 per pulse.
                    if (StoryModifier != null)
                        amountHealLevel = (amountHealLevel * (100 + StoryModifier.BonusDamagePercent)) / 100;
                    _entity.DoHeal((GameStaticData.MDMain.Instance.Combat.HpResolution * amountHealLevel) / healWeapon.AmountHealPulses);
                    break;

                case GameStaticData.ETacticalWeaponType.Damage:
                case GameStaticData.ETacticalWeaponType.DamageMOAB:
                    var damageWeapon = TacticalWeapon as GameStaticData.MDTacticalWeaponDamage;
                    var amountDamageMax = damageWeapon.GetDamageMax(WeaponLevel);
                    // When chosen, the amount becomes the level's minimum plus Rnd.Next of the gap
                    // between max and min, replacing the maximum. The story bonus then applies to
                    // whichever amount results.
                    if (_bRandomMinMaxDamage)
                    {
                        var amountDamageMin = damageWeapon.GetDamageMin(WeaponLevel);
                        amountDamageMax = amountDamageMin + Rnd.Next((int)(damageWeapon.GetDamageMax(WeaponLevel) - amountDamageMin));
                    }
                    if (StoryModifier != null)
                        amountDamageMax = (amountDamageMax * (100 + StoryModifier.BonusDamagePercent)) / 100;
                    _entity.DoDamage(GameStaticData.MDMain.Instance.Combat.HpResolution * amountDamageMax);
                    break;

                case GameStaticData.ETacticalWeaponType.Disable:
                    var disableWeapon = TacticalWeapon as GameStaticData.MDTacticalWeaponDisable;
                    // Only targets above the weapon level shorten the disable; lower-level targets
                    // get the full duration. For example, with a base of 100 steps, 20 fewer per
                    // level and a minimum of 30, a target three levels higher gets 40, and one
                    // five or more levels higher gets 30.
                    var levelDiff = System.Math.Max(0, _entity.Level - WeaponLevel);
                    var disableDuration = disableWeapon.EffectDurationSteps;
                    if (StoryModifier != null)
                        disableDuration += StoryModifier.BonusDurationSteps;
                    var duration = System.Math.Max(disableWeapon.EffectDurationStepsMinimum, disableDuration - disableWeapon.EffectDurationStepsDiminishingPerLevel * levelDiff);
                    _entity.Disable(duration);
                    break;
            }
        }
        /// <summary>
        /// For example, take 3 pulses 10 steps apart, with the first impact at step 100. Steps 100
        /// and 110 each schedule the next pulse, and step 120 schedules none. The effect therefore
        /// heals at 100, 110 and 120 and is then removed.
        /// </summary>
        public override void DoPostImpact(Int64 _iCurrentStep)
        {
            base.DoPostImpact(_iCurrentStep);
            switch (TacticalWeapon.WeaponType)
            {
                case GameStaticData.ETacticalWeaponType.Heal:
                    var healWeapon = TacticalWeapon as GameStaticData.MDTacticalWeaponHeal;
                    // A new pulse is scheduled until (AmountHealPulses - 1) × PulseIntervalInSteps steps
                    // have passed since the first impact. When none is scheduled, DoStep removes
                    // the effect.
                    if (_iCurrentStep - FirstImpactStep.Value < (healWeapon.AmountHealPulses - 1) * healWeapon.PulseIntervalInSteps)
                        ImpactStep = _iCurrentStep + healWeapon.PulseIntervalInSteps;
                    break;
            }
        }
    }
}
