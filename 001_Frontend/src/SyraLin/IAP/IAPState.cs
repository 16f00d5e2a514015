namespace SyraLin.IAP
{
	/// <summary>
	/// Purchase states as the billing service reports them in a purchase's purchaseState; Failed
	/// is set locally (InventoryItem.SetFail). A purchase still being bought carries int.MaxValue.
	/// </summary>
	internal enum IAPState
	{
		Success = 0,
		Cancelled = 1,
		Refunded = 2,
		Failed = 3,
	}
}
