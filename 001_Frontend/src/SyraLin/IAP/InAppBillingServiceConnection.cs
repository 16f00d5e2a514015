/*
 * Connects an Android activity to the Google Play in-app billing service. Connect binds to the
 * service, restricted to the Play Store package. When Android reports the binding,
 * OnServiceConnected wraps the binder as the billing interface and checks API version 3 support
 * for one-time items and subscriptions. Only on success does it set Connected and raise
 * OnConnected. OnServiceDisconnected clears the service and raises OnDisconnected, while
 * Disconnected unbinds on request. The nested types hold product, purchase and payload data, plus
 * the response codes, item types and bundle keys used with the service.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Provider;
using Android.Graphics;




namespace SyraLin.IAP
{
    public class InAppBillingServiceConnection : Java.Lang.Object, Android.Content.IServiceConnection
    {
        public InAppBillingServiceConnection(Android.App.Activity activity)
        {
            this.m_Activity = activity;
        }

        public Com.Android.Vending.Billing.IInAppBillingService Service { get; private set; }

        private Android.App.Activity m_Activity;

        public void Connect()
        {
            var serviceIntent = new Android.Content.Intent("com.android.vending.billing.InAppBillingService.BIND");
            m_Activity.PackageManager.QueryIntentServices(serviceIntent, 0);

            // Setting the package limits the bind to the Play Store's service.
            serviceIntent.SetPackage("com.android.vending");
            // Binding is asynchronous. Service stays null until OnServiceConnected runs.
            m_Activity.BindService(serviceIntent, this, Android.Content.Bind.AutoCreate);
        }

        public void Disconnected()
        {
            // Unbinding here neither clears Service or Connected nor raises OnDisconnected.
            m_Activity.UnbindService(this);
        }

        public void OnServiceConnected(Android.Content.ComponentName name, Android.OS.IBinder service)
        {
            Service = Com.Android.Vending.Billing.IInAppBillingServiceStub.AsInterface(service);
            string packageName = m_Activity.PackageName;

            try
            {
                // A failed in-app check sets Connected false, but the subscription check below
                // then decides the final value.
                int responseCode = Service.IsBillingSupported(InAppBillingServiceConnection.Billing.APIVersion, packageName, InAppBillingServiceConnection.ItemType.InApp);
                if (responseCode != InAppBillingServiceConnection.BillingResult.OK)
                {
                    Connected = false;
                }

                responseCode = Service.IsBillingSupported(InAppBillingServiceConnection.Billing.APIVersion, packageName, InAppBillingServiceConnection.ItemType.Subscription);
                // Connected is true, and OnConnected is raised, only when the subscription check
                // returns OK.
                if (responseCode == InAppBillingServiceConnection.BillingResult.OK)
                {
                    Connected = true;
                    RaiseOnConnected(Connected);
                }
                else
                {
                    Connected = false;
                }
            }
            catch (Exception)
            {
                // A remote exception leaves Connected false and raises no event.
                Connected = false;
            }
        }

        public void OnServiceDisconnected(Android.Content.ComponentName name)
        {
            // Called by Android when the service process goes away. The service reference is
            // dropped so callers can see it is gone.
            this.Connected = false;
            Service = null;
            RaiseOnDisconnected();
        }

        public bool Connected { get; private set; }

        protected virtual void RaiseOnConnected(bool connected)
        {
            if (!connected) return;

            // The handler is copied to a local, so an unsubscribe between the null check and the
            // call cannot leave a null delegate to invoke.
            var handler = OnConnected;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        protected virtual void RaiseOnDisconnected()
        {
            var handler = OnDisconnected;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #region Types
        public sealed class Product
        {
            public string Title { get; set; }
            public string Price { get; set; }
            public string Type { get; set; }
            public string Description { get; set; }
            public string ProductId { get; set; }
            public long Price_amount_micros { get; set; }
            public string Price_currency_code { get; set; }
        }

        public class Purchase
        {
            public string PackageName { get; set; }
            public string OrderId { get; set; }
            public string ProductId { get; set; }
            public string DeveloperPayload { get; set; }
            public long PurchaseTime { get; set; }
            public int PurchaseState { get; set; }
            public string PurchaseToken { get; set; }
        }

        /// <summary>
        /// This is serialized by CatalogItem.Buy and deserialized by InventoryItem from
        /// DeveloperPayload, so both sides must keep these property names.
        /// </summary>
        public class BuyPayload
        {
            public long Price_amount_micros { get; set; }
            public string Price_currency_code { get; set; }
            public string guid { get; set; }
        }

        public sealed class BillingResult
        {
            public static int OK { get { return 0; } }
            public static int UserCancelled { get { return 1; } }
            public static int Error { get { return 6; } }
        }

        public sealed class ItemType
        {
            public static string InApp { get { return "inapp"; } }
            public static string Subscription { get { return "subs"; } }
        }

        public sealed class Billing
        {
            public static int APIVersion { get { return 3; } }

            public static string SkuDetailsList { get { return "DETAILS_LIST"; } }
            public static string ItemIdList { get { return "ITEM_ID_LIST"; } }
        }

        public static class Response
        {
            public static string Code { get { return "RESPONSE_CODE"; } }
            public static string BuyIntent { get { return "BUY_INTENT"; } }
            public static string InAppDataSignatureList { get { return "INAPP_DATA_SIGNATURE_LIST"; } }
            public static string InAppPurchaseItemList { get { return "INAPP_PURCHASE_ITEM_LIST"; } }
            public static string InAppPurchaseDataList { get { return "INAPP_PURCHASE_DATA_LIST"; } }
            public static string InAppContinuationToken { get { return "INAPP_CONTINUATION_TOKEN"; } }
        }
        #endregion

        #region Events
        public event EventHandler OnConnected;

        public event EventHandler OnDisconnected;

        #endregion
    }
}
