/*
 * Manages wordukens, items that when used select the best word, paint or shuffle the grid, raise
 * the score multiplier or start a wild card. Before play, EquipWorduken fills slots on a temporary
 * rack and tracks per-type counts in a static inventory, while clearing moves slots to the back;
 * the counter drives the clear and equip buttons. During play a clicked slot opens a dialog, and
 * UseWorduken applies the effect and records it in WordukenInUse until a selection change, game
 * over or restart resets it. The inventory is saved per PlayFab id under the persistent data path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class WordukensManager : Singleton<WordukensManager>
{
    [SerializeField] Transform tempWordukensRack;
    [SerializeField] Transform wordukensRack;
    [SerializeField] GameObject WordukenPrefab;
    [SerializeField] Button clearButton; 
    [SerializeField] List<ButtonStateHandler> wordukenEquipButtonsStateHandler;
    [SerializeField] AudioSource equipWordukenAudioSource;
    [SerializeField] Animator wordukensRackAnimator;

    public delegate void OnWordukenUsed(GenericWorduken slot);
    /// <summary>
    /// Raised in UseWorduken with the slot that was used, before the effect is applied.
    /// </summary>
    public static event OnWordukenUsed WordukenUsed;

    BestMoveFinder bestMoveFinder;
    SelectionManager selectionManager;
    GridManager gridManager;
    ScoreManager scoreManager;
    PoolManager poolManager;

    /// <summary>
    /// Static and shared, keyed by the four stocked types; the Shuffler has no entry, so every
    /// access checks for it and skips it.
    /// </summary>
    public static Dictionary<WordukenType, WordukenItemInfo> WordukensInventory;
    private string saveFilePath;

    /// <summary>
    /// Number of filled slots on the temporary rack; change it through WordukensCounter so the
    /// clear button follows.
    /// </summary>
    private int wordukensCounter;

    /// <summary>
    /// Type and index of the worduken whose effect is active, or NoWorduken with
    /// WordukenNotUsedIndex after a reset.
    /// </summary>
    public WordukenInfo WordukenInUse = new WordukenInfo();
    public string SaveFilePath
    {
        get
        {
            // Built lazily once the local PlayFab id is known and then cached; until then it
            // returns null. SaveAndClearInventory clears the cache so the path is rebuilt from
            // whatever LocalPlayFabId holds next.
            if (string.IsNullOrEmpty(saveFilePath) && !string.IsNullOrEmpty(ProfileManager.LocalPlayFabId))
                saveFilePath = Path.Combine(Application.persistentDataPath, string.Format("{0}_inventory", ProfileManager.LocalPlayFabId));

            return saveFilePath; 
        }
    }

    private ButtonStateHandler clearButtonStateHandler;

    #region Unity methods

    protected override void AwakeSingleton()
    {
        // Guarantees an inventory exists from the start, so LoadInventory normally merges into it
        // rather than replacing it.
        InitInventory();
    }

	void Start () 
    {
        selectionManager = Singleton<SelectionManager>.Instance;
        gridManager = Singleton<GridManager>.Instance;
        scoreManager = Singleton<ScoreManager>.Instance;
        bestMoveFinder = Singleton<BestMoveFinder>.Instance;
        poolManager = Singleton<PoolManager>.Instance;

        // Warms the pool before InitTempRack and InstantiateWordukens spawn from it.
        poolManager.InitPool(WordukenPrefab, 8);


        // Must be assigned before InitTempRack, whose WordukensCounter assignment uses this
        // handler.
        clearButtonStateHandler = clearButton.GetComponentInChildren<ButtonStateHandler>();
        InitTempRack();
	}

    void OnEnable()
    {
        GenericWorduken.WordukenClicked += OnWordukenClicked;
        GameManager.GameOver += OnGameOver;
        // Leaving a game clears the in-game rack the same way game over does.
        GameManager.GameExited += OnGameOver;
        SelectionManager.SelectionChanged += SelectionManager_SelectionChanged;
        GameManager.GameRestarted += GameManager_GameRestarted;
    }


    void OnDisable()
    {
        GenericWorduken.WordukenClicked -= OnWordukenClicked;
        GameManager.GameOver -= OnGameOver;
        GameManager.GameExited -= OnGameOver;
        SelectionManager.SelectionChanged -= SelectionManager_SelectionChanged;
        GameManager.GameRestarted -= GameManager_GameRestarted;
    }

    void OnApplicationPause(bool pauseStatus)
    {
        // Saves only when the app goes to the background, not when it resumes.
        if (pauseStatus) SaveInventory();
    }

    void OnApplicationQuit()
    {
        SaveInventory();
    }
    #endregion

    #region Save / Load
    void SaveInventory()
    {
        // Skipping when logged out also avoids saving while SaveFilePath may still be null.
        if (PlayFabLogic.IsLoggedIn)
        {
            SaveManager.Save(SaveFilePath, WordukensInventory);
        }
    }

    public void LoadInventory()
    {
        // When data loads it is adopted or merged; when nothing loads, the existing inventory is
        // kept or a default one is created.
        var loadedInventory = SaveManager.Load<Dictionary<WordukenType, WordukenItemInfo>>(SaveFilePath);

        if (!loadedInventory.IsNull())
        {
            // Be note that always there is a local inventory for brand new users and also users with no record on PlayFab server.
            if (WordukensInventory.IsNull())
                WordukensInventory = loadedInventory;
            else
            {
                // Only ItemsCount is copied, so ItemsOnTempRack and the dictionary instance stay
                // as they are; the loaded data must hold all four keys.
                WordukensInventory[WordukenType.BestMove].ItemsCount = loadedInventory[WordukenType.BestMove].ItemsCount;
                WordukensInventory[WordukenType.Incrementor].ItemsCount = loadedInventory[WordukenType.Incrementor].ItemsCount;
                WordukensInventory[WordukenType.SingleColor].ItemsCount = loadedInventory[WordukenType.SingleColor].ItemsCount;
                WordukensInventory[WordukenType.WildCard].ItemsCount = loadedInventory[WordukenType.WildCard].ItemsCount;
            }
        }
        else if (WordukensInventory.IsNull())
            InitInventory();
    }

    private void InitInventory()
    {
        
        // Does nothing if an inventory already exists, so a second call keeps the current counts.
        if (WordukensInventory.IsNull())
        {
            WordukensInventory = new Dictionary<WordukenType, WordukenItemInfo>(4);
            WordukensInventory.Add(WordukenType.BestMove, new WordukenItemInfo());
            WordukensInventory.Add(WordukenType.Incrementor, new WordukenItemInfo());
            WordukensInventory.Add(WordukenType.SingleColor, new WordukenItemInfo());
            WordukensInventory.Add(WordukenType.WildCard, new WordukenItemInfo());
        }
    }
    #endregion //Save / Load

    public WordukenInfo[] GetInGameWordukens(int actorNr)
    {
        List<WordukenInfo> result = new List<WordukenInfo>();
        // Reads slots in rack order, which keeps filled slots first; assumes the rack holds at
        // least WordukenMaxCount children.
        GenericWorduken[] wordukens = tempWordukensRack.GetComponentsInChildren<GenericWorduken>();
        for (int i = 0; i < GameConstants.WordukenMaxCount; i++)
        {
            if (wordukens[i].ItemInfo.Type != WordukenType.NoWorduken)
            {
                // The rack position becomes the index. Example: filled slots at positions 0 and 1
                // yield two entries with indexes 0 and 1, both marked WordukenNotUsedIndex.
                WordukenInfo wordukenInfo = new WordukenInfo(actorNr, i,
                    wordukens[i].ItemInfo.Type, GameConstants.WordukenNotUsedIndex);
                result.Add(wordukenInfo);
            }
        }
        return result.ToArray();
    }

    #region Getter / Setter
    public int WordukensCounter
    {
        get { return wordukensCounter; }
        set { 
            wordukensCounter = value;
                // Clear is offered only while at least one slot is filled.
                if (wordukensCounter == 0)
                {
                    clearButtonStateHandler.SetInteractable(false);
                }
                else
                {
                    clearButtonStateHandler.SetInteractable(true);
                }
        }
    }
    #endregion //Getter / Setter

    #region Worduken rack management

    public void EquipWorduken(int typeIndex)
    {
        // A full rack ignores further equips.
        if (WordukensCounter >= GameConstants.WordukenMaxCount) return;

        WordukensCounter++;
        equipWordukenAudioSource.Play();
        WordukenType type = (WordukenType)typeIndex;
        // The Shuffler has no inventory entry; for other types, one more item now counts as
        // sitting on the rack.
        if (type != WordukenType.Shuffler) WordukensInventory[type].ItemsOnTempRack++;

        // Takes the child at index 3 and moves it to the front of the rack's child order; cleared
        // slots are moved to the back, which keeps empty slots toward the end.
        Transform wordukenItem = tempWordukensRack.GetChild(3);
        GenericWorduken wordukenComponent = wordukenItem.GetComponent<GenericWorduken>();
        wordukenComponent.ItemInfo.Type = type;
        wordukenComponent.MakeInteractable(true);
        wordukenItem.SetAsFirstSibling();

        // Filling the last slot disables every equip button; ClearWordukenSlot turns them back on
        // when a full rack loses a slot.
        if (wordukensCounter == GameConstants.WordukenMaxCount)
        {
            for (int i = 0; i < wordukenEquipButtonsStateHandler.Count; i++)
            {
                ButtonStateHandler equipButton = wordukenEquipButtonsStateHandler[i];
                equipButton.SetInteractable(false);
            }
        }
    }
 
    /// <summary>
    /// Used slots are shown but are not interactable.
    /// </summary>
    void InstantiateWorduken(Transform parent, WordukenInfo itemInfo, bool used)
    {
        GameObject worduken = poolManager.SpawnObject(WordukenPrefab, parent);
        GenericWorduken wordukenComponent = worduken.GetComponent<GenericWorduken>();
        wordukenComponent.ItemInfo = itemInfo;
        wordukenComponent.MakeInteractable(!used);
    }
    #endregion //Worduken rack management

    /// <summary>
    /// Select The Best Word On Grid 
    /// </summary>
    void SelectBestWord()
    {
        // Searches the current round's grid snapshot in the game's language; a non-empty result is
        // animated as a tile selection.
        int[] bestWord = bestMoveFinder.FindBestWordInGrid(GameManager.Instance.CurrentGame.Language
            , GameManager.Instance.CurrentRound.GridSnapshot);

        if (!bestWord.IsNullOrEmpty())
        {
            // A null or empty result is logged as an error and nothing is animated.
            AnimationManager.Instance.AnimateTilesSelection(bestWord, true);
        }
        else
        {
            Debug.LogError("BEST WORD PROBLEM !");
        }

    }

    /// <summary>
    /// Paint The Grid In One Color
    /// </summary>
    void PaintTheGridInOneColor()
    {
        AnimationManager.Instance.AnimateGridPainting(GridGenerator.GetColor());
    }

    /// <summary>
    /// Shuffle Grid
    /// </summary>
    void ShuffleGrid()
    {
        gridManager.Shuffle();
    }

    #region Others
    private void OnGameOver(GameInfo gameInfo)
    {
        // Only the active effect and the in-game rack are reset; the temporary rack and the
        // inventory counts are left as they are.
        ResetWordukenInUse();
        DeleteWordukens(wordukensRack);

    }

    public void emptyWordukenRack()
    {
        ResetWordukenInUse();
        DeleteWordukens(wordukensRack);
    }

    private void GameManager_GameRestarted(GameInfo gameInfo)
    {
        // A restart keeps the in-game rack and only clears the active effect.
        ResetWordukenInUse();
    }

    /// <summary>
    /// Check the conditions that indicate the use oh the WildCard has been finished and reset the IsWildCardUsed flag
    /// </summary>
    private void SelectionManager_SelectionChanged(SelectionInfo selectionInfo)
    {
        // A WildCard stays active until the wild card position is unknown again, and a BestMove
        // until the selection returns to none; any type not listed throws.
        switch (WordukenInUse.Type)
        {
            case WordukenType.WildCard:
                if (selectionInfo.WildCardPosition == GameConstants.UnknowPosition)
                    ResetWordukenInUse();
                break;
            case WordukenType.BestMove:
                if (selectionInfo.State == GameConstants.SelectionState_None)
                    ResetWordukenInUse();
                break;
            case WordukenType.NoWorduken:
            case WordukenType.SingleColor:
            case WordukenType.Shuffler:
            case WordukenType.Incrementor:
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
    #endregion //Others

    #region Select / Clear RackSlot

    public void ClearWordukensRack()
    {
        // Always takes child 0: each ClearWordukenSlot call moves that slot to the back, so the
        // loop walks the filled slots at the front. The counter stays unchanged during the loop
        // and is zeroed afterwards.
        for (int i = 0; i < wordukensCounter; i++)
        {
            Transform worduken = tempWordukensRack.GetChild(0);
            ClearWordukenSlot(worduken);   
        }

        // At a full rack ClearWordukenSlot already re-enabled the buttons; at zero the counters may
        // have disabled them for the game type they last saw.
        if (WordukensCounter < GameConstants.WordukenMaxCount)
        {
            EnableEquipButtons();
        }

        // Set last; zero also disables the clear button.
        WordukensCounter = 0;
    }

    public void ClearWordukenSlot(Transform worduken)
    {
        // Does not touch the counter, so callers must decrement or reset it afterwards; the
        // full-rack check below depends on that order.
        if (wordukensCounter < 1) return;

        GenericWorduken wordukenComponent = worduken.GetComponent<GenericWorduken>();
        WordukenInfo itemInfo = wordukenComponent.Info as WordukenInfo;
        if (itemInfo.Type != WordukenType.Shuffler) WordukensInventory[itemInfo.Type].ItemsOnTempRack--;
        // Marking the slot NoWorduken also excludes it from GetInGameWordukens.
        itemInfo.Type = WordukenType.NoWorduken;     
        wordukenComponent.MakeInteractable(false);
        worduken.SetAsLastSibling();

        // Checked before the caller lowers the counter, so this fires when a full rack loses its
        // first slot.
        if (WordukensCounter == GameConstants.WordukenMaxCount)
        {
            EnableEquipButtons();
        }
    }


    public void ClearWordukenSlot(GenericWorduken worduken)
    {
        // Same steps as the Transform overload, starting from the component.
        if (wordukensCounter < 1) return;
        WordukenInfo itemInfo = worduken.Info as WordukenInfo;
        if (itemInfo.Type != WordukenType.Shuffler) WordukensInventory[itemInfo.Type].ItemsOnTempRack--;
        itemInfo.Type = WordukenType.NoWorduken;
        worduken.MakeInteractable(false);
        worduken.transform.SetAsLastSibling();

        if (WordukensCounter == GameConstants.WordukenMaxCount)
        {
            EnableEquipButtons();
        }
    }

    private void EnableEquipButtons()
    {
        for (int i = 0; i < wordukenEquipButtonsStateHandler.Count; i++)
        {
            ButtonStateHandler equipButton = wordukenEquipButtonsStateHandler[i];
            // The button list must follow enum order from value 1: button i stands for type i+1.
            WordukenType type = (WordukenType)(i + 1);
            // Practice games and the Shuffler ignore stock; other types need an item not on the rack.
            bool isEnable = GameManager.Instance.CurrentGameType == GameTypes.Practice || type == WordukenType.Shuffler || WordukensInventory[type].TempCount > 0;
            equipButton.SetInteractable(isEnable);
        }
    }

    void OnWordukenClicked(GenericWorduken slot)
    {
        switch (GameManager.Instance.CurrentScreenState)
        {
            // Before play a click empties the slot; ClearWordukenSlot sees the old count first,
            // and only then does the counter drop.
            case GameScreenStates.SelectingWorduken:
                ClearWordukenSlot(slot);
                WordukensCounter--;
                break;
            case GameScreenStates.Playing:
                // During play the dialog decides whether the worduken is used.
                UIManager.Instance.OpenUseWordukenDialog(slot);
                break;
        }
            
    }

    public void UseWorduken(GenericWorduken slot)
    {
        // Only type and index are copied, so WordukenInUse stays the same object across uses.
        WordukenInfo itemInfo = slot.ItemInfo;   
        this.WordukenInUse.Type = itemInfo.Type;
        this.WordukenInUse.Index = itemInfo.Index;

        if (WordukenUsed != null)
            WordukenUsed(slot);

        switch (itemInfo.Type)
        {
            case WordukenType.BestMove:
                SelectBestWord();
                break;
            case WordukenType.SingleColor:
                PaintTheGridInOneColor();
                break;
            case WordukenType.Shuffler:
                ShuffleGrid();
                break;
            case WordukenType.Incrementor:
                // Each Incrementor raises the multiplier by one.
                scoreManager.Multiplier++;
                break;
            case WordukenType.WildCard:
                // The wild card state then lives in SelectionManager until SelectionChanged
                // reports no position.
                selectionManager.OnWildCardUsed();
                break;
            default:
                break;
        }

    }

    public void ResetWordukenInUse()
    {
        // NoWorduken makes SelectionManager_SelectionChanged ignore later selection changes.
        WordukenInUse.Type = WordukenType.NoWorduken;
        WordukenInUse.Index = GameConstants.WordukenNotUsedIndex;
    }

    /// <summary>
    /// Rebuilds the in-game rack for the given turn, padding it with empty slots up to
    /// WordukenMaxCount.
    /// </summary>
    public void InstantiateWordukens(WordukenInfo[] wordukens, int turnNumber, bool inReplay = true)
    {
        DeleteWordukens(wordukensRack);
        int wordukensCount = 0;
        if (wordukens != null)
        {
            for (int i = 0; i < wordukens.Length; i++)
            {
                int wordukenTurnNumber = wordukens[i].Turn;
                // A worduken counts as used only if its turn is at or before the shown turn.
                // Example with turnNumber 3: one used at turn 2 shows as used, one used at turn 5
                // shows unused, and in replay one used at turn 3 also shows unused.
                bool wordukenUsed = wordukens[i].Used && wordukenTurnNumber <= turnNumber;
                if (inReplay && wordukenTurnNumber == turnNumber)
                {
                    wordukenUsed = false;
                }
                InstantiateWorduken(wordukensRack, wordukens[i], wordukenUsed);
                wordukensCount++;
            }
        }

        // Starts after the real entries; if there were WordukenMaxCount or more, no padding is
        // added.
        for (int i = wordukensCount; i < GameConstants.WordukenMaxCount; i++)
        {
            WordukenInfo itemInfo = new WordukenInfo();
            itemInfo.Type = WordukenType.NoWorduken;
            InstantiateWorduken(wordukensRack, itemInfo, false);
        }
    }

    public void SelectWorduken(int index)
    {
        // Out-of-range indexes are ignored.
        if (index >= 0 && index < wordukensRack.childCount)
        {
            Transform worduken = wordukensRack.GetChild(index);
            worduken.GetComponent<GenericWorduken>().Select();
        }
    }

    public void InitTempRack()
    {
        // Fills the temporary rack with empty, non-interactable slots; Start calls this once.
        for (int i = 0; i < GameConstants.WordukenMaxCount; i++)
        {
            GameObject worduken = poolManager.SpawnObject(WordukenPrefab, tempWordukensRack);
            GenericWorduken wordukenComponent = worduken.GetComponent<GenericWorduken>();
            wordukenComponent.ItemInfo = new WordukenInfo();
            wordukenComponent.ItemInfo.Type = WordukenType.NoWorduken;
            wordukenComponent.MakeInteractable(false);
        }
        // Zeroing also disables the clear button.
        WordukensCounter = 0;
    }

    internal void DeleteWordukens(Transform parent)
    {
        poolManager.DespawnChildren(WordukenPrefab, parent);
    }

    public void TriggerWordukensRackAnimation()
    {
        wordukensRackAnimator.SetTrigger(GameConstants.Anim_Animate);
    }


    internal void SaveAndClearInventory()
    {
        // Saves the current counts first, then zeroes the stock of the four types in memory.
        SaveInventory();
        WordukensInventory[WordukenType.BestMove].ItemsCount = 0;
        WordukensInventory[WordukenType.Incrementor].ItemsCount = 0;
        WordukensInventory[WordukenType.SingleColor].ItemsCount = 0;
        WordukensInventory[WordukenType.WildCard].ItemsCount = 0;
        
        // to force reloading 
        saveFilePath = null;
    }
    #endregion //Select / Clear RackSlot




}
