// Stand-in for the app store's billing service, reached through the OpenIAB plug-in (OnePF): no store is contacted and
// every purchase is answered unpaid; only a test's own call to AnswerPaidForTest makes it answer paid.
using System;
using System.Collections.Generic;

namespace OnePF
{
    public static class OpenIABEventManager
    {
        public static event Action billingSupportedEvent;
        public static event Action<string> billingNotSupportedEvent;
        public static event Action<Purchase> purchaseSucceededEvent;
        public static event Action<int, string> purchaseFailedEvent;
        public static event Action<Purchase> consumePurchaseSucceededEvent;
        public static event Action<string> consumePurchaseFailedEvent;

        internal static void RaiseBillingSupported()
        {
            if (billingSupportedEvent != null) billingSupportedEvent();
        }

        internal static void RaisePurchaseSucceeded(Purchase purchase)
        {
            if (purchaseSucceededEvent != null) purchaseSucceededEvent(purchase);
        }

        internal static void RaisePurchaseFailed(int errorCode, string error)
        {
            if (purchaseFailedEvent != null) purchaseFailedEvent(errorCode, error);
        }

        internal static void RaiseConsumePurchaseSucceeded(Purchase purchase)
        {
            if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(purchase);
        }

        internal static void RaiseConsumePurchaseFailed(string error)
        {
            if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent(error);
        }
    }

    public static class OpenIAB
    {
        public const int ERROR_NOT_PAID = 1001;

        private static readonly List<string> _skus = new List<string>();
        private static readonly List<Purchase> _ownedPurchases = new List<Purchase>();
        private static bool _isInitialized;
        private static bool _answerPaid;
        private static string _testPrice;
        private static string _testCurrencyCode;
        private static int _orderNumber;

        public static void init(string[] skus)
        {
            _skus.Clear();
            if (skus != null)
            {
                _skus.AddRange(skus);
            }
            _isInitialized = true;
            // Billing is reported as supported every time, and before init returns; the plug-in
            // reports support or lack of it later, from the native side.
            OpenIABEventManager.RaiseBillingSupported();
        }

        public static SkuDetails getSkuDetails(string sku)
        {
            if (!_answerPaid || _testPrice == null || !_skus.Contains(sku))
            {
                return null;
            }

            return new SkuDetails
            {
                Sku = sku,
                Price = _testPrice,
                PriceValue = _testPrice,
                CurrencyCode = _testCurrencyCode ?? string.Empty
            };
        }

        public static Purchase[] getPurchases()
        {
            return _ownedPurchases.ToArray();
        }

        /// <summary>
        /// The outcome is raised through OpenIABEventManager before this call returns, and no store
        /// screen appears; the OpenIAB plug-in starts the store's purchase flow and reports the
        /// result later.
        /// </summary>
        public static void purchaseProduct(string sku, string developerPayload = "")
        {
            if (!_isInitialized)
            {
                OpenIABEventManager.RaisePurchaseFailed(ERROR_NOT_PAID, "Purchase failed: billing is not set up");
                return;
            }

            if (!_answerPaid)
            {
                OpenIABEventManager.RaisePurchaseFailed(ERROR_NOT_PAID, "Purchase failed: the store received no payment for " + sku);
                return;
            }

            _orderNumber++;
            string orderId = "TEST." + _orderNumber;
            // Signature stays empty here, whereas a purchase from a store such as Google Play
            // carries the store's signature over OriginalJson.
            Purchase purchase = new Purchase
            {
                Sku = sku,
                OriginalJson = "{\"orderId\":\"" + orderId + "\",\"productId\":\"" + sku + "\",\"purchaseState\":0,\"developerPayload\":\"" + developerPayload + "\"}",
                Signature = string.Empty
            };
            _ownedPurchases.Add(purchase);
            OpenIABEventManager.RaisePurchaseSucceeded(purchase);
        }

        public static void consumeProduct(Purchase purchase)
        {
            if (purchase == null || !_ownedPurchases.Remove(purchase))
            {
                OpenIABEventManager.RaiseConsumePurchaseFailed("Purchase is not owned");
                return;
            }
            OpenIABEventManager.RaiseConsumePurchaseSucceeded(purchase);
        }

        public static void AnswerPaidForTest(bool paid, string price = null, string currencyCode = null)
        {
            _answerPaid = paid;
            _testPrice = paid ? price : null;
            _testCurrencyCode = paid ? currencyCode : null;
            if (!paid)
            {
                _ownedPurchases.Clear();
            }
        }
    }
}
