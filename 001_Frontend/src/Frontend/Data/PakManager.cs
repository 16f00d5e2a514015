/*
 * Keeps local pak archives for a set of named packages in step with a server and works out, for an
 * asset version, which full and delta paks to load. Packages are registered under the folder set
 * by SetPakFolder. StartUpdatePaks posts the versions each enabled package can already build,
 * OnAssetRootArrived stores the returned file lists and active versions, and CheckDiskSpace then
 * either waits or queues downloads. GetPakChain walks from a target version back through delta
 * paks to a full pak, using entries inside bundled files, the package folder and a fallback
 * package. Background passes delete paks that no active version needs and fold deltas into new
 * full paks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using SyraLin.Network;
using SyraLin.Base;
using SyraLin.Storage;
using System.Runtime.CompilerServices;


namespace Frontend.Data
{
    /// <summary>
    /// All state is static and shared by the public calls, the server response callback and the
    /// thread-pool passes queued by StartRemoveUnusedFiles and StartMergeFiles.
    /// </summary>
    public static class PakManager
    {
        /// <summary>
        /// Root folder for all packages. Each package keeps its paks in a subfolder named after the
        /// package, for example &lt;root&gt;/&lt;package&gt;/F_12.pak for a full pak or
        /// &lt;root&gt;/&lt;package&gt;/D_12_10.pak for a delta that turns version 10 into 12.
        /// </summary>
        private static string s_PakFolder = string.Empty;
        /// <summary>
        /// Versions reported as active in the last server answer. It is null until an answer
        /// arrives, and the remove and merge passes return at once while it is null or empty.
        /// </summary>
        private static long[] s_ActiveVersions = null;
        /// <summary>
        /// Moves from None to WaitForUpdateList when a request is sent. It then becomes None,
        /// Error, WaitForFreeDiskSpace or TransferStarted depending on the answer and the disk
        /// check.
        /// </summary>
        private static ManagerState s_State = ManagerState.None;
        /// <summary>
        /// Entries read from bundled container files by AddInternalFiles. Each one points into its
        /// container through Offset and Length, and chain building looks at them before any loose
        /// file in a package folder.
        /// </summary>
        private static List<PakData> s_InternalFiles = new List<PakData>();
        /// <summary>
        /// Registered packages keyed by name; the same name is used as the subfolder under
        /// s_PakFolder.
        /// </summary>
        private static Dictionary<string, PakPackage> m_Packages = new Dictionary<string, PakPackage>();
        /// <summary>
        /// When set, StartUpdatePaks does nothing, and the chain and size lookups return null or
        /// zero.
        /// </summary>
        private static bool s_PassiveMode = false;
        /// <summary>
        /// Set by StartDownload in UTC each time downloads are queued.
        /// </summary>
        private static DateTime m_DownloadStartTime;

        /// <summary>
        /// WaitForFreeDiskSpace is left only by calling CheckDiskSpace or StartDownload again.
        /// StartUpdatePaks is refused in every state except None and Error.
        /// </summary>
        public enum ManagerState
        {
            None,
            WaitForUpdateList,
            WaitForFreeDiskSpace,
            TransferStarted,
            Error,
        }

        public static ManagerState State { get { return s_State; } }

        /// <summary>
        /// Registration settings of one package plus the file list the server returned for it.
        /// Priority and state changes are forwarded to DownloadManager2 for each listed file URL.
        /// </summary>
        public class PakPackage
        {
            /// <summary>
            /// Active and Preload packages get files queued. Preload passes a flag to the download
            /// manager. Invalid and Passiv cancel their queued files. The GetPakChain overload that
            /// takes no package name uses only Active packages.
            /// </summary>
            public enum State
            {
                Invalid,
                Active,
                Passiv,
                Preload,
            }

            private string m_Name;
            private int m_Priority;
            private State m_State = State.Active;
            private string m_Fallback;
            /// <summary>
            /// Null until OnAssetRootArrived hands over the server list, so every lookup below
            /// reports nothing found before the first answer.
            /// </summary>
            private UpdateResult.File[] m_Files;

            public PakPackage(string name, int priority, State state, string fallback)
            {
                m_Name = name;
                m_Priority = priority;
                m_State = state;
                m_Fallback = fallback;
            }

            /// <summary>
            /// Returns false only when both priority and state are unchanged. A true result means
            /// the new settings were stored, and, once files are known, pushed to the download
            /// manager.
            /// </summary>
            internal bool Update(int priority, State state)
            {
                if (priority == m_Priority && state == m_State)
                    return false;

                m_Priority = priority;
                m_State = state;

                // Before a server list exists only the settings change; they take effect later
                // when StartDownload queues files.
                if (m_Files == null)
                    return true;

                // Any other state value would fall through the switch, leaving queued files as
                // they are.
                switch(m_State)
                {
                    case State.Invalid:
                    case State.Passiv:
                        for (int i = 0; i < m_Files.Length; i++)
                            DownloadManager2.CancelFile(m_Files[i].url);
                        break;
                    case State.Active:
                    case State.Preload:
                        for (int i = 0; i < m_Files.Length; i++)
                            DownloadManager2.UpdateFile(m_Files[i].url, m_Priority, m_State == State.Preload);
                        break;
                }
                return true;
            }

            internal void SetFiles(UpdateResult.File[] files)
            {
                m_Files = files;
            }

            public State LoadState { get { return m_State; } }
            public string Fallback { get { return m_Fallback; } }

            /// <summary>
            /// Looks for a listed file whose URL ends with the given name plus ".pak". It reports
            /// that file's listed size and the bytes already transferred, or zeros and false when
            /// no URL matches.
            /// </summary>
            internal bool CheckFullPak(string fullFile, out long size, out long transfered)
            {
                // For example, "F_12" becomes "F_12.pak", which matches a URL such as
                // ".../F_12.pak".
                fullFile += ".pak";
                if (m_Files == null)
                {
                    size = 0;
                    transfered = 0;
                    return false;
                }

                for (int i = 0; i < m_Files.Length; i++)
                {
                    if (m_Files[i].url.EndsWith(fullFile))
                    {
                        size = m_Files[i].size;
                        transfered = DownloadManager2.GetProgress(m_Files[i].url);
                        return true;
                    }
                }
                size = 0;
                transfered = 0;
                return false;
            }

            /// <summary>
            /// Finds a listed URL containing a delta prefix such as "D_12_". It parses the version
            /// after the last underscore into nextVersion and returns its size and progress. An
            /// unparsable suffix counts as not found, and nextVersion is left unchanged.
            /// </summary>
            internal bool CheckDeltaPak(string deltaFile, out long size, ref long nextVersion, out long transfered)
            {
                if (m_Files == null)
                {
                    size = 0;
                    transfered = 0;
                    return false;
                }

                for (int i = 0; i < m_Files.Length; i++)
                {
                    if (m_Files[i].url.Contains(deltaFile))
                    {
                        int index = m_Files[i].url.LastIndexOf('_');
                        // The length drops the four characters of ".pak". For ".../D_12_10.pak",
                        // the text after the last '_' is "10.pak", so "10" is parsed.
                        string version = m_Files[i].url.Substring(index + 1, m_Files[i].url.Length - index - 5);
                        long to;
                        if (long.TryParse(version, out to) == false)
                        {
                            size = 0;
                            transfered = 0;
                            return false;
                        }

                        nextVersion = to;
                        size = m_Files[i].size;
                        transfered = DownloadManager2.GetProgress(m_Files[i].url);
                        return true;
                    }
                }
                size = 0;
                transfered = 0;
                return false;
            }

            /// <summary>
            /// Same matching as CheckFullPak, but it marks the found URL as allowed on metered
            /// connections instead of reading progress.
            /// </summary>
            internal bool AllowMeteredFullPak(string fullFile)
            {
                fullFile += ".pak";
                if (m_Files == null)
                    return false;

                for (int i = 0; i < m_Files.Length; i++)
                {
                    if (m_Files[i].url.EndsWith(fullFile))
                    {
                        DownloadManager2.AllowMetered(m_Files[i].url);
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Same matching and parsing as CheckDeltaPak. The URL is marked metered-allowed only
            /// when the version parses, and then nextVersion moves to that version.
            /// </summary>
            internal bool AllowMeteredDeltaPak(string deltaFile, ref long nextVersion)
            {
                if (m_Files == null)
                    return false;

                for (int i = 0; i < m_Files.Length; i++)
                {
                    if (m_Files[i].url.Contains(deltaFile))
                    {
                        int index = m_Files[i].url.LastIndexOf('_');
                        string version = m_Files[i].url.Substring(index + 1, m_Files[i].url.Length - index - 5);
                        long to;
                        if (long.TryParse(version, out to) == false)
                        {
                            return false;
                        }

                        DownloadManager2.AllowMetered(m_Files[i].url);
                        nextVersion = to;
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Sums the listed size of every server file, whether or not a copy is already on disk;
            /// zero before the list arrives.
            /// </summary>
            internal long GetDownloadSize()
            {
                if (m_Files == null)
                    return 0;

                long size = 0;
                for (int i = 0; i < m_Files.Length; i++)
                    size += m_Files[i].size;
                return size;
            }

            /// <summary>
            /// Queues every listed file that is not yet on disk and returns the bytes queued.
            /// Packages that are not Active or Preload queue nothing and return zero.
            /// </summary>
            internal long StartDownload(string pakFolder)
            {
                if (m_State != State.Active && m_State != State.Preload)
                    return 0;

                long size = 0;
                if (m_Files != null)
                {
                    int priority = m_Files.Length;

                    foreach(UpdateResult.File file in m_Files)
                    {
                        // Takes the text after the last '/' of the URL as the local file name.
                        string name = file.url.Substring(file.url.LastIndexOf("/") + 1, file.url.Length - file.url.LastIndexOf("/") - 1);
                        string path = Path.Combine(s_PakFolder, m_Name, name);
                        // Files already present are skipped and do not use up a priority slot.
                        if (!File.Exists(path))
                        {
                            // The package priority fills the high bits and a counter that falls
                            // from the file count fills the low 16 bits, so earlier files rank
                            // higher. With package priority 3 and two missing files, the first is
                            // queued as (3<<16)|2 = 196610 and the second as 196609.
                            DownloadManager2.AddFile(file.url, path, m_Priority << 16 | priority, m_State == State.Preload);
                            --priority;
                            size += file.size;
                        }
                    }
                }

                return size;
            }
        }

        /// <summary>
        /// A delta step read from a local file name or an internal entry. The constructor takes To
        /// first, matching the "D_to_from" order in file names.
        /// </summary>
        private struct DeltaEntry
        {
            public long From;
            public long To;

            public DeltaEntry(long to, long from)
            {
                From = from;
                To = to;
            }
        }

        /// <summary>
        /// Shape of the JSON answer to StartUpdatePaks: the active versions plus one file list per
        /// package name.
        /// </summary>
        public class UpdateResult
        {
            public class File
            {
                public string url;
                public long size;
                /// <summary>
                /// Overwritten on arrival with the name of the package whose list contains the
                /// file.
                /// </summary>
                public string package;
            }

            public class Pacakge
            {
                public string name;
                public File[] files;
            }
            
            public long[] active_Versions;
            public Pacakge[] packages;
        }

        /// <summary>
        /// Must run before AddPackage, because package folders are combined with this path when
        /// they are created.
        /// </summary>
        public static void SetPakFolder(string path)
        {
            s_PakFolder = path;
            if (!Directory.Exists(s_PakFolder))
                Directory.CreateDirectory(s_PakFolder);
        }

        /// <summary>
        /// Creates the package's subfolder if it is missing. A name that is already registered
        /// makes Dictionary.Add throw before any folder is touched.
        /// </summary>
        public static void AddPackage(string name, int priority, PakPackage.State state, string fallback = null)
        {
            m_Packages.Add(name, new PakPackage(name, priority, state, fallback));
            string packageFolder = Path.Combine(s_PakFolder, name);
            if (!Directory.Exists(packageFolder))
                Directory.CreateDirectory(packageFolder);
        }

        /// <summary>
        /// Returns false for an unknown name or for unchanged settings; otherwise it returns the
        /// result of PakPackage.Update.
        /// </summary>
        public static bool UpdatePackage(string name, int priority, PakPackage.State state)
        {
            PakPackage package;
            if(!m_Packages.TryGetValue(name, out package))
            {
                return false;
            }

            return package.Update(priority, state);
        }

        /// <summary>
        /// Delegates are created once and reused for every request and thread-pool item.
        /// </summary>
        private static SyraLin.Network.CommunicationManager.ResponseDelegate m_UpdateCallback;
        private static WaitCallback m_RemoveCallback;
        private static WaitCallback m_MergeCallback;

        /// <summary>
        /// Serialized to JSON as the request body: one entry per Active or Preload package with the
        /// versions it can already build locally.
        /// </summary>
        private struct UpdateRequest
        {
            public struct Package
            {
                public string name;
                public long[] versions;
            };
            public Package[] packages;
        }


        /// <summary>
        /// Scans one folder for container files that carry a pak index at their end and adds every
        /// indexed entry to s_InternalFiles. A missing folder adds nothing. A file that fails to
        /// read is skipped, but entries it yielded before the failure stay in the list.
        /// </summary>
        public static void AddInternalFiles(string path)
        {
            try
            {
                if (!Directory.Exists(path))
                    return;

                foreach (string file in Directory.EnumerateFiles(path))
                {
                    try
                    {
                        using (FileStream reader = new FileStream(file, FileMode.Open, FileAccess.Read))
                        {
                            BinaryReader BinaryReader = new BinaryReader(reader);
                            // The last eight bytes must hold a fixed marker value. The eight bytes
                            // before them hold the offset where the index starts.
                            reader.Seek(reader.Length - 8, SeekOrigin.Begin);
                            long typeOffset = BinaryReader.ReadInt64();
                            if (typeOffset != -22589789660337217L)
                                continue;
                            reader.Seek(reader.Length - 16, SeekOrigin.Begin);
                            long start = BinaryReader.ReadInt64();
                            reader.Seek(start, SeekOrigin.Begin);

                            int serializationId = BinaryReader.ReadInt32();
                            // Only index layout 2 is read; a file with any other value is skipped.
                            if (serializationId != 2)
                                continue;

                            int count = BinaryReader.ReadInt32();
                            for (int i = 0; i < count; i++)
                            {
                                string filePath = BinaryReader.ReadString();
                                long fromVersion = BinaryReader.ReadInt64();
                                long toVersion = BinaryReader.ReadInt64();
                                long offset = BinaryReader.ReadInt64();
                                long length = BinaryReader.ReadInt64();
                                // Each record holds a string, from and to versions, and an offset
                                // and length inside the container. The string is stored as the
                                // entry's Package, and the container file becomes its Path.
                                s_InternalFiles.Add(new PakData(file, filePath, fromVersion, toVersion, offset, length, true));
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Sends the locally buildable versions of every Active or Preload package and registers
        /// OnAssetRootArrived for the answer. Passing true appends a query flag to the request URL.
        /// </summary>
        public static void StartUpdatePaks(bool _addHiddenAssets)
        {
            if (s_PassiveMode)
                return;

            // A request or transfer is already under way, so a second call is ignored until Reset
            // or an answer moves the state back to None or Error.
            if (s_State != ManagerState.None && s_State != ManagerState.Error)
                return;

            // The URL is built from the configured assets server (with a built-in default), a
            // fixed path segment and the build number from Version.Build.
            string serverPath = 
                string.Format("{0}/4/updates/{1}/{2}", 
                SyraLin.Config.ConfigManager.GetValue<string>("Server", "Assets", "https://assets.example/Portal/Service.svc"), 
                "wotan-prod", 
                Version.Build);

            if (_addHiddenAssets)
                serverPath += "?addHidden=true";

            UpdateRequest request;
            int count = 0;
            // The first pass only counts matching packages so the array can be sized. The second
            // pass fills it, walking the same unmodified dictionary in the same order.
            foreach (PakPackage package in m_Packages.Values)
            {
                switch (package.LoadState)
                {
                    case PakPackage.State.Active:
                    case PakPackage.State.Preload:
                        ++count;
                        break;
                }
            }
            request.packages = new UpdateRequest.Package[count];

            
            int index = 0;
            foreach (KeyValuePair<string, PakPackage> pair in m_Packages)
            {
                switch (pair.Value.LoadState)
                {
                    case PakPackage.State.Active:
                    case PakPackage.State.Preload:
                        request.packages[index].name = pair.Key;
                        // An empty array is sent when the package has neither local nor internal
                        // paks.
                        request.packages[index].versions = GetAssetVersions(pair.Key);
                        ++index;
                        break;
                }
            }

            {
                string message = JsonConvert.SerializeObject(request);

                // Set before sending, so a call made while the request is pending is rejected by
                // the state check above.
                s_State = ManagerState.WaitForUpdateList;

                if (m_UpdateCallback == null)
                    m_UpdateCallback = OnAssetRootArrived;

                SyraLin.Network.CommunicationManager.SendRequest(serverPath, Encoding.UTF8.GetBytes(message), m_UpdateCallback);
            }
        }

        public static void CheckDiskSpace()
        {
            long freeSpace = GetFreeDiskSpace();
            long requiredSpace = GetDownloadFreeSpaceSize();
            if (requiredSpace > freeSpace)
            {
                s_State = ManagerState.WaitForFreeDiskSpace;
            }
            else
            {
                StartDownload();
            }
        }

        public static long GetFreeDiskSpace() 
        {
            return LocalStorageProvider.GetFreeSpace(s_PakFolder);
        }

        /// <summary>
        /// A null body or an error sets Error, so StartUpdatePaks may retry. An empty body leaves
        /// the state as it is. Otherwise the file lists go to their packages and the disk check
        /// follows.
        /// </summary>
        private static void OnAssetRootArrived(byte[] result, Exception error)
        {
            if (result != null && error == null)
            {
                string info = Encoding.UTF8.GetString(result, 0, result.Length);
                if (!string.IsNullOrEmpty(info))
                {
                    bool hasDownloads = false;
                    UpdateResult ur = Newtonsoft.Json.JsonConvert.DeserializeObject<UpdateResult>(info);
                    if (ur.packages != null)
                    {
                        foreach (UpdateResult.Pacakge p in ur.packages)
                        {
                            // Each file is tagged with its package name before the list is handed
                            // over.
                            if (p.files != null)
                            {
                                for (int i = 0; i < p.files.Length; i++)
                                    p.files[i].package = p.name;
                            }

                            PakPackage package;
                            // Lists for package names that were never registered are dropped. Only
                            // a registered package with at least one file counts as having
                            // downloads.
                            if(m_Packages.TryGetValue(p.name, out package))
                            {
                                if (p.files != null && p.files.Length > 0)
                                    hasDownloads = true;
                                package.SetFiles(p.files);
                            }
                        }
                    }

                    // Kept for StartRemoveUnusedFiles and StartMergeFiles, which build chains for
                    // each of these versions.
                    s_ActiveVersions = ur.active_Versions;
                    if (!hasDownloads)
                    {
                        s_State = ManagerState.None;
                    }
                    else
                    {
                        CheckDiskSpace();
                    }
                }
            }
            else
            {
                s_State = ManagerState.Error;
            }
        }

        /// <summary>
        /// Only a finished or abandoned transfer is cleared. Any other state, such as waiting for
        /// disk space or an error, is kept.
        /// </summary>
        public static void Reset()
        {
            if (s_State == ManagerState.TransferStarted)
                s_State = ManagerState.None;
        }

        /// <summary>
        /// Marks the transfer as started even when nothing needs downloading. The start report is
        /// sent only when at least one byte was queued.
        /// </summary>
        public static void StartDownload()
        {
            m_DownloadStartTime = DateTime.UtcNow;
            s_State = ManagerState.TransferStarted;

            long size = 0;
            foreach (PakPackage package in m_Packages.Values)
                size += package.StartDownload(s_PakFolder);

            if (size > 0)
                UserTracking.ReportPakDownloadStart(size);
        }

        public static long GetDownloadSize()
        {
            long size = 0;
            foreach (PakPackage package in m_Packages.Values)
                size += package.GetDownloadSize();
            return size;
        }

        /// <summary>
        /// Asks for 2.2 times the listed download size; a 100,000,000 byte list requires
        /// 220,000,000 bytes free.
        /// </summary>
        public static long GetDownloadFreeSpaceSize()
        {
            return (long)(2.2f * GetDownloadSize());
        }

        public static DateTime DownloadStartTime { get { return m_DownloadStartTime; } }

        /// <summary>
        /// Returns every version the package can already build, in no particular order. Full
        /// versions come from internal entries with FromVersion 0 and from F_ files. Delta steps
        /// from internal entries and D_ files then extend that set.
        /// </summary>
        public static long[] GetAssetVersions(string package)
        {
            HashSet<long> assetVersions = new HashSet<long>();

            string folder = Path.Combine(s_PakFolder, package);

            List<DeltaEntry> deltaList = new List<DeltaEntry>();

            foreach (PakData data in s_InternalFiles)
            {
                if (data.Package == package)
                {
                    // A FromVersion of 0 marks a full pak, which gives its version directly
                    // without needing another pak.
                    if (data.FromVersion == 0)
                    {
                        assetVersions.Add(data.ToVersion);
                    }
                    else
                    {
                        deltaList.Add(new DeltaEntry(data.ToVersion, data.FromVersion));
                    }
                }
            }

            if (Directory.Exists(folder))
            {
                foreach (string file in Directory.EnumerateFiles(folder, "*.pak"))
                {
                    try
                    {
                        string fileName = Path.GetFileNameWithoutExtension(file);
                        // "F_12" yields version 12. A name that does not parse makes long.Parse
                        // throw, and the catch skips that file.
                        if (fileName.StartsWith("F_"))
                        {
                            assetVersions.Add(long.Parse(fileName.Substring(2)));
                        }

                        // "D_12_10" is split into To 12 and From 10.
                        if (fileName.StartsWith("D_"))
                        {
                            string[] versions = fileName.Split('_');
                            deltaList.Add(new DeltaEntry(long.Parse(versions[1]), long.Parse(versions[2])));
                        }
                    }
                    catch (Exception)
                    { }
                }

                // Repeats until a pass adds nothing, so chains of deltas are followed to the end.
                // With F_3, D_5_3 and D_7_5 present, the set grows from {3} to {3, 5, 7}.
                bool isAnyoneThere = true;
                while (isAnyoneThere)
                {
                    isAnyoneThere = false;
                    foreach(DeltaEntry entry in deltaList)
                    {
                        if (assetVersions.Contains(entry.To) == false && assetVersions.Contains(entry.From))
                        {
                            assetVersions.Add(entry.To);
                            isAnyoneThere = true;
                        }
                    }
                }
            }
            
            long[] result = new long[assetVersions.Count];
            assetVersions.CopyTo(result);
            return result;
        }

        /// <summary>
        /// Builds one combined chain over all Active packages; Preload packages are left out.
        /// </summary>
        internal static PakData[] GetPakChain(long assetVersion)
        {
			if (s_PassiveMode)
				return null;
			

            List<string> names = new List<string>();
            foreach(KeyValuePair<string, PakPackage> pair in m_Packages)
            {
                if(pair.Value.LoadState == PakPackage.State.Active)
                {
                    names.Add(pair.Key);
                }
            }

            return GetPakChain(names.ToArray(), assetVersion);
        }

        /// <summary>
        /// Builds the chain for a single package. The remove and merge passes use this overload for
        /// each active version.
        /// </summary>
        internal static PakData[] GetPakChain(string package, long assetVersion)
        {
            if (s_PassiveMode)
                return null;

            string[] package2 = new string[] { package };
            return GetPakChain(package2, assetVersion);
        }

        /// <summary>
        /// Resolver method to find the right pak chain.
        /// </summary>
        /// <param name="packages">Pakfiles can have dependecies between it. Pass all used packets here.</param>
        /// <param name="assetVersion">The version expected to generate the chain</param>
        /// <returns>The chain or null if error happens</returns>
        [MergerForceUpdate]
        internal static PakData[] GetPakChain(string[] packages, long assetVersion)
        {
            if (s_PassiveMode)
                return null;

            // For each package in turn, starts at assetVersion and repeatedly finds a pak whose
            // ToVersion equals the current version, then moves to its FromVersion until a full pak
            // is reached. Chains of all packages go into one list, newest pak first within each
            // package. Any step with no pak anywhere returns null at once.
            List<string> files = new List<string>();
            List<string> allPakFiles = new List<string>();
            List<PakData> result = new List<PakData>();

            foreach (string package in packages)
            {
                string folder = Path.Combine(s_PakFolder, package);

                string fallbackFolder = null;
                string fallbackPackage = null;
                if (m_Packages.TryGetValue(package, out PakPackage packageInfo))
                {
                    fallbackPackage = packageInfo.Fallback;
                    if (fallbackPackage != null)
                        fallbackFolder = Path.Combine(s_PakFolder, fallbackPackage);
                }

                // Both name lists are per package. The fallback list is refilled lazily the first
                // time a step needs it.
                files.Clear();
                allPakFiles.Clear();
                if (Directory.Exists(folder))
                {
                    foreach (string file in Directory.EnumerateFiles(folder, "*.pak"))
                        files.Add(Path.GetFileNameWithoutExtension(file));
                }

                long nextVersion = assetVersion;
                // The loop stops once the last pak added has FromVersion 0. Every successful step
                // adds a pak, so the list is never empty when this is checked.
                do
                {
                    bool foundVersion = false;

                    // First choice is an internal entry of this package that is not already in the
                    // result.
                    foreach (PakData data in s_InternalFiles)
                    {
                        if (data.Package != package)
                            continue;
                        if (data.ToVersion != nextVersion)
                            continue;
                        if (CheckDuplicate(result, data.Path, data.Package, data.FromVersion, data.ToVersion))
                            continue;

                        result.Add(data);
                        nextVersion = data.FromVersion;
                        foundVersion = true;
                        break;
                    }
                    // Second choice is a file in the package's own folder, where a full pak is
                    // preferred over a delta.
                    if (!foundVersion)
                        foundVersion = CheckFileInFolder(assetVersion, files, result, package, folder, ref nextVersion);

                    // Third choice is an internal entry of the fallback package. With no fallback
                    // set, only entries whose Package is null would match.
                    if (!foundVersion)
                    {
                        foreach (PakData data in s_InternalFiles)
                        {
                            if (data.Package != fallbackPackage)
                                continue;
                            if (data.ToVersion != nextVersion)
                                continue;
                            if (CheckDuplicate(result, data.Path, data.Package, data.FromVersion, data.ToVersion))
                                continue;

                            result.Add(data);
                            nextVersion = data.FromVersion;
                            foundVersion = true;
                            break;
                        }

                        if (!foundVersion)
                        {
                            // Directory.Exists returns false for a null fallback folder, so a
                            // package without a fallback ends up with an empty list and returns
                            // null here.
                            if (allPakFiles.Count == 0 && Directory.Exists(fallbackFolder))
                            {
                                foreach (string file in Directory.EnumerateFiles(fallbackFolder, "*.pak"))
                                    allPakFiles.Add(Path.GetFileNameWithoutExtension(file));
                            }

                            foundVersion = CheckFileInFolder(assetVersion, allPakFiles, result, fallbackPackage, fallbackFolder, ref nextVersion);
                            if (!foundVersion)
                                return null;
                        }
                    }
                }
                while (result[result.Count - 1].FromVersion != 0);
            }

            // Every loose pak in the chain is validated, not only up to the first failure, so each
            // invalid file is deleted in this one pass. Internal entries are not checked.
            bool ok = true;
            for (int i = 0; i < result.Count; i++)
            {
                if (!result[i].Internal)
                {
                    string filePath = result[i].Path;
                    if (PAKStorageProvider.ValidatePak(filePath))
                    {
                        PakData item = result[i];
                        item.Path = filePath;
                        result[i] = item;
                    }
                    else
                    {
                        // Deleting the broken file means a later update request no longer reports
                        // its versions, and the download can be repeated.
                        File.Delete(filePath);
                        ok = false;
                    }
                }
            }

            // A single invalid file fails the whole call, even though every other pak was found.
            if (!ok || result.Count == 0)
                return null;

            return result.ToArray();
        }

        /// <summary>
        /// Adds the pak that produces nextVersion from the given file names. F_&lt;next&gt; is
        /// tried first and leaves nextVersion unchanged, since its FromVersion of 0 ends the walk.
        /// Otherwise the first D_&lt;next&gt;_&lt;from&gt; with a numeric suffix that is not
        /// already in the list is used, and nextVersion moves to &lt;from&gt;.
        /// </summary>
        private static bool CheckFileInFolder(long assetVersion, List<string> allPakFiles, List<PakData> files, string package, string folder, ref long nextVersion)
        {
            string fullFile = string.Format("F_{0}", nextVersion);
            if (allPakFiles.Contains(fullFile))
            {
                string filePath = Path.Combine(folder, fullFile + ".pak");
                if (CheckDuplicate(files, filePath, package, 0, nextVersion) == false)
                {
                    files.Add(new PakData(filePath, package, 0, nextVersion, 0, 0, false));
                    return true;
                }
            }

            // For nextVersion 12 the prefix is "D_12_", so "D_12_10" gives from-version 10.
            string deltaFile = string.Format("D_{0}_", nextVersion);
            foreach (string file in allPakFiles)
            {
                if (file.StartsWith(deltaFile))
                {
                    long currentVersion = nextVersion;
                    string nextVersionStr = file.Substring(deltaFile.Length);
                    long deltaNextVersion;
                    if (long.TryParse(nextVersionStr, out deltaNextVersion))
                    {
                        string filePath = Path.Combine(folder, file + ".pak");
                        if (CheckDuplicate(files, filePath, package, deltaNextVersion, currentVersion) == false)
                        {
                            files.Add(new PakData(filePath, package, deltaNextVersion, currentVersion, 0, 0, false));
                            nextVersion = deltaNextVersion;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Two entries are the same only when path, package and both versions all match.
        /// </summary>
        private static bool CheckDuplicate(List<PakData> files, string path, string package, long from, long to)
        {
            for (int i = 0; i < files.Count; i++)
            {
                if (files[i].FromVersion == from &&
                    files[i].ToVersion == to &&
                    files[i].Path == path &&
                    files[i].Package == package)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Works out the bytes still to download for the chain of every Active package at the given
        /// version. It returns -1 when no chain can be completed, and reports in loaded the bytes
        /// already transferred.
        /// </summary>
        public static long GetDownloadSize(long assetVersion, out long loaded)
        {
            List<string> names = new List<string>();
            foreach (KeyValuePair<string, PakPackage> pair in m_Packages)
            {
                if (pair.Value.LoadState == PakPackage.State.Active)
                {
                    names.Add(pair.Key);
                }
            }

            return GetDownloadSize(names.ToArray(), assetVersion, out loaded);
        }

        /// <summary>
        /// Walks the same kind of chain as GetPakChain but counts only files the server listed.
        /// Local and internal paks add nothing. Steps are tried in this order: internal entry,
        /// local full pak, listed full pak, listed delta, then local delta.
        /// </summary>
        internal static long GetDownloadSize(string[] packages, long assetVersion, out long loaded)
        {
            if (s_PassiveMode)
            {
                loaded = 0;
                return 0;
            }

            loaded = 0;
            long size = 0;
            List<string> allPakFiles = new List<string>();
            foreach (string package in packages)
            {
                // Names that were never registered make the indexer throw.
                PakPackage packageInfo = m_Packages[package];

                string folder = Path.Combine(s_PakFolder, package);
                // A package without a folder contributes nothing and cannot fail the result.
                if (Directory.Exists(folder))
                {
                    allPakFiles.Clear();
                    foreach (string file in Directory.EnumerateFiles(folder, "*.pak"))
                        allPakFiles.Add(Path.GetFileNameWithoutExtension(file));

                    long nextVersion = assetVersion;
                    do
                    {
                        bool foundVersion = false;
                        foreach (PakData data in s_InternalFiles)
                        {
                            if (data.Package != package)
                                continue;
                            if (data.ToVersion != nextVersion)
                                continue;

                            nextVersion = data.FromVersion;
                            foundVersion = true;
                            // In a do-while loop, continue jumps to the condition, so an internal
                            // full entry (FromVersion 0) ends the walk.
                            break;
                        }
                        if (foundVersion)
                            continue;



                        bool foundFilePak = false;
                        string fullFile = string.Format("F_{0}", nextVersion);
                        if (allPakFiles.Contains(fullFile))
                        {
                            // A local full pak ends the walk without adding size, because nothing
                            // more is needed.
                            nextVersion = 0;
                            foundFilePak = true;
                        }
                        else if (packageInfo.CheckFullPak(fullFile, out long fileSize, out long fileTransfered))
                        {
                            nextVersion = 0;
                            size += fileSize;
                            loaded += fileTransfered;
                            foundFilePak = true;
                        }
                        else
                        {
                            // CheckDeltaPak moves nextVersion to the delta's from-version when it
                            // finds a listed delta.
                            string deltaFile = string.Format("D_{0}_", nextVersion);
                            if (packageInfo.CheckDeltaPak(deltaFile, out long deltaFileSize, ref nextVersion, out long deltaFileTransfered))
                            {
                                foundFilePak = true;
                                size += deltaFileSize;
                                loaded += deltaFileTransfered;
                            }
                            else
                            {
                                // A local delta with an unparsable suffix makes the whole result
                                // -1.
                                foreach (string file in allPakFiles)
                                {
                                    if (file.StartsWith(deltaFile))
                                    {
                                        foundFilePak = true;
                                        string nextVersionStr = file.Substring(deltaFile.Length);
                                        if (long.TryParse(nextVersionStr, out nextVersion))
                                            break;

                                        return -1;
                                    }
                                }
                            }
                        }

                        // No source could supply this version, so the download size is unknown.
                        if (!foundFilePak)
                            return -1;

                    } while (nextVersion != 0);
                }
            }

            return size;
        }

        /// <summary>
        /// Lets the download manager fetch, on metered connections, every listed file on the chain
        /// of each Active package.
        /// </summary>
        internal static void AllowMetered(long assetVersion)
        {
            List<string> names = new List<string>();
            foreach (KeyValuePair<string, PakPackage> pair in m_Packages)
            {
                if (pair.Value.LoadState == PakPackage.State.Active)
                {
                    names.Add(pair.Key);
                }
            }

            AllowMetered(names.ToArray(), assetVersion);
        }

        /// <summary>
        /// Same walk as GetDownloadSize, but it marks files as metered-allowed instead of summing
        /// them. Where a chain cannot be resolved, the method returns without handling any
        /// remaining packages.
        /// </summary>
        internal static void AllowMetered(string[] packages, long assetVersion)
        {
            List<string> allPakFiles = new List<string>();
            foreach (string package in packages)
            {
                PakPackage packageInfo = m_Packages[package];

                string folder = Path.Combine(s_PakFolder, package);
                if (Directory.Exists(folder))
                {
                    allPakFiles.Clear();
                    foreach (string file in Directory.EnumerateFiles(folder, "*.pak"))
                        allPakFiles.Add(Path.GetFileNameWithoutExtension(file));

                    long nextVersion = assetVersion;
                    do
                    {
                        bool foundVersion = false;
                        foreach (PakData data in s_InternalFiles)
                        {
                            if (data.Package != package)
                                continue;
                            if (data.ToVersion != nextVersion)
                                continue;

                            nextVersion = data.FromVersion;
                            foundVersion = true;
                            break;
                        }
                        if (foundVersion)
                            continue;

                        bool foundFilePak = false;
                        string fullFile = string.Format("F_{0}", nextVersion);
                        if (allPakFiles.Contains(fullFile))
                        {
                            nextVersion = 0;
                            foundFilePak = true;
                        }
                        else if (packageInfo.AllowMeteredFullPak(fullFile))
                        {
                            nextVersion = 0;
                            foundFilePak = true;
                        }
                        else
                        {
                            string deltaFile = string.Format("D_{0}_", nextVersion);
                            if (packageInfo.AllowMeteredDeltaPak(deltaFile, ref nextVersion))
                            {
                                foundFilePak = true;
                            }
                            else
                            {
                                foreach (string file in allPakFiles)
                                {
                                    if (file.StartsWith(deltaFile))
                                    {
                                        foundFilePak = true;
                                        string nextVersionStr = file.Substring(deltaFile.Length);
                                        if (long.TryParse(nextVersionStr, out nextVersion))
                                            break;

                                        return;
                                    }
                                }
                            }
                        }

                        if (!foundFilePak)
                            return;

                    } while (nextVersion != 0);
                }
            }
        }

        /// <summary>
        /// Unknown names report Invalid, so a caller cannot tell a missing package apart from one
        /// set to Invalid.
        /// </summary>
        internal static PakPackage.State GetState(string name)
        {
            PakPackage package;
            if (!m_Packages.TryGetValue(name, out package))
                return PakPackage.State.Invalid;
            return package.LoadState;
        }

        /// <summary>
        /// Runs RemoveUnused on a thread-pool thread. It does nothing until a server answer has
        /// supplied active versions.
        /// </summary>
        public static void StartRemoveUnusedFiles()
        {
            if (s_ActiveVersions == null || s_ActiveVersions.Length == 0)
                return;

            if (m_RemoveCallback == null)
                m_RemoveCallback = RemoveUnused;

            // UnsafeQueueUserWorkItem does not carry the caller's execution context to the work
            // item.
            ThreadPool.UnsafeQueueUserWorkItem(m_RemoveCallback, null);
        }

        /// <summary>
        /// Runs TryMerge on a thread-pool thread under the same active-version precondition as
        /// StartRemoveUnusedFiles.
        /// </summary>
        public static void StartMergeFiles()
        {
            if (s_ActiveVersions == null || s_ActiveVersions.Length == 0)
                return;

            if (m_MergeCallback == null)
                m_MergeCallback = TryMerge;

            ThreadPool.UnsafeQueueUserWorkItem(m_MergeCallback, null);
        }

        public static bool PassiveMode { get { return s_PassiveMode; } set { s_PassiveMode = value; } }

        /// <summary>
        /// For each registered package folder, keeps the .pak files used by the chain of any active
        /// version and deletes the rest. Subfolders that match no registered package are deleted
        /// with all their contents. Exceptions end the pass without surfacing.
        /// </summary>
        private static void RemoveUnused(object o)
        {
            try
            {
                foreach (string packageFolder in Directory.GetDirectories(s_PakFolder))
                {
                    string pakFolderName = Path.GetFileName(packageFolder);
                    if (m_Packages.ContainsKey(pakFolderName))
                    {
                        HashSet<string> filesInUse = new HashSet<string>();

                        foreach (long version in s_ActiveVersions)
                        {
                            PakData[] data = GetPakChain(pakFolderName, version);
                            // The return leaves the whole pass, so later folders are not cleaned
                            // either, and nothing in this folder has been deleted yet.
                            if (data == null || data.Length == 0)
                                return; // something goes wrong: just wait until sucessful replacement

                            foreach (PakData pakData in data)
                                filesInUse.Add(pakData.Path);
                        }

                        string[] files = Directory.GetFiles(packageFolder, "*.pak");
                        foreach (string file in files)
                        {
                            // This relies on the chain paths, built with Path.Combine from
                            // s_PakFolder, being string-equal to the paths Directory.GetFiles
                            // returns.
                            if (!filesInUse.Contains(file))
                                File.Delete(file);
                        }
                    }
                    else
                    {
                        // Folders that belong to no registered package are removed together with
                        // their contents.
                        Directory.Delete(packageFolder, true);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Counts how often each loose pak occurs across the chains of all active versions, then
        /// merges the first delta whose base full pak occurs equally often. For example, with
        /// active versions {5, 7}, the chains D_5_3,F_3 and D_7_5,D_5_3,F_3 give D_5_3 and F_3 two
        /// uses each, so F_5 is built from them. On the next run, F_5 ends chain 5 and no pair
        /// matches.
        /// </summary>
        private static void TryMerge(object o)
        {
            foreach (string key in m_Packages.Keys)
            {
                try
                {
                    Dictionary<string, int> filesToMerge = new Dictionary<string, int>();

                    foreach (long version in s_ActiveVersions)
                    {
                        PakData[] data = GetPakChain(key, version);
                        if (data == null || data.Length == 0)
                            return; // something goes wrong: just wait until sucessful replacement

                        foreach (PakData pakData in data)
                        {
                            if (pakData.Internal)
                                continue;

                            if (filesToMerge.TryGetValue(pakData.Path, out int counter))
                            {
                                filesToMerge[pakData.Path] = counter + 1;
                            }
                            else
                            {
                                filesToMerge.Add(pakData.Path, 1);
                            }
                        }
                    }

                    foreach (var entry in filesToMerge)
                    {
                        string name = Path.GetFileNameWithoutExtension(entry.Key);
                        // Names split into "D", the to-version and the from-version; the delta's
                        // base full pak is therefore F_<from>.pak.
                        if (name[0] == 'D') // is a delta
                        {
                            string[] values = name.Split('_');
                            long to = long.Parse(values[2]);
                            string full = string.Format("F_{0}.pak", to);
                            foreach (var innerEntry in filesToMerge)
                            {
                                if (innerEntry.Key.EndsWith(full))
                                {
                                    if (innerEntry.Value == entry.Value) // ever used in every chain? replace delta with full
                                    {
                                        MergeFiles(entry.Key, innerEntry.Key);
                                        // At most one merge happens per pass. The new full pak
                                        // changes the chains, so the counts would be stale.
                                        return;
                                    }
                                }
                            }
                        }
                    }

                }
                catch (Exception)
                { }
            }

        }

        /// <summary>
        /// Builds F_&lt;to&gt;.pak by applying a delta's entries onto the full pak it starts from.
        /// It writes to a .tmp file and renames it only after the index is complete, so a
        /// half-written merge never carries the final name.
        /// </summary>
        private static void MergeFiles(string deltaFile, string fullFile)
        {
            string folderPath = Path.GetDirectoryName(deltaFile);
            string deltaName = Path.GetFileNameWithoutExtension(deltaFile);

            string[] parts = deltaName.Split('_');

            // For "D_12_10" the target becomes F_12.pak in the same folder as the delta.
            string targetPath = Path.Combine(folderPath, string.Format("F_{0}.pak", parts[1]));
            string targetPathTmp = targetPath + ".tmp";

            // Removes a .tmp left by an earlier pass, since the result is created with CreateNew.
            if (File.Exists(targetPathTmp))
                File.Delete(targetPathTmp);

            using (FileStream deltaStream = new FileStream(deltaFile, FileMode.Open, FileAccess.Read))
            {
                BinaryReader deltaReader = new BinaryReader(deltaStream);
                Dictionary<string, PakEntry> deltaEntries = LoadEntries(deltaReader);
                using (FileStream fullStream = new FileStream(fullFile, FileMode.Open, FileAccess.Read))
                {
                    BinaryReader fullReader = new BinaryReader(fullStream);
                    using (FileStream resultStream = new FileStream(targetPathTmp, FileMode.CreateNew))
                    {
                        // The pak layout ends with the index offset. The index holds a version, an
                        // entry count and entries stored in offset order.
                        fullStream.Seek(fullStream.Length - 8, SeekOrigin.Begin);
                        long currentStart = fullReader.ReadInt64();

                        fullStream.Seek(currentStart, SeekOrigin.Begin);
                        fullReader.ReadInt32(); // version
                        int entryCount = fullReader.ReadInt32();

                        PakEntry current = default(PakEntry);
                        PakEntry next = default(PakEntry);

                        List<PakEntry> entries = new List<PakEntry>();

                        // Each entry is read one ahead, because its size on disk is the gap to the
                        // next entry's offset. The last entry ends where the index starts.
                        current.Load(fullReader);
                        while (entryCount > 0)
                        {
                            --entryCount;
                            if (entryCount > 0)
                            {
                                next.Load(fullReader);
                            }
                            else
                            {
                                // For the last entry, the index start acts as the following
                                // offset.
                                next.offset = currentStart;
                            }

                            int alignment = 1;

                            // Entries named .bank start on a 32-byte boundary in the output; all
                            // others are written without padding.
                            if (current.Name.EndsWith(".bank"))
                                alignment = 32;

                            while ((resultStream.Position % alignment) != 0)
                            {
                                resultStream.WriteByte(0);
                            }

                            // The gap includes any padding that followed the entry in the full
                            // pak.
                            current.realSize = (int)(next.offset - current.offset);


                            // An entry that also exists in the delta is taken from the delta and
                            // removed from its dictionary, so only entries new in the delta remain
                            // afterwards.
                            if (deltaEntries.TryGetValue(current.Name, out PakEntry deltaEntry))
                            {
                                deltaStream.Seek(deltaEntry.offset, SeekOrigin.Begin);

                                deltaEntry.offset = resultStream.Position;
                                Copy(deltaStream, resultStream, deltaEntry.realSize);

                                entries.Add(deltaEntry);

                                deltaEntries.Remove(deltaEntry.Name);
                            }
                            else
                            {
                                // The full stream's position inside the index is saved and
                                // restored, so the next entry is read from the right place after
                                // the data copy.
                                long position = fullStream.Position;
                                fullStream.Seek(current.offset, SeekOrigin.Begin);

                                current.offset = resultStream.Position;

                                Copy(fullStream, resultStream, current.realSize);

                                fullStream.Seek(position, SeekOrigin.Begin);


                                entries.Add(current);
                            }

                            current = next;
                        }

                        // Entries found only in the delta are appended after all full-pak entries,
                        // keeping the same .bank alignment.
                        foreach (var pair in deltaEntries)
                        {
                            current = pair.Value;

                            if (current.Name.EndsWith(".bank"))
                            {
                                while ((resultStream.Position % 32) != 0)
                                {
                                    resultStream.WriteByte(0);
                                }
                            }

                            deltaStream.Seek(current.offset, SeekOrigin.Begin);

                            current.offset = resultStream.Position;

                            Copy(deltaStream, resultStream, current.realSize);

                            entries.Add(current);
                        }

                        // The new index is written with version 1 after the data, followed by its
                        // own offset, which is the layout the readers above expect.
                        BinaryWriter writer = new BinaryWriter(resultStream);
                        long tableOffset = resultStream.Position;
                        writer.Write(1);
                        writer.Write(entries.Count);
                        for (int i = 0; i < entries.Count; i++)
                        {
                            entries[i].Write(writer);
                        }
                        writer.Write(tableOffset);
                }
            }
            }
            // File.Move throws if F_<to>.pak already exists; TryMerge's catch then ends the
            // attempt for that package.
            File.Move(targetPathTmp, targetPath);
        }

        /// <summary>
        /// Copies size bytes from the source's current position in chunks of at most 16384 bytes.
        /// The buffer is no larger than size, so small entries do not allocate the full chunk.
        /// </summary>
        private static void Copy(Stream source, Stream target, int size)
        {
            byte[] buffer = new byte[Math.Min(size, 16384)];

            while (size > 0)
            {
                int toRead = Math.Min(size, buffer.Length);
                source.Read(buffer, 0, toRead);
                target.Write(buffer, 0, toRead);
                size -= toRead;
            }
        }

        /// <summary>
        /// Reads a pak's index into a name-keyed dictionary. Each entry's realSize is computed the
        /// same way as in MergeFiles. A name that appears twice makes Dictionary.Add throw.
        /// </summary>
        private static Dictionary<string, PakEntry> LoadEntries(BinaryReader reader)
        {
            Dictionary<string, PakEntry> result = new Dictionary<string, PakEntry>();

            reader.BaseStream.Seek(reader.BaseStream.Length - 8, SeekOrigin.Begin);
            long currentStart = reader.ReadInt64();

            reader.BaseStream.Seek(currentStart, SeekOrigin.Begin);
            reader.ReadInt32(); // version
            int entryCount = reader.ReadInt32();

            // An empty index returns before any entry is read.
            if (entryCount == 0)
                return result;

            PakEntry current = default(PakEntry);
            PakEntry next = default(PakEntry);

            current.Load(reader);
            while (entryCount > 0)
            {
                --entryCount;
                if (entryCount > 0)
                {
                    next.Load(reader);
                }
                else
                {
                    next.offset = currentStart;
                }

                current.realSize = (int)(next.offset - current.offset);

                result.Add(current.Name, current);

                current = next;
            }

            return result;
        }

        /// <summary>
        /// One link of a chain. Loose paks have Offset and Length 0, and Internal false. Internal
        /// entries point into their container file.
        /// </summary>
        public struct PakData
        {
            public string Path;
            public long FromVersion;
            public long ToVersion;
            public long Offset;
            public long Length;
            public bool Internal;
            public string Package;

            public PakData(string path, string package, long from, long to, long offset, long length, bool internalFile)
            {
                Path = path;
                Package = package;
                FromVersion = from;
                ToVersion = to;
                Offset = offset;
                Length = length;
                Internal = internalFile;
            }
        }

        /// <summary>
        /// One index record of a pak file. Load and Write use the same field order: flags, name,
        /// offset, size.
        /// </summary>
        private struct PakEntry
        {
            public string Name;
            public long offset;
            public long size;
            public int flags;
            /// <summary>
            /// Not part of the stored record; derived from the offset of the following entry.
            /// </summary>
            public int realSize;

            public void Load(BinaryReader reader)
            {
                flags = reader.ReadInt32();
                Name = reader.ReadString();
                offset = reader.ReadInt64();
                size = reader.ReadInt64();
            }

            public void Write(BinaryWriter writer)
            {
                writer.Write(flags);
                writer.Write(Name);
                writer.Write(offset);
                writer.Write(size);
            }
        }

        /// <summary>
        /// Nulls the collections and the cached delegates and clears the flags and state. Any call
        /// that touches packages or internal entries fails until ModifyField runs.
        /// </summary>
        public static void RestoreField()
        {
            PakManager.m_Packages = null;
            PakManager.s_InternalFiles = null;
            PakManager.s_State = ManagerState.None;
            PakManager.s_ActiveVersions = null;
            PakManager.s_PakFolder = null;
            PakManager.m_UpdateCallback = null;
            PakManager.m_RemoveCallback = null;
            PakManager.m_MergeCallback = null;
            PakManager.s_PassiveMode = false;
        }

        /// <summary>
        /// Gives every field a fresh empty value and leaves the cached delegates as they are, so
        /// AddPackage and AddInternalFiles work again.
        /// </summary>
        public static void ModifyField()
        {
            PakManager.s_PakFolder = String.Empty;
            PakManager.s_ActiveVersions = null;
            PakManager.s_State = ManagerState.None;
            PakManager.s_InternalFiles = new List<PakManager.PakData>();
            PakManager.m_Packages = new Dictionary<string, PakManager.PakPackage>();
            PakManager.s_PassiveMode = false;
        }

        /// <summary>
        /// The attribute keeps the JIT from inlining or optimizing this method. Each call raises
        /// VersionManager.ResetCounter by one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining|MethodImplOptions.NoOptimization)]
        public static void Merger()
        {
            VersionManager.ResetCounter++;
        }

        /// <summary>
        /// Runs RestoreField, leaving the manager unusable until VersionChangeRestart.
        /// </summary>
        internal static void VersionChangeReset()
        {
            RestoreField();
        }

        /// <summary>
        /// Runs ModifyField to give the manager empty, usable state again.
        /// </summary>
        internal static void VersionChangeRestart()
        {
            ModifyField();
        }

        /// <summary>
        /// Runs Merger, which raises VersionManager.ResetCounter by one.
        /// </summary>
        internal static void VersionChangeInit()
        {
            Merger();
        }
    }
}
