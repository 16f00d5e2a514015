/*
 * Describes a unit slot in combat and fills it from a binary stream, either through the versioned
 * constructor or through ReadBinaryStream. Most properties store either into private fields or
 * into matching Old* properties, chosen on every get and set by Frontend.Version.UseOldVersion, so
 * that flag must not change between writing and reading a value.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using GameStaticData;

namespace SimulationShared.Combat
{
public class CombatUnitSlot : IBinarySerializable
  {
    private long m_iIdDb;
    
    private int m_iSlotId;

    private int m_iMDUnitId;
    
    [DataMember]
    public int Amount { get; set; }
    
    private long m_iHitpointsMax;
    
    private int m_iLevel;
    
    private MDUnit m_mdUnit;

    /// <summary>
    /// Builds a slot from a stream whose layout depends on the format version; Amount is never read
    /// here and stays 0.
    /// </summary>
    public CombatUnitSlot(BinaryReader _reader, byte _iVersion)
    {
      IdDb = _reader.ReadInt64();
      SlotId = _reader.ReadInt32();
      MDUnitId = _reader.ReadInt32();
      // Versions below 14 hold an extra 32-bit value after the unit id that is skipped, so 32
      // bytes are read instead of 28.
      if(_iVersion < 14)
      {
        _reader.ReadInt32();
      }
      HitpointsMax = _reader.ReadInt64();
      Level = _reader.ReadInt32();

      // Looks up the static unit data by the id just read, so this must follow the MDUnitId
      // assignment.
      MDUnit = MDMain.Instance.Units.GetByKey((EUnitType)MDUnitId);
    }

    public long HitpointsMax
    {
      get
      {
        // When the flag is set the value lives in OldHitpointsMax and the private field is left
        // untouched; the other switching properties follow the same pattern.
        if (Frontend.Version.UseOldVersion)
        {
          return this.OldHitpointsMax;
        }
        else
        {
          return this.m_iHitpointsMax;
        }
      }
      set
      {
        if (Frontend.Version.UseOldVersion)
        {
        this.OldHitpointsMax = value;
        }
        else
        {
        this.m_iHitpointsMax = value;
        }
      }      
    }

    public long IdDb
    {
      get
      {
        if (Frontend.Version.UseOldVersion)
        {
          return this.OldIdDb;
        }
        else
        {
          return this.m_iIdDb;
        }
      }
      set
      {
        if (Frontend.Version.UseOldVersion)
        {
        this.OldIdDb = value;
        }
        else
        {
        this.m_iIdDb = value;
        }
      }
    }

    public int Level
    {
      get
      {
        if (Frontend.Version.UseOldVersion)
        {
          return this.OldLevel;
        }
        else
        {
          return this.m_iLevel;
        }
      }
      set
      {
        if (Frontend.Version.UseOldVersion)
        {
        this.OldLevel = value;
        }
        else
        {
        this.m_iLevel = value;
        }
      }
    }

    public MDUnit MDUnit
    {
      get { return this.m_mdUnit; }
      private set { this.m_mdUnit = value; }
    }

    public int MDUnitId
    {
      get
      {
        if (Frontend.Version.UseOldVersion)
        {
      return this.OldMDUnitId;
    }
        else
        {
          return this.m_iMDUnitId;
        }
      }
      set
      {
        if (Frontend.Version.UseOldVersion)
        {
        this.OldMDUnitId = value;
        }
        else
        {
        m_iMDUnitId = value;
        }
      }
    }

    public int SlotId
    {
      get
      {
        if (Frontend.Version.UseOldVersion)
        {
          return this.OldSlotId;
        }
        else
        {
          return this.m_iSlotId;
        }
      }
      set
      {
        if (Frontend.Version.UseOldVersion)
        {
        this.OldSlotId = value;
        }
        else
        {
        this.m_iSlotId = value;
        }
      }
    }
    public long OldIdDb { get; set; }
    public int OldSlotId { get; set; }
    public int OldMDUnitId { get; set; }
    public long OldHitpointsMax { get; set; }
    public int OldLevel { get; set; }


    public CombatUnitSlot() {}

    /// <summary>
    /// Reads a 32-byte layout in which Amount sits where versions below 14 hold the skipped value;
    /// MDUnit is not set here.
    /// </summary>
    public void ReadBinaryStream(BinaryReader _reader)
    {
      IdDb = _reader.ReadInt64();

      SlotId = _reader.ReadInt32();
      MDUnitId = _reader.ReadInt32();
      Amount = _reader.ReadInt32();
      HitpointsMax = _reader.ReadInt64();
      Level = _reader.ReadInt32();
    }
  }
}
