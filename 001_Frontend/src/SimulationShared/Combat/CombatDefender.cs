/*
 * Holds one defending unit's combat figures and fills them from a binary stream in a fixed field
 * order; the same members also carry DataMember attributes for data-contract serialization.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace SimulationShared.Combat
{
  [Serializable]
  [DataContract(Name = "SimCombatSetupEntity"),]
  public class CombatDefender : IBinarySerializable
  {
    [DataMember]
    public int MDUnitId { get; set; }

    [DataMember]
    public long UnitId { get; set; }

    [DataMember]
    public long HitpointsMax { get; set; }

    [DataMember]
    public long HitpointsCurrent { get; set; }
    
    [DataMember]
    public int Level { get; set; }
    
    [DataMember]
    public int PositionX { get; set; }

    [DataMember]
    public int PositionY { get; set; }
    
    [DataMember]
    public EBuildingState State { get; set; }
    
    /// <summary>
    /// Consumes 57 bytes in declaration order, except that the two loot values, declared after the
    /// enum, are read last; the writer must use the same order and widths.
    /// </summary>
    public void ReadBinaryStream(BinaryReader _reader)
    {
      MDUnitId = _reader.ReadInt32();
      UnitId = _reader.ReadInt64();
      HitpointsMax = _reader.ReadInt64();
      HitpointsCurrent = _reader.ReadInt64();
      Level = _reader.ReadInt32();
      PositionX = _reader.ReadInt32();
      PositionY = _reader.ReadInt32();
      // State takes a single byte; any value other than 0, 1 or 2 still casts, giving an enum
      // value with no named member.
      State = (EBuildingState)_reader.ReadByte();
      AvailableGrindLoot = _reader.ReadInt64();
      AvailableSpeedupLoot = _reader.ReadInt64();
    }

    public enum EBuildingState : byte
    {
      Complete = 0,
      InConstruction = 1,
      InUpgrade = 2
    }

    [DataMember]
    public long AvailableGrindLoot { get; set; }

    [DataMember]
    public long AvailableSpeedupLoot { get; set; }
  }
}
