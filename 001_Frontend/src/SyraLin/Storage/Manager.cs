/*
 * Routes storage calls by drive name: the text before the first ':' picks a registered
 * IDataProvider, and the rest is the provider's path. The callback is called at once with the
 * original path and null in three cases: there is no ':', no provider has that name, or the
 * provider returns false. The VersionChange hooks replace or drop the provider table. The static
 * helpers build and tidy "drive:dir/file" strings.
 */
using System.Collections.Generic;
namespace SyraLin.Storage
{
    public static class Manager
    {
        /// <summary>
        /// Sets the table to null. Routing calls and AddProvider then throw NullReferenceException
        /// until VersionChangeRestart or VersionChangeInit creates a new one.
        /// </summary>
        [SyraLin.Base.MergerCustomReset]
        internal static void VersionChangeReset()
        {
            ReleaseProviders();
        }

        internal static void VersionChangeRestart()
        {
            ResetProviders();
        }

        internal static void VersionChangeInit()
        {
            IncrementResetCounter();
            ResetProviders();
        }

        /// <summary>
        /// Replaced with an empty table by ResetProviders, so providers must be registered again
        /// after each reset. Access is not synchronized.
        /// </summary>
        static Dictionary<string, IDataProvider> m_DataProvider = new Dictionary<string, IDataProvider>();

        /// <summary>
        /// Dictionary.Add throws ArgumentException if driveName is already registered.
        /// </summary>
        public static void AddProvider(string driveName, IDataProvider provider)
        {
            m_DataProvider.Add(driveName, provider);
        }

        /// <summary>
        /// Example: "web:img/a.png" asks provider "web" for "img/a.png". Drive names are matched
        /// case-sensitively.
        /// </summary>
        public static void LoadData(string path, DataLoaded loaded)
        {
            int semicolon = path.IndexOf(':');
            if (semicolon != -1)
            {
                string driveName = path.Substring(0, semicolon);
                IDataProvider provider;
                if (m_DataProvider.TryGetValue(driveName, out provider))
                {
                    string filePath = path.Substring(semicolon + 1);
                    if (provider.LoadData(filePath, loaded))
                        return;
                }
            }
            loaded(path, null);
        }

        public static void OpenMemoryView(string path, MemoryViewOpened opened, bool readOnly = true)
        {
            int semicolon = path.IndexOf(':');
            if (semicolon != -1)
            {
                string driveName = path.Substring(0, semicolon);
                IDataProvider provider;
                if (m_DataProvider.TryGetValue(driveName, out provider))
                {
                    string filePath = path.Substring(semicolon + 1);
                    if (provider.OpenMemoryView(filePath, opened, readOnly))
                        return;
                }
            }

            opened(path, null);
        }

        public static void Load(string path, MemoryBlockLoaded loaded)
        {
            int semicolon = path.IndexOf(':');
            if (semicolon != -1)
            {
                string driveName = path.Substring(0, semicolon);
                IDataProvider provider;
                if (m_DataProvider.TryGetValue(driveName, out provider))
                {
                    string filePath = path.Substring(semicolon + 1);
                    if (provider.Load(filePath, loaded))
                        return;
                }
            }
            loaded(path, null);
        }

        public static string GetUri(string path)
        {
            int semicolon = path.IndexOf(':');
            if (semicolon == -1)
                return null;

            string driveName = path.Substring(0, semicolon);
            IDataProvider provider;
            if (!m_DataProvider.TryGetValue(driveName, out provider))
                return null;

            return provider.GetUri(path.Substring(semicolon + 1));
        }

        /// <summary>
        /// Keeps everything up to and including the last '/', or else the first ':'.
        /// "res:dir/a.bin" gives "res:dir/", "res:a.bin" gives "res:", and "a.bin" gives an empty
        /// string.
        /// </summary>
        public static string GetBasePath(string filename)
        {
            int io = filename.LastIndexOf('/');
            if (io == -1)
                io = filename.IndexOf(':');

            if (io == -1)
                return string.Empty;

            return filename.Substring(0, io + 1);
        }


        /// <summary>
        /// Plain concatenation with no separator, which matches GetBasePath's trailing '/' or ':'.
        /// Combine("res:dir/", "a.bin") gives "res:dir/a.bin".
        /// </summary>
        public static string Combine(string path, string file)
        {
            string result = path;
            result += file;

            return result;
        }


        /// <summary>
        /// The first segment is always taken as the drive, even without a ':'. Segments are walked
        /// from the end, and each ".." drops one later-met name to its left. Example:
        /// "res:a/b/../c/./d" splits into res, a, b, .., c, ., d and gives "res:a/c/d". Surplus
        /// ".." are discarded. An input with no non-empty segment, such as "/", leaves l empty, so
        /// l[0] throws.
        /// </summary>
        public static string Normalize(string uri)
        {
            var path = uri;
            var l = path.Split(new char[] { '/', ':' }, System.StringSplitOptions.RemoveEmptyEntries);

            var result = string.Empty;
            int to_remove = 0;
            for (int i = l.Length - 1; i >= 1; i--)
            {
                var str = l[i];
                switch (str)
                {
                    case ".":
                        continue;
                    case "..":
                        to_remove++;
                        continue;
                    default:
                        {
                            if (to_remove == 0)
                            {
                                if (result.Length > 0)
                                    result = str + '/' + result;
                                else
                                    result = str;
                            }
                            else
                            {
                                to_remove--;
                            }
                        }
                        break;
                }
            }

            return l[0] + ':' + result;
        }

        public static void ReleaseProviders()
        {
            m_DataProvider = null;
        }

        public static void ResetProviders()
        {
            m_DataProvider = new Dictionary<string, IDataProvider>();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        public static void IncrementResetCounter()
        {
            Frontend.VersionManager.ResetCounter++;
        }
    }
}
