/*
 * Describes a shop entry that is filled field by field from a binary stream, including its granted
 * items and an optional replacement rule, and is compared by value. The stream order in
 * ReadBinaryStream must match the writer exactly, since every field is positional and the optional
 * strings are guarded by a presence byte. GetHashCode mixes only fields that Equals also compares,
 * so equal items hash alike.
 */
using GameStaticData;
using SimulationShared.Combat;
using System;
using System.IO;

namespace SimulationShared.Shop
{
    public class ShopItem : IBinarySerializable
    {
        public ShopItem() { }

        public enum EVisibilityGroup : byte
        {
            None = 0,
            All = 1,
            A = 2,
            B = 3,
        }

        // Used to define with group an item is visible in.
        public EVisibilityGroup VisibilityGroup { get { return m_eVisibilityGroup; } set { m_eVisibilityGroup = value; } }
        public string Id { get { return m_sId; } set { m_sId = value; } }
        public int UiOrder { get; set; }
        public string DisplayNameLocaTag { get; set; }
        public string DisplayDescriptionLocaTag { get; set; }
        public string Icon { get; set; }
        public string IconDisabled { get; set; }
        public string NativeShopId { get; set; }
        public bool IsReplacement { get; set; }
        public GrantedItemEntry[] GrantedItems { get; set; }
        public ReplacementRule ReplaceRule { get; set; }
        public bool IsHidden { get; set; }

        private string m_sId;
        /// <summary>
        /// Defaults to All until ReadBinaryStream overwrites it from the stream's last byte.
        /// </summary>
        private EVisibilityGroup m_eVisibilityGroup = EVisibilityGroup.All;

        /// <summary>
        /// Splits accounts by parity: account 42 gives A and 7 gives B; a negative odd id such as
        /// -3 has remainder -1 and also gives B.
        /// </summary>
        public static EVisibilityGroup CalcVisibilityGroupByAccountId(long _iId)
        {
            return (_iId % 2 == 0) ? EVisibilityGroup.A : EVisibilityGroup.B;
        }        

        public void ReadBinaryStream(BinaryReader _reader)
        {
            Id = _reader.ReadString();
            UiOrder = _reader.ReadInt32();
            // A presence byte of 1 means a string follows; any other value leaves the property
            // unassigned, so a reused instance keeps its earlier value.
            byte isDisplayNameLocaTagNull = _reader.ReadByte();
            if (isDisplayNameLocaTagNull == 1)
            {
                DisplayNameLocaTag = _reader.ReadString();
            }
            isDisplayNameLocaTagNull = _reader.ReadByte();
            if (isDisplayNameLocaTagNull == 1)
            {
                DisplayDescriptionLocaTag = _reader.ReadString();
            }
            isDisplayNameLocaTagNull = _reader.ReadByte();
            if (isDisplayNameLocaTagNull == 1)
            {
                Icon = _reader.ReadString();
            }
            isDisplayNameLocaTagNull = _reader.ReadByte();
            if (isDisplayNameLocaTagNull == 1)
            {
                IconDisabled = _reader.ReadString();
            }
            // NativeShopId has no presence byte and is always read as a string.
            NativeShopId = _reader.ReadString();
            IsReplacement = _reader.ReadBoolean();
            // The count sizes the array directly, and each entry then reads its own id, use count
            // and type in turn.
            int totalGrantedItems = _reader.ReadInt32();
            GrantedItems = new GrantedItemEntry[totalGrantedItems];
            for (int i = 0; i < totalGrantedItems; ++i)
            {
                GrantedItems[i] = new GrantedItemEntry();
                GrantedItems[i].ReadBinaryStream(_reader);
            }
            // The rule's three fields are read inline here rather than through a reader method on
            // ReplacementRule.
            byte isReplaceRuleNull = _reader.ReadByte();
            if (isReplaceRuleNull == 1)
            {
                ReplaceRule = new ReplacementRule();
                ReplaceRule.ReplaceWith = _reader.ReadString();
                ReplaceRule.Condition = (EReplaceRuleConditionType)_reader.ReadByte();
                ReplaceRule.Parameters = _reader.ReadString();
            }
            IsHidden = _reader.ReadBoolean();
            // The visibility group is the last byte and is cast without validation, so values
            // outside 0 to 3 pass through unchanged.
            VisibilityGroup = (EVisibilityGroup)_reader.ReadByte();
        }

        public override bool Equals(object obj)
        {
            ShopItem other = obj as ShopItem;
            if(other == null)
            {
                return false;
            }

            bool equal = true;
            // IsReplacement and ReplaceRule are not part of the comparison.
            equal &= (Id == other.Id
                && VisibilityGroup == other.VisibilityGroup
                && UiOrder == other.UiOrder
                && DisplayNameLocaTag == other.DisplayNameLocaTag
                && DisplayDescriptionLocaTag == other.DisplayDescriptionLocaTag
                && Icon == other.Icon
                && IconDisabled == other.IconDisabled
                && NativeShopId == other.NativeShopId
                && GrantedItems.Length == other.GrantedItems.Length
                && IsHidden == other.IsHidden);

            if (equal)
            {
                // Once the lengths match, granted items are compared pairwise by position,
                // stopping at the first mismatch, so the same items in a different order are
                // unequal.
                for(int i=0; i<GrantedItems.Length && equal!=false; i++)
                {
                    equal &= GrantedItems[i].Equals(other.GrantedItems[i]);
                }
            }
            return equal;
        }

        public override int GetHashCode()
        {
            // Same FNV-style mixing as GrantedItemEntry, with null strings contributing 0 and
            // granted items folded in array order.
            int hash = unchecked((int)2166136261);
            hash *= (int)16777619 ^ Id.GetHashCode();
            hash *= (int)16777619 ^ VisibilityGroup.GetHashCode();
            hash *= (int)16777619 ^ UiOrder.GetHashCode();
            hash *= (int)16777619 ^ (DisplayNameLocaTag == null ? 0 : DisplayNameLocaTag.GetHashCode());
            hash *= (int)16777619 ^ (DisplayDescriptionLocaTag == null ? 0 : DisplayDescriptionLocaTag.GetHashCode());
            hash *= (int)16777619 ^ (Icon == null ? 0 : Icon.GetHashCode());
            hash *= (int)16777619 ^ (IconDisabled == null ? 0 : IconDisabled.GetHashCode());
            hash *= (int)16777619 ^ NativeShopId.GetHashCode();
            hash *= (int)16777619 ^ IsHidden.GetHashCode();

            for(int i=0; i<GrantedItems.Length; i++)
                hash *= (int)16777619 ^ GrantedItems[i].GetHashCode();

            return hash;
        }
    }
}
