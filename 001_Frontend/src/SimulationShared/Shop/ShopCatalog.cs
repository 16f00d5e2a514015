/*
 * Reads a shop catalog from bytes. Deserialize wraps the buffer in a UTF-8 BinaryReader and hands
 * it to ReadBinaryStream, which reads an Int32 count and then that many ShopItem records, each
 * parsing itself from the same reader in turn. Null or empty input gives null. Equality compares
 * the item arrays element by element, in order.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using SimulationShared.Combat;

namespace SimulationShared.Shop {
    public class ShopCatalog : IBinarySerializable {
        public ShopItem[] Items { get; set; }

        public static ShopCatalog Deserialize(byte[] _data) {
            if (_data == null || _data.Length == 0)
                return null;
            using (var reader = new BinaryReader(new MemoryStream(_data), Encoding.UTF8)) {
                var ret = new ShopCatalog();
                ret.ReadBinaryStream(reader);
                return ret;
            }
        }

        public void ReadBinaryStream(BinaryReader _reader) {
            // A negative count is rejected. A count of zero gives an empty, non-null Items array.
            int count = _reader.ReadInt32();
            if (count < 0)
                throw new InvalidDataException("Negative shop item count.");
            var items = new List<ShopItem>();
            for (int index = 0; index < count; ++index) {
                var item = new ShopItem();
                item.ReadBinaryStream(_reader);
                items.Add(item);
            }
            Items = items.ToArray();
        }

        public override bool Equals(object obj) {
            ShopCatalog other = obj as ShopCatalog;
            if (other == null)
                return false;
            bool same = Items.Length == other.Items.Length;
            for (int index = 0; index < Items.Length && same != false; ++index)
                same &= Items[index].Equals(other.Items[index]);
            return same;
        }

        public override int GetHashCode() {
            // Starts from the 32-bit FNV offset basis and multiplies in the FNV prime XORed with
            // each item hash. Unchecked lets the product wrap, and because multiplication
            // commutes, the result does not depend on item order.
            int hash = unchecked((int)2166136261);
            foreach (ShopItem item in Items)
                hash *= unchecked(16777619 ^ item.GetHashCode());
            return hash;
        }
    }
}
