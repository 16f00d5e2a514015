// Stand-in for Google Play's in-app billing service (billing API 3) of the Play Store app
// (package com.android.vending, bound under the intent com.android.vending.billing.InAppBillingService.BIND):
// the host's part of Play billing. It implements the project's own IInAppBillingService through its
// Stub: billing is supported, product details are answered for the product ids asked with a
// placeholder price, every purchase screen answers unpaid (the user cancelled), nothing is owned.
// Only a test's own call (SetPaid) lets a purchase of a product end paid and owned until consumed.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Com.Android.Vending.Billing;
using Newtonsoft.Json;

namespace PlayBilling
{
	public class InAppBillingService : Service
	{
		public const string Package = "com.android.vending";
		public const string BindAction = "com.android.vending.billing.InAppBillingService.BIND";
		const int c_Ok = 0, c_UserCanceled = 1, c_BillingUnavailable = 3, c_ItemNotOwned = 8;

		static readonly HashSet<string> s_Paid = new HashSet<string>();
		static readonly List<Dictionary<string, object>> s_Owned = new List<Dictionary<string, object>>();

		/// <summary>Registers the service on the device, as the Play Store app installed (host).</summary>
		public static void Install()
		{
			ActivityThread.PackageServices[Package + "/" + BindAction] = typeof(InAppBillingService);
		}

		/// <summary>For tests only: purchases of this product end paid from now on.</summary>
		public static void SetPaid(string productId)
		{
			lock (s_Owned)
				s_Paid.Add(productId);
		}

		public override IBinder OnBind(Intent intent)
		{
			return new Stub();
		}

		static Bundle Response(int code)
		{
			var b = new Bundle();
			b.PutInt("RESPONSE_CODE", code);
			return b;
		}

		public class Stub : Java.Lang.Object, IBinder, IInAppBillingService
		{
			public int IsBillingSupported(int apiVersion, string packageName, string type)
			{
				return apiVersion >= 3 && (type == "inapp" || type == "subs") ? c_Ok : c_BillingUnavailable;
			}

			/// <summary>Every product id asked for exists, at a placeholder price of no currency.</summary>
			public Bundle GetSkuDetails(int apiVersion, string packageName, string type, Bundle skusBundle)
			{
				var ids = skusBundle.GetStringArrayList("ITEM_ID_LIST") ?? new List<string>();
				var details = ids.Select(id => JsonConvert.SerializeObject(new Dictionary<string, object> {
					{ "productId", id }, { "type", type }, { "price", "0.00 XXX" }, { "price_amount_micros", 0L },
					{ "price_currency_code", "XXX" }, { "title", id }, { "description", id } })).ToList();
				Console.WriteLine("I/Billing: product details for {0}", string.Join(", ", ids));
				var b = Response(c_Ok);
				b.PutStringArrayList("DETAILS_LIST", details);
				return b;
			}

			/// <summary>The purchase screen of the product, as a pending activity intent.</summary>
			public Bundle GetBuyIntent(int apiVersion, string packageName, string sku, string type, string developerPayload)
			{
				var intent = new Intent(Application.Context, typeof(PurchaseActivity));
				intent.PutExtra("productId", sku);
				intent.PutExtra("packageName", packageName);
				intent.PutExtra("developerPayload", developerPayload);
				var b = Response(c_Ok);
				b.PutParcelable("BUY_INTENT", PendingIntent.GetActivity(Application.Context, 0, intent, PendingIntentFlags.UpdateCurrent));
				return b;
			}

			public Bundle GetPurchases(int apiVersion, string packageName, string type, string continuationToken)
			{
				var b = Response(c_Ok);
				lock (s_Owned) {
					var owned = s_Owned.Where(p => (string)p["packageName"] == packageName).ToList();
					b.PutStringArrayList("INAPP_PURCHASE_ITEM_LIST", owned.Select(p => (string)p["productId"]).ToList());
					b.PutStringArrayList("INAPP_PURCHASE_DATA_LIST", owned.Select(p => JsonConvert.SerializeObject(p)).ToList());
					b.PutStringArrayList("INAPP_DATA_SIGNATURE_LIST", owned.Select(p => "").ToList());
				}
				return b;
			}

			public int ConsumePurchase(int apiVersion, string packageName, string purchaseToken)
			{
				lock (s_Owned)
					return s_Owned.RemoveAll(p => (string)p["purchaseToken"] == purchaseToken) > 0 ? c_Ok : c_ItemNotOwned;
			}
		}

		/// <summary>The Play Store's purchase screen: it answers at once, as the user who does not pay
		/// (RESULT_CANCELED, RESPONSE_CODE 1), unless a test has set the product paid.</summary>
		public class PurchaseActivity : Activity
		{
			protected override void OnCreate(Bundle savedInstanceState)
			{
				base.OnCreate(savedInstanceState);
				string sku = Intent.GetStringExtra("productId");
				var data = new Intent();
				bool paid;
				lock (s_Owned) {
					paid = s_Paid.Contains(sku);
					if (paid) {
						var token = Guid.NewGuid().ToString();
						var purchase = new Dictionary<string, object> {
							{ "packageName", Intent.GetStringExtra("packageName") }, { "orderId", token }, { "productId", sku },
							{ "developerPayload", Intent.GetStringExtra("developerPayload") },
							{ "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() }, { "purchaseState", 0 }, { "purchaseToken", token } };
						s_Owned.Add(purchase);
						data.PutExtra("INAPP_PURCHASE_DATA", JsonConvert.SerializeObject(purchase));
						data.PutExtra("INAPP_DATA_SIGNATURE", "");
					}
				}
				data.PutExtra("RESPONSE_CODE", paid ? c_Ok : c_UserCanceled);
				Console.WriteLine("I/Billing: purchase of {0}: RESPONSE_CODE {1} ({2})", sku, paid ? c_Ok : c_UserCanceled, paid ? "paid" : "user cancelled, unpaid");
				SetResult(paid ? Result.Ok : Result.Canceled, data);
				Finish();
			}
		}
	}
}
