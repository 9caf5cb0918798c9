/*
 * Connects the game's in-app products to the OpenIAB billing library. Init hooks the billing
 * events once, sets OpenIAB up with every product id from InappsDB and reports the outcome through
 * a one-shot callback. Only one purchase may wait for its result at a time: its callback is kept
 * in a static field and cleared before it is called. Purchases that arrive with no waiting
 * callback go to CreditsUtil, and PurchaseProcessed consumes a purchase once the game has handled
 * it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using OnePF;
using SelroVan.GameData;

public static class InAppsManager
{
    private static bool _isInitialized;
    private static bool _isSubscribed;
    private static Action<bool> _onInitialized;
    private static Action<bool, Purchase, string> _purchaseCallback;

    public static void Init(Action<bool> onInitialized)
    {
        // Both entry points call Subscribe, so the events are hooked whichever runs first, and
        // only once.
        Subscribe();

        _onInitialized = onInitialized;

        List<string> skus = new List<string>();
        foreach (InappData inapp in InappsDB.Iterator())
        {
            skus.Add(GetSku(inapp.product));
        }
        OpenIAB.init(skus.ToArray());
    }

    public static SkuDetails GetProductDetails(InappData.Product product)
    {
        return OpenIAB.getSkuDetails(GetSku(product));
    }

    public static void PurchaseProduct(InappData.Product product, Action<bool, Purchase, string> callback)
    {
        Subscribe();

        // A second request while one is pending is refused at once through its own callback and
        // leaves the pending one untouched.
        if (_purchaseCallback != null)
        {
            if (callback != null)
            {
                callback(false, null, "Another purchase is in progress");
            }
            return;
        }

        _purchaseCallback = callback;
        OpenIAB.purchaseProduct(GetSku(product));
    }

    public static void PurchaseProcessed(Purchase purchase)
    {
        if (purchase != null)
        {
            OpenIAB.consumeProduct(purchase);
        }
    }

    private static string GetSku(InappData.Product product)
    {
        if (InappsDB.Contains((int)product))
        {
            string productId = InappsDB.Get(product).productId;
            if (!string.IsNullOrEmpty(productId))
            {
                return productId;
            }
        }
        // With no entry or an empty productId, the enum name serves as the store id.
        return product.ToString();
    }

    private static void Subscribe()
    {
        if (_isSubscribed)
        {
            return;
        }
        _isSubscribed = true;

        OpenIABEventManager.billingSupportedEvent += OnBillingSupported;
        OpenIABEventManager.billingNotSupportedEvent += OnBillingNotSupported;
        OpenIABEventManager.purchaseSucceededEvent += OnPurchaseSucceeded;
        OpenIABEventManager.purchaseFailedEvent += OnPurchaseFailed;
        OpenIABEventManager.consumePurchaseFailedEvent += OnConsumePurchaseFailed;
    }

    private static void OnBillingSupported()
    {
        _isInitialized = true;
        Debug.Log("In-app purchases are available");

        CreditsUtil.InappsInitialized();
        // Purchases the store already holds are replayed to CreditsUtil when billing starts.
        foreach (Purchase purchase in OpenIAB.getPurchases())
        {
            CreditsUtil.OnPaymentResult(purchase);
        }

        CallInitialized(true);
    }

    private static void OnBillingNotSupported(string error)
    {
        _isInitialized = false;
        Debug.LogWarning("In-app purchases are not available: " + error);

        CreditsUtil.InappsInitialized();
        CallInitialized(false);
    }

    private static void OnPurchaseSucceeded(Purchase purchase)
    {
        Action<bool, Purchase, string> callback = _purchaseCallback;
        // The field is cleared before the call, so the callback can start another purchase.
        _purchaseCallback = null;

        if (callback != null)
        {
            callback(true, purchase, null);
        }
        else
        {
            // a purchase finished outside the game's request (e.g. one that was pending)
            CreditsUtil.OnPaymentResult(purchase);
        }
    }

    private static void OnPurchaseFailed(int errorCode, string error)
    {
        // _isInitialized only adds a note to this log line.
        Debug.Log("Purchase failed (" + errorCode + "): " + error + (_isInitialized ? string.Empty : " [billing not set up]"));

        Action<bool, Purchase, string> callback = _purchaseCallback;
        _purchaseCallback = null;

        if (callback != null)
        {
            callback(false, null, error ?? string.Empty);
        }
    }

    private static void OnConsumePurchaseFailed(string error)
    {
        Debug.LogWarning("Can't consume a purchase: " + error);
    }

    private static void CallInitialized(bool isSupported)
    {
        Action<bool> onInitialized = _onInitialized;
        // The field is cleared first, so a later billing event cannot call the callback a second
        // time.
        _onInitialized = null;
        if (onInitialized != null)
        {
            onInitialized(isSupported);
        }
    }
}
