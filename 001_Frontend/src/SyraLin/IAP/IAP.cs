/*
 * Queues in-app billing work (inventory refresh, purchase, consume) as jobs that run one at a time
 * on the thread pool. It keeps static catalog and inventory lists that are swapped whole and
 * announced on the app thread through OnCatalogChanged and OnInventoryChanged. Init must run
 * first: it stores the activity and package name and connects the billing service, whose connect
 * callback queues an inventory fetch. Buy gets a buy intent, adds a placeholder item to
 * s_ItemsOnFly and to the inventory, then launches the purchase flow. ActivityResult then drops or
 * fails those placeholders and queues another refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Provider;
using Newtonsoft.Json;

namespace SyraLin.IAP
{
	/// <summary>
	/// Job that makes no billing call itself; it only sets the flag so ExecuteJobs runs
	/// UpdateInventory once the queue is empty.
	/// </summary>
	class IAPUpdateInventoryJob : IAPJob
	{
		public override void Execute (out bool updateInventory)
		{
			updateInventory = true;
		}
	}

	/// <summary>
	/// Job that starts a purchase flow and leaves updateInventory false; on this path the refresh
	/// is queued by ActivityResult after the purchase activity returns.
	/// </summary>
	class IAPBuyJob : IAPJob
	{
		string m_Sku;
		string m_ItemType;
		string m_Payload;

		public IAPBuyJob (string sku, string itemType, string payload)
		{
			m_Sku = sku;
			m_ItemType = itemType;
			m_Payload = payload;
		}

		public override void Execute (out bool updateInventory)
		{
			updateInventory = false;
			IAPManager.Buy(m_Sku, m_ItemType, m_Payload);
		}
	}


	/// <summary>
	/// Job that consumes a purchase by token and asks for an inventory refresh afterwards, so the
	/// consumed item drops out once the service stops returning it.
	/// </summary>
	class IAPConsumeJob : IAPJob
	{
		string m_Token;

		public IAPConsumeJob(string token)
		{
			m_Token = token;
		}


		public override void Execute (out bool updateInventory)
		{
			updateInventory = true;
			IAPManager.Consume (m_Token);
		}
	}





	/// <summary>
	/// Supports in-app purchasing.
	/// 
	/// To subscribe to the list of products in the app and a list of items in the inventory:
	/// - subscribe to OnCatalogChanged
	/// - subscribe to OnInventoryChanged
	/// Note that items of both lists are read-only and should not be modified by the user.
	/// </summary>
	public static class IAPManager
	{
		/// <summary>
		/// Nulls all static state through ClearStaticState; the collections stay null until
		/// VersionChangeRestart or VersionChangeInit calls InitStaticState again.
		/// </summary>
		[SyraLin.Base.MergerCustomReset]
		internal static void VersionChangeReset()
		{
			ClearStaticState();
		}

		internal static void VersionChangeRestart()
		{
			InitStaticState();
		}

		internal static void VersionChangeInit()
		{
			IncrementResetCounter();
			InitStaticState();
		}

		/// <summary>
		/// Set by Init and cleared by Shutdown; Buy launches the purchase intent from this
		/// activity, and the package name goes with every billing call.
		/// </summary>
		static Activity m_Activity;
		static string m_PackageName;
		static InAppBillingServiceConnection m_Connection;

		public static void Init(Activity activity)
		{
			m_Activity = activity;
			m_PackageName = m_Activity.PackageName;

			// Handlers are attached before Connect so the connected callback, which queues the
			// first inventory fetch, is not missed.
			m_Connection = new InAppBillingServiceConnection (activity);
			m_Connection.OnConnected += Connection_OnConnected;
			m_Connection.OnDisconnected += Connection_OnDisconnected;
			m_Connection.Connect ();

		}
		public static event ChangeMethod OnCatalogChanged;
		public static event ChangeMethod OnInventoryChanged;
		/// <summary>
		/// Updates replace these lists whole through Interlocked.Exchange, so a reader that took
		/// Catalog or Inventory keeps enumerating the list it got while a refresh builds a new one.
		/// </summary>
		static List<ICatalogItem> s_Catalog = new List<ICatalogItem> ();
		static List<IInventoryItem> s_Inventory = new List<IInventoryItem> ();
		#region public static IEnumerable<ICatalogItem> Catalog
		/// <summary>
		/// Request the updated catalog
		/// Product availability is not guaranteed immediately after purchase
		/// (i.e. purchasing something does not mean you will see it immediately from this call)
		/// </summary>
		public static void UpdateCatalogItems()
		{
			AddJob(new IAPUpdateCatalogJob());
		}

		/// <summary>
		/// Gets a list of products in the app.
		/// (The item(s) within the arrays are read-only and should not be modified by the user.)
		/// </summary>
		public static IEnumerable<ICatalogItem> Catalog { get { return s_Catalog; } }
		#endregion


		#region public static IEnumerable<IInventoryItem> Inventory
		/// <summary>
		/// Gets a list of unconsumed items in the account.
		/// (The item(s) within the arrays are read-only and should not be modified by the user.)
		/// </summary>
		public static IEnumerable<IInventoryItem> Inventory { get { return s_Inventory; } }

		/// <summary>
		/// Updates the inventory.
		/// Use to ensure you have the up to date list of unconsumed in-app purchases.
		/// </summary>
		public static void FetchInventory()
		{
			AddJob(new IAPUpdateInventoryJob());
		}
		#endregion




		/// <summary>
		/// int.MinValue means no handler is registered yet; EnsureActivityResultHandler registers
		/// once and reuses the returned request code for every purchase.
		/// </summary>
		static int m_RequestCode = int.MinValue;
		static void EnsureActivityResultHandler()
		{
			if(m_RequestCode == int.MinValue)
			{
				m_RequestCode = Application.Application.Current.RegisterActivityResultHandler (ActivityResult);
			}
		}

		/// <summary>
		/// Runs when the purchase activity returns. With no data the result code decides: Ok counts
		/// as success and anything else as user cancellation; otherwise the response code is read
		/// from the intent extras.
		/// </summary>
		static void ActivityResult(Result resultCode, Intent data)
		{
			// if data is null, most likely the user cancelled the purchase
			int responseCode;
			if(data == null)
			{
				if(resultCode == Result.Ok){
					responseCode = InAppBillingServiceConnection.BillingResult.OK;
				}
				else
				{
					responseCode = InAppBillingServiceConnection.BillingResult.UserCancelled;
				}
			}
			else
			{
				responseCode = GetReponseCodeFromIntent (data);
			}


			// On success the placeholders are just dropped, so the refresh queued below removes
			// them from the inventory. On failure each one is marked failed and stays listed until
			// RemoveOnFlyItem takes it out of s_ItemsOnFly.
			lock(s_ItemsOnFly)
			{
				if(responseCode == InAppBillingServiceConnection.BillingResult.OK)
				{
					s_ItemsOnFly.Clear ();
				}
				else
				{
					// some error occurred
					foreach(var item in s_ItemsOnFly.Values)
					{
						item.SetFail ();
					}
				}
			}

			// Only failures fire OnInventoryChanged here so listeners see the failed state at
			// once; on success the change is reported by the refresh job.
			if(responseCode != InAppBillingServiceConnection.BillingResult.OK)
			{
				Application.Application.Current.ExecuteOnAppThread (delegate 
					{
						if(OnInventoryChanged != null)
						{
							// fire the inventory changed
							OnInventoryChanged ();
						}
					});
			}


			AddJob(new IAPUpdateInventoryJob());
		}

		static void Connection_OnDisconnected (object sender, EventArgs e)
		{
			
		}
		static void Connection_OnConnected (object sender, EventArgs e)
		{
			FetchInventory ();
		}



		/// <summary>
		/// Returns 0 when the bundle has no response code entry.
		/// </summary>
		public static int GetResponseCodeFromBundle(Bundle bunble)
		{
			return bunble.GetInt(InAppBillingServiceConnection.Response.Code, 0);
		}
		/// <summary>
		/// A missing response code counts as OK, a Java number is unboxed to int, and any other
		/// type maps to BillingResult.Error.
		/// </summary>
		public static int GetReponseCodeFromIntent(Intent intent)
		{
			var responseCodeObj = intent.Extras.Get (InAppBillingServiceConnection.Response.Code);
			if(responseCodeObj == null)
			{
				return InAppBillingServiceConnection.BillingResult.OK;
			}
			else if(responseCodeObj is Java.Lang.Number)
			{
				return ((Java.Lang.Number)responseCodeObj).IntValue();
			}
			return InAppBillingServiceConnection.BillingResult.Error;
		}


		/// <summary>
		/// Jobs are queued under a lock on m_Jobs; m_JobExecuteLock only marks that some
		/// thread-pool worker is draining the queue.
		/// </summary>
		static Queue<IAPJob> m_Jobs = new Queue<IAPJob>();
		static object m_JobExecuteLock = new Object();
		internal static void AddJob(IAPJob job)
		{
			lock (m_Jobs) {
				m_Jobs.Enqueue (job);
				// One work item is queued per job, but the extra ones return at once from
				// ExecuteJobs while another worker holds m_JobExecuteLock.
				ThreadPool.UnsafeQueueUserWorkItem (ExecuteJobs, null);
			}
		}

		/// <summary>
		/// Drains the queue on one worker at a time. Each job is tried up to three times, and if
		/// all three throw, the last exception is rethrown and draining stops. Jobs that ask for a
		/// refresh set a pending flag, and UpdateInventory runs once, also with three tries, only
		/// when the queue is empty, so several consume jobs in a row cause a single refresh.
		/// </summary>
		internal static void ExecuteJobs (object o)
		{
			if (!Monitor.TryEnter (m_JobExecuteLock))
				return;

			try{
				bool updateInventory = false;

				for (;;) {
					IAPJob job = null;
					lock (m_Jobs) {
						if (m_Jobs.Count > 0) {
							job = m_Jobs.Dequeue ();
						}
					}
					if (job != null) {

						bool jobUpdateInventory = false;
						int count = 3;
						Exception error = null;
						while (count > 0) {
							--count;
							error = null;
							try {
								job.Execute (out jobUpdateInventory);
								break;
							} catch (Exception e) {
								error = e;
							}
						}
						if (error != null)
							throw error;

						if (jobUpdateInventory) {
							updateInventory = true;
						}
					} else {
						if(updateInventory)
						{
							// execute the update
							int count = 3;
							Exception error = null;
							while (count > 0) {
								--count;
								error = null;
								try {
									UpdateInventory ();
									updateInventory = false;
									break;
								} catch (Exception e) {
									error = e;
								}
							}
							if (error != null)
								throw error;

							// Goes back to the queue after the refresh, since jobs may have
							// arrived while it ran.
							continue;
						}
						// The empty check and the release happen under the queue lock, so a racing
						// AddJob either is seen here or its own work item later finds the execute
						// lock free.
						lock (m_Jobs) {
							if (m_Jobs.Count == 0) { 
								Monitor.Exit (m_JobExecuteLock); 
								return; 
							}
						}
					}
				}

			} finally {
				// The lock is still held here only when a job or refresh exception escapes; the
				// normal exit has already released it.
				if (Monitor.IsEntered (m_JobExecuteLock))
					Monitor.Exit (m_JobExecuteLock);
			}

		}

		/// <summary>
		/// Does nothing unless connected. Works on a copy of the inventory: every order id the
		/// service returns, plus the id of each item in s_ItemsOnFly, is kept, and anything else is
		/// removed. Example: inventory A, B and on-fly placeholder P; the service returns A and C;
		/// A is updated, C added, B removed, P kept.
		/// </summary>
		static void UpdateInventory()
		{
			if(m_Connection != null && m_Connection.Connected)
			{
				string continueToken = string.Empty;

				// before querying, make a copy of all of the on fly items
				// make sure to accumulate it in while we query
				HashSet<string> orderIds  = new HashSet<string>();
				lock(s_ItemsOnFly)
				{
					foreach(var kvp in s_ItemsOnFly)
					{
						orderIds.Add(kvp.Value.Id);
					}
				}



				bool inventoryChanged = false;
				var newItems = new List<IInventoryItem>(s_Inventory);

				// Pages with the continuation token; a non-OK response ends the loop, and the
				// removal pass runs on the ids gathered so far.
				do
				{
					// load all managed items
					var bundle = m_Connection.Service.GetPurchases (InAppBillingServiceConnection.Billing.APIVersion, m_PackageName, InAppBillingServiceConnection.ItemType.InApp, string.IsNullOrEmpty(continueToken) ? null : continueToken);
					int responseCode = GetResponseCodeFromBundle(bundle);
					if(responseCode != InAppBillingServiceConnection.BillingResult.OK)
						break;

					var ownedSkus = bundle.GetStringArrayList(InAppBillingServiceConnection.Response.InAppPurchaseItemList);
					var purchaseDataList = bundle.GetStringArrayList(InAppBillingServiceConnection.Response.InAppPurchaseDataList);
					var signatureList = bundle.GetStringArrayList(InAppBillingServiceConnection.Response.InAppDataSignatureList);

					// The three lists are read by the same index, so entry i of each describes one
					// purchase.
					for (int i = 0; i < ownedSkus.Count; i++) {
						var purchaseData = purchaseDataList[i];
						var signature = signatureList[i];
						InAppBillingServiceConnection.Purchase purchase = JsonConvert.DeserializeObject<InAppBillingServiceConnection.Purchase>(purchaseData);

						bool newItem = true;
						orderIds.Add(purchase.OrderId);
						foreach (var item in newItems) {
							if(item.Id == purchase.OrderId)
							{
								// Existing items are updated in place and count as a change only
								// when Update reports one.
								if(((InventoryItem)item).Update (purchase, purchaseData, signature))
								{
									inventoryChanged = true;
								}
								newItem = false;
								break;
							}
						}
						if(newItem)
						{
							inventoryChanged = true;
							newItems.Add (new InventoryItem (purchase, purchaseData, signature));
						}
					}

					continueToken = bundle.GetString(InAppBillingServiceConnection.Response.InAppContinuationToken);
				}while(!string.IsNullOrWhiteSpace(continueToken));


				// remove "deleted/consumed/expired" items
				int idx = 0;
				// The index advances only when nothing was removed, so the element shifted into
				// idx is not skipped.
				while(idx < newItems.Count)
				{
					if(!orderIds.Contains(newItems[idx].Id))
					{
						newItems.RemoveAt (idx);
						inventoryChanged = true;
					}
					else
					{
						++idx;
					}
				}

				// Listeners are called only when something was added, changed or removed, and
				// always through ExecuteOnAppThread rather than on this worker thread.
				if(inventoryChanged)
				{
					Interlocked.Exchange (ref s_Inventory, newItems);
					Application.Application.Current.ExecuteOnAppThread (delegate 
						{
							if(OnInventoryChanged != null)
							{
								// fire the inventory changed
								OnInventoryChanged ();
							}
						});
				}
			}
		}

		/// <summary>
		/// Queries details for the names given to SetProducts. Any exception empties the result,
		/// but the catalog is still replaced and OnCatalogChanged fired, so a failed query shows up
		/// as an empty catalog.
		/// </summary>
		internal static void UpdateCatalog()
		{
			if(m_Connection != null && m_Connection.Connected)
			{
				var list = new List<ICatalogItem>();
				try
				{
					var bundle = new Bundle();
					bundle.PutStringArrayList(InAppBillingServiceConnection.Billing.ItemIdList, s_ProductNames);
					var products = m_Connection.Service.GetSkuDetails(InAppBillingServiceConnection.Billing.APIVersion, m_PackageName, InAppBillingServiceConnection.ItemType.InApp, bundle);
					if(products.ContainsKey(InAppBillingServiceConnection.Billing.SkuDetailsList))
					{
						var list1 = products.GetStringArrayList(InAppBillingServiceConnection.Billing.SkuDetailsList);
						if(list1 != null)
						{
							foreach(var json in list1)
							{
								var product = JsonConvert.DeserializeObject<InAppBillingServiceConnection.Product>(json);
								list.Add ( new CatalogItem(product) );
							}
						}
					}
				}

				catch(Exception)
				{
					list.Clear ();
				}
				Interlocked.Exchange (ref s_Catalog, list);
				Application.Application.Current.ExecuteOnAppThread (delegate 
					{
						if(OnCatalogChanged != null)
						{
							// fire the catalog changed
							OnCatalogChanged ();
						}
					});
			}
		}



		/// <summary>
		/// Without a payload, a new GUID string becomes the developer payload. The placeholder gets
		/// its own GUID order id and PurchaseState int.MaxValue. It is keyed by sku in
		/// s_ItemsOnFly, so a second Buy of the same sku replaces the entry, and it is appended to
		/// the inventory before the purchase activity starts.
		/// </summary>
		internal static void Buy(string sku, string itemType, string payLoad = null)
		{
			// make sure the result handler is setup
			EnsureActivityResultHandler ();

			if(m_Connection != null && m_Connection.Connected)
			{
				Bundle buyIntentBundle = null;
				if(payLoad == null)
				{
					payLoad = Guid.NewGuid().ToString();
				}
				buyIntentBundle = m_Connection.Service.GetBuyIntent(InAppBillingServiceConnection.Billing.APIVersion, m_PackageName, sku, itemType, payLoad);        
				var responseCode = GetResponseCodeFromBundle(buyIntentBundle);

				// A failed buy intent returns with no placeholder and no event.
				if(responseCode != InAppBillingServiceConnection.BillingResult.OK)
				{
					// we cannot get the buy intent  for some reason
					return;
				}

				var pendingIntent = buyIntentBundle.GetParcelable(InAppBillingServiceConnection.Response.BuyIntent) as PendingIntent;
				if(pendingIntent != null)
				{
					// buy intent retrived ok, launch it
					// we also add a state for the on fly item

					lock(s_ItemsOnFly)
					{
						// add the item to fake inventory
						InventoryItem newItem = new InventoryItem (new InAppBillingServiceConnection.Purchase () 
						{
							OrderId = Guid.NewGuid().ToString(), 
							DeveloperPayload = payLoad, 
							ProductId = sku,
							PurchaseState = int.MaxValue
						}, string.Empty, string.Empty);
						s_ItemsOnFly[sku] = newItem;
						var newItems = new List<IInventoryItem>(s_Inventory);
						newItems.Add (newItem);
						Interlocked.Exchange (ref s_Inventory, newItems);
						Application.Application.Current.ExecuteOnAppThread (delegate 
							{
								if(OnInventoryChanged != null)
								{
									// fire the inventory changed
									OnInventoryChanged ();
								}
							});
					}

					m_Activity.StartIntentSenderForResult (pendingIntent.IntentSender, m_RequestCode, 
						new Intent (), 0, 0, 0);
				}
			}
		}

		/// <summary>
		/// Buy keys placeholders by sku; once the entry is gone, the queued refresh no longer keeps
		/// that placeholder in the inventory.
		/// </summary>
		internal static void RemoveOnFlyItem(string id)
		{
			lock(s_ItemsOnFly)
			{
				s_ItemsOnFly.Remove (id);
			}
			AddJob(new IAPUpdateInventoryJob());
		}

		/// <summary>
		/// Runs on the job worker through IAPConsumeJob, which retries it up to three times if it
		/// throws.
		/// </summary>
		internal static void Consume(string token)
		{
			m_Connection.Service.ConsumePurchase (InAppBillingServiceConnection.Billing.APIVersion, m_PackageName, token);
		}

		/// <summary>
		/// Detaches handlers and disconnects, empties the lists in place, and resets the request
		/// code so the next Buy registers a new handler. It drops all subscribers and leaves
		/// s_ItemsOnFly and s_ProductNames as they are.
		/// </summary>
		internal static void Shutdown()
		{
			m_Activity = null;
			m_PackageName = null;
			if(m_Connection != null)
			{
				m_Connection.OnConnected -= Connection_OnConnected;
				m_Connection.OnDisconnected -= Connection_OnDisconnected;
				m_Connection.Disconnected ();
				m_Connection = null;
			}


			s_Catalog.Clear ();
			s_Inventory.Clear ();

			m_RequestCode = int.MinValue;
			m_Jobs.Clear ();
			m_JobExecuteLock = new Object();
			OnCatalogChanged = null;
			OnInventoryChanged = null;
		}

		static Dictionary<string, InventoryItem> s_ItemsOnFly = new Dictionary<string, InventoryItem>();

		static string[] s_ProductNames = null;
		/// <summary>
		/// Stores a copy, so later changes to the caller's array do not alter the product list
		/// UpdateCatalog sends.
		/// </summary>
		public static void SetProducts(string[] names)
		{
			s_ProductNames = (string[])names.Clone ();
		}

		/// <summary>
		/// Nulls every static, including the collections; InitStaticState must run before the job
		/// queue or any list is used again.
		/// </summary>
		public static void ClearStaticState()
		{
			s_ProductNames = null;
			OnInventoryChanged = null;
			OnCatalogChanged = null;
			s_ItemsOnFly = null;
			m_JobExecuteLock = null;
			m_Jobs = null;
			m_RequestCode = 0;
			s_Inventory = null;
			s_Catalog = null;
			m_Connection = null;
			m_PackageName = null;
			m_Activity = null;
		}

		public static void InitStaticState()
		{
			s_Catalog = new List<ICatalogItem> ();
			s_Inventory = new List<IInventoryItem> ();
			m_RequestCode = int.MinValue;
			m_Jobs = new Queue<IAPJob>();
			m_JobExecuteLock = new Object();
			s_ItemsOnFly = new Dictionary<string, InventoryItem>();
		}

		/// <summary>
		/// NoInlining and NoOptimization keep this increment a real call each time it is invoked.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
		public static void IncrementResetCounter()
		{
			Frontend.VersionManager.ResetCounter++;
		}
	}

}
