/*
 * Observable description of a store pack: item id, numeric price, currency code and the number of
 * items in the bundle, plus a display price string built on first read. The Id and Currency
 * setters ignore null and unchanged values, while Price and PackContentCount raise events only
 * when the value changes.
 */
using System;

[Serializable]
public class StorePackInfo : ObservableInfo
{
    public const string ITEM_ID = "ITEM_ID";
    private string itemId;
    public const string PRICE = "PRICE";
    private uint price;
    private string priceString;
    public const string CURRENCY = "CURRENCY";
    private string currency;
    public const string BUNDLE_COUNT = "BUNDLE_COUNT";
    private uint packContentCount;

    public StorePackInfo()
    {
    }

    public string Id
    {
        get
        {
            return itemId;
        }

        set
        {
            if (value.IsNull() || value.Equals(itemId))
            {
                return;
            }

            itemId = value;
            OnPropertyChanged(ITEM_ID);
        }
    }

    public uint Price
    {
        get
        {
            return price;
        }

        set
        {
            if (price != value)
            {
                price = value;
                OnPropertyChanged(PRICE);
            }
        }
    }

    /// <summary>
    /// Built once and cached. A later change to Price or Currency does not rebuild it unless
    /// PriceString is first set to null or empty.
    /// </summary>
    public string PriceString
    {
        get
        {
            if (priceString.IsNullOrEmpty())
            {
                string priceSymbol;
                // An unknown currency falls back to "$". The symbol follows the number, and the
                // uint Price is printed as is, so 499 in an unknown currency reads "499$".
                if (!CurrencyTools.TryGetCurrencySymbol(Currency, out priceSymbol))
                {
                    priceSymbol = "$";
                }

                priceString = string.Format("{0}{1}", Price, priceSymbol);
            }

            return priceString;
        }

        set
        {
            priceString = value;
        }
    }

    public string Currency
    {
        get
        {
            return currency;
        }

        set
        {
            if (value.IsNull() || value.Equals(currency))
            {
                return;
            }

            currency = value;
            OnPropertyChanged(CURRENCY);
        }
    }

    public uint PackContentCount
    {
        get
        {
            return packContentCount;
        }

        set
        {
            if (value != packContentCount)
            {
                packContentCount = value;
                OnPropertyChanged(BUNDLE_COUNT);
            }
        }
    }
}
