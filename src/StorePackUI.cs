/*
 * Store tile for one pack, chosen by the serialized type and size. Start fetches the pack info
 * from PurchaseManager and wires the child button to open a purchase confirmation dialog for this
 * tile. Purchase asks PurchaseManager for the same pack. SetDefaultUI fills price, amount, sprite,
 * title and sprite scale, while UpdateUI refreshes only price and amount when the info changes.
 * DisplayName keeps the rendered title text for other UI to read.
 */
using UnityEngine;
using UnityEngine.UI;

public class StorePackUI : ObservableBehaviour<StorePackInfo>
{
    /// <summary>
    /// Package Type
    /// </summary>
    [SerializeField]
    private StorePackType packType;
    /// <summary>
    /// Pack size
    /// </summary>
    [SerializeField]
    private StorePackSize packSize;
    /// <summary>
    /// Pack image representing wordukens
    /// </summary>
    [SerializeField]
    private Image packSprite;
    [SerializeField]
    private Text storePackTypeText;
    /// <summary>
    /// Price of pack
    /// </summary>
    [SerializeField]
    private Text priceText;
    /// <summary>
    /// Amount of wordukens in pack
    /// </summary>
    [SerializeField]
    private Text amountText;

    /// <summary>
    /// Button of pack
    /// </summary>
    private Button purchaseButton;

    /// <summary>
    /// Copied from the title text at the end of SetPackUI, so it only holds a value after that
    /// method has run.
    /// </summary>
    public string DisplayName;

    void Start()
    {
        ItemInfo = PurchaseManager.GetPackInfo(packType, packSize);

        purchaseButton = GetComponentInChildren<Button>();
        purchaseButton.SetOnClick(() =>
        {
            UIManager.Instance.OpenPurchaseConfirmationDialog(this);
        });
    }

    public void Purchase()
    {
        PurchaseManager.Instance.PurchasePack(packType, packSize);
    }

    protected override void SetDefaultUI()
    {
        InfoToUI();
        SetPackUI();
    }
     /// <summary>
    /// Updates the UI.
    /// </summary>
    /// <param name="sender">Sender.</param>
    /// <param name="args">Arguments.</param>
    protected override void UpdateUI(object sender, System.ComponentModel.PropertyChangedEventArgs args)
    {
        InfoToUI();
    }

    void InfoToUI()
    {
        if (ItemInfo.IsNull()) return;
        if (priceText.IsNull()) return;

        // Types ordered before CoinsSmall show the raw numeric price; coin packs and any later
        // types show the formatted price string.
        if (packType < StorePackType.CoinsSmall)
            priceText.SetText("{0}", ItemInfo.Price);
        else
            priceText.SetText(ItemInfo.PriceString);
            
        // A missing price text returns earlier and skips the amount too; a missing amount text
        // still leaves the price set.
        if (amountText.IsNull()) return;

        amountText.SetText("x {0}", ItemInfo.PackContentCount);    
    }
    
    void SetPackUI()
    {
        // The sprite name comes from the pack type alone; size only changes the sprite's scale
        // below.
        packSprite.SetSprite(SpriteDpiManager.GetSpriteByName("Store-{0}", packType.Stringify()), true);
        var packSizeString = packSize.Stringify().ToUpperInvariant();

        // All three coin types share the same title; a type not listed leaves the title text
        // unchanged.
        switch (packType)
        {
            case StorePackType.BestMove:
                storePackTypeText.SetText("BEST WORD \n{0} PACK", packSizeString);
                break;
            case StorePackType.Incrementor:
                storePackTypeText.SetText("INCREMENTOR \n{0} PACK", packSizeString);
                break;
            case StorePackType.SingleColor:
                storePackTypeText.SetText("SINGLE COLOR \n{0} PACK", packSizeString);
                break;
            case StorePackType.WildCard:
                storePackTypeText.SetText("WILD CARD \n{0} PACK", packSizeString);
                break;
            case StorePackType.CoinsSmall:
                storePackTypeText.SetText("COINS \n{0} PACK", packSizeString);
                break;
            case StorePackType.CoinsMedium:
                storePackTypeText.SetText("COINS \n{0} PACK", packSizeString);
                break;
            case StorePackType.CoinsBig:
                storePackTypeText.SetText("COINS \n{0} PACK", packSizeString);
                break;
            default:
                break;
        }

        DisplayName = storePackTypeText.text;

        // Only packs before CoinsSmall are scaled by size: Big 1, Medium 0.75, Small 0.5, any
        // other size 1. Coin packs keep their authored scale.
        if (packType < StorePackType.CoinsSmall)
            switch (packSize)
            {
                case StorePackSize.Big:
                    packSprite.transform.localScale = new Vector3(1f, 1f, 1);
                    break;
                case StorePackSize.Medium:
                    packSprite.transform.localScale = new Vector3(0.75f, 0.75f, 1);
                    break;
                case StorePackSize.Small:
                    packSprite.transform.localScale = new Vector3(0.5f, 0.5f, 1);
                    break;
                default:
                    packSprite.transform.localScale = new Vector3(1f, 1f, 1);
                    break;
            }
    }
}
