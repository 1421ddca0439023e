/*
 * Keeps the client-side record of one two-player word game of five rounds and fifteen turns, and
 * checks every change made to it. Moves enter through AddMove, which stores each move in its
 * round, updates the mover's peak, multiplier and score, advances TurnNumber by the mover's number
 * and then derives the next State. Rounds enter through AddNewRound, which builds each round's
 * grid from the previous one. The State and TurnNumber setters take a value only when
 * IsStateTransitionAllowed or IsTurnNumberUpdateAllowed approve it, so the order of those
 * assignments matters. The dictionary constructor rebuilds the same state by replaying rounds and
 * moves through these methods, and events sent to the server wait in a pending list until they are
 * acknowledged or undone by RevertEvent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class GameInfo : GameBaseInfo  
{
    /// <summary>
    /// Key passed to OnPropertyChanged when RoundNumber changes; the other upper-case string
    /// constants below play the same role for their own values.
    /// </summary>
    public const string ROUND_NUMBER = "ROUND";
    /// <summary>
    /// Zero-based index of the current round. RevertEvent writes it directly, which bypasses the
    /// setter's check and raises no notification.
    /// </summary>
    private int roundNumber;
    public int RoundNumber
    {
        get { return roundNumber; }
        // Only a strictly larger value is taken: with roundNumber 2, setting 2 or 1 is ignored
        // with a warning, while setting 3 stores it and raises ROUND_NUMBER. Once the stored value
        // exceeds 5, every later set is ignored.
        protected set
        {
            if (roundNumber >= value || roundNumber > 5)
            {
                Debug.LogWarningFormat("Ignored new value, roundNumber={0} >= value={1}, gameId={2}",
                    roundNumber, value, Id);
                return;
            }
            roundNumber = value;
            OnPropertyChanged(ROUND_NUMBER);
        }
    }

    public const string GAME_STATE = "STATE";
    /// <summary>
    /// Backing field of State. RevertEvent writes it directly, so those writes skip
    /// IsStateTransitionAllowed and raise no notification.
    /// </summary>
    private GameStates state;
    
    public const string TURN_NUMBER = "TURN";
    /// <summary>
    /// Counts turns from 0 to 15, three per round: a move by player 1 adds 1 and a move by player 2
    /// adds 2, so after both players move in round r the value is 3r+3. Only the setter and
    /// RevertEvent change it.
    /// </summary>
    private int turnNumber;
    /// <summary>
    /// Five slots indexed by zero-based round number, created on first read through GameRounds.
    /// </summary>
    private GameRoundInfo[] gameRounds;
    /// <summary>
    /// Index 0 holds player 1 and index 1 holds player 2. The dictionary constructor fills them, or
    /// GetPlayerInfo creates them on demand.
    /// </summary>
    private PlayerInGameInfo[] playersInfo;
    public const string OPPONENT_ID = "OPPONENT_ID";
    public const string CACHED_EVENTS = "CACHED_EVENTS";

    /// <summary>
    /// playerNumber must be 1 or 2, because assigning LocalPlayer.Id goes through GetPlayerInfo,
    /// which creates that player's slot. State, turn and round stay at their defaults.
    /// </summary>
    public GameInfo(int playerNumber)
    {   
        LocalPlayerNumber = playerNumber;
        LocalPlayer.Id = PlayFabLogic.PlayFabId;
        LastUpdatedTimeStamp = System.DateTime.UtcNow;
    }

    //Note: gameId here is the same as Game.Id of the server
    public GameInfo(IDictionary<string, object> data, string gameId)
    {
        // Reads server data by short keys: gt game type, s state, pn local player number, l
        // language, ts creation time, rg region, a actors, r rounds. Only Random and Challenge
        // games whose state lies from UnmatchedPlaying up to, but not including, P1Resigned in
        // enum order are rebuilt. Any other input logs an error and returns early, leaving the
        // remaining fields at their defaults.
        Id = gameId;
        GameType = (GameTypes)Convert.ToInt32(data["gt"]);
        if (GameType != GameTypes.Random && GameType != GameTypes.Challenge)
        {
            Debug.LogErrorFormat("Unexpected unhandled game type {0}", GameType);
            return;
        }

        // The received state is set aside. Rounds and moves are replayed first so that AddMove
        // derives the state itself, and the received value is compared only at the end.
        var newState = (GameStates)Convert.ToInt32(data["s"]);
        if (newState < GameStates.UnmatchedPlaying || newState >= GameStates.P1Resigned)
        {                    
            Debug.LogErrorFormat("Unexpected unhandled new game state {0}", newState);
            return;
        }
           
        LocalPlayerNumber = Convert.ToInt32(data["pn"]);
        Language = (Languages)Convert.ToInt32(data["l"]);
        CreationTime = (data["ts"] as string).ToDateTime();
        LastUpdatedTimeStamp = CreationTime;
        Region = data["rg"] as string;
            
        IList playerActors = data["a"] as IList;
        // Player 1 is always built from the first actor entry. How the second slot is filled
        // depends on whether an opponent was ever matched.
        playersInfo = new PlayerInGameInfo[2];
        Debug.Log("type of tmp " + playerActors.GetType());
        var actorInfo = playerActors[0] as IDictionary<string, object>;
        playersInfo[0] = new PlayerInGameInfo(actorInfo, 1);
        
        //Game was never matched with an opponent
        if (newState == GameStates.UnmatchedWaiting || newState == GameStates.UnmatchedPlaying)
        {
            // In an unmatched challenge the invited player is already known, so only their id is
            // read from the second actor. An unmatched random game gets an empty player 2 slot.
            if (GameType == GameTypes.Challenge)
            {
                actorInfo = playerActors[1] as IDictionary<string, object>;
                playersInfo[1] = new PlayerInGameInfo(actorInfo["id"] as string, 2);
            }
            else
            {
                playersInfo[1] = new PlayerInGameInfo(2);
            }
            // From Undefined this passes only at turn 0, and only for local player 1 or for local
            // player 2 of a challenge. Otherwise the guard logs it and State stays Undefined.
            State = GameStates.UnmatchedPlaying;
        }
        else
        {
            actorInfo = playerActors[1] as IDictionary<string, object>;
			playersInfo[1] = new PlayerInGameInfo(actorInfo, 2);
            // From Undefined, Playing is accepted when the local player is 2, the game is
            // practice, or the opponent slot now has an id.
            State = GameStates.Playing;
        }
                   
        IList rounds = data["r"] as IList;
        // Each round is stored before its moves so that AddMove finds the round it targets. For
        // rounds after 0, AddNewRound also raises RoundNumber and tries to set State to Playing.
        for (int i = 0; i < rounds.Count; i++)
        {
            var roundData = rounds[i] as IDictionary<string, object>;            
            GameRoundInfo round = new GameRoundInfo(this, roundData);
            // A refused round, such as one that already has a grid, stops the replay here and
            // leaves the later rounds unloaded.
            if (!AddNewRound(round))
            {
                Debug.LogErrorFormat("Error adding round {1} to game {0}", this, round);
                return;
            }

            // The moves entry holds two dictionaries, player 1's first. An empty dictionary means
            // that player has no move in this round.
            if (roundData.ContainsKey("m"))
            {
                var moves = roundData["m"] as IList;
                var moveP1 = moves[0] as IDictionary<string, object>;
                var moveP2 = moves[1] as IDictionary<string, object>;

                if (moveP1.Count == 0 && moveP2.Count == 0)
                {
                    continue;
                }
                // When only one move is present it is replayed alone, and AddMove turns the state
                // into that player's waiting state.
                if (moveP1.Count > 0 && moveP2.Count == 0)
                {
                    AddMove(new MoveInfo(1, moveP1));
                }
                else if (moveP1.Count == 0 && moveP2.Count > 0)
                {
                    AddMove(new MoveInfo(2, moveP2));
                }
                else
                {
                    var move1 = new MoveInfo(1, moveP1);
                    var move2 = new MoveInfo(2, moveP2);

                    // A move's TurnNumber is the turn count after it was made. In round i = 1,
                    // move1 at 4 and move2 at 5 mean both players moved from turn 3 without seeing
                    // each other, so they are replayed in time order, and AddMove then detects the
                    // pair and sets Blocked.
                    if (move1.TurnNumber == i * 3 + 1 && move2.TurnNumber == i * 3 + 2)
                    {
                        if (move1.TimeStamp < move2.TimeStamp)
                        {
                            AddMove(move1);
                            AddMove(move2);
                        }
                        else
                        {
                            AddMove(move2);
                            AddMove(move1);
                        }
                    }
                    else if (move1.TurnNumber == i * 3 + 1 && move2.TurnNumber == (i + 1) * 3)
                    {
                        AddMove(move1);
                        AddMove(move2);
                    }
                    else if (move2.TurnNumber == i * 3 + 2 && move1.TurnNumber == (i + 1) * 3)
                    {
                        AddMove(move2);
                        AddMove(move1);
                    }
                    else
                    {
                        Debug.LogErrorFormat("Unexpected unhandled situation move1 {0} move2 {1} game {2} round {3}",
                            move1, move2, this, round);
                    }
                }
            }
        }

        //If was different, this means we missed an event while offline
        if (State != newState)
        {
            // The assignment still goes through IsStateTransitionAllowed. If the guard rejects the
            // received state, it is only logged and the reconstructed state is kept.
            Debug.LogWarningFormat("State reconstructed {0} != received {1}", State.Stringify(false),
                newState.Stringify(false));
            State = newState;
        }
    }

    #region -- PROPERTIES -----------------------------------------------------
	
    public GameTypes GameType
    {
        get; set;
    }

    public GameStates State
    {
        get { return state; }
        set
        {
            // Assigning the current value, or any pair the guard rejects, leaves state unchanged.
            // Only an accepted change raises GAME_STATE.
            if (IsStateTransitionAllowed(state, value))
            {
                state = value;
                OnPropertyChanged (GAME_STATE);
            }
        }
    }

    public int TurnNumber
    {
        get
        {
            return turnNumber;
        }
        protected set
        {
            // The guard reads the current State, so callers must update TurnNumber before they
            // change State, as AddMove does.
            if (IsTurnNumberUpdateAllowed(turnNumber, value))
            {
                turnNumber = value;
                OnPropertyChanged(TURN_NUMBER);
            }
        }
    }

    /// <summary>
    /// Timestamp of last round creation, use to calculate round's timeout
    /// </summary>
    /// <value>The last timestamp.</value>
    public System.DateTime LastRoundTimeStamp
    {
        get
        {
            // Only a warning is logged here; a missing round reads as the default time, as a
            // missing timestamp does.
            if ((CurrentRound == null) || (CurrentRound.CreationTime == default(System.DateTime)))
            {
                Debug.LogWarningFormat("LastRoundTimeStamp not found. This should not happen again.");
            }   
            return CurrentRound == null ? default(System.DateTime) : CurrentRound.CreationTime;
        }
    }
     
    public GameRoundInfo[] GameRounds
    {
        get
        {
            // The five slots are created on first read, so reads through this property never see
            // null.
            if (gameRounds == null)
            {
                gameRounds = new GameRoundInfo[5];
            }
            return gameRounds;
        }
    }

    public GameRoundInfo CurrentRound
    {
        get
        {
            // Gives null, with an error logged by GetRound, when RoundNumber falls outside the
            // five slots.
            return GetRound(RoundNumber);
        }
    }

    /// <summary>
    /// Holds 1 or 2; every Local and Opponent property below resolves through it.
    /// </summary>
    public int LocalPlayerNumber
    {
        get; protected set;
    }
   
    public PlayerInGameInfo LocalPlayer
    {
        get
        {
            return GetPlayerInfo(LocalPlayerNumber);
        }
    }

    /// <summary>
    /// This and the other Local and Opponent score, multiplier, worduken and peak properties pass
    /// straight through to the PlayerInGameInfo from GetPlayerInfo, which creates it on first
    /// access. None of them raises a change notification.
    /// </summary>
    public int LocalPlayerScore
    {
        get
        {
            return LocalPlayer.Score;
        }
        set
        {
            LocalPlayer.Score = value;
        }
    }

    public int LocalPlayerMultiplier
    {
        get
        {
            return LocalPlayer.Multiplier;
        }
        set
        {
            LocalPlayer.Multiplier = value;
        }
    }

    public WordukenInfo[] LocalPlayerWordukens
    {
        get
        {
            return LocalPlayer.Wordukens;
        }
        set
        {
            LocalPlayer.Wordukens = value;
        }
    }

    public int LocalPlayerPeak
    {
        get
        {
            return LocalPlayer.Peak;
        }
        set
        {
            LocalPlayer.Peak = value;
        }
    }

    public string OpponentId
    {
        get
        {
            if (Opponent == null)
            {
                return string.Empty;
            }
            return Opponent.Id;
        }
        set
        {
            // The id is written only when the value is non-empty and differs from the local
            // player's id. Each rejection logs a warning and leaves both the id and the listeners
            // untouched.
            if (Opponent == null)
            {
                Debug.LogWarning("Opponent is null");
                return;
            }
            if (string.IsNullOrEmpty(value))
            {
                Debug.LogWarningFormat("Trying to set OppnentId to null or empty in Game:{0}", Id);
                return;
            }
            if (value.Equals(LocalPlayer.Id))
            {
                Debug.LogWarningFormat("Trying to set OpponentId to LocalPlayerId ({1}) in Game:{0}", Id, LocalPlayer.Id);
                return;
            }
            Opponent.Id = value;
            OnPropertyChanged(OPPONENT_ID);
        }
    }

    public string OpponentName
    {
        get
        {
            // Practice games return a fixed name, and a game without an opponent id returns a
            // placeholder. Otherwise the name comes from ProfileManager, with the same placeholder
            // as the fallback.
            if (GameType == GameTypes.Practice)
            {
                return "SOLDARO";
            }
            if (OpponentId.IsNullOrEmpty())
            {
                return "OPPONENT";
            }
            return Singleton<ProfileManager>.Instance.GetProfile(OpponentId, "OPPONENT", true).PlayerName;
        }
    }

    public int OpponentNumber
    {
        get
        {
            // Maps 1 to 2 and 2 to 1.
            return 3 - LocalPlayerNumber;            
        }
    }

    public PlayerInGameInfo Opponent
    {
        get
        {
            return GetPlayerInfo(OpponentNumber);
        }
    }

    public int OpponentPeak
    {
        get
        {
            return Opponent.Peak;
        }
        set
        {
            Opponent.Peak = value;
        }
    }

    public int OpponentScore
    {
        get
        {
            return Opponent.Score;
        }
        set
        {
            Opponent.Score = value;
        }
    }

    public int OpponentMultiplier
    {
        get
        {
            return Opponent.Multiplier;
        }
        set
        {
            Opponent.Multiplier = value;
        }
    }

    public WordukenInfo[] OpponentWordukens
    {
        get
        {
            return Opponent.Wordukens;
        }
        set
        {
            Opponent.Wordukens = value;
        }
    }

    #endregion -- PROPERTIES ------------------------------------------------

    public override string ToString ()
	{
		return string.Format("GameId={0} State={1} Turn#={2} Round#={3} LocalActorNr={4}", Id, State.Stringify(false), TurnNumber, RoundNumber, LocalPlayerNumber);
	}

    #region -- GETTERS --------------

    public GameRoundInfo GetRound(int number)
    {
        // Valid numbers are 0 to 4. Any other number logs an error and returns null, which
        // GetMove(int, int) and AddMove check for.
        if ((number < 0) || (number >= GameRounds.Length))
        {
            Debug.LogErrorFormat("GameInfo.GetRound(): {0} is out of bounds", number);
            return null;
        }
        if (GameRounds == null)
        {
            Debug.LogError("GameInfo.GetRound(): GameRounds == null");
            return null;
        }
        return GameRounds[number];
    }

    public MoveInfo GetMove(int turn)
    {
        // Finds the move that produced a given turn count. A turn of 1 modulo 3 can only come from
        // player 1 opening a round, and 2 only from player 2 opening it. A turn of 0 modulo 3
        // closes the round and may belong to either player: for turn 6, player 1's move is taken
        // if its TurnNumber is 6, otherwise player 2's.
        int roundNr = Utils.TurnToRound(turn);
        int actorNr = turn % 3;

        MoveInfo result;
        if (actorNr == 0)
        {
            // turn ended round
            actorNr = 1;
            result = GetRound(roundNr).GetMove(actorNr);
            if (result.IsNull() || (result.TurnNumber != turn))
            {
                result = GetRound(roundNr).GetMove(2);
            }
        }
        else
        {
            result = GetRound(roundNr).GetMove(actorNr);
        }

        return result;
    }

    public MoveInfo GetMove(int roundNr, int playerNumber)
    {
        // Returns null when the round number is out of range or its slot is empty; otherwise the
        // move the round holds for that player.
        GameRoundInfo round = GetRound(roundNr);
        if (round.IsNull())
        {
            return null;
        }
        return round.GetMove(playerNumber);
    }

    #endregion -- GETTERS ------------------------

    #region -- SETTERS ------------------------

    public bool CanPlay(int playerNumber)
    {
        // Either player may play while State is Playing. P2Waiting + 1 - playerNumber gives
        // P2Waiting for player 1 and the state just before it for player 2, so each player may
        // also play while the other waits. Only player 1 may play in UnmatchedPlaying, before an
        // opponent has joined.
        return (State == GameStates.Playing) 
            || (State == GameStates.P2Waiting + 1 - playerNumber)
            || (playerNumber == 1 && State == GameStates.UnmatchedPlaying);
    }

    public bool AddMove(MoveInfo move)
    {
        // Rejects a null move, a turn outside 1 to 15, a player outside 1 and 2, a move already
        // stored for that round and player, a player who cannot play in the current State, and a
        // missing round or move array. Each rejection returns false with nothing changed.
        if (move.IsNull())
        {
            Debug.LogErrorFormat("Move is null, game={0}", Id);
            return false;
        }
        if (move.TurnNumber > 15 || move.TurnNumber <1)
        {
            Debug.LogErrorFormat("Unexpected TurnNumber, {0}, GameId={1}", move, Id);
            return false;
        }
        if (move.PlayerNumber < 1 || move.PlayerNumber > 2)
        {
            Debug.LogErrorFormat("Unexpected PlayerNumber, {0}, GameId={1}", move, Id);
            return false;
        }

        // A repeated move returns false here. It is logged as an error only when its content
        // differs from the stored move.
        if (IsMoveAlreadySaved(move))
        {
            return false;
        }

        if (!CanPlay(move.PlayerNumber))
        {
            Debug.LogErrorFormat("Move not allowed at this state: move=({0}), game=({1})", move, this);
            return false;
        }

        GameRoundInfo round = GetRound(move.RoundNumber);
        if (round.IsNull())
        {
            Debug.LogErrorFormat("RoundInfo of round# {0} is null. Game {1}.", move.RoundNumber, this);
            return false;
        }
        if (round.Moves.IsNull())
        {
            Debug.LogErrorFormat("RoundInfo.Moves of round# {0} is null. Game {1}.", move.RoundNumber, this);
            return false;
        }

        // Moves are stored by player, so slot 0 is player 1 and slot 1 is player 2.
        int playerIndex = move.PlayerNumber - 1;
        round.Moves[playerIndex] = move;

        // A Shuffler move keeps its own GridSnapshot; every other move takes the grid the round
        // started with.
        if (move.WordukenUsed != WordukenType.Shuffler)
        {
            move.GridSnapshot = round.GridSnapshot;
        }

        // Update scores:
        PlayerInGameInfo playerInfo = playersInfo[playerIndex];
        // The before-values are copied first, so the move records the player's standing before its
        // own effect.
        move.MultiplierBeforeMove = playerInfo.Multiplier;
        move.PeakBeforeMove = playerInfo.Peak;
        move.ScoreBeforeMove = playerInfo.Score;
        // Evaluate the effect of your move on the Current score:
        if (playerInfo.Peak == 0)
        {
            // Peak is the bar the next word must reach. The first move only sets it: LettersValue
            // 7 gives Peak 8 and leaves the multiplier alone. A later LettersValue of 9 reaches
            // the bar, so Peak becomes 10 and the multiplier rises by one; a LettersValue of 6
            // would change neither.
            playerInfo.Peak = move.LettersValue +1;
        }
        else if (playerInfo.Peak <= move.LettersValue)
        {
            playerInfo.Peak = move.LettersValue + 1;
            playerInfo.Multiplier++;
        }
        // An Incrementor worduken raises the multiplier once more, on top of any rise from
        // reaching the peak. MultiplierAfterMove records the combined value.
        if (move.WordukenUsed == WordukenType.Incrementor)
        {
            playerInfo.Multiplier++;
        }
        move.MultiplierAfterMove = playerInfo.Multiplier;
        playerInfo.Score += move.TotalScore;

        // The game's last update time follows the move's own timestamp, not the clock.
        LastUpdatedTimeStamp = move.TimeStamp;

        // Update Game State
        TurnNumber += move.PlayerNumber;
        
        // TurnNumber was advanced just above, before State, because its guard reads the current
        // State; if the guard refuses, the turn stays put but the move remains stored. At turn 15
        // the scores pick the result: EndedP1Won - 1 + PlayerNumber is the mover's win, and 3 -
        // PlayerNumber selects the other player's.
        if (Finished)
        {
            if (playerInfo.Score > playersInfo[1 - playerIndex].Score)
            {
                State = GameStates.EndedP1Won - 1 + move.PlayerNumber;
            }
            else if (playerInfo.Score < playersInfo[1 - playerIndex].Score)
            {
                State = GameStates.EndedP1Won - 1 + (3 - move.PlayerNumber);
            }
            else
            {
                State = GameStates.EndedDraw;
            }
        }
        else if (RoundNumber == move.RoundNumber && TurnNumber - move.PlayerNumber + move.TurnNumber ==
            (2*RoundNumber +1)*3)
        {
            // TurnNumber - PlayerNumber is the turn before this move. In the current round r,
            // adding the move's own TurnNumber gives 6r+3 when both players moved from the same
            // starting turn. In round 0, with turn 1 after player 1, a player 2 move carrying
            // TurnNumber 2 gives 1 + 2 = 3, so the round becomes Blocked.
            State = GameStates.Blocked;
        }
        else if (!RoundHasEnded)
        {
            // While the round is still open, State is offset by the mover's number, turning
            // Playing into that player's waiting state. Once the round is complete, State is left
            // for AddNewRound to set to Playing.
            State = State + move.PlayerNumber;
        }            
        return true;
    }

    private bool IsMoveAlreadySaved(MoveInfo move)
    {
        if (move.IsNull())
        {
            Debug.LogErrorFormat("Move is null, GameId={0}", Id);
            return false;            
        }

        // Any stored move for the same round and player makes this return true, whether or not it
        // equals the new one.
        MoveInfo alreadySavedMove = GetMove(move.RoundNumber, move.PlayerNumber);
        if (alreadySavedMove.IsNull())
        {
            return false;
        }
        
        if (!move.Equals(alreadySavedMove))
        {
            Debug.LogErrorFormat("Received move ({0}) != saved ({1}), Game={2}", move, 
                alreadySavedMove, this);
        }
        return true;
    }

    private bool IsRoundAlreadySaved(int roundNumber)
    {
        // A round counts as saved only when it is not after the current round and already has a
        // non-empty grid. A slot holding a round without a grid can therefore be replaced.
        if (roundNumber <= RoundNumber && !GetRound(roundNumber).IsNull() 
            && !GetRound(roundNumber).GridSnapshot.IsNullOrEmpty())
        {
            return true;
        }
        return false;
    }

    public void AddNewRound(int newRoundNumber, DateTime timestamp, TileInfo[] newTiles)
    {
        // The round is registered before its grid is built, and nothing is built when
        // AddNewRound(GameRoundInfo) refuses it.
        GameRoundInfo newRound = new GameRoundInfo();
                
        newRound.LocalPlayerNumber = LocalPlayerNumber;
        newRound.OpponentNumber = OpponentNumber;
        newRound.CreationTime = timestamp;
        newRound.RoundNumber = newRoundNumber;


        if (AddNewRound(newRound))
        {
            // Round 0 has no earlier grid, so the incoming tiles become the whole grid and
            // ChangedTiles is the snapshot array itself.
            if (newRoundNumber == 0)
            {
                // A short first round is only logged; its tiles are still copied.
                if (newTiles.Length < GameConstants.GridSize)
                {
                    Debug.LogError("First round should be whole !");
                }

                //Deep copy of grid 
                newRound.GridSnapshot = Utils.Copy(newTiles);

                //Changed tiles are all new tiles in this case
                newRound.ChangedTiles = newRound.GridSnapshot;
            }
            else
            {
                // The previous round's grid is the base, so this round depends on the previous
                // round having been added first.
                GameRoundInfo previousRound = GetRound(newRoundNumber - 1);                

                //Deep copy of previous grid 
                newRound.GridSnapshot = Utils.Copy(previousRound.GridSnapshot);
                // ChangedTiles has one entry per incoming tile, in the order of newTiles. With
                // three tiles at flat indices 4, 10 and 22, only those three grid positions get
                // the new letter and color, and ChangedTiles has length 3.
                newRound.ChangedTiles = new TileInfo[newTiles.Length];
                
                //Update new grid with new tile infos
                for (int i = 0; i < newTiles.Length; i++)
                {
                    int index = newTiles[i].FlatIndex;
                    newRound.GridSnapshot[index].ColorIndex = newTiles[i].ColorIndex;
                    newRound.GridSnapshot[index].Letter = newTiles[i].Letter;

                    //Changed Tiles are tiles that were changed from previous grid
                    newRound.ChangedTiles[i] = newRound.GridSnapshot[index];
                }
            }
        }  
    }

    internal bool AddNewRound(GameRoundInfo newRound)
    {
        // Accepts round numbers 0 to 4 that are not already saved and stores the round in its
        // slot. For rounds after 0 it also raises RoundNumber and sets State to Playing, and
        // whether that state change takes effect is up to IsStateTransitionAllowed. Round 0
        // changes neither value, and a refused state change does not alter the return value.
        int roundNumber = newRound.RoundNumber;
        if (roundNumber < 0 || roundNumber >= 5)
        {
            Debug.LogErrorFormat("Wrong RoundNumber {0}. Game {1} LocalPlayer {2} ({3}).", roundNumber, Id, LocalPlayer.Id, LocalPlayerNumber);
            return false;    
        }
        if (IsRoundAlreadySaved(roundNumber))
        {
            return false;
        }
        GameRounds[roundNumber] = newRound;
        if (roundNumber > 0)
        {
            RoundNumber = roundNumber;
            State = GameStates.Playing;
        }
        return true;
    }

    public PlayerInGameInfo GetPlayerInfo(int actorNr)
    {
        // actorNr must be 1 or 2, mapping to slots 0 and 1. A missing array or slot is created on
        // demand, so a valid number never yields null.
        if (playersInfo == null)
        {
            playersInfo = new PlayerInGameInfo[2];
        }

        if (playersInfo[actorNr - 1] == null)
        {
            playersInfo[actorNr - 1] = new PlayerInGameInfo(actorNr);
        }

        return playersInfo[actorNr - 1];
    }    

    #endregion -- SETTERS ------------------------

    #region -- TEMPORARY FLAGS --------------

    public bool BothPlayersJoined
    {
        get
        {
            // Returns false for the six listed states and true for all others. The resign handlers
            // use it to choose between a resignation and a cancellation.
            switch(State)
            {
                case GameStates.Undefined:
                case GameStates.MatchmakingTimedOut:
                case GameStates.UnmatchedPlaying:
                case GameStates.UnmatchedWaiting:
                case GameStates.P1Canceled:
                case GameStates.P2Rejected:
                    return false;   
                default:
                    return true;
            }
        }
    }

    public bool IsSinglePlayerGame
    {
        get
        {
            return GameType == GameTypes.Practice;
        }
    }

    public bool IsMultiPlayerGame
    {
        get
        {
            // Relies on enum order: every game type declared after Practice counts as multiplayer.
            return GameType > GameTypes.Practice;
        }
    }

    #endregion -- TEMPORARY FLAGS ------------

    #region -- DYNAMIC FLAGS --------------

    public bool Finished
    {
        get
        {
            // Five rounds of three turns each end at turn 15.
            return TurnNumber == 15;
        }
    }

    public bool RoundHasEnded
    {
        get
        {
            // A round has ended at a nonzero multiple of 3, except when the game is Blocked, even
            // though a blocked round also sits at such a turn.
            return (TurnNumber != 0) && (TurnNumber % 3 == 0) && (!IsBlocked);
        }
    }

    internal void OnOpponentJoined(string opponentId, WordukenInfo[] wordukenInfos, DateTime joinTime)
    {        
        // Offsets State by two enum positions before recording the opponent, and that change still
        // passes the transition guard. Round 0's creation time becomes the join time, which
        // LastRoundTimeStamp, and so both timeouts, measure from.
        State = State + 2;

        OpponentId = opponentId;
        OpponentWordukens = wordukenInfos;
        GetRound(0).CreationTime = joinTime;
    }

	public bool WaitingForOpponent
	{
		get
		{
			// True when the opponent may play and the local player may not, or while an unmatched
			// game waits after player 1's first move.
			return ((!LocalPlayerCanPlay) && OpponentCanPlay) || State == GameStates.UnmatchedWaiting ;
		}
	}

    public bool LocalPlayerCanPlay
    {
        get
        {
            return CanPlay(LocalPlayerNumber);
        }
    }

    public bool OpponentCanPlay
    {
        get
        {
            return CanPlay(OpponentNumber);
        }
    }

    public bool IsBlocked
    {
        get
        {
            return State == GameStates.Blocked;
        }
    }

    /// <summary>
    /// Marks the worduken as used.
    /// </summary>
    /// <returns>the Worduken that was found to be used or null if something went wrong</returns>
    /// <param name="info">WordukenInfo.</param>
    public WordukenInfo MarkWordukenAsUsed(WordukenInfo info)
    {        
        // Checks that the owner is 1 or 2 and the index is below GameConstants.WordukenMaxCount,
        // then looks up the owner's worduken. It returns null for a missing array, an index past
        // the array's end, a type mismatch or a worduken already used. Otherwise it stamps the
        // stored worduken with info.Turn when info is already marked used, or with the current
        // TurnNumber, and returns that stored instance.
        int index = info.Index;
        int owner = info.OwnerNr;
        if (owner < 1 || owner > 2)
        {
            Debug.LogErrorFormat("Wrong WordukenInfo.ActorNr {0}", owner);
            return null;
        }
        if (index < 0 || index >= GameConstants.WordukenMaxCount)
        {
            Debug.LogErrorFormat("Wrong WordukenInfo.WordukenIndex {0}", index);
            return null;
        }

        var wordukens = GetPlayerInfo(owner).Wordukens;
        if (wordukens == null || index >= wordukens.Length)
        {
            return null;
        }

        var worduken = wordukens[index];
        if (worduken.Type != info.Type)
        {
            Debug.LogWarningFormat("Worduken type mismatch");
            return null;
        }
        if (worduken.Used)
        {
            Debug.LogWarningFormat("Worduken already used");
            return null;
        }
        if (info.Used)
        {
            worduken.Turn = info.Turn;
        }
        else
        {
            worduken.Turn = TurnNumber;
        }
        return worduken;
    }
    #endregion -- DYNAMIC FLAGS ---------------

    #region -- STATES CHECK --------------

    /// <summary>
    /// Determines whether the state transition is legal or not.
    /// </summary>
    /// <returns><c>true</c> if state transition is legal, false otherwise <c>false</c>.</returns>
    /// <param name="fromState">From state.</param>
    /// <param name="toState">To state.</param>
    private bool IsStateTransitionAllowed(GameStates fromState, GameStates toState)
    {
        // Repeating the current state is refused without a log entry, while every other refusal is
        // logged as an error. Only the pairs listed below can pass, each under its own turn
        // condition.
        if (fromState == toState)
        {
            return false;
        }
        var isAllowed = false;
        switch (fromState)
        {
            case GameStates.Undefined:
                switch (toState)
                {
                    // An unmatched game can start only at turn 0, for player 1 or for player 2 of
                    // a challenge.
                    case GameStates.UnmatchedPlaying:
                        isAllowed = TurnNumber == 0
                        && (LocalPlayerNumber == 1
                            || (LocalPlayerNumber == 2 && GameType == GameTypes.Challenge));
                        break;
                    case GameStates.Playing:
                        isAllowed = LocalPlayerNumber == 2
                        || GameType == GameTypes.Practice
                        || !string.IsNullOrEmpty(OpponentId);
                        break;
                }
                break;
            case GameStates.UnmatchedPlaying:
                switch (toState)
                {
                    // Leaving the unmatched start needs turn 0, except UnmatchedWaiting, which
                    // needs turn 1 after player 1's first move. A matchmaking timeout also needs
                    // the time since the current round's creation to reach
                    // GameConstants.MatchmakingTimeout.
                    case GameStates.Playing:
                    case GameStates.P1Canceled:
                        isAllowed = TurnNumber == 0;
                        break;
                    case GameStates.MatchmakingTimedOut:
                        isAllowed = TurnNumber == 0 && MatchmakingTimeoutExpired();
                        break;
                    case GameStates.P2Rejected:
                        isAllowed = TurnNumber == 0 && GameType == GameTypes.Challenge;
                        break;
                    case GameStates.UnmatchedWaiting:
                        isAllowed = TurnNumber == 1;
                        break;
                }
                break;
            case GameStates.UnmatchedWaiting:
                switch (toState)
                {
                    // After player 1's unmatched first move the same exits apply at turn 1, with
                    // P1Waiting taken once an opponent joins.
                    case GameStates.P1Canceled:
                    case GameStates.P1Waiting:
                        isAllowed = TurnNumber == 1;
                        break;
                    case GameStates.MatchmakingTimedOut:
                        isAllowed = TurnNumber == 1 && MatchmakingTimeoutExpired();
                        break;
                    case GameStates.P2Rejected:
                        isAllowed = TurnNumber == 1 && GameType == GameTypes.Challenge;
                        break;
                }
                break;
            case GameStates.Playing:
                switch (toState)
                {
                    // From Playing the waiting state must match the mover: turn 4 (4 % 3 = 1)
                    // allows P1Waiting and turn 5 allows P2Waiting. Resignations and round
                    // timeouts are allowed only at a round boundary, and each timeout result must
                    // agree with the scores, index 0 being player 1.
                    case GameStates.P1Waiting:
                        isAllowed = TurnNumber % 3 == 1;
                        break;
                    case GameStates.P2Waiting:
                        isAllowed = TurnNumber % 3 == 2;
                        break;
                    case GameStates.P1Resigned:
                    case GameStates.P2Resigned:
                        isAllowed = TurnNumber % 3 == 0;
                        break;
                    case GameStates.TimedOutDraw:
                        isAllowed = TurnNumber % 3 == 0 && playersInfo[1].Score == playersInfo[0].Score 
                            && RoundTimeoutExpired();
                        break;
                    case GameStates.TimedOutP1Won:
                        isAllowed = TurnNumber % 3 == 0 && playersInfo[1].Score < playersInfo[0].Score 
                            && RoundTimeoutExpired();
                        break;
                    case GameStates.TimedOutP2Won:
                        isAllowed = TurnNumber % 3 == 0 && playersInfo[1].Score > playersInfo[0].Score
                            && RoundTimeoutExpired();
                        break;
                }
                break;
            case GameStates.P1Waiting:
                switch (toState)
                {
                    // With player 1's move counted, turn 15 ends the game with the result the
                    // scores give, and a lower multiple of 3 returns to Playing or Blocked.
                    // Resignation needs a turn of 1 modulo 3, and a timeout can only award player
                    // 1.
                    case GameStates.EndedDraw:
                        isAllowed = TurnNumber == 15 && playersInfo[1].Score == playersInfo[0].Score;
                        break;
                    case GameStates.EndedP1Won:
                        isAllowed = TurnNumber == 15 && playersInfo[1].Score < playersInfo[0].Score;
                        break;
                    case GameStates.EndedP2Won:
                        isAllowed = TurnNumber == 15 && playersInfo[1].Score > playersInfo[0].Score;
                        break;
                    case GameStates.Playing:
                    case GameStates.Blocked:
                        isAllowed = TurnNumber < 15 && TurnNumber % 3 == 0;
                        break;
                    case GameStates.P1Resigned:
                    case GameStates.P2Resigned:
                        isAllowed = TurnNumber % 3 == 1;
                        break;
                    case GameStates.TimedOutP1Won:
                        isAllowed = TurnNumber % 3 == 1 && RoundTimeoutExpired();
                        break;
                }
                break;
            case GameStates.P2Waiting:
                switch (toState)
                {
                    // Mirror of P1Waiting for player 2: resignation and timeout need a turn of 2
                    // modulo 3, and only player 2 can win by timeout.
                    case GameStates.EndedDraw:
                        isAllowed = TurnNumber == 15 && playersInfo[1].Score == playersInfo[0].Score;
                        break;
                    case GameStates.EndedP1Won:
                        isAllowed = TurnNumber == 15 && playersInfo[1].Score < playersInfo[0].Score;
                        break;
                    case GameStates.EndedP2Won:
                        isAllowed = TurnNumber == 15 && playersInfo[1].Score > playersInfo[0].Score;                        
                        break;
                    case GameStates.Playing:
                    case GameStates.Blocked:
                        isAllowed = TurnNumber < 15  && TurnNumber % 3 == 0;
                        break;
                    case GameStates.P1Resigned:
                    case GameStates.P2Resigned:
                        isAllowed = TurnNumber % 3 == 2;
                        break;
                    case GameStates.TimedOutP2Won:
                        isAllowed = TurnNumber % 3 == 2 && RoundTimeoutExpired();
                        break;
                }
                break;
            case GameStates.Blocked:
                switch (toState)
                {
                    // A blocked round allows resignation or a return to Playing at any multiple of
                    // 3, timeouts decided by score, and the end states at turn 15.
                    case GameStates.P1Resigned:
                    case GameStates.P2Resigned:
                    case GameStates.Playing:
                        isAllowed = TurnNumber % 3 == 0;
                        break;
                    case GameStates.TimedOutDraw:
                        isAllowed = TurnNumber % 3 == 0 && playersInfo[1].Score == playersInfo[0].Score 
                            && RoundTimeoutExpired();
                        break;
                    case GameStates.TimedOutP1Won:
                        isAllowed = TurnNumber % 3 == 0 && playersInfo[1].Score < playersInfo[0].Score 
                            && RoundTimeoutExpired();
                        break;
                    case GameStates.TimedOutP2Won:
                        isAllowed = TurnNumber % 3 == 0 && playersInfo[1].Score > playersInfo[0].Score 
                            && RoundTimeoutExpired();
                        break;
                    case GameStates.EndedDraw:
                        isAllowed = TurnNumber == 15 && playersInfo[1].Score == playersInfo[0].Score;
                        break;
                    case GameStates.EndedP1Won:
                        isAllowed = TurnNumber == 15 && playersInfo[1].Score < playersInfo[0].Score;
                        break;
                    case GameStates.EndedP2Won:
                        isAllowed = TurnNumber == 15 && playersInfo[1].Score > playersInfo[0].Score;
                        break;
                }
                break;
        }
        if (!isAllowed)
        {
            Debug.LogErrorFormat("State transition illegal: from {0} to {1}, Game:{2}", fromState.Stringify(false),
                toState.Stringify(false), this);
        }
        return isAllowed;
    }

    private bool IsTurnNumberUpdateAllowed(int oldTurn, int newTurn)
    {
        // Checks a turn change against the current State. Playing needs a round boundary and a
        // step equal to the new value modulo 3: from 6, player 1's move gives 7 (7 - 6 = 1 = 7 %
        // 3) and player 2's gives 8. P1Waiting accepts only +2 and P2Waiting only +1, each landing
        // on a multiple of 3 no higher than 15. UnmatchedPlaying allows only 0 to 1, and every
        // other state, Blocked included, rejects any change.
        if (oldTurn == newTurn)
        {
            Debug.LogWarningFormat("Ignoring Turn# update: {0}", newTurn);
            return false;
        }
        var isAllowed = false;
        switch(State)
        {
            case GameStates.UnmatchedPlaying:
                isAllowed = oldTurn == 0 && newTurn == 1; 
                break;
            case GameStates.Playing:
                isAllowed = oldTurn % 3 == 0 && (newTurn - oldTurn) == (newTurn % 3) && newTurn < 15;
                break;
            case GameStates.P1Waiting:
                isAllowed = oldTurn % 3 == 1 && (newTurn - oldTurn) == 2 && (newTurn % 3) == 0 && !(newTurn > 15);
                break;
            case GameStates.P2Waiting:
                isAllowed = oldTurn % 3 == 2 && (newTurn - oldTurn) == 1 && (newTurn % 3) == 0 && !(newTurn > 15);
                break;
        }
        if (!isAllowed)
        {
            Debug.LogErrorFormat("Turn# update illegal: from {0} to {1}, Game:{2}", oldTurn, newTurn, this);
        }
        return isAllowed;
    }
    
    #endregion -- STATES CHECK --------------

    #region -- ADDITIONAL STATS --------------

    public string LocalPlayerBestWord
    {
        get
        {
            // Null or empty means not yet computed, so the word is found from the moves on first
            // read and cached in the player info. A computed "N/A" also stays cached. The
            // longest-word properties cache the same way.
            if (string.IsNullOrEmpty(LocalPlayer.BestWord))
            {
                GetBestWord(LocalPlayerNumber, out LocalPlayer.BestWord);            
            }
            return LocalPlayer.BestWord;

        }
        set
        {
            LocalPlayer.BestWord = value;
        }
    }

    public string LocalPlayerLongestWord
    {
        get
        {
            if (string.IsNullOrEmpty(LocalPlayer.LongestWord))
            {
                LocalPlayer.LongestWord = GetLongestWord(LocalPlayerNumber);
            }
            return LocalPlayer.LongestWord;
        }
        set
        {
            LocalPlayer.LongestWord = value;
        }
    }

    public int LocalPlayerAverageScore
    {
        get
        {
            // -1 marks a value not yet computed; once computed, even 0 is cached and never
            // recomputed. The other average properties follow the same rule.
            if (LocalPlayer.AverageScore == -1)
            {
                LocalPlayer.AverageScore = GetAverageScore(LocalPlayerNumber);
            }
            return LocalPlayer.AverageScore;
        }
        set
        {
            LocalPlayer.AverageScore = value;
        }
    }

    public int LocalPlayerAverageLength
    {
        get
        {
            if (LocalPlayer.AverageLength == -1)
            {
                LocalPlayer.AverageLength = GetAverageLength(LocalPlayerNumber);
            }
            return LocalPlayer.AverageLength;
        }
        set
        {
            LocalPlayer.AverageLength = value;
        }
    }

    public string OpponentBestWord
    {
        get
        {
            if (string.IsNullOrEmpty(Opponent.BestWord))
            {
                GetBestWord(OpponentNumber, out Opponent.BestWord);
            }
            return Opponent.BestWord;

        }
        set
        {
            Opponent.BestWord = value;
        }
    }

    public string OpponentLongestWord
    {
        get
        {
            if (string.IsNullOrEmpty(Opponent.LongestWord))
            {
                Opponent.LongestWord = GetLongestWord(OpponentNumber);
            }
            return Opponent.LongestWord;
        }
        set
        {
            Opponent.LongestWord = value;
        }
    }

    public int OpponentAverageScore
    {
        get
        {
            if (Opponent.AverageScore == -1)
            {
                Opponent.AverageScore = GetAverageScore(OpponentNumber);
            }
            return Opponent.AverageScore;
        }
        set
        {
            Opponent.AverageScore = value;
        }
    }

    public int OpponentAverageLength
    {
        get
        {
            if (Opponent.AverageLength == -1)
            {
                Opponent.AverageLength = GetAverageLength(OpponentNumber);
            }
            return Opponent.AverageLength;
        }
        set
        {
            Opponent.AverageLength = value;
        }
    }

    private int GetPlayerMovesNumber(int actorNr)
    {
        // Counts a player's moves from the turn total: each completed round adds one, and the
        // current round adds one more when TurnNumber % 3 equals the player's number. At turn 7,
        // player 1 has 7 / 3 = 2 plus 1, so 3 moves, and player 2 has 2.
        var number = TurnNumber / 3;
        if (TurnNumber % 3 == actorNr)
        {
            number += 1;
        }
        return number;
    }

    private int GetBestWord(int actorNr, out string bestWord)
    {
        // Keeps the word with the highest LettersValue, the earlier word winning ties. "N/A"
        // remains when no move scores above 0. The best value is also returned, but the properties
        // above ignore it.
        int score = 0;
        bestWord = "N/A";
        for (int i = 0; i < GetPlayerMovesNumber(actorNr); i++)
        {
            var move = GetRound(i).GetMove(actorNr);
            if (move.LettersValue > score)
            {
                bestWord = move.Word;
                score = move.LettersValue;
            }            
        }
        return score;
    }

    private string GetLongestWord(int actorNr)
    {
        // Keeps the first word of greatest length, or returns "N/A" when the player has no moves.
        var longest = string.Empty;
        var moveNr = GetPlayerMovesNumber(actorNr);
        if (moveNr == 0)
        {
            return "N/A";
        }
        for (int i = 0; i < moveNr; i++)
        {
            var word = GetRound(i).GetMove(actorNr).Word;
            if (word.Length > longest.Length)
            {
                longest = word;
            }
        }
        return longest;
    }

    private int GetAverageLength(int actorNr)
    {
        // The average rounds down through integer division: lengths 5, 6 and 8 give 19 / 3 = 6.
        // With no moves the result is 0.
        var moveNr = GetPlayerMovesNumber(actorNr);
        if (moveNr == 0)
        {
            return 0;
        }
        int total = 0;
        for (int i = 0; i < moveNr; i++)
        {
            total += GetRound(i).GetMove(actorNr).Word.Length;
        }
        return total/moveNr;
    }

    private int GetAverageScore(int actorNr)
    {
        // Divides the player's running score by the move count, rounding down: a score of 95 after
        // 4 moves gives 23.
        var moveNr = GetPlayerMovesNumber(actorNr);
        if (moveNr == 0)
        {
            return 0;
        }        
        return GetPlayerInfo(actorNr).Score / moveNr;
    }
    #endregion -- ADDITIONAL STATS --------------

    internal void OnLocalPlayerResigned()
    {
        // Clears the pending Resign event first. It then moves to the resignation state if both
        // players had joined, or to the cancel state otherwise, each picked by offsetting player
        // 1's state by LocalPlayerNumber - 1.
        OnEventAck(CustomEventCodes.Resign);
        
        if (BothPlayersJoined)
        {
            State = GameStates.P1Resigned - 1 + LocalPlayerNumber;
        }
        else
        {
            State = GameStates.P1Canceled - 1 + LocalPlayerNumber;
        }
    }

    internal void OnOpponentResigned()
    {
        // Makes the same choice for the opponent, without touching the pending events.
        if (BothPlayersJoined)
        {
            State = GameStates.P1Resigned - 1 + OpponentNumber;
        }
        else
        {
            State = GameStates.P1Canceled - 1 + OpponentNumber;
        }
    }

    public bool IsOngoing
    {
        get
        {
            // Undefined is logged as an error and counts as not ongoing. The unmatched, playing,
            // waiting and blocked states are ongoing, and every other state counts as over.
            switch (State)
            {
                case GameStates.Undefined:
                    Debug.LogErrorFormat("Unedfined GameState unexpected, Game={0}", this);
                    return false;
                case GameStates.UnmatchedPlaying:
                case GameStates.UnmatchedWaiting:
                    return true;
                case GameStates.Playing:
                case GameStates.P1Waiting:
                case GameStates.P2Waiting:
                case GameStates.Blocked:
                    return true;
                default:
                    return false;
            }
        }
    }

    public bool IsOver
    {
        get
        {
            return !IsOngoing;
        }
    }
    
    public bool Won
    {
        get
        {
            // The local player has won with an ended or timed-out win in their own slot, a
            // timed-out draw where their score is higher, or an opponent resignation.
            return (State == GameStates.EndedP1Won - 1 + LocalPlayerNumber)
                || (State == GameStates.TimedOutP1Won - 1 + LocalPlayerNumber)
                //if draw due to timeout and FS bc of worduken
                || (State == GameStates.TimedOutDraw && OpponentScore < LocalPlayerScore)
                || (State == GameStates.P1Resigned - 1 + OpponentNumber) && !ChallengeDeclined;
        }

    }
    public bool Lost
    {
        get
        {
            // Any state that is neither a draw nor a win reads as lost, except a matchmaking
            // timeout and a canceled challenge.
            return !Draw && !Won && State != GameStates.MatchmakingTimedOut && !ChallengeCanceled;
        }
    }
    public bool Draw
    {
        get
        {
            // A timed-out draw counts as a draw only when the scores are equal; otherwise Won or
            // Lost decides it.
            return State == GameStates.EndedDraw 
                || ((State == GameStates.TimedOutDraw) && OpponentScore == LocalPlayerScore);
        }
    }

    private bool RoundTimeoutExpired()
    {
        // Practice games never time out. Both timers measure from LastRoundTimeStamp, which falls
        // back to the default DateTime when there is no current round.
        return (GameType != GameTypes.Practice) && (System.DateTime.UtcNow - (LastRoundTimeStamp) >= GameConstants.RoundTimeout);
    }

    private bool MatchmakingTimeoutExpired()
    {
        return (System.DateTime.UtcNow - (LastRoundTimeStamp)  >= GameConstants.MatchmakingTimeout);
    }
    
    #region CACHED EVENTS    

    public bool AddPendingEvent(CustomEventCodes code, int filter = 0)
    {
        // Entries are keyed by code and filter together. A second entry with the same pair is
        // refused with a warning, and each accepted entry raises CACHED_EVENTS.
        for (int i = 0; i < CachedEventsCount; i++)
        {
            if (pendingEvents[i].EventCode == code && pendingEvents[i].EventFilter == filter)
            {
                Debug.LogWarningFormat("Duplicate pending event info c={0} f={1}", code.Stringify(false), filter);
                return false;
            }
        }

        PendingEventInfo e = new PendingEventInfo();
        e.EventCode = code;
        e.EventFilter = filter;
        pendingEvents.Add(e);
        OnPropertyChanged(CACHED_EVENTS);
        return true;
    }

    //Called to validate the successful reception of an event from the CloudScript
    public bool OnEventAck(CustomEventCodes code, int filter = 0)
    {
        // Removes only the first matching entry and reports whether one was found. The resign
        // handler and RevertEvent both depend on this result.
        for (int i = 0; i < pendingEvents.Count; i++)
        {
            PendingEventInfo info = pendingEvents[i];
            if (info.EventCode == code && info.EventFilter == filter)
            {
                pendingEvents.RemoveAt(i);                
                OnPropertyChanged(CACHED_EVENTS);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Events sent but not yet acknowledged, in the order they were added.
    /// </summary>
    private List<PendingEventInfo> pendingEvents = new List<PendingEventInfo>();
    public bool HasCachedEvents
    {
        get
        {
            return CachedEventsCount > 0;
        }
    }

    public int CachedEventsCount
    {
        get
        {
            return pendingEvents.Count;
        }
    }

    public PendingEventInfo GetCachedEventAt(int i)
    {
        // i must be below CachedEventsCount, since List indexing throws for any other value.
        return pendingEvents[i];
    }

    internal bool RevertEvent(CustomEventCodes code, int filter = -2)
    {
        // Undoes the local effect of a pending event and removes it; an event that is not pending
        // is only logged, and the method returns false. The undo writes turnNumber, roundNumber
        // and state directly, so no guard runs and nothing is notified. The filter is a worduken
        // index for WordukenUsed, a turn for EndOfGame and EndOfTurn, and a round number for
        // EndOfRound.
        if (OnEventAck(code, filter))
        {
            Debug.LogWarningFormat("GameId {0}, reverting event: {1}, filter: {2}", 
                Id, code.Stringify(false), filter);
            switch (code)
            {
                case CustomEventCodes.WordukenUsed:
                    var worduken = LocalPlayerWordukens[filter];
                    worduken.Turn = -1;
                    worduken.UsedInMove = false;
                    break;
                case CustomEventCodes.EndOfGame:
                    var round = GetRound(Utils.TurnToRound(filter));
                    round.PlayerMove = null;
                    // Takes back the local move: the turn drops by the local player's number, and
                    // the opponent's waiting state is restored by offsetting P1Waiting by
                    // OpponentNumber - 1.
                    turnNumber -= LocalPlayerNumber;                    
                    state = GameStates.P1Waiting - 1 + OpponentNumber;
                    break;
                case CustomEventCodes.EndOfTurn:
                    round = GetRound(Utils.TurnToRound(filter));
                    round.PlayerMove = null;
                    turnNumber -= LocalPlayerNumber;

                    // Without an opponent the game returns to its unmatched state; otherwise it
                    // returns to Playing.
                    if (OpponentId.IsNullOrEmpty())
                    {
                        state = GameStates.UnmatchedPlaying;
                    }
                    else
                    {
                        state = GameStates.Playing;
                    }                    
                    break;
                case CustomEventCodes.EndOfRound:
                    // The filter is the round being opened, so the previous round loses the local
                    // move and becomes current again: filter 3 clears round 2 and sets roundNumber
                    // to 2.
                    round = GetRound(filter - 1);
                    round.PlayerMove = null;
                    turnNumber -= LocalPlayerNumber;
                    roundNumber = filter - 1;
                    state = GameStates.P1Waiting -1 + OpponentNumber;
                    break;
                case CustomEventCodes.NewRound:
                case CustomEventCodes.Resign:
                    // These codes only drop the pending entry, with no local state to undo.
                    break;
                case CustomEventCodes.InitGame:
                case CustomEventCodes.JoinGame:
                case CustomEventCodes.Undefined:
                    // These codes have no undo. They are logged, but the method still returns true
                    // because the entry was already removed.
                    Debug.LogErrorFormat("GameId={0}: Unhandled unexpected situation: trying to revert event={1} w/ filter={2}", 
                        Id, code.Stringify(false), filter);
                    break;
            }
            return true;
        }
        Debug.LogWarningFormat("GameId={0}: Error reverting event={1} w/ filter={2}", 
            Id, code.Stringify(false), filter);        
        return false;
    }

    #endregion CACHED EVENTS
    public bool ChallengeDeclined
    {
        get
        {
            // Only a Challenge game in P2Rejected counts as declined.
            return GameType == GameTypes.Challenge && State == GameStates.P2Rejected;
        }
    }

    //WARNING: THIS IS NEVER SENT => USE FIRST MESSAGE (like P2Rejected)
    public bool ChallengeCanceled
    {
        get
        {
            return GameType == GameTypes.Challenge && State == GameStates.P1Canceled;
        }
    }
}
