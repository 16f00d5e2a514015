/*
 * Defines queued in-app purchase work. Each job runs once through Execute.
 */
using Android.Provider;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Gms.Games;
using Android.Gms.Common.Apis;
using WebSocket4Net;
using Android.Util;
using SharpFont;
using LZ4n;

namespace SyraLin.IAP
{
    abstract class IAPJob
    {
        protected IAPJob()
        { }

        /// <summary>
        /// Execute reports through updateInventory whether the inventory should be refreshed
        /// afterwards.
        /// </summary>
        public abstract void Execute(out bool updateInventory);
    }

    class IAPUpdateCatalogJob : IAPJob
    {
        public override void Execute(out bool updateInventory)
        {
            IAPManager.UpdateCatalog();
            updateInventory = false;
        }
    }
}
