/*
 * Sends a revenue event to the Adjust SDK under the given event id, amount and currency.
 */
using Com.Adjust.Sdk;

namespace SyraLin.Tracking
{
	public static class Adjust
	{
		public static void TrackRevenue(string id, double amount, string currency)
		{
			AdjustEvent adjustEvent = new AdjustEvent(id);
			adjustEvent.SetRevenue(amount, currency);
			Com.Adjust.Sdk.Adjust.TrackEvent(adjustEvent);
		}
	}
}
