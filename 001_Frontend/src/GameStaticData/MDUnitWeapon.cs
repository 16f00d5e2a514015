using System.ComponentModel;
using System.Xml.Serialization;

namespace GameStaticData
{
    [XmlType("UnitWeapon")]
    public class MDUnitWeapon : IXmlConvertable
    {
        //
        // Accessors

        /// <summary>
        /// attack range of the weapon in centi units (cui)
        /// </summary>
        public double AttackRangeMax;

        /// <summary>
        /// if you are within this range of an enemy, this weapon will not be effective against him, 0 => disabled
        /// </summary>
        [DefaultValue(0)]
        public double AttackRangeMin;

        /// <summary>
        /// aiming range of the weapon in centi units (cui), only used for aiming AI
        /// </summary>
        public double AimingRangeMax;

        /// <summary>
        /// aiming angle of the weapon in degree, only used for aiming AI
        /// </summary>
        public double AimingAngle;

        /// <summary>
        /// the maximum second/360 degree turn rate, only used for aiming AI
        /// </summary>
        public double AimingTurnRate;

        /// <summary>
        /// seconds between each shot, rounded up to the next full tick
        /// </summary>
        public double SecondPerShot;

        /// <summary>
        /// the aiming mode defines the destination defined by the aiming range and the direction and how the direction changes towards the destination direction in each step
        /// </summary>
        [DefaultValue(EAimingMode.TurnToTarget)]
        public EAimingMode AimingMode = EAimingMode.TurnToTarget;

        /// <summary>
        /// These integer values are not serialized and have to be derived from the double fields
        /// above before use.
        /// </summary>
        [XmlIgnore] public long IntAttackRangeMax; // internal
        [XmlIgnore] public long IntAttackRangeMin; // internal
        [XmlIgnore] public long IntAimingRangeMax; // internal
        [XmlIgnore] public long IntAimingAngle; // internal, relative to the heading of the weapon in degree
        [XmlIgnore] public long IntAimingTurnRate; // internal, turn rate for the weapon in fp degree per tick with SIMULATION_STEP_DURATION seconds per tick
        /// <summary>
        /// Derived from SecondPerShot and rounded up, so a fraction of a tick still costs a whole
        /// tick.
        /// </summary>
        [XmlIgnore] public int StepsPerShot; // internal, ticks between each shot, rounded up to the next full tick

        public MDUnitProjectile Projectile;
    }
}
