/*
 * Drives one letter tile on the board: its letter, point value, palette color and animation state,
 * and how it looks while the player builds a word. Its column and row come from its cell's
 * position among sibling cells. While shown, the tile listens to the static selection event. On
 * each change it keeps or drops its place in the word by comparing indexInWord with the selection
 * length, then recolors its texts, background, face and end indicator and dims tiles that are out
 * of reach. Hide unsubscribes and clears the tile, and SetDefaultUI reassigns and shows it.
 */
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class TileScript : MonoBehaviour {

    /// <summary>
    /// The animator parameter is hashed once and shared by all tiles.
    /// </summary>
    private static readonly int anim_Sate = Animator.StringToHash("AnimState");

    public int colorIndex;
    public string letter;

    [SerializeField]
    Animator animator;

    GridManager gridManager;
    [SerializeField]
    CanvasGroup canvasGroup;
    [SerializeField]
    Image indicatorImage;
    [SerializeField]
    Image tileBackground;
    [SerializeField]
    Image tileFace;
    [SerializeField]
    Text letterText;
    [SerializeField]
    Text scoreText;

    public int hIndex { get; private set; }
    public int vIndex { get; private set; }
    public int fIndex { get; private set; }
    /// <summary>
    /// Position of this tile in the selected word, where -1 means not selected; Select sets it and
    /// ResetValues clears it.
    /// </summary>
    public int indexInWord = -1;

    Color tileColor {
        get {
            // colorIndex must be a valid index into the grid's palette.
            return gridManager.TilePalette[colorIndex];
        }
    }

    public bool isSelected {
        get {
            return indexInWord > -1;
        }
    }
    public bool isFirstInSelection {
        get {
            return indexInWord == 0;
        }
    }
    /// <summary>
    /// For example, with a word length of 4 only the tile at index 3 is last.
    /// </summary>
    public bool isLastInSelection(int length) {
        return isSelected && indexInWord == length - 1;
    }
    bool isNoLongerSelected(int length) {
        // True when the selection has shrunk past this tile; for example, going from length 5 to 3
        // drops the tiles at indexes 3 and 4.
        return indexInWord >= length;
    }
    
    public bool isNotInReach {
        get {
            // Reads the current background, so it reflects the most recent HighLightNotInReach
            // result.
            return tileBackground.color == gridManager.OutOfReachColor;
        }
    }

    public void ResetValues() {
        indexInWord = -1;
    }

    void Awake() {
        gridManager = Singleton<GridManager>.Instance;

        // The cell two levels up gives the row-major index; with a width of 5, fIndex 7 gives
        // column 2 and row 1.
        fIndex = transform.parent.parent.GetSiblingIndex();
        hIndex = fIndex % GameConstants.GridWidth;    // Column  (Horizontal Index)
        vIndex = fIndex / GameConstants.GridWidth;    // Row     (Vertical Index)
    }

    // Reset colors ...
    void Cleanup() {
        ResetValues();
        letterText.color = Color.white;
        scoreText.color = Color.white;
        tileBackground.color = tileColor;

        tileFace.enabled = false;
        indicatorImage.enabled = false;
    }

    void UpdateTexts(string c) {
        var score = ScoreManager.LetterToPoints(c);
        letterText.SetText(c);
        scoreText.SetText(score);
    }

    public void SetDefaultUI(TileInfo info) {
        SetDefaultUI(info.Letter, info.ColorIndex);
    }

    public void SetDefaultUI(string newLetter, int newColorIndex) {
        letter = newLetter;
        colorIndex = newColorIndex;

        SetDefaultUI();
    }

    internal void SetDefaultUI() {
        tileBackground.color = tileColor;
        UpdateTexts(letter);
        ResetValues();

        Show();
    }

    void OnSelectionChange(SelectionInfo selectionInfo) {
        // The default state clears all styling and returns before the length and state checks.
        if (selectionInfo.State == SelectionState.Default) {
            ResetValues();
            UpdateAnimState(AnimState.NotSelectedIdle);

            letterText.color = Color.white;
            scoreText.color = Color.white;
            tileBackground.color = tileColor;
            tileFace.enabled = false;
            indicatorImage.enabled = false;
            return;
        }

        // This must run before styling so that dropped tiles are drawn as unselected.
        if (isNoLongerSelected(selectionInfo.Length)) {
            ResetValues();
        }

        // Selected tiles in an invalid word show the face with black text and keep their palette
        // background.
        if (selectionInfo.State == SelectionState.InvalidSelection && isSelected) {
            letterText.color = Color.black;
            scoreText.color = Color.black;
            tileBackground.color = tileColor;
            tileFace.enabled = true;
        }
        else {
            letterText.color = Color.white;
            scoreText.color = Color.white;
            tileFace.enabled = false;
        }

        // Selected tiles in a valid word switch to the grid's valid color.
        if (selectionInfo.State == SelectionState.ValidSelection && isSelected) {
           tileBackground.color = gridManager.ValidColor;
        }

        // Only the last tile shows the indicator: white for a valid word, black otherwise.
        if (isLastInSelection(selectionInfo.Length)) {
            indicatorImage.enabled = true;

            if(selectionInfo.State == SelectionState.ValidSelection) {
                indicatorImage.color = Color.white;
            }
            else { 
                indicatorImage.color = Color.black;
            }
        }
        else {
            indicatorImage.enabled = false;
        }

        if (isSelected) {
            UpdateAnimState(AnimState.Selected);
        }
        else {
            UpdateAnimState(AnimState.NotSelectedIdle);
            // Only unselected tiles are checked for reach.
            HighLightNotInReach(selectionInfo);
        }
    }

    public void Hide() {
        canvasGroup.alpha = 0f;
        canvasGroup.blocksRaycasts = false;
        UpdateAnimState(AnimState.EmptyState);
        Cleanup();
        // Unsubscribing keeps a hidden tile from reacting to selection changes.
        SelectionManager.SelectionChanged -= OnSelectionChange;
    }

    // A tile destroyed while shown lets go of the static event too.
    void OnDestroy() {
        SelectionManager.SelectionChanged -= OnSelectionChange;
    }

    void Show() {
        SelectionManager.SelectionChanged += OnSelectionChange;
        canvasGroup.alpha = 1f;
        canvasGroup.blocksRaycasts = true;
        UpdateAnimState(AnimState.NotSelectedIdle);
    }

    void UpdateAnimState(AnimState animState) {
        animator.SetInteger(anim_Sate, (int)animState);
    }

    public void Select(int index) {
        indexInWord = index;
    }

    void HighLightNotInReach(SelectionInfo selectionInfo) {
        // The tile keeps its palette color if it matches a single-color selection or touches the
        // last tile under the adjacency rule; otherwise it is drawn out of reach.
        if ((selectionInfo.IsSingleColor && colorIndex == selectionInfo.CurrentColor) ||
            (selectionInfo.IsBoggleValid && IsNeighbor(selectionInfo.LastTileIndex))) {
            tileBackground.color = tileColor;
        }
        else {
            tileBackground.color = gridManager.OutOfReachColor;
        }
    }

    bool IsNeighbor(TileScript tile) {
        if(tile == null)
            return false;

        // A tile is not its own neighbor.
        if(tile.fIndex == fIndex)
            return false;

        // Covers all eight surrounding cells. Comparing columns and rows avoids row wrap: with
        // width 5, fIndex 4 and 5 differ by 1 but their columns are 4 and 0, so they are not
        // neighbors.
        if (Mathf.Abs(tile.hIndex - hIndex) < 2 && Mathf.Abs(tile.vIndex - vIndex) < 2) {
            return true;
        }

        return false;
    }

    public bool IsNeighbor(int fIndex) {
        // The index is resolved to a tile through the grid; a null result counts as not a
        // neighbor.
        var tile = gridManager.GetTileAt(fIndex);
        return IsNeighbor(tile);
    }
}
