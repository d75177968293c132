/*
 * Builds and starts an instant solitaire match in a Unity scene: it collects shared managers from
 * the global event bus, builds a board for the local user and each opponent, and starts play once
 * setup and an external start signal have both arrived. Start registers listeners, and the
 * arriving tournament manager chooses the current tournament match or the practice match and
 * launches StartInit. StartInit runs InitPlayers to choose the shuffle and split players, then
 * InitPlayer for each player, then FinishInit for end-game and score wiring. The user board's card
 * generation triggers a fade-in, and the end of that fade-in publishes the game start. Touch input
 * is locked through an overlay image, and all listeners are removed when the game finishes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using AlraVex;
using ResourceLoading = Jalbelio.ResourceLoading;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.SplitTests;
using Jalbelio.BoardMessages;

using CrossPromo;
using System;
using Jalbelio.Framework.FTUE;

namespace Jalbelio.InstantSolitaire {
    /// <summary>
    /// Acts as game recycler and game starter for this mode, so other components can use the pooled
    /// objects it spawned and tell it when the starting modal is ready.
    /// </summary>
    public class GameInstantSolitaire : MHMonoBehaviour, IGameRecycler, IGameStarter {

        /// <summary>
        /// Combined with isLocalPlayer in InitSolitaireBoard, so only the local player's board ever
        /// moves cards with animations.
        /// </summary>
        [SerializeField]
        private bool withAnimations = false;
        /// <summary>
        /// Passed to the AutoEndManager created for the local player in InitPower_Ups.
        /// </summary>
        [SerializeField]
        private bool isAutoEndEnabled = true;
        /// <summary>
        /// Also combined with isLocalPlayer, so opponent boards never accept drags even when this
        /// is true.
        /// </summary>
        [SerializeField]
        private bool isDragEnabled = true;

        /// <summary>
        /// Filled at the end of InitPlayer in setup order, with the user first and then each
        /// opponent. The same list instance is handed to EndGameManager, BonusManager and the
        /// StartGame event.
        /// </summary>
        private List<Player> players = new List<Player>();
        /// <summary>
        /// Kept so InitPlayers can clear the previous board before a new setup.
        /// </summary>
        private GameObject solitaireBoardUser = null;
        private GameObject solitaireBoardOpponent = null;
        /// <summary>
        /// Looked up by name in Start; InitBoardPrefabs throws if it is still null when a board is
        /// built.
        /// </summary>
        private GameObject movingLayer = null;
        /// <summary>
        /// Its Image component is switched on and off by SetTouchInputLocked; if it is not found,
        /// locking does nothing.
        /// </summary>
        private GameObject touchInputLayer = null;

        private EndGameManager endManager;
        private AlraVex.UserManager userManager;

        /// <summary>
        /// The local player from the latest InitPlayers call. If a match holds more than one local
        /// player, the last one in the loop wins.
        /// </summary>
        private Player user;
        private SplitTestsManager splitTestsManager = null;
        private FtueStorageDefaultMobile ftueManager = null;
        private ShuffleModel shuffleModel = null;
        /// <summary>
        /// Set in FinishInit. While false, Start registers the provider listeners and
        /// OnSlotChannelReady asks for a single game. CheckAndStartGame also needs it to be true.
        /// </summary>
        private bool playersInitialized = false;
        /// <summary>
        /// Set only through StartGame. CheckAndStartGame needs it together with playersInitialized.
        /// </summary>
        private bool modalIsReady = false;

        /// <summary>
        /// A negative value leaves each opponent's AI hint delay unchanged. Zero or more is copied
        /// onto every opponent in InitPower_Ups.
        /// </summary>
        public float fixedDelayHintStrategy = -1;

        private TournamentModel tournamentModel;
        private AlraVex.BaseTournamentManager tournamentManager;

        private List<AlraVex.Player> opponents;
        private PracticeGameModel practiceGameModel;
        private GameObject newGameButton;

        /// <summary>
        /// Assigned whenever a board takes the user-layout branch in InitSolitaireBoard, and read
        /// for the deck reset object and the auto-win runner.
        /// </summary>
        public SolitaireBoardViewModel userSolitaireBoardViewModel; //needed for powerups
        public GameObject overlayContainer;

        /// <summary>
        /// Collects pooled or slot-attached objects spawned for boards and score and name views. It
        /// is handed out as the live list through GetGOToRelease.
        /// </summary>
        private List<GameObject> goToRelease = new List<GameObject>();
        /// <summary>
        /// Passed unchanged into every SolitaireBoardModel this class creates.
        /// </summary>
        public int movingPilesCount = 12;

        private RandomBannerVM bannerAdViewModel;

        /// <summary>
        /// Registers game-state listeners on the global bus and announces this instance as a
        /// provider. On a first setup it also subscribes to the manager provider events and looks
        /// up the scene layers.
        /// </summary>
        private void Start() {
            base.Start();

            Jalbelio.Events.EventBus.Instance.AddListener<SolitaireChannel.InitSingleGame>(this, InitSingleGame);
            Jalbelio.Events.EventBus.Instance.AddListener<SlotChannel.Ready>(this, OnSlotChannelReady);
            Jalbelio.Events.EventBus.Instance.AddListener<GameChannel.PauseGame>(this, AtPauseGame);
            Jalbelio.Events.EventBus.Instance.AddListener<GameChannel.ResumeGame>(this, AtResumeGame);
            Jalbelio.Events.EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtStopGame);
            Jalbelio.Events.EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, AtGameFinished);
            Jalbelio.Events.EventBus.Instance.AddListener<QuitScreenChannel.Quit>(this, AtQuitAppMenuClosed);


            // Makes this instance available to other components through the provider channel.
            // DetachListeners removes this sticky event again.
            Jalbelio.Events.EventBus.Instance.Publish(new Jalbelio.Events.StickyChannel.ProviderRequestAsync<GameInstantSolitaire>(this));

            // The manager subscriptions and layer lookups are skipped once players are
            // initialized.
            if (!playersInitialized) {
                Jalbelio.Events.EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<UserManager>>(this, (ev) => {
                    userManager = ev.instance;

                });
                Jalbelio.Events.EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, AtTournamentManager);

                Jalbelio.Events.EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<SplitTestsManager>>(this, (ev) => {
                    splitTestsManager = ev.instance;
                });

                Jalbelio.Events.EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<IFtueStorage>>(this, AtFtueManager);

                // GameObject.Find returns null when no active object has that name. That makes
                // InitBoardPrefabs throw for the moving layer and turns input locking into a no-op
                // for the touch layer.
                movingLayer = GameObject.Find("MovingLayer");
                touchInputLayer = GameObject.Find("TouchInputLayer");
            }
        }

        /// <summary>
        /// Picks the match to play. If the tournament manager has a current tournament with both a
        /// user match and a shuffle, that match is used. Otherwise the practice match from the
        /// concrete TournamentManager is used. In both cases every non-local player is flagged to
        /// use the opponent board layout before StartInit is scheduled.
        /// </summary>
        protected void AtTournamentManager(Jalbelio.Events.StickyChannel.ProviderRequestAsync<BaseTournamentManager> ev) {
            tournamentManager = ev.instance;

            tournamentModel = (TournamentModel)tournamentManager.GetCurrentTournamentModel();
            if (tournamentModel != null && tournamentModel.GetCurrentUserMatch() != null && tournamentModel.GetCurrentShuffle() != null) {
                tournamentModel.GetCurrentUserMatch().GetPlayer1().isUsingOpponentBoard = !tournamentModel.GetCurrentUserMatch().GetPlayer1().isLocalPlayer;
                tournamentModel.GetCurrentUserMatch().GetPlayer2().isUsingOpponentBoard = !tournamentModel.GetCurrentUserMatch().GetPlayer2().isLocalPlayer;
                StartCoroutine(StartInit());
            } else {
                // The practice model is only reachable on the concrete AlraVex.TournamentManager,
                // so the instance is cast to it.
                practiceGameModel = ((AlraVex.TournamentManager)ev.instance).GetPracticeGameModel();
                practiceGameModel.GetPracticeMatch().GetPlayer1().isUsingOpponentBoard = !practiceGameModel.GetPracticeMatch().GetPlayer1().isLocalPlayer;
                practiceGameModel.GetPracticeMatch().GetPlayer2().isUsingOpponentBoard = !practiceGameModel.GetPracticeMatch().GetPlayer2().isLocalPlayer;
                StartCoroutine(StartInit());
            }

        }

        protected void AtFtueManager(Jalbelio.Events.StickyChannel.ProviderRequestAsync<IFtueStorage> ev) {
            ftueManager = (FtueStorageDefaultMobile)ev.instance;
        }

        /// <summary>
        /// Waits a frame, then assigns players. The tournament check runs first and the practice
        /// check second, so when both models are set the practice match's shuffle and players are
        /// the ones kept.
        /// </summary>
        private IEnumerator StartInit() {
            yield return null;
            if (tournamentModel != null && tournamentModel.GetCurrentUserMatch() != null && tournamentModel.GetCurrentShuffle() != null)
                InitPlayers(tournamentModel.GetCurrentShuffle(), tournamentModel.GetCurrentUserMatch());

            if (practiceGameModel != null)
                InitPlayers(practiceGameModel.GetCurrentShuffle(), practiceGameModel.GetPracticeMatch());

            yield return null;

            // The user is built before any opponent, which puts the user first in the players
            // list.
            yield return StartCoroutine(InitPlayer(user));

            yield return null;

            // Opponents are built one after another, and each one's full InitPlayer coroutine
            // finishes before the next begins.
            foreach (Player opponent in opponents) {
                yield return StartCoroutine(InitPlayer(opponent));
            }

            // The FTUE in-game manager is optional and is initialized only if present among the
            // children.
            FTUEInGameManager ftueInGameManager = GetComponentInChildren<FTUEInGameManager>();
            if (ftueInGameManager != null)
                ftueInGameManager.Init();

            // FinishInit runs only after every player has been added to players, so the end-game
            // and bonus managers see the complete list.
            FinishInit();
        }

        /// <summary>
        /// Closing the quit menu plays the overlay fade-out.
        /// </summary>
        protected void AtQuitAppMenuClosed(QuitScreenChannel.Quit ev) {
            StartFadeOutAnimation();
        }

        /// <summary>
        /// Asks for a single game only while no match has been initialized.
        /// </summary>
        protected void OnSlotChannelReady(SlotChannel.Ready readyEvent) {
            if (!playersInitialized)
                eventBus.Publish(new SolitaireChannel.InitSingleGame());
        }

        /// <summary>
        /// Pairs the user manager's player with a fresh opponent and passes the current
        /// shuffleModel field to InitPlayers. This handler only assigns players and the shuffle; it
        /// builds no boards itself.
        /// </summary>
        protected void InitSingleGame(SolitaireChannel.InitSingleGame initEvent) {
            global::Logger.Info("Init Single Game");
            Player localPlayer = userManager.userPlayer;

            Player opponentPlayer = new Player();
            opponentPlayer.isLocalPlayer = false; //so it doesn't use a persistent level
            opponentPlayer.isUsingOpponentBoard = true; //so it places the cards on the right positions(e.g. position_top_player_pile_1)

            PlayerMatch playerMatch = new PlayerMatch(localPlayer, opponentPlayer);
            InitPlayers(shuffleModel, playerMatch);
        }

        /// <summary>
        /// Clears any previous boards, stores the shuffle and applies an optional FTUE override. It
        /// then publishes the shuffle id, rebuilds the opponents list and calls Init on each
        /// player. user is only replaced when the match holds a local player.
        /// </summary>
        protected void InitPlayers(ShuffleModel shuffle, PlayerMatch playerMatch) {

            //get rid of old board
            if (solitaireBoardUser != null) {
                // Clearing the old board object before a new setup keeps the old board from
                // lingering under this object next to the new one.
                GameObjectHelper.Clear(solitaireBoardUser, false);
                solitaireBoardUser = null;
            }
            if (solitaireBoardOpponent != null) {
                GameObjectHelper.Clear(solitaireBoardOpponent, false);
                solitaireBoardOpponent = null;
            }

            this.shuffleModel = shuffle;

            //Force new shuffle in ftue manipulate
            if (splitTestsManager != null && splitTestsManager.HasData() &&
                ftueManager != null && ftueManager.IsPracticeGame()) {
                // The split-test value defaults to "0", which leaves the given shuffle in place. A
                // positive value replaces it; for example, 42 yields new ShuffleModel(42, true).
                // The override applies only when split-test data exists and the FTUE storage
                // reports a practice game.
                int ftueShuffle = splitTestsManager.GetCurrentData().GetValueFor("ftue_first_shuffle", "0").AsInt;

                if (ftueShuffle > 0) {
                    shuffleModel = new ShuffleModel(ftueShuffle, true);
                }
            }

            // Publishes the shuffle id actually used, after any FTUE override.
            eventBus.Publish(new Jalbelio.Events.DebugChannel.ShuffleID() { value = shuffleModel.GetValue() });

            // Recreated on every call, so opponents from an earlier setup are dropped.
            opponents = new List<Player>();

            for (int i = 0; i < playerMatch.GetPlayerCount(); i++) {
                Player player = playerMatch.GetPlayer(i);
                player.Init();

                if (player.isLocalPlayer)
                    user = player;
                else
                    opponents.Add(player);

                this.Log("Game", "Start game - player " + player.GetFirstName());
            }

        }

        /// <summary>
        /// Creates the end-game manager over all players and turns off ending when the user is
        /// stuck in last place. It attaches score managers, marks setup complete, then subscribes
        /// to the user's board bus and disables the magic power-up at the start.
        /// </summary>
        private void FinishInit() {
            endManager = new EndGameManager(players);
            endManager.endGameWhenUserGetsStuckInLastPlace = false;

            this.Log("Game", "endManager players count = " + endManager.allPlayers.Count);

            AttachScoreManagerToPlayers();

            playersInitialized = true;

            user.gameData.board.myBus.AddListener<BoardChannel.AutoWin>(this, AtAutoWin);
            user.gameData.board.myBus.AddListener<BoardChannel.SetInputTouchLocked>(this, AtSetTouchInputLocked);
            // The user board finishing card generation starts the fade-in. The fade-in's end then
            // calls CheckAndStartGame.
            user.gameData.board.myBus.AddListener<BoardChannel.BoardGeneratedCards>(this, AtUserBoardFinishedGeneratingCards);
            user.gameData.board.myBus.Publish(new BoardChannel.MagicStateEvent(MagicPowerUp.MagicState.Disabled));

        }

        /// <summary>
        /// Only records that the modal is ready. The StartGame event is published later, from
        /// FadeInAnimationFinished.
        /// </summary>
        public void StartGame() {
            modalIsReady = true;
        }

        /// <summary>
        /// If the fade-in ends before StartGame has been called, or before setup is finished, this
        /// only logs an error and the game is not started from this call.
        /// </summary>
        private void CheckAndStartGame() {
            if (playersInitialized && modalIsReady)
                Jalbelio.Events.EventBus.Instance.Publish(new GameChannel.StartGame(players, user.gameData.board.myBus, user.gameData.board.endGameManagerBus));
            else
                global::Logger.Error("Could not start game!");
        }

        /// <summary>
        /// Builds one player's board, prefabs, power-ups, avatar, score, score animations and name
        /// view, yielding a frame between steps. The row resizer is asked to run three times as the
        /// layout grows. The player is added to players only at the end, once all views are
        /// attached.
        /// </summary>
        protected IEnumerator InitPlayer(Player player) {
            InitSolitaireBoard(player);

            eventBus.Publish(new GameChannel.RowResizerLaunch());
            yield return null;

            yield return StartCoroutine(InitBoardPrefabs(player));

            // Published after the board prefabs are attached and dealt, but before the power-ups
            // are set up.
            eventBus.Publish(new GameChannel.BoardReadyAfterInitPlayer(player.gameData.board));

            yield return StartCoroutine(InitPower_Ups(player));

            eventBus.Publish(new GameChannel.RowResizerLaunch());

            InitPlayerAvatar(player);
            yield return null;

            InitPlayerScoreView(player);
            yield return null;

            InitPlayerScoreAnimations(player);
            yield return null;

            InitPlayerNameView(player);
            yield return null;

            eventBus.Publish(new GameChannel.RowResizerLaunch());
            players.Add(player);

            eventBus.Publish(new GameChannel.BoardReadyTest(player.gameData.board));
        }

        /// <summary>
        /// All players share one BonusManager, which is given the full players list before each
        /// player gets its own score manager.
        /// </summary>
        protected void AttachScoreManagerToPlayers() {
            BonusManager mutualBonusManager = new BonusManager();
            mutualBonusManager.Init(players);

            foreach (Player player in players) {
                player.managers.scoreManager = new PlayerScoreInstantSolitaire(player, mutualBonusManager);
            }
        }

        /// <summary>
        /// Creates the board view and model for one player. The user-layout prefab is used for the
        /// local player and for a non-local player not flagged for the opponent layout; every other
        /// player gets the opponent prefab. The model is built from the shuffle value, Init runs on
        /// the view before the model is attached, and the dealer is set afterwards.
        /// </summary>
        private void InitSolitaireBoard(Player user) {
            // Throws when no shuffle has been chosen, because the board model needs the shuffle
            // value.
            if (shuffleModel == null)
                throw new UnityException("Shuffle Model is null.");

            SolitaireBoardKlondikeVM viewModel;
            GameObject gameController;


            // A non-local player without the opponent-board flag, for example an AI in the user
            // layout, also takes this branch.
            if (user.isLocalPlayer || (!user.isUsingOpponentBoard && !user.isLocalPlayer)) { //user player in normal or ai game
                //create local game
                gameController = GameObject.Instantiate(Jalbelio.ResourceLoading.ResourceLoader.LoadPrefab(new FeatureSkinElementSlugs("PlayerBoard", "SolitaireBoard", null)));
                gameController.name = "SolitaireBoardUser";

                viewModel = gameController.GetComponent<SolitaireBoardKlondikeVM>();
                // Overwritten by every player that takes this branch, so the last user-layout
                // board is the one the power-ups see.
                userSolitaireBoardViewModel = (SolitaireBoardViewModel)viewModel;
                this.solitaireBoardUser = gameController;
            } else { //opponent player in multiplayer or ai game, use opponent board
                gameController = GameObject.Instantiate(Jalbelio.ResourceLoading.ResourceLoader.LoadPrefab(new FeatureSkinElementSlugs("PlayerBoard", "SolitaireBoardOpponent", null)));
                gameController.name = "SolitaireBoardOpponent";

                viewModel = gameController.GetComponent<SolitaireBoardKlondikeVM>();
                this.solitaireBoardOpponent = gameController;
            }

            // Parents the board under this object and resets its local transform so it sits at the
            // parent's origin.
            gameController.transform.SetParent(this.transform);
            GameObjectHelper.ResetLocalPositionScaleRotation(gameController, false);

            global::Logger.Info("Shuffle id = " + shuffleModel.GetValue() + " , type = " + shuffleModel.GetShuffleType());
            user.gameData.board = new SolitaireBoardModel(shuffleModel.GetValue(), user, null, new CardRulesKlondike(true), movingPilesCount);
            user.gameData.board.canDrag = isDragEnabled && user.isLocalPlayer;
            user.gameData.board.moveWithAnimations = withAnimations && user.isLocalPlayer;
            // The new game button is wired by InitBoardPrefabsUser2 instead, which enables it
            // through the board bus.
            user.gameData.board.shouldHandleNewGameButton = false;
            viewModel.Init();

            viewModel.AttachModel(user.gameData.board, null);
            user.gameData.board.dealer = new DeckDealer();
        }

        /// <summary>
        /// Spawns a pooled foundation for every player. User-layout boards also get the tableau,
        /// deck and new game button; opponent boards only place the foundation in the player
        /// foundation slot. The moving layer is then attached, followed by the deal and card
        /// generation, so that order puts all containers in place before cards are dealt.
        /// </summary>
        private IEnumerator InitBoardPrefabs(Player user) {
            //have a foundation handy
            GameObject foundationGameObject = PoolManager.SpawnObject(Jalbelio.ResourceLoading.ResourceLoader.LoadPrefab("PlayerBoard", "PlayerFoundation", null));
            goToRelease.Add(foundationGameObject);

            Insertable insertableFoundation = foundationGameObject.GetComponent<Insertable>();
            foundationGameObject.name = "PlayerFoundation";

            if (user.isLocalPlayer || (!user.isUsingOpponentBoard && !user.isLocalPlayer)) { //user player in normal or ai game
                yield return StartCoroutine(InitBoardPrefabsUser1(user, insertableFoundation, foundationGameObject));
                yield return StartCoroutine(InitBoardPrefabsUser2(user));
            } else { //opponent player in multiplayer or ai game, use opponent board
                eventBus.Publish(new SlotChannel.AttachGameObject(insertableFoundation, "slot_foundation_player"));
                // The foundation's first label identifies it on the board bus.
                user.gameData.board.myBus.Publish(new SolitaireChannel.AttachedFoundation(foundationGameObject, insertableFoundation.labels[0]));
            }

            if (movingLayer == null)
                throw new UnityException("MovingLayer not present");

            user.gameData.board.myBus.Publish(new SolitaireChannel.AttachedMovingLayer(movingLayer, "slot_moving_layer"));
            user.gameData.board.myBus.Publish(new SolitaireChannel.StartDeal());
            user.gameData.board.myBus.Publish(new BoardChannel.GenerateCardsAfterDeal());
        }

        /// <summary>
        /// Spawns each pooled container and adds it to goToRelease. Each one is placed in its named
        /// slot on the scene bus and announced on the board bus with its first label.
        /// </summary>
        private IEnumerator InitBoardPrefabsUser1(Player user, Insertable insertableFoundation, GameObject foundationGameObject) {
            eventBus.Publish(new SlotChannel.AttachGameObject(insertableFoundation, "slot_foundation_user"));
            user.gameData.board.myBus.Publish(new SolitaireChannel.AttachedFoundation(foundationGameObject, insertableFoundation.labels[0]));

            GameObject tableauGameObject = PoolManager.SpawnObject(Jalbelio.ResourceLoading.ResourceLoader.LoadPrefab("PlayerBoard", "GameboardPiles", null));
            goToRelease.Add(tableauGameObject);

            Insertable insertableTableau = tableauGameObject.GetComponent<Insertable>();
            eventBus.Publish(new SlotChannel.AttachGameObject(insertableTableau, "slot_tableau"));
            tableauGameObject.name = "GameboardPiles";
            user.gameData.board.myBus.Publish(new SolitaireChannel.AttachedTableau(tableauGameObject, insertableTableau.labels[0]));

            GameObject deckGameObject = PoolManager.SpawnObject(Jalbelio.ResourceLoading.ResourceLoader.LoadPrefab("DeckContainer", "DeckContainer", null));
            goToRelease.Add(deckGameObject);

            Insertable insertableDeck = deckGameObject.GetComponent<Insertable>();
            eventBus.Publish(new SlotChannel.AttachGameObject(insertableDeck, "slot_deck_draw_1"));
            deckGameObject.name = "DeckContainer";
            user.gameData.board.myBus.Publish(new SolitaireChannel.AttachedDrawAndDiscard(deckGameObject, insertableDeck.labels[0]));

            // The deck reset object is found by the child path Draw/Deck_Refresh under the deck
            // container and handed to the user board's view model.
            userSolitaireBoardViewModel.deckResetGO = deckGameObject.transform.Find("Draw/Deck_Refresh").gameObject;

            yield break;
        }

        /// <summary>
        /// Attaching the prefab completes through a callback. That callback binds the button to
        /// this player's board, stores it, renames it and then enables it through the board bus.
        /// </summary>
        private IEnumerator InitBoardPrefabsUser2(Player user) {
            //new game button must be first because of quicktap animations
            Jalbelio.Events.EventBus.Instance.Publish(new SlotChannel.AttachPrefab("NewGameButton", "NewGameButton", "slot_new_game", button => {
                button.GetComponent<NewGameButton>().AttachToBoard(user.gameData.board);
                newGameButton = button;
                newGameButton.name = "NewGameButton_InstantSolitaire";
                user.gameData.board.myBus.Publish(new BoardChannel.EnableNewGameButton());
            }, gameObject, false));

            yield break;
        }

        /// <summary>
        /// For the local player, creates the magic, auto-end, undo, hint, highlight and
        /// board-message managers, and attaches their buttons or spawners. Each attach is followed
        /// by a one-frame yield. For an opponent, it creates a hint strategy and magic manager,
        /// copies the user's level, and creates an auto controller that plays for it.
        /// </summary>
        private IEnumerator InitPower_Ups(Player user) {
            if (user.isLocalPlayer) {
                user.managers.playerMagicManager = new BoardMagicManager();
                user.managers.playerMagicManager.init(user);

                user.managers.autoEndManager = new AutoEndManager(user, isAutoEndEnabled);

                user.managers.undoManager = new UndoPowerUp.UndoManager(user, null);
                eventBus.Publish(new SlotChannel.AttachPrefab("UndoButton", "UndoButton", "board_powerup_undo", (go) => {
                    
                    user.gameData.board.myBus.Publish(new SolitaireChannel.ConnectPowerUpToBoardBus<AlraVex.GameBoardInsertable.UseUndo>(go));
                    
                }, null));
                yield return null;

                // The card hint manager is attached only when this module is available.
                CardHintMHModule moduleCardHint = GetMHModule<CardHintMHModule>();
                if (moduleCardHint != null) {
                    eventBus.Publish(new SlotChannel.AttachPrefab("CardHintManager", "CardHintManager", "card_hint_manager", (go) => {
                        user.gameData.board.myBus.Publish(new SolitaireChannel.ConnectPowerUpToBoardBus<AlraVex.GameBoardInsertable.CardHint>(go));
                    }, null));
                    yield return null;
                }

                user.managers.hintStrategy = new HintPowerUp.HintStrategy(user.gameData.board);
                user.managers.hintManager = new HintPowerUp.HintManager(user.gameData.board.myBus, user.managers.hintStrategy);
                eventBus.Publish(new SlotChannel.AttachPrefab("HintButton", "ButtonHint", "board_powerup_hint", (go) => {
                    user.gameData.board.myBus.Publish(new SolitaireChannel.ConnectPowerUpToBoardBus<AlraVex.GameBoardInsertable.UseHint>(go));
                }, null));
                yield return null;

                // Both auto-win prefabs come from the same group: this one connects the button to
                // the board bus, and the next one gives the runner the board and the user view
                // model.
                Jalbelio.Events.EventBus.Instance.Publish(new SlotChannel.AttachPrefab("AutoWinButton", "AutoWinButton", "slot_auto_win_button", (go) => {
                    user.gameData.board.myBus.Publish(new SolitaireChannel.ConnectPowerUpToBoardBus<AlraVex.GameBoardInsertable.AutoEnd>(go));
                }, gameObject));
                yield return null;

                Jalbelio.Events.EventBus.Instance.Publish(new SlotChannel.AttachPrefab("AutoWinButton", "AutoWinRunner", "slot_auto_win_runner", (go) => {
                    go.GetComponent<AutoWinRunner>().AttachToBoard(user.gameData.board, userSolitaireBoardViewModel);
                }, gameObject));
                yield return null;

                user.managers.cardHighlightManager = new CardHighlightManager(user.gameData.board.myBus);

                user.managers.boardMessagesManager = new BoardMessagesManager(user.gameData.board);
                // The message spawner is attached only when the messages manager reports itself
                // valid.
                if (user.managers.boardMessagesManager.isValid) {
                    eventBus.Publish(new SlotChannel.AttachPrefab("BoardMessage", "MessageSpawner", "board_message_spawner", (go) => {
                        go.GetComponent<BoardMessageSpawner>().Init(user.gameData.board.myBus);
                    }, null, false));
                }
            } else { //opp
                // The fixed hint delay is applied to the opponent's AI only when it is zero or
                // more.
                if (fixedDelayHintStrategy >= 0)
                    user.aiHelper.fixedDelayHintStrategy = fixedDelayHintStrategy;

                user.managers.hintStrategy = new HintPowerUp.HintStrategy(user.gameData.board);

                user.managers.playerMagicManager = new BoardMagicManager();
                user.managers.playerMagicManager.init(user);


                yield return null;

                // The opponent's level is taken from the user's GetLevel(true). The log line
                // prints GetLevel(false) and the temporary level modifier separately.
                user.SetLevel(userManager.userPlayer.GetLevel(true), true);
                global::Logger.Info("AI starts game with level " + userManager.userPlayer.GetLevel(false) + " +" + userManager.userPlayer.gameData.GetLevelTemporaryModifier());

                user.managers.playerAutoController = new PlayerAutoController(user, true);

                //end Opp Board preparing

                yield return null;
            }

        }

        /// <summary>
        /// Places a pooled avatar in the user or opponent slot by board layout. The label index is
        /// chosen by isLocalPlayer alone: 1 for the local player, otherwise 0. An AI on the user
        /// layout therefore gets slot_user_avatar but label 0.
        /// </summary>
        private void InitPlayerAvatar(Player user) {
            GameObject avatarGameObject = PoolManager.SpawnObject(Jalbelio.ResourceLoading.ResourceLoader.LoadPrefab("Avatar", "AvatarSmall", null));

            Insertable insertableAvatarComponent = avatarGameObject.GetComponent<Insertable>();

            if (user.isLocalPlayer || (!user.isUsingOpponentBoard && !user.isLocalPlayer)) { //user player in normal or ai game
                eventBus.Publish(new SlotChannel.AttachGameObject(insertableAvatarComponent, "slot_user_avatar"));
            } else { //opponent player in multiplayer or ai game, use opponent board
                eventBus.Publish(new SlotChannel.AttachGameObject(insertableAvatarComponent, "slot_opponent_avatar"));
            }

            avatarGameObject.name = "AvatarBoard" + user.GetFirstName();
            user.gameData.board.myBus.Publish(new SolitaireChannel.AttachedAvatarToPlayer(avatarGameObject, insertableAvatarComponent.labels[user.isLocalPlayer ? 1 : 0], false));
        }

        /// <summary>
        /// Defaults to the opponent score text and slot, and switches to the player versions for
        /// user-layout boards. The attached object is added to goToRelease before it is announced
        /// to the board.
        /// </summary>
        private void InitPlayerScoreView(Player user) {
            string scoreName = "ScoreTextOpponent";
            string scoreSlotName = "slot_score_text_opponent";

            if (user.isLocalPlayer || (!user.isUsingOpponentBoard && !user.isLocalPlayer)) {
                scoreName = "ScoreTextPlayer";
                scoreSlotName = "slot_score_text_player";
            }

            eventBus.Publish(new SlotChannel.AttachPrefab("ScoreText", scoreName, scoreSlotName, (go) => {
                goToRelease.Add(go);
                user.gameData.board.myBus.Publish(new SolitaireChannel.AttachedScoreViewToPlayer(user.gameData.board,  go));
            }, gameObject, true));
        }

        /// <summary>
        /// Uses the same layout test as the score view to pick the player or opponent animation
        /// slot.
        /// </summary>
        private void InitPlayerScoreAnimations(Player user) {
            string scoreAnimationGeneratorName = "score_animation_opponent";
            if (user.isLocalPlayer || (!user.isUsingOpponentBoard && !user.isLocalPlayer)) {
                scoreAnimationGeneratorName = "score_animation_player";
            }

            eventBus.Publish(new SlotChannel.AttachPrefab("FloatingScores", "ScoreAnimationGenerator", scoreAnimationGeneratorName, (go) => {
                user.gameData.board.myBus.Publish(new SolitaireChannel.AttachedScoreAnimations(go));
            }, gameObject, true));
        }

        /// <summary>
        /// Chooses the name slot by layout, adds the attached object to goToRelease and announces
        /// it to the board with its player.
        /// </summary>
        private void InitPlayerNameView(Player user) {
            string playerNameSlot = "slot_opponent_name";
            if (user.isLocalPlayer || (!user.isUsingOpponentBoard && !user.isLocalPlayer)) {
                playerNameSlot = "slot_player_name";
            }

            eventBus.Publish(new SlotChannel.AttachPrefab("PlayerBoard", "PlayerName", playerNameSlot, (go) => {
                goToRelease.Add(go);
                user.gameData.board.myBus.Publish(new SolitaireChannel.AttachedNameViewToPlayer(user, go));
            }, gameObject, true));
        }
        
        #region GameStates
        /// <summary>
        /// Removes this object's listeners from both buses and clears the sticky provider event
        /// published in Start.
        /// </summary>
        private void DetachListeners() {
            this.eventBus.RemoveAllListeners(this);
            Jalbelio.Events.EventBus.Instance.RemoveAllListeners(this);
            Jalbelio.Events.EventBus.Instance.RemoveStickyEvents(typeof(Jalbelio.Events.StickyChannel.ProviderRequestAsync<GameInstantSolitaire>));
        }

        public void AtPauseGame(GameChannel.PauseGame e) {
            SetTouchInputLocked(true);
        }

        public void AtResumeGame(GameChannel.ResumeGame e) {
            SetTouchInputLocked(false);
        }

        /// <summary>
        /// A failure while locking input is logged, not rethrown, so the stop event's handling goes
        /// on.
        /// </summary>
        public void AtStopGame(GameChannel.StopGame e) {
            try {
                SetTouchInputLocked(true);
            } catch (Exception ex) {
                Debug.LogException(ex);
            }
        }

        private void AtSetTouchInputLocked(BoardChannel.SetInputTouchLocked e) {
            SetTouchInputLocked(e.locked);
        }

        private void AtAutoWin(BoardChannel.AutoWin e) {
            SetTouchInputLocked(true);
        }

        private void AtUserBoardFinishedGeneratingCards(BoardChannel.BoardGeneratedCards e) {
            StartFadeInAnimation();
        }

        /// <summary>
        /// Locks input, then removes every listener, so later pause and resume events no longer
        /// reach this object. Any banner is hidden and released.
        /// </summary>
        public void AtGameFinished(GameChannel.TheGameHasFinished e) {
            SetTouchInputLocked(true);
            DetachListeners();
            HideAndReleaseBanner();
        }
        #endregion

        /// <summary>
        /// Locking enables the touch layer's Image and unlocking disables it. Nothing happens when
        /// either the layer or its Image is missing.
        /// </summary>
        private void SetTouchInputLocked(bool locked) {
            if (touchInputLayer != null) {
                Image touchInputLayerImage = touchInputLayer.GetComponent<Image>();
                if (touchInputLayerImage != null) {
                    touchInputLayerImage.enabled = locked;
                }
            }
        }

        /// <summary>
        /// endManager is created in FinishInit, so a forfeit needs setup to have finished.
        /// </summary>
        public void UserForfeit() {
            endManager.UserForfeit();
        }

        /// <summary>
        /// Returns the live list rather than a copy, so changes made by the caller affect this
        /// object.
        /// </summary>
        public List<GameObject> GetGOToRelease() {
            return goToRelease;
        }

        public void ClearGOToReleaseList() {
            goToRelease.Clear();
        }

        private void StartFadeInAnimation() {
            AnimationHelper.StartAllAnimationsInChildren(this.overlayContainer, "FADE_IN");
        }

        /// <summary>
        /// The overlay is activated before the fade-out starts, since FadeInAnimationFinished
        /// leaves it inactive.
        /// </summary>
        private void StartFadeOutAnimation() {
            overlayContainer.SetActive(true);
            AnimationHelper.StartAllAnimationsInChildren(this.overlayContainer, "FADE_OUT");
        }

        /// <summary>
        /// Hides the overlay and tries to start the game. This is the only caller of
        /// CheckAndStartGame shown here.
        /// </summary>
        public void FadeInAnimationFinished() {
            overlayContainer.SetActive(false);
            CheckAndStartGame();
        }

        /// <summary>
        /// Stops without attaching a banner when ads are disabled or the banner manager is not
        /// initialized. Otherwise it attaches the banner prefab, stretches it, resets its transform
        /// and initializes its view model.
        /// </summary>
        private IEnumerator InitAds() {
            if (!RenlaLor.isEnabled) {
                //disable ads
                yield break;
            }

            if (!RenlaLor.GetInstance().bannerManager.initialized) {
                yield break;
            }

            eventBus.Publish(new SlotChannel.AttachPrefab("AdMob", "GameBanner", "banner_in_game", (go) => {
                GameObjectHelper.SetStretched(go);
                GameObjectHelper.ResetLocalPositionScaleRotation(go, true);

                bannerAdViewModel = go.GetComponentInChildren<RandomBannerVM>();
                bannerAdViewModel.Init();
            }));
        }

        private void ShowBanner() {
            if (bannerAdViewModel != null)
                bannerAdViewModel.Show();
        }

        /// <summary>
        /// Hides and then releases the banner and clears the field, so a second call does nothing.
        /// </summary>
        private void HideAndReleaseBanner() {
            if (bannerAdViewModel != null) {
                bannerAdViewModel.Hide();
                bannerAdViewModel.Release();
                bannerAdViewModel = null;
            }
        }
    }
}
