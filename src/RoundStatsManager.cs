/*
 * Shows the two moves of the selected round in the local player's stats panel: on each
 * GameTurnSelected event the right grid and texts take the opponent's move and the left ones the
 * player's, each with its multiplier after the move. A side without a move shows the round's grid
 * snapshot and zeros in all four of its texts.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handles the behaviour of Local Player Stats UI
/// </summary>
public class RoundStatsManager : MonoBehaviour
{
    [SerializeField] private Text rightWordTotalScoreText;
    [SerializeField] private Text rightMultiplierText;
    [SerializeField] private Text rightWordLettersValueText;
    [SerializeField] private Text rightWordLengthBonusText;

    [SerializeField] private Text leftWordTotalScoreText;
    [SerializeField] private Text leftMultiplierText;
    [SerializeField] private Text leftWordLettersValueText;
    [SerializeField] private Text leftWordLengthBonusText;

    [SerializeField] private MiniGrid rightWordGrid;
    [SerializeField] private MiniGrid leftWordGrid;


    //*** UNITY METHODS *** : OnEnable, OnDisable

    private void OnEnable()
    {
        // The handler is added here and removed in OnDisable, so only an enabled panel reacts to
        // turn changes.
        GameRound.GameTurnSelected += OnGameTurnChanged;
    }

    private void OnDisable()
    {
        GameRound.GameTurnSelected -= OnGameTurnChanged;
    }

    private void OnGameTurnChanged(GameRoundInfo roundInfo)
    {
        //Update the variables displayed to match the new turn info

        //Update the right word grid
        MoveInfo opponentMove = roundInfo.OpponentMove;
        // With no opponent move the grid shows the round's snapshot and no word is highlighted.
        if(opponentMove == null)
        {
            rightWordGrid.SetLetters(roundInfo.GridSnapshot);
            rightWordLengthBonusText.SetText(0);
            rightMultiplierText.SetText(0);
            rightWordLettersValueText.SetText(0);
            rightWordTotalScoreText.SetText(0);
        }
        else
        {
            rightWordGrid.SetLetters(opponentMove.GridSnapshot);
            rightWordLengthBonusText.SetText(opponentMove.LengthBonus);
            rightMultiplierText.SetText(opponentMove.MultiplierAfterMove);
            rightWordLettersValueText.SetText(opponentMove.LettersValue);
            rightWordTotalScoreText.SetText(opponentMove.TotalScore);
            // Highlighting comes after SetLetters, which resets every tile background to black.
            rightWordGrid.SetSelectedWord(opponentMove.Coordinates);
        }

        //Update the left word grid
        MoveInfo playerMove = roundInfo.PlayerMove;
        if(playerMove == null)
        {
            leftWordLengthBonusText.SetText(0);
            leftMultiplierText.SetText(0);
            leftWordLettersValueText.SetText(0);
            leftWordTotalScoreText.SetText(0);
            leftWordGrid.SetLetters(roundInfo.GridSnapshot);
        }
        else
        {
            leftWordLengthBonusText.SetText(playerMove.LengthBonus);
            leftWordLettersValueText.SetText(playerMove.LettersValue);
            leftMultiplierText.SetText(playerMove.MultiplierAfterMove);
            leftWordTotalScoreText.SetText(playerMove.TotalScore);
            leftWordGrid.SetLetters(playerMove.GridSnapshot);
            // Coordinates give tile indexes in word order; the first tile gets firstTileColor and
            // the last lastTileColor, blended in between.
            leftWordGrid.SetSelectedWord(playerMove.Coordinates);
        }
    }
}
