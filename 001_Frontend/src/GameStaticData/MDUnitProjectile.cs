using System.ComponentModel;
using System.Xml.Serialization;

namespace GameStaticData
{
    [XmlType("UnitProjectile")]
    public class MDUnitProjectile : IXmlConvertable
    {
        //
        // Logic

        public bool IsInstant()
        {
            return this.IntMovementSpeed < 0;
        }

        //
        // Accessors

        public MDCollection<EUnitCategory, MDUnitCategoryDamage> Damages = new MDCollection<EUnitCategory, MDUnitCategoryDamage>();

        /// <summary>
        /// area of effect, 0 => direct hit, working
        /// </summary>
        [DefaultValue(0)]
        public double ImpactRange;

        /// <summary>
        /// movement speed in cui/s
        /// </summary>
        public double MovementSpeed;

        /// <summary>
        /// These integer copies of ImpactRange and MovementSpeed are not serialized and have to be
        /// derived before the simulation uses them.
        /// </summary>
        [XmlIgnore] public long IntImpactRange; // internal
        [XmlIgnore] public long IntMovementSpeed; // internal
    }
}
