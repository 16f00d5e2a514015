/*
 * Holds a tactical weapon's id and level, read from a stream as two 32-bit integers, eight bytes
 * in all.
 */
using System.IO;
using System.Runtime.Serialization;

namespace SimulationShared.Combat
{
  [DataContract(Name = "SimCombatTacticalWeaponSlot")]
  public class CombatTacticalWeaponSlot : IBinarySerializable
  {
    [DataMember]
    public int WeaponId { get; set; }

    [DataMember]
    public int WeaponLevel { get; set; }

    public void ReadBinaryStream(BinaryReader _reader)
    {
      this.WeaponId = _reader.ReadInt32();
      this.WeaponLevel = _reader.ReadInt32();

    }
  }
}
