/*
 * Turns a byte buffer into a combat report: a leading format byte picks the layout, then a combat
 * result, a combat setup and two length-prefixed byte blobs are read in that order.
 */
using System.IO;

namespace SimulationShared.Combat
{
  public class CombatReportShared : IBinarySerializable
  {
    private byte[] m_traceData;
    public CombatSetup CombatSetup { get; set; }

    public SimCombatResult CombatResult { get; set; }

    public byte[] UserInteractionData { get; set; }

    public byte[] TraceData
    {
      set { m_traceData = value; }
    }

    public static CombatReportShared Deserialize(byte[] _data)
    {
      // Stays null for a null or empty buffer, so callers must check the result.
      CombatReportShared combatReportShared = null;
      if (_data != null && _data.Length > 0)
      {
        using (BinaryReader binaryReader = new BinaryReader((Stream) new MemoryStream(_data)))
        {
          combatReportShared = new CombatReportShared();
          combatReportShared.ReadBinaryStream(binaryReader);
        }
      }

      return combatReportShared;
    }

    public void ReadBinaryStream(BinaryReader _reader)
    {
      byte num = _reader.ReadByte();
      // Only formats 1 and 2 are read; any other byte returns at once, leaving the properties
      // unset.
      if (num < (byte) 1 || num > (byte) 2)
      {
        return;
      }
      // Format 1 has an extra 16-bit value before the result and another before the setup, each
      // read and discarded; format 2 has neither.
      if ((int) num < 2)
      {
        _reader.ReadInt16();
      }
      this.CombatResult = new SimCombatResult();
      this.CombatResult.ReadBinaryStream(_reader);
      if ((int) num < 2)
      {
        _reader.ReadInt16();
      }
      this.CombatSetup = new CombatSetup();
      this.CombatSetup.ReadBinaryStream(_reader);
      int count1 = _reader.ReadInt32();
      this.UserInteractionData = _reader.ReadBytes(count1);
      int count2 = _reader.ReadInt32();
      this.m_traceData = _reader.ReadBytes(count2);

    }
  }
}
