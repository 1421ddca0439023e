/*
 * Shows one banner at a time from a queue of game notifications, with text and an icon chosen by
 * type, by toggling an animator "Deploy" flag. The Enqueue methods only build a Notification from
 * a GameInfo and add it to the queue. A coroutine started in Start takes notifications from the
 * queue while nothing holds it, skips those for the game currently open, and keeps each banner up
 * for displayTime. Losing the internet connection pauses the queue and shows a fixed no-internet
 * banner until the connection returns.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// Plain data for one banner; GameId is compared with the current game id, and a notification with
/// an empty id is always shown.
/// </summary>
public class Notification
{
    public NotificationTypes Type;
    public string GameId;
    public string Content;
}
public class NotificationManager : Singleton<NotificationManager>
{
    /// <summary>
    /// Static, so every instance shares it, and the same object is reused for each wait.
    /// </summary>
    static WaitForSeconds notificationTimer;
    [SerializeField] private float displayTime = 1.5f;
    [SerializeField] private Text contentHolder = null;
    [SerializeField] private Image iconHolder = null;

    /// <summary>
    /// While true the coroutine neither dequeues nor dismisses, so the no-internet banner stays up.
    /// </summary>
    bool holdNotification = false;

    private Queue<Notification> notificationQueue = new Queue<Notification>();

    private static readonly int anim_Deploy = Animator.StringToHash("Deploy");
    Animator notificationAnimator;
    /// <summary>
    /// Read only by LostConnection, to dismiss a banner that is currently shown.
    /// </summary>
    bool isDeployed = false;

    /// <summary>
    /// Built once in Start, so LostConnection needs Start to have run.
    /// </summary>
    static Notification noInternetNotification;

    private void SetNotificationUI(Notification current)
    {
        contentHolder.text = current.Content;
        // Received and updated invitations share the challenge icon; types not listed, such as
        // game ended or time out, get the general notification icon.
        switch (current.Type)
        {
            case NotificationTypes.NoInternet:
                iconHolder.SetSprite(SpriteDpiManager.GetSpriteByName("Icon-InternetError"));
                break;
            case NotificationTypes.OpponentResigned:
                iconHolder.SetSprite(SpriteDpiManager.GetSpriteByName("Icon-Resign"));
                break;
            case NotificationTypes.InvitationReceived:
            case NotificationTypes.InvitationUpdated:
                iconHolder.SetSprite(SpriteDpiManager.GetSpriteByName("Icon-Challenge"));
                break;
            default:
                iconHolder.SetSprite(SpriteDpiManager.GetSpriteByName("Icon-Notifications"));
                break;
        }
    }







    private void Start()
    {
        notificationAnimator = GetComponent<Animator>();
        // The timer is made first: a notification queued before Start reaches the timer yield in
        // the coroutine's first step.
        notificationTimer = new WaitForSeconds(displayTime);
        StartCoroutine(DequeueNotification());

        noInternetNotification = new Notification { Type = NotificationTypes.NoInternet, Content = "NO INTERNET CONNECTION"};
    }

    private void OnEnable()
    {
        InternetWatchdog.InternetStatusChanged += InternetWatchdog_InternetStatusChanged;
    }

    private void OnDisable()
    {
        InternetWatchdog.InternetStatusChanged -= InternetWatchdog_InternetStatusChanged;
    }

    private void InternetWatchdog_InternetStatusChanged(bool internet)
    {
        if (internet)
            ResumeNotifications();
        else
            LostConnection();
    }
    public void EnqueueOpponentMoveNotification(GameInfo game, MoveInfo move)
    {
        Notification newNotif = new Notification();
        newNotif.Type = NotificationTypes.RoundEnded;
        newNotif.Content = String.Format("{0} played {1}.", game.OpponentName, move.Word);
        newNotif.GameId = game.Id;

        notificationQueue.Enqueue(newNotif);
    }
    public void EnqueueOpponentJoinedNotification(GameInfo game)
    {
        Notification newNotif = new Notification();
        // Random games report a join; challenge games report that the opponent accepted, with the
        // invitation type.
        if (game.GameType == GameTypes.Random)
        {
            newNotif.Type = NotificationTypes.OpponentJoined;
            newNotif.Content = String.Format("{0} joined the game.", game.OpponentName);
        }
        else
        {
            newNotif.Type = NotificationTypes.InvitationUpdated;
            newNotif.Content = String.Format("{0} accepted your challenge.", game.OpponentName);
        }
        newNotif.GameId = game.Id;

        notificationQueue.Enqueue(newNotif);
    }


    public void EnqueueOpponentResignedNotification(GameInfo game)
    {
        Notification newNotif = new Notification();
        // Canceled is checked before declined, and a resignation is reported only when neither
        // flag is set.
        if (game.ChallengeCanceled)
        {
            newNotif.Type = NotificationTypes.InvitationUpdated;
            newNotif.Content = String.Format("{0} canceled the challenge.", game.OpponentName);
        }
        else if (game.ChallengeDeclined)
        {
            newNotif.Type = NotificationTypes.InvitationUpdated;
            newNotif.Content = String.Format("{0} declined your challenge.", game.OpponentName);
        }
        else
        {
            newNotif.Type = NotificationTypes.OpponentResigned;
            newNotif.Content = String.Format("{0} resigned.", game.OpponentName);
        }
        newNotif.GameId = game.Id;

        notificationQueue.Enqueue(newNotif);
    }

    public void EnqueueTimeOutNotification(GameInfo game)
    {        
        Notification newNotif = new Notification();
        newNotif.GameId = game.Id;

        newNotif.Type = NotificationTypes.GameTimeOut;

        // Example: TimedOutP1Won with LocalPlayerNumber 2 gives "You lost a game against ...".
        // Matchmaking timeouts on challenges switch to the invitation type, and any unlisted state
        // logs an error and queues nothing.
        switch (game.State)
        {
            case GameStates.TimedOutP1Won:
                if (game.LocalPlayerNumber == 1)
                    newNotif.Content = String.Format("You won a game against {0}.", game.OpponentName);
                else
                    newNotif.Content = String.Format("You lost a game against {0}.", game.OpponentName);
                break;
            case GameStates.TimedOutP2Won:
                if (game.LocalPlayerNumber == 2)
                    newNotif.Content = String.Format("You won a game against {0}.", game.OpponentName);
                else
                    newNotif.Content = String.Format("You lost a game against {0}.", game.OpponentName);
                break;
            case GameStates.TimedOutDraw:
                newNotif.Content = "Game ended, draw!";
                break;
            case GameStates.MatchmakingTimedOut:
                if (game.GameType == GameTypes.Challenge)
                {
                    newNotif.Type = NotificationTypes.InvitationUpdated;
                    newNotif.Content = "Invitation expired.";
                }
                else
                    newNotif.Content = "Matchmaking timed out. No opponent found.";                
                break;
            default:
                Debug.LogErrorFormat("Wrong game state {0} to queue timeout notification.", game.Stringify(false));
                return;
        }

        notificationQueue.Enqueue(newNotif);

    }

    public void EnqueueGameFinishedNotification(GameInfo game)
    {
        Notification newNotif = new Notification();
        newNotif.GameId = game.Id;

        newNotif.Type = NotificationTypes.GameEnded;

        // Won is checked before Lost, and neither means a draw.
        if (game.Won)
            newNotif.Content = String.Format("You won a game against {0}.", game.OpponentName);
        else if (game.Lost)
            newNotif.Content = String.Format("You lost a game against {0}.", game.OpponentName);
        else
            newNotif.Content = "Game ended, draw!";

        notificationQueue.Enqueue(newNotif);

    }

    public void EnqueueInvitationReceivedNotification(GameInfo game)
    {
        Notification newNotif = new Notification();
        newNotif.Content = String.Format("{0} has challenged you to a game.", game.OpponentName);
        newNotif.GameId = game.Id;
        newNotif.Type = NotificationTypes.InvitationReceived;

        notificationQueue.Enqueue(newNotif);
    }

    /// <summary>
    /// Runs for the component's lifetime and yields a frame on each pass, so at most one
    /// notification is taken per frame. The loop is suspended on the timer while a banner is shown.
    /// A notification for the current game is dequeued and dropped, not requeued.
    /// </summary>
    private IEnumerator DequeueNotification()
    {
        while (true)
        {
            if (notificationQueue.Count > 0 && !holdNotification)
            {
                var current = notificationQueue.Dequeue();

                // not if we're in the same game
                if (string.IsNullOrEmpty(current.GameId) || !current.GameId.Equals(GamesListManager.CurrentGameId))
                {
                    SetNotificationUI(current);
                

                    DeployNotification();
                    yield return notificationTimer;
                    // A connection lost meanwhile shows its banner until the connection resumes.
                    if (!holdNotification)
                        DismissNotification();
                }
            }
            yield return null;
        }
    }

    public void LostConnection()
    {
        // A banner being shown is dismissed first. The hold then stops both dequeuing and the
        // coroutine's own dismissal, so the no-internet banner stays until ResumeNotifications.
        if (isDeployed)
            DismissNotification();

        holdNotification = true;

        SetNotificationUI(noInternetNotification);
        
        DeployNotification();
    }

    public void ResumeNotifications()
    {
        // Acts only while held: it dismisses the no-internet banner and lets the queue continue
        // where it stopped.
        if (this.holdNotification)
        {
            DismissNotification();
            this.holdNotification = false;
        }
    }

    private void DeployNotification()
    {
        notificationAnimator.SetBool(anim_Deploy, true);
        isDeployed = true;
    }
    private void DismissNotification()
    {
        notificationAnimator.SetBool(anim_Deploy, false);
        isDeployed = false;
    }
}
