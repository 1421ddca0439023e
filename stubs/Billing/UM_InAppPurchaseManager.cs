// Stand-in for the app store's in-app billing plugin (UM_* / AndroidInAppPurchaseManager): it connects
// and lists the game's coin products with their prices, but no purchase is ever paid: every purchase
// ends not completed (cancelled). Only a test's own call may set TestOnlyCompletePurchases. Callbacks
// run on the main thread in a later frame.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class UM_InAppProduct
{
    public string id;
    public string Title;
    public string CurrencyCode;
    public long PriceAmountMicros;
    public string LocalizedPrice;
    public bool IsConsumable;
}

public class UM_BillingConnectionResult
{
    public bool isSuccess;
    public string message;
}

public class GooglePurchaseTemplate
{
    public string SKU;
    public string OrderId;
    public string Token;
    public string DeveloperPayload;
    public string OriginalJson;
    public string Signature;
}

public class UM_PurchaseResult
{
    public bool isSuccess;
    public UM_InAppProduct product;
    /// <summary>The billing response code: 0 paid, 1 cancelled by the user.</summary>
    public int ResponceCode;
    public GooglePurchaseTemplate Google_PurchaseInfo;
}

public class UM_InAppPurchaseManager
{
    public const int ResponseOk = 0;
    public const int ResponseUserCanceled = 1;

    /// <summary>
    /// Test hook only: no game or host code sets it. While false (always, outside a test that sets it)
    /// every purchase ends unpaid.
    /// </summary>
    public static bool TestOnlyCompletePurchases;

    private static readonly UM_InAppPurchaseManager client = new UM_InAppPurchaseManager();

    private static readonly List<UM_InAppProduct> products = new List<UM_InAppProduct>
    {
        Coins("com.callaria.soldaroalpha.worducoin.smallpack", "Small coin pack", 990000),
        Coins("com.callaria.soldaroalpha.worducoin.mediumpack", "Medium coin pack", 4990000),
        Coins("com.callaria.soldaroalpha.worducoin.bigpack", "Big coin pack", 9990000)
    };

    public static UM_InAppPurchaseManager Client
    {
        get { return client; }
    }

    /// <summary>The products the store lists once connected.</summary>
    public static List<UM_InAppProduct> InAppProducts
    {
        get { return IsConnected ? products : new List<UM_InAppProduct>(); }
    }

    public static bool IsConnected { get; private set; }

    public event Action<UM_BillingConnectionResult> OnServiceConnected;

    public event Action<UM_PurchaseResult> OnPurchaseFinished;

    public void Connect()
    {
        EngineLoop.Post(() =>
        {
            IsConnected = true;
            if (OnServiceConnected != null)
            {
                OnServiceConnected(new UM_BillingConnectionResult { isSuccess = true, message = "Connected" });
            }
        });
    }

    public void Purchase(string productId)
    {
        Purchase(productId, string.Empty);
    }

    /// <summary>Nothing is owned (no purchase completes), so there is nothing to consume.</summary>
    public void Consume(string productId)
    {
    }

    internal void Purchase(string productId, string payload)
    {
        UM_InAppProduct product = products.Find(p => p.id == productId) ?? new UM_InAppProduct { id = productId };
        bool paid = TestOnlyCompletePurchases;
        var result = new UM_PurchaseResult
        {
            isSuccess = paid,
            product = product,
            ResponceCode = paid ? ResponseOk : ResponseUserCanceled,
            Google_PurchaseInfo = new GooglePurchaseTemplate { SKU = productId, DeveloperPayload = payload }
        };
        if (paid)
        {
            string orderId = "test." + Guid.NewGuid().ToString("N");
            result.Google_PurchaseInfo.OrderId = orderId;
            result.Google_PurchaseInfo.Token = orderId;
            result.Google_PurchaseInfo.OriginalJson = JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { "orderId", orderId }, { "productId", productId }, { "purchaseState", 0 },
                { "developerPayload", payload }, { "purchaseToken", orderId }
            });
            result.Google_PurchaseInfo.Signature = "test-only";
        }
        EngineLoop.Post(() =>
        {
            if (OnPurchaseFinished != null)
            {
                OnPurchaseFinished(result);
            }
        });
    }

    private static UM_InAppProduct Coins(string id, string title, long micros)
    {
        return new UM_InAppProduct
        {
            id = id,
            Title = title,
            CurrencyCode = "USD",
            PriceAmountMicros = micros,
            LocalizedPrice = "$" + (micros / 1000000m).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture),
            IsConsumable = true
        };
    }
}

/// <summary>The Android side of the billing plugin; its purchases finish through UM_InAppPurchaseManager's events.</summary>
public class AndroidInAppPurchaseManager
{
    private static readonly AndroidInAppPurchaseManager client = new AndroidInAppPurchaseManager();

    public static AndroidInAppPurchaseManager Client
    {
        get { return client; }
    }

    public void Purchase(string sku, string developerPayload)
    {
        UM_InAppPurchaseManager.Client.Purchase(sku, developerPayload ?? string.Empty);
    }
}
