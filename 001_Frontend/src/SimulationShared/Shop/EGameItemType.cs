/*
 * Byte-coded shop item kinds, numbered 1 to 3.
 */
namespace SimulationShared.Shop
{
	public enum EGameItemType : byte
	{
		Currency = 0x01,
    ResourceBuildingStorageItem = 0x02,
    AdditionalBuilderUnlock = 0x03
	}
}
