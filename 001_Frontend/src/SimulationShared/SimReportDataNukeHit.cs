/*
 * Holds one nuke-hit report and fills it from a versioned binary record. Deserialize wraps a byte
 * array in a BinaryReader and passes it to the constructor, which reads at once through
 * ReadBinaryStream; null or empty input gives null. The record starts with a version byte, and
 * only version 1 is parsed. Its fields come in a fixed order: timestamp, coordinate, nuke level
 * and type, source player and alliance, target player, a base-hit flag, two fort counts and two
 * resource-loss totals.
 */
using System;
using System.IO;
using GameStaticData;
using SyraLin.Math;
using SimulationShared.Combat;

namespace SimulationShared {
    public class SimReportDataNukeHit : IBinarySerializable {

        /// <summary>
        /// The fields mirror the record one to one, and ReadBinaryStream sets them through the
        /// properties below.
        /// </summary>
        private DateTime m_TimeStamp;
        private IntVector2 m_NukeCoord;
        private byte m_iNukeLevel;
        private EPointOfInterestType m_eNukeType;
        private long m_iSourcePlayerId;
        private byte m_iSourcePlayerLevel;
        private string m_sSourcePlayerName;
        private long m_iSourceAllianceId;
        private string m_sSourceAllianceName;
        private long m_iTargetPlayerId;
        private byte m_iTargetPlayerLevel;
        private string m_sTargetPlayerName;
        private bool m_bIsBaseHit;
        private short m_iAffectedFortCount;        
        private short m_iAffectedPOIFortCount;

        private long m_iResourceLostGrind;
        private long m_iResourceLostSpeedup;


        /// <summary>
        /// The reader must be positioned on the version byte. The constructor consumes the whole
        /// record and leaves the reader just past it.
        /// </summary>
        public SimReportDataNukeHit(BinaryReader _reader) {
            ReadBinaryStream(_reader);
        }

        /// <summary>
        /// Deserializes the SimReportDataNukeHit stored in _data.
        /// </summary>
        public static SimReportDataNukeHit Deserialize(byte[] _data) {
            SimReportDataNukeHit ret = null;
            if (_data != null && _data.Length > 0) {
                // The BinaryReader uses its default UTF-8 encoding for the names, and disposing it
                // also disposes the MemoryStream.
                using (var reader = new BinaryReader(new MemoryStream(_data))) {
                    ret = new SimReportDataNukeHit(reader);
                }
            }
            return ret;
        }

        public void ReadBinaryStream(BinaryReader _reader) {
            // Any version other than 1 consumes only this byte and leaves every field at its
            // default, so such a record reads as empty instead of failing.
            var iVersion = _reader.ReadByte();
            if (iVersion == 1) {
                // Stored as the Int64 form that DateTime.ToBinary produces, which keeps the
                // DateTimeKind.
                TimeStamp = DateTime.FromBinary(_reader.ReadInt64());
                // The coordinate arrives as one Int32 that is passed whole to the IntVector2
                // constructor.
                NukeCoord = new IntVector2(_reader.ReadInt32());
                NukeLevel = _reader.ReadByte();
                // The byte is cast to EPointOfInterestType without a range check, so values
                // outside the enum pass through unchanged.
                NukeType = (EPointOfInterestType)_reader.ReadByte();

                SourcePlayerId = _reader.ReadInt64();
                SourcePlayerLevel = _reader.ReadByte();
                // Each name is preceded by a presence flag. When the flag is false, no string
                // follows and the name keeps its current value, which is null on a new instance.
                if (_reader.ReadBoolean())
                    SourcePlayerName = _reader.ReadString();

                SourceAllianceId = _reader.ReadInt64();
                if (_reader.ReadBoolean())
                    SourceAllianceName = _reader.ReadString();

                TargetPlayerId = _reader.ReadInt64();
                TargetPlayerLevel = _reader.ReadByte();
                if (_reader.ReadBoolean())
                    TargetPlayerName = _reader.ReadString();

                // The tail has a fixed width: one Boolean, two Int16 counts, then two Int64
                // totals.
                IsBaseHit = _reader.ReadBoolean();
                AffectedFortCount = _reader.ReadInt16();
                AffectedPOIFortCount = _reader.ReadInt16();
                ResourceLostGrind = _reader.ReadInt64();
                ResourceLostSpeedup = _reader.ReadInt64();
            }
        }

        public short AffectedFortCount {
            get { return m_iAffectedFortCount; }
            set { m_iAffectedFortCount = value; }
        }

        public short AffectedPOIFortCount {
            get { return m_iAffectedPOIFortCount; }
            set { m_iAffectedPOIFortCount = value; }
        }

        public bool IsBaseHit {
            get { return m_bIsBaseHit; }
            set { m_bIsBaseHit = value; }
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

        public long ResourceLostGrind {
            get { return m_iResourceLostGrind; }
            set { m_iResourceLostGrind = value; }
        }

        public long ResourceLostSpeedup {
            get { return m_iResourceLostSpeedup; }
            set { m_iResourceLostSpeedup = value; }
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

        public long TargetPlayerId {
            get { return m_iTargetPlayerId; }
            set { m_iTargetPlayerId = value; }
        }

        public byte TargetPlayerLevel {
            set { m_iTargetPlayerLevel = value; }
        }

        public string TargetPlayerName {
            get { return m_sTargetPlayerName; }
            set { m_sTargetPlayerName = value; }
        }

        public DateTime TimeStamp {
            get { return m_TimeStamp; }
            set { m_TimeStamp = value; }
        }
    }
}
