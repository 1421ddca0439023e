/*
 * Drives the turn list and its detail panel: OnGameOver fills the list with the rounds to show,
 * Start records the selection cursor's vertical bounds on GameRound one frame later, and each
 * GameTurnSelected event redraws two mini grids and their score texts. The right side shows the
 * opponent's move and the left side the player's; a side with no move shows the round's grid
 * snapshot and zero scores.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Class that handles turn list behaviour
/// </summary>
public class MovesListManager : ListView
{
    [SerializeField] private RectTransform selectedTurnCursor;
    [SerializeField] private MiniGrid rightWordGrid;
    [SerializeField] private MiniGrid leftWordGrid;

    [SerializeField] public Text rightWordTotalScoreText;
    [SerializeField] public Text rightWordLettersValueText;
    [SerializeField] public Text rightWordLengthBonusText;

    [SerializeField] public Text leftWordTotalScoreText;
    [SerializeField] public Text leftWordLettersValueText;
    [SerializeField] public Text leftWordLengthBonusText;

    // *** UNITY METHODS *** : Start, OnEnable, OnDisable
    public IEnumerator Start()
    {
        // Measuring waits until the end of the first frame, so the cursor's position and size are
        // read after that frame rather than during Start.
        yield return new WaitForEndOfFrame(); // Wait a frame
        GetBordersV();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // The event is reached through the GameRound type, so removing the handler in OnDisable
        // keeps a disabled list from redrawing.
        GameRound.GameTurnSelected += OnGameTurnChanged;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        GameRound.GameTurnSelected -= OnGameTurnChanged;
    }

    // UPDATE the items displayed
    public void OnGameOver(GameInfo gameInfo)
    {
        Clear(); // Clear the list

        if(gameInfo.Finished)
        {
            ItemsCollection = new List<ObservableInfo>(gameInfo.GameRounds);
        } else
        {
            // An unfinished game shows the first RoundNumber rounds, plus one when either player
            // can no longer play; with RoundNumber 3 and the opponent blocked, SubArray gets 4 as
            // its count.
            var roundNumber = gameInfo.RoundNumber;
            if (!gameInfo.LocalPlayerCanPlay || !gameInfo.OpponentCanPlay)
                roundNumber += 1;

            ItemsCollection = new List<ObservableInfo>(gameInfo.GameRounds.SubArray(0, roundNumber));
        }
    }

    // Calculate Cursor Borders, for the beahviour of the cursor when it's dragging through the list
    private void GetBordersV()
    {
        float[] borders = new float[2];
        // Borders are the cursor's local y minus and plus half its height; a cursor at y 100 with
        // height 40 gives 80 and 120.
        borders[0] = selectedTurnCursor.localPosition.y - (selectedTurnCursor.sizeDelta.y / 2);
        borders[1] = selectedTurnCursor.localPosition.y + (selectedTurnCursor.sizeDelta.y / 2);
        GameRound.vSelectionBorders = borders;
    }

    private void OnGameTurnChanged(GameRoundInfo roundInfo)
    {
        // A null round is logged and skipped, leaving both grids as they were.
        if (roundInfo == null)
        {
            Debug.LogWarning("RoundInfo is null");
            return;
        }

        //Update the right word grid
        var opponentMove = roundInfo.OpponentMove;
        if (opponentMove == null)
        {
            rightWordGrid.SetLetters(roundInfo.GridSnapshot);
            rightWordLengthBonusText.SetText(0);
            rightWordLettersValueText.SetText(0);
            rightWordTotalScoreText.SetText(0);
        }
        else
        {
            // SetLetters paints every tile black, so it must run before SetSelectedWord or it
            // would wipe the word's highlight.
            rightWordGrid.SetLetters(opponentMove.GridSnapshot);
            rightWordLengthBonusText.SetText(opponentMove.LengthBonus);
            rightWordLettersValueText.SetText(opponentMove.LettersValue);
            rightWordTotalScoreText.SetText(opponentMove.TotalScore);
            rightWordGrid.SetSelectedWord(opponentMove.Coordinates);
        }

        //Update the left word grid
        var playerMove = roundInfo.PlayerMove;
        if (playerMove == null)
        {
            leftWordLengthBonusText.SetText(0);
            leftWordLettersValueText.SetText(0);
            leftWordTotalScoreText.SetText(0);
            leftWordGrid.SetLetters(roundInfo.GridSnapshot);
        }
        else
        {
            leftWordLengthBonusText.SetText(playerMove.LengthBonus);
            leftWordLettersValueText.SetText(playerMove.LettersValue);
            leftWordTotalScoreText.SetText(playerMove.TotalScore);
            leftWordGrid.SetLetters(playerMove.GridSnapshot);
            leftWordGrid.SetSelectedWord(playerMove.Coordinates);
        }
    }
}
