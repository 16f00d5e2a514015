/*
 * A tactical weapon effect that widens target collection and splits damage for the MOAB type. It
 * reuses TacticalWeaponEffect for timing and per-target effects. It overrides how targets are
 * gathered and, for DamageMOAB, which targets take random rather than full damage.
 */
using System;
using System.Collections.Generic;
using Game;

namespace SimulationShared.Combat
{
    public class CombatEffectItem : TacticalWeaponEffect
    {
        public CombatEffectItem(Math.FixedPointVector2 _position, GameStaticData.ETacticalWeapon _eWeapon, Int16 _iWeaponLevel, Int64 _iCreateStep, GameStaticData.MDStoryTacticalWeaponModifier _mdStoryModifier, Math.IntRandom _rnd)
            : base(_position, _eWeapon, _iWeaponLevel, _iCreateStep, _mdStoryModifier, _rnd) { }

        public override List<CombatEntity> CollectTargets()
        {
            var targets = new List<CombatEntity>(16);
            foreach (var targetSide in TacticalWeapon.Targets)
            {
                if (TacticalWeapon.IntRange > 0)
                {
                    targets.AddRange(SceneManager.GetUnitsInRadiusOptimized(Position, 0, TacticalWeapon.IntRange, targetSide.Side));
                }
                else
                {
                    // special case for range 0 meaning all units
                    foreach (var entity in SceneManager.AllEntities.Values)
                    {
                        // An entity matches when its side equals the target side, or when neither
                        // side is Offense, so any non-Offense target side picks up every
                        // non-Offense entity. The Contains check keeps an entity listed only once
                        // across several target sides.
                        if (targetSide.Side == entity.MDUnit.Side || targetSide.Side != GameStaticData.ECombatSide.Offense && entity.MDUnit.Side != GameStaticData.ECombatSide.Offense)
                        {
                            if (!targets.Contains(entity))
                                targets.Add(entity);
                        }
                    }
                }
            }
            return targets;
        }

        /// <summary>
        /// For DamageMOAB, the targets are shuffled with Rnd. The first max(1, count / 2) then take
        /// maximum damage and the rest take a random amount. For example, 5 targets give 2 full
        /// hits and 3 random ones, and a single target takes a full hit.
        /// </summary>
        public override void DoImpact(Int64 _iCurrentStep)
        {
            var targets = CollectTargets();
            OnImpact(targets);
            if (targets != null)
            {
                switch (TacticalWeapon.WeaponType)
                {
                    case GameStaticData.ETacticalWeaponType.DamageMOAB:
                        ListShuffle.IntRandomShuffle(targets, Rnd);
                        var amountUnitsHitByRandomMinMax = System.Math.Max(1, targets.Count / 2);
                        foreach (var targetUnit in targets)
                        {
                            ImpactTarget(targetUnit, amountUnitsHitByRandomMinMax <= 0);
                            amountUnitsHitByRandomMinMax--;
                        }
                        break;

                    default:
                        foreach (var targetUnit in targets)
                        {
                            ImpactTarget(targetUnit, false);
                        }
                        break;
                }
            }
        }
    }
}
