using System.Collections.Generic;

/// <summary>
/// Class <c>BestMoveFinder</c> calculate the best word in a grid
/// </summary>
public class BestMoveFinder : Singleton<BestMoveFinder> {
    /// <summary>
    /// Gets the best word in a grid.
    /// The best word is the one that can score the most points
    /// Shorter words of the same score are favored.
    /// They are two phases to get the word
    /// First, we check if there's uni-color word
    /// Then, we check for boggle word
    /// </summary>
    /// <param name="lang">The used language</param>
    /// <param name="currentGrid">The current grid</param>
    /// <returns>The best word</returns>
    public int[] FindBestWordInGrid(Languages lang, TileInfo[] currentGrid) {
        // Results are kept in fields between calls, so they are reset first or an earlier grid's
        // best word would win.
        bestWordScore = 0;
        bestWordInGrid.Clear();
        if (bestWordIterator.IsNull()) {
            // The iterator is created once and then only switched to the new language.
            bestWordIterator = new DawgIterator(lang);
        } else {
            bestWordIterator.ChangeLanguage(lang);
        }
        // The uni-color search runs first; the boggle search then replaces its result only with a
        // strictly higher score or a shorter word of equal score.
        FindBestUnicolorWord(currentGrid);
        FindBestBoggleWord(currentGrid);
        return bestWordInGrid.ToArray();
    }

    List<TileInfo> path = new List<TileInfo>(GameConstants.GridSize);

    DawgIterator bestWordIterator;
    public int bestWordScore = 0;

    /// <summary>
    /// Gets the neighbors of a tile from its index.
    /// </summary>
    /// <param name="tiles">The tiles.</param>
    /// <param name="fIndex">The fIndex.</param>
    /// <returns>A list of all the neighbors of the tile fIndex</returns>
    public List<TileInfo> GetNeighbors(TileInfo[] tiles, int fIndex) {
        List<TileInfo> tileNeighbors = new List<TileInfo>();
        int x, y;
        Utils.FlatIndexToCoordinates(fIndex, out x, out y);
        // The grid is 4x4; the loop limits stop at index 3 and the check below skips negative
        // coordinates, so corner tiles get 3 neighbors and edge tiles 5.
        for (int i = x - 1; i < x + 2 && i < 4; i++) {
            for (int j = y - 1; j < y + 2  && j < 4; j++) {
                if (i >= 0 && j >= 0) {
                    if (i != x || j != y) {
                        tileNeighbors.Add(tiles[Utils.CoordinatesToFlatIndex(i, j)]);
                    }
                }
            }
        }
        return tileNeighbors;
    }

    public List<int> bestWordInGrid = new List<int>();

    /// <summary>
    /// Gets the neighbors of the specified tile.
    /// </summary>
    /// <param name="grid">The grid.</param>
    /// <param name="tile">The tile.</param>
    /// <returns>A list of all the neighbors of the tile</returns>
    public List<TileInfo> GetNeighbors(TileInfo[] grid, TileInfo tile) {
        return GetNeighbors(grid, tile.FlatIndex);
    }

    /// <summary>
    /// Gets the same color tiles.
    /// </summary>
    /// <param name="grid">The grid.</param>
    /// <param name="color">The color.</param>
    /// <returns>A list of tiles that have the same colors</returns>
    public List<TileInfo> GetSameColorTiles(TileInfo[] grid, int color) {
        List<TileInfo> sameColorTiles = new List<TileInfo>();
        for (int i = 0; i < GameConstants.GridSize; i++) {
            if (grid[i].ColorIndex == color) {
                sameColorTiles.Add(grid[i]);
            }
        }
        return sameColorTiles;
    }


    /// <summary>
    /// Finds all valid words in the grid using boggle algorithm.
    /// </summary>
    /// <param name="grid">The grid.</param>
    /// <param name="tile">The tile.</param>
    /// <param name="dawgIndex">Index of the dawg.</param>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    private bool FindNeighboringWordsRecursive(TileInfo[] grid, TileInfo tile, int dawgIndex, List<TileInfo> path) {
        // If the tile was already visited, do nothing
        if (path.Contains(tile)) {
            return false;
        }

        bestWordIterator.JumpTo(dawgIndex);
        // If the letter of the is not in the word, we return because we wouldn't have a word with this path
        if (!bestWordIterator.Next(tile.Letter)) {
            return false;
        }

        // Add the tile to the path if its letter is found in the dawg
        path.Add(tile);
        // If the word is valid, add it to the list
        if (bestWordIterator.IsEoW) {
            AddWord(path);
        }

        // If the path is still in the tree, find the neighbors
        if (!bestWordIterator.IsDeadEnd) {
            // Get the neighbors of the tile
            List<TileInfo> neighbors = GetNeighbors(grid, tile);
            int nbNeighbors = neighbors.Count;
            int index = bestWordIterator.Index;
            for (int i = 0; i < nbNeighbors; i++) {
                FindNeighboringWordsRecursive(grid, neighbors[i], index, path);
            }
        }
        // Remove the tile from the path
        path.RemoveAt(path.Count - 1);
        return true;
    }

    /// <summary>
    /// Finds the best word that could be found in the specified grid using boggle algorithm.
    /// </summary>
    /// <param name="grid">The grid.</param>
    private void FindBestBoggleWord(TileInfo[] grid) {
        for (int i = 0; i < GameConstants.GridSize; i++) {
            path.Clear();
            FindNeighboringWordsRecursive(grid, grid[i], 0, path);
        }
    }

    /// <summary>
    /// Adds the word only if its score is greater, or if its score is the same and it has fewer letters
    /// </summary>
    /// <param name="word">The word.</param>
    /// <returns></returns>
    private void AddWord(List<TileInfo> word) {
        int nbLetters = word.Count;
        string[] letters = new string[nbLetters];
        for (int i = 0; i < nbLetters; i++) {
            letters[i] = word[i].Letter;
        }
        int score = ScoreManager.WordToScore(letters);
        // Ties in score go to the shorter word, e.g. a 3-letter word beats a 5-letter word with
        // the same score.
        if (score > bestWordScore || (score == bestWordScore && nbLetters < bestWordInGrid.Count)) {
            bestWordInGrid.Clear();
            bestWordScore = score;
            for (int i = 0; i < letters.Length; i++) {
                bestWordInGrid.Add(word[i].FlatIndex);
            }
        }
    }


    /// <summary>
    /// Finds the best uni-color word in the grid.
    /// </summary>
    /// <param name="grid">The grid.</param>
    private void FindBestUnicolorWord(TileInfo[] grid) {
        // Colors are indexed from 1 to 3; tiles of any other color index are never used in this
        // phase.
        int nbColors = GameConstants.TileColorsCount;
        // For each color
        for (int i = 1; i <= nbColors; i++) {
            List<TileInfo> unicolorTiles = GetSameColorTiles(grid, i);
            int nbTiles = unicolorTiles.Count;
            // Colors with fewer than three tiles are skipped.
            if (nbTiles < 3) continue;
            path.Clear();
            FindUnicolorWordsRecursive(unicolorTiles, 0, path);
        }
    }

    /// <summary>
    /// Finds all valid uni-color words in the grid using boggle algorithm.
    /// </summary>
    /// <param name="unicolorTiles">The tiles with all the same colors.</param>
    /// <param name="dawgIndex">Index of the dawg.</param>
    /// <param name="path">The path.</param>
    private void FindUnicolorWordsRecursive(List<TileInfo> unicolorTiles, int dawgIndex, List<TileInfo> path) {
        int nbTiles = unicolorTiles.Count;
        List<string> usedTileLetters = new List<string>();
        // For each tiles in the list
        for (int i = 0; i < nbTiles; i++) {
            TileInfo tile = unicolorTiles[i];
            // This letter was already tried at this position, skip it
            if (usedTileLetters.Contains(tile.Letter)) {
                continue;
            }

            bestWordIterator.JumpTo(dawgIndex);
            // If we return false, we skip because
            // we know that no letters of this type have to be chosen
            if (bestWordIterator.Next(tile.Letter)) {

                // Add the tile to the path if its letter is found in the dawg
                path.Add(tile);
                // If the word is valid, add it to the list
                if (bestWordIterator.IsEoW) {
                    AddWord(path);
                }

                // If the path is still in th tree, find the other tiles
                if (!bestWordIterator.IsDeadEnd) {
                    // A copy is passed down so removing the used tile does not change the list
                    // this loop is still walking.
                    List<TileInfo> newTiles = new List<TileInfo>(unicolorTiles);
                    // Remove the tile just used
                    newTiles.RemoveAt(i);
                    FindUnicolorWordsRecursive(newTiles, bestWordIterator.Index, path);
                }
                path.RemoveAt(path.Count - 1);
            }
            usedTileLetters.Add(tile.Letter);
        }

    }
}
