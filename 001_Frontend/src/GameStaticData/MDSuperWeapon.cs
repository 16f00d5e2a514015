/*
 * Holds super-weapon definitions that XmlSerializer reads from static game data. A base record
 * keyed by ESuperWeaponType carries shared display visuals, and a nuke variant adds range, timing,
 * impact falloff, damage factors and effect-file settings. The type value is never read from XML;
 * each concrete class fixes it through its constructor, so a SuperWeaponNuke element always comes
 * back with WeaponType Nuke. The DefaultValue attributes must equal the field initializers,
 * because XmlSerializer omits matching values when writing and does not apply DefaultValue when
 * reading.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;

namespace GameStaticData
{
    [XmlType("SuperWeapon")]
    public class MDSuperWeapon : MDCollectionItem<ESuperWeaponType>
    {
        /// <summary>
        /// Kept out of both XML and runtime serialization, so its value comes only from the
        /// constructor chain below.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        public ESuperWeaponType WeaponType;
        public MDSuperWeaponVisuals Visuals;

        /// <summary>
        /// XmlSerializer uses this constructor for plain SuperWeapon elements, which therefore
        /// carry type None.
        /// </summary>
        public MDSuperWeapon()
        {
            WeaponType = ESuperWeaponType.None;
        }
        /// <summary>
        /// Protected so that only subclasses can fix the type; MDSuperWeaponNuke passes Nuke here.
        /// </summary>
        protected MDSuperWeapon(ESuperWeaponType _eType)
        {
            WeaponType = _eType;
        }
    }
    public class MDSuperWeaponVisuals
    {
        [Localize]
        public string Name;
        public string Icon;
    }





    [XmlType("SuperWeaponNuke")]
    public class MDSuperWeaponNuke : MDSuperWeapon
    {
        public MDSuperWeaponNuke()
            : base(ESuperWeaponType.Nuke)
        {
        }

        [DefaultValue(0)]
        public int NukeAttackRange;
        public MDSuperWeaponNukeVisuals VisualsNuke;

        [DefaultValue(10)]
        public int NukePrepareDurationSeconds = 10; // [s]
        [DefaultValue(1)]
        public int NukeCraterDurationMinutes = 1; // [min]

        [DefaultValue(3.5)]
        public Double ImpactRadius = 3.5;           // in map units
        [DefaultValue(0.6)]
        public Double ImpactAtRadiusOne = 0.6;      // 0..1
        [DefaultValue(0.2)]
        public Double ImpactAtRadiusMax = 0.2;      // 0..1

        [DefaultValue(1.0)]
        public Double DamageFactorBase = 1.0;
        [DefaultValue(0.8)]
        public Double DamageFactorFort = 0.8;
        [DefaultValue(0.7)]
        public Double DamageFactorOutpost = 0.7;
        [DefaultValue(0.6)]
        public Double DamageFactorCamp = 0.6;
        [DefaultValue(1.1)]
        public Double DamageFactorLevelDifference = 1.1;
    }
    public class MDSuperWeaponNukeVisuals
    {
        [ExternalFileReference]
        public string TargetValidEffect;
        [ExternalFileReference]
        public string TargetInvalidEffect;
        [ExternalFileReference]
        public string RangeDecal;
        [ExternalFileReference]
        public string IncomingEffect; // played at end of target cursor   
        [ExternalFileReference]
        public string LaunchEffect;
        [ExternalFileReference]
        public string ProjectileEffect; // flying [..PrepareTime] seconds long from source to target
        [ExternalFileReference]
        public string ImpactEffect;
        [ExternalFileReference]
        public string TargetEffect; // played on target after impact
        [ExternalFileReference]
        public string TargetOwnAllianceEffect; // played on own alliance members as target
        [ExternalFileReference]
        public string TargetAlliedAllianceEffect; // played on allied alliance member as target
    }
}
