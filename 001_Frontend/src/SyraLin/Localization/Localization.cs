/*
 * Keeps a case-insensitive table from tags to translated strings, filled from a file loaded
 * through Storage.Manager. Load clears the ready flag and starts the load with OnDataLoaded as
 * callback. OnDataLoaded reads string pairs until the stream ends, swaps the new table in and sets
 * IsReady. The translate methods look tags up in the current table and return a "TNF:" marker when
 * a tag is absent.
 */
using System.Collections.Generic;
using System.IO;
using System;
using System.Runtime.CompilerServices;
using SyraLin.Storage;
using System.Threading;
using Frontend;

namespace SyraLin.Localization
{
    public class Localization
    {
        [SyraLin.Base.MergerCustomReset]
        internal static void VersionChangeReset()
        {
            ResetStatics();
        }

        internal static void VersionChangeRestart()
        {
            InitStatics();
        }

        internal static void VersionChangeInit()
        {
            IncrementResetCounter();
            InitStatics();
        }

        private static Dictionary<string, string>    m_TagTable;
        /// <summary>
        /// Created once and reused by every later Load.
        /// </summary>
        private static MemoryBlockLoaded             m_OnDataLoaded = null;
        private static bool                          m_Ready = false;

        public static void Load(string path)
        {
            m_Ready = false;
            string LanguagePath = path;
            if (m_OnDataLoaded == null)
            {
                m_OnDataLoaded = new MemoryBlockLoaded(OnDataLoaded);
            }
            Storage.Manager.Load(LanguagePath, m_OnDataLoaded);
        }

        public static string Translate(string tag)
        {
            // A null tag gives the empty string, and an unknown tag gives "TNF:" plus the tag.
            // Lookups use m_TagTable directly, so a table must have been loaded first.
            string translation = "";
            if (tag != null)
            {
                if (!m_TagTable.TryGetValue(tag, out translation))
                {
                    return "TNF:" + tag;
                }
            }
            return translation;
        }

        public static string TranslateFormat(string tag, params object[] _params)
        {
            string translation = "";
            if (tag != null)
            {
                // Outside the live environment a format failure throws with the tag, pattern and
                // arguments. In live it falls through to the missing-tag string, so tag "score"
                // with 3 and 7 gives "TNF:score-3,7".
                if (m_TagTable.TryGetValue(tag, out translation))
                {
                    try
                    {
                        return string.Format(translation, _params);
                    }
                    catch (FormatException fe)
                    {
                        if (SyraLin.Base.Environment.Type != SyraLin.Base.Environment.EEnvironment.Live)
                        {
                            throw new Exception(string.Format("TranslateFormatException: Tag:'{0}' Translation:'{1}' ParameterCount:{2} Parameters:{3}", tag, translation, _params.Length, string.Join(",", _params)), fe);
                        }
                    }
                }
            }
            return "TNF:" + (tag ?? "<null>") + "-" + string.Join(",", _params);
        }

        public static string DynamicTranslate(string tag)
        {
            return Localization.Translate(tag);
        }

        public static string DynamicTranslateFormat(string tag, params object [] _params)
        {
            return Localization.TranslateFormat(tag, _params);
        }

        public static bool IsReady
        {
            get
            {
                return m_Ready;
            }
        }

        private static void OnDataLoaded(string sourcePath, IMemoryBlock data)
        {
            if (data == null)
            {
                // A failed load clears the table, and IsReady stays false as Load left it.
                Interlocked.Exchange<Dictionary<string, string>>(ref m_TagTable, (Dictionary<string, string>)null);
                return;
            }
            using (BinaryReader reader = new BinaryReader(data.GetStream()))
            {
                Dictionary<string, string> tagTable = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                while( reader.BaseStream.Position < reader.BaseStream.Length )
                {
                    // BinaryReader.ReadString expects a 7-bit encoded length followed by UTF-8
                    // bytes. A tag repeated, even with different case, makes Add throw.
                    string tag = reader.ReadString();
                    string translated = reader.ReadString();

                    tagTable.Add(tag, translated);
                }

                // The finished table is swapped in with one exchange, so readers see the old or
                // the new table, never a half-filled one.
                Interlocked.Exchange<Dictionary<string, string>>(ref m_TagTable, tagTable);

                m_Ready = true;
            }

            data.Dispose();
        }

        public static void ResetStatics()
        {
            m_OnDataLoaded = null;
            m_TagTable = null;
            m_Ready = false;
        }

        public static void InitStatics()
        {
            m_Ready = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public static void IncrementResetCounter()
        {
            VersionManager.ResetCounter++;
        }
    }
}
