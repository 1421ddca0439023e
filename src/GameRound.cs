using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// One round in the moves list: both players' words and scores. The round under the list's
/// cursor (its borders compared with the row's height), or the one clicked, is announced by
/// GameTurnSelected.
/// </summary>
public class GameRound : ListItem, IPointerClickHandler
{
    public static event Action<GameRoundInfo> GameTurnSelected;

    /// <summary>
    /// Lower and upper height of the cursor; null until the moves list has measured it.
    /// </summary>
    public static float[] vSelectionBorders;

    [SerializeField]
    private Text roundNumberText;
    [SerializeField]
    private Text playerWordText;
    [SerializeField]
    private Text playerScoreText;
    [SerializeField]
    private Text opponentWordText;
    [SerializeField]
    private Text opponentScoreText;

    private bool underCursor;

    private GameRoundInfo RoundInfo
    {
        get { return Info as GameRoundInfo; }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        underCursor = false;
    }

    protected override void SetDefaultUI()
    {
        GameRoundInfo round = RoundInfo;
        if (round == null)
        {
            return;
        }
        if (roundNumberText != null)
        {
            roundNumberText.SetText(round.RoundNumber + 1);
        }
        ShowMove(round.PlayerMove, playerWordText, playerScoreText);
        ShowMove(round.OpponentMove, opponentWordText, opponentScoreText);
    }

    private void ShowMove(MoveInfo move, Text wordText, Text scoreText)
    {
        if (wordText != null)
        {
            wordText.SetText(move == null ? "-" : move.Word);
        }
        if (scoreText != null)
        {
            scoreText.SetText(move == null ? 0 : move.TotalScore);
        }
    }

    /// <summary>
    /// Selects the round when it comes under the cursor.
    /// </summary>
    private void Update()
    {
        if (vSelectionBorders == null)
        {
            return;
        }
        float height = transform.position.y;
        bool inside = height >= vSelectionBorders[0] && height <= vSelectionBorders[1];
        if (inside && !underCursor)
        {
            Select();
        }
        underCursor = inside;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        Select();
    }

    public void Select()
    {
        if (RoundInfo == null)
        {
            return;
        }
        if (GameTurnSelected != null)
        {
            GameTurnSelected(RoundInfo);
        }
    }
}
