/*
 * Keeps the local player's games in a static dictionary keyed by game id and mirrors them as
 * pooled list items in four containers: games the local player can play, games waiting on the
 * opponent, ended games, and received challenge invitations. The dictionary is loaded from and
 * saved to a per-player file. Each Instantiate method registers the game in the dictionary and
 * spawns an item renamed to the game id, which the duplicate checks and the id-based delete look
 * up. GameManager events set and clear the current game id, and the On... callbacks move, swap or
 * despawn items as games change, hiding containers left empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GamesListManager : Singleton<GamesListManager>
{
    [SerializeField] private GameObject gameEndedPrefab = null;
    [SerializeField] private GameObject onGoingGamePrefab = null;
    [SerializeField] private GameObject gameInvitationPrefab = null;
    [SerializeField] private Transform playerTurnGamesContainer = null;
    [SerializeField] private Transform opponentTurnGamesContainer = null;
    [SerializeField] private Transform endedGamesContainer = null;
    [SerializeField] private Transform gameInvitationsContainer = null;
    [SerializeField] private GameObject noGamesYet = null;

    // games known locally
    // Game.id is its key
    static Dictionary<string, GameInfo> gamesList = null;



    /// <summary>
    /// Taken from the pool singleton in Start, so the Instantiate methods and the item despawns
    /// here need Start to have run first.
    /// </summary>
    PoolManager poolManager;

    private void Start()
    {
        poolManager = Singleton<PoolManager>.Instance;
    }



    private void OnEnable()
    {
        // Subscribed here and removed in OnDisable in matching pairs, so a disabled manager stops
        // tracking the current game.
        GameManager.GameExited += GameManager_GameExited;
        GameManager.GameOver += GameManager_GameOver;
        GameManager.GameStarted += GameManager_GameStarted;
    }

    private void OnDisable()
    {
        GameManager.GameExited -= GameManager_GameExited;
        GameManager.GameOver -= GameManager_GameOver;
        GameManager.GameStarted -= GameManager_GameStarted;
    }

    private void GameManager_GameStarted(GameInfo gameInfo)
    {
        SetCurrentGame(gameInfo);
    }
    private void GameManager_GameExited(GameInfo gameInfo)
    {
        // Exiting or ending a game clears the current id, so CurrentGame then returns null after a
        // warning, and NotificationManager stops filtering out that game's notifications.
        currentGameId = null;
    }
    private void GameManager_GameOver(GameInfo gameInfo)
    {
        currentGameId = null;
    }



    #region generic setup and logic



    public static Dictionary<string, GameInfo> GamesList
    {
        get { return gamesList; }
        // Null assignments are ignored, so once a dictionary is set the list can be cleared but
        // never becomes null again; LoadGames depends on this.
        set { if (value != null) gamesList = value; }
    }





    /// <summary>
    /// Rebuilds items for every known game: it toggles the empty-list message, sorts with Compare
    /// in ascending update order and spawns each game. Every spawn moves its item to the top of its
    /// container, so the most recently updated game ends up first. Example: games updated at times
    /// 5 and 9 are spawned 5 then 9, so 9 shows above 5. Games that already have an item are
    /// skipped by the duplicate checks.
    /// </summary>
    public void InstantiateGamesList()
    {
        if (GamesList == null)
        {
            Debug.LogWarning("GamesListManager.OpenGames is null");
            return;
        }

        // show message if no games
        if (GamesList.Count == 0)
            noGamesYet.SetActiveSafe(true);
        else
            noGamesYet.SetActiveSafe(false);


        // sort games by last update
        List<GameInfo> gamesInfo = GamesList.Values.ToList();
        gamesInfo.Sort(Compare);


        for (int i = 0; i < gamesInfo.Count; i++)
        {
            InstantiateGame(gamesInfo[i]);
        }
    }




    /// <summary>
    /// Instantiate the right prefab according to its state
    /// </summary>
    /// <param name="gameInfo"></param>
    public void InstantiateGame(GameInfo gameInfo)
    {
        switch (gameInfo.State)
        {
            case GameStates.UnmatchedPlaying:
            case GameStates.UnmatchedWaiting:
                if (gameInfo.GameType == GameTypes.Challenge && gameInfo.LocalPlayerNumber == 2)
                    InstantiateInvitation(gameInfo); // challenge received by local player
                else
                    InstantiateOnGoingGame(gameInfo); // any other unmatched game
                break;
            case GameStates.Playing:
            case GameStates.P1Waiting:
            case GameStates.P2Waiting:
                InstantiateOnGoingGame(gameInfo); // active game in progress
                break;
            // Blocked games use the ongoing prefab and are placed by LocalPlayerCanPlay like any
            // other ongoing game.
            case GameStates.Blocked:
                InstantiateOnGoingGame(gameInfo);
                break;
            default:
                InstantiateEndedGame(gameInfo); // game is ended
                break;
        }


    }

    /// <summary>
    /// Ascending by LastUpdatedTimeStamp, then by CreationTime; the same reference or equal stamps
    /// give 0. Example: with equal update stamps and creation times 3 and 7, (3, 7) returns -1, so
    /// the older game is spawned first and sits lower in the container.
    /// </summary>
    private static int Compare(GameInfo lhs, GameInfo rhs)
    {
        if (lhs == rhs) return 0;
        if (lhs.LastUpdatedTimeStamp > rhs.LastUpdatedTimeStamp) return 1;
        if (lhs.LastUpdatedTimeStamp < rhs.LastUpdatedTimeStamp) return -1;
        if (lhs.CreationTime > rhs.CreationTime) return 1;
        if (lhs.CreationTime < rhs.CreationTime) return -1;
        return 0;
    }

    /// <summary>
    /// Spawned items are renamed to their game id, and that id is what is passed to HasChild on the
    /// container.
    /// </summary>
    private bool CheckIfExists(Transform parent, string gameId)
    {
        return parent.HasChild(gameId);
    }



    public void InstantiateOnGoingGame(GameInfo gameInfo)
    {
        // Add it to local cache if not already added
        if (!Contains(gameInfo.Id))
            GamesList.Add(gameInfo.Id, gameInfo);

        GameObject gameGO;

        // if local player can play, game goes in the player list
        if (gameInfo.LocalPlayerCanPlay)
        {
            // if game already created, exit
            if (CheckIfExists(playerTurnGamesContainer, gameInfo.Id))
            {
                Debug.LogWarningFormat("{0} is already created", gameInfo.Id);
                return;
            }

            playerTurnGamesContainer.gameObject.SetActiveSafe(true);
            gameGO = poolManager.SpawnObject(onGoingGamePrefab, playerTurnGamesContainer);
        }
        else // put the game in the opponent list
        {
            // if game already created, exit
            if (CheckIfExists(opponentTurnGamesContainer, gameInfo.Id))
            {
                Debug.LogWarningFormat("{0} is already created", gameInfo.Id);
                return;
            }

            opponentTurnGamesContainer.gameObject.SetActiveSafe(true);
            gameGO = poolManager.SpawnObject(onGoingGamePrefab, opponentTurnGamesContainer);
        }

        // Spawning any item means the list is no longer empty.
        noGamesYet.SetActiveSafe(false);
        // New items go to the top of their container; the name set next is what later duplicate
        // checks and GameObject.Find look up.
        gameGO.transform.SetAsFirstSibling();
        gameGO.name = gameInfo.Id;

        // Handing the GameInfo to the item's GameScript is what fills the item, so the ongoing
        // prefab must carry that component.
        var game = gameGO.GetComponent<GameScript>();
        game.ItemInfo = gameInfo;

    }



    /// <summary>
    /// Same registration, duplicate check and top-of-list placement as ongoing games, but with the
    /// ended prefab, EndedGameScript and a single container.
    /// </summary>
    public void InstantiateEndedGame(GameInfo gameInfo)
    {
        // Add it to local cache if not already added
        if (!Contains(gameInfo.Id))
            GamesList.Add(gameInfo.Id, gameInfo);

        // if game already created, exit
        if (CheckIfExists(endedGamesContainer, gameInfo.Id))
        {
            Debug.LogWarningFormat("{0} is already created", gameInfo.Id);
            return;
        }

        endedGamesContainer.gameObject.SetActiveSafe(true);
        noGamesYet.SetActiveSafe(false);

        var gameGO = poolManager.SpawnObject(gameEndedPrefab, endedGamesContainer);
        gameGO.name = gameInfo.Id;

        gameGO.transform.SetAsFirstSibling();

        var game = gameGO.GetComponent<EndedGameScript>();
        game.ItemInfo = gameInfo;
    }



    /// <summary>
    /// Same pattern for received challenges, using the invitation prefab and InvitationScript.
    /// </summary>
    public void InstantiateInvitation(GameInfo gameInfo)
    {
        // Add it to local cache if not already added
        if (!Contains(gameInfo.Id))
            GamesList.Add(gameInfo.Id, gameInfo);

        if (CheckIfExists(gameInvitationsContainer, gameInfo.Id))
        {
            Debug.LogWarningFormat("Trying to instantiate a duplicate invitation {0}", gameInfo.Id);
            return;
        }

        gameInvitationsContainer.gameObject.SetActiveSafe(true);
        noGamesYet.SetActiveSafe(false);

        var invitationGO = poolManager.SpawnObject(gameInvitationPrefab, gameInvitationsContainer);
        invitationGO.name = gameInfo.Id;

        invitationGO.transform.SetAsFirstSibling();

        var invitation = invitationGO.GetComponent<InvitationScript>();
        invitation.ItemInfo = gameInfo;
    }



    /// <summary>
    /// Order matters: games are saved before the dictionary is cleared, or an empty list would be
    /// written. Clearing the cached path makes the next SaveFilePath read rebuild it from the
    /// then-current LocalPlayFabId.
    /// </summary>
    internal void Unload()
    {
        SaveGames();

        CleanUp();

        if (GamesList != null)
            GamesList.Clear();

        saveFilePath = null;
    }
    #endregion


    #region reference to current game


    /// <summary>
    /// Returns null with a warning for a null id, a missing dictionary or an unknown id; otherwise
    /// returns the stored GameInfo.
    /// </summary>
    public static GameInfo GetGame(string gameId)
    {
        GameInfo gameInfo = null;

        if (gameId.IsNull())
            Debug.LogWarning("gameId is null");
        else if (GamesList.IsNull())
            Debug.LogWarning("GamesList is null");
        else if (!GamesList.ContainsKey(gameId))
            Debug.LogWarningFormat("game id={0} not found", gameId);
        else
            return GamesList[gameId];

        return gameInfo;
    }


    static string currentGameId;
    public static string CurrentGameId
    {
        get { return currentGameId; }
        set { currentGameId = value; }
    }
    /// <summary>
    /// Looked up on every read, so it follows later dictionary changes and is null when no game is
    /// current.
    /// </summary>
    public static GameInfo CurrentGame { get { return GetGame(CurrentGameId); } }


    /// <summary>
    /// An unknown game is added and shown as ongoing whatever its state; InstantiateOnGoingGame
    /// then finds the id already present and skips its own add.
    /// </summary>
    public void SetCurrentGame(GameInfo gameInfo)
    {
        if (!GamesList.ContainsKey(gameInfo.Id))
        {
            GamesList.Add(gameInfo.Id, gameInfo);
            InstantiateOnGoingGame(gameInfo);
        }

        CurrentGameId = gameInfo.Id;
    }


    #endregion


    #region persistence


    private void OnApplicationPause(bool paused)
    {
        // Mobile platforms can end a paused app without calling OnApplicationQuit, so pausing
        // saves too.
        if (paused)
            SaveGames();
    }
    private void OnApplicationQuit()
    {
        SaveGames();
    }

    private void SaveGames()
    {
        // Nothing is written while no player id is known, because SaveFilePath stays empty until
        // then.
        if (!SaveFilePath.IsNullOrEmpty())
            SaveManager.Save(SaveFilePath, gamesList);
    }

    string saveFilePath = null;
    public string SaveFilePath
    {
        get
        {
            // Built lazily as persistentDataPath combined with the player id, so each id gets its
            // own file; while the id is empty the path stays unset and is retried on the next
            // read.
            if (string.IsNullOrEmpty(saveFilePath) && !string.IsNullOrEmpty(ProfileManager.LocalPlayFabId))
                saveFilePath = System.IO.Path.Combine(Application.persistentDataPath, ProfileManager.LocalPlayFabId);
            return saveFilePath;
        }
    }

    public void LoadGames()
    {
        // If Load returns null the setter ignores it, so an earlier dictionary is kept; a new
        // empty one is made only when none existed.
        GamesList = SaveManager.Load< Dictionary<string, GameInfo>>(SaveFilePath);
        if (GamesList == null)
            GamesList = new Dictionary<string, GameInfo>();
    }

    #endregion





    #region GameList methods
    internal static bool Contains(string gameId)
    {
        // A null list or an empty id counts as not contained, with a warning.
        if (GamesList == null || string.IsNullOrEmpty(gameId))
        {
            Debug.LogWarning("GamesListManager.gameId or GamesListManager.OpenGames is null");
            return false;
        }

        return GamesList.ContainsKey(gameId);
    }

    internal void DeleteGame(EndedGameScript gameScript, GameInfo gameInfo)
    {
        // remove from local cache
        GamesList.Remove(gameInfo.Id);

        // Despawn GO
        poolManager.DespawnObject(gameEndedPrefab, gameScript.gameObject);
        // Renamed after the despawn so the pooled object no longer carries the deleted game's id
        // as its name.
        gameScript.name = string.Format("Deleted_{0}", gameScript.name);

        // disable game container if empty
        ActivateIfNotEmpty(endedGamesContainer);
    }

    public void OnGameEnded(GameScript gameScript, GameInfo gameInfo)
    {
        // OnDespawn runs on the item before it returns to the pool. Both turn containers are then
        // refreshed, because the ended game may have sat in either one.
        gameScript.OnDespawn();
        poolManager.DespawnObject(onGoingGamePrefab, gameScript.gameObject);
        InstantiateEndedGame(gameInfo);

        ActivateIfNotEmpty(playerTurnGamesContainer);
        ActivateIfNotEmpty(opponentTurnGamesContainer);
    }

    private void CheckIfEmptyList()
    {
        // Driven by the dictionary count, not by the containers' children.
        noGamesYet.SetActiveSafe(GamesList == null || GamesList.Count == 0);
    }
    /// <summary>
    /// A container stays visible only while it has at least one child, and each call also refreshes
    /// the empty-list message.
    /// </summary>
    private void ActivateIfNotEmpty(Transform trans)
    {
        trans.gameObject.SetActiveSafe(trans.childCount != 0);
        CheckIfEmptyList();
    }

    internal void OnGameUpdated(GameScript game, GameInfo gameInfo)
    {
        // Only ongoing games move: waiting for the opponent puts the item in the opponent
        // container, otherwise in the player's, and SetParent with false keeps its local layout
        // values. Both containers are refreshed because one gained an item and the other may have
        // lost its last.
        if (gameInfo.IsOngoing)
        {
            // move object to other container
            if (gameInfo.WaitingForOpponent)
                game.transform.SetParent(opponentTurnGamesContainer, false);
            else
                game.transform.SetParent(playerTurnGamesContainer, false);
            game.transform.SetAsFirstSibling();

            ActivateIfNotEmpty(opponentTurnGamesContainer);
            ActivateIfNotEmpty(playerTurnGamesContainer);
        }
    }

    /// <summary>
    /// Both invitation callbacks despawn the invitation item, refresh its container and show the
    /// game again as ended or ongoing; the game is already in the dictionary, so no new entry is
    /// added.
    /// </summary>
    internal void OnInvitationEnded(InvitationScript gameScript, GameInfo gameInfo)
    {
        poolManager.DespawnObject(gameInvitationPrefab, gameScript.gameObject);
        ActivateIfNotEmpty(gameInvitationsContainer);
        InstantiateEndedGame(gameInfo);
    }

    internal void OnInvitationAccepted(InvitationScript gameScript, GameInfo gameInfo)
    {
        poolManager.DespawnObject(gameInvitationPrefab, gameScript.gameObject);
        ActivateIfNotEmpty(gameInvitationsContainer);
        InstantiateOnGoingGame(gameInfo);
    }

    /// <summary>
    /// Despawns every item in each container into its prefab's pool and hides the containers,
    /// leaving only the empty-list message; the dictionary is left as is.
    /// </summary>
    private void CleanUp()
    {
        Singleton<PoolManager>.Instance.DespawnChildren(onGoingGamePrefab, playerTurnGamesContainer);
        playerTurnGamesContainer.gameObject.SetActiveSafe(false);

        Singleton<PoolManager>.Instance.DespawnChildren(onGoingGamePrefab, opponentTurnGamesContainer);
        opponentTurnGamesContainer.gameObject.SetActiveSafe(false);

        Singleton<PoolManager>.Instance.DespawnChildren(gameEndedPrefab, endedGamesContainer);
        endedGamesContainer.gameObject.SetActiveSafe(false);

        Singleton<PoolManager>.Instance.DespawnChildren(gameInvitationPrefab, gameInvitationsContainer);
        gameInvitationsContainer.gameObject.SetActiveSafe(false);

        noGamesYet.gameObject.SetActiveSafe(true);
    }

    /// <summary>
    /// Removes the dictionary entry first, then finds the item by name anywhere in the scene and
    /// picks the pool from its parent container. An item under an unknown parent returns false with
    /// the entry already removed. An id with no entry, or a removed entry with no matching object,
    /// ends in the not-found error and false.
    /// </summary>
    internal bool DeleteGame(string gameId)
    {
        if (GamesList.Remove(gameId))
        {
            Debug.LogFormat("Deleting obsolete game {0} GO from cached list", gameId);
            var gameGO = GameObject.Find(gameId);
            if (gameGO != null)
            {
                Transform parent = gameGO.transform.parent;
                if (parent == opponentTurnGamesContainer || parent == playerTurnGamesContainer)
                    Singleton<PoolManager>.Instance.DespawnObject(onGoingGamePrefab, gameGO);
                else if (parent == gameInvitationsContainer)
                    Singleton<PoolManager>.Instance.DespawnObject(gameInvitationPrefab, gameGO);
                else if (parent == endedGamesContainer)
                    Singleton<PoolManager>.Instance.DespawnObject(gameEndedPrefab, gameGO);
                else
                {
                    Debug.LogErrorFormat("game: {0} does not have a known parent! {1}", gameId, parent.name);
                    return false;
                }

                gameGO.name = string.Format("Deleted_{0}", gameGO.name);
                ActivateIfNotEmpty(parent);
                return true;
            }
        }

        Debug.LogErrorFormat("Trying to remove a game not found: {0}", gameId);
        return false;
    }
    #endregion
}
