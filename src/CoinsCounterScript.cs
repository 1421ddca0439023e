/*
 * Shows the coin count in a child Text: Start binds the shared coin info as the observed item, and
 * both the default and change handlers rewrite the text from its Count.
 */
using UnityEngine;
using UnityEngine.UI;

public class CoinsCounterScript : ObservableBehaviour<CoinInfo>
{
    private Text coinCounterText;

    public void Start()
    {
        coinCounterText = GetComponentInChildren<Text>();

        ItemInfo = CoinInfo.coinInfo;
    }

    protected override void SetDefaultUI()
    {
        coinCounterText.text = ItemInfo.Count.Stringify();
    }

    protected override void UpdateUI(object sender, System.ComponentModel.PropertyChangedEventArgs args)
    {
        coinCounterText.text = ItemInfo.Count.Stringify();
    }
}
