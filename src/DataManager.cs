/*
 * Keeps the client's list of multiplayer games in step with a server backend. Requests go out as
 * Photon WebRPCs or as PlayFab CloudScript calls depending on useWebRPC, and replies from both
 * reach the same handlers. A polling coroutine waits 60 seconds between rounds (less when
 * RequestDataEmission zeroes the timer), sends each game's turn, state and cached local events,
 * and marks a response as pending. Replies are split into deleted, new, acknowledged, updated and
 * missing-event sections, applied to GamesListManager's games and, for the game on screen, to
 * GameManager. Resign, fixRound, findMatch and deleteGames requests share the same two transports.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TalteTix.PlayFab;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;
using UnityEngine;

// ReSharper disable once CheckNamespace

public class
	DataManager : Singleton<DataManager>
{
	#region Events
	/// <summary>
	/// Signature for OnDataPolled; it takes no arguments, so listeners learn only that a request
	/// finished, not what changed.
	/// </summary>
	public delegate void DataPolled ();

	/// <summary>
	/// Raised from the IsPendingResponse setter when the flag goes from true to false, by a reply
	/// or an error handler; the 60-second expiry in the getter writes the field directly and does
	/// not raise it.
	/// </summary>
	public static event DataPolled OnDataPolled;

	/// <summary>
	/// Set true once a poll or login request is sent, cleared when its reply or error arrives.
	/// </summary>
	bool pendingResponse;

	/// <summary>
	/// Time.time at which pendingResponse last turned true; the getter uses it to expire a request
	/// that never got an answer.
	/// </summary>
	float lastPollTime;

	public bool IsPendingResponse
	{
		get
		{
			// A request older than 60 seconds counts as lost, so RequestDataEmission is not
			// blocked for good. Example: sent at Time.time 100 and read at 161, the flag reads
			// false.
			if (pendingResponse && Time.time - lastPollTime > 60f) {
				pendingResponse = false;
			}
			return pendingResponse;
		}
		set
		{
			// Ignoring writes of the current value keeps repeated true writes from moving
			// lastPollTime and keeps OnDataPolled from firing twice.
			if (value == pendingResponse) {
				return;
			}
			if (value) {
				lastPollTime = Time.time;
			}
			else if (OnDataPolled != null) {
				OnDataPolled ();
			}
			// Assigned after the event, so listeners called above still read IsPendingResponse as
			// true.
			pendingResponse = value;
		}
	}
	# endregion
	# region Private Fields
	/// <summary>
	/// Seconds left before the next poll; SendData counts it down each frame and
	/// RequestDataEmission sets it to zero to force an early poll.
	/// </summary>
	float timer;

	/// <summary>
	/// Picks the transport for every server call: true sends Photon WebRPCs answered through
	/// PhotonManager's response event, false calls PlayFab CloudScript with callbacks.
	/// </summary>
	[SerializeField]
	bool useWebRPC;

	/// <summary>
	/// Cached in Start; reply handlers that queue notifications rely on Start having run first.
	/// </summary>
	NotificationManager notificationManager;

	/// <summary>
	/// Handle of the running SendData coroutine; null means polling is stopped, which StartPolling
	/// and StopPolling use to ignore repeated calls.
	/// </summary>
	Coroutine pollCoroutine;

	/// <summary>
	/// Shows the loader before the login request; FirstPoll stops with an error if it is
	/// unassigned.
	/// </summary>
	[SerializeField]
	ListUpdateScript listUpdateScript;
	# endregion

	/// <summary>
	/// True only when logged in to PlayFab, online and, in WebRPC mode, connected to Photon; polls
	/// and the login request wait on this.
	/// </summary>
	public bool Ready
	{
		// ReSharper disable once PossibleNullReferenceException
		get { return PlayFabLogic.IsLoggedIn && InternetWatchdog.IsConnectedToInternet && (!useWebRPC || PhotonManager.Instance.IsConnectedAndReady); }
	}
	void Start ()
	{
		notificationManager = NotificationManager.Instance;
	}

	/// <summary>
	/// Subscribing here and unsubscribing in OnDisable means WebRPC replies that arrive while the
	/// component is disabled are dropped.
	/// </summary>
	void OnEnable ()
	{
		PhotonManager.OnWebRpcResponse += PhotonManager_OnWebRpcResponse;
	}

	void OnDisable ()
	{
		PhotonManager.OnWebRpcResponse -= PhotonManager_OnWebRpcResponse;
	}

	// ReSharper disable once InconsistentNaming
	void PhotonManager_OnWebRpcResponse (object sender, WebRpcResponse e)
	{
		// Handles every WebRPC reply: a nonzero return code goes to OnWebErrors, otherwise the
		// reply name picks the same action OnCloudScriptExecuted takes, with Parameters in place
		// of the CloudScript Data object. Exceptions are logged with the serialized reply instead
		// of escaping into PhotonManager's event.
		try {
			if (e.IsNull ()) {
				Debug.LogError ("WebRpcResponse is null");
				return;
			}
			if (e.WebRpcReturnCode != 0) {
				OnWebErrors (e);
				return;
			}
			switch (e.Name) {
			// ReSharper disable once InconsistentNaming
				case "pollData":
					// Poll replies instantiate list items for new games; the login reply only
					// stores them and then builds the whole list at once.
					OnPolledData (e.Parameters, true);
					break;
				case "onLogin":
					OnPolledData (e.Parameters, false);
					// ReSharper disable once PossibleNullReferenceException
					GamesListManager.Instance.InstantiateGamesList ();
					break;
				case "resign":
					GameManager.Instance.OnLocalPlayerResigned (e.Parameters["GameId"] as string);
					break;
				case "fixRound":
					// The cast unboxes directly, so "r" must arrive as a boxed int.
					int roundNumber = (int)e.Parameters["r"];
					string gameId = e.Parameters["GameId"] as string;
					GameManager.Instance.OnEventAck (gameId, CustomEventCodes.NewRound, roundNumber);
					break;
				case "findMatch":
					// A non-empty reply names a waiting game to join; an empty one means none was
					// found, so the client creates a random room itself and shows the matchmaking
					// loader, or hides it if creation fails.
					if (!e.Parameters.IsNullOrEmpty ()) {
						string matchGameId = e.Parameters["GameId"] as string;
						PhotonManager.Instance.JoinGame (matchGameId, GameManager.Instance.CurrentGameLanguage, GameTypes.Random);
					}
					else if (!PhotonManager.Instance.CreateRandomRoom (GameManager.Instance.CurrentGameLanguage)) {
						Debug.LogErrorFormat ("Error Creating Random Room for Language {0}", GameManager.Instance.CurrentGameLanguage.Stringify ());
						UIManager.Instance.DismissOverlayLoader ();
					}
					else
						// ReSharper disable once InconsistentNaming
						UIManager.Instance.DisplayOverlayLoader ("MATCHMAKING...");
					break;
			}
		}
		catch (Exception ex) {
			Debug.LogErrorFormat ("Exception={0},WebRpcResponse={1}", ex.Message, e.Stringify ());
			Debug.LogException (ex, this);
		}
	}

	void OnWebErrors (WebRpcResponse response)
	{
		Debug.LogErrorFormat ("WebRPC {0} error:{1} msg:{2} data:{3}", response.Name, ((WebErrors)response.WebRpcReturnCode).Stringify (), response.DebugMessage.Stringify (), response.Parameters.Stringify ());
		// Only login and poll errors clear the pending flag; a login error still builds the games
		// list from local data. Resign errors show the server message, while deleteGames and
		// fixRound errors are only logged above.
		switch (response.Name) {
			case "onLogin":
				IsPendingResponse = false; // ReSharper disable once InconsistentNaming
				GamesListManager.Instance.InstantiateGamesList ();
				break;
			case "resign":
				UIManager.Instance.DisplayErrorMessage (response.DebugMessage, true);
				break;
			case "deleteGames":
				break;
			case "fixRound":
				break;
			case "pollData":
				IsPendingResponse = false;
				break;
		}
	}

	/// <summary>
	/// Calls the live CloudScript revision with a PlayStream event. Without a callback the result
	/// goes to OnCloudScriptExecuted, which dispatches on the function name; failures always go to
	/// OnCloudScriptError.
	/// </summary>
	public void ExecuteCloudScript (string methodName, object data, Action<PlayFab.ClientModels.ExecuteCloudScriptResult> callback = null)
	{
		ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest {
			FunctionName = methodName, FunctionParameter = data,
			RevisionSelection = CloudScriptRevisionOption.Live,
			GeneratePlayStreamEvent = true
		};
		if (callback.IsNull ())
			callback = OnCloudScriptExecuted;
		PlayFabClientAPI.ExecuteCloudScript (request, callback, OnCloudScriptError);
	}

	void OnCloudScriptExecuted (ExecuteCloudScriptResult result)
	{
		// Server-side log statements are echoed to the Unity console before the result is handled.
		if (!result.Logs.IsNullOrEmpty ()) {
			for (int i = 0; i < result.Logs.Count; i++) {
				LogStatement log = result.Logs[i];
				Debug.LogFormat ("{0}:{1}:{2}", log.Level, log.Message, log.Stringify ());
			}
		}
		// A script error ends handling here; onLogin still builds the list, but a failed pollData
		// leaves the pending flag set until its 60-second expiry.
		if (!result.Error.IsNull ()) {
			if (result.FunctionName.Equals ("onLogin"))
			// ReSharper disable once PossibleNullReferenceException
				GamesListManager.Instance.InstantiateGamesList ();
			return;
		}
		// The script's return value must be a JSON object; its "Data" entry is the payload a
		// WebRPC reply delivers as Parameters, and a missing entry leaves dataDictionary null.
		object responseObject;
		(result.FunctionResult as JsonObject).TryGetValue ("Data", out responseObject);
		// ReSharper disable once PossibleNullReferenceException
		IDictionary<string, object> dataDictionary = responseObject as IDictionary<string, object>;
		switch (result.FunctionName) {
			case "pollData":
				// instantiate keeps its default of true, so new games from a poll get list items.
				OnPolledData (dataDictionary);
				break;
			case "onLogin":
				OnPolledData (dataDictionary, false); // ReSharper disable once PossibleNullReferenceException
				GamesListManager.Instance.InstantiateGamesList ();
				break;
			case "resign":
				string resignedGameId = dataDictionary["GameId"] as string;
				GameManager.Instance.OnLocalPlayerResigned (resignedGameId);
				break;
			case "fixRound":
				string gameId = dataDictionary["GameId"] as string;
				int roundNumber = (int)dataDictionary["r"];
				GameManager.Instance.OnEventAck (gameId, CustomEventCodes.NewRound, roundNumber);
				break;
			case "findMatch":
				if (!dataDictionary.IsNullOrEmpty ()) {
					string matchGameId = dataDictionary["GameId"] as string;
					PhotonManager.Instance.JoinGame (matchGameId, GameManager.Instance.CurrentGameLanguage, GameTypes.Random);
				}
				else if (!PhotonManager.Instance.CreateRandomRoom (GameManager.Instance.CurrentGameLanguage)) {
					Debug.LogErrorFormat ("Error Creating Random Room for Language {0}", GameManager.Instance.CurrentGameLanguage.Stringify ());
					UIManager.Instance.DismissOverlayLoader ();
				}
				else
					// ReSharper disable once InconsistentNaming
					UIManager.Instance.DisplayOverlayLoader ("MATCHMAKING...");
				break;
		}
	}

	/// <summary>
	/// Only logs; no pending flag is cleared here, so a poll that failed this way still blocks
	/// RequestDataEmission until the 60-second expiry.
	/// </summary>
	void OnCloudScriptError (PlayFabError error)
	{
		Debug.LogErrorFormat ("CloudScript error {0} message {1} details {2}", error.Error.Stringify (), error.ErrorMessage, error.ErrorDetails.Stringify ());
	}

	internal void FirstPoll ()
	{
		// When not Ready the games list is built from local data at once and no login request is
		// sent.
		if (Ready) {
			if (listUpdateScript.IsNull ()) {
				Debug.LogError ("listUpdateScript is null");
				return;
			}
			listUpdateScript.AutoDeployLoader ();
			SendClientGamesData ("onLogin");
		}
		else
			// ReSharper disable once PossibleNullReferenceException
			GamesListManager.Instance.InstantiateGamesList ();
	}


	internal void StartPolling ()
	{
		// Only one polling loop may run; a second start is ignored with a warning.
		if (pollCoroutine != null) {
			Debug.LogWarning ("Polling has already started!");
			return;
		}
		pollCoroutine = StartCoroutine (SendData ());
	}

	internal void StopPolling ()
	{
		if (pollCoroutine == null) {
			Debug.LogWarning ("Polling is already stopped?!");
			return;
		}
		// Nulling the handle lets StartPolling start a fresh loop later.
		StopCoroutine (pollCoroutine);
		pollCoroutine = null;
	}

	IEnumerator SendData ()
	{
		// WebRPC mode waits for Photon, but stops waiting if the internet drops; FirstPoll then
		// finds Ready false and falls back to the local list.
		if (useWebRPC && PlayFabLogic.IsLoggedIn) {
			while (InternetWatchdog.IsConnectedToInternet && !PhotonManager.Instance.IsConnectedAndReady) {
				yield return null;
			}
		}
		FirstPoll ();
		while (true) {
			// Counting down by Time.deltaTime follows scaled game time, so the interval stretches
			// while time is slowed and halts at timeScale 0.
			timer = 60f;
			while (timer > 0f) {
				timer -= Time.deltaTime;
				yield return null;
			}
			// A due poll waits here until Ready; it is then sent whether or not an earlier reply
			// is still pending.
			while (!Ready)
				yield return null;
			SendClientGamesData ();
		}
	}

	public void RequestDataEmission ()
	{
		// While a request is pending the call does nothing; otherwise the countdown ends on
		// SendData's next frame.
		if (!IsPendingResponse)
			timer = 0f;
	}

	/// <summary>
	/// Builds the body { "g": { gameId: { "t", "s", optional "e" } } } from the local games and
	/// sends it under the given handler name, "pollData" unless FirstPoll passes "onLogin".
	/// </summary>
	void SendClientGamesData (string handler = "pollData")
	{
		Dictionary<string, object> dictionary = new Dictionary<string, object> ();
		foreach (GameInfo gameInfo in GamesListManager.GamesList.Values) {
			// Single-player games are never reported.
			if (gameInfo.IsSinglePlayerGame)
				continue;
			Dictionary<string, object> gameEventsDictionary;
			if (gameInfo.HasCachedEvents) {
				// Cached events of the open game are left out of polling; only its turn and state
				// are sent.
				if (gameInfo.Id == GamesListManager.CurrentGameId) {
					Debug.LogWarningFormat ("Ignore sending cached event of currentGame {0} through Polling", gameInfo.Id);
					gameEventsDictionary = new Dictionary<string, object> (2);
				}
				else {
					object[] cachedEventsObject = GetCachedEventsFromGame (gameInfo);
					// A null or empty result, as when a cached InitGame is met, adds no "e" entry
					// for that game.
					if (!cachedEventsObject.IsNullOrEmpty ()) {
						gameEventsDictionary = new Dictionary<string, object> (3) { { "e", cachedEventsObject } };
					}
					else {
						gameEventsDictionary = new Dictionary<string, object> (2);
					}
				}
			}
			else
				// if there are no cached events, check for game over
			if (gameInfo.IsOver)
					continue;
				else {
					// Reached only for games with no cached events that are not over; finished
					// games with nothing cached are not reported at all.
					gameEventsDictionary = new Dictionary<string, object> (2);
				}
			// Turn and state are cast to byte, so only values from 0 to 255 reach the server
			// unchanged.
			gameEventsDictionary.Add ("t", (byte)gameInfo.TurnNumber);
			gameEventsDictionary.Add ("s", (byte)gameInfo.State);
			dictionary.Add (gameInfo.Id, gameEventsDictionary);
		}
		Dictionary<string, object> paramDictionary = new Dictionary<string, object> (1);
		paramDictionary.Add ("g", dictionary);
		// WebRpc's return value becomes the pending flag, so a send that is not started leaves
		// polling unblocked; the CloudScript path always marks the request pending.
		if (useWebRPC)
			IsPendingResponse = PhotonManager.Instance.WebRpc (handler, paramDictionary);
		else {
			ExecuteCloudScript (handler, paramDictionary);
			IsPendingResponse = true;
		}
	}

	/// <summary>
	/// Turns each cached local event into a record with the local player's id and name, game id,
	/// actor number, event code and a Data payload chosen by code. Meeting an InitGame event
	/// returns null and discards every record built so far.
	/// </summary>
	private object[] GetCachedEventsFromGame (GameInfo gameInfo)
	{
		int cachedEventsCount = gameInfo.CachedEventsCount;
		List<object> argsList = new List<object> (cachedEventsCount);
		for (int i = 0; i < cachedEventsCount; i++) {
			PendingEventInfo pendingEventInfo = gameInfo.GetCachedEventAt (i);
			Dictionary<string, object> eventDictionary = new Dictionary<string, object> (6);
			eventDictionary.Add ("UserId", ProfileManager.LocalPlayFabId);
			eventDictionary.Add ("Nickname", ProfileManager.LocalSoldaRoProfile.PlayerName);
			eventDictionary.Add ("GameId", gameInfo.Id);
			eventDictionary.Add ("ActorNr", gameInfo.LocalPlayerNumber);
			eventDictionary.Add ("EvCode", (byte)pendingEventInfo.EventCode);
			IDictionary<string, object> paramDictionary = null;
			// EventFilter selects the worduken, move or round the event refers to, depending on
			// the code.
			switch (pendingEventInfo.EventCode) {
				case CustomEventCodes.InitGame:
					Debug.LogWarningFormat ("Ignore sending cached InitGame event from game {0} through Polling", gameInfo.Id);
					return null;
				// ReSharper disable once UnreachableSwitchCaseDueToIntegerAnalysis
				case CustomEventCodes.JoinGame:
					paramDictionary = new Dictionary<string, object> (1);
					paramDictionary.Add ("w", gameInfo.LocalPlayerWordukens.ToIntArray ());
					break;
				case CustomEventCodes.WordukenUsed:
					paramDictionary = gameInfo.LocalPlayerWordukens[pendingEventInfo.EventFilter].ToDictionary ();
					break;
				case CustomEventCodes.EndOfTurn:
				case CustomEventCodes.EndOfGame:
					paramDictionary = gameInfo.GetMove (pendingEventInfo.EventFilter).ToDictionary ();
					break;
				case CustomEventCodes.EndOfRound:
					paramDictionary = new Dictionary<string, object> (2);
					paramDictionary.Add ("r", gameInfo.GetRound (pendingEventInfo.EventFilter).ToDictionary ());
					// EndOfRound sends the round under "r" and the player move from the round
					// before under "m". Example: filter 3 sends round 3 and round 2's player move.
					paramDictionary.Add ("m", gameInfo.GetRound (pendingEventInfo.EventFilter - 1).PlayerMove.ToDictionary ());
					break;
				case CustomEventCodes.NewRound:
					// NewRound is rebuilt from the game's current round number and last update
					// time rather than from EventFilter.
					GameRoundInfo newRoundInfo = GameManager.Instance.GetNextRoundToSend (gameInfo, gameInfo.RoundNumber, gameInfo.LastUpdatedTimeStamp);
					paramDictionary = newRoundInfo.ToDictionary ();
					break;
			}
			// Codes not handled above, such as Resign, get a null Data entry.
			eventDictionary.Add ("Data", paramDictionary);
			argsList.Add (eventDictionary);
		}
		return argsList.ToArray ();
	}

	/// <summary>
	/// Applies a poll or login reply in a fixed order: deletions, new games, acks, updates, then
	/// missing-event reports. The pending flag is cleared first, so OnDataPolled listeners run
	/// before any of the reply is applied. An exception escaping one section skips the ones after
	/// it.
	/// </summary>
	void OnPolledData (IDictionary<string, object> rootData, bool instantiate = true)
	{
		try {
			IsPendingResponse = false;
			if (rootData != null) {
				object dataObject;
				rootData.TryGetValue ("o", out dataObject);
				// Every section is optional; a missing key or wrong type gives null, which each
				// Process method treats as nothing to do.
				ProcessOldGames (dataObject as object[]);
				rootData.TryGetValue ("n", out dataObject);
				ProcessNewGames (dataObject as IDictionary<string, object>, instantiate);
				rootData.TryGetValue ("a", out dataObject);
				ProcessEventsAcks (dataObject as IDictionary<string, object>);
				rootData.TryGetValue ("u", out dataObject);
				ProcessUpdatedGames (dataObject as IDictionary<string, object>);
				rootData.TryGetValue ("m", out dataObject);
				ProcessMissingEvents (dataObject as IDictionary<string, object>);
			}
		}
		catch (Exception ex) {
			Debug.LogException (ex);
		}
	}

	/// <summary>
	/// Adds games the server reports as new. Errors are logged per game so one bad entry does not
	/// stop the rest.
	/// </summary>
	private void ProcessNewGames (IDictionary<string, object> newGames, bool instantiate = true)
	{
		if (newGames.IsNullOrEmpty ())
			return;
		foreach (string gameId in newGames.Keys) {
			try {
				IDictionary<string, object> gameInfoDictionary = newGames[gameId] as IDictionary<string, object>;
				GameInfo gameInfo = new GameInfo (gameInfoDictionary, gameId);

				// A game already on the client is replaced by the server copy; a finished one is
				// deleted and recreated as an ongoing list item, and the open game is started or
				// restarted with the new data.
				if (GamesListManager.Contains (gameId))
				{
					Debug.LogWarningFormat ("Overriding GameInfo as game unexpectedly found on client. GameId={0}", gameId);
					if (gameInfo.IsOver) {
						GamesListManager.Instance.DeleteGame (gameId);
						// ReSharper disable once PossibleNullReferenceException
						GamesListManager.Instance.InstantiateOnGoingGame (gameInfo);
						if (gameId.Equals (GamesListManager.CurrentGameId)) {
							Debug.LogWarningFormat ("Restarting current game as GameInfo overwritten by server. GameId={0}", gameId);
							GameManager.Instance.StartGame (gameInfo);
						}
					}
					else {
						GamesListManager.GamesList[gameId] = gameInfo;
						if (gameId.Equals (GamesListManager.CurrentGameId)) {
							Debug.LogWarningFormat ("Restarting current game as GameInfo overwritten by server. GameId={0}", gameId);
							GameManager.Instance.RestartGame (gameInfo);
						}
					}
				}
				else {
					GamesListManager.GamesList.Add (gameId, gameInfo);
					// On login instantiate is false, so neither list items nor invitation
					// notifications are created here.
					if (instantiate) {
						if (gameInfo.GameType == GameTypes.Challenge) {
							// Only challenge games still unmatched raise an invitation
							// notification.
							if (gameInfo.State == GameStates.UnmatchedPlaying || gameInfo.State == GameStates.UnmatchedWaiting) {
								NotificationManager.Instance.EnqueueInvitationReceivedNotification (gameInfo);
							}
						}
						// ReSharper disable once PossibleNullReferenceException
						GamesListManager.Instance.InstantiateGame (gameInfo);
					}
				}
			}
			catch (Exception ex) {
				Debug.LogException (ex);
			}
		}
	}

	/// <summary>
	/// Deletes games whose ids the server lists, skipping empty or unknown ids; the open game is
	/// only logged, never deleted here.
	/// </summary>
	private void ProcessOldGames (object[] oldGames)
	{
		if (oldGames == null)
			return;
		for (int i = 0; i < oldGames.Length; i++) {
			string gameId = oldGames[i] as string;
			if (gameId.IsNullOrEmpty () || !GamesListManager.Contains (gameId))
				continue;
			if (gameId.Equals (GamesListManager.CurrentGameId)) {
				GameInfo gameInfo = GamesListManager.GetGame (gameId);
				// ReSharper disable once UseStringInterpolation
				Debug.LogWarningFormat ("Server thinks currentGameId={0} needs to be deleted. is it so? \n GameInfo={1}", gameId, gameInfo.Stringify ());
			}
			else
				// ReSharper disable once PossibleNullReferenceException
				GamesListManager.Instance.DeleteGame (gameId);
		}
	}

	/// <summary>
	/// Applies server events and state changes to known games. Games that timed out or got a Resign
	/// event are collected and sent to deleteGames in one request after the loop.
	/// </summary>
	private void ProcessUpdatedGames (IDictionary<string, object> updatedGames)
	{
		if (updatedGames == null || updatedGames.Count == 0)
			return;
		List<string> gamesToDelete = new List<string> ();
		int cachedEventsCount = 0;
		foreach (string gameId in updatedGames.Keys) {
			try {
				IDictionary<string, object> updatedGame = updatedGames[gameId] as IDictionary<string, object>;
				GameInfo gameInfo = GamesListManager.GetGame (gameId);
				if (gameInfo.IsNull ()) {
					Debug.LogErrorFormat ("Game {0} not found.", gameId);
					continue;
				}
				// Stays true unless some event in the batch carries the local player's actor
				// number, such as a move made on another device; it is passed on as the
				// notification flag, so such a batch updates stored data without notifications or
				// live-game callbacks.
				bool noLocalPlayerEvent = true;
				if (updatedGame.ContainsKey ("e")) {
					IList updatedGameEvents = updatedGame["e"] as IList;
					// ReSharper disable once PossibleNullReferenceException
					cachedEventsCount = updatedGameEvents.Count;
					for (int i = 0; i < cachedEventsCount; i++) {
						IList gameEvent = updatedGameEvents[i] as IList;
						int actorNr = Convert.ToInt32 (gameEvent[0]);
						if (actorNr == gameInfo.LocalPlayerNumber) {
							noLocalPlayerEvent = false;
							break;
						}
					}
					// Second pass dispatches every event in server order, including the local
					// player's own.
					for (int i = 0; i < cachedEventsCount; i++) {
						IList gameEvent = updatedGameEvents[i] as IList;
						int actorNr = Convert.ToInt32 (gameEvent[0]);
						CustomEventCodes evCode = (CustomEventCodes)Convert.ToInt32 (gameEvent[1]);
						IDictionary<string, object> parameters = gameEvent[2] as IDictionary<string, object>;

						DispatchEventProcessing (gameInfo, actorNr, evCode, parameters, noLocalPlayerEvent);

						if (evCode == CustomEventCodes.Resign) {
							gamesToDelete.Add (gameId);
						}
					}
				}
				if (updatedGame.ContainsKey ("s")) {
					GameStates newState = (GameStates)Convert.ToInt32 (updatedGame["s"]);

					// Timeout states end handling of this game with continue, skipping the state
					// check and the restart below.
					switch (newState) {
						case GameStates.MatchmakingTimedOut:
							gameInfo.State = newState;
							gamesToDelete.Add (gameId);
							// ReSharper disable once PossibleNullReferenceException
							if (gameId.Equals (GamesListManager.CurrentGameId)) {
								GameManager.Instance.OnQuitGameRequested ();
							}
							else {
								notificationManager.EnqueueTimeOutNotification (gameInfo);
							}
							continue;
						case GameStates.TimedOutDraw:
						case GameStates.TimedOutP1Won:
						case GameStates.TimedOutP2Won:
							gameInfo.State = newState;
							gamesToDelete.Add (gameId);
							if (gameId.Equals (GamesListManager.CurrentGameId)) {
								GameManager.Instance.StopGame ();
							}
							else {
								notificationManager.EnqueueTimeOutNotification (gameInfo);
							}
							continue;
					}
					// For other states the server value wins, and a mismatch with the state
					// rebuilt from events is logged.
					if (newState != gameInfo.State) {
						Debug.LogErrorFormat ("Reconstructed state {0} != received state {1}, gameInfo={2}", gameInfo.State, newState, gameInfo);
						gameInfo.State = newState;
					}
				}
				// The open game restarts from its stored GameInfo because the local-player events
				// above went to stored data, not to the live game.
				if (!noLocalPlayerEvent && gameId.Equals (GamesListManager.CurrentGameId)) {
					// restart game to use new request data from server
					Debug.LogWarningFormat ("RestartingGame {0} as it received {1} events from server, probably made on another device!", gameId, cachedEventsCount);
					GameManager.Instance.RestartGame (GamesListManager.GetGame (gameId));
				}
			}
			catch (Exception ex) {
				Debug.LogException (ex);
			}
		}
		SendGamesToDelete (gamesToDelete.ToArray ());
	}

	/// <summary>
	/// Only logs games the server reports as missing events, comparing server turn and state with
	/// local ones; nothing is resent here, and the GameObject named by the game id is the log
	/// context.
	/// </summary>
	void ProcessMissingEvents (IDictionary<string, object> gamesMissingEvents)
	{
		if (gamesMissingEvents.IsNull () || gamesMissingEvents.Count == 0)
			return;
		foreach (string gameId in gamesMissingEvents.Keys) {
			IDictionary<string, object> missingTurnsParameters = gamesMissingEvents[gameId] as IDictionary<string, object>;
			int serverTurnNumber = Convert.ToInt32 (missingTurnsParameters["t"]);
			GameStates serverGameState = (GameStates)Convert.ToInt32 (missingTurnsParameters["s"]);
			GameInfo gameInfo = GamesListManager.GetGame (gameId);
			Debug.LogWarningFormat (GameObject.Find (gameId), "Game {0} is missing events on server, (Ts={1},Ss={2}) < (Tc={3},Sc={4}), CachedEventsCount={5}", gameId, serverTurnNumber, serverGameState.Stringify (), gameInfo.TurnNumber, gameInfo.State.Stringify (), gameInfo.CachedEventsCount);
		}
	}

	/// <summary>
	/// Each ack is [confirmed, eventCode] or [confirmed, eventCode, round]; shorter entries are
	/// skipped and round defaults to 0. Confirmed events go to GameManager.OnEventAck, others to
	/// RevertEvent.
	/// </summary>
	void ProcessEventsAcks (IDictionary<string, object> ackedGames)
	{
		if (ackedGames.IsNull ())
			return;
		List<string> gamesToDelete = new List<string> ();
		foreach (string gameId in ackedGames.Keys) {
			IList acks = ackedGames[gameId] as IList;
			for (int i = 0; i < acks.Count; i++) {
				IList ackParams = acks[i] as IList;
				if (ackParams.Count <= 1)
					continue;
				int round = 0;
				bool confirmed = (bool)ackParams[0];
				CustomEventCodes evCode = (CustomEventCodes)Convert.ToInt32 (ackParams[1]);
				if (ackParams.Count == 3) {
					round = Convert.ToInt32 (ackParams[2]);
				}
				if (confirmed) {
					GameManager.Instance.OnEventAck (gameId, evCode, round);
					if (evCode == CustomEventCodes.EndOfGame || evCode == CustomEventCodes.Resign) {
						if (!gamesToDelete.Contains (gameId)) {
							gamesToDelete.Add (gameId);
						}
					}
				}
				else
					GameManager.Instance.RevertEvent (gameId, evCode, round);
			}
			SendGamesToDelete (gamesToDelete.ToArray ());
		}
	}

	/// <summary>
	/// Routes one server event to its handler by code. The flag both allows notifications and, for
	/// the open game, decides whether GameManager applies the event live; WordukenUsed and InitGame
	/// are ignored.
	/// </summary>
	public void DispatchEventProcessing (GameInfo game, int actorNr, CustomEventCodes eventCode, IDictionary<string, object> parameters, bool addEventNotification)
	{
		switch (eventCode) {
			case CustomEventCodes.EndOfTurn:
				OnMoveReceived (game, actorNr, parameters, addEventNotification);
				break;
			case CustomEventCodes.EndOfRound:
				OnLastMoveInRoundReceived (game, actorNr, parameters, addEventNotification);
				break;
			case CustomEventCodes.EndOfGame:
				OnLastMoveInGameReceived (game, actorNr, parameters, addEventNotification);
				break;
			case CustomEventCodes.NewRound:
				OnNewRoundReceived (game, parameters, addEventNotification);
				break;
			case CustomEventCodes.JoinGame:
				OnOpponentJoined (game, parameters, addEventNotification);
				break;
			case CustomEventCodes.Resign:
				OnPlayerResigned (game, actorNr, addEventNotification);
				break;
			case CustomEventCodes.WordukenUsed:
				// opponent worduken doesn't matter
				break;
			case CustomEventCodes.InitGame:
				// junk event from opponent
				break;
		}
	}

	/// <summary>
	/// Builds a local invitation from an invitation event; random-match events are ignored. The
	/// first round comes from "r", whose "ts" gives the creation time and "gs" the tile codes, and
	/// the game starts as UnmatchedPlaying with round 0.
	/// </summary>
	internal void OnInvitationReceived (IDictionary<string, object> eventData)
	{
		try {
			string gameId = eventData["GameId"] as string;
			GameTypes challengeType = (GameTypes)Convert.ToInt32 (eventData["gt"]);
			if (challengeType == GameTypes.Random)
				return;
			IDictionary<string, object> roundInfo = eventData["r"] as IDictionary<string, object>;
			// ReSharper disable once PossibleNullReferenceException
			DateTime roundCreationTime = (roundInfo["ts"] as string).ToDateTime ();
			IList hiddenWordTilesCodes = roundInfo["gs"] as IList;
			string[] hiddenWordTilesIds = new string[hiddenWordTilesCodes.Count];
			for (int i = 0; i < hiddenWordTilesCodes.Count; i++) {
				hiddenWordTilesIds[i] = hiddenWordTilesCodes[i] as string;
			}
			TileInfo[] tiles = hiddenWordTilesIds.ToTileInfoArray ();
			GameInfo gameInfo = new GameInfo (2);
			gameInfo.GameType = challengeType;
			gameInfo.Language = (Languages)Convert.ToInt32 (eventData["l"]);
			gameInfo.Id = gameId;
			gameInfo.OpponentId = eventData["id"] as string;
			gameInfo.Language = (Languages)Convert.ToInt32 (eventData["l"]);
			gameInfo.State = GameStates.UnmatchedPlaying;
			if (eventData.ContainsKey ("w")) {
				IList oppWordukensEnumerable = eventData["w"] as IList;
				int[] oppWordukenTypes = new int[oppWordukensEnumerable.Count];
				for (int i = 0; i < oppWordukensEnumerable.Count; i++) {
					oppWordukenTypes[i] = Convert.ToInt32 (oppWordukensEnumerable[i]);
				}
				gameInfo.OpponentWordukens = oppWordukenTypes.ToWordukensArray (1);
			}
			else {
				// Without "w" the opponent gets an empty worduken array rather than null.
				gameInfo.OpponentWordukens = new int[0].ToWordukensArray (1);
			}
			gameInfo.CreationTime = roundCreationTime;
			gameInfo.AddNewRound (0, roundCreationTime, tiles);
			GamesListManager.Instance.InstantiateInvitation (gameInfo);
			NotificationManager.Instance.EnqueueInvitationReceivedNotification (gameInfo);
		}
		catch (Exception ex) {
			Debug.LogErrorFormat ("Exception={0},eventData={1}", ex.Message, eventData.Stringify (true));
			Debug.LogException (ex, this);
		}
	}

	/// <summary>
	/// For the open game with notifications the move goes live to GameManager; otherwise it is
	/// stored, and a game left Blocked triggers a fixRound request.
	/// </summary>
	void OnMoveReceived (GameInfo game, int actorNr, IDictionary<string, object> parameters, bool addNotification)
	{
		MoveInfo move = new MoveInfo (actorNr, parameters);
		if (game.Id.Equals (GamesListManager.CurrentGameId) && addNotification) {
			GameManager.Instance.CurrentGame_OnOpponentMove (move);
		}
		else {
			game.AddMove (move);
			if (game.State == GameStates.Blocked) {
				FixRound (game);
			}
		}
	}

	void OnLastMoveInRoundReceived (GameInfo game, int actorNr, IDictionary<string, object> parameters, bool addNotification)
	{
		// The closing move arrives under "m" and the next round under "r".
		MoveInfo move = new MoveInfo (actorNr, parameters["m"] as IDictionary<string, object>);
		GameRoundInfo roundInfo = new GameRoundInfo (game, parameters["r"] as IDictionary<string, object>);
		if (game.Id.Equals (GamesListManager.CurrentGameId) && addNotification) {
			GameManager.Instance.CurrentGame_OnOpponentMove (roundInfo, move);
		}
		else {
			game.AddMove (move);
			game.AddNewRound (roundInfo);
			if (addNotification)
				notificationManager.EnqueueOpponentMoveNotification (game, move);
		}
	}

	void OnLastMoveInGameReceived (GameInfo game, int actorNr, IDictionary<string, object> parameters, bool addNotification)
	{
		MoveInfo move = new MoveInfo (actorNr, parameters);
		// The game is sent to deleteGames as soon as its final move arrives, before the move is
		// applied.
		SendGamesToDelete (new[] { game.Id });
		if (game.Id.Equals (GamesListManager.CurrentGameId) && addNotification) {
			GameManager.Instance.CurrentGame_OnOpponentMove (move);
		}
		else {
			game.AddMove (move);
			notificationManager.EnqueueGameFinishedNotification (game);
		}
	}

	/// <summary>
	/// Ignores joins naming the local player, and any join once both players are in. Exceptions are
	/// logged with the game and parameters.
	/// </summary>
	void OnOpponentJoined (GameInfo game, IDictionary<string, object> parameters, bool addEventNotification)
	{
		try {
			string otherPlayerId = parameters["id"] as string;
			// ReSharper disable once PossibleNullReferenceException
			if (game.LocalPlayer.Id.Equals (otherPlayerId)) {
				Debug.LogErrorFormat ("Trying to set opponent as local player GameId={0}", game.Id);
				return;
			}
			if (game.BothPlayersJoined) {
				if (!game.OpponentId.Equals (otherPlayerId)) {
					Debug.LogErrorFormat ("OpponentJoined, new player trying to join?! GameId={0}, " +
					"OpponentId: old{1} new={2}", game.Id, game.OpponentId, otherPlayerId);
				}
				return;
			}
			string opponentName = "OPPONENT";
			// Without a name "n" the event is only a request, so the name stays "OPPONENT" and no
			// notification is queued.
			if (parameters.ContainsKey ("n")) {
				opponentName = parameters["n"] as string;
			}
			else
			// just received an opponent request, disable event
				addEventNotification = false;
			int wordukensCount = 0;
			int[] wordukens = null;
			if (parameters.ContainsKey ("w")) {
				wordukens = (parameters["w"] as IList).ToIntArray ();
				if (wordukens == null)
					Debug.LogWarningFormat ("Error casting worduken array. {0}", parameters["w"].Stringify (true));
				else
					wordukensCount = wordukens.Length;
			}
			WordukenInfo[] opponentWordukens = new WordukenInfo[wordukensCount];
			for (int i = 0; i < wordukensCount; i++) {
				// Opponent wordukens are created with owner 2, their index, no turn and false. Only
				// their types come from the server.
				opponentWordukens[i] = new WordukenInfo (2, i, (WordukenType)wordukens[i], GameConstants.WordukenNotUsedIndex, false);
			}
			DateTime timeStamp = (parameters["ts"] as string).ToDateTime ();
			// The open game hands the join to GameManager whatever the notification flag says.
			if (game.Id.Equals (GamesListManager.CurrentGameId)) {
				GameManager.Instance.OnOpponentJoined (game, otherPlayerId, opponentWordukens, timeStamp, opponentName);
			}
			else {
				game.OnOpponentJoined (otherPlayerId, opponentWordukens, timeStamp);
				if (addEventNotification) {
					notificationManager.EnqueueOpponentJoinedNotification (game);
				}
			}
		}
		catch (Exception ex) {
			Debug.LogErrorFormat (this, "exception:{0} game:{1} params:{2}", ex.Stringify (), game.Stringify (), parameters.Stringify ());
			Debug.LogException (ex, this);
		}
	}

	void OnPlayerResigned (GameInfo game, int actorNr, bool addEventNotification)
	{
		// Only an opponent resign in a background game can queue a notification; an unknown actor
		// number is just logged.
		if (actorNr == game.LocalPlayerNumber) {
			// ReSharper disable once PossibleNullReferenceException
			if (game.Id.Equals (GamesListManager.CurrentGameId)) {
				GameManager.Instance.CurrentGame_OnLocalPlayerResigned ();
			}
			else {
				GameManager.Instance.OnLocalPlayerResigned (game);
			}
		}
		else if (actorNr == game.OpponentNumber) {
			// ReSharper disable once PossibleNullReferenceException
			if (game.Id.Equals (GamesListManager.CurrentGameId)) {
				GameManager.Instance.CurrentGame_OnOpponentResigned ();
			}
			else {
				GameManager.Instance.OnOpponentResigned (game);
				if (addEventNotification)
					notificationManager.EnqueueOpponentResignedNotification (game);
			}
		}
		else {
			Debug.LogErrorFormat ("Wrong actorNr {0}", actorNr);
		}
	}

	void OnNewRoundReceived (GameInfo game, IDictionary<string, object> parameters, bool addNotification)
	{
		GameRoundInfo roundInfo = new GameRoundInfo (game, parameters);
		// ReSharper disable once PossibleNullReferenceException
		if (game.Id.Equals (GamesListManager.CurrentGameId) && addNotification) {
			GameManager.Instance.OnRoundReceived (roundInfo);
		}
		else {
			game.AddNewRound (roundInfo);
			// The notification shows the opponent move of the round before the new one. Example:
			// new round 4 reports round 3's move.
			if (addNotification)
				notificationManager.EnqueueOpponentMoveNotification (game, game.GetRound (roundInfo.RoundNumber - 1).OpponentMove);
		}
	}

	public void SendGamesToDelete (string[] gamesToDeleteOrFlag)
	{
		// An empty array sends nothing; a reply has no success handling on either transport.
		if (gamesToDeleteOrFlag.Length > 0) {
			Dictionary<string, object> paramDictionary = new Dictionary<string, object> (1);
			paramDictionary.Add ("g", gamesToDeleteOrFlag);
			if (useWebRPC)
				PhotonManager.Instance.WebRpc ("deleteGames", paramDictionary);
			else {
				ExecuteCloudScript ("deleteGames", paramDictionary);
			}
		}
	}

	internal void Resign (GameInfo itemInfo)
	{
		Dictionary<string, object> paramDictionary = new Dictionary<string, object> (1);
		paramDictionary.Add ("GameId", itemInfo.Id);
		// The Resign is recorded as pending before sending; the reply passes its "GameId" to
		// GameManager.OnLocalPlayerResigned.
		itemInfo.AddPendingEvent (CustomEventCodes.Resign, 0);
		if (useWebRPC)
			PhotonManager.Instance.WebRpc ("resign", paramDictionary);
		else {
			ExecuteCloudScript ("resign", paramDictionary);
		}
	}

	void FixRound (GameInfo gameInfo)
	{
		// Sends the next round GameManager computes; the reply acknowledges it as a NewRound for
		// round "r".
		GameRoundInfo newRoundInfo = GameManager.Instance.GetNextRoundToSend (gameInfo, gameInfo.RoundNumber, gameInfo.LastUpdatedTimeStamp);
		Dictionary<string, object> paramDictionary = new Dictionary<string, object> (3);
		paramDictionary.Add ("Data", newRoundInfo.ToDictionary ());
		paramDictionary.Add ("GameId", gameInfo.Id);
		paramDictionary.Add ("EvCode", CustomEventCodes.NewRound);
		if (useWebRPC)
			PhotonManager.Instance.WebRpc ("fixRound", paramDictionary);
		else {
			ExecuteCloudScript ("fixRound", paramDictionary);
		}
	}

	public void FindUnmatchedGame (Languages language)
	{
		Dictionary<string, object> paramDictionary = new Dictionary<string, object> (1);
		paramDictionary.Add ("l", language);
		// The matchmaking loader is shown before the request, and it stays up until a reply joins
		// or creates a room, or fails to create one.
		UIManager.Instance.DisplayOverlayLoader ("MATCHMAKING...");
		// The reply is handled by the findMatch branches, which join, create or give up on a room.
		if (useWebRPC)
			PhotonManager.Instance.WebRpc ("findMatch", paramDictionary);
		else {
			ExecuteCloudScript ("findMatch", paramDictionary);
		}
	}
}
