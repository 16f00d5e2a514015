/*
 * Holds config values in memory under "group/entry" keys, loaded once from a JSON file when the
 * object is constructed. Each accepted SetValue rewrites the whole dictionary to that file. A
 * missing file leaves the storage empty.
 */
using System.Collections.Generic;
using System.IO;

using Newtonsoft.Json;

namespace SyraLin.Config
{
    public class LocalFileStorage : IConfigStorage
    {

        protected string m_Path;
        protected Dictionary<string, object> m_Values = new Dictionary<string, object>();


        public LocalFileStorage(string path)
        {
            m_Path = path;

            FetchCurrentState();
        }

        public bool TryGetValue(string group, string entry, out object value)
        {
            return m_Values.TryGetValue(group + '/' + entry, out value);
        }

        /// <summary>
        /// The check with == compares object references, so two separately boxed equal values, such
        /// as two boxed 3s, count as a change and cause a save. Only passing the very same instance
        /// returns false.
        /// </summary>
        public bool SetValue(string group, string entry, object value)
        {
            var key = group + '/' + entry;
            object oldValue;
            if(m_Values.TryGetValue(group + '/' + entry, out oldValue))
            {
                if(oldValue == value)
                {
                    return false;
                }
            }
            m_Values[key] = value;
            SaveAll();
            return true;
        }

        public void SaveAll()
        {
            string dir = Path.GetDirectoryName(m_Path);
            if (!Directory.Exists(dir)) // watch out! _path might consist a file path!
            {
                Directory.CreateDirectory(dir);
            }

            string json = JsonConvert.SerializeObject(m_Values, Formatting.Indented);
            // Passing false overwrites the file rather than appending to it.
            using (StreamWriter io = new StreamWriter(m_Path, false))
            {
                io.Write(json);
            }
        }

        public void FetchCurrentState()
        {
            if (!File.Exists(m_Path)) return;

            string json;
            using (StreamReader io = new StreamReader(m_Path))
            {
                json = io.ReadToEnd();
            }

            // When Newtonsoft deserialises into object, JSON integers come back as long and
            // fractions as double, which is why readers convert values on the way out. A null
            // result, from JSON null or empty text, is skipped, and loaded keys overwrite any in
            // memory.
            Dictionary<string, object> values = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
            if (values != null)
            {
                foreach (var pair in values)
                {
                    m_Values[pair.Key] = pair.Value;
                }
            }
        }

        public event StorageValueChanged OnExternalChange;
    }
}
