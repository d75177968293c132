/*
 * Builds one player's half of a two-player solitaire screen and tears it down again. The
 * Init(bool) coroutine caches sibling components and then asks the slot system, through
 * AttachPrefab events, to place the foundation, tableau and deck prefabs. It then connects the
 * children of the inner slots to the base handlers. Finally it attaches the score bar, timer,
 * score text, power-up buttons and managers, and publishes the deal events. isBottomPlayer selects
 * the bottom or top slot names and the half of the screen treated as this board's area. Attach
 * callbacks record pooled views in objectsToReleaseInOrder, which ReleaseObjectsToPools walks once
 * StopGame arrives.
 */
using System.Collections;
using System.Collections.Generic;
using HintPowerUp;
using UnityEngine;
using Jalbelio.Events;
using AlraVex;
using UndoPowerUp;

namespace Jalbelio.VersusSolitaire {
	public class SolitaireBoardVersusVM : SolitaireBoardKlondikeVM {
		public GameObject FoundationSlotGO;
		public GameObject DrawDiscardSlotGO;
		public GameObject MovingLayerSlotGO;
		public GameObject TableauSlotGO;
		public GameObject ProgressBarSlotGO;
		public VersusTournamentModel tournamentModel;

		/// <summary>
		/// Assigned by the deck slot callback in InitMainComponents. The hint button callback later
		/// reads its Draw/Deck_Refresh child, so the deck must be attached before the hints are set
		/// up.
		/// </summary>
		protected GameObject DeckContainer;
		protected bool isBottomPlayer;
		/// <summary>
		/// Set on the first StopGame, so later StopGame events do not detach or release anything a
		/// second time.
		/// </summary>
		protected bool stoppedGame;

		/// <summary>
		/// Callbacks insert at index 0, so the list holds the last attached object first and
		/// releases run in reverse attach order. The 30 is only the starting capacity.
		/// </summary>
		protected List<IPoolRelease> objectsToReleaseInOrder = new List<IPoolRelease>(30);
		
		public SolitaireBoardVersusVM() {
		}

		/// <summary>
		/// Left empty. All setup goes through the Init(bool) coroutine, which needs to know which
		/// side of the screen the board is on.
		/// </summary>
		public override void Init() {
		}

		public IEnumerator Init(bool isBottomPlayer) {
			this.isBottomPlayer = isBottomPlayer;
			// A zero sizeDelta makes the rect's size come only from its anchors.
			if (GetComponent<RectTransform>())
				GetComponent<RectTransform>().sizeDelta =
					new Vector2(0, 0);
			animationLayer = MovingLayerSlotGO;

			viewPrefabs = GetComponent<SolitaireBoardViewPrefabs>();
			pileController = GetComponent<SolitaireBoardPileController>();
			pileAnimator = GetComponent<SolitaireBoardPileAnimator>();
			pileAnimator.boardViewModel = this;
			cardAnimator = GetComponent<SolitaireBoardCardAnimator>();
			cardAnimator.boardViewModel = this;
			pileModelToViewModel = new Dictionary<CardPileModel, CardPileViewModel>();
			cardModelToViewModel = new Dictionary<Card, CardViewModel>();

			deckDrawAfterReset = GetComponent<DeckDrawAfterReset>();

			yield return null;
			// The three stages run one after another. InitMainComponents creates DeckContainer,
			// which InitComponents reads in the hint button callback. InstantiateInnerComponents
			// reads the children of the slot objects before the buttons and managers are attached.
			yield return StartCoroutine(InitMainComponents(isBottomPlayer));
			yield return StartCoroutine(InstantiateInnerComponents());
			
			yield return StartCoroutine(InitComponents(isBottomPlayer));
		}

		protected IEnumerator InitMainComponents(bool isBottomPlayer) {
			var player = getModel().player;
			// Keeps the tableau's width delta and zeroes its height delta, so its height comes
			// only from its vertical anchors.
			SlotChannel.CustomModalSetup tableauCallback = (go) => {
				var drawRect = go.GetComponent<RectTransform>();
				drawRect.sizeDelta = new Vector2(drawRect.sizeDelta.x, 0f);
			};
			if (isBottomPlayer) {
				eventBus.Publish<SlotChannel.AttachPrefab>(
					new SlotChannel.AttachPrefab("PlayerBoard", "PlayerFoundationBottom", "slot_foundation_player",
						null, gameObject, false));
				yield return null;
				yield return null;
				eventBus.Publish<SlotChannel.AttachPrefab>(
					new SlotChannel.AttachPrefab("PlayerBoard", "GameboardPilesBottom", "slot_tableau", tableauCallback,
						gameObject, false));
				yield return null;
				yield return null;
				eventBus.Publish<SlotChannel.AttachPrefab>(
					new SlotChannel.AttachPrefab("DeckContainer", "DeckContainerBottom", "slot_deck_draw_1",
						(go) => { DeckContainer = go; }, gameObject, false));
			}
			else {
				eventBus.Publish<SlotChannel.AttachPrefab>(
					new SlotChannel.AttachPrefab("PlayerBoard", "PlayerFoundationTop", "slot_foundation_player", null,
						gameObject, false));
				yield return null;
				yield return null;
				eventBus.Publish<SlotChannel.AttachPrefab>(
					new SlotChannel.AttachPrefab("PlayerBoard", "GameboardPilesTop", "slot_tableau", tableauCallback,
						gameObject, false));
				yield return null;
				yield return null;
				eventBus.Publish<SlotChannel.AttachPrefab>(
					new SlotChannel.AttachPrefab("DeckContainer", "DeckContainerTop", "slot_deck_draw_1",
						(go) => { DeckContainer = go; }, gameObject, false));
			}

			yield return null;
			yield return null;
			// The dealer is set on the board model here, before InitComponents publishes StartDeal
			// at its end.
			player.gameData.board.dealer = new DeckDealer();
		}

		protected IEnumerator InitComponents(bool isBottomPlayer) {
			var player = getModel().player;
			// Both branches below set all three slugs, so none of them stays empty.
			var endGameTimerSlug = "";
			var scoreProgressSlug = "";
			var boardScoreSlug = "";
			if (isBottomPlayer) {
				endGameTimerSlug = "EndGameTimerBottom";
				scoreProgressSlug = "ScoreProgressBarBottom";
				boardScoreSlug = "BoardScoreBottom";
			}
			else {
				endGameTimerSlug = "EndGameTimerTop";
				scoreProgressSlug = "ScoreProgressBarTop";
				boardScoreSlug = "BoardScoreTop";
			}

			eventBus.Publish<SlotChannel.AttachPrefab>(
				new SlotChannel.AttachPrefab("ScoreProgressBar", scoreProgressSlug, "slot_progress_bar",
					scoreBar => {
						// The score bar binds to this player's board model, so it reacts to that
						// board's relative-score events.
						scoreBar.GetComponent<ScoreVersusProgressBar>().AttachBoardBus(player.gameData.board);
						objectsToReleaseInOrder.Insert(0, scoreBar.GetComponent<IPoolRelease>());
					}, gameObject));

			yield return null;
			eventBus.Publish<SlotChannel.AttachPrefab>(
				new SlotChannel.AttachPrefab("EndGameTimer", endGameTimerSlug, "slot_end_game_timer", (go) => {
					// The timer view listens on the end-game manager's bus that the board holds,
					// and is told which player it belongs to.
					go.GetComponent<VersusEndGameTimer>().AttachToBoard(player.gameData.board.endGameManagerBus, player);
					objectsToReleaseInOrder.Insert(0, go.GetComponent<IPoolRelease>());
				}, gameObject));
			yield return null;

			eventBus.Publish<SlotChannel.AttachPrefab>(
				new SlotChannel.AttachPrefab("ScoreText", "ScoreTextContainer", "slot_text_score_area",
					(scoreText) => {
						scoreText.GetComponentInChildren<ScoreView>().AttachToBoardBus(player.gameData.board);
						scoreText.GetComponent<ScoringAnimationsViewModel>().AttachToBoardBus(this);
						// Every IPoolRelease component on the score text root is inserted
						// together, ahead of the entries recorded earlier.
						objectsToReleaseInOrder.InsertRange(0, scoreText.GetComponents<IPoolRelease>());
					}, gameObject));

			yield return null;
			// The magic manager is created and initialised for this player before the magic button
			// is attached.
			player.managers.magicManager = new UserBoardMagicManager();
			player.managers.magicManager.init(player);

			yield return null;
			eventBus.Publish<SlotChannel.AttachPrefab>(
				new SlotChannel.AttachPrefab("MagicButton", "ButtonMagicUse", "slot_magic",
					(button) => {
						button.GetComponentInChildren<LimitedUsageVM>().AttachModel(tournamentModel.GetMagicFor(player));
						button.GetComponentInChildren<MagicButtonLimitedUsage>().AttachToBoardBus(this);
					}, gameObject, false));
			
			//autoEndManager
			player.managers.autoEndManager = new AutoEndManager(player, true);
			yield return null;
			// The undo manager and the undo button's LimitedUsageVM are both given the usage
			// object that tournamentModel returns for this player.
			player.managers.undoManager = new UndoManager(player, tournamentModel.GetUndoFor(player));
			eventBus.Publish<SlotChannel.AttachPrefab>(
				new SlotChannel.AttachPrefab("UndoButton", "UndoButton", "slot_undo",
					(button) => {
						button.GetComponentInChildren<LimitedUsageVM>().AttachModel(tournamentModel.GetUndoFor(player));
						button.GetComponent<IUndoButton>().AttachToBoardBus(player.gameData.board.myBus);
					}, gameObject, false));

			yield return null;

			// The strategy reads the board model, and the hint manager listens on the board's bus
			// with that strategy. Both exist before the hint button is attached.
			player.managers.hintStrategy = new HintStrategy(player.gameData.board);
			player.managers.hintManager = new HintManager(player.gameData.board.myBus, player.managers.hintStrategy);
			player.managers.cardHighlightManager = new CardHighlightManager(player.gameData.board.myBus);
			yield return null;
			eventBus.Publish<SlotChannel.AttachPrefab>(
				new SlotChannel.AttachPrefab("HintButton", "ButtonHint", "slot_hint",
					(button) => {
						var hintAnimator = button.GetComponent<HintAnimator>();
						// Both objects are looked up by child path: one under DeckContainer and
						// one under this board's transform. Transform.Find returns null when a
						// path is missing, and reading .gameObject on that null throws.
						hintAnimator.Init(this, DeckContainer.transform.Find("Draw/Deck_Refresh").gameObject,
							transform.Find("PowerupMagicSlot/ButtonMagicUse/Button").gameObject);
						button.GetComponent<AutoHint>().SetBoardViewModel(this);
					}, gameObject, false));
			
			yield return null;
			eventBus.Publish<SlotChannel.AttachPrefab>(new SlotChannel.AttachPrefab("NewGameButton", "NewGameButton",
				"slot_new_game", (button) => {
					button.GetComponent<NewGameButton>().AttachToBoard(player.gameData.board);
					objectsToReleaseInOrder.Insert(0, button.GetComponent<IPoolRelease>());
				}, gameObject));
			
			yield return null;
			// Two prefabs, the score and its background, go into the same boardScoreSlug slot.
			// Each has its local position, scale and rotation reset so it sits at the slot origin.
			eventBus.Publish<SlotChannel.AttachPrefab>(new SlotChannel.AttachPrefab("WinLocalTournament", boardScoreSlug,
				"local_tourn_board_score", (button) => {
					var lt = button.GetComponent<LocalTournamentsBoardScore>();
					lt.Init(boardModel.player);
					objectsToReleaseInOrder.Insert(0, button.GetComponent<IPoolRelease>());
					GameObjectHelper.ResetLocalPositionScaleRotation(button);
				}, gameObject));
			
			eventBus.Publish<SlotChannel.AttachPrefab>(new SlotChannel.AttachPrefab("WinLocalTournament", boardScoreSlug,
				"local_tourn_board_score_background", (button) => {
					objectsToReleaseInOrder.Insert(0, button.GetComponent<IPoolRelease>());
					GameObjectHelper.ResetLocalPositionScaleRotation(button);
				}, gameObject));

			yield return null;
			eventBus.Publish<SlotChannel.AttachPrefab>(new SlotChannel.AttachPrefab("PauseModal", "PauseButton", "pause_button_board",
				button => {
					button.GetComponent<PauseButtonBoardVM>().Init();
					objectsToReleaseInOrder.Insert(0, button.GetComponent<IPoolRelease>());
				}, gameObject));
			
			
			yield return null;
			// The deal events are published only after every view and manager above is in place.
			// They reach AtStartDeal and AtGenerateCards only if AttachModel has already
			// subscribed them on this board's bus.
			player.gameData.board.myBus.Publish<SolitaireChannel.StartDeal>(new SolitaireChannel.StartDeal());
			player.gameData.board.myBus.Publish<BoardChannel.GenerateCardsAfterDeal>(
				new BoardChannel.GenerateCardsAfterDeal());
			eventBus.Publish<GameChannel.RowResizerLaunch>(new GameChannel.RowResizerLaunch());
			yield return null;
		}

		/// <summary>
		/// Card events are subscribed on the board's own bus, and pause, resume and stop on the
		/// global EventBus.Instance. DetachListeners removes this object from both buses.
		/// </summary>
		protected void AttachListeners() {
			boardModel.myBus.AddListener<BoardChannel.UpdateMoveCardViewsFromPileToPile>(this,
				AtUpdateMoveCardViewsFromPileToPile);
			boardModel.myBus.AddListener<SolitaireChannel.StartDeal>(this, AtStartDeal);
			boardModel.myBus.AddListener<BoardChannel.GenerateCardsAfterDeal>(this, AtGenerateCards);
			boardModel.myBus.AddListener<BoardChannel.MoveCardsFromPileToPileStart>(this, AtMoveCardsFromPileToPileStart);
			EventBus.Instance.AddListener<GameChannel.PauseGame>(this, AtPauseGame);
			EventBus.Instance.AddListener<GameChannel.ResumeGame>(this, AtResumeGame);
			EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtStopGame);
		}

		/// <summary>
		/// Passes each slot to the matching base handler inside a locally built event, one frame
		/// apart. The foundation, draw/discard and tableau handlers get the first child of their
		/// slot; the moving layer handler gets the slot object itself. A null slot throws a
		/// UnityException, which ends the coroutine.
		/// </summary>
		protected IEnumerator InstantiateInnerComponents() {
			yield return null;
			if (FoundationSlotGO == null) {
				throw new UnityException("FoundationSlotGO is null");
			}

			SolitaireChannel.AttachedFoundation eventAttachedFoundation;
			eventAttachedFoundation = new SolitaireChannel.AttachedFoundation(FoundationSlotGO.transform.GetChild(0).gameObject, "not_used");
			AtAttachedFoundation(eventAttachedFoundation);
			yield return null;

			if (DrawDiscardSlotGO == null) {
				throw new UnityException("DrawDiscardSlotGO is null");
			}

			SolitaireChannel.AttachedDrawAndDiscard eventAttachedDrawAndDiscard;
			eventAttachedDrawAndDiscard = new SolitaireChannel.AttachedDrawAndDiscard(DrawDiscardSlotGO.transform.GetChild(0).gameObject, "not_used");
			AtAttachedDrawAndDiscard(eventAttachedDrawAndDiscard);
			yield return null;

			if (MovingLayerSlotGO == null) {
				throw new UnityException("MovingLayerSlotGO is null");
			}

			SolitaireChannel.AttachedMovingLayer eventAtachedMovingLayer;
			eventAtachedMovingLayer = new SolitaireChannel.AttachedMovingLayer(MovingLayerSlotGO, "not_used");
			AtAttachedMovingLayer(eventAtachedMovingLayer);
			yield return null;

			if (TableauSlotGO == null) {
				throw new UnityException("TableauSlotGO is null");
			}

			SolitaireChannel.AttachedTableau eventAttachedTableau;
			eventAttachedTableau = new SolitaireChannel.AttachedTableau(TableauSlotGO.transform.GetChild(0).gameObject, "not_used");
			AtAttachedTableau(eventAttachedTableau);
		}


		protected void DetachListeners() {
			boardModel.myBus.RemoveAllListeners(this);
			EventBus.Instance.RemoveAllListeners(this);
		}

		/// <summary>
		/// Listeners on the previous model's bus are removed before the swap, so a re-attach leaves
		/// no handlers on the old board. The gameModal argument is not used.
		/// </summary>
		public override void AttachModel(SolitaireBoardModel newBoardModel, GameModalKlondike gameModal) {
			this.Log("SBVM", "Attached model ", newBoardModel.ToString());
			if (boardModel != null) {
				DetachListeners();
				boardModel = null;
			}

			boardModel = newBoardModel;
			AttachListeners();
		}

		protected void AtStartRibbonPlay(GameChannel.StartRibbonPlay e)
		{
			StartCoroutine(GenerateCardsAfterDeal());
		}

		/// <summary>
		/// After the base sets up the tableau, every Tableau pile view is passed the height of the
		/// attached tableau view's rect.
		/// </summary>
		public override void AtAttachedTableau(SolitaireChannel.AttachedTableau e) {
			base.AtAttachedTableau(e);
			foreach (var item in pileModelToViewModel.Values) {
				if (item.GetModel().pileType == CardPileType.Tableau) {
					var boardSize = e.view.GetComponent<RectTransform>().rect.height;
					item.SetNewBehaviourDynamic(boardSize, true);
				}
			}
		}


		public void AtPauseGame(GameChannel.PauseGame e)
		{
			isEnabled = false;
		}

		public void AtResumeGame(GameChannel.ResumeGame e)
		{
			isEnabled = true;
		}
		
		public void AtStopGame(GameChannel.StopGame e)
		{
			// StopGame can arrive more than once. Only the first call detaches and releases.
			if (stoppedGame) {
				return;
			}
			stoppedGame = true;
			// Listeners are removed before pooled objects are released, so released views no
			// longer get this board's events.
			DetachListeners();
			ReleaseObjectsToPools();
		}

		/// <summary>
		/// Release order: the base release runs first, then every IPoolRelease under the moving
		/// layer (cards still moving), then the recorded objects, last attached first. Finally the
		/// tournament model reference is dropped.
		/// </summary>
		public override void ReleaseObjectsToPools() {
			base.ReleaseObjectsToPools();
			if (MovingLayerSlotGO != null) {
				var releases = MovingLayerSlotGO.GetComponentsInChildren<IPoolRelease>();
				foreach (var release in releases) {
					release.ReleaseObject();
				}
			}

			foreach (var release in objectsToReleaseInOrder) {
				release.ReleaseObject();
			}
			tournamentModel = null;
		}

		public override bool isInBoundries(Vector3 position) {
			// WorldToScreenPoint measures y from the bottom of the screen. With a height of 1000,
			// the bottom board accepts y < 450 and the top board accepts y > 550. A point at y 500
			// lies in neither board's area.
			Vector2 p = Camera.main.WorldToScreenPoint(position);
			if (isBottomPlayer) {
				return p.y < Screen.height * 0.45f;
			}
			return p.y > Screen.height * 0.55f;
		}

	}
}
