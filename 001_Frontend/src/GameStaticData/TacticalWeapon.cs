/*
 * Describes XML-loaded tactical weapons: a base weapon with targets, range, energy costs per
 * activation, building requirements, visuals and research data, plus heal, damage and disable
 * subclasses. WeaponType is not serialized, so the constructor of the concrete class that gets
 * created decides it. The heal and damage getters read XmlIgnore arrays by a 1-based level,
 * checked against MDMain.Instance.Combat.MaxTacticalWeaponLevel. GetUnlockLevel reads global item
 * data through MDMain.Instance for weapons that need unlocking, and the Headquarters building
 * requirement otherwise.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace GameStaticData
{
    [XmlType("TWLevelData")]
    public class MDTacticalWeaponLevelData : MDIntCollectionItem
    {
        [DefaultValue(0.0)]
        public double DamageMin;

        [DefaultValue(0.0)]
        public double DamageMax;

        [DefaultValue(0.0)]
        public double HealAmountTotal;

        /// <summary>
        /// The initializer matches DefaultValue(-1), so an omitted element leaves -1.
        /// </summary>
        [DefaultValue(-1)]
        public int ResearchTimeSeconds = -1;

        //
        // Accessors

        public MDCollection<EResourceType, MDResourceAmount> ResearchResourceRequirements = new MDCollection<EResourceType, MDResourceAmount>();
    }

    [XmlType("TWTarget")]
    public class MDTacticalWeaponTarget
    {
        //
        // Data

        [XmlAttribute]
        public ECombatSide Side;
    }

    [XmlType("TacticalWeapon")]
    public class MDTacticalWeapon : MDCollectionItem<ETacticalWeapon>, IXmlConvertable
    {
        //
        // Ctors/Dtors

        public MDTacticalWeapon()
        {
            // XmlSerializer needs a public parameterless constructor; this one leaves the type as
            // None.
            WeaponType = ETacticalWeaponType.None;
        }

        protected MDTacticalWeapon(ETacticalWeaponType _eType)
        {
            // Only subclasses call this, each passing its own fixed ETacticalWeaponType.
            WeaponType = _eType;
        }


        //
        // Data

        [NonSerialized, XmlIgnore]
        public ETacticalWeaponType WeaponType;

        /// <summary>
        /// True if its a premium weapon that you have to research and unlock via quest.
        /// Otherwise level requirements in headquarters determine availibility.
        /// </summary>
        [DefaultValue(false)]
        public bool NeedsUnlock;

        /// <summary>
        /// Can face players enter the weapons or can they use InGameItems only.
        /// </summary>
        [DefaultValue(false)]
        public bool ItemUseOnly;     

        public MDTacticalWeaponTarget[] Targets;
        public double Range;

        [XmlIgnore]
        public int IntRange;

        /// <summary>
        /// Indexed by the number of previous activations; the last entry applies to every
        /// activation beyond the array.
        /// </summary>
        public int[] EnergyCostPerActivation;


        //
        // Logic

        public int GetUnlockLevel()
        {
            // The weapon's Id, cast to int, finds the first item in MDMain.Instance.Items that
            // unlocks it. That item's MDItemEffectUnlockTacticalWeapon supplies the level. When
            // there is no such item or effect, the method falls through to -1.
            if (NeedsUnlock)
            {
                MDItem item = MDMain.Instance.Items.FirstOrDefault(i => i.IsUnlockTacticalWeapon((int)Id));
                MDItemEffectUnlockTacticalWeapon effect;
                if (item != null && item.TryGetItemEffect(out effect))
                {
                    return effect.Level;
                }
            }
            else
            {
                // BuildingRequirements must contain a Headquarters entry, because its Level is
                // read directly.
                MDBuildingRequirement building = BuildingRequirements.GetByKey(EAspectType.Headquarters);
                return building.Level;
            }

            return -1;
        }

        public int GetActivationEnergyCost(int _iNumberOfPreviousActivations)
        {
            // Example with costs 10, 20, 40: zero previous activations cost 10, one costs 20, and
            // two or more cost 40. A negative count throws IndexOutOfRangeException, and the array
            // needs at least one entry.
            if (_iNumberOfPreviousActivations < 0)
            {
                throw new IndexOutOfRangeException();
            }
            else if (_iNumberOfPreviousActivations >= EnergyCostPerActivation.Length - 1)
            {
                return EnergyCostPerActivation[EnergyCostPerActivation.Length - 1];
            }
            else
            {
                return EnergyCostPerActivation[_iNumberOfPreviousActivations];
            }
        }


        //
        // Accessors

        public MDCollection<MDTacticalWeaponLevelData> LevelInformation = new MDCollection<MDTacticalWeaponLevelData>();
        /// <summary>
        /// Grouped by EAspectType; GetUnlockLevel reads the Headquarters entry.
        /// </summary>
        public MDCollection<EAspectType, MDBuildingRequirement> BuildingRequirements = new MDCollection<EAspectType, MDBuildingRequirement>();
        public MDTacticalWeaponVisuals Visuals = new MDTacticalWeaponVisuals();
        /// <summary>
        /// Points to a shared MDTacticalWeaponLevelInformationSet, with time and resource factors
        /// held on the reference.
        /// </summary>
        public MDTacticalWeaponLevelInformationSetReference LevelInformationSet;
    }

    [XmlType("TacticalHeal")]
    public class MDTacticalWeaponHeal : MDTacticalWeapon
    {
        //
        // Ctors/Dtors
        
        public MDTacticalWeaponHeal()
            : base(ETacticalWeaponType.Heal)
        {
            
        }


        //
        // Data

        [XmlIgnore]
        public long[] HealAmountByLevel;

        public int AmountHealPulses;
        public int PulseIntervalInSteps;

        //
        // Logic

        public long GetHealAmount(int _iLevel)
        {
            // Levels are 1-based, so level 3 reads index 2. Any level outside 1 to
            // MaxTacticalWeaponLevel throws ArgumentOutOfRangeException before indexing.
            // HealAmountByLevel is not read from XML and must hold an entry for each level before
            // this is called.
            if (_iLevel < 1 || _iLevel > MDMain.Instance.Combat.MaxTacticalWeaponLevel)
            {
                throw new ArgumentOutOfRangeException();
            }
            
            return HealAmountByLevel[_iLevel - 1];
        }


    }


    [XmlType("TacticalDamage")]
    public class MDTacticalWeaponDamage : MDTacticalWeapon
    {
        //
        // Ctors/Dtors
        public MDTacticalWeaponDamage()
            : base(ETacticalWeaponType.Damage)
        {

        }


        //
        // Data
        /// <summary>
        /// Pre calculated values mirroring the values from MDTacticalWeaponLevelData.DamageMin
        /// </summary>
        [XmlIgnore]
        public long[] DamageAmountMinByLevel;

        /// <summary>
        /// Pre calculated values mirroring the values from MDTacticalWeaponLevelData.DamageMax
        /// </summary>
        [XmlIgnore]
        public long[] DamageAmountMaxByLevel;

        //
        // Logic

        public long GetDamageMin(short _iLevel)
        {
            // Same 1-based mapping and range check as GetHealAmount, but over the short level and
            // DamageAmountMinByLevel.
            if (_iLevel < 1 || _iLevel > MDMain.Instance.Combat.MaxTacticalWeaponLevel)
            {
                throw new ArgumentOutOfRangeException();
            }

            return DamageAmountMinByLevel[_iLevel - 1];
        }

        /// <summary>
        /// Same as GetDamageMin, reading DamageAmountMaxByLevel.
        /// </summary>
        public long GetDamageMax(short _iLevel)
        {
            if (_iLevel < 1 || _iLevel > MDMain.Instance.Combat.MaxTacticalWeaponLevel)
            {
                throw new ArgumentOutOfRangeException();
            }

            return DamageAmountMaxByLevel[_iLevel - 1];
        }
    }

    [XmlType("TacticalDisable")]
    public class MDTacticalWeaponDisable : MDTacticalWeapon
    {
        public MDTacticalWeaponDisable()
            : base(ETacticalWeaponType.Disable)
        {

        }

        public int EffectDurationSteps;

        public int EffectDurationStepsMinimum;
        public int EffectDurationStepsDiminishingPerLevel;
    }

    public class MDTacticalWeaponVisuals
    {
        [Localize]
        public string DisplayNameLocaTag;

        [Localize]
        public string DescriptionLocaTag;

        [Localize]
        public string DescriptionShort;

		public int UIOrder;

        public String Icon;
        public String IconDisabled;
        public String IconCombat;
        public String IconCombatDisabled;
        public String IconResearch;

        [ExternalFileReference]
        public String ProjectileEffect;

        [ExternalFileReference]
        public String ImpactEffect;
    }

    [XmlType("TacticalWeaponLevelInformation")]
    public class MDTacticalWeaponLevelInformation : MDIntCollectionItem
    {
        /// <summary>
        /// Unlike MDTacticalWeaponLevelData, where it defaults to -1, this defaults to 0 and has no
        /// initializer.
        /// </summary>
        [DefaultValue(0)]
        public int ResearchTimeSeconds;

        public MDCollection<EResourceType, MDResourceAmount> ResearchResourceRequirements = new MDCollection<EResourceType, MDResourceAmount>();
    };

    [XmlType("TacticalWeaponLevelInformationSet")]
    public class MDTacticalWeaponLevelInformationSet : MDIntCollectionItem
    {
        //
        // Accessors

        public MDCollection<MDTacticalWeaponLevelInformation> LevelInformation = new MDCollection<MDTacticalWeaponLevelInformation>();
    };

    public class MDTacticalWeaponLevelInformationSetReference : MDReference<MDTacticalWeaponLevelInformationSet>
    {
        /// <summary>
        /// The initializer and DefaultValue both hold 1.0, so an omitted element leaves 1.0.
        /// </summary>
        [DefaultValue(1.0)]
        public double ResearchTimeSecondsFactor = 1.0;

        public MDCollection<EResourceType, MDResourceAmount> ResearchResourceRequirementsFactor = new MDCollection<EResourceType, MDResourceAmount>();
    }
}
