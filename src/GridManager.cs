/*
 * Holds the board's tile scripts and, through a GridGenerator, the TileInfo array describing the
 * current grid; most methods forward to the generator or look tiles up by flat index within
 * GridSize. Shuffle reorders letters and colors across the tile scripts, moving each TileInfo's
 * FlatIndex together with its letter, then plays the shuffle animation. The generator is created
 * in Start, so gridState and every forwarding call need Start to have run.
 */
using EasyBattle.internals;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GridManager : Singleton<GridManager>
{
    public Color[] TilePalette;
    public Color ValidColor;
    public Color OutOfReachColor;
    [SerializeField] private Transform tilesParentObject = null;
    [SerializeField] private GameObject tileObject = null;
    

    private GridGenerator currentGenerator;


    public TileScript[] tiles;
    public int GridSize
    {
        get
        {
            return GameConstants.GridSize;
        }
    }
    private TileInfo[] gridState { get { return currentGenerator.GridState; } }
    


    /// <summary>
    /// Fisher–Yates from GridSize-1 down to 1. Letters and FlatIndex values are swapped with the
    /// same random partner, so each letter keeps its FlatIndex. Colors get an independent partner
    /// and are shuffled separately.
    /// </summary>
    public void Shuffle()
    {
        int random;
        for (int i = GridSize - 1; i > 0; i--)
        {
            // swap letters and tile info
            random = UnityEngine.Random.Range(0, i + 1);
            Utils.Swap(ref tiles[random].letter, ref tiles[i].letter);
            Utils.Swap(ref gridState[random].FlatIndex, ref gridState[i].FlatIndex);


            // swap colors
            random = UnityEngine.Random.Range(0, i + 1);
            Utils.Swap(ref tiles[random].colorIndex, ref tiles[i].colorIndex);
        }
        Singleton<AnimationManager>.Instance.AnimateShuffleGeneration();
    }

    private void Start()
    {
        currentGenerator = new GridGenerator();
    }

    public TileInfo[] InitGridState(Languages lang)
    {
        return currentGenerator.InitGridState(lang);
    }

    public TileInfo[] GenerateTilesInfo(int[] tilesToGenerate)
    {
        return currentGenerator.GenerateTilesInfo(tilesToGenerate);
    }


    public void SetGridState(TileInfo[] tilesInfo, Languages lang)
    {
        currentGenerator.SetGridState(tilesInfo, lang);
    }
    public void UpdateGridState(TileInfo[] tilesInfo)
    {
        currentGenerator.SetGridState(tilesInfo);
    }

    /// <summary>
    /// Maps each board position to the FlatIndex stored there, which Shuffle moves along with the
    /// letters. Example: if gridState[3].FlatIndex is 10, input [3] gives [10].
    /// </summary>
    public int[] GetOriginalTilesCoordinates(int[] tilesCoordinates)
    {
        int count = tilesCoordinates.Length;
        int[] originalCoordinates = new int[count];

        for (int i = 0; i < count; i++)
        {
            var index = tilesCoordinates[i];
            originalCoordinates[i] = gridState[index].FlatIndex;
        }

        return originalCoordinates;
    }


    /// <summary>
    /// Valid indices are 0 to GridSize-1; any other index logs an error and returns null.
    /// GetTileInfoAt uses the same range but returns null without logging.
    /// </summary>
    public TileScript GetTileAt(int i)
    {
        if (i >= GridSize || i < 0)
        {
            Debug.LogErrorFormat("index {0} is out of range [0..{1}]", i, GridSize);
            return null;
        }

        return tiles[i];
    }

    public TileInfo GetTileInfoAt(int i)
    {
        if (i >= GridSize || i < 0)
        {
            return null;
        }
        
        return gridState[i];
    }


    /// <summary>
    /// Each info's FlatIndex picks the tile script to hide. Null entries are skipped with a
    /// warning, and out-of-range indices get null from GetTileAt and are skipped.
    /// </summary>
    public void Hide(TileInfo[] tiles)
    {
        if (tiles == null)
        {
            Debug.LogWarning("tilesScripts are null");
            return;
        }

        for (int i = 0; i < tiles.Length; i++)
        {
            if (tiles[i] == null)
            {
                Debug.LogWarningFormat("GridManager.Hide(tiles) n°{0} is null", i);
                continue;
            }

            var index = tiles[i].FlatIndex;
            if (this.tiles[i] == null)
                return;
            var tile = GetTileAt(index);
            if (tile != null)
                tile.Hide();
        }
    }

    public void Hide()
    {
        if (tiles == null)
            Debug.LogWarning("tilesScripts are null");

        for (int i = 0; i < GridSize; i++)
        {
            GetTileAt(i).Hide();
        }
    }
}
