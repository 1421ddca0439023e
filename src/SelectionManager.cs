/*
 * Tracks the word a player builds by tapping grid tiles, checks each new prefix against the
 * DawgIterator for the game language, and keeps the validate and clear buttons, the selection text
 * and the score preview in step. Each selected tile adds one SelectionInfo entry built from the
 * previous one, so the last entry carries the running word state, and the State, colour and
 * wildcard properties read and write that entry. The text buffer also holds a "*" for a wildcard,
 * which gets no entry, so text positions past it are one higher than list indexes. Each change
 * ends in BroadcastChanges, which sets the buttons and raises SelectionChanged. GameManager start,
 * restart, exit and game-over events reset the selection and hook the cached-events flag that
 * drives the validate spinner.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;

using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;


public class SelectionManager : Singleton<SelectionManager>
{
    [SerializeField]
    public Text selectionText;
    [SerializeField]
    private Button validationButton;
    [SerializeField]
    private Button clearButton;
    [SerializeField]
    private Color validationButtonColor;
    [SerializeField]
    private Color clearButtonColor;
    [SerializeField]
    private Color pendingButtonColor;
    [SerializeField]
    private GameObject validateIcon;
    [SerializeField]
    private GameObject loadingIcon;
    [SerializeField]
    private Color disabledButtonsColor;

    private GridManager gridManager;
    private GameManager gameManager;
    private WordukensManager wordukensManager;
    private ScoreManager scoreManager;
    private AnimationManager animationManager;

    /// <summary>
    /// One entry per selected letter tile, in word order; the wildcard never gets an entry.
    /// </summary>
    private List<SelectionInfo> selectionInfo;
    /// <summary>
    /// Created lazily by DictionaryIterator; read it through that property so the language check
    /// runs.
    /// </summary>
    private DawgIterator dictionaryIterator;
    /// <summary>
    /// The word as shown, with the wildcard as "*"; DeselectFromIndex and WildCardPosition index
    /// into this text, not into selectionInfo.
    /// </summary>
    private readonly StringBuilder selectedString = new StringBuilder();

    public static event OnSelectionChange SelectionChanged;
    public delegate void OnSelectionChange(SelectionInfo selectionInfo);

    void Start()
    {
        gridManager = Singleton<GridManager>.Instance;
        gameManager = Singleton<GameManager>.Instance;
        wordukensManager = Singleton<WordukensManager>.Instance;
        scoreManager = Singleton<ScoreManager>.Instance;
        animationManager = Singleton<AnimationManager>.Instance;
        selectionInfo = new List<SelectionInfo>();

        validationButton.SetOnClick(OnClickValidation);
        clearButton.SetOnClick(OnClickClear);
        selectionText.GetComponent<Button>().SetOnClick(OnTextClicked);
    }

    private void DisableButton(Button button)
    {
        button.interactable = false;
        button.image.color = disabledButtonsColor;
    }

    private void EnableButton(Button button, Color defaultColor)
    {
        button.interactable = true;
        button.image.color = defaultColor;
    }

    /// <summary>
    /// During play with a valid selection the loading flag is ignored and the button stays usable.
    /// Otherwise the flag chooses between the spinner and the check icon, the button is disabled,
    /// and it is tinted with the pending colour while loading.
    /// </summary>
    private void ToggleValidateLoading(bool loading)
    {
        if (gameManager.CurrentScreenState == GameScreenStates.Playing && State == SelectionState.ValidSelection)
        {
            loadingIcon.SetActiveSafe(false);
            validateIcon.SetActiveSafe(true);
            EnableButton(validationButton, validationButtonColor);
            return;
        }

        loadingIcon.SetActiveSafe(loading);
        validateIcon.SetActiveSafe(!loading);
        DisableButton(validationButton);
        if (loading)
            validationButton.image.color = pendingButtonColor;
    }

    /// <summary>
    /// In replay the buttons are left untouched. Clear is usable once anything is selected;
    /// validate is usable only for a ValidSelection.
    /// </summary>
    private void HandleButtonsState(SelectionState state)
    {
        if (gameManager.CurrentScreenState == GameScreenStates.Replay)
            return;

        switch (state)
        {
            case SelectionState.ZeroSelection:
                DisableButton(clearButton);
                DisableButton(validationButton);
                break;
            case SelectionState.InvalidSelection:
                EnableButton(clearButton, clearButtonColor);
                DisableButton(validationButton);
                break;
            case SelectionState.ValidSelection:
                EnableButton(clearButton, clearButtonColor);
                EnableButton(validationButton, validationButtonColor);
                break;
        }
    }

    /// <summary>
    /// Builds the iterator for the current game language on first read. A language mismatch found
    /// later is logged, and the same iterator is switched to the new language rather than rebuilt.
    /// </summary>
    public DawgIterator DictionaryIterator
    {
        get
        {
            if (dictionaryIterator.IsNull())
            {
                dictionaryIterator = new DawgIterator(gameManager.CurrentGameLanguage);
            }
            else if (dictionaryIterator.LanguageCode != gameManager.CurrentGameLanguage)
            {
                Debug.LogWarningFormat("Unexpected wrong dawg iterator language {0} != {1}", dictionaryIterator.LanguageCode.Stringify(), gameManager.CurrentGameLanguage.Stringify());
                dictionaryIterator.ChangeLanguage(gameManager.CurrentGameLanguage);
            }
            return dictionaryIterator;
        }
    }

    /// <summary>
    /// Returns -1 once a dead end is recorded. When the iterator itself reports a dead end, it is
    /// recorded here as Length - 1, but the iterator index is still returned on that read.
    /// </summary>
    public int CurrentDawgIndex
    {
        get
        {
            if (DeadEndIndex > -1)
                return -1;

            if (DictionaryIterator.IsDeadEnd)
                DeadEndIndex = CurrentSelection.Length - 1;
            return DictionaryIterator.Index;
        }
    }

    /// <summary>
    /// Runs after the new letter is appended but before Length is raised for it. With a wildcard in
    /// the word, the whole word is searched again from the wildcard. Otherwise the iterator
    /// advances one letter, and a failed step stores a dead end so that later letters skip the
    /// lookup.
    /// </summary>
    private bool WordIsInDictionary()
    {
        if (IsWildCardUsed)
            return FindWildCard(WildCardPosition);
        if (DeadEndIndex > -1)
            return false;

        if (!DictionaryIterator.Next(CurrentSelection.Letter))
        {
            DeadEndIndex = CurrentSelection.Length - 1;
            return false;
        }

        return IsWord;
    }

    private bool IsWord
    {
        get
        {
            return DictionaryIterator.IsEoW;
        }
    }

    #region Dead End

    private int DeadEndIndex
    {
        get
        {
            return CurrentSelection.DeadEndIndex;
        }
        set
        {
            CurrentSelection.DeadEndIndex = value;
        }
    }

    #endregion

    /// <summary>
    /// Tries every child node in place of the wildcard and walks the remaining letters from there.
    /// Words of two letters or fewer never match. A dead end before the wildcard cannot be saved by
    /// it, but one after it is cleared on success. The letter at position i past the wildcard is
    /// selectionInfo entry i - 1, the wildcard having no entry.
    /// </summary>
    private bool FindWildCard(int wildCardPosition)
    {
        int length = selectedString.Length;
        if (length <= 2)
            return false;

        if (DeadEndIndex >= 0 && DeadEndIndex < wildCardPosition)
            return false;

        if (wildCardPosition == 0)
            DictionaryIterator.Reset();
        else
            DictionaryIterator.JumpTo(selectionInfo[wildCardPosition - 1].DawgIndex);
        // The node just before the wildcard; each child trial is undone back to it.
        int initDictionaryIndex = DictionaryIterator.Index;
        int wildCardIndex = wildCardPosition + 1;

        foreach (int child in DictionaryIterator.GetChildren())
        {
            DictionaryIterator.Next(child);
            for (wildCardIndex = wildCardPosition + 1; wildCardIndex < length; wildCardIndex++)
            {
                // A child is given up early when the iterator's Height is below the number of
                // letters still to match after this one.
                if (DictionaryIterator.Height < length - wildCardIndex - 1)
                    break;
                if (!DictionaryIterator.Next(selectionInfo[wildCardIndex - 1].Letter))
                    break;
            }
            // Example: "C*T" with the wildcard at 1 jumps to the node after C, tries each child as
            // the middle letter, then matches T from entry 1. Reaching index 3 on an end-of-word
            // node succeeds and leaves the iterator there, so IsWord reads true afterwards.
            if (wildCardIndex == length && DictionaryIterator.IsEoW)
            {
                DeadEndIndex = -1;
                return true;
            }
            // Undo this child's walk before the next child is tried.
            DictionaryIterator.JumpTo(initDictionaryIndex);
        }
        return false;
    }

    #region Selection Logic

    /// <summary>
    /// With nothing selected this is the shared SelectionInfo.Default, so the setters below write
    /// into that shared object until a tile is added.
    /// </summary>
    public SelectionInfo CurrentSelection
    {
        get
        {
            if (selectionInfo.Count == 0)
                return SelectionInfo.Default;
            return selectionInfo[selectionInfo.Count - 1];
        }
    }

    public bool IsSingleColor
    {
        get
        {
            return CurrentSelection.IsSingleColor;
        }
        set
        {
            CurrentSelection.IsSingleColor = value;
        }
    }

    public bool IsBoggleValid
    {
        get
        {
            return CurrentSelection.IsBoggleValid;
        }
        set
        {
            CurrentSelection.IsBoggleValid = value;
        }
    }

    public int CurrentColor
    {
        get
        {
            return CurrentSelection.CurrentColor;
        }
        set
        {
            CurrentSelection.CurrentColor = value;
        }
    }

    public bool IsWildCardUsed
    {
        get
        {
            return WildCardPosition > GameConstants.UnknowPosition;
        }
    }

    public int WildCardPosition
    {
        get
        {
            return CurrentSelection.WildCardPosition;
        }
        set
        {
            CurrentSelection.WildCardPosition = value;
        }
    }

    public SelectionState State
    {
        get
        {
            return CurrentSelection.State;
        }
        set
        {
            CurrentSelection.State = value;
        }
    }

    /// <summary>
    /// Takes a text position: the text is trimmed first, then the position becomes a list index.
    /// Both wildCardRemoved and the shift are read from the last entry before RemoveRange changes
    /// which entry is last. Example: "CA*TS" with the wildcard at 2 and index 4 leaves "CA*T"; 4
    /// becomes list index 3, so the C, A and T entries stay.
    /// </summary>
    private void DeselectFromIndex(int index)
    {
        if (index < 0 || index >= selectedString.Length)
        {
            Debug.LogErrorFormat("Wrong tile index {0}", index);
            return;
        }

        int removeLength = selectedString.Length - index;
        selectedString.Remove(index, removeLength);
        bool wildCardRemoved = index == WildCardPosition;
        if (IsWildCardUsed && index > WildCardPosition)
            index--;

        removeLength = selectionInfo.Count - index;
        selectionInfo.RemoveRange(index, removeLength);
        // The entry before the wildcard holds it (OnWildCardUsed gave it the position and a
        // length slot), so it is taken back there.
        if (wildCardRemoved)
        {
            WildCardPosition = GameConstants.UnknowPosition;
            CurrentSelection.Length--;
        }
    }

    /// <summary>
    /// Removes only the last character. Example: "CA*T" with the wildcard at 2 gives
    /// nextIndexInWord 2, which equals the wildcard, so only T is cut, leaving "CA*", and the
    /// wildcard search is run again because the letters after it changed.
    /// </summary>
    public void DeselectLastTile(bool dislplayDeselection = true)
    {
        int currentSelectionLength = selectedString.Length;

        if (currentSelectionLength == 0)
            return;

        if (currentSelectionLength > 1)
        {
            // Text position of the character that becomes last.
            int nextIndexInWord = currentSelectionLength - 2;
            if (IsWildCardUsed)
            {
                if (WildCardPosition == nextIndexInWord)
                {
                    DeselectFromIndex(nextIndexInWord + 1);
                    // Only the wildcard is left: once it is no longer in use (the word was played
                    // or is a replay), nothing of the word may stay for the next one.
                    if (nextIndexInWord == 0 && wordukensManager.WordukenInUse.Type != WordukenType.WildCard)
                    {
                        ClearSelection(dislplayDeselection);
                        return;
                    }
                    // With only "*" left there is nothing to search; otherwise the validity is
                    // recomputed by a new wildcard search.
                    if (nextIndexInWord == 0)
                        State = SelectionState.ZeroSelection;
                    else
                    {
                        if (FindWildCard(WildCardPosition))
                            State = SelectionState.ValidSelection;
                        else
                            State = SelectionState.InvalidSelection;
                    }

                    // The wildcard has no entry holding a LettersValue, so the points come from
                    // the length and whether the iterator ends on a word.
                    var pointsToAdd = GetLettersPoints(CurrentSelection.Length, IsWord);
                    if (dislplayDeselection)
                        selectionText.SetText("{0}-{1}", selectedString, pointsToAdd);
                    BroadcastChanges();
                    return;
                }
                else if (nextIndexInWord > WildCardPosition)
                    nextIndexInWord--;
            }
            // Past the wildcard, nextIndexInWord was lowered by one to a list index; the private
            // overload finds that entry's tile and deselects everything after it.
            JumpToTile(nextIndexInWord, dislplayDeselection);
        }
        else
            ClearSelection(dislplayDeselection);
    }

    /// <summary>
    /// Tile indexes of the selected letters in word order. The wildcard adds none, so with a
    /// wildcard the array is one shorter than the word text.
    /// </summary>
    private int[] GetWordCoordinates()
    {
        int wordLength = selectionInfo.Count;
        int[] wordCoordinates = new int[wordLength];
        for (int i = 0; i < wordLength; i++)
        {
            wordCoordinates[i] = selectionInfo[i].LastTileIndex;
        }
        return wordCoordinates;
    }

    public void SelectTileAt(int index, bool displaySelection = true)
    {
        TileScript tile = gridManager.GetTileAt(index);
        SelectTile(tile, displaySelection);
    }

    /// <summary>
    /// Packs the selection into a MoveInfo and hands it to the game, score and animation managers.
    /// The worduken type and index are copied into the move before ResetWordukenInUse runs. The
    /// selection itself is kept; only the buttons are disabled.
    /// </summary>
    public void ValidateSelection()
    {
        MoveInfo move = new MoveInfo();
        move.Word = selectedString.ToString();
        move.Coordinates = GetWordCoordinates();

        move.WordukenUsed = wordukensManager.WordukenInUse.Type;
        move.WordukenIndex = wordukensManager.WordukenInUse.Index;

        move.TimeStamp = DateTime.UtcNow;

        // Only these three worduken types add extra data to the move.
        switch (move.WordukenUsed)
        {
            case WordukenType.Shuffler:
                move.GridSnapshot = Utils.ToInfo(gridManager.tiles);
                move.OriginalCoordinates = gridManager.GetOriginalTilesCoordinates(move.Coordinates);
                break;
            case WordukenType.SingleColor:
                move.SingleColorIndex = CurrentColor;
                break;
            case WordukenType.WildCard:
                move.WildCardIndex = WildCardPosition;
                break;
        }

        wordukensManager.ResetWordukenInUse();
        gameManager.OnWordValidation(move);
        scoreManager.ValidateMove(move, gameManager.CurrentGame.LocalPlayer);
        animationManager.HandleCheer(move);
        DisableSelectionButtons();
    }

    /// <summary>
    /// Shows round + 1, so a round value of 0 displays as ROUND 1.
    /// </summary>
    public void SetNewRoundText(int round)
    {
        selectionText.SetText("ROUND {0}, PLAY!", round + 1);
    }

    private void ClearSelection()
    {
        ResetValues();
        selectionText.text = string.Empty;
        scoreManager.ResetSelectionScore();

        BroadcastChanges();
    }

    /// <summary>
    /// Buttons follow the last entry's State; listeners get the last entry, or Default when the
    /// list is empty.
    /// </summary>
    void BroadcastChanges()
    {
        HandleButtonsState(State);
        
        if (SelectionChanged != null)
            SelectionChanged(CurrentSelection);
    }

    private void ResetValues()
    {
        selectionInfo.Clear();
        selectedString.Clear();
        DictionaryIterator.Reset();
        // A wildcard used on an empty selection was written to the shared default entry.
        SelectionInfo.Default = new SelectionInfo();
        // Runs after Default is replaced, so the ZeroSelection lands on the fresh default entry.
        State = SelectionState.ZeroSelection;
    }

    void DisableSelectionButtons()
    {
        DisableButton(clearButton);
        DisableButton(validationButton);
    }

    /// <summary>
    /// Runs on both start and restart. It hooks this game's PropertyChanged so the validate spinner
    /// follows its cached events; game exit and game over unhook it.
    /// </summary>
    void OnNewGameStarted(GameInfo gameInfo)
    {
        ResetValues();
        DisableSelectionButtons();
        selectionText.text = String.Empty;

        gameInfo.PropertyChanged += GameInfo_PropertyChanged;

        ToggleValidateLoading(gameInfo.HasCachedEvents);
    }

    void GameInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case GameInfo.CACHED_EVENTS:
                ToggleValidateLoading((sender as GameInfo).HasCachedEvents);
                break;
        }
    }

    void UnsubscribeFromGameEvents(GameInfo gameInfo)
    {
        //in case game info is null
        if (gameInfo.IsNull())
        {
            Debug.LogWarningFormat("GameInfo is null.");
            return;
        }

        gameInfo.PropertyChanged -= GameInfo_PropertyChanged;
    }

    void OnEnable()
    {
        GameManager.GameStarted += OnNewGameStarted;
        GameManager.GameRestarted += OnNewGameStarted;
        GameManager.GameExited += UnsubscribeFromGameEvents;
        GameManager.GameOver += UnsubscribeFromGameEvents;
    }

    void OnDisable()
    {
        GameManager.GameStarted -= OnNewGameStarted;
        GameManager.GameRestarted -= OnNewGameStarted;
        GameManager.GameExited -= UnsubscribeFromGameEvents;
        GameManager.GameOver -= UnsubscribeFromGameEvents;
    }

    #endregion

    #region External Events

    /// <summary>
    /// Tapping the tile flagged first in the selection clears the word and shows the round text;
    /// any other tap is handled as a touch.
    /// </summary>
    public void OnTileTap(TileScript tile)
    {
        if (tile.isFirstInSelection)
            ClearSelection(true);
        else
            OnTileTouched(tile);
    }

    public void OnDoubleTap()
    {
    }

    private int GetLettersPoints()
    {
        return scoreManager.IncrementLettersValue(CurrentSelection);
    }

    private int GetLettersPoints(int length, bool isValid)
    {
        return scoreManager.IncrementLettersValue(length, isValid);
    }

    private void AppendToSelectionText(string lastLetter)
    {
        selectedString.Append(lastLetter);
    }

    /// <summary>
    /// The new entry is built from the current one. The first tile sets the colour and both flags;
    /// later tiles clear the single-colour flag on a colour mismatch and the Boggle flag when not
    /// next to the previous tile.
    /// </summary>
    private void SelectTile(TileScript tile, bool displaySelection = true)
    {
        this.selectionInfo.Add(new SelectionInfo(CurrentSelection));
        CurrentSelection.Letter = tile.letter;

        //if it is the first letter of the word
        if (selectionInfo.Count == 1)
        {
            CurrentColor = tile.colorIndex;
            IsSingleColor = true;
            IsBoggleValid = true;
        }
        else
        {
            if (IsSingleColor)
                if (CurrentColor != tile.colorIndex)
                    IsSingleColor = false;

            if (IsBoggleValid)
            {
                // LastTileIndex is still the value the new entry was built from, because it is set
                // for this tile only further below.
                if (tile.IsNeighbor(CurrentSelection.LastTileIndex) == false)
                    IsBoggleValid = false;
            }
        }

        AppendToSelectionText(tile.letter);

        if (WordIsInDictionary())
            State = SelectionState.ValidSelection;
        else
            State = SelectionState.InvalidSelection;

        // Saved so JumpToTile can move the iterator back to this letter's node.
        CurrentSelection.DawgIndex = CurrentDawgIndex;

        CurrentSelection.LettersValue = GetLettersPoints();
        if (displaySelection)
            selectionText.SetText("{0}-{1}", selectedString, CurrentSelection.LettersValue);

        CurrentSelection.LastTileIndex = tile.fIndex;
        // Select receives Length before the increment, the tile's place in the word with the
        // wildcard slot counted.
        tile.Select(CurrentSelection.Length);

        CurrentSelection.Length++;

        BroadcastChanges();
    }

    private void JumpToTile(int index, bool displayDeselection = true)
    {
        if (index < 0 || index >= selectionInfo.Count)
        {
            Debug.LogErrorFormat("Wrong tile index {0}", index);
            return;
        }

        var lastTileIndex = selectionInfo[index].LastTileIndex;
        TileScript tile = gridManager.GetTileAt(lastTileIndex);
        JumpToTile(tile, displayDeselection);
    }

    /// <summary>
    /// Deselects everything after this tile, then moves the iterator to the now-last entry's saved
    /// node so the next letter continues from there. The score and text are taken from that entry.
    /// </summary>
    public void JumpToTile(TileScript tile, bool displayDeselection = true)
    {
        DeselectFromIndex(tile.indexInWord + 1);
        DictionaryIterator.JumpTo(CurrentSelection.DawgIndex);

        if (displayDeselection)
        {
            scoreManager.SetSelectionScore(CurrentSelection);
            selectionText.SetText("{0}-{1}", selectedString, CurrentSelection.LettersValue);
        }

        BroadcastChanges();
    }

    /// <summary>
    /// Null, out-of-reach and repeat taps on the last tile are ignored. Tapping a selected tile
    /// jumps back to it, but when BestMove is in use, or the wildcard sits at or after that tile's
    /// indexInWord, a dialog about losing the worduken opens instead.
    /// </summary>
    public void OnTileTouched(TileScript tile)
    {
        //if something fails
        if (tile == null || tile.isNotInReach || tile.fIndex == CurrentSelection.LastTileIndex)
            return;

        if (tile.isSelected)
        {
            if (wordukensManager.WordukenInUse.Type == WordukenType.BestMove || (IsWildCardUsed && WildCardPosition >= tile.indexInWord))
                Singleton<UIManager>.Instance.OpenLoseWordukenOnJumpDialog(tile, wordukensManager.WordukenInUse);
            else
                JumpToTile(tile, true);
        }
        else
            SelectTile(tile, true);
    }

    /// <summary>
    /// The wildcard takes the next position and a Length slot on the last entry, with no entry of
    /// its own. A failed search turns ValidSelection into InvalidSelection but leaves ZeroSelection
    /// and InvalidSelection as they are. The text is only updated while playing.
    /// </summary>
    public void OnWildCardUsed()
    {
        AppendToSelectionText("*");
        WildCardPosition = CurrentSelection.Length;
        CurrentSelection.Length++;
        if (FindWildCard(WildCardPosition))
            State = SelectionState.ValidSelection;
        else if (State == SelectionState.ValidSelection)
            State = SelectionState.InvalidSelection;
        int pointsToAdd = GetLettersPoints(CurrentSelection.Length, IsWord);
        if (gameManager.CurrentScreenState == GameScreenStates.Playing)
            selectionText.SetText("{0}-{1}", selectedString, pointsToAdd);
        BroadcastChanges();
    }
    #endregion

    #region UI

    public void OnClickValidation()
    {

        if (gameManager.CurrentScreenState == GameScreenStates.Playing)
        {
            Singleton<UIManager>.Instance.OpenValidationConfirmationDialog(this, selectedString.ToString());
        }
    }

    /// <summary>
    /// During play, clearing while WildCard or BestMove is in use opens a confirmation dialog;
    /// other types clear at once.
    /// </summary>
    public void OnClickClear()
    {
        if (gameManager.CurrentScreenState == GameScreenStates.Playing)
        {
            switch (wordukensManager.WordukenInUse.Type)
            {
                case WordukenType.WildCard:
                case WordukenType.BestMove:
                    Singleton<UIManager>.Instance.OpenLoseWordukenOnClearAllDialog(this, wordukensManager.WordukenInUse);
                    break;
                default:
                    ClearSelection(true);
                    break;
            }
        }
    }

    public void ClearSelection(bool showNewRoundText)
    {
        ClearSelection();

        if (showNewRoundText)
            SetNewRoundText(gameManager.RoundNumber);
    }

    /// <summary>
    /// During play, tapping the text removes the last character, after a dialog when BestMove is in
    /// use or that character is the wildcard.
    /// </summary>
    public void OnTextClicked()
    {
        if (gameManager.CurrentScreenState == GameScreenStates.Playing)
        {
            if (wordukensManager.WordukenInUse.Type == WordukenType.BestMove || (IsWildCardUsed && WildCardPosition == (selectedString.Length - 1)))
                Singleton<UIManager>.Instance.OpenLoseWordukenOnClearLastDialog(this, wordukensManager.WordukenInUse);
            else
                DeselectLastTile(true);
        }
    }
    #endregion
}
