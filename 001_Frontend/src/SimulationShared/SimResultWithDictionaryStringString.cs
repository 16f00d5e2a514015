/*
 * Reads a string-to-string table from a binary stream: an Int32 count followed by that many key
 * and value strings.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SimulationShared {
    public class SimResultWithDictionaryStringString {

        private Dictionary<String, String> m_dTagLoca;

        public SimResultWithDictionaryStringString() {
        }

        public void Deserialize(BinaryReader _reader) {
            int count = _reader.ReadInt32();
            if (count > 0) {
                // A count of zero or less leaves TagLoca as it was, null on a new instance. A
                // repeated key makes Dictionary.Add throw. The key is read before the value
                // because C# evaluates arguments left to right.
                TagLoca = new Dictionary<string, string>();
                for (int i = 0; i < count; i++)
                    TagLoca.Add(_reader.ReadString(), _reader.ReadString());
            }
        }

        public Dictionary<String, String> TagLoca {
            get { return m_dTagLoca; }
            set { m_dTagLoca = value; }
        }
    }
}
