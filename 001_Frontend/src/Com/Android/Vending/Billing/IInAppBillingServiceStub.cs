using Android.OS;

namespace Com.Android.Vending.Billing
{
	/// <summary>
	/// Client side of the billing service binding (the AIDL stub's AsInterface): the service is
	/// in-process here, so its binder is the service interface itself; anything else is no
	/// billing service.
	/// </summary>
	public static class IInAppBillingServiceStub
	{
		public static IInAppBillingService AsInterface(IBinder _binder)
		{
			return _binder as IInAppBillingService;
		}
	}
}
