/*
 * Fetches single game-state nodes from the server asynchronously and hands each one to the caller
 * as a parsed client object. Each Get method writes a binary key into a MemoryStream: a uint type
 * tag, then the node id as a long for every kind except server info, then an int 0. It passes
 * those bytes with includeChilds to DataManager.BeginFetchGameState. The completion delegate calls
 * EndFetchGameState, parses a non-null reply into a new shadow through the matching Read overload,
 * and passes that shadow's ClientObject to the caller's callback. Base, NPCBase and Alliance
 * requests go to their Legacy methods when Frontend.Version.UseOldVersion is set.
 */
namespace GameState
{
    using System;
    using System.IO;
    using GameState.Shadow;
    using SyraLin.Network;

    public static class GameStateAccess
    {
        /// <summary>
        /// Each callback receives the parsed client object, or null when EndFetchGameState returned
        /// no bytes.
        /// </summary>
        public delegate void GetAlliancesResult(IAlliance result);

        public delegate void GetBasesResult(IBase result);

        public delegate void GetNPCBasesResult(INPCBase result);

        public delegate void GetPlayersResult(IPlayer result);

        public delegate void GetServerInfoResult(IServerInfo result);

        /// <summary>
        /// A fetched node comes in the update record format: it is parsed into a new shadow, and
        /// the shadow's client object is handed out.
        /// </summary>
        private static BinaryReader Reader(byte[] data)
        {
            // The reader starts at the first byte of the reply, so ParseUpdateData sees the record
            // from its start.
            return new BinaryReader(new MemoryStream(data));
        }

        private static IServerInfo Read(Shadow.ServerInfo shadow, byte[] data)
        {
            // The shadow is created fresh for each reply, so ClientObject is read only after this
            // parse has filled it.
            shadow.ParseUpdateData(Reader(data), null);
            return shadow.ClientObject;
        }

        private static IPlayer Read(Shadow.Player shadow, byte[] data)
        {
            shadow.ParseUpdateData(Reader(data), null);
            // The reply carried the node; a reply without one is handed on as null.
            shadow.CommandResult = (int)GameStateServer.ECommandResult.CommandResult_Ok;
            return shadow.ClientObject;
        }

        private static IBase Read(Shadow.Base shadow, byte[] data)
        {
            shadow.ParseUpdateData(Reader(data), null);
            return shadow.ClientObject;
        }

        private static INPCBase Read(Shadow.NPCBase shadow, byte[] data)
        {
            shadow.ParseUpdateData(Reader(data), null);
            return shadow.ClientObject;
        }

        private static IAlliance Read(Shadow.Alliance shadow, byte[] data)
        {
            shadow.ParseUpdateData(Reader(data), null);
            return shadow.ClientObject;
        }

        /// <summary>
        /// The key has no id: just the type tag and a trailing int 0, 8 bytes in all.
        /// </summary>
        public static ICancelableAssyncResult GetServerInfoState(bool includeChilds, GetServerInfoResult result)
        {
            var output = new MemoryStream();
            var writer = new BinaryWriter(output);
            // The same tag value opens the path of the key built by
            // Tracker.CreateServerInfoTracker.
            writer.Write((uint) 1464110617);
            // A trailing int 0 follows the last path segment here, as it does in every key Tracker
            // builds.
            writer.Write((int) 0);
            // ToArray copies the bytes written so far. The caller's callback is invoked only from
            // inside the completion delegate, once the fetch ends.
            return Frontend.Data.DataManager.BeginFetchGameState(output.ToArray(), includeChilds, delegate(IAsyncResult asyncResult)
            {
                var responce = Frontend.Data.DataManager.EndFetchGameState(asyncResult);
                // A null reply reaches the callback as null with no parsing. Any other reply gets
                // its own new shadow.
                result((responce != null) ? Read(new Shadow.ServerInfo(), responce) : null);
            }, null);
        }

        /// <summary>
        /// Key: tag, player id as an 8-byte long, then int 0. For Players = 42 that is 4 + 8 + 4 =
        /// 16 bytes.
        /// </summary>
        public static ICancelableAssyncResult GetPlayersState(long Players, bool includeChilds, GetPlayersResult result)
        {
            var output = new MemoryStream();
            var writer = new BinaryWriter(output);
            writer.Write((uint) 3925047866);
            writer.Write((long) Players);
            writer.Write((int) 0);
            return Frontend.Data.DataManager.BeginFetchGameState(output.ToArray(), includeChilds, delegate(IAsyncResult asyncResult)
            {
                var responce = Frontend.Data.DataManager.EndFetchGameState(asyncResult);
                // The Player reader also marks the shadow's CommandResult as Ok.
                result((responce != null) ? Read(new Shadow.Player(), responce) : null);
            }, null);
        }

        public static ICancelableAssyncResult GetBasesState(long Bases, bool includeChilds, GetBasesResult result)
        {
            // With UseOldVersion set, the legacy method builds and sends the request and its
            // result is returned as is; nothing below runs.
            if (Frontend.Version.UseOldVersion)
            {
                return GetBasesStateLegacy(Bases, includeChilds, result);
            }
            var output = new MemoryStream();
            var writer = new BinaryWriter(output);
            // Same tag as the path in Tracker.CreateBasesTracker; the id follows as a long.
            writer.Write((uint) 3770287423);
            writer.Write((long) Bases);
            writer.Write((int) 0);
            return Frontend.Data.DataManager.BeginFetchGameState(output.ToArray(), includeChilds, delegate(IAsyncResult asyncResult)
            {
                var responce = Frontend.Data.DataManager.EndFetchGameState(asyncResult);
                result((responce != null) ? Read(new Shadow.Base(), responce) : null);
            }, null);
        }

        public static ICancelableAssyncResult GetNPCBasesState(long NPCBases, bool includeChilds, GetNPCBasesResult result)
        {
            // Same switch as for bases: the legacy method does all the work when UseOldVersion is
            // set.
            if (Frontend.Version.UseOldVersion)
            {
                return GetNPCBasesStateLegacy(NPCBases, includeChilds, result);
            }
            var output = new MemoryStream();
            var writer = new BinaryWriter(output);
            writer.Write((uint) 3585371361);
            writer.Write((long) NPCBases);
            writer.Write((int) 0);
            // The reply is parsed into an NPCBase shadow and its INPCBase client object is
            // returned.
            return Frontend.Data.DataManager.BeginFetchGameState(output.ToArray(), includeChilds, delegate (IAsyncResult asyncResult) 
            {
                var responce = Frontend.Data.DataManager.EndFetchGameState(asyncResult);
                result((responce != null) ? Read(new Shadow.NPCBase(), responce) : null);
            }, null);
        }

        public static ICancelableAssyncResult GetAlliancesState(long Alliances, bool includeChilds, GetAlliancesResult result)
        {
            // Same switch as for bases and NPC bases.
            if (Frontend.Version.UseOldVersion)
            {
                return GetAlliancesStateLegacy(Alliances, includeChilds, result);
            }
            var output = new MemoryStream();
            var writer = new BinaryWriter(output);
            // Same tag as the path in Tracker.CreateAlliancesTracker.
            writer.Write((uint) 804641485);
            writer.Write((long) Alliances);
            writer.Write((int) 0);
            return Frontend.Data.DataManager.BeginFetchGameState(output.ToArray(), includeChilds, delegate (IAsyncResult asyncResult) 
            {
                var responce = Frontend.Data.DataManager.EndFetchGameState(asyncResult);
                result((responce != null) ? Read(new Shadow.Alliance(), responce) : null);
            }, null);
        }

        /// <summary>
        /// Reached from GetBasesState when UseOldVersion is set, and callable directly. It writes
        /// the tag, the id and the trailing 0, and reads the reply into a Base shadow.
        /// </summary>
        public static ICancelableAssyncResult GetBasesStateLegacy(long Bases, bool includeChilds, GetBasesResult result)
        {
            var output = new MemoryStream();
            var writer = new BinaryWriter(output);
            writer.Write((uint) 3770287423);
            writer.Write((long) Bases);
            writer.Write((int) 0);
            return Frontend.Data.DataManager.BeginFetchGameState(output.ToArray(), includeChilds, delegate(IAsyncResult asyncResult)
            {
                var responce = Frontend.Data.DataManager.EndFetchGameState(asyncResult);
                result((responce != null) ? Read(new Shadow.Base(), responce) : null);
            }, null);
        }

        /// <summary>
        /// Reached from GetNPCBasesState when UseOldVersion is set. It sends the tag, id and
        /// trailing 0 and parses the reply into an NPCBase shadow.
        /// </summary>
        public static ICancelableAssyncResult GetNPCBasesStateLegacy(long NPCBases, bool includeChilds, GetNPCBasesResult result)
        {
            var output = new MemoryStream();
            var writer = new BinaryWriter(output);
            writer.Write((uint) 3585371361);
            writer.Write((long) NPCBases);
            writer.Write((int) 0);
            return Frontend.Data.DataManager.BeginFetchGameState(output.ToArray(), includeChilds, delegate(IAsyncResult asyncResult)
            {
                var responce = Frontend.Data.DataManager.EndFetchGameState(asyncResult);
                result((responce != null) ? Read(new Shadow.NPCBase(), responce) : null);
            }, null);
        }

        /// <summary>
        /// Reached from GetAlliancesState when UseOldVersion is set. It sends the tag, id and
        /// trailing 0 and parses the reply into an Alliance shadow.
        /// </summary>
        public static ICancelableAssyncResult GetAlliancesStateLegacy(long Alliances, bool includeChilds, GetAlliancesResult result)
        {
            var output = new MemoryStream();
            var writer = new BinaryWriter(output);
            writer.Write((uint) 804641485);
            writer.Write((long) Alliances);
            writer.Write((int) 0);
            return Frontend.Data.DataManager.BeginFetchGameState(output.ToArray(), includeChilds, delegate(IAsyncResult asyncResult)
            {
                var responce = Frontend.Data.DataManager.EndFetchGameState(asyncResult);
                result((responce != null) ? Read(new Shadow.Alliance(), responce) : null);
            }, null);
        }
    }
}
