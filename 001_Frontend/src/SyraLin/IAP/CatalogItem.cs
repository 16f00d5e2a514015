/*
 * Wraps a store product as a catalog entry. Buying it queues a purchase job carrying a JSON
 * payload of price, currency and a new GUID.
 */
using System;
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
using Newtonsoft.Json;

namespace SyraLin.IAP
{
    internal class CatalogItem : ICatalogItem
    {
        protected InAppBillingServiceConnection.Product m_Product;
        internal CatalogItem(InAppBillingServiceConnection.Product product)
        {
            this.m_Product = product;
        }

        public string Price
        {
            get
            {
                return m_Product.Price;
            }
        }

        public string ProductId
        {
            get
            {
                return m_Product.ProductId;
            }
        }

        public void Buy()
        {
            InAppBillingServiceConnection.BuyPayload buyPayload = new InAppBillingServiceConnection.BuyPayload();
            buyPayload.Price_amount_micros = m_Product.Price_amount_micros;
            buyPayload.Price_currency_code = m_Product.Price_currency_code;
            // The payload has the BuyPayload shape that InventoryItem later parses from a
            // purchase's DeveloperPayload to report price and currency.
            buyPayload.guid = System.Guid.NewGuid().ToString();

            IAPManager.AddJob(new IAPBuyJob(m_Product.ProductId, m_Product.Type, JsonConvert.SerializeObject(buyPayload)));
        }
    }
}
