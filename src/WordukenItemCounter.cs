/*
 * Text counter for one worduken type, bound to that type's inventory entry. On enable it shows the
 * stored count. On the selection screen it also enables the parent equip button only when items
 * remain, or always in practice games, where the count shows an infinity sign. When the data
 * changes, the selection screen shows the temporary count and disables equipping if the rack is
 * full or a one-per-rack worduken is already placed.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class WordukenItemCounter : ObservableBehaviour<WordukenItemInfo>
{
    Text wordukenCountText;
    /// <summary>
    /// worduken equip button from parent
    /// </summary>
    ButtonStateHandler wordukenEquipButton;
    /// <summary>
    /// wordukenType is type of counter for wordcoin script
    /// </summary>
    [SerializeField]
    private WordukenType wordukenType;

    [SerializeField]
    private bool wordukensSelectionScreen = false;

    void Awake()
    {
        wordukenCountText = GetComponent<Text>();
        wordukenEquipButton = GetComponentInParent<ButtonStateHandler>();
    }

    void Start()
    {
        // BestMove and Shuffler are not bound here, so their ItemInfo stays unset unless assigned
        // elsewhere, and SetDefaultUI then returns early.
        if (wordukenType != WordukenType.BestMove && wordukenType != WordukenType.Shuffler)
        {
            ItemInfo = WordukensManager.WordukensInventory[wordukenType];
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // On the first enable this runs before Start has bound ItemInfo, so SetDefaultUI returns
        // early at that point.
        SetDefaultUI();
    }

    protected override void SetDefaultUI()
    {
        if (ItemInfo.IsNull()) return;
        if (wordukensSelectionScreen)
        {
            if (GameManager.Instance.CurrentGameType == GameTypes.Practice)
            {
                wordukenCountText.text = "∞";
                wordukenEquipButton.SetInteractable(true);
            }
            else
            {
                wordukenCountText.text = ItemInfo.ItemsCount.ToString();
                wordukenEquipButton.SetInteractable(ItemInfo.ItemsCount > 0);
            }
        }
        else
        {
            wordukenCountText.text = ItemInfo.ItemsCount.ToString();
        }
    }
    protected override void UpdateUI(object sender, System.ComponentModel.PropertyChangedEventArgs args)
    {
        if (wordukensSelectionScreen)
        {
            var tmpWordukenActivated = false;
            switch (wordukenType)
            {
                case WordukenType.Incrementor:
                case WordukenType.SingleColor:
                    // Incrementor and SingleColor count as activated once one of them is on the
                    // temporary rack; no other type is blocked by this check.
                    tmpWordukenActivated = ItemInfo.ItemsOnTempRack == 1;
                    break;
            }
            // The rack counts as full only when the manager's equipped count exactly equals the
            // maximum.
            var rackIsFull = WordukensManager.Instance.WordukensCounter == GameConstants.WordukenMaxCount;
            if (GameManager.Instance.CurrentGameType == GameTypes.Practice)
            {
                wordukenEquipButton.SetInteractable(!rackIsFull && !tmpWordukenActivated);
            }
            else
            {
                wordukenCountText.text = ItemInfo.TempCount.ToString();
                wordukenEquipButton.SetInteractable(ItemInfo.TempCount > 0 && !tmpWordukenActivated && !rackIsFull);
            }
        }
        else
        {
            wordukenCountText.text = ItemInfo.ItemsCount.ToString();
        }
    }
}
