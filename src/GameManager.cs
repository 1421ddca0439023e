/*
 * Runs the life of one word game on screen: starting, replaying, pausing, quitting and ending it,
 * and feeding local and remote moves into the game's state. Games are found through
 * GamesListManager by the current game id, and CurrentGame caches that lookup. Handlers that take
 * a game id update the on-screen game through the CurrentGame_ methods when the id matches, and
 * otherwise change only the stored game. Outgoing moves, rounds and power-up uses are first
 * recorded as pending events keyed by code and a number, then sent through the Photon manager.
 * Later acks or reverts for those events are passed back to the game by the same code and number.
 */
using System;
using System.ComponentModel;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;
using UnityEngine.UI;

public class GameManager : Singleton<GameManager>
{
	/// <summary>
	/// Each lifecycle delegate receives the game it concerns; the matching static events are raised
	/// only when they have at least one subscriber.
	/// </summary>
	public delegate void OnGameStarted(GameInfo gameInfo);

	public delegate void OnGamePaused(GameInfo gameInfo);

	public delegate void OnGameResumed(GameInfo gameInfo);

	public delegate void OnGameExited(GameInfo gameInfo);

	public delegate void OnGameOver(GameInfo gameInfo);

	public delegate void OnGameRestarted(GameInfo gameInfo);

	[SerializeField]
	private GameOverPanel gameOverScript;

	[SerializeField]
	private Text roundNumberText;

	[SerializeField]
	private Image languageFlag;

	[SerializeField]
	private PlayerScript opponentScript;

	/// <summary>
	/// Screen state drives input: the setter enables InputManager only while Playing.
	/// </summary>
	private GameScreenStates currentScreenState;

	/// <summary>
	/// Holds the state to return to after Paused; the setter updates it on every accepted change.
	/// </summary>
	private GameScreenStates previousScreenState;

	/// <summary>
	/// Opponent chosen for a new challenge; OnClickProceed reads it only when no game id is set,
	/// and ResetValues clears it.
	/// </summary>
	public string CurrentGameOpponent;

	private WordukensManager wordukensManager;

	private SelectionManager selectionManager;

	private PhotonManager photonManager;

	private GridManager gridManager;

	private AnimationManager animationManager;

	/// <summary>
	/// Cache for CurrentGame, reloaded whenever GamesListManager.CurrentGameId moves to another
	/// game.
	/// </summary>
	private GameInfo currentGame;

	public GameScreenStates CurrentScreenState
	{
		get
		{
			return currentScreenState;
		}
		// Leaving Paused is only accepted toward the state saved before pausing. Any other target
		// is logged and stored as the new return state, and the screen stays Paused. For example,
		// Playing to Paused saves Playing; then setting WaitingForOpponent keeps Paused and makes
		// WaitingForOpponent the return state. Setting the current value again does nothing.
		set
		{
			if (currentScreenState != value)
			{
				if (currentScreenState == GameScreenStates.Paused && value != previousScreenState)
				{
					Debug.LogErrorFormat("Error returning from CurrentScreenState.Paused, expected:{0} received:{1}", previousScreenState, value);
					previousScreenState = value;
					return;
				}
				previousScreenState = currentScreenState;
				currentScreenState = value;
				InputManager.Instance.enabled = currentScreenState == GameScreenStates.Playing;
			}
		}
	}

	public Languages CurrentGameLanguage { get; set; }

	public GameTypes CurrentGameType { get; set; }

	public static event OnGameStarted GameStarted;

	public static event OnGamePaused GamePaused;

	public static event OnGameExited GameExited;

	public static event OnGameResumed GameResumed;

	public static event OnGameOver GameOver;

	public static event OnGameRestarted GameRestarted;

	/// <summary>
	/// Returns null, with an error logged, when no game id is set or the id is not found. The
	/// id-based handlers below test CurrentGameId before touching this property.
	/// </summary>
	public GameInfo CurrentGame
	{
		get
		{
			if (string.IsNullOrEmpty(GamesListManager.CurrentGameId))
			{
				Debug.LogError("Trying to get CurrentGame while CurrentGameId is null or empty");
				currentGame = null;
			}
			else if (currentGame == null || !GamesListManager.CurrentGameId.Equals(currentGame.Id))
			{
				currentGame = GamesListManager.GetGame(GamesListManager.CurrentGameId);
				if (currentGame == null)
				{
					Debug.LogErrorFormat("GameInfo not found while CurrentGameId={0}", GamesListManager.CurrentGameId);
				}
			}
			return currentGame;
		}
	}

	/// <summary>
	/// These shortcuts dereference CurrentGame, so they need a current game id that resolves.
	/// </summary>
	public GameRoundInfo CurrentRound => CurrentGame.CurrentRound;

	private int TurnNumber => CurrentGame.TurnNumber;

	public int RoundNumber => CurrentGame.RoundNumber;

	/// <summary>
	/// Caches the other managers; the fields stay null until Unity has run Start.
	/// </summary>
	private void Start()
	{
		wordukensManager = Singleton<WordukensManager>.Instance;
		selectionManager = Singleton<SelectionManager>.Instance;
		photonManager = Singleton<PhotonManager>.Instance;
		gridManager = Singleton<GridManager>.Instance;
		animationManager = Singleton<AnimationManager>.Instance;
	}

	/// <summary>
	/// WordukenUsed is static, so the handler is removed in OnDisable to keep a disabled manager
	/// from still receiving uses.
	/// </summary>
	private void OnEnable()
	{
		WordukensManager.WordukenUsed += CurrentGame_OnWordukenUsed;
	}

	private void OnDisable()
	{
		WordukensManager.WordukenUsed -= CurrentGame_OnWordukenUsed;
	}

	/// <summary>
	/// Input is blocked while the app is in the background. On return, only offline play resumes at
	/// once; an online game stays Paused until ResumePausedGame receives its id.
	/// </summary>
	private void OnApplicationPause(bool paused)
	{
		UIManager.setReceiveInput(!paused);
		if (paused)
		{
			CurrentGame_PauseGame();
		}
		else if (CurrentScreenState == GameScreenStates.Paused && photonManager.OfflineMode)
		{
			CurrentGame_ResumePausedGame();
		}
	}

	/// <summary>
	/// Builds a one-player game with round 0 on a fresh grid and starts it at once; nothing is sent
	/// over the network.
	/// </summary>
	private void StartPracticeGame(Languages language)
	{
		DateTime utcNow = DateTime.UtcNow;
		GameInfo gameInfo = new GameInfo(1)
		{
			Id = GeneratePracticeGameId(language),
			CreationTime = utcNow,
			LocalPlayerWordukens = 
			wordukensManager.GetInGameWordukens(1),
			GameType = GameTypes.Practice,
			Language = language,
			State = GameStates.Playing
		};
		TileInfo[] grid = gridManager.InitGridState(language);
		gameInfo.AddNewRound(0, utcNow, grid);
		StartGame(gameInfo);
	}

	/// <summary>
	/// The game id is trusted over the stored type. On a mismatch, the text after the last '-' is
	/// parsed as the type, so "...-Practice" gives Practice. Enum.Parse throws if that text names
	/// no GameTypes member.
	/// </summary>
	internal void StartGame(GameInfo gameInfo)
	{
		if (!gameInfo.Id.EndsWith(gameInfo.GameType.Stringify()))
		{
			Debug.LogErrorFormat("GameType {0} mismatch gameId {1}, currentGameType {2}", gameInfo.GameType.Stringify(), gameInfo.Id, CurrentGameType.Stringify());
			string[] idParts = gameInfo.Id.Split('-');
			string typeSuffix = idParts[idParts.Length - 1];
			gameInfo.GameType = (GameTypes)Enum.Parse(typeof(GameTypes), typeSuffix);
		}
		CurrentGameType = gameInfo.GameType;
		SetGameLanguage(gameInfo.Language);
		UIManager.Instance.OpenInGamePanel();
		// The opponent is a bot in single-player games. It is a placeholder in Random games whose
		// second player has not joined yet. Otherwise a real profile is loaded, and its changes
		// are watched so the shown name stays current.
		opponentScript.IsBot = gameInfo.IsSinglePlayerGame;
		opponentScript.IsDefaultOpponent = (gameInfo.IsMultiPlayerGame && gameInfo.GameType == GameTypes.Random && !gameInfo.BothPlayersJoined);
		if (!opponentScript.IsBot && !opponentScript.IsDefaultOpponent)
		{
			opponentScript.ItemInfo = ProfileManager.Instance.GetProfile(gameInfo.OpponentId, "OPPONENT", true);
			opponentScript.ItemInfo.PropertyChanged += ItemInfo_PropertyChanged;
		}
		// Listeners get the game before the board is drawn.
		if (GameStarted != null)
		{
			GameStarted(gameInfo);
		}
		DisplayGameInfoOnScreen(gameInfo);
	}

	internal void RestartGame(GameInfo gameInfo)
	{
		if (GameRestarted != null)
		{
			GameRestarted(gameInfo);
		}
		DisplayGameInfoOnScreen(gameInfo);
	}

	/// <summary>
	/// Picks one of three views. A game that is waiting or blocked replays the local player's move
	/// on the current round. A game whose opponent move still needs replay shows that move on its
	/// own round's grid. Any other game shows the current round ready for play. Generating is set
	/// first, so input stays off until a later state change.
	/// </summary>
	private void DisplayGameInfoOnScreen(GameInfo gameInfo)
	{
		CurrentScreenState = GameScreenStates.Generating;
		if (gameInfo.WaitingForOpponent || gameInfo.IsBlocked)
		{
			UpdateRoundNumberText(gameInfo.RoundNumber);
			gridManager.SetGridState(gameInfo.CurrentRound.GridSnapshot, gameInfo.Language);
			animationManager.AnimateTilesGeneration(gameInfo.CurrentRound.GridSnapshot, -1, false);
			wordukensManager.InstantiateWordukens(CurrentGame.LocalPlayerWordukens, TurnNumber, inReplay: true);
			animationManager.ReplayMove(gameInfo, gameInfo.CurrentRound.PlayerMove);
			return;
		}
		// Which round is checked for an opponent replay: the last one if the game has finished,
		// else the one before the current. For example, RoundNumber 2, not finished, checks round
		// 1.
		if (gameInfo.RoundNumber > 0)
		{
			GameRoundInfo round = gameInfo.Finished ? gameInfo.GetRound(gameInfo.RoundNumber) : gameInfo.GetRound(gameInfo.RoundNumber - 1);
			MoveInfo opponentMove = round.OpponentMove;
			if (opponentMove != null && opponentMove.MoveNeedsReplay)
			{
				UpdateRoundNumberText(round.RoundNumber);
				gridManager.SetGridState(round.GridSnapshot, gameInfo.Language);
				animationManager.AnimateTilesGeneration(round.GridSnapshot, -1, false);
				wordukensManager.InstantiateWordukens(gameInfo.Opponent.Wordukens, opponentMove.TurnNumber, inReplay: true);
				animationManager.ReplayMove(gameInfo, opponentMove);
				return;
			}
		}
		UpdateRoundNumberText(gameInfo.RoundNumber);
		gridManager.SetGridState(gameInfo.CurrentRound.GridSnapshot, gameInfo.Language);
		animationManager.AnimateTilesGeneration(gameInfo.CurrentRound.GridSnapshot, gameInfo.RoundNumber, true);
		wordukensManager.InstantiateWordukens(CurrentGame.LocalPlayerWordukens, TurnNumber, inReplay: false);
	}

	/// <summary>
	/// Round numbers are zero-based and games run to index 4, so round 2 shows as "ROUND 3 OUT OF
	/// 5".
	/// </summary>
	public void UpdateRoundNumberText(int roundNumber)
	{
		roundNumberText.SetText("ROUND {0} OUT OF {1}", roundNumber + 1, 5);
	}

	private void SetGameLanguage(Languages language)
	{
		CurrentGameLanguage = language;
		LanguageInfo.SetCurrent(language);
		languageFlag.SetSprite(SpriteDpiManager.GetSpriteByName("Icon-Language-{0}", language.Stringify()), true);
	}

	/// <summary>
	/// Clearing CurrentGameId makes CurrentGame return null afterward, so anything that needs the
	/// game must run before this.
	/// </summary>
	public void ResetValues()
	{
		CurrentGameLanguage = Languages.Undefined;
		CurrentGameType = GameTypes.Undefined;
		CurrentGameOpponent = null;
		GamesListManager.CurrentGameId = null;
		UnsubscribeFromOpponentProfileEvents();
	}

	/// <summary>
	/// Uses the same test StartGame used for subscribing, so the handler is removed only where it
	/// was added.
	/// </summary>
	private void UnsubscribeFromOpponentProfileEvents()
	{
		if (!opponentScript.IsBot && !opponentScript.IsDefaultOpponent && !opponentScript.ItemInfo.IsNull())
		{
			opponentScript.ItemInfo.PropertyChanged -= ItemInfo_PropertyChanged;
		}
	}

	/// <summary>
	/// Only name changes matter: while waiting, the turn banner is rewritten with the new name.
	/// </summary>
	private void ItemInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		switch (e.PropertyName)
		{
		case "NAME":
			if (CurrentScreenState == GameScreenStates.WaitingForOpponent)
			{
				selectionManager.selectionText.SetText("{0}'s TURN", CurrentGame.OpponentName);
			}
			break;
		}
	}

	/// <summary>
	/// For challenges, an existing game id means the local player is the second player joining an
	/// invitation. An opponent name with no id means a new room is being created. Anything else is
	/// only logged.
	/// </summary>
	internal void OnClickProceed()
	{
		switch (CurrentGameType)
		{
		case GameTypes.Practice:
			StartPracticeGame(CurrentGameLanguage);
			break;
		case GameTypes.Random:
			photonManager.JoinRandomGame(CurrentGameLanguage);
			break;
		case GameTypes.Challenge:
			if (!string.IsNullOrEmpty(GamesListManager.CurrentGameId))
			{
				GameInfo challengeGame = GamesListManager.CurrentGame;
				// Joining is allowed only for a Challenge game where the local player is number 2
				// and the other player has not joined yet.
				if (challengeGame.GameType == GameTypes.Challenge && challengeGame.LocalPlayerNumber == 2 && !challengeGame.BothPlayersJoined)
				{
					UIManager.Instance.DisplayOverlayLoader("JOINING...");
					if (!photonManager.JoinGame(challengeGame))
					{
						Debug.LogErrorFormat("Error joining challenge game {0}", challengeGame);
					}
				}
				else
				{
					Debug.LogErrorFormat("Something went wrong while joining challenge {0}", challengeGame);
				}
			}
			else if (!string.IsNullOrEmpty(CurrentGameOpponent))
			{
				UIManager.Instance.DisplayOverlayLoader("JOINING...");
				if (!photonManager.CreateChallengeRoom(CurrentGameOpponent, CurrentGameLanguage))
				{
					Debug.LogErrorFormat("Error creating challenge game opponent={0}, language={1}", CurrentGameOpponent, CurrentGameLanguage.Stringify());
				}
			}
			else
			{
				Debug.LogError("Unexpected situation!");
			}
			break;
		}
	}

	/// <summary>
	/// Single-player and offline games start straight away. Online games are rejoined through
	/// Photon behind a loader instead of being started here.
	/// </summary>
	internal void OnOngoingGameClicked(GameScript gameListItem, GameInfo gameInfo)
	{
		if (!gameInfo.IsOngoing)
		{
			Debug.LogWarningFormat("Trying to join game {0} while it's no longer 'ongoing'", gameInfo.Id);
		}
		else if (gameInfo.IsSinglePlayerGame || photonManager.OfflineMode)
		{
			StartGame(gameInfo);
		}
		else
		{
			UIManager.Instance.DisplayOverlayLoader("JOINING...");
			photonManager.ReJoinGame(gameInfo);
		}
	}

	/// <summary>
	/// A finished game whose last opponent move (round 4) has not been replayed is opened as a
	/// normal game, so DisplayGameInfoOnScreen replays it. Otherwise the game-over screen opens,
	/// and only from the main menu.
	/// </summary>
	internal void OnEndedGameClicked(EndedGameScript gameListItem, GameInfo gameInfo)
	{
		if (gameInfo.Finished)
		{
			GameRoundInfo round = gameInfo.GetRound(4);
			MoveInfo opponentMove = round.OpponentMove;
			if (opponentMove.MoveNeedsReplay)
			{
				StartGame(gameInfo);
				return;
			}
		}
		if (CurrentScreenState != GameScreenStates.MainMenu)
		{
			Debug.LogWarningFormat("Unexpected CurrentScreenState={0} while trying to open ended game {1}!", CurrentScreenState.Stringify(), gameInfo.Id);
			return;
		}
		CurrentScreenState = GameScreenStates.GameOver;
		gameOverScript.SetUpGameOverScreen(gameInfo);
	}

	public void OnQuitGameRequested()
	{
		string gameId = GamesListManager.CurrentGameId;
		if (string.IsNullOrEmpty(gameId))
		{
			Debug.LogErrorFormat("Trying to quit game but CurrentGame is null, CurrentScreenState={0}", CurrentScreenState.Stringify());
		}
		// Unexpected states are only logged and quitting still goes ahead below; a second press
		// while quitting is ignored.
		switch (CurrentScreenState)
		{
		case GameScreenStates.MainMenu:
		case GameScreenStates.SelectingWorduken:
		case GameScreenStates.GameOver:
		case GameScreenStates.Undefined:
			Debug.LogErrorFormat("Unexpected CurrentScreenState={0} while trying to quit game {1}!", CurrentScreenState.Stringify(), gameId.Stringify());
			break;
		case GameScreenStates.Quitting:
			Debug.LogWarningFormat("Already quitting game {0}! Button pressed twice?", gameId.Stringify());
			return;
		}
		// Quitting with an Incrementor or no power-up in use goes ahead directly. Any other
		// power-up first opens a dialog, which is given this manager and the power-up.
		switch (wordukensManager.WordukenInUse.Type)
		{
		case WordukenType.Incrementor:
		case WordukenType.NoWorduken:
			QuitGame();
			break;
		default:
			UIManager.Instance.OpenLoseWordukenOnQuitDialog(this, wordukensManager.WordukenInUse);
			break;
		}
	}

	/// <summary>
	/// GameExited is raised before ResetValues clears the game id, since CurrentGame resolves to
	/// null afterward. willBeBack: true marks a room the player may rejoin; without a joined room,
	/// the main menu opens directly.
	/// </summary>
	public void QuitGame()
	{
		if (GameExited != null)
		{
			GameExited(CurrentGame);
		}
		ResetValues();
		CurrentScreenState = GameScreenStates.Quitting;
		if (photonManager.PhotonClient.State == ClientState.Joined)
		{
			photonManager.LeaveGame(willBeBack: true);
		}
		else
		{
			UIManager.Instance.OpenMainMenuPanel(dismissDialog: false);
		}
	}

	/// <summary>
	/// Shows the game-over screen, raises GameOver while the id still resolves, then resets and
	/// leaves the room with willBeBack: false. With no game id, the menu opens instead and GameOver
	/// receives null.
	/// </summary>
	public void StopGame()
	{
		if (string.IsNullOrEmpty(GamesListManager.CurrentGameId))
		{
			Debug.LogErrorFormat("Trying to stop null gameInfo, CurrentScreenState={0}", CurrentScreenState.Stringify());
			UIManager.Instance.OpenMainMenuPanel(dismissDialog: false);
		}
		else
		{
			CurrentScreenState = GameScreenStates.GameOver;
			gameOverScript.SetUpGameOverScreen(CurrentGame);
		}
		if (GameOver != null)
		{
			GameOver(CurrentGame);
		}
		ResetValues();
		if (photonManager.PhotonClient.State == ClientState.Joined)
		{
			photonManager.LeaveGame(willBeBack: false);
		}
	}

	public void OnLocalPlayerResigned(GameInfo gameInfo)
	{
		if (gameInfo.IsNull())
		{
			Debug.LogError("Resign: null gameInfo");
		}
		else
		{
			gameInfo.OnLocalPlayerResigned();
		}
	}

	public void OnOpponentResigned(GameInfo gameInfo)
	{
		if (gameInfo.IsNull())
		{
			Debug.LogError("Resign: null gameInfo");
		}
		else
		{
			gameInfo.OnOpponentResigned();
		}
	}

	/// <summary>
	/// Confirms a pending event on the game and returns the game's own result. A join or init ack
	/// also takes the chosen power-ups out of the inventory. For example, a rack of Incrementor,
	/// Shuffler and NoWorduken lowers only the Incrementor count by one.
	/// </summary>
	private bool OnEventAck(GameInfo gameInfo, CustomEventCodes code, int filter = 0)
	{
		if (gameInfo.IsNull())
		{
			Debug.LogError("GameInfo is null");
			return false;
		}
		switch (code)
		{
		case CustomEventCodes.JoinGame:
		case CustomEventCodes.InitGame:
			if (gameInfo.LocalPlayerWordukens.IsNullOrEmpty())
			{
				break;
			}
			for (int i = 0; i < gameInfo.LocalPlayerWordukens.Length; i++)
			{
				// On join or init ack the chosen power-ups leave the inventory for good: each
				// count drops by one and the temporary rack is cleared. Shufflers and empty slots
				// are not consumed.
				if (gameInfo.LocalPlayerWordukens[i].Type != WordukenType.Shuffler && gameInfo.LocalPlayerWordukens[i].Type != WordukenType.NoWorduken)
				{
					WordukensManager.WordukensInventory[gameInfo.LocalPlayerWordukens[i].Type].ItemsCount--;
					WordukensManager.WordukensInventory[gameInfo.LocalPlayerWordukens[i].Type].ItemsOnTempRack = 0;
				}
			}
			break;
		}
		return gameInfo.OnEventAck(code, filter);
	}

	/// <summary>
	/// Undoes a pending event on the given game; a null game gives false.
	/// </summary>
	private bool RevertEvent(GameInfo gameInfo, CustomEventCodes code, int filter = 0)
	{
		if (gameInfo.IsNull())
		{
			Debug.LogError("GameInfo is null");
			return false;
		}
		return gameInfo.RevertEvent(code, filter);
	}

	/// <summary>
	/// Builds, without adding it to the game, the round after endedRoundNumber. A grid generator is
	/// seeded from the ended round's snapshot, and its move coordinates give the changed tiles.
	/// Ending round 2 yields round 3.
	/// </summary>
	public GameRoundInfo GetNextRoundToSend(GameInfo gameInfo, int endedRoundNumber, DateTime timestamp)
	{
		GameRoundInfo round = gameInfo.GetRound(endedRoundNumber);
		GridGenerator gridGenerator = new GridGenerator(gameInfo.Language, round.GridSnapshot);
		TileInfo[] changedTiles = gridGenerator.GenerateTilesInfo(round.MovesCoordinates);
		return new GameRoundInfo
		{
			RoundNumber = (endedRoundNumber + 1),
			ChangedTiles = changedTiles,
			CreationTime = timestamp
		};
	}

	/// <summary>
	/// Adds the opponent only the first time. A second join by the same player is ignored, a
	/// different player is logged, and the local player's own id is refused. opponentName is not
	/// used here.
	/// </summary>
	internal void OnOpponentJoined(GameInfo gameData, string opponentId, WordukenInfo[] wordukens, DateTime joinTime, string opponentName = "OPPONENT")
	{
		if (gameData == null)
		{
			Debug.LogErrorFormat("Game is null.");
			return;
		}
		if (gameData.LocalPlayer.Id.Equals(opponentId))
		{
			Debug.LogErrorFormat("Trying to set opponent as local player GameId={0}", gameData.Id);
			return;
		}
		if (gameData.BothPlayersJoined)
		{
			if (!gameData.OpponentId.Equals(opponentId))
			{
				Debug.LogErrorFormat("OpponentJoined, new player trying to join?! GameId={0}, OpponentId: old{1} new={2}", gameData.Id, gameData.OpponentId, opponentId);
			}
		}
		else
		{
			gameData.OnOpponentJoined(opponentId, wordukens, joinTime);
		}
	}

	/// <summary>
	/// Id layout is UTC time, player id, language, then "Practice" as the last '-' part, which is
	/// the part StartGame checks.
	/// </summary>
	private string GeneratePracticeGameId(Languages language)
	{
		return $"{DateTime.UtcNow.ToIsoString()}-{PlayFabLogic.PlayFabId}-{language.Stringify()}-Practice";
	}

	/// <summary>
	/// Used when a game is Blocked: rebuilds the next round from the current one, records it as a
	/// pending NewRound under its number, and sends it.
	/// </summary>
	private bool CurrentGame_FixRound()
	{
		GameRoundInfo nextRound = GetNextRoundToSend(CurrentGame, CurrentGame.RoundNumber, CurrentGame.LastUpdatedTimeStamp);
		CurrentGame.AddPendingEvent(CustomEventCodes.NewRound, nextRound.RoundNumber);
		return photonManager.SendRound(CurrentGame.Id, CurrentGame.LocalPlayerNumber, nextRound);
	}

	/// <summary>
	/// Every use is marked on the current game. Only the local player's own uses in multiplayer
	/// games, and only when marking returns a result, become a pending event keyed by the power-up
	/// index. They are sent only when online.
	/// </summary>
	private void CurrentGame_OnWordukenUsed(GenericWorduken slot)
	{
		if (string.IsNullOrEmpty(GamesListManager.CurrentGameId))
		{
			Debug.LogError("CurrentGame is null.");
			return;
		}
		WordukenInfo itemInfo = slot.ItemInfo;
		WordukenInfo wordukenInfo = CurrentGame.MarkWordukenAsUsed(itemInfo);
		if (CurrentGame.IsMultiPlayerGame && itemInfo.OwnerNr == CurrentGame.LocalPlayerNumber && wordukenInfo != null)
		{
			CurrentGame.AddPendingEvent(CustomEventCodes.WordukenUsed, itemInfo.Index);
			if (!photonManager.OfflineMode && !photonManager.MarkWordukenAsUsed(CurrentGame.Id, wordukenInfo))
			{
				Debug.LogError("Error sending WordukenUsed event");
			}
		}
	}

	/// <summary>
	/// Unlike GetNextRoundToSend, this uses the grid manager's generator and adds the new round to
	/// the game right away.
	/// </summary>
	private void CurrentGame_GenerateNextRoundGrid(int endedRoundNumber, DateTime timestamp)
	{
		GameRoundInfo round = CurrentGame.GetRound(endedRoundNumber);
		TileInfo[] changedTiles = gridManager.GenerateTilesInfo(round.MovesCoordinates);
		CurrentGame.AddNewRound(endedRoundNumber + 1, timestamp, changedTiles);
	}

	/// <summary>
	/// After a successful revert, the board is redrawn from the reverted state through RestartGame.
	/// </summary>
	private bool CurrentGame_RevertEvent(CustomEventCodes code, int filter = 0)
	{
		if (!RevertEvent(CurrentGame, code, filter))
		{
			return false;
		}
		RestartGame(CurrentGame);
		return true;
	}

	public void CurrentGame_OnLocalPlayerResigned()
	{
		OnLocalPlayerResigned(CurrentGame);
		StopGame();
	}

	public void CurrentGame_OnOpponentResigned()
	{
		CurrentGame.OnOpponentResigned();
		StopGame();
	}

	/// <summary>
	/// States with no live board are left alone. Any other state becomes Paused, and the setter
	/// stores it as the return state.
	/// </summary>
	private void CurrentGame_PauseGame()
	{
		switch (CurrentScreenState)
		{
		case GameScreenStates.MainMenu:
		case GameScreenStates.SelectingWorduken:
		case GameScreenStates.GameOver:
		case GameScreenStates.Quitting:
		case GameScreenStates.Undefined:
			break;
		default:
			CurrentScreenState = GameScreenStates.Paused;
			if (GamePaused != null)
			{
				GamePaused(CurrentGame);
			}
			break;
		}
	}

	/// <summary>
	/// Going back to the saved state passes the setter's check. The setter then stores Paused as
	/// the previous state.
	/// </summary>
	private void CurrentGame_ResumePausedGame()
	{
		if (CurrentScreenState == GameScreenStates.Paused)
		{
			CurrentScreenState = previousScreenState;
			if (GameResumed != null)
			{
				GameResumed(CurrentGame);
			}
		}
	}

	private void CurrentGame_OnRoundEnded(int endedRoundNumber)
	{
		GameRoundInfo round = CurrentGame.GetRound(endedRoundNumber);
		animationManager.OnRoundEnded(CurrentGame, round);
	}

	/// <summary>
	/// Runs when the joining player belongs to the game on screen. The placeholder opponent is
	/// replaced by the real profile, and the turn banner is refreshed if the local player is
	/// waiting.
	/// </summary>
	private void CurrentGame_OnOpponentJoined(string opponentId, WordukenInfo[] wordukens, DateTime joinTime, string opponentName = "OPPONENT")
	{
		OnOpponentJoined(CurrentGame, opponentId, wordukens, joinTime, opponentName);
		opponentScript.IsDefaultOpponent = false;
		opponentScript.ItemInfo = ProfileManager.Instance.GetProfile(opponentId, opponentName, true);
		opponentScript.ItemInfo.PropertyChanged += ItemInfo_PropertyChanged;
		if (CurrentScreenState == GameScreenStates.WaitingForOpponent)
		{
			selectionManager.selectionText.SetText("{0}'s TURN", CurrentGame.OpponentName);
		}
	}

	/// <summary>
	/// The bot's move is the best word in the given grid. It is filed as player 2, with the given
	/// turn number plus two, and goes through the same path as a received opponent move.
	/// </summary>
	private void SimulateBotMove(int turnNumber, TileInfo[] gridSnapshot)
	{
		MoveInfo moveInfo = new MoveInfo();
		moveInfo.Coordinates = BestMoveFinder.Instance.FindBestWordInGrid(CurrentGame.Language, gridSnapshot);
		moveInfo.TimeStamp = DateTime.UtcNow;
		moveInfo.TurnNumber = turnNumber + 2;
		moveInfo.PlayerNumber = 2;
		CurrentGame_OnOpponentMove(moveInfo);
	}

	/// <summary>
	/// Moves from a player other than the opponent are logged and dropped. A move the game refuses
	/// (AddMove false) is dropped silently.
	/// </summary>
	public void CurrentGame_OnOpponentMove(MoveInfo newMove)
	{
		if (newMove.IsNull())
		{
			Debug.LogError("Move is null.");
			return;
		}
		if (newMove.PlayerNumber != CurrentGame.OpponentNumber)
		{
			Debug.LogErrorFormat("Unexpected PlayerNumber, m=({0}) g=({1})", newMove, CurrentGame);
		}
		else if (CurrentGame.AddMove(newMove))
		{
			PostTurnProcess(newMove);
		}
	}

	/// <summary>
	/// This form carries the opponent's last move together with the round it started. The round is
	/// added only if the move was accepted.
	/// </summary>
	public void CurrentGame_OnOpponentMove(GameRoundInfo newRound, MoveInfo newMove)
	{
		if (newMove.PlayerNumber != CurrentGame.OpponentNumber)
		{
			Debug.LogErrorFormat("Unexpected PlayerNumber, m=({0}) g=({1})", newMove, CurrentGame);
		}
		else if (CurrentGame.AddMove(newMove) && CurrentGame.AddNewRound(newRound))
		{
			PostTurnProcess(newMove);
		}
	}

	/// <summary>
	/// After an accepted opponent move: if the round ended, a single-player game that is not
	/// finished makes its next grid locally before the round-end animation. In a Blocked game, a
	/// NewRound is resent instead.
	/// </summary>
	private void PostTurnProcess(MoveInfo newMove)
	{
		if (CurrentGame.RoundHasEnded)
		{
			if (CurrentGame.IsSinglePlayerGame && !CurrentGame.Finished)
			{
				CurrentGame_GenerateNextRoundGrid(newMove.RoundNumber, newMove.TimeStamp);
			}
			CurrentGame_OnRoundEnded(newMove.RoundNumber);
		}
		else if (CurrentGame.State == GameStates.Blocked && !CurrentGame_FixRound())
		{
			Debug.LogErrorFormat("Error sending NewRound event for game {0}", CurrentGame.Id);
		}
	}

	/// <summary>
	/// A received round N means round N-1 has ended; for example, round 3 arriving starts the end
	/// animation for round 2.
	/// </summary>
	public void OnRoundReceived(GameRoundInfo round)
	{
		if (CurrentGame.AddNewRound(round))
		{
			CurrentGame_OnRoundEnded(round.RoundNumber - 1);
		}
	}

	/// <summary>
	/// A move with no turn number gets the current turn plus the local player number. Only moves
	/// the game accepts go on. When a round ends online, the final round (4) is sent as the game's
	/// last move. Earlier rounds make the next grid first, because SendLastMoveInRound carries that
	/// new round.
	/// </summary>
	public void OnWordValidation(MoveInfo move)
	{
		if (move.TurnNumber <= 0)
		{
			move.TurnNumber = TurnNumber + CurrentGame.LocalPlayerNumber;
		}
		move.PlayerNumber = CurrentGame.LocalPlayerNumber;
		if (CurrentGame.AddMove(move))
		{
			selectionManager.selectionText.SetText("YOU PLAYED {0}", move.Word);
			if (CurrentGame.RoundHasEnded)
			{
				if (CurrentGame.IsMultiPlayerGame)
				{
					if (move.RoundNumber == 4)
					{
						SendLastMoveInGame(move);
					}
					else
					{
						CurrentGame_GenerateNextRoundGrid(move.RoundNumber, move.TimeStamp);
						SendLastMoveInRound(move, CurrentGame.GetRound(move.RoundNumber + 1));
					}
				}
				else
				{
					CurrentGame_GenerateNextRoundGrid(move.RoundNumber, move.TimeStamp);
				}
				CurrentGame_OnRoundEnded(move.RoundNumber);
				return;
			}
			// In a bot game the reply is played at once, inside this call; online the screen
			// switches to waiting for the opponent.
			if (CurrentGame.WaitingForOpponent)
			{
				if (CurrentGame.IsSinglePlayerGame)
				{
					SimulateBotMove(TurnNumber, CurrentRound.GridSnapshot);
				}
				else
				{
					selectionManager.selectionText.SetText("{0}'s TURN", CurrentGame.OpponentName);
					CurrentScreenState = GameScreenStates.WaitingForOpponent;
				}
			}
			if (CurrentGame.IsMultiPlayerGame)
			{
				SendMove(move);
			}
		}
	}

	/// <summary>
	/// Each send first records a pending event, so a later ack or revert can find it. End of turn
	/// is keyed by turn number, end of round by the new round number, and end of game by turn
	/// number. When offline, only the record is made.
	/// </summary>
	private void SendMove(MoveInfo move)
	{
		CurrentGame.AddPendingEvent(CustomEventCodes.EndOfTurn, move.TurnNumber);
		if (!photonManager.OfflineMode && !photonManager.SendMove(CurrentGame.Id, move))
		{
			Debug.LogErrorFormat("Move {0} not sent properly", move.Word);
		}
	}

	private void SendLastMoveInRound(MoveInfo move, GameRoundInfo newRound)
	{
		CurrentGame.AddPendingEvent(CustomEventCodes.EndOfRound, newRound.RoundNumber);
		if (!photonManager.OfflineMode && !photonManager.SendLastMoveInRound(CurrentGame.Id, move, newRound))
		{
			Debug.LogErrorFormat("Move {0} not sent properly", move.Word);
		}
	}

	private void SendLastMoveInGame(MoveInfo move)
	{
		CurrentGame.AddPendingEvent(CustomEventCodes.EndOfGame, move.TurnNumber);
		if (!photonManager.OfflineMode && !photonManager.SendLastMoveInGame(CurrentGame.Id, move))
		{
			Debug.LogErrorFormat("Move {0} not sent properly", move.Word);
		}
	}

	/// <summary>
	/// Starts a stored game by id; unknown ids are only logged.
	/// </summary>
	public void StartGame(string gameId)
	{
		GameInfo game = GamesListManager.GetGame(gameId);
		if (!game.IsNull())
		{
			StartGame(game);
		}
		else
		{
			Debug.LogErrorFormat("Trying to start a game not found {0}", gameId);
		}
	}

	/// <summary>
	/// Resumes only when the id matches the game on screen; other cases are logged and the screen
	/// stays Paused.
	/// </summary>
	internal void ResumePausedGame(string gameId)
	{
		if (string.IsNullOrEmpty(gameId))
		{
			Debug.LogError("GameId is null or empty.");
		}
		else if (string.IsNullOrEmpty(GamesListManager.CurrentGameId))
		{
			Debug.LogErrorFormat("CurrentGame is null when trying to resume from pause, expected GameId={0}", gameId);
		}
		else if (CurrentGame.Id.Equals(gameId))
		{
			CurrentGame_ResumePausedGame();
		}
		else
		{
			Debug.LogErrorFormat("GameMismatch: expected={0} != found={1}", gameId, CurrentGame.Id);
		}
	}

	/// <summary>
	/// A matching id ends the game on screen. A mismatch is logged and then handled like an id with
	/// no current game: the stored game is updated without changing the screen.
	/// </summary>
	public void OnOpponentResigned(string gameId)
	{
		if (string.IsNullOrEmpty(gameId))
		{
			Debug.LogError("GameId is null or empty.");
		}
		else
		{
			if (!string.IsNullOrEmpty(GamesListManager.CurrentGameId))
			{
				if (gameId.Equals(CurrentGame.Id))
				{
					CurrentGame_OnOpponentResigned();
					return;
				}
				Debug.LogErrorFormat("GameMismatch: expected={0} != found={1}", gameId, CurrentGame.Id);
			}
			GameInfo game = GamesListManager.GetGame(gameId);
			OnOpponentResigned(game);
		}
	}

	/// <summary>
	/// Always works on the stored game and does not stop the screen;
	/// CurrentGame_OnLocalPlayerResigned is the path that also ends the shown game.
	/// </summary>
	internal void OnLocalPlayerResigned(string gameId)
	{
		if (string.IsNullOrEmpty(gameId))
		{
			Debug.LogError("GameId is null or empty.");
		}
		else
		{
			GameInfo game = GamesListManager.GetGame(gameId);
			OnLocalPlayerResigned(game);
		}
	}

	/// <summary>
	/// A missing or different current game is logged, then the join is applied to the stored game.
	/// </summary>
	internal void OnOpponentJoined(string gameId, string opponentId, WordukenInfo[] wordukens, DateTime joinTime, string opponentName = "OPPONENT")
	{
		if (string.IsNullOrEmpty(gameId))
		{
			Debug.LogError("GameId is null or empty.");
			return;
		}
		if (string.IsNullOrEmpty(GamesListManager.CurrentGameId))
		{
			Debug.LogErrorFormat("CurrentGame is null! Expected GameId={0}", gameId);
		}
		else if (!CurrentGame.Id.Equals(gameId))
		{
			Debug.LogErrorFormat("GameMismatch: expected={0} != found={1}", gameId, CurrentGame.Id);
		}
		else
		{
			CurrentGame_OnOpponentJoined(opponentId, wordukens, joinTime, opponentName);
			return;
		}
		OnOpponentJoined(GamesListManager.GetGame(gameId), opponentId, wordukens, joinTime, opponentName);
	}

	internal void OnOpponentWordukenUsed(string gameId, WordukenInfo worduken)
	{
		if (string.IsNullOrEmpty(gameId))
		{
			Debug.LogError("GameId is null or empty.");
			return;
		}
		if (string.IsNullOrEmpty(GamesListManager.CurrentGameId))
		{
			Debug.LogErrorFormat("CurrentGame is null! Expected GameId={0}", gameId);
		}
		else if (!CurrentGame.Id.Equals(gameId))
		{
			Debug.LogErrorFormat("GameMismatch: expected={0} != found={1}", gameId, CurrentGame.Id);
		}
		else
		{
			CurrentGame.MarkWordukenAsUsed(worduken);
			return;
		}
		// Reached only when the use belongs to a game that is not on screen.
		GameInfo game = GamesListManager.GetGame(gameId);
		// GetGame returns null for a game that is not in the stored list.
		if (!game.IsNull())
		{
			game.MarkWordukenAsUsed(worduken);
		}
	}

	internal void OnOpponentMove(string gameId, MoveInfo move)
	{
		if (string.IsNullOrEmpty(GamesListManager.CurrentGameId))
		{
			Debug.LogErrorFormat("CurrentGame is null! Expected GameId={0}", gameId);
		}
		else if (!CurrentGame.Id.Equals(gameId))
		{
			Debug.LogErrorFormat("GameMismatch: expected={0} != found={1}", gameId, CurrentGame.Id);
		}
		else
		{
			CurrentGame_OnOpponentMove(move);
			return;
		}
		// For a game not on screen, the move is checked and stored without any replay or
		// animation.
		GameInfo game = GamesListManager.GetGame(gameId);
		if (game.IsNull() || game.OpponentNumber != move.PlayerNumber)
		{
			Debug.LogErrorFormat("Unexpected PlayerNumber, m=({0}) g=({1})", move, game);
			return;
		}
		if (!game.AddMove(move))
		{
			Debug.LogErrorFormat("Error adding last move in round, m=({0}) g=({1})", move, game);
		}
	}

	/// <summary>
	/// Same as the single-move form, but the round is also stored, and only if the move was
	/// accepted.
	/// </summary>
	internal void OnOpponentMove(string gameId, GameRoundInfo round, MoveInfo move)
	{
		if (string.IsNullOrEmpty(GamesListManager.CurrentGameId))
		{
			Debug.LogErrorFormat("CurrentGame is null! Expected GameId={0}", gameId);
		}
		else if (!CurrentGame.Id.Equals(gameId))
		{
			Debug.LogErrorFormat("GameMismatch: expected={0} != found={1}", gameId, CurrentGame.Id);
		}
		else
		{
			CurrentGame_OnOpponentMove(round, move);
			return;
		}
		GameInfo game = GamesListManager.GetGame(gameId);
		if (game.IsNull() || game.OpponentNumber != move.PlayerNumber)
		{
			Debug.LogErrorFormat("Unexpected PlayerNumber, m=({0}) g=({1})", move, game);
			return;
		}
		if (!(game.AddMove(move) && game.AddNewRound(round)))
		{
			Debug.LogErrorFormat("Error adding last move in round, m=({0}) g=({1})", move, game);
		}
	}

	/// <summary>
	/// Acks always look the game up by id, so the current game is not treated differently here.
	/// </summary>
	internal bool OnEventAck(string gameId, CustomEventCodes code, int filter = 0)
	{
		if (string.IsNullOrEmpty(gameId))
		{
			Debug.LogError("GameId is null or empty.");
			return false;
		}
		GameInfo game = GamesListManager.GetGame(gameId);
		return OnEventAck(game, code, filter);
	}

	/// <summary>
	/// A revert on the game on screen also redraws it; a revert on any other game changes only the
	/// stored data.
	/// </summary>
	internal bool RevertEvent(string gameId, CustomEventCodes code, int filter = 0)
	{
		if (string.IsNullOrEmpty(gameId))
		{
			Debug.LogError("GameId is null or empty.");
			return false;
		}
		if (!string.IsNullOrEmpty(GamesListManager.CurrentGameId) && gameId.Equals(CurrentGame.Id))
		{
			return CurrentGame_RevertEvent(code, filter);
		}
		GameInfo game = GamesListManager.GetGame(gameId);
		return RevertEvent(game, code, filter);
	}
}
