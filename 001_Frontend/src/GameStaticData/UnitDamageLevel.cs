/*
 * Holds unit damage for each level for XML loading. MDUnitTypedDamage pairs a key, either a unit
 * category or a unit type, with LevelDamages from XML and an XmlIgnore long array that
 * GetDamageAmount reads.
 */
using System;
using System.Xml.Serialization;

namespace GameStaticData
{
    [XmlType("LevelDamage")]
    public class MDUnitTypeDamageLevelData : MDIntCollectionItem
    {
        public double Damage;
    }

    public class MDUnitTypedDamage<T> : MDCollectionItem<T>, IXmlConvertable
    {
        public MDCollection<MDUnitTypeDamageLevelData> LevelDamages = new MDCollection<MDUnitTypeDamageLevelData>();

        [XmlIgnore]
        public long[] DamageAmountByLevel;

        public long GetDamageAmount(int _iLevel)
        {
            // Levels are 1-based, so level 1 reads index 0. A level outside 1 to MaxUnitLevel
            // throws, with the level in the message.
            if (_iLevel < 1 || _iLevel > MDMain.Instance.Combat.MaxUnitLevel)
            {
                throw new ArgumentOutOfRangeException(String.Format("MDUnitTypedDamage.GetDamageAmount: level out of range (Level: {0})", _iLevel));
            }

            return DamageAmountByLevel[_iLevel - 1];
        }
    }

    [XmlType("DamageUnitCategory")]
    public class MDUnitCategoryDamage : MDUnitTypedDamage<EUnitCategory>
    {

    }

    [XmlType("DamageUnitType")]
    public class MDUnitTypeDamage : MDUnitTypedDamage<EUnitType>
    {

    }
}
