/*
 * Keeps a catalog of store packs keyed by item id and saved to a local file. It runs real-money
 * purchases through the UM_InAppPurchaseManager client and coin purchases through the PlayFab
 * client API. On wake the catalog is loaded from disk and a billing connection is opened; once
 * connected, app-store prices fill in the pack entries. PlayFab data arrives as a chain: catalog
 * items set pack contents, then store items set coin prices. Real-money purchases pass from the
 * billing callback to PlayFab receipt validation, which credits coins and consumes the product;
 * coin purchases lower the local balance and refresh power-up counts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

public class PurchaseManager : Singleton<PurchaseManager>
{
    /// <summary>
    /// Dictionary containing all packs in our store catalog aggregated by pack name
    /// </summary>
    private static Dictionary<string, StorePackInfo> storeCatalog;

    /// <summary>
    /// Empty until SaveFilePath is first read, then cached for later reads.
    /// </summary>
    private string saveFilePath;

    /// <summary>
    /// The file path for our serialized store catalog
    /// </summary>
    public string SaveFilePath
    {
        get
        {
            if (string.IsNullOrEmpty(saveFilePath))
            {
                // The file sits directly under Application.persistentDataPath and has no
                // extension.
                saveFilePath = Path.Combine(Application.persistentDataPath, "catalog");
            }
            return saveFilePath;
        }
    }

    /// <summary>
    /// Singleton entry point of execution
    /// </summary>
    protected override void AwakeSingleton()
    {
        // The handler is subscribed before Connect so the connection result is not missed; it
        // unsubscribes itself on its first call.
        UM_InAppPurchaseManager.Client.OnServiceConnected += OnBillingConnectFinishedAction;
        UM_InAppPurchaseManager.Client.Connect();

        // storeCatalog is null until this runs, and GetPackInfo dereferences it, so no pack lookup
        // may happen before this call.
        LoadCatalog();
    }

    #region Saved Variables
    private void OnApplicationPause(bool pauseStatus)
    {
        // Only the transition into pause saves; resuming does nothing.
        if (pauseStatus)
        {
            SaveCatalog();
        }
    }
    private void OnApplicationQuit()
    {
        SaveCatalog();
    }
    
    /// <summary>
    /// Saves the catalog to local file <see cref="SaveFilePath"/>
    /// </summary>
    private void SaveCatalog()
    {
        // SaveManager.Save writes nothing when storeCatalog is null.
        SaveManager.Save(SaveFilePath, storeCatalog);
    }

    /// <summary>
    /// Loads the local catalog file <see cref="SaveFilePath"/> if it exists
    /// </summary>
    /// <remarks>Sets empty catalog if load failed</remarks>
    private void LoadCatalog()
    {
        // Load returns null for a missing or unreadable file, so a fresh empty dictionary takes
        // its place.
        storeCatalog = SaveManager.Load<Dictionary<string, StorePackInfo>>(SaveFilePath);
        if (storeCatalog.IsNull())
        {
            storeCatalog = new Dictionary<string, StorePackInfo>();
        }
    }

    #endregion

    #region Google Play Purchasing
    /// <summary>
    /// Callback for googlePlay purchasing service connection
    /// </summary>
    private void OnBillingConnectFinishedAction(UM_BillingConnectionResult result)
    {
        // Removing the handler first makes it one-shot, so later connection events do not rerun
        // SetupStore.
        UM_InAppPurchaseManager.Client.OnServiceConnected -= OnBillingConnectFinishedAction;

        if (result.isSuccess)
        {
            Debug.Log("OnBillingConnectFinishedAction success");
            // App-store prices overwrite any cached price, currency and price text for each
            // product id.
            SetupStore();
        }
        else
        {
            Debug.LogErrorFormat("OnBillingConnectFinishedAction error: {0}", result.message);
        }
    }

    /// <summary>
    /// Purchases a consumable product with sku identifier on behalf of the user
    /// The purchase is attributed to a developer supplied payload string
    /// </summary>
    public void PurchaseProductWithPayload(string sku, string payload)
    {
        // The handler is added for each purchase and removed in its own callback, so each call
        // expects exactly one purchase result.
        UM_InAppPurchaseManager.Client.OnPurchaseFinished += OnPurchaseFlowFinishedAction;
        AndroidInAppPurchaseManager.Client.Purchase(sku, payload);
        
    }

    /// <summary>
    /// Purchases a consumable product with sku identifier on behalf of the user
    /// </summary>
    public void PurchaseProduct(string sku)
    {
        UM_InAppPurchaseManager.Client.OnPurchaseFinished += OnPurchaseFlowFinishedAction;
        UM_InAppPurchaseManager.Client.Purchase(sku);

    }

    /// <summary>
    /// Callback for googlePlay purchase result
    /// </summary>
    private void OnPurchaseFlowFinishedAction(UM_PurchaseResult result)
    {
        // Removing the handler first means each later purchase result reaches it only once;
        // PurchaseProduct adds it again each time.
        UM_InAppPurchaseManager.Client.OnPurchaseFinished -= OnPurchaseFlowFinishedAction;
        if (result.isSuccess)
        {
            Debug.LogFormat("Product {0} purchase Success", result.product.id);
            // A store-side success only starts validation; coins are credited in ValidateReceipt
            // after PlayFab accepts the signed receipt.
            ValidateReceipt(result.Google_PurchaseInfo.Signature, result.Google_PurchaseInfo.OriginalJson, result.Google_PurchaseInfo.SKU, result.product.IsConsumable);
        }
        else
        {
            Debug.LogErrorFormat("Product {0} purchase Failed with ResponseCode:{1}", result.product.id, result.ResponceCode);
        }
       
    }

    /// <summary>
    /// Consumes the previously purchased item with sku identifier
    /// </summary>
    private void ConsumeProduct(string sku)
    {
        // Consuming a consumable product lets the same sku be bought again.
        UM_InAppPurchaseManager.Client.Consume(sku);
    }

    private void SetupStore()
    {
        // Each product id either becomes a new catalog entry or updates an existing one through
        // GetPackInfo.
        foreach (UM_InAppProduct inAppProduct in UM_InAppPurchaseManager.InAppProducts)
        {
            StorePackInfo packInfo = GetPackInfo(inAppProduct.id);
            packInfo.Currency = inAppProduct.CurrencyCode;
            // PriceAmountMicros is the price in millionths of a currency unit, so dividing by
            // 10000 stores hundredths. For example, 1.99 is 1,990,000 micros and is stored as 199.
            // The cast drops any remainder.
            packInfo.Price = (uint) (inAppProduct.PriceAmountMicros / 10000);
            packInfo.PriceString = inAppProduct.LocalizedPrice;
        }
    }

    #endregion

    #region PlayFab Server-side

    /// <summary>
    /// Validates the purchase receipt
    /// </summary>
    private void ValidateReceipt(string signature, string json, string sku, bool consumable = true)
    {
        // The receipt JSON and its signature go to PlayFab. The success lambda runs only after
        // PlayFab accepts them; failures go to OnPlayFabError.
        PlayFabClientAPI.ValidateGooglePlayPurchase(
            new ValidateGooglePlayPurchaseRequest {Signature = signature, ReceiptJson = json},
            v =>
            {
                Debug.LogFormat("GooglePlayPurchaseValidationSuccess");
                Singleton<UIManager>.Instance.DismissOverlayLoader();

                // Non-consumables only dismiss the loader. For consumables, the local coin count
                // grows by the pack's PackContentCount, which OnCatalogItemsLoaded fills in. If
                // that catalog pass never ran, GetPackInfo creates an entry holding whatever count
                // a new StorePackInfo has.
                if (consumable)
                {
                    CoinInfo.coinInfo.Count += (int)GetPackInfo(sku).PackContentCount;
                    // The product is consumed after the coins are credited, which lets the sku be
                    // bought again.
                    ConsumeProduct(sku);
                }
            }, OnPlayFabError);
    }

    private void OnPlayFabError(PlayFabError playFabError)
    {
        // Only two error codes reach the player; every other code is only logged.
        // ServiceUnavailable also dismisses the loader and asks InternetWatchdog to check again,
        // while InsufficientFunds only shows a message.
        switch (playFabError.Error)
        {
            case PlayFabErrorCode.InsufficientFunds:
                Singleton<UIManager>.Instance.DisplayErrorMessage("You don't have enough WorduCoins to get this pack.", true);
                break;
            case PlayFabErrorCode.ServiceUnavailable:
                Singleton<UIManager>.Instance.DismissOverlayLoader();
                Singleton<UIManager>.Instance.DisplayErrorMessage("It seems that the service is unavailable for now. Please try again later.", true);
                InternetWatchdog.CheckNow();
                break;
            default:
                Debug.LogErrorFormat("PurchaseManager: Unhandled PlayFab Error {0}:{1}:{2}", playFabError.Error.Stringify(false), playFabError.ErrorMessage, playFabError.ErrorDetails.Stringify(false));
                break;
        }
    }

    #region VirtualPurchase

    public void VirtualPurchase(string sku, int price)
    {
        // PurchasePack passes the cached catalog price here, and the same value is subtracted
        // locally on success.
        var request = new PurchaseItemRequest()
        {
            ItemId = sku,
            Price = price,
            VirtualCurrency = "WC"
        };
        
        PlayFabClientAPI.PurchaseItem(
            request,
            result =>
            {
                // The balance is lowered by the requested price rather than read back from the
                // server. For example, 500 coins and a price of 120 leave 380.
                CoinInfo.coinInfo.Count -= price;
                OnItemPurchased(result);
            }, OnPlayFabError);
    }

    private void OnItemPurchased(PurchaseItemResult purchaseItemResult)
    {
        Singleton<UIManager>.Instance.DismissOverlayLoader();

        // Each purchased instance sets the matching power-up count to its RemainingUses, replacing
        // the old count rather than adding to it. Ids missing from the switch are only logged, and
        // the ids must match exactly, including case.
        for ( int i = 0; i < purchaseItemResult.Items.Count; i ++)
        {
            ItemInstance itemInstance = purchaseItemResult.Items[i];
            Debug.LogFormat("OnItemPurchased {0}:{1}:{2}:{3}", itemInstance.ItemId, itemInstance.RemainingUses, itemInstance.UnitPrice, itemInstance.UnitCurrency);

            switch (itemInstance.ItemId)
            {
                case "com.CallaRia.SoldaRoAlpha.Worduken.WildCard":
                    WordukensManager.WordukensInventory[WordukenType.WildCard].ItemsCount = itemInstance.RemainingUses.Value;
                    break;
                case "com.CallaRia.SoldaRoAlpha.Worduken.BestMove":
                    WordukensManager.WordukensInventory[WordukenType.BestMove].ItemsCount = itemInstance.RemainingUses.Value;
                    break;
                case "com.CallaRia.SoldaRoAlpha.Worduken.Incrementor":
                    WordukensManager.WordukensInventory[WordukenType.Incrementor].ItemsCount = itemInstance.RemainingUses.Value;
                    break;
                case "com.CallaRia.SoldaRoAlpha.Worduken.SingleColor":
                    WordukensManager.WordukensInventory[WordukenType.SingleColor].ItemsCount = itemInstance.RemainingUses.Value;
                    break;
            }
        }
    }
    #endregion

    #region Store items

    /// <summary>
    /// Download server-side store and its price information
    /// </summary>
    public void GetStoreItems()
    {
        PlayFabClientAPI.GetStoreItems(new GetStoreItemsRequest {StoreId = "com.CallaRia.SoldaRoAlpha.Store.Default" }, OnStoreItemsLoaded, OnPlayFabError);
    }

    public void GetCatalogItems()
    {
        GetCatalogItemsRequest request = new GetCatalogItemsRequest();

        // Starts the chain: OnCatalogItemsLoaded asks for store items only when it finishes, so
        // pack contents are set before store prices.
        PlayFabClientAPI.GetCatalogItems(request, OnCatalogItemsLoaded, OnPlayFabError);

    }

    private void OnCatalogItemsLoaded(GetCatalogItemsResult getCatalogItemsResult)
    {
        List<CatalogItem> catalogItems = getCatalogItemsResult.Catalog;
        for (int i = 0, length = catalogItems.Count; i < length; i++)
        {
            CatalogItem catalogItem = catalogItems[i];

            // Only bundles become packs; plain catalog items are skipped.
            if (!catalogItem.Bundle.IsNull())
            {
                StorePackInfo storePackInfo = GetPackInfo(catalogItem.ItemId);

                // A bundle with virtual currencies counts its "WC" amount, and the indexer needs a
                // "WC" key once that dictionary is non-empty. Any other bundle counts its bundled
                // item ids, so three bundled ids give a content count of 3.
                if (!catalogItem.Bundle.BundledVirtualCurrencies.IsNullOrEmpty())
                {
                    storePackInfo.PackContentCount = catalogItem.Bundle.BundledVirtualCurrencies["WC"];
                }
                else
                {
                    storePackInfo.PackContentCount = (uint)catalogItem.Bundle.BundledItems .Count;
                }
            }
        }
        GetStoreItems();
    }

    private void OnStoreItemsLoaded(GetStoreItemsResult getStoreItemsResult)
    {
        List<StoreItem> storeItems = getStoreItemsResult.Store;
        for (int i = 0, length = storeItems.Count; i < length; i++)
        {
            StoreItem storeItem = storeItems[i];

            // An item with any real-money price, or with more than one virtual price, stops the
            // whole loop, so later items stay unpriced.
            if (!storeItem.RealCurrencyPrices.IsNull() || storeItem.VirtualCurrencyPrices.Count > 1)
            {
                Debug.LogErrorFormat("Unexpected");
                return;
            }

            // Only items priced in "WC" update the catalog. For example, a price of 120 sets Price
            // to 120 and Currency to "WC".
            if (storeItem.VirtualCurrencyPrices.ContainsKey("WC"))
            {
                var storePackInfo = GetPackInfo(storeItem.ItemId);
                storePackInfo.Currency = "WC";
                storePackInfo.Price = storeItem.VirtualCurrencyPrices["WC"];
            }
        }
    }

    /// <summary>
    /// Overwrites local power-up counts and the coin balance with server-side values. The two
    /// halves are checked separately, so a null inventory still lets the balance update.
    /// </summary>
    public void ProcessPlayerInventory(List<ItemInstance> userInventory, Dictionary<string, int> userVirtualCurrency)
    {
        if (userInventory.IsNull())
        {
            Debug.LogError("userInventory.IsNull()");
        }
        else
        {
            for (int i = 0; i < userInventory.Count; i++)
            {
                ItemInstance item = userInventory[i];

                if (item.RemainingUses.HasValue)
                {
                    int index = item.ItemId.LastIndexOf('.');
                    // The type name is the text after the last dot, so an id ending in ".WildCard"
                    // yields "WildCard". With no dot, LastIndexOf returns -1 and the whole id is
                    // used.
                    string itemTypeStr = item.ItemId.Substring(index + 1, item.ItemId.Length - index - 1);
                    // Enum.Parse ignores case here, but it throws ArgumentException for a name
                    // that is not a WordukenType, which ends the loop.
                    WordukenType wordukenType = (WordukenType) Enum.Parse(typeof(WordukenType), itemTypeStr, true);
                    if (WordukensManager.WordukensInventory.IsNull())
                    {
                        Debug.LogError("WordukensManager.WordukensInventory.IsNull()");
                    }
                    else if (WordukensManager.WordukensInventory[wordukenType].IsNull())
                    {
                        Debug.LogErrorFormat("WordukensManager.WordukensInventory[{0}].IsNull()", itemTypeStr);
                    }
                    else
                    {
                        // RemainingUses replaces the stored count; it is not added to it.
                        WordukensManager.WordukensInventory[wordukenType].ItemsCount = item.RemainingUses.Value;
                    }
                }
                else
                {
                    Debug.LogErrorFormat("item.RemainingUses is null. itemId={0}", item.ItemId);
                }
            }
        }

        if (userVirtualCurrency.IsNull())
        {
            Debug.LogError("userVirtualCurrency.IsNull()");
        }
        else if (CoinInfo.coinInfo.IsNull())
        {
            Debug.LogError("CoinInfo.coinInfo.IsNull()");
        }
        else
        {
            // The dictionary indexer throws KeyNotFoundException if the server sent no "WC" entry.
            CoinInfo.coinInfo.Count = userVirtualCurrency["WC"];
        }
    }

    #endregion

    #endregion

    public void PurchasePack(StorePackType type, StorePackSize size)
    {
        var packName = GetPackName(type, size);
        // The loader is dismissed by ValidateReceipt's success path, by OnItemPurchased, or by
        // OnPlayFabError for ServiceUnavailable.
        Singleton<UIManager>.Instance.DisplayOverlayLoader("PROCESSING...");
        // Types below CoinsSmall are power-up packs bought with coins at the cached price, which must
        // already be in the catalog. Other types are coin packs bought through the app store.
        if (type < StorePackType.CoinsSmall)
        {
            VirtualPurchase(packName, (int)storeCatalog[packName].Price);
        }
        else
        {
            PurchaseProduct(packName);
        }
    }

    #region Tools

    /// <summary>
    /// Helper to get the <see cref="StorePackInfo"/> corresponding to <paramref name="type"/> and <paramref name="size"/>
    /// </summary>
    /// <remarks>If the pack does not exist in our dictionary, it gets added</remarks>
    public static StorePackInfo GetPackInfo(StorePackType type, StorePackSize size)
    {
        return GetPackInfo(GetPackName(type, size));
    }

    /// <summary>
    /// Helper to get the <see cref="StorePackInfo"/> corresponding to <paramref name="packName"/>
    /// </summary>
    /// <remarks>If the pack does not exist in our dictionary, it gets added</remarks>
    public static StorePackInfo GetPackInfo(string packName)
    {
        // A missing id gets a new entry whose Id is the key, so callers can fill in fields in
        // place and the next save keeps them.
        if (!storeCatalog.ContainsKey(packName))
        {
            storeCatalog.Add(packName, new StorePackInfo());
            storeCatalog[packName].Id = packName;
        }
        return storeCatalog[packName];
    }

    /// <summary>
    /// Helper to get the catalog item id from <paramref name="type"/> and <paramref name="size"/>
    /// </summary>
    private static string GetPackName(StorePackType type, StorePackSize size)
    {
        // Power-up ids keep their case: "com.CallaRia.SoldaRoAlpha.Worduken.<type>.<size>Pack".
        // Coin ids are lowercased: "com.callaria.soldaroalpha.worducoin.<size>pack". Lookups
        // compare ids as exact strings.
        if (type < StorePackType.CoinsSmall)
            return string.Format("{0}.Worduken.{1}.{2}Pack", "com.CallaRia.SoldaRoAlpha", type.Stringify(false), size.Stringify(false));
        return string.Format("{0}.worducoin.{1}pack", "com.CallaRia.SoldaRoAlpha".ToLowerInvariant(), size.Stringify(false).ToLowerInvariant());
    }

    #endregion
}
