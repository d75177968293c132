/*
 * Builds and drives a single-player Klondike solitaire game inside the game modal. Start registers
 * bus listeners, and once the user manager is provided, StartInit starts the tournament.
 * InitPlayer then creates the board model and view, spawns pooled foundation, tableau and deck
 * objects into slots, and adds score, power-up and ad components. FinishInit creates the end-game
 * manager and opens the start screen, but the game itself starts only when that start modal's exit
 * animation ends. Pause, stop and finish events lock touch input by toggling an overlay image.
 * Spawned pooled objects are kept in goToRelease so the modal can return them to their pools on
 * detach.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.ResourceLoading;
using Jalbelio.Events;
using Jalbelio.Navigation;
using AlraVex;
using Jalbelio.Modals;
using CrossPromo;

namespace Jalbelio.SinglePlayer
{
	/// <summary>
	/// Game mode MHMonoBehaviour which controls a single-player game of solitaire. It controls the setup of the
	/// models and views required for the game to work, as well as orchestrating the initialization and in-game management
	/// of game power-ups and various other functionality.
	/// </summary>
	public class GameSinglePlayer : MHMonoBehaviour, IGameRecycler, IModalEventListener
	{
		/// <summary>
		/// When set, the board deals with DeckDealerTestTableau instead of DeckDealer.
		/// </summary>
		public Boolean useTestDeal;
		private Boolean isDragEnabled = true;
		private Boolean withAnimations = true;
		private Boolean isAutoEndEnabled;
		private ShuffleManager shuffleManager;
		private SinglePlayerTournamentManager tournamentManager;

		/// <summary>
		/// Pooled objects spawned during setup, exposed through IGameRecycler so the modal can
		/// return them to PoolManager on detach and then clear the list.
		/// </summary>
		List<GameObject> goToRelease = new List<GameObject>();

		private Player user;
		private SinglePlayerEndGameManager endManager;
		private GameObject solitaireBoardUser;
		private GameObject movingLayer;
		private GameObject touchInputLayer;
		private GameObject menuBarContainer;
		private MenuBarSinglePlayer menuBar;
		/// <summary>
		/// Mirrors the last value passed to SetTouchInputLocked; the back-button handler ignores
		/// presses while it is true.
		/// </summary>
		private Boolean inputIsLocked;
		private RandomBannerVM bannerAdViewModel;

		/// <summary>
		/// View model on the instantiated SolitaireBoard prefab; the menu bar, auto-win runner,
		/// hint animator and the AutoWin listener all use it.
		/// </summary>
		public SolitaireBoardViewModel userSolitaireBoardViewModel;

		//Functions
		#region Standard Unity
		/// <summary>
		/// Adds event bus listeners to event messages and sticky events, setting off the process of initializing the game. 
		/// </summary>
		new void Start ()
		{
			base.Start ();
			// Both layers are looked up by name in the scene. Touch locking skips a missing
			// TouchInputLayer, but InitBoardPrefabs throws if MovingLayer is missing.
			movingLayer = GameObject.Find("MovingLayer");
			touchInputLayer = GameObject.Find("TouchInputLayer");
			EventBus.Instance.AddListener<GameChannel.PauseGame>(this, AtPauseGame);
			EventBus.Instance.AddListener<GameChannel.ResumeGame>(this, AtResumeGame);
			EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStop);
			EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, AtGameFinished);
			EventBus.Instance.AddListener<TournamentChannel.GameStartModalAnimationExited>(this, AtGameStartModalAnimationExited);
			EventBus.Instance.AddListener<GameChannel.NewGameSinglePlayerPressed>(this, AtNewGameWillStart);
			EventBus.Instance.AddListener<GameChannel.NewLeaderboardPlayPressed>(this, AtNewLeaderboardWillStart);

			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(
				this,
				delegate(StickyChannel.ProviderRequestAsync<BaseTournamentManager> ev) {

					// The cast throws InvalidCastException if the provided tournament manager is
					// not a SinglePlayerTournamentManager.
					this.tournamentManager = (SinglePlayerTournamentManager)ev.instance;
				}
			);
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<ShuffleManager>>(
				this,
				delegate(StickyChannel.ProviderRequestAsync<ShuffleManager> ev) {

					this.shuffleManager = ev.instance;
				}
			);
			// Initialisation starts from this handler, so tournamentManager and shuffleManager
			// must already be set by the two listeners above when the user manager arrives;
			// StartInit uses both directly.
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<UserManager>>(
				this,
				delegate(StickyChannel.ProviderRequestAsync<UserManager> ev) {
					this.user = ev.instance.userPlayer;
					StartCoroutine(this.StartInit());
				}
			);
		}

		/// <summary>
		/// The tournament is started before the board is built because InitSolitaireBoard reads the
		/// current shuffle from the tournament model.
		/// </summary>
		private  IEnumerator StartInit ()
		{
			EventBus.Instance.Publish(new TournamentChannel.TournamentOriginChanged(TournamentStartOrigin.MainMenu));
			tournamentManager.StartTournament(shuffleManager);
			yield return StartCoroutine(InitPlayer(this.user));
			// Waits one more frame after player setup before the end-game manager is created and
			// the start screen opened.
			yield return null;
			FinishInit();
		}

		#endregion

		//General setup
		//Player init
		protected IEnumerator InitPlayer(Player player) {
			// Setup yields a frame before building the board and again before spawning prefabs.
			// RowResizerLaunch is published once after the board view exists and again after the
			// power-ups are attached.
			yield return null;
			InitSolitaireBoard(player);
			eventBus.Publish(new GameChannel.RowResizerLaunch());
			yield return null;

			yield return StartCoroutine(InitBoardPrefabs(player));
			eventBus.Publish(new GameChannel.BoardReadyAfterInitPlayer(player.gameData.board));
			// The score manager is created here, but it is only enabled later in FinishInit.
			AttachScoreManager();
			yield return StartCoroutine(InitPower_Ups(player));

			eventBus.Publish(new GameChannel.RowResizerLaunch());
			// GenerateCardsAfterDeal goes on the board's own bus, after InitBoardPrefabs has
			// already published StartDeal there.
			user.gameData.board.myBus.Publish(new BoardChannel.GenerateCardsAfterDeal());
			eventBus.Publish(new GameChannel.BoardReadyTest(player.gameData.board));

			// Init ads
			yield return StartCoroutine(InitAds());
		}

		/// <summary>
		/// Instantiates the board view under this object, builds the model from the current shuffle
		/// value with Klondike rules, and wires the view to it. The menu bar and auto-win runner
		/// are attached through slot events whose callbacks capture the board and view model.
		/// </summary>
		private void InitSolitaireBoard(Player user) {
            solitaireBoardUser = Instantiate(ResourceLoader.LoadPrefab(new FeatureSkinElementSlugs("PlayerBoard", "SolitaireBoard")));
            solitaireBoardUser.name = "SolitaireBoardUser";
			userSolitaireBoardViewModel = solitaireBoardUser.GetComponent<SolitaireBoardViewModel>();
			solitaireBoardUser.transform.SetParent(transform);
			GameObjectHelper.ResetLocalPositionScaleRotation(solitaireBoardUser, false);

			Logger.Info("Shuffle id = " + tournamentManager.GetCurrentTournamentModel().GetCurrentShuffle().GetValue() + " , type = " + tournamentManager.GetCurrentTournamentModel().GetCurrentShuffle().GetShuffleType());
			user.gameData.board = new SolitaireBoardModel(tournamentManager.GetCurrentTournamentModel().GetCurrentShuffle().GetValue(), user, null, new CardRulesKlondike(true), 8) ;
            // These board flags copy this component's settings. CheckPlayerHelper later switches
            // moveWithAnimations off for a while and restores it from withAnimations.
            user.gameData.board.canDrag = isDragEnabled;
			user.gameData.board.moveWithAnimations = withAnimations;
			user.gameData.board.shouldHandleNewGameButton = false;
            user.gameData.board.pileMovingFamilyCount = 20;
			userSolitaireBoardViewModel.Init();
			// The view model is initialised before the model is attached, and the modal argument
			// is null here.
			userSolitaireBoardViewModel.AttachModel(user.gameData.board, (GameModalKlondike)null);

			if (useTestDeal)
			{
				user.gameData.board.dealer = new DeckDealerTestTableau();
			}
			else
			{
				user.gameData.board.dealer = new DeckDealer();
			}

			user.gameData.boardTimer = new BoardTimer(user.gameData.board.myBus, -1, 2);

			// Instantiate the menu bar
			eventBus.Publish(new SlotChannel.ForceAttachGameObject("slot_menu_bar", Navigation.Manager.ScreenType.Modal, "MenuBar", "MenuBar", (GameObject go) => {
				// Runs when the menu bar is attached to slot_menu_bar. InitPower_Ups later passes
				// menuBarContainer as the parent for the auto-win and undo buttons, so it reads
				// whatever this callback has set by then.
				menuBarContainer = go;
				GameObjectHelper.ResetLocalPositionScaleRotation(go, true);
				menuBar = go.GetComponent<MenuBarSinglePlayer>();
				menuBar.Init(user.gameData.board, userSolitaireBoardViewModel);
			}));

			// The auto-win runner prefab is attached under this object and bound to the same board
			// and view model.
			EventBus.Instance.Publish<SlotChannel.AttachPrefab>(new SlotChannel.AttachPrefab("AutoWinButton", "AutoWinRunner", "slot_auto_win_runner", (GameObject go) => {
				//attach Autowin manager
				go.GetComponent<AutoWinRunner>().AttachToBoard(user.gameData.board, userSolitaireBoardViewModel);
			}, gameObject));
		}

		/// <summary>
		/// Spawns the foundation from the pool and records it for release, then lets
		/// InitBoardPrefabsUser1 place the foundation, tableau and deck. Only after that does it
		/// hand the board the moving layer and publish StartDeal, so every pile region is attached
		/// before dealing.
		/// </summary>
		private IEnumerator InitBoardPrefabs(Player user) {
			
			GameObject foundationGameObject = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("PlayerBoard", "PlayerFoundation"));
			goToRelease.Add(foundationGameObject);
			Insertable insertableFoundation = foundationGameObject.GetComponent<Insertable>();
			foundationGameObject.name = "PlayerFoundation";

			yield return StartCoroutine(InitBoardPrefabsUser1(user, insertableFoundation, foundationGameObject));

			// Throwing here ends this coroutine, so StartDeal is never published.
			if (movingLayer == null)
				throw new UnityException("MovingLayer not present");

			user.gameData.board.myBus.Publish(new SolitaireChannel.AttachedMovingLayer(movingLayer, "slot_moving_layer"));

			user.gameData.board.myBus.Publish(new SolitaireChannel.StartDeal());
		}

		private IEnumerator InitBoardPrefabsUser1(Player user, Insertable insertableFoundation, GameObject foundationGameObject) {
			// Each pooled object is placed in its slot on the global bus and then announced on the
			// board bus with the first label of its Insertable, so each Insertable needs at least
			// one label.
			eventBus.Publish(new SlotChannel.AttachGameObject(insertableFoundation, "slot_foundation_user"));
			user.gameData.board.myBus.Publish(new SolitaireChannel.AttachedFoundation(foundationGameObject, insertableFoundation.labels[0]));

			GameObject tableauGameObject = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("PlayerBoard", "GameboardPiles"));
			goToRelease.Add(tableauGameObject);
			Insertable insertableTableau = tableauGameObject.GetComponent<Insertable>();
			eventBus.Publish(new SlotChannel.AttachGameObject(insertableTableau, "slot_tableau"));
			tableauGameObject.name = "GameboardPiles";
			user.gameData.board.myBus.Publish(new SolitaireChannel.AttachedTableau(tableauGameObject, insertableTableau.labels[0]));

			GameObject deckGameObject = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("DeckContainer", "DeckContainer"));
			goToRelease.Add(deckGameObject);
			Insertable insertableDeck = deckGameObject.GetComponent<Insertable>();
			eventBus.Publish(new SlotChannel.AttachGameObject(insertableDeck, "slot_deck_draw_1"));
			deckGameObject.name = "DeckContainer";
			user.gameData.board.myBus.Publish(new SolitaireChannel.AttachedDrawAndDiscard(deckGameObject, insertableDeck.labels[0]));
			// The deck refresh child is found by path. If Draw/Deck_Refresh is missing, Find
			// returns null and this line throws; the hint animator later receives this object.
			userSolitaireBoardViewModel.deckResetGO = deckGameObject.transform.Find("Draw/Deck_Refresh").gameObject;

			yield break;
		}

		/// <summary>
		/// Creates the auto-end, undo, hint, magic and highlight managers on the user and attaches
		/// their buttons through slot events, yielding between groups. Each button callback
		/// connects its object to the board bus.
		/// </summary>
		private IEnumerator InitPower_Ups(Player user) {
			user.managers.autoEndManager = new AutoEndManager(user, isAutoEndEnabled);
			yield return null;
			eventBus.Publish(new SlotChannel.AttachPrefab("AutoWinButton", "AutoWinButton", "slot_auto_win_button", (GameObject go) => {
				user.gameData.board.myBus.Publish(new SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.AutoEnd>(go));
			}, menuBarContainer));

			user.managers.undoManager = new UndoPowerUp.UndoManager(user, null);
			eventBus.Publish(new SlotChannel.AttachPrefab("UndoButton", "UndoButton", "board_powerup_undo", (GameObject go) => {
				user.gameData.board.myBus.Publish(new SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.UseUndo>(go));
			}, menuBarContainer));

			yield return null;
			user.managers.hintStrategy = new HintPowerUp.HintStrategy(user.gameData.board);
			user.managers.hintManager = new HintPowerUp.HintManager(user.gameData.board.myBus, user.managers.hintStrategy);
            user.managers.playerMagicManager = new BoardMagicManager();
            user.managers.playerMagicManager.init(user);
			eventBus.Publish(new SlotChannel.AttachPrefab("HintButton", "ButtonHint", "board_powerup_hint", (GameObject go) => {
				GameObjectHelper.ResetLocalPositionScaleRotation(go, true);
				go.GetComponent<HintButton>().AttachToBoardBus(user.gameData.board.myBus);
                // Needs deckResetGO set in InitBoardPrefabsUser1 and the view model's magicBtnGO.
                go.GetComponent<HintAnimator>().Init(userSolitaireBoardViewModel, userSolitaireBoardViewModel.deckResetGO, userSolitaireBoardViewModel.magicBtnGO);
				go.GetComponent<AutoHint>().SetBoardViewModel(userSolitaireBoardViewModel);
			}));

			yield return null;
			user.managers.cardHighlightManager = new CardHighlightManager(user.gameData.board.myBus);

			// Runs last, so the optional helper plays with every manager already in place.
			CheckPlayerHelper();
		}

		/// <summary>
		/// The banner is attached only when ads are enabled and the banner manager is initialised.
		/// Otherwise bannerAdViewModel stays null, and Show and HideAndReleaseBanner then do
		/// nothing with it.
		/// </summary>
		private IEnumerator InitAds() {
			// If the ads are enabled, show the ad banner
			if (RenlaLor.isEnabled && RenlaLor.GetInstance().bannerManager.initialized) {
				eventBus.Publish<SlotChannel.AttachPrefab>(new SlotChannel.AttachPrefab("AdMob", "GameBanner", "banner_in_game", (GameObject go) => {
					// Setup container
					GameObjectHelper.SetStretched(go);
					GameObjectHelper.ResetLocalPositionScaleRotation(go, true);

					// Get the banner ad view model
					bannerAdViewModel = go.GetComponentInChildren<RandomBannerVM>();
					bannerAdViewModel.Init();
				}));
			}

			yield break;
		}

		//this is the end of the init method
		private void FinishInit()
		{
			endManager = new SinglePlayerEndGameManager(user);
			Log("GameSinglePlayer", "Created EndGameManager " + endManager.ToString());
			//connect score manager to board...
			EnabeleScoreManagerScore();

			//send start game context
			EventBus.Instance.Publish(new NavigationChannel.Open(new MHNavigationChannel.GameStartScreen(Navigation.Manager.ScreenType.Modal)));

			// An AutoWin on the board bus locks touch input. DetachListeners removes this listener
			// together with this object's other board-bus listeners.
			userSolitaireBoardViewModel.getModel().myBus.AddListener<BoardChannel.AutoWin>(
				this,
				delegate(BoardChannel.AutoWin ev) {
					SetTouchInputLocked(true);
				}
			);
		}

		/// <summary>
		/// Fires after the start modal opened in FinishInit animates out. Only then does the game
		/// start, with the user as the sole player and the board's two buses.
		/// </summary>
		private void AtGameStartModalAnimationExited(TournamentChannel.GameStartModalAnimationExited e)
		{
			EventBus.Instance.Publish(new GameChannel.StartGame(new List<Player> {user}, 
				user.gameData.board.myBus,
				user.gameData.board.endGameManagerBus));

			//Show ads
			if (bannerAdViewModel != null) {
				bannerAdViewModel.Show();
			}
		}

		#region Score Managers
		//Score management
		protected void AttachScoreManager()
		{
			//Setup score managers
			PlayerScoreSinglePlayer playerScoreManager = new PlayerScoreSinglePlayer(this.user);
			// Stored on the user so that EnabeleScoreManagerScore can cast it back and enable it.
			user.managers.scoreManager = playerScoreManager;
		}

		protected void EnabeleScoreManagerScore()
		{
			PlayerScoreSinglePlayer playerScoreManager = (PlayerScoreSinglePlayer) user.managers.scoreManager;
			playerScoreManager.EnableScore();
		}

		#endregion

		/// <summary>
		/// Check application bootstrap receiver for a valid Jalbelio Module, initializing the player's helper with information from the Jalbelio Modules.
		/// </summary>
		void CheckPlayerHelper()
		{
			// The helper runs only when the module is present and enabled. Animations are switched
			// off during the run and restored from withAnimations afterwards.
			SinglePlayerHelperMHModule singlePlayerHelper = MHMonoBehaviour.GetMHModule<SinglePlayerHelperMHModule>();
			if (singlePlayerHelper != null && singlePlayerHelper.enabled.AsBool){
				//force animations off
				user.gameData.board.moveWithAnimations = false;

				// use_magic selects the controller overload that also takes magic counts and the
				// user's AI chances.
				if (singlePlayerHelper.use_magic.AsBool){
					//high auto turn
				user.managers.playerAutoController = new PlayerHelperAutoController(user, singlePlayerHelper.max_operation_count.AsInt, singlePlayerHelper.magic_count.AsInt, singlePlayerHelper.magic_use_operations.AsInt, user.aiHelper.GetChancesForLevelToUseMagic(), singlePlayerHelper.fixed_ai_level.AsInt,singlePlayerHelper.extra_magic_operations.AsInt, user.aiHelper.GetChancesForLevelToUseExtraMagic(), singlePlayerHelper.reset_deck_at_end.AsBool, 0);
				}else{
					//simple auto turn
					user.managers.playerAutoController = new PlayerHelperAutoController(user, singlePlayerHelper.max_operation_count.AsInt, singlePlayerHelper.reset_deck_at_end.AsBool);
				}

				//start auto win
				user.managers.playerAutoController.Enable();
				// The controller is enabled, started, stopped, disabled and dropped within this
				// one call, so none of it stays on the user afterwards.
				user.managers.playerAutoController.Start();
				user.managers.playerAutoController.Stop();
				user.managers.playerAutoController.Disable();

				//detach auto win
				user.managers.playerAutoController = null;

				//reinsert animations
				user.gameData.board.moveWithAnimations = withAnimations;
			}
		}

		/// <summary>
		/// Removes this object's listeners from the global bus and the board bus, clears sticky
		/// ProviderRequestAsync&lt;Game&gt; events, and drops the menu bar reference, which makes
		/// the back-button handler do nothing.
		/// </summary>
		private void DetachListeners()
		{
			//Remove listeners
			eventBus.RemoveAllListeners(this);
			eventBus.RemoveStickyEvents(typeof(StickyChannel.ProviderRequestAsync<Game>));
			userSolitaireBoardViewModel.getModel().myBus.RemoveAllListeners(this);
			menuBar = null;

		}

		public void AtPauseGame(GameChannel.PauseGame e)
		{
			SetTouchInputLocked(true);
		}

		public void AtResumeGame(GameChannel.ResumeGame e)
		{
			SetTouchInputLocked(false);
		}

		/// <summary>
		/// Exceptions from locking are logged here instead of reaching whoever published the event.
		/// </summary>
		public void AtBeforeStop(GameChannel.BeforeStopGame e)
		{
			try {
				SetTouchInputLocked(true);
			}
			catch(Exception ex){
				Debug.LogException(ex);
			}
		}

		/// <summary>
		/// Input is locked before the listeners are removed, so the lock stays on because no later
		/// resume event can reach this object.
		/// </summary>
		public void AtGameFinished(GameChannel.TheGameHasFinished e)
		{
			Logger.Info("AtGameFinished --- the result is "+e.gameResult.GetResult());
			//block pausing
			SetTouchInputLocked(true);
			DetachListeners();
			HideAndReleaseBanner();
		}

		/// <summary>
		/// Enables the TouchInputLayer image while locked and disables it when unlocked.
		/// inputIsLocked is updated even when the layer or its Image is missing.
		/// </summary>
		void SetTouchInputLocked(Boolean locked)
		{
			inputIsLocked = locked;
			if (touchInputLayer != null)
			{
				Image touchInputLayerImage = touchInputLayer.GetComponent<Image>();
				if (touchInputLayerImage != null)
				{
					touchInputLayerImage.enabled = locked;
				}
			}
		}

		private void AtNewGameWillStart(GameChannel.NewGameSinglePlayerPressed e) {
			HideAndReleaseBanner();
		}

		private void AtNewLeaderboardWillStart(GameChannel.NewLeaderboardPlayPressed e) {
			HideAndReleaseBanner();
		}

		/// <summary>
		/// The reference is set to null after release, so repeated calls from the new-game,
		/// leaderboard and finish events do nothing.
		/// </summary>
		private void HideAndReleaseBanner() {
			if (bannerAdViewModel != null) {
				bannerAdViewModel.Hide();
				bannerAdViewModel.Release();
				bannerAdViewModel = null;
			}
		}

		#region IModalEventListener implementation
		public void AtModalAttach (ModalChannel.AtModalAttach e)
		{
		}

		public void AtModalShow (ModalChannel.AtModalShow e)
		{
		}

		public void AtModalClickOverlay (ModalChannel.AtModalClickOverlay e)
		{
		}

		/// <summary>
		/// A back-button press only closes an open new-game context menu, and only while input is
		/// unlocked and the menu bar is still attached.
		/// </summary>
		public void AtModalClickClose (ModalChannel.AtModalTouchClose e)
		{
			if (e.isBackButton && !inputIsLocked && menuBar != null) {
				if (menuBar.NewGameContextMenuIsOpen()) {
					menuBar.ToggleNewGameContextMenu();
				}
			}
		}

		public void AtModalHide (ModalChannel.AtModalHide e)
		{
		}

		public void AtModalDetach (ModalChannel.AtModalDetach e)
		{
		}

		public void AtModalEnter (ModalChannel.AtModalEnter e)
		{
		}

		public void AtModalExit (ModalChannel.AtModalExit e)
		{
		}

		public void AtModalInAnimationFinished (ModalChannel.AtModalInAnimationFinished e)
		{
		}

		public void AtModalOutAnimationFinished (ModalChannel.AtModalOutAnimationFinished e)
		{
		}
		#endregion

		#region IGameRecycler implementation

		/// <summary>
		/// Returns the live list rather than a copy; the modal iterates it and then calls
		/// ClearGOToReleaseList.
		/// </summary>
		public List<GameObject> GetGOToRelease ()
		{
			return goToRelease;
		}

		public void ClearGOToReleaseList ()
		{
			goToRelease.Clear();
		}

		#endregion
	}
}
