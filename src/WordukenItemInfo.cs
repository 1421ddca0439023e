/*
 * Tracks one worduken item's inventory count and how many of it are placed on a temporary rack.
 * TempCount is what remains: 5 owned with 2 on the rack gives 3. Both setters reject negative
 * values and raise the same COUNT change.
 */
using System;

[Serializable]
public class WordukenItemInfo : ObservableInfo
{
	private int itemsOnInventory;

	public const string ITEMS_COUNT = "COUNT";

	[NonSerialized]
	private int itemsOnRack;

	public int ItemsCount {
		get
		{
			return itemsOnInventory;
		}

		set
		{
			if (value < 0 || itemsOnInventory == value)
			{
				return;
			}

			itemsOnInventory = value;
			OnPropertyChanged(ITEMS_COUNT);
		}
	}

	public int ItemsOnTempRack
	{
		get
		{
			return itemsOnRack;
		}

		set
		{
			// The rack count is also capped at WordukensManager's WordukensCounter, and
			// out-of-range values are ignored.
			if (itemsOnRack == value || value < 0 || value > Singleton<WordukensManager>.Instance.WordukensCounter)
			{
				return;
			}

			itemsOnRack = value;
			OnPropertyChanged(ITEMS_COUNT);
		}
	}

	public int TempCount
	{
		get
		{
			return ItemsCount - ItemsOnTempRack;
		}
	}
}
