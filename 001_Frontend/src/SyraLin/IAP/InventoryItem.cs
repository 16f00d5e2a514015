using System;
using Java.Lang;
using Android.Content.Res;
using Android.Content;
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
using Android.Graphics;

namespace SyraLin.IAP
{
    /// <summary>
    /// Represents one owned or pending purchase, built from a Purchase plus its raw JSON and
    /// signature. Update replaces the data only when any tracked field differs. Consume queues a
    /// consume job for the purchase token, and Finish drops the product from the in-flight list
    /// when there is no token. Receipt packs the raw data and signature into JSON. Price and
    /// CurrencyCode read back the BuyPayload stored in the developer payload.
    /// </summary>
    internal class InventoryItem : IInventoryItem
    {
        InAppBillingServiceConnection.Purchase m_Transaction = null;

        // signature for security
        string m_sSignature = string.Empty;
        // data for security
        string m_sTransactionJson = string.Empty;

        internal InventoryItem(InAppBillingServiceConnection.Purchase transaction, string _sTransactionJson, string _sSignature)
        {
            this.m_Transaction = transaction;
            m_sTransactionJson = _sTransactionJson;
            m_sSignature = _sSignature;
        }

        internal bool Update(InAppBillingServiceConnection.Purchase transaction, string _sTransactionJson, string _sSignature)
        {
            // All seven purchase fields are compared. Equal data returns false so callers can skip
            // work, and any difference stores the new purchase, JSON and signature and returns
            // true.
            if (m_Transaction.PackageName == transaction.PackageName &&
                m_Transaction.OrderId == transaction.OrderId &&
                m_Transaction.ProductId == transaction.ProductId &&
                m_Transaction.DeveloperPayload == transaction.DeveloperPayload &&
                m_Transaction.PurchaseTime == transaction.PurchaseTime &&
                m_Transaction.PurchaseState == transaction.PurchaseState &&
                m_Transaction.PurchaseToken == transaction.PurchaseToken)
                return false;

            m_Transaction = transaction;
            m_sTransactionJson = _sTransactionJson;
            m_sSignature = _sSignature;

            return true;
        }

        internal void SetFail()
        {
            // This changes the state on the shared Purchase object, so anyone else holding it sees
            // the failure too.
            m_Transaction.PurchaseState = (int)IAPState.Failed;
        }

        public bool IsReadyToConsume
        {
            get
            {
                return m_Transaction.PurchaseState == (int)IAPState.Success;
            }
        }

        public bool IsWaitingForApprove
        {
            get
            {
                return false;
            }
        }

        public bool HasFailed
        {
            get
            {
                return m_Transaction.PurchaseState == (int)IAPState.Failed;
            }
        }

        public void Consume()
        {
            // The purchase token identifies the purchase to consume. The job runs later on the
            // manager's queue.
            IAPManager.AddJob(new IAPConsumeJob(m_Transaction.PurchaseToken));
        }

        public void Finish()
        {
            // Only purchases without a token are removed from the manager's in-flight list by
            // product id.
            if (m_Transaction.PurchaseToken == null)
            {
                IAPManager.RemoveOnFlyItem(m_Transaction.ProductId);
            }
        }

        public string Id
        {
            get
            {
                return m_Transaction.OrderId;
            }
        }

        public string ItemId
        {
            get
            {
                return m_Transaction.ProductId;
            }
        }

        public string Receipt
        {
            get
            {
                // The raw JSON and signature are passed through unchanged, tagged with the store
                // name.
                return Newtonsoft.Json.JsonConvert.SerializeObject(new Receipt
                {
                    Type = "Google",
                    Data = m_sTransactionJson,
                    Signature = m_sSignature
                });
            }
        }

        public string CurrencyCode
        {
            get
            {
                if (string.IsNullOrEmpty(m_Transaction.DeveloperPayload))
                    return null;
                // The payload is expected in the BuyPayload shape written by CatalogItem.Buy. A
                // payload that is not valid JSON makes Json.NET throw.
                var payload = Newtonsoft.Json.JsonConvert.DeserializeObject<InAppBillingServiceConnection.BuyPayload>(m_Transaction.DeveloperPayload);
                return payload.Price_currency_code;
            }
        }

        public double Price
        {
            get
            {
                if (string.IsNullOrEmpty(m_Transaction.DeveloperPayload))
                    return double.NaN;
                var payload = Newtonsoft.Json.JsonConvert.DeserializeObject<InAppBillingServiceConnection.BuyPayload>(m_Transaction.DeveloperPayload);
                // Micros are millionths of the currency unit, so 1990000 gives 1.99.
                return (double)payload.Price_amount_micros / 1000000.0;
            }
        }
    }
}
