/*
 * Models projectiles in a step-based combat simulation. Each one records its source, its launch
 * step and an arrival step, which is the distance divided by the weapon's projectile speed. DoStep
 * does nothing until the simulation's current step reaches that arrival step. A targeted
 * projectile then damages its single target. A splash projectile damages each opposing unit
 * returned by a radius query around its target position. Both then raise the impact callback.
 */
using System.Collections.Generic;
using SimulationShared.Combat.Math;
using GameStaticData;
using SimulationShared.Combat;

namespace SimulationShared.Combat
{
    public abstract class CombatProjectile
    {
        public EProjectileType Type { get; private set; }
        public CombatEntity Source { get; private set; }
        public long StartStep { get; private set; }
        public long EndStep { get; protected set; }
        uint sceneId;
        internal uint SceneId { set{ sceneId=value;} }
        public int DamageMultiplier { get; private set; }
        protected long SourceHealthPercent { get; private set; }
        
        public delegate void ProjectileEventHandler(CombatProjectile _projectile);

        private ProjectileEventHandler Impact;

        protected void OnImpact(){
            if(Impact!=null){
                Impact(this);
            }
        }

        protected CombatProjectile(EProjectileType _eType, CombatEntity _source, long _iStartStep, int _iDamageMultiplier)
        {
            Type = _eType;
            Source = _source;
            StartStep = _iStartStep;
            DamageMultiplier = _iDamageMultiplier;
            // Without travel time the projectile lands on its launch step; subclasses move EndStep
            // only when the projectile speed is positive.
            EndStep = StartStep;
            // The source's health is captured at launch, so damage reflects its health when it
            // fired, not when the projectile lands.
            SourceHealthPercent = _source.HitpointsCurrentPercent;
        }

        public virtual void DoStep(CombatSimulation _simulation)
        {
        }
    }

    public class TargetedProjectile : CombatProjectile
    {
        public CombatEntity Target { get; private set; }

        public TargetedProjectile(CombatEntity _source, CombatEntity _target, long _iStartStep, int _iDamageMultiplier)
            : base(EProjectileType.Targeted, _source, _iStartStep, _iDamageMultiplier)
        {
            Target = _target;
            // This guard avoids dividing by zero. The integer division truncates: a distance of
            // 2550 at speed 100 lands 25 steps after launch.
            if (Source.MDUnit.Weapon.Projectile.IntMovementSpeed > 0)
                EndStep = StartStep + FixedPointVector2.GetDistance(_source.Center, _target.Center) / Source.MDUnit.Weapon.Projectile.IntMovementSpeed;
        }

        public override void DoStep(CombatSimulation _simulation)
        {
            if (_simulation.CombatStep >= EndStep)
            {
                long iTotalDamage = Source.MDUnit.Weapon.Projectile.Damages.GetByKey(Target.MDUnit.UnitCategory).GetDamageAmount(Source.Level) * MDMain.Instance.Combat.HpResolution;
                // Worked example: with base T=200 and multiplier 150, a SourceHealthPercent of
                // 10000 makes the halves sum to T*10000, which gives 300 damage. A value of 0
                // halves that to 150.
                long iSourceDamage = iTotalDamage * 10000 / 2;
                long iTargetHealthDamage = iTotalDamage * SourceHealthPercent / 2;					
                iTotalDamage = (iSourceDamage + iTargetHealthDamage) * DamageMultiplier / 10000 / 100;
                Target.DoDamage(iTotalDamage);
                OnImpact();
            }
        }
    }

    public class SplashProjectile : CombatProjectile
    {
        public FixedPointVector2 TargetPosition { get; private set; }

        public SplashProjectile(CombatEntity _source, FixedPointVector2 _targetPosition, long _iStartStep, int _iDamageMultiplier)
            : base(EProjectileType.Splash, _source, _iStartStep, _iDamageMultiplier)
        {
            TargetPosition = _targetPosition;
            if (Source.MDUnit.Weapon.Projectile.IntMovementSpeed > 0)
                EndStep = StartStep + FixedPointVector2.GetDistance(_source.Center, _targetPosition) / Source.MDUnit.Weapon.Projectile.IntMovementSpeed;
        }

        public override void DoStep(CombatSimulation _simulation)
        {
            if (_simulation.CombatStep >= EndStep)
            {
                // Units on Defense hit Offense; any other side hits Defense.
                ECombatSide eCombatSide = Source.MDUnit.Side == ECombatSide.Defense ? ECombatSide.Offense : ECombatSide.Defense;
                // The weapon's damage-table categories are passed as the unit-category filter.
                HashSet<CombatEntity> hashTargets = _simulation.SceneManager.GetUnitsInRadiusOptimized(TargetPosition,0,Source.MDUnit.Weapon.Projectile.IntImpactRange, eCombatSide,new HashSet<EUnitCategory>(Source.MDUnit.Weapon.Projectile.Damages.Keys), true);
                foreach (CombatEntity target in hashTargets)
                {
                    long iTotalDamage = Source.MDUnit.Weapon.Projectile.Damages.GetByKey(target.MDUnit.UnitCategory).GetDamageAmount(Source.Level) * MDMain.Instance.Combat.HpResolution;
                    long iSourceDamage = iTotalDamage * 10000 / 2;
                    long iTargetHealthDamage = iTotalDamage * SourceHealthPercent / 2;					
                    iTotalDamage = (iSourceDamage + iTargetHealthDamage) * DamageMultiplier / 10000 / 100;
                    target.DoDamage(iTotalDamage);
                }
                // This fires once after every target is processed, even when the query found none.
                OnImpact();
            }
        }
    }
	
    
}
