/*
 * Serializable snapshot of one tile: its flat board index, colour index and letter, copied field
 * by field from a TileScript or another TileInfo. ToString gives "12:3A" for index 12, colour 3
 * and letter A.
 */
using System;

[Serializable]
public class TileInfo
{
    public int FlatIndex;
    public int ColorIndex;
    public string Letter;

    public TileInfo(int index, int colorIndex, string letter)
    {
        FlatIndex = index;
        ColorIndex = colorIndex;
        Letter = letter;
    }

    public TileInfo(TileScript tile)
    {
        FlatIndex = tile.fIndex;
        ColorIndex = tile.colorIndex;
        Letter = tile.letter;
    }

    public TileInfo(TileInfo original)
    {
        FlatIndex = original.FlatIndex;
        ColorIndex = original.ColorIndex;
        Letter = original.Letter;
    }

    public override string ToString()
    {
        return string.Format("{0}:{1}{2}", FlatIndex, ColorIndex, Letter);
    }
}
