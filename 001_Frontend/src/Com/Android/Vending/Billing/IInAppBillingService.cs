/*
 * Exposes the Google Play in-app billing service to C#: callers check whether billing is
 * supported, fetch SKU details, get a purchase intent, page through owned purchases with a
 * continuation token, and consume purchases. Every call passes an API version and the package
 * name.
 */
using System;
using Android.OS;
using Android.Runtime;
using Java.Lang;
using Com.Android.Vending.Billing;

namespace Com.Android.Vending.Billing
{
	public interface IInAppBillingService : IInterface, IJavaObject, IDisposable
	{
		int IsBillingSupported(int apiVersion, string packageName, string type);
		
		Bundle GetSkuDetails(int apiVersion, string packageName, string type, Bundle skusBundle);
		
		Bundle GetBuyIntent(int apiVersion, string packageName, string sku, string type, string developerPayload);
		
		Bundle GetPurchases(int apiVersion, string packageName, string type, string continuationToken);

		int ConsumePurchase(int apiVersion, string packageName, string purchaseToken);
	}
}
