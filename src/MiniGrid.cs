using UnityEngine;

/// <summary>
/// Controller that handles the direct interaction with a group of tiles. Implemented for moveslist and turn details.
/// 
/// Used by: MovesList -> turn list, Turn Stats -> Left and Right Word Views
/// </summary>
/// 
public class MiniGrid : MonoBehaviour
{
    [SerializeField] private Transform miniGridObject;
    [SerializeField] private GameObject miniTilePrefab;

    private MiniTile[] gridTiles;

    [SerializeField] private Color firstTileColor;
    [SerializeField] private Color lastTileColor;

    // INITIALIZATION method
    private void Start()
    {
        // The grid is always 16 tiles; SetLetters indexes straight into this array, so a snapshot
        // longer than 16 would throw.
        gridTiles = new MiniTile[GameConstants.GridSize];
        InstantiateMiniTiles();
    }

    // Instantiate the Mini Tiles on the grid
    private void InstantiateMiniTiles()
    {
        GameObject miniTileObj;
        // Instantiate all the tiles :D
        for (int i = 0; i < GameConstants.GridSize; i++)
        {
            // Tiles come from the pool and are parented under miniGridObject, so their order in
            // the layout follows spawn order and index i.
            miniTileObj = Singleton<PoolManager>.Instance.SpawnObject(miniTilePrefab, miniGridObject);
            gridTiles[i] = miniTileObj.GetComponent<MiniTile>();
        }
    }

    // Returns the Mini Tile at the given index on the grid
    private MiniTile GetTileAt(int index)
    {
        return gridTiles[index];
    }

    // Sets the letters that will appear on the tile to the letters of the given grid
    public void SetLetters(TileInfo[] grid)
    {
        for (int i = 0; i < grid.Length; i++)
        {
            GetTileAt(i).SetLetter(grid[i].Letter);
            // Black is the unselected colour, so this clears any highlight from the previously
            // shown move.
            GetTileAt(i).Select(Color.black); // Unselect the tile
        }
    }


    // Sets the color of the tiles on a selected word
    public void SetSelectedWord(int[] word)
    {
        int length = word.Length;

        for(var i = 0; i < length; i++)
        {
            // Colour runs from first to last tile, e.g. a 5-letter word uses t = 0, 0.25, 0.5,
            // 0.75, 1. A one-letter word divides by zero, and an empty word fails on the last
            // index below.
            GetTileAt(word[i]).Select(Color.Lerp(firstTileColor, lastTileColor, (float)i / (float)(length - 1))); // Select tiles in the word
        }
        // Must come after the loop so the last tile keeps its Select colour before the pivot is
        // set.
        GetTileAt(word[length - 1]).SetLast(); // Set the last letter pivot
    }
}
