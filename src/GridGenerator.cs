using System.Collections.Generic;
using UnityEngine;

// GridManager imports EasyBattle.internals, while GameManager and WordukensManager name the
// generator with no import: the generator is global and the namespace is declared for the import.
namespace EasyBattle.internals
{
}

/// <summary>
/// Draws the letters and colours of the 4x4 grid. Letters come from the language's weighted
/// letter draw, then the whole grid is balanced by redrawing only the new tiles: at most
/// MaxRareConsonants rare consonants, and from MinVowels to MaxVowels vowels. Colours are
/// drawn evenly from 1 to GameConstants.TileColorsCount.
/// GridState is the grid as shown: entry i is the tile at place i, whose FlatIndex is where
/// its letter stood before any shuffle.
/// </summary>
public class GridGenerator
{
    private const int MinVowels = 5;
    private const int MaxVowels = 8;
    private const int MaxRareConsonants = 2;

    private LanguageInfo language;

    public GridGenerator()
    {
        GridState = new TileInfo[GameConstants.GridSize];
    }

    /// <summary>
    /// A generator that goes on from a grid, e.g. to draw the next round of a game.
    /// </summary>
    public GridGenerator(Languages lang, TileInfo[] grid)
    {
        GridState = new TileInfo[GameConstants.GridSize];
        SetGridState(grid, lang);
    }

    public TileInfo[] GridState { get; private set; }

    public static int GetColor()
    {
        return Random.Range(1, GameConstants.TileColorsCount + 1);
    }

    /// <summary>
    /// A whole new grid in the language; it becomes the grid state and is returned in index
    /// order.
    /// </summary>
    public TileInfo[] InitGridState(Languages lang)
    {
        language = LanguageInfo.GetLanguageInfo(lang);
        GridState = new TileInfo[GameConstants.GridSize];
        int[] all = new int[GameConstants.GridSize];
        for (int i = 0; i < all.Length; i++)
        {
            all[i] = i;
        }
        TileInfo[] tiles = GenerateTilesInfo(all);
        SetGridState(tiles);
        return tiles;
    }

    /// <summary>
    /// New tiles for the given places (e.g. the tiles the round's words used), balanced
    /// against the rest of the grid. The grid state itself is not changed.
    /// </summary>
    public TileInfo[] GenerateTilesInfo(int[] tilesToGenerate)
    {
        if (tilesToGenerate == null)
        {
            Debug.LogError("No tiles to generate");
            return new TileInfo[0];
        }

        string[] letters = new string[GameConstants.GridSize];
        for (int i = 0; i < letters.Length; i++)
        {
            if (GridState[i] != null)
            {
                letters[i] = GridState[i].Letter;
            }
        }
        for (int i = 0; i < tilesToGenerate.Length; i++)
        {
            letters[tilesToGenerate[i]] = language.GetRandomLetter();
        }
        Balance(letters, tilesToGenerate);

        TileInfo[] tiles = new TileInfo[tilesToGenerate.Length];
        for (int i = 0; i < tilesToGenerate.Length; i++)
        {
            int index = tilesToGenerate[i];
            tiles[i] = new TileInfo(index, GetColor(), letters[index]);
        }
        return tiles;
    }

    /// <summary>
    /// Takes a copy of a grid as the grid state, in the given language.
    /// </summary>
    public void SetGridState(TileInfo[] tilesInfo, Languages lang)
    {
        language = LanguageInfo.GetLanguageInfo(lang);
        GridState = new TileInfo[GameConstants.GridSize];
        SetGridState(tilesInfo);
    }

    /// <summary>
    /// Puts a copy of each tile at its place in the grid state.
    /// </summary>
    public void SetGridState(TileInfo[] tilesInfo)
    {
        for (int i = 0; i < tilesInfo.Length; i++)
        {
            GridState[tilesInfo[i].FlatIndex] = new TileInfo(tilesInfo[i]);
        }
    }

    /// <summary>
    /// Redraws letters at the new places, visited in random order, until the grid keeps the
    /// limits on rare consonants and vowels.
    /// </summary>
    private void Balance(string[] letters, int[] newPlaces)
    {
        List<int> places = new List<int>(newPlaces);
        for (int i = places.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            int tmp = places[i];
            places[i] = places[j];
            places[j] = tmp;
        }

        int vowels = 0;
        int rareConsonants = 0;
        for (int i = 0; i < letters.Length; i++)
        {
            if (letters[i] == null)
            {
                continue;
            }
            if (language.IsVowel(letters[i]))
            {
                vowels++;
            }
            else if (language.IsRareConsonant(letters[i]))
            {
                rareConsonants++;
            }
        }

        for (int i = 0; i < places.Count && rareConsonants > MaxRareConsonants; i++)
        {
            if (language.IsRareConsonant(letters[places[i]]))
            {
                letters[places[i]] = language.GetNonRareConsonant();
                rareConsonants--;
            }
        }
        for (int i = 0; i < places.Count && vowels < MinVowels; i++)
        {
            if (!language.IsVowel(letters[places[i]]))
            {
                if (language.IsRareConsonant(letters[places[i]]))
                {
                    rareConsonants--;
                }
                letters[places[i]] = language.GetVowel();
                vowels++;
            }
        }
        for (int i = 0; i < places.Count && vowels > MaxVowels; i++)
        {
            if (language.IsVowel(letters[places[i]]))
            {
                letters[places[i]] = language.GetNonRareConsonant();
                vowels--;
            }
        }
    }
}
