/*
 * Builds and runs a two-board Solitaire match from services delivered over the global event bus.
 * Start registers listeners and announces this Game as a provider. When the tournament manager
 * arrives, AtTournamentManager picks the current tournament match or the practice match and starts
 * StartInit. StartInit sorts the players into one local user and a list of opponents, then builds
 * each board in turn through InitPlayer, which instantiates the board, attaches prefabs to named
 * slots by publishing SlotChannel events, and sets up power-ups or AI. GameChannel.StartGame is
 * published from whichever of FinishInit and StartGame() finds both readiness flags set. Pause,
 * stop and finish events toggle a touch-blocking image, and pooled objects are collected for
 * IGameRecycler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Jalbelio.BoardMessages;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.SplitTests;
using UnityEngine;
using UnityEngine.UI;
using Jalbelio;
using Jalbelio.Base;

using AlraVex;

using Jalbelio.Framework.FTUE;
public class Game : MHMonoBehaviour, IGameRecycler, IGameStarter
{	
	/// <summary>
	/// Only the local player's board moves with animations; InitSolitaireBoard ANDs this flag with
	/// isLocalPlayer.
	/// </summary>
	[SerializeField]
	private bool withAnimations;
	
	/// <summary>
	/// Board roots from the previous match; InitPlayers clears and nulls them before a new match is
	/// set up.
	/// </summary>
	private GameObject solitaireBoardUser;
	private GameObject solitaireBoardOpponent;

	private GameObject movingLayer;
	private GameObject touchInputLayer;

	private EndGameManager endManager;
	private UserManager userManager;
	
	/// <summary>
	/// The local player chosen by the latest InitPlayers; players is filled by InitPlayer only
	/// after each board is fully built, so it holds the user first and then the opponents.
	/// </summary>
	private Player user;
	private List<Player> players = new List<Player>();
	
	//	Managers.
	private SplitTestsManager splitTestsManager;
	/// <summary>
	/// Held as the concrete storage type so IsPracticeGame can gate the split-test shuffle override
	/// in InitPlayers.
	/// </summary>
	private FtueStorageDefaultMobile ftueManager;

	/// <summary>
	/// Set by InitPlayers and read by InitSolitaireBoard, which throws if it is still null;
	/// InitSingleGame passes the current value back into InitPlayers.
	/// </summary>
	private ShuffleModel shuffleModel;

	/// <summary>
	/// Set in FinishInit; together with modalIsReady it decides when GameChannel.StartGame is
	/// published.
	/// </summary>
	private bool playersInitialized = false;
	private bool modalIsReady = false;

	/// <summary>
	/// Assigned when a user-style board is built; InitBoardPrefabsUser1 and the magic button
	/// callback write into it, so the user's board must be built before those steps run.
	/// </summary>
	public SolitaireBoardViewModel userSolitaireBoardViewModel;

	[SerializeField]
	private bool isAutoEndEnabled = true;
	[SerializeField]
	private bool isDragEnabled = true;
	/// <summary>
	/// A negative value keeps the AI's own delay; any value of zero or more is copied onto each
	/// opponent's aiHelper in InitPower_Ups.
	/// </summary>
	public float fixedDelayHintStrategy = - 1;//AHT

	private TournamentModel tournamentModel;

	private BaseTournamentManager tournamentManager;
    /// <summary>
    /// Replaced with a new list on every InitPlayers call; StartInit builds one board for each
    /// entry.
    /// </summary>
    private List<Player> opponents;

	/// <summary>
	/// Pooled objects spawned for the boards, handed out through GetGOToRelease; the score text
	/// container and the avatar are not added here.
	/// </summary>
	private List<GameObject> goToRelease = new List<GameObject>();
	
	private PracticeGameModel practiceGameModel;
	public bool hasMagicButton = true;

	/// <summary>
	/// Subscribe to events.
	/// Request the tournamentModel from TournamentManager  
	/// </summary>
	void Start()
	{
		// Listeners go on the global bus; the handlers below pick up the match, pause, stop and
		// finish events.
		base.Start();
		
		Jalbelio.Events.EventBus.Instance.AddListener<SolitaireChannel.InitSingleGame>(this, InitSingleGame);

		Jalbelio.Events.EventBus.Instance.AddListener<SlotChannel.Ready>( this, OnSlotChannelReady );
		
		Jalbelio.Events.EventBus.Instance.AddListener<GameChannel.PauseGame> (this, AtPauseGame);
		Jalbelio.Events.EventBus.Instance.AddListener<GameChannel.ResumeGame> (this, AtResumeGame);
		Jalbelio.Events.EventBus.Instance.AddListener<GameChannel.StopGame> (this, AtStopGame);
		Jalbelio.Events.EventBus.Instance.AddListener<GameChannel.TheGameHasFinished> (this, AtGameFinished);
		
		// Publishes this Game so other components can receive it; DetachListeners later removes
		// sticky events of this type.
		Jalbelio.Events.EventBus.Instance.Publish<ProviderRequestAsync<Game>>(new ProviderRequestAsync<Game>(this));
				
		// playersInitialized is false on a fresh Start, so the provider listeners and layer
		// lookups run before any match is built.
		if(!playersInitialized)
		{
			Jalbelio.Events.EventBus.Instance.AddListener<ProviderRequestAsync<UserManager>>(this, (ev) => userManager = ev.instance);
			
			Jalbelio.Events.EventBus.Instance.AddListener<ProviderRequestAsync<BaseTournamentManager>>(this, AtTournamentManager);

			Jalbelio.Events.EventBus.Instance.AddListener<ProviderRequestAsync<SplitTestsManager>>(this, (ev) => splitTestsManager = ev.instance);

			Jalbelio.Events.EventBus.Instance.AddListener<ProviderRequestAsync<IFtueStorage>>(this, AtFtueManager);

			// Looked up by object name; a missing MovingLayer makes InitBoardPrefabs throw, while
			// a missing TouchInputLayer only makes input locking do nothing.
			movingLayer = GameObject.Find ("MovingLayer");
			
			touchInputLayer = GameObject.Find ("TouchInputLayer");
		}
	}
	
	/// <summary>
	/// Request the tournamentModel from TournamentManager.
	/// </summary>
	protected void AtTournamentManager(ProviderRequestAsync<BaseTournamentManager> ev) {
		// A tournament match is used only when the model, its current user match and its shuffle
		// all exist; otherwise the practice match is used.
		tournamentManager = ev.instance;
		// Explicit cast, so a current model of another type throws InvalidCastException.
		tournamentModel = (TournamentModel) tournamentManager.GetCurrentTournamentModel();
		if(tournamentModel != null && tournamentModel.GetCurrentUserMatch() != null && tournamentModel.GetCurrentShuffle() != null)
		{
			// Each player gets the opponent board layout exactly when it is not the local player,
			// e.g. local Player1 gets false and remote Player2 gets true.
			tournamentModel.GetCurrentUserMatch().GetPlayer1().isUsingOpponentBoard = !tournamentModel.GetCurrentUserMatch().GetPlayer1().isLocalPlayer;
			tournamentModel.GetCurrentUserMatch().GetPlayer2().isUsingOpponentBoard = !tournamentModel.GetCurrentUserMatch().GetPlayer2().isLocalPlayer;
			StartCoroutine(StartInit());
		}
		else
		{
			// The practice path casts the manager to TournamentManager, so a different
			// BaseTournamentManager subtype throws here.
			practiceGameModel = ((TournamentManager)ev.instance).GetPracticeGameModel();
			practiceGameModel.GetPracticeMatch().GetPlayer1().isUsingOpponentBoard = !practiceGameModel.GetPracticeMatch().GetPlayer1().isLocalPlayer;
			practiceGameModel.GetPracticeMatch().GetPlayer2().isUsingOpponentBoard = !practiceGameModel.GetPracticeMatch().GetPlayer2().isLocalPlayer;
			StartCoroutine(StartInit());
		}
	}
	
	protected void AtFtueManager(ProviderRequestAsync<IFtueStorage> ev)
	{
		ftueManager = (FtueStorageDefaultMobile) ev.instance;
	}

	private IEnumerator StartInit() {
		// Defers the rest of setup by one frame.
		yield return null;
		
		if(tournamentModel != null && tournamentModel.GetCurrentUserMatch() != null && tournamentModel.GetCurrentShuffle() != null)
		{
			InitPlayers(tournamentModel.GetCurrentShuffle(), tournamentModel.GetCurrentUserMatch());
		}
		// practiceGameModel is assigned only in the practice branch of AtTournamentManager; if
		// both models were set, this later call would replace user, opponents and shuffleModel.
		if(practiceGameModel != null)
		{
			InitPlayers(practiceGameModel.GetCurrentShuffle(), practiceGameModel.GetPracticeMatch());
		}
		
		yield return null;

		// The user is built first and each board is awaited completely, so
		// userSolitaireBoardViewModel exists before any opponent is built and players keeps the
		// user-then-opponents order.
		yield return StartCoroutine(InitPlayer(user));
		
		yield return null;
		
		foreach (Player opponent in opponents)
		{
			yield return StartCoroutine(InitPlayer(opponent));
		}
		
		// FTUE setup runs only after every board is in place, and only if such a component exists
		// in the children.
		FTUEInGameManager ftueInGameManager = GetComponentInChildren<FTUEInGameManager>();
		if (ftueInGameManager != null) {
			ftueInGameManager.Init();
		}
		FinishInit();
	}

	protected void OnSlotChannelReady( SlotChannel.Ready readyEvent )
	{
        // Ignored once a match is built, so a late slot event cannot restart player setup.
        if(!playersInitialized)
		    eventBus.Publish<SolitaireChannel.InitSingleGame>(new SolitaireChannel.InitSingleGame());
	}

	protected void InitSingleGame( SolitaireChannel.InitSingleGame initEvent )
	{
		// Only sorts the players into user and opponents; it builds no boards, and it relies on
		// userManager having been delivered already.
		Logger.Info("Init Single Game");
		
		Player user = userManager.userPlayer;
		Player opponent = new Player
		{
			isLocalPlayer = false,
			isUsingOpponentBoard = true,
		};
		PlayerMatch playerMatch = new PlayerMatch(user, opponent);
		InitPlayers(shuffleModel, playerMatch);
	}

	/// <summary>
	/// Create a new Player class for each human player in this Match.
	/// </summary>
	protected void InitPlayers(ShuffleModel shuffle, PlayerMatch playerMatch)
	{
		// Clearing the old boards first keeps a second InitPlayers from leaving stale boards under
		// this object.
		if(solitaireBoardUser != null)
		{
			GameObjectHelper.Clear(solitaireBoardUser, false);
			solitaireBoardUser = null;
		}
		if(solitaireBoardOpponent != null)
		{
			GameObjectHelper.Clear(solitaireBoardOpponent, false);
			solitaireBoardOpponent = null;
		}

		ShuffleModel shuffleModelToUse = shuffle;
		// The override applies only to an FTUE practice game with split-test data; e.g.
		// "ftue_first_shuffle" = 0 or missing keeps the given shuffle, while a value of 12
		// replaces it with new ShuffleModel(12, true).
		if(splitTestsManager != null && splitTestsManager.HasData() && ftueManager != null && ftueManager.IsPracticeGame())
		{
			int shuffleOverride = splitTestsManager.GetCurrentData().GetValueFor("ftue_first_shuffle", "0").AsInt;
			if(shuffleOverride > 0)
			{
				shuffleModelToUse = new ShuffleModel(shuffleOverride, true);
			}
		}
		shuffleModel = shuffleModelToUse;

		// The chosen shuffle must be non-null here, since GetValue is called on it.
		eventBus.Publish<Jalbelio.Events.DebugChannel.ShuffleID>(new Jalbelio.Events.DebugChannel.ShuffleID(){ value = shuffleModel.GetValue() });

	    // If the match has no local player, user keeps whatever value it had before this call.
	    opponents = new List<Player>();

		for (int i = 0; i < playerMatch.GetPlayerCount(); i++) {
			Player player = playerMatch.GetPlayer (i);
			// Every player in the match is initialized, local or remote.
			player.Init ();
			if (player.isLocalPlayer) {
				user = player;
			} else {
                opponents.Add(player);
			}
			this.Log ("Game","Start game - player " + player.GetFirstName());
		}
	}

	/// <summary>
	/// Do all init required after both players are ready.
	/// </summary>
	private void FinishInit()
	{
		// Built from players, which InitPlayer has filled by this point, so the end manager sees
		// every built board.
		endManager = new EndGameManager(players);
		this.Log ("Game", "endManager players count = " + endManager.allPlayers.Count);
		
		// Score managers are attached only after all players exist, because the shared
		// BonusManager is initialized with the whole list.
		AttachScoreManagerToPlayers();
		
		playersInitialized = true;
		
		if(playersInitialized && modalIsReady)
		{
			// Publishes only if StartGame() has already been called; otherwise StartGame()
			// publishes later.
			Jalbelio.Events.EventBus.Instance.Publish<GameChannel.StartGame>(new GameChannel.StartGame(players, user.gameData.board.myBus, user.gameData.board.endGameManagerBus));
		}
		
		// From now on the user's board can lock or unlock touch input through its own bus.
		user.gameData.board.myBus.AddListener<BoardChannel.SetInputTouchLocked>(this, AtSetTouchInputLocked);
	}
	
	public void StartGame()
	{
		// Marks the caller side ready; if FinishInit has not run yet, the publish is left to
		// FinishInit.
		modalIsReady = true;
		if(playersInitialized && modalIsReady)
		{
			Jalbelio.Events.EventBus.Instance.Publish<GameChannel.StartGame>(new GameChannel.StartGame(players, user.gameData.board.myBus, user.gameData.board.endGameManagerBus));
		}
	}

	/// <summary>
	/// Create a board for a player and then init its tableau, foundation and player header visuals.
	/// </summary>
	protected IEnumerator InitPlayer(Player player) 
	{
		//	Board.
		InitSolitaireBoard( player );
		
		// A row resize is requested after the board, after the power-ups and after the header
		// views, each time the layout may have changed.
		eventBus.Publish<GameChannel.RowResizerLaunch> (new GameChannel.RowResizerLaunch ());
		
		yield return null;

		// Published one frame after the board is created, before its prefabs are attached.
		eventBus.Publish<GameChannel.BoardReadyAfterInitPlayer> (new GameChannel.BoardReadyAfterInitPlayer (player.gameData.board));
		
		yield return StartCoroutine(InitBoardPrefabs(player));
		
		//	Power-ups.

		yield return StartCoroutine(InitPower_Ups(player));

		eventBus.Publish<GameChannel.RowResizerLaunch> (new GameChannel.RowResizerLaunch ());

		InitPlayerAvatar( player );

		yield return null;
		
		InitPlayerScoreView( player );
		yield return null;

		InitPlayerNameView( player );
		yield return null;
		
		eventBus.Publish<GameChannel.RowResizerLaunch> (new GameChannel.RowResizerLaunch ());
		
		// A player joins players only after its whole board and header are built.
		players.Add(player);

		eventBus.Publish<GameChannel.BoardReadyTest> (new GameChannel.BoardReadyTest (player.gameData.board));
	}
	 
	protected void AttachScoreManagerToPlayers()
	{
		// One BonusManager is shared by all players' score managers.
		var bonusManager = new BonusManager();
		bonusManager.Init(players);
		foreach (Player player in players)
		{
			player.managers.scoreManager = new PlayerScore(player, bonusManager);
		}
	}

	private void InitSolitaireBoard(Player user) {
		if(shuffleModel == null)
		{
			// InitPlayers must have run first so a shuffle is set.
			throw new UnityException("Shuffle Model is null.");
		}
		
		GameObject solitaireBoard;
		SolitaireBoardViewModel solitaireBoardViewModel;
		
		// The user prefab is chosen for the local player and also for a remote player not marked
		// to use the opponent board; such a remote player would also overwrite
		// userSolitaireBoardViewModel.
		if(user.isLocalPlayer || (user.isUsingOpponentBoard == false && user.isLocalPlayer == false)) {
			solitaireBoard = (GameObject)GameObject.Instantiate(Jalbelio.ResourceLoading.ResourceLoader.LoadPrefab(new FeatureSkinElementSlugs("PlayerBoard", "SolitaireBoard")));
			solitaireBoard.name = "SolitaireBoardUser";
			solitaireBoardViewModel = solitaireBoard.GetComponent<SolitaireBoardViewModel>();
			userSolitaireBoardViewModel = solitaireBoardViewModel;
			solitaireBoardUser = solitaireBoard;
		}else{
			solitaireBoard = (GameObject)GameObject.Instantiate(Jalbelio.ResourceLoading.ResourceLoader.LoadPrefab(new FeatureSkinElementSlugs("PlayerBoard", "SolitaireBoardOpponent")));
			solitaireBoard.name = "SolitaireBoardOpponent";
			// The opponent prefab's SolitaireBoardOpponentViewModel is held through the base
			// view-model variable so both branches share the steps below.
			solitaireBoardViewModel = solitaireBoard.GetComponent<SolitaireBoardOpponentViewModel>();
			solitaireBoardOpponent = solitaireBoard;
		}
		solitaireBoard.transform.SetParent(transform);
		// Reset after parenting so the board sits at this object's local origin with identity
		// rotation and scale.
		GameObjectHelper.ResetLocalPositionScaleRotation(solitaireBoard, false);

		Logger.Info("Shuffle id = " + shuffleModel.GetValue() + " , type = " + shuffleModel.GetShuffleType());

		// Each board model is dealt from the same shuffle value, so both players get the same
		// deal.
		user.gameData.board = new SolitaireBoardModel(shuffleModel.GetValue(), user, null, null, 8);
		// Dragging, like animation, is only possible on the local player's board.
		user.gameData.board.canDrag = isDragEnabled && user.isLocalPlayer;
		user.gameData.board.moveWithAnimations = withAnimations && user.isLocalPlayer;
		user.gameData.board.shouldHandleNewGameButton = true;

		// The view model is initialized before the board model is attached; the dealer is assigned
		// only after attaching.
		solitaireBoardViewModel.Init();

		solitaireBoardViewModel.AttachModel(user.gameData.board, null);
		
		user.gameData.board.dealer = new DeckDealer();
	}
	
	private IEnumerator InitBoardPrefabs(Player user) {
		//	Foundation.
		GameObject foundationGameObject = PoolManager.SpawnObject( Jalbelio.ResourceLoading.ResourceLoader.LoadPrefab("PlayerBoard", "PlayerFoundation") );
		goToRelease.Add(foundationGameObject);
		Insertable insertableFoundation = foundationGameObject.GetComponent<Insertable>();
		foundationGameObject.name = "PlayerFoundation";
		string scoreAnimationSlotName = "score_animation_player";
		// Same board choice as InitSolitaireBoard: the user-style board gets foundation, tableau,
		// deck, score and name prefabs, and the opponent board gets only the foundation.
		if(user.isLocalPlayer == true || (user.isUsingOpponentBoard == false && user.isLocalPlayer == false)) {
			yield return StartCoroutine(InitBoardPrefabsUser1(user, insertableFoundation, foundationGameObject));
			
			yield return StartCoroutine(InitBoardPrefabsUser2(user));
		} else {
			// Opponent score animations go to a separate slot; the foundation still uses
			// "slot_foundation_player".
			scoreAnimationSlotName = "score_animation_opp";
			//	Foundation.
			eventBus.Publish<SlotChannel.AttachGameObject> (new SlotChannel.AttachGameObject(insertableFoundation, "slot_foundation_player"));
			user.gameData.board.myBus.Publish<SolitaireChannel.AttachedFoundation> (new SolitaireChannel.AttachedFoundation (foundationGameObject, insertableFoundation.labels[0]));
		}
		
		//	Score Animation Generator.
		Jalbelio.Events.EventBus.Instance.Publish<SlotChannel.AttachPrefab>(new SlotChannel.AttachPrefab( "FloatingScores", "ScoreAnimationGenerator", scoreAnimationSlotName, 
						(GameObject go) => {
						// Runs when the slot system creates the generator and forwards it onto
						// this player's own board bus.
						user.gameData.board.myBus.Publish<SolitaireChannel.AttachedScoreAnimations>(new SolitaireChannel.AttachedScoreAnimations (go));
			}, gameObject, true));
 
		// Yielding any non-YieldInstruction value waits one frame in Unity, like yield return
		// null.
		yield return true;

        if (movingLayer == null)
        {
            throw new UnityException("MovingLayer not present");
        }
        
        user.gameData.board.myBus.Publish<SolitaireChannel.AttachedMovingLayer> (new SolitaireChannel.AttachedMovingLayer (movingLayer, "slot_moving_layer"));
		  
		// Dealing starts only after the foundation, tableau, deck and moving layer have been
		// announced on the board bus, and card generation follows the deal request.
		user.gameData.board.myBus.Publish<SolitaireChannel.StartDeal> (new SolitaireChannel.StartDeal());
		
		user.gameData.board.myBus.Publish<BoardChannel.GenerateCardsAfterDeal>(new BoardChannel.GenerateCardsAfterDeal());
	}
	
	private IEnumerator InitBoardPrefabsUser1(Player user, Insertable insertableFoundation, GameObject foundationGameObject)
	{
		//	Foundation.
		eventBus.Publish<SlotChannel.AttachGameObject> (new SlotChannel.AttachGameObject(insertableFoundation, "slot_foundation_user"));
		// The first label of each Insertable is passed with its attach event on the board bus.
		user.gameData.board.myBus.Publish<SolitaireChannel.AttachedFoundation> (new SolitaireChannel.AttachedFoundation (foundationGameObject, insertableFoundation.labels[0]));

		//	Tableau.
		GameObject tableauGameObject = PoolManager.SpawnObject( Jalbelio.ResourceLoading.ResourceLoader.LoadPrefab("PlayerBoard", "GameboardPiles") );
		goToRelease.Add(tableauGameObject);
		Insertable insertableTableau = tableauGameObject.GetComponent<Insertable>();
		eventBus.Publish<SlotChannel.AttachGameObject> (new SlotChannel.AttachGameObject(insertableTableau, "slot_tableau"));
		tableauGameObject.name = "GameboardPiles";
		user.gameData.board.myBus.Publish<SolitaireChannel.AttachedTableau> (new SolitaireChannel.AttachedTableau (tableauGameObject, insertableTableau.labels[0]));
		
		//	Deck.
		GameObject deckGameObject = PoolManager.SpawnObject( Jalbelio.ResourceLoading.ResourceLoader.LoadPrefab("DeckContainer", "DeckContainer") );
		goToRelease.Add(deckGameObject);
		Insertable insertableDeck = deckGameObject.GetComponent<Insertable>();
		eventBus.Publish<SlotChannel.AttachGameObject> (new SlotChannel.AttachGameObject(insertableDeck, "slot_deck_draw_1"));
		deckGameObject.name = "DeckContainer";
		user.gameData.board.myBus.Publish<SolitaireChannel.AttachedDrawAndDiscard> (new SolitaireChannel.AttachedDrawAndDiscard (deckGameObject, insertableDeck.labels[0]));
		// Transform.Find returns null for a missing "Draw/Deck_Refresh" child, so that path must
		// exist or .gameObject throws NullReferenceException.
		userSolitaireBoardViewModel.deckResetGO = deckGameObject.transform.Find("Draw/Deck_Refresh").gameObject;
		
		yield break;
	}
	
	private IEnumerator InitBoardPrefabsUser2(Player user)
	{
		//	Score Text.
		GameObject scoreAreaObject = (GameObject)Instantiate(Jalbelio.ResourceLoading.ResourceLoader.LoadPrefab("ScoreText", "ScoreTextContainer"));
		// This container is created with Instantiate rather than the pool and is not added to
		// goToRelease.
		Insertable insertableScoreArea = scoreAreaObject.GetComponent<Insertable>();
		eventBus.Publish<SlotChannel.AttachGameObject> (new SlotChannel.AttachGameObject(insertableScoreArea, "slot_text_score_area"));
		scoreAreaObject.name = "ScoreTextContainer";
		
		//	Player Names.
		GameObject playerNamesObject = PoolManager.SpawnObject(Jalbelio.ResourceLoading.ResourceLoader.LoadPrefab("PlayerBoard", "PlayersNamesContainer"));
		goToRelease.Add(playerNamesObject);
		Insertable insertablePlayerNames = playerNamesObject.GetComponent<Insertable>();
		eventBus.Publish<SlotChannel.AttachGameObject> (new SlotChannel.AttachGameObject(insertablePlayerNames, "slot_player_names"));
		playerNamesObject.name = "PlayersNamesContainer";
		
		yield break;
	}
	
	private IEnumerator InitPower_Ups(Player user) {
		// Local players get interactive power-ups; the else branch sets up an AI-controlled
		// opponent instead.
		if(user.isLocalPlayer) {
			
			if(hasMagicButton)
			{
				// The magic manager is created only when the magic button is enabled.
				user.managers.magicManager = new UserBoardMagicManager();			
			    user.managers.magicManager.init(user);
				//	MagicPowerUp
				eventBus.Publish<SlotChannel.AttachPrefab> (new SlotChannel.AttachPrefab("MagicButton", "MagicButton", "board_powerup_magic", 
					                                                                     delegate(GameObject go) { 
						GameObjectHelper.ResetLocalPositionScaleRotation(go);
						userSolitaireBoardViewModel.magicBtnGO = go;
						// The buy button is optional and linked only if found, while
						// ButtonUseMagicGame is required by the lookup below.
						var buyMagic = go.transform.Find("ButtonAddMagicGame");
						if(buyMagic != null)
						{
							user.gameData.board.myBus.Publish<SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.BuyMagic>>(new SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.BuyMagic>(buyMagic.gameObject));
						}
						user.gameData.board.myBus.Publish<SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.UseMagic>>(new SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.UseMagic>(go.transform.Find("ButtonUseMagicGame").gameObject));
				}
				,null, false));
				yield return null;
			}

			//	AutoEnd Powerup (Safe/Autofinish cards foundation)
			user.managers.autoEndManager = new AutoEndManager(user, isAutoEndEnabled);
			yield return null;
			
			//	UndoPowerUp
			user.managers.undoManager = new UndoPowerUp.UndoManager ( user );
			eventBus.Publish<SlotChannel.AttachPrefab> (new SlotChannel.AttachPrefab("UndoButton", "UndoButton", "board_powerup_undo", 
				delegate(GameObject go) { 
				GameObjectHelper.ResetLocalPositionScaleRotation(go);
				user.gameData.board.myBus.Publish<SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.UseUndo>>(new SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.UseUndo>(go));
			}
				,null, false));
			yield return null;
			var moduleCardHint = GetMHModule<CardHintMHModule>();

			// The card hint manager prefab is attached only when the CardHintMHModule is present;
			// the hint strategy and button below are set up either way.
			if(moduleCardHint != null)
            {
                eventBus.Publish<SlotChannel.AttachPrefab>(new SlotChannel.AttachPrefab("CardHintManager", "CardHintManager", "card_hint_manager", 
					delegate (GameObject go) {
                    user.gameData.board.myBus.Publish<SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.CardHint>>(new SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.CardHint>(go));
                }
                , null, false));
				
				yield return null;
            }
			
			//	CardHintPowerUp
			user.managers.hintStrategy = new HintPowerUp.HintStrategy(user.gameData.board);
			user.managers.hintManager = new HintPowerUp.HintManager (user.gameData.board.myBus, user.managers.hintStrategy);
			
			eventBus.Publish<SlotChannel.AttachPrefab> (new SlotChannel.AttachPrefab("HintButton", "ButtonHint", "board_powerup_hint", 
					                                                                 delegate(GameObject go) { 
						GameObjectHelper.ResetLocalPositionScaleRotation(go);
						user.gameData.board.myBus.Publish<SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.UseHint>>(new SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.UseHint>(go)); }
				, null, false));
			
			yield return null;
						
			//	CardHighlightManager
			user.managers.cardHighlightManager = new CardHighlightManager (user.gameData.board.myBus);
			//	Board Message Manager.
			user.managers.boardMessagesManager = new BoardMessagesManager(user.gameData.board);
			// The message spawner prefab is attached only when the messages manager reports itself
			// valid.
			if(user.managers.boardMessagesManager.isValid)
			{
				eventBus.Publish<SlotChannel.AttachPrefab>(new SlotChannel.AttachPrefab("BoardMessage", "MessageSpawner", "board_message_spawner", 
				    delegate(GameObject go) {
					    go.GetComponent<BoardMessageSpawner>().Init(user.gameData.board.myBus);
					},null,false));
			}
		} else {
			//	Opponent AI.
			if(fixedDelayHintStrategy >= 0)   //AHT
			{
				// Overrides the AI's hint delay only when the inspector value is zero or more.
				user.aiHelper.fixedDelayHintStrategy = fixedDelayHintStrategy;
			}
			user.managers.hintStrategy = new HintPowerUp.HintStrategy(user.gameData.board);
			user.managers.playerMagicManager = new BoardMagicManager();
			user.managers.playerMagicManager.init(user);
			yield return null;
			// The AI's level comes from the local user's level, so userManager must already be set
			// when an opponent is built.
			user.SetLevel(userManager.userPlayer.GetLevel(true), true);
			Logger.Info("AI starts game with level " + userManager.userPlayer.GetLevel(false) + " +" + userManager.userPlayer.gameData.GetLevelTemporaryModifier());
			user.managers.playerAutoController = new PlayerAutoController (user, true);
			yield return null;
		}
		yield break;
	}
	
	private void InitPlayerAvatar(Player user)
	{
		GameObject avatarGameObject = PoolManager.SpawnObject(Jalbelio.ResourceLoading.ResourceLoader.LoadPrefab("Avatar", "Avatar"));
		Insertable insertableAvatar = avatarGameObject.GetComponent<Insertable>();
		
		// Slot choice matches the board choice in InitSolitaireBoard.
		if(user.isLocalPlayer || (user.isUsingOpponentBoard == false && user.isLocalPlayer == false)) {
			eventBus.Publish<SlotChannel.AttachGameObject>(new SlotChannel.AttachGameObject(insertableAvatar, "slot_user_avatar"));
		} else {
			eventBus.Publish<SlotChannel.AttachGameObject>(new SlotChannel.AttachGameObject(insertableAvatar, "slot_opponent_avatar"));
		}
		avatarGameObject.name = "AvatarBoard" + user.GetFirstName();
		
		// The local player gets the avatar's second label and any other player the first.
		user.gameData.board.myBus.Publish<SolitaireChannel.AttachedAvatarToPlayer> (new SolitaireChannel.AttachedAvatarToPlayer (avatarGameObject, insertableAvatar.labels[user.isLocalPlayer ? 1 : 0], true));
	}
	
	private void InitPlayerScoreView(Player user)
	{
		// Score and name views are bound by text object name, which depends only on whether the
		// player is local.
		user.gameData.board.myBus.Publish<SolitaireChannel.AttachedScoreViewToPlayer> (new SolitaireChannel.AttachedScoreViewToPlayer (user.gameData.board, user.isLocalPlayer ? "TextPlayerScore" : "TextOpponentScore"));
	}
	
	private void InitPlayerNameView(Player user)
	{
		user.gameData.board.myBus.Publish<SolitaireChannel.AttachedNameViewToPlayer> (new SolitaireChannel.AttachedNameViewToPlayer (user, user.isLocalPlayer ? "TextPlayerName" : "TextOpponentName"));
	}
	
	/// <summary>
	/// clear the listeneres set up in this class
	/// </summary>
	private void DetachListeners()
	{
		// Clears this Game's listeners on both buses and removes the sticky provider event, so
		// later subscribers no longer receive this Game.
		eventBus.RemoveAllListeners(this);
		Jalbelio.Events.EventBus.Instance.RemoveAllListeners(this);
		Jalbelio.Events.EventBus.Instance.RemoveStickyEvents(typeof(ProviderRequestAsync<Game>));
	}
	
	public void AtPauseGame(GameChannel.PauseGame e) 
	{
		SetTouchInputLocked(true);
	}
	
	public void AtResumeGame(GameChannel.ResumeGame e) 
	{
		SetTouchInputLocked(false);
	}
	
	public void AtStopGame(GameChannel.StopGame e) 
	{
        try
        {
            // Any exception from locking input is logged instead of propagating out of the event
            // handler.
            SetTouchInputLocked(true);
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogException(ex);
        }
	}
	
	private void AtSetTouchInputLocked(BoardChannel.SetInputTouchLocked e)
	{
		SetTouchInputLocked(e.locked);
	}

	public void AtGameFinished(GameChannel.TheGameHasFinished e)
	{
		SetTouchInputLocked(true);
		// Input stays locked, and since all listeners are removed, later pause or resume events no
		// longer unlock it.
		DetachListeners();
	}
	
	private void SetTouchInputLocked(bool locked)
	{
		// Locking enables the Image on the touch input layer and unlocking disables it; a missing
		// layer or Image makes this a no-op.
		if(touchInputLayer != null)
		{
			Image touchInputLayerImage = touchInputLayer.GetComponent<Image>();
			if(touchInputLayerImage != null)
			{
				touchInputLayerImage.enabled = locked;
			}
		}
	}

	public void UserForfeit()
	{
		// endManager is created in FinishInit, so forfeiting before setup finishes throws
		// NullReferenceException.
		endManager.UserForfeit();
	}

    /// <summary>
    /// Implements the GetGOToRelease method from the IGameRecycler interface
    /// </summary>
	public List<GameObject> GetGOToRelease()
	{
		// Returns the live list itself, so the caller sees later additions and
		// ClearGOToReleaseList.
		return goToRelease;
	}
	/// <summary>
	///  Implements the ClearGOToReleaseList method from the IGameRecycler interface	
	/// </summary>
	public void ClearGOToReleaseList()
	{
		// Only empties the list; the pooled objects are neither despawned nor destroyed here.
		goToRelease.Clear();
	}
}
