/*
 * Byte-coded conditions for shop replace rules; only one exists, at 1.
 */
namespace SimulationShared.Shop
{
	public enum EReplaceRuleConditionType : byte
	{
    ResourceBuildingStorageItemGEQ = 0x01,
	}
}
