/*
 * Wraps a native placement and tracking SDK for an Android app. Placement pairs one native
 * placement object with a listener that turns its purchase and reward requests into the static
 * Beldarex events. Beldarex passes connection, activity lifecycle, purchase and user data calls
 * straight to the native binding. A subscriber answers each request through an Action<bool>
 * callback: true completes the native request, while false or having no subscriber cancels it. The
 * VersionChange methods clear the subscribers and bump a shared reset counter.
 */
using System;
using Android.Content;
using Android.App;
using SyraLin.Application;
using Com.Beldarex;

namespace SyraLin.Tracking
{
	/// <summary>
	/// Placement.
	/// </summary>
	public class Placement
	{
		/// <summary>
		/// Listener handed to the native placement. The content and request-status callbacks are
		/// left empty; only the purchase and reward requests are sent on.
		/// </summary>
		private class Helper : Java.Lang.Object, ITJPlacementListener
		{
			public void OnContentDismiss(TJPlacement p0)
			{
			}
			public void OnContentReady(TJPlacement p0)
			{
			}
			public void OnContentShow(TJPlacement p0)
			{
			}
			public void OnPurchaseRequest(TJPlacement p0, ITJActionRequest p1, string p2)
			{
			    // The native request stays open until the subscriber invokes the callback. True
			    // then calls Completed and false calls Cancelled.
			    Beldarex.FirePurchaseRequest(p2, r => 
				{
					if(r == true)
						p1.Completed();
					else
						p1.Cancelled();
				});
			}
			public void OnRequestFailure(TJPlacement p0, TJError p1)
			{
			}
			public void OnRequestSuccess(TJPlacement p0)
			{
			}
			public void OnRewardRequest(TJPlacement p0, ITJActionRequest p1, string p2, int p3)
			{
			    // Routed the same way as purchases, with the reward count p3 passed along beside
			    // the item.
			    Beldarex.FireRewardRequest(p2, p3, r => 
				{
					if(r == true)
						p1.Completed();
					else
						p1.Cancelled();
				});
			}
		}

		private TJPlacement m_Placement;
		/// <summary>
		/// Holds the same listener instance that was given to the native placement, for as long as
		/// this Placement lives.
		/// </summary>
		private Helper m_Helper;

		internal Placement(string name)
		{
			m_Helper = new Helper();
			// The placement is bound to whichever main activity is current when this constructor
			// runs.
			m_Placement = new TJPlacement(Application.Application.Current.MainActivity, name, m_Helper);
		}

		public bool Available
		{
			get { return m_Placement.IsContentAvailable; }
		}

		public bool Ready
		{
			get { return m_Placement.IsContentReady; }
		}

		public void Request()
		{
			m_Placement.RequestContent();
		}

		public void Show()
		{
			m_Placement.ShowContent();
		}
	}

	/// <summary>
	/// Beldarex.
	/// </summary>
	public static class Beldarex
	{
		/// <summary>
		/// Drops every subscriber to both request events, so handlers registered before the reset
		/// no longer receive requests. Any request after that is answered with false.
		/// </summary>
		[SyraLin.Base.MergerCustomReset]
		internal static void VersionChangeReset()
		{
			ClearHandlers();
		}

		internal static void VersionChangeRestart()
		{
			NoOp();
		}

		internal static void VersionChangeInit()
		{
			BumpResetCounter();
			NoOp();
		}

		public static event PurchaseRequest OnPurchaseRequest;
		public static event RewardRequest OnRewardRequest;

		internal static void FirePurchaseRequest(string item, Action<bool> result)
		{
			// With no subscriber the request is refused at once through result(false), so the
			// native request is cancelled and not left open.
			if (OnPurchaseRequest != null)
                OnPurchaseRequest(item, result);
            else
                result(false);
		}

		internal static void FireRewardRequest(string item, int count, Action<bool> result)
		{
			if (OnRewardRequest != null)
                OnRewardRequest(item, count, result);
            else
                result(false);
		}

		public static void Connect(Context context, string appKey)
		{
			Com.Beldarex.Beldarex.Connect(context, appKey);
		}

		public static void OnStart(Activity activity)
		{
			Com.Beldarex.Beldarex.OnActivityStart(activity);
		}

		public static void OnStop(Activity activity)
		{
			Com.Beldarex.Beldarex.OnActivityStop(activity);
		}

		public static void TrackPurchase(string productIdentifier, string currencyCode, double price, string campaignId = null)
		{
			// Only NaN is replaced, and it is sent as 0.0. Infinities and negative prices pass
			// through unchanged.
			if(double.IsNaN(price) == true)
				price = 0.0;

			Com.Beldarex.Beldarex.TrackPurchase(productIdentifier, currencyCode, price, campaignId);
		}

		public static void SetGcmSender(string id)
		{
			Com.Beldarex.Beldarex.SetGcmSender(id);
		}

		/// <summary>
		/// Creates a new placement.
		/// </summary>
		/// <param name="name">The name of the placement.</param>
		public static Placement CreatePlacement(string name)
		{
			return new Placement(name);
		}

		/// <summary>
      	/// Sets a value representing what level the current user on a device is.
		/// </summary>
		public static void TrackUserLevel(int level)
		{
			Com.Beldarex.Beldarex.SetUserLevel(level);
		}

		/// <summary>
      	/// Sets a user defined cohort value for the current user on a device.
		/// </summary>
		/// <param name="id">Id of the cohort variable to set.</param>
		/// <param name="value">The value to set the cohort to.</param>
		public static void SetUserCohortVariable(int id, string value)
		{
			Com.Beldarex.Beldarex.SetUserCohortVariable(id, value);
		}

		public static void ClearHandlers()
		{
			OnRewardRequest = null;
			OnPurchaseRequest = null;
		}

		public static void NoOp()
		{
		}

		/// <summary>
		/// NoInlining and NoOptimization keep the JIT from folding this increment into its callers,
		/// so it always runs as its own call.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
		public static void BumpResetCounter()
		{
			Frontend.VersionManager.ResetCounter++;
		}
	}
}
