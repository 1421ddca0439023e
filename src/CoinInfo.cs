/*
 * Holds a shared coin count; its setter rejects negative values and raises COIN_COUNT only when
 * the stored number changes.
 */
using UnityEngine;

public sealed class CoinInfo : ObservableInfo
{
    private int count;

    public const string COIN_COUNT = "COIN_COUNT";

    public int Count
    {
        get { return this.count; }
        set
        {
            if (this.count != value)
            {
                // A negative value is logged and dropped, so the old count stays.
                if (value < 0)
                {
                    UnityEngine.Debug.LogErrorFormat("Trying to set Virtual Currency to a negative balance: {0}", value);
                    return;
                }

                this.count = value;
                this.OnPropertyChanged(COIN_COUNT);
            }
        }
    }

    public static CoinInfo coinInfo = new CoinInfo();
}
