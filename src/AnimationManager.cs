/*
 * Runs the game's board and replay animations one after another. The public Animate*, ReplayMove,
 * OnRoundEnded and DelayStopGame methods wrap coroutines and enqueue them on animQueue, whose loop
 * GameManager events start, pause, resume, clear or cancel. A replay clears any selection, replays
 * the move according to the Worduken it used, then calls OnReplayFinished. That method validates
 * the score, stores the new grid state and, after an opponent move, enqueues either the next
 * round's tile generation or the game-over delay. Nested steps are yielded inside one queued
 * coroutine, so they run inline rather than being queued again. Worduken instantiation and bonus
 * bubbles run beside the queue.
 */
using System.Collections;
using ExitGames.Client.Photon;
using UnityEngine;
/**
 * AnimationManager class
 * 
 * Class that handles grouping a sequence of animation events, exposing the necessary EventListeners
 * so that other systems can request animation sequences.
 * 
 *  */
public class AnimationManager : Singleton<AnimationManager> {

    //====================================================================================================================
    // SERIALIZED VARIABLES (ANIMATION CLIPS)
    //====================================================================================================================

    [SerializeField]
    private float selectionDelayUnit = .5f;
    /// <summary>
    /// Delays are in seconds and are read once in Start. deselectionDelayUnit is paid for each tile
    /// removed, so clearing a 4-tile selection takes 4 × 0.5 = 2 s by default.
    /// </summary>
    [SerializeField]
    private float deselectionDelayUnit = .5f;
    /// <summary>
    /// transitionDelayUnit is the pause between replay phases, for example between selecting a
    /// Worduken and selecting tiles, and again before OnReplayFinished.
    /// </summary>
    [SerializeField]
    private float transitionDelayUnit = .5f;
    /// <summary>
    /// generationDelayUnit is paid after each tile in the generation, shuffle and painting loops,
    /// so 5 changed tiles take 5 × 0.1 = 0.5 s by default.
    /// </summary>
    [SerializeField]
    private float generationDelayUnit = .1f;

    /// <summary>
    /// wordukensInstantiationDelay is the gap between triggering the rack animation and
    /// instantiating the Wordukens. That step runs outside animQueue.
    /// </summary>
    [SerializeField]
    private float wordukensInstantiationDelay = .2f;
    /// <summary>
    /// wordukensRackDeployDelay is the wait in MoveReplayCoroutine between showing the played-word
    /// text and replaying the Worduken and tile selection.
    /// </summary>
    [SerializeField]
    private float wordukensRackDeployDelay = 1f;
    /// <summary>
    /// stopGameDelay is how long the GAME OVER! text stays up before GameManager.StopGame is
    /// called.
    /// </summary>
    [SerializeField]
    private float stopGameDelay = 2f;

    //====================================================================================================================
    // PROPERTIES
    //====================================================================================================================

    public bool Paused
    {
        // Forwards to the queue's own flag. GamePaused and GameResumed drive it.
        get { return animQueue.Paused; }
        set { animQueue.Paused = value; }
    }

    //====================================================================================================================
    // NON SERIALIZED VARIABLES
    //====================================================================================================================

    private SelectionManager selectionManager;
    /// <summary>
    /// These references are cached in AwakeSingleton, and the queued coroutines use them without
    /// null checks.
    /// </summary>
    private GridManager gridManager;
    private WordukensManager wordukensManager;
    private ScoreManager scoreManager;
    private GameManager gameManager;

    //====================================================================================================================
    
    private static readonly int anim_ActivePlayer = Animator.StringToHash("ActivePlayer");

    /// <summary>
    /// Driven through anim_ActivePlayer, which is hashed once: 1 means the local player is active
    /// and 2 means the opponent is.
    /// </summary>
    [SerializeField]
    private Animator profilesAnimator;
    [SerializeField]
    private CanvasRenderer localAvatarRenderer;
    /// <summary>
    /// The active player's avatar material gets currentPlayerColor and the other one is reset to
    /// white.
    /// </summary>
    [SerializeField]
    private CanvasRenderer opponentAvatarRenderer;
    [SerializeField]
    private Color currentPlayerColor;
    /// <summary>
    /// The same prefab reference is passed to PoolManager.SpawnObject and DespawnObject.
    /// </summary>
    [SerializeField]
    private GameObject bubblePrefab;
    [SerializeField]
    private CheerScript cheerAnimations;
    [SerializeField]
    private AnnouncerScript announcerAnimations;

    //====================================================================================================================

    private CoroutineQueue animQueue;

    //WaitForSeconds are get instantiated so that it can O(1) access this instead of
    //allocating every time at runtime
    private WaitForSeconds selectionDelay;
    private WaitForSeconds deselectionDelay;
    private WaitForSeconds transitionDelay;
    private WaitForSeconds generationDelay;

    private WaitForSeconds wordukensInstantiationWait;
    private WaitForSeconds wordukensRackDeployWait;
    private WaitForSeconds stopGameWait;

    //====================================================================================================================
    // UNITY METHODS
    //====================================================================================================================
    protected override void AwakeSingleton() {
        selectionManager = Singleton<SelectionManager>.Instance;
        gridManager = Singleton<GridManager>.Instance;
        wordukensManager = Singleton<WordukensManager>.Instance;
        scoreManager = Singleton<ScoreManager>.Instance;
        gameManager = Singleton<GameManager>.Instance;
        // The queue is built with this component, but its loop only starts in
        // GameManager_GameStarted or when a resume finds it stopped.
        animQueue = new CoroutineQueue(this);
    }
    //====================================================================================================================
    private void Restart()
    {
        // Drops pending actions only. Unlike CancelAllAnimations, it leaves the loop and any
        // running coroutine as they are.
        animQueue.Clear();
    }
    //====================================================================================================================
    private void OnEnable() {
        // These are static events, so each subscription here needs its matching removal in
        // OnDisable. Otherwise a disabled manager would keep receiving them.
        BubbleScript.BubbleAnimationFinished += OnBubbleAnimationFinished;
        PopUpAnimationScript.PopUpAnimationFinished += OnPopUpAnimationFinished;
        GameManager.GameExited += GameManager_GameExited;
        GameManager.GamePaused += GameManager_GamePaused;
        GameManager.GameResumed += GameManager_GameResumed;
        GameManager.GameOver += GameManager_GameOver;
        GameManager.GameStarted += GameManager_GameStarted;
        GameManager.GameRestarted += GameManager_GameRestarted;
    }
    //====================================================================================================================
    private void GameManager_GameRestarted(GameInfo gameInfo)
    {
        Restart();
    }
    //====================================================================================================================
    private void OnDisable() {
        BubbleScript.BubbleAnimationFinished -= OnBubbleAnimationFinished;
        PopUpAnimationScript.PopUpAnimationFinished -= OnPopUpAnimationFinished;
        GameManager.GameExited -= GameManager_GameExited;
        GameManager.GamePaused -= GameManager_GamePaused;
        GameManager.GameResumed -= GameManager_GameResumed;
        GameManager.GameOver -= GameManager_GameOver;
        GameManager.GameStarted -= GameManager_GameStarted;
        GameManager.GameRestarted -= GameManager_GameRestarted;
    }
    //====================================================================================================================
    //On Application Quit we stop all coroutines so that FinalAction on animQueue isn't called
    private void OnApplicationQuit()
    {
        CancelAllAnimations();
    }
    //====================================================================================================================
    private void Start() {
        // The cached waits are built once from the serialized values, so Inspector edits made
        // after Start don't change the delays.
        selectionDelay = new WaitForSeconds(selectionDelayUnit);
        deselectionDelay = new WaitForSeconds(deselectionDelayUnit);
        wordukensRackDeployWait = new WaitForSeconds(wordukensRackDeployDelay);
        stopGameWait = new WaitForSeconds(stopGameDelay);
        wordukensInstantiationWait = new WaitForSeconds(wordukensInstantiationDelay);
        generationDelay = new WaitForSeconds(generationDelayUnit);
        transitionDelay = new WaitForSeconds(transitionDelayUnit);
    }

    //====================================================================================================================
    /// <summary>
    /// Clear all pending animation actions and Stop all currently running animations.
    /// </summary>
    private void CancelAllAnimations()
    {
        animQueue.StopLoop();
        animQueue.StopCurrentCoroutine();
        animQueue.Clear();
        // Also ends coroutines started directly on this component, such as
        // DelayWordukenInstantiationCoroutine, which never go through animQueue.
        StopAllCoroutines();
    }
    //====================================================================================================================
    private void GameManager_GameStarted(GameInfo gameInfo) {
        // Leftover actions from an earlier game are dropped before the loop starts, so they don't
        // run against the new game.
        if (!animQueue.Empty) {
            Debug.LogWarningFormat("Animation Queue is not empty on new game!");
            animQueue.Clear();
        }
        animQueue.StartLoop();
    }
    //====================================================================================================================
    private void GameManager_GameOver(GameInfo gameInfo) {
        // Game over and exit both cancel everything, whereas a restart only clears pending
        // actions.
        CancelAllAnimations();
    }
    //====================================================================================================================
    private void GameManager_GameResumed(GameInfo gameInfo) {
        Paused = false;

        // If the loop isn't running, unpausing alone would leave queued actions idle, so it is
        // started here and a warning is logged.
        if (!animQueue.Started)
        {
            Debug.LogWarning("AnimQueue.ProcessLoop found stopped when unpausing");
            animQueue.StartLoop();
        }
    }
    //====================================================================================================================
    private void GameManager_GameExited(GameInfo gameInfo) {
        CancelAllAnimations();
    }
    //====================================================================================================================
    private void GameManager_GamePaused(GameInfo gameInfo) {
        Paused = true;
    }
    //====================================================================================================================
    public void AnimateTilesGeneration(TileInfo[] tilesInfo, int roundNumber = -1, bool announceNewRound = false)
    {
        // Only enqueues; the tiles change when the queue reaches this action. A roundNumber of -1
        // skips the round text and Playing state at the end, and the announcer plays only when
        // announceNewRound is true.
        animQueue.EnqueueAction(TilesGenerationCoroutine(tilesInfo, roundNumber, announceNewRound));
    }

    //====================================================================================================================
    private IEnumerator TilesGenerationCoroutine(TileInfo[] tilesInfo, int roundNumber = -1, bool triggerAnnouncer = false)
    {
        // Any current selection is removed tile by tile before the grid is rebuilt. The same guard
        // opens every grid and replay coroutine below.
        if (selectionManager.State != SelectionState.NoSelection)
            yield return TilesDeselectionCoroutine();

        gridManager.Hide(tilesInfo);
        if (triggerAnnouncer)
            announcerAnimations.PlayAnimation(roundNumber);
        
        int count = tilesInfo.Length;
        // A list exactly as long as the grid is treated as a full snapshot in flat order, so tile
        // i gets tilesInfo[i]. A shorter list is a set of changed tiles located by FlatIndex.
        // Their look is read from gridManager's stored state rather than from the list, so
        // UpdateGridState must run before this action does, as OnReplayFinished ensures.
        if (count == GameConstants.GridSize)
        {
            for (int i = 0; i < count; ++i) {
                var tile = gridManager.GetTileAt(i);
                var info = tilesInfo[i];
                tile.SetDefaultUI(info);
                yield return generationDelay;
            }
        }
        else
        {
            for (int i = 0; i < count; ++i) {
                var index = tilesInfo[i].FlatIndex;
                var tile = gridManager.GetTileAt(index);
                var info = gridManager.GetTileInfoAt(index);
                tile.SetDefaultUI(info);
                yield return generationDelay;
            }
        }
        // -1 is the default meaning "no round", as in the Shuffler replay. A real round sets its
        // text and returns the screen to Playing only after every tile has been shown.
        if (roundNumber > -1)
        {
            selectionManager.SetNewRoundText(roundNumber);
            gameManager.CurrentScreenState = GameScreenStates.Playing;
        }
    }
    
    //====================================================================================================================
    public void AnimateShuffleGeneration()
    {
        animQueue.EnqueueAction(ShuffleGenerationCoroutine());
    }

    //====================================================================================================================
    private IEnumerator ShuffleGenerationCoroutine()
    {
        if (selectionManager.State != SelectionState.NoSelection)
            yield return TilesDeselectionCoroutine();
        
        // Same shape as the full-snapshot branch, but each tile redraws from its own stored state
        // because SetDefaultUI gets no info.
        gridManager.Hide();

        int count = GameConstants.GridSize;
        for (int i = 0; i < count; ++i) {
            var tile = gridManager.GetTileAt(i);
            tile.SetDefaultUI();
            yield return generationDelay;
        }
    }
    //====================================================================================================================
    public void AnimateTilesSelection(int[] coordinates, bool displaySelection)
    {
        animQueue.EnqueueAction(TilesSelectionCoroutine(coordinates, displaySelection));
    }

    //====================================================================================================================
    private IEnumerator TilesSelectionCoroutine(int[] coordinates, bool displaySelection = false)
    {
        if (selectionManager.State != SelectionState.NoSelection)
            yield return TilesDeselectionCoroutine();

        // Each tile costs selectionDelay, so 4 coordinates take 4 × 0.5 = 2 s by default, after
        // any earlier selection has been cleared.
        for (int i = 0; i < coordinates.Length; i++) {
            selectionManager.SelectTileAt(coordinates[i], displaySelection);
            yield return selectionDelay;
        }
    }

    //====================================================================================================================
    private IEnumerator TilesDeselectionCoroutine() {
        //Deselect until NoSelection state
        while (selectionManager.State != SelectionState.NoSelection) {
            // The loop ends only once DeselectLastTile brings the state to NoSelection. Each
            // removed tile waits deselectionDelay.
            selectionManager.DeselectLastTile(false);
            yield return deselectionDelay;
        }
    }

    //====================================================================================================================
    public void AnimateGridPainting(int color)
    {
        animQueue.EnqueueAction(GridPaintingCoroutine(color));
    }

    //====================================================================================================================
    private IEnumerator GridPaintingCoroutine(int color)
    {
        if (selectionManager.State != SelectionState.NoSelection)
            yield return TilesDeselectionCoroutine();

        gridManager.Hide();

        int count = GameConstants.GridSize;
        for (int i = 0; i < count; ++i)
        {
            var tile = gridManager.GetTileAt(i);
            // The color is written to each tile before SetDefaultUI, so the redraw uses the new
            // color.
            tile.colorIndex = color;
            tile.SetDefaultUI();
            yield return generationDelay;
        }
    }

    //====================================================================================================================
    public void ReplayMove(GameInfo gameInfo, MoveInfo move)
    {
        // The move is replayed only when the queue reaches it, after every action already pending.
        animQueue.EnqueueAction(MoveReplayCoroutine(gameInfo, move));
    }

    //====================================================================================================================
    private IEnumerator MoveReplayCoroutine(GameInfo gameInfo, MoveInfo move) {
        if (selectionManager.State != SelectionState.NoSelection)
            yield return TilesDeselectionCoroutine();
        
        // The screen stays in Replay until OnReplayFinished sets WaitingForOpponent, or until a
        // new round's generation sets Playing.
        gameManager.CurrentScreenState = GameScreenStates.Replay;

        // Opponent moves also swap the avatar tints and instantiate the opponent's Wordukens after
        // a delay. Local moves only set the profiles animator.
        if (move.PlayerNumber == gameInfo.OpponentNumber)
        {
            DelayOpponentSwitch(gameInfo);
            selectionManager.selectionText.SetText("{0} PLAYED {1}", gameInfo.OpponentName, move.Word);
        }
        else
        {
            TriggerProfilesAnimator(isLocal: true);
            selectionManager.selectionText.SetText("YOU PLAYED {0}", move.Word);
        }

        yield return wordukensRackDeployWait;
        switch (move.WordukenUsed)
        {
            case WordukenType.BestMove:
                wordukensManager.SelectWorduken(move.WordukenIndex);
                yield return transitionDelay;
                yield return TilesSelectionCoroutine(move.OriginalCoordinates);
                break;
            case WordukenType.WildCard:
                // Tiles before WildCardIndex are selected, then the wildcard is applied, then the
                // remaining tiles. With 5 coordinates and WildCardIndex 2, that is tiles 0–1, the
                // wildcard, then tiles 2–4. These direct SelectTileAt calls rely on the
                // deselection at the top of the coroutine.
                for (int i = 0; i < move.WildCardIndex; ++i)
                {
                    selectionManager.SelectTileAt(move.OriginalCoordinates[i]);
                    yield return selectionDelay;
                }
                wordukensManager.SelectWorduken(move.WordukenIndex);
                selectionManager.OnWildCardUsed();
                yield return selectionDelay;
                for (int i = move.WildCardIndex; i < move.OriginalCoordinates.Length; ++i)
                {
                    selectionManager.SelectTileAt(move.OriginalCoordinates[i]);
                    yield return selectionDelay;
                }
                break;
            case WordukenType.Incrementor:
                wordukensManager.SelectWorduken(move.WordukenIndex);
                // The multiplier of whichever player made the move is raised before selection. A
                // player number matching neither player leaves both multipliers unchanged.
                if (move.PlayerNumber == gameInfo.LocalPlayerNumber)
                    scoreManager.Multiplier++;
                else if (move.PlayerNumber == gameInfo.OpponentNumber)
                    scoreManager.OpponentMultiplier++;
                yield return TilesSelectionCoroutine(move.OriginalCoordinates);
                break;
            case WordukenType.Shuffler:
                //Select Worduken and trigger new grid generation
                wordukensManager.SelectWorduken(move.WordukenIndex);
                // Regenerates from the move's own snapshot with the default round -1, so no round
                // text, Playing state or announcer appear mid-replay.
                yield return TilesGenerationCoroutine(move.GridSnapshot);
                yield return generationDelay;
                //Select moved coordinates
                yield return TilesSelectionCoroutine(move.Coordinates);
                break;
            case WordukenType.SingleColor:
                wordukensManager.SelectWorduken(move.WordukenIndex);
                //Animate paint move
                yield return GridPaintingCoroutine(move.SingleColorIndex);
                //Reveal Grid
                yield return transitionDelay;
                //Select original coordinates
                yield return TilesSelectionCoroutine(move.OriginalCoordinates);
                break;
            default:
                yield return TilesSelectionCoroutine(move.OriginalCoordinates);
                break;
        }

        // Only logs an error. The replay still finishes and scores the move when the selection did
        // not end valid.
        CheckValidMoveAfterReplay(gameInfo, move);
        yield return transitionDelay;
        OnReplayFinished(gameInfo, move);
    }
    //====================================================================================================================
    private void CheckValidMoveAfterReplay(GameInfo gameInfo, MoveInfo move)
    {
        if (selectionManager.State != SelectionState.ValidSelection)
            Debug.LogErrorFormat("MoveReplay ISSUE m[{0}] g[{1}]", move, gameInfo);
    }

    //====================================================================================================================
    internal void OnRoundEnded(GameInfo gameInfo, GameRoundInfo roundInfo)
    {
        animQueue.EnqueueAction(OnRoundEndedCoroutine(gameInfo, roundInfo));
    }
    //====================================================================================================================
    private IEnumerator OnRoundEndedCoroutine(GameInfo gameInfo, GameRoundInfo roundInfo)
    {
        gameManager.CurrentScreenState = GameScreenStates.Replay;

        if (selectionManager.State != SelectionState.NoSelection)
            yield return TilesDeselectionCoroutine();
        //Setting the correct gridState before replaying so that they are in sync
        if (roundInfo.PlayerMove.WordukenUsed == WordukenType.Shuffler || roundInfo.PlayerMove.WordukenUsed == WordukenType.SingleColor)
            yield return TilesGenerationCoroutine(roundInfo.GridSnapshot);
        // Runs inline rather than enqueued, so the grid restore and the opponent's replay form a
        // single queued action.
        yield return MoveReplayCoroutine(gameInfo, roundInfo.OpponentMove);
    }
    //====================================================================================================================
    public void DelayWordukenInstantiation(WordukenInfo[] wordukens, int turnNumber)
    {
        // The rack animation starts immediately. The Wordukens appear after
        // wordukensInstantiationWait, on a coroutine started directly on this component, so it
        // runs alongside the queued replay.
        wordukensManager.TriggerWordukensRackAnimation();
        StartCoroutine(DelayWordukenInstantiationCoroutine(wordukens, turnNumber));
    }

    //====================================================================================================================
    private IEnumerator DelayWordukenInstantiationCoroutine(WordukenInfo[] wordukens, int turnNumber)
    {
        yield return wordukensInstantiationWait;
        wordukensManager.InstantiateWordukens(wordukens, turnNumber, inReplay: true);
    }
    //====================================================================================================================
    public void DelayStopGame()
    {
        // Enqueued behind whatever is pending. When called from OnReplayFinished, it runs after
        // the current replay action.
        animQueue.EnqueueAction(DelayStopGameCoroutine());
    }
    //====================================================================================================================
    private IEnumerator DelayStopGameCoroutine()
    {
        selectionManager.selectionText.SetText("GAME OVER!");
        yield return stopGameWait;
        gameManager.StopGame();
    }
    //====================================================================================================================
    private void OnReplayFinished(GameInfo gameInfo, MoveInfo move)
    {
        move.MoveNeedsReplay = false;
        // Ownership is decided by player number. A number matching neither player logs an error,
        // after MoveNeedsReplay has already been cleared.
        if (move.PlayerNumber == gameInfo.LocalPlayerNumber)
        {
            scoreManager.ValidateMove(move, gameInfo.LocalPlayer);
            

            // The local move's own round supplies the changed tiles for the stored grid state.
            // This branch queues no tile animation and waits for the opponent.
            GameRoundInfo round = gameInfo.GetRound(move.RoundNumber);
            gridManager.UpdateGridState(round.ChangedTiles);
            selectionManager.selectionText.SetText("YOU PLAYED {0}", move.Word);
            gameManager.CurrentScreenState = GameScreenStates.WaitingForOpponent;
        }
        else if (move.PlayerNumber == gameInfo.OpponentNumber)
        {
            scoreManager.ValidateOpponentMove(move);
            // A finished game queues the GAME OVER delay instead of a new round.
            if (gameInfo.Finished)
                DelayStopGame();
            else
            {
                DelayLocalPlayerSwitch(gameInfo);
                // Reads the next round (RoundNumber + 1) and stores its grid state before queuing
                // generation. The changed-tiles branch of TilesGenerationCoroutine reads that
                // stored state.
                GameRoundInfo newRound = gameInfo.GetRound(move.RoundNumber + 1);
                gameManager.UpdateRoundNumberText(newRound.RoundNumber);
                gridManager.UpdateGridState(newRound.ChangedTiles);
                // Moves that rebuilt the whole grid get the full snapshot without the announcer.
                // Otherwise only the changed tiles animate and the announcer plays the round
                // number.
                if (move.WordukenUsed == WordukenType.Shuffler || move.WordukenUsed == WordukenType.SingleColor)
                    AnimateTilesGeneration(newRound.GridSnapshot, newRound.RoundNumber);
                else
                    AnimateTilesGeneration(newRound.ChangedTiles, newRound.RoundNumber, announceNewRound: true);
            }
        }
        else
            Debug.LogErrorFormat("Unexpected: can't tell owner of move, m({0}), g({1})", move, gameInfo);
    }
    //====================================================================================================================
    private void TriggerProfilesAnimator(bool isLocal)
    {
        if (isLocal)
            profilesAnimator.SetInteger(anim_ActivePlayer, 1);
        else
            profilesAnimator.SetInteger(anim_ActivePlayer, 2);
    }
    //====================================================================================================================
    //Animating status switch with delay so its synced with other animations
    private void DelayOpponentSwitch(GameInfo gameInfo)
    {
        TriggerProfilesAnimator(isLocal: false);
        // Tints go through the material's _Color property. DelayLocalPlayerSwitch applies the same
        // steps with the two colors swapped.
        localAvatarRenderer.GetMaterial().SetColor("_Color", Color.white);
        opponentAvatarRenderer.GetMaterial().SetColor("_Color", currentPlayerColor);
        DelayWordukenInstantiation(gameInfo.OpponentWordukens, gameInfo.TurnNumber);
    }

    //====================================================================================================================
    //Animating status switch with delay so its synced with other animations
    private void DelayLocalPlayerSwitch(GameInfo gameInfo)
    {
        TriggerProfilesAnimator(isLocal: true);
        localAvatarRenderer.GetMaterial().SetColor("_Color", currentPlayerColor);
        opponentAvatarRenderer.GetMaterial().SetColor("_Color", Color.white);
        DelayWordukenInstantiation(gameInfo.LocalPlayerWordukens, gameInfo.TurnNumber);
    }

    //====================================================================================================================
    private void playCheer(bool addMultiplier)
    {
        // Random.Range with int bounds excludes the maximum, so the cast yields 1, 2 or 3.
        CheerTypes type = (CheerTypes)UnityEngine.Random.Range(1, 4);
        cheerAnimations.PlayAnimation(type, addMultiplier);
    }

    //====================================================================================================================
    public void HandleCheer(MoveInfo moveInfo)
    {
        // With a length bonus, the cheer waits for the bubble's finish event. Without one, a cheer
        // plays at once only when the peak was reached, and then always with addMultiplier true.
        if (moveInfo.LengthBonus > 0)
        {
            //Get parent from last selection coordinates
            Transform parent = gridManager.GetTileAt(moveInfo.Coordinates[moveInfo.Coordinates.Length - 1]).transform;
            // Coordinates must be non-empty whenever LengthBonus is above zero.
            GenerateBonusBubble(moveInfo.LengthBonus, parent, moveInfo.PeakReached);
        }
        else if (moveInfo.PeakReached)
            playCheer(moveInfo.PeakReached);
    }

    //====================================================================================================================
    private void GenerateBonusBubble(int lengthBonus, Transform parent, bool peakReached)
    {
        //Instantiate and set up bubble object
        var bubbleObject = Singleton<PoolManager>.Instance.SpawnObject(bubblePrefab, parent);
        // Values are set right after spawning. BubbleScript later raises BubbleAnimationFinished
        // with itself, and its PeakReached flag is what the cheer receives.
        var bubbleScript = bubbleObject.GetComponent<BubbleScript>();
        bubbleScript.PeakReached = peakReached;
        bubbleScript.LengthBonus = lengthBonus;
    }

    //====================================================================================================================
    private void OnBubbleAnimationFinished(BubbleScript script)
    {
        // Returns the bubble to the pool under the same prefab it was spawned with, then cheers. A
        // bonus bubble without a peak still cheers, with addMultiplier false.
        Singleton<PoolManager>.Instance.DespawnObject(bubblePrefab, script.gameObject);
        playCheer(script.PeakReached);
    }
    //====================================================================================================================
    private void OnPopUpAnimationFinished(PopUpAnimationScript cheerScript)
    {

    }
}
