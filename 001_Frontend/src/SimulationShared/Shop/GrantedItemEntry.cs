/*
 * One item granted by a shop entry, read from a binary stream as a string id, an Int32 use count
 * and a byte item type.
 */
using GameStaticData;
using SimulationShared.Combat;
using System.IO;

namespace SimulationShared.Shop
{
    public class GrantedItemEntry : IBinarySerializable
    {
        public string Id { get; set; }
        public int UseCount { get; set; }
        public EGameItemType ItemType { get; set; }

        public void ReadBinaryStream(BinaryReader _reader)
        {
            Id = _reader.ReadString();
            UseCount = _reader.ReadInt32();
            ItemType = (EGameItemType)_reader.ReadByte();
        }

        public override bool Equals(object obj)
        {
            GrantedItemEntry other = obj as GrantedItemEntry;
            if(other == null)
            {
                return false;
            }

            return ItemType == other.ItemType
                && Id == other.Id
                && UseCount == other.UseCount;
        }

        public override int GetHashCode()
        {
            // Starts from the FNV offset basis and multiplies by the FNV prime XORed with each
            // field hash; ItemType is left out, but equal entries still hash alike because Equals
            // compares every hashed field.
            int hash = unchecked((int)2166136261);
            hash *= (int)16777619 ^ Id.GetHashCode();
            hash *= (int)16777619 ^ UseCount.GetHashCode();
            return hash;
        }
    }
}
