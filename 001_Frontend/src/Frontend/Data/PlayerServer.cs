/*
 * Value struct for one server entry and the account's player on it, including version, world mode,
 * visibility, online state and priority.
 */
using System;
using SimulationShared;

namespace Frontend.Data
{
    public struct PlayerServer
    {
        public long AccountId;
        public long ServerId;
        public string Name;
        public string Region;
        public string Language;
        public string Uri;
        public int ServerTechPower;
        public string PlayerName;
        public int PlayerLevel;
        public string LastSeen;
        public long AssetVersion;
        public EWorldMode WorldMode;
        /// <summary>
        /// Nullable, so a missing maintenance start is null rather than a sentinel date.
        /// </summary>
        public DateTime? MaintenanceStartDate;
        public bool Hidden;
        public bool Online;
        public int Priority;
        public int BinaryVersion;
    }
}
