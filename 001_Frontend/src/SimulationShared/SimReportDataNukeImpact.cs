/*
 * Holds one nuke-impact report read from a versioned binary record. Deserialize wraps a byte array
 * in a BinaryReader and lets the constructor read it through ReadBinaryStream; null or empty input
 * gives null. Version 1 carries the timestamp, coordinate, nuke level and type, and the source
 * player and alliance with optional names. It then carries eleven Int16 counts of affected bases,
 * forts, NPC camps, outposts and POI forts, split into totals and enemy or friend shares. No
 * target player is read. The properties expose the fields unchanged.
 */
using System;
using System.IO;
using GameStaticData;
using SyraLin.Math;
using SimulationShared.Combat;

namespace SimulationShared {
    public class SimReportDataNukeImpact : IBinarySerializable {

        private DateTime m_TimeStamp;
        private IntVector2 m_NukeCoord;
        private byte m_iNukeLevel;
        private EPointOfInterestType m_eNukeType;
        private long m_iSourcePlayerId;
        private byte m_iSourcePlayerLevel;
        private string m_sSourcePlayerName;
        private long m_iSourceAllianceId;
        private string m_sSourceAllianceName;
        /// <summary>
        /// The totals and their enemy and friend splits are stored separately. Nothing in this
        /// class derives one from the others or checks that they add up.
        /// </summary>
        private short m_iAffectedBaseCount;
        private short m_iAffectedBaseCountEnemy;
        private short m_iAffectedBaseCountFriend;
        private short m_iAffectedFortCount;
        private short m_iAffectedFortCountEnemy;
        private short m_iAffectedFortCountFriend;
        /// <summary>
        /// NPC camps and outposts carry only an enemy count, with no total or friend figure.
        /// </summary>
        private short m_iAffectedNPCCampCountEnemy;
        private short m_iAffectedOutpostCountEnemy;
        private short m_iAffectedPOIFortCount;
        private short m_iAffectedPOIFortCountEnemy;
        private short m_iAffectedPOIFortCountFriend;


        /// <summary>
        /// The reader must sit on the version byte. The whole record is consumed here, before the
        /// constructor returns.
        /// </summary>
        public SimReportDataNukeImpact(BinaryReader _reader) {
            ReadBinaryStream(_reader);
        }

        /// <summary>
        /// Deserializes the SimReportDataNukeImpact stored in _data.
        /// </summary>
        public static SimReportDataNukeImpact Deserialize(byte[] _data) {
            // A null or empty array gives null. Disposing the reader also disposes the
            // MemoryStream it wraps.
            SimReportDataNukeImpact ret = null;
            if (_data != null && _data.Length > 0) {
                using (var reader = new BinaryReader(new MemoryStream(_data))) {
                    ret = new SimReportDataNukeImpact(reader);
                }
            }
            return ret;
        }

        public void ReadBinaryStream(BinaryReader _reader) {
            // Only version 1 is understood. Any other value consumes just this byte and leaves
            // every field at its default.
            var iVersion = _reader.ReadByte();
            if (iVersion == 1) {
                TimeStamp = DateTime.FromBinary(_reader.ReadInt64());
                // The coordinate is one Int32 handed whole to IntVector2. The nuke type byte is
                // cast to the enum without a range check.
                NukeCoord = new IntVector2(_reader.ReadInt32());
                NukeLevel = _reader.ReadByte();
                NukeType = (EPointOfInterestType)_reader.ReadByte();

                SourcePlayerId = _reader.ReadInt64();
                SourcePlayerLevel = _reader.ReadByte();
                // A false presence flag means no string follows, and the name keeps its existing
                // value, which is null on a fresh instance.
                if (_reader.ReadBoolean())
                    SourcePlayerName = _reader.ReadString();

                SourceAllianceId = _reader.ReadInt64();
                if (_reader.ReadBoolean())
                    SourceAllianceName = _reader.ReadString();

                // The eleven counts follow in exactly this order. Reading them in another order
                // would put the values into the wrong properties.
                AffectedBaseCount = _reader.ReadInt16();
                AffectedBaseCountEnemy = _reader.ReadInt16();
                AffectedBaseCountFriend = _reader.ReadInt16();
                AffectedFortCount = _reader.ReadInt16();
                AffectedFortCountEnemy = _reader.ReadInt16();
                AffectedFortCountFriend = _reader.ReadInt16();
                AffectedNPCCampCountEnemy = _reader.ReadInt16();
                AffectedOutpostCountEnemy = _reader.ReadInt16();
                AffectedPOIFortCount = _reader.ReadInt16();
                AffectedPOIFortCountEnemy = _reader.ReadInt16();
                AffectedPOIFortCountFriend = _reader.ReadInt16();
            }
        }

        public short AffectedBaseCount {
            get { return m_iAffectedBaseCount; }
            set { m_iAffectedBaseCount = value; }
        }

        public short AffectedBaseCountEnemy {
            get { return m_iAffectedBaseCountEnemy; }
            set { m_iAffectedBaseCountEnemy = value; }
        }

        public short AffectedBaseCountFriend {
            get { return m_iAffectedBaseCountFriend; }
            set { m_iAffectedBaseCountFriend = value; }
        }

        public short AffectedFortCount {
            get { return m_iAffectedFortCount; }
            set { m_iAffectedFortCount = value; }
        }

        public short AffectedFortCountEnemy {
            get { return m_iAffectedFortCountEnemy; }
            set { m_iAffectedFortCountEnemy = value; }
        }

        public short AffectedFortCountFriend {
            get { return m_iAffectedFortCountFriend; }
            set { m_iAffectedFortCountFriend = value; }
        }

        public short AffectedNPCCampCountEnemy {
            get { return m_iAffectedNPCCampCountEnemy; }
            set { m_iAffectedNPCCampCountEnemy = value; }
        }

        public short AffectedOutpostCountEnemy {
            get { return m_iAffectedOutpostCountEnemy; }
            set { m_iAffectedOutpostCountEnemy = value; }
        }

        public short AffectedPOIFortCount {
            get { return m_iAffectedPOIFortCount; }
            set { m_iAffectedPOIFortCount = value; }
        }

        public short AffectedPOIFortCountEnemy {
            get { return m_iAffectedPOIFortCountEnemy; }
            set { m_iAffectedPOIFortCountEnemy = value; }
        }

        public short AffectedPOIFortCountFriend {
            get { return m_iAffectedPOIFortCountFriend; }
            set { m_iAffectedPOIFortCountFriend = value; }
        }

        public IntVector2 NukeCoord {
            get { return m_NukeCoord; }
            set { m_NukeCoord = value; }
        }

        public byte NukeLevel {
            get { return m_iNukeLevel; }
            set { m_iNukeLevel = value; }
        }

        public EPointOfInterestType NukeType {
            get { return m_eNukeType; }
            set { m_eNukeType = value; }
        }

        public long SourceAllianceId {
            get { return m_iSourceAllianceId; }
            set { m_iSourceAllianceId = value; }
        }

        public string SourceAllianceName {
            get { return m_sSourceAllianceName; }
            set { m_sSourceAllianceName = value; }
        }

        public long SourcePlayerId {
            get { return m_iSourcePlayerId; }
            set { m_iSourcePlayerId = value; }
        }

        public byte SourcePlayerLevel {
            get { return m_iSourcePlayerLevel; }
            set { m_iSourcePlayerLevel = value; }
        }

        public string SourcePlayerName {
            get { return m_sSourcePlayerName; }
            set { m_sSourcePlayerName = value; }
        }

        public DateTime TimeStamp {
            get { return m_TimeStamp; }
            set { m_TimeStamp = value; }
        }

    }
}
