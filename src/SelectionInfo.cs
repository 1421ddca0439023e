/*
 * Mutable record of the player's current tile selection: its state, its graph position
 * (DawgIndex), its length, its letter value, and the colour, wild-card, dead-end and last-tile
 * markers. Those four int markers start at -1, while DawgIndex, Length and LettersValue start at
 * 0.
 */
using System;
using UnityEngine;

[Serializable]
public class SelectionInfo
{
    private int currentColor = -1;
    private int wildCardPosition = -1;
    private int deadEndIndex = -1;
    private int lastTileIndex = -1;
    /// <summary>
    /// Shared static instance. Every property is settable, so a change made through Default is seen
    /// by every user of Default.
    /// </summary>
    public static SelectionInfo Default = new SelectionInfo();

    public SelectionInfo()
    {
    }

    /// <summary>
    /// Copies every property except Letter, so a copy starts with Letter null.
    /// </summary>
    public SelectionInfo(SelectionInfo selectionInfo)
    {
        IsSingleColor = selectionInfo.IsSingleColor;
        IsBoggleValid = selectionInfo.IsBoggleValid;
        CurrentColor = selectionInfo.CurrentColor;
        DeadEndIndex = selectionInfo.DeadEndIndex;
        LettersValue = selectionInfo.LettersValue;
        WildCardPosition = selectionInfo.WildCardPosition;
        State = selectionInfo.State;
        DawgIndex = selectionInfo.DawgIndex;
        LastTileIndex = selectionInfo.LastTileIndex;
        Length = selectionInfo.Length;
    }

    public string Letter { get; set; }

    public bool IsBoggleValid { get; set; }

    public bool IsSingleColor { get; set; }

    public int CurrentColor
    {
        get
        {
            return currentColor;
        }

        set
        {
            currentColor = value;
        }
    }

    public SelectionState State { get; set; }

    /// <summary>
    /// Only ValidSelection counts as valid; every other state returns false.
    /// </summary>
    public bool IsValid
    {
        get
        {
            return State == SelectionState.ValidSelection;
        }
    }

    public int WildCardPosition
    {
        get
        {
            return wildCardPosition;
        }

        set
        {
            wildCardPosition = value;
        }
    }

    public int DeadEndIndex
    {
        get
        {
            return deadEndIndex;
        }

        set
        {
            deadEndIndex = value;
        }
    }

    public int DawgIndex { get; set; }

    public int Length { get; set; }

    public int LettersValue { get; set; }

    public int LastTileIndex
    {
        get
        {
            return lastTileIndex;
        }

        set
        {
            lastTileIndex = value;
        }
    }
}
