/*
 * Builds and tears down a single-player Klondike board for tower mode and controls whether touch
 * input is blocked around it. Start subscribes to game events and to provider events that hand
 * over the tournament, shuffle, user and storage objects, then runs StartInit once. StartInit
 * starts the tournament round, builds the board model and view, spawns pooled prefabs into named
 * slots, creates the power-up managers and the banner, and ends with FinishInit. Input stays
 * locked from Start until CustomInAnimationFinished publishes StartGame, and pause, stop and
 * auto-win lock it again. Pooled roots collected in goToRelease are returned over several frames
 * by ReleaseObjectSlowly after the out animation.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Events;
using Jalbelio.Leaderboard;
using AlraVex;
using static AlraVex.MHNavigationChannel;
using Jalbelio.Navigation;
using static Jalbelio.Navigation.Manager;
using Jalbelio.Modals;
using Jalbelio.ResourceLoading;

namespace Jalbelio.Tower
{
    public class GameTower : Jalbelio.Base.MHMonoBehaviour, IGameRecycler, IModalEventListener
    {
        /// <summary>
        /// When true, InitSolitaireBoard gives the board a DeckDealerTestTableau instead of a
        /// DeckDealer.
        /// </summary>
        public bool useTestDeal = false;

        /// <summary>
        /// Passed to the AutoEndManager constructor when the power-ups are built.
        /// </summary>
        private bool isAutoEndEnabled = false;

        /// <summary>
        /// Copied into board.canDrag when the board model is created.
        /// </summary>
        private bool isDragEnabled = true;
        /// <summary>
        /// Copied into board.moveWithAnimations at creation, and written back after
        /// CheckPlayerHelper turns animations off for its run.
        /// </summary>
        private bool withAnimations = true;

        /// <summary>
        /// Every pooled root spawned for the foundation, tableau and deck is added here so
        /// ReleaseObjectSlowly can return it to PoolManager.
        /// </summary>
        [HideInInspector]
        public List<GameObject> goToRelease = new List<GameObject>();

        /// <summary>
        /// This and the next three references are set only by the provider listeners registered in
        /// Start, and StartInit dereferences them directly, so those providers must have delivered
        /// before the coroutine runs.
        /// </summary>
        private ShuffleManager shuffleManager;

        private TowerTournamentManager tournamentManager;

        private PlayerStorageTowerBase storage;

        private Player user;

        /// <summary>
        /// Created in FinishInit from the user, after the board and all managers exist.
        /// </summary>
        private TowerEndGameManager endManager;

        private GameObject                    solitaireBoardUser;
        private GameObject movingLayer;
        private GameObject touchInputLayer;
        private MenuBarTower          menuBar;

        /// <summary>
        /// Mirrors the last value passed to SetTouchInputLocked and is read by AtModalClickClose.
        /// </summary>
        private bool inputIsLocked;

        /// <summary>
        /// Passed as the last argument of the SolitaireBoardModel constructor.
        /// </summary>
        public int movingPileCount = 12;

        /// <summary>
        /// Set only when the banner prefab callback runs in InitAds. Every later use checks for
        /// null because the banner may never be attached.
        /// </summary>
        private CrossPromo.RandomBannerVM bannerAdViewModel;

        // Use this for initialization
        void Start()
        {
            base.Start();
            movingLayer = GameObject.Find("MovingLayer");
            touchInputLayer = GameObject.Find("TouchInputLayer");

            // Input is blocked before anything is built, because board construction is spread over
            // several frames.
            SetTouchInputLocked(true);

            EventBus.Instance.AddListener<GameChannel.PauseGame>(this, AtPauseGame);
            EventBus.Instance.AddListener<GameChannel.ResumeGame>(this, AtResumeGame);
            EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStop);
            EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, AtGameFinished);
            EventBus.Instance.AddListener<GameChannel.NewGameSinglePlayerPressed>(this, AtNewGameWillStart);
            EventBus.Instance.AddListener<GameChannel.NewLeaderboardPlayPressed>(this, AtNewLeaderboardWillStart);
 
            // The cast throws InvalidCastException if the provided manager is not a
            // TowerTournamentManager.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, ev => tournamentManager = (TowerTournamentManager)ev.instance);
            
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<ShuffleManager>>(this, ev => shuffleManager = ev.instance);
            
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<UserManager>>(this, ev => user = ev.instance.userPlayer);
            
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase>>(this, e=>storage = e.instance);
            

            // initStarted is set at the top of StartInit, so a second Start call does not build a
            // second board.
            if(!initStarted)
                StartCoroutine(StartInit());
        }

        private bool initStarted = false;
        private IEnumerator StartInit()
        {
            initStarted = true;

            // The origin is published before the round starts, so listeners see MainMenu as the
            // origin of this round.
            EventBus.Instance.Publish(new TournamentChannel.TournamentOriginChanged(TournamentStartOrigin.MainMenu));

            tournamentManager.StartTournamentOrNextRound(shuffleManager);            

            // The player must be fully initialised before the extra frame and FinishInit below.
            yield return StartCoroutine(InitPlayer(user));

            yield return null;

            FinishInit();
        }

        protected IEnumerator InitPlayer(Player player)
        {
            // Waits one frame before the board is instantiated.
            yield return null;
            InitSolitaireBoard(player);

            // RowResizerLaunch is published here and again after the power-up buttons are
            // attached, so layout runs both before and after the slots are filled.
            eventBus.Publish(new GameChannel.RowResizerLaunch());

            yield return null;

            yield return StartCoroutine(InitBoardPrefabs(player));

            // Published after the foundation, tableau and deck are attached and StartDeal has been
            // sent on the board bus.
            eventBus.Publish(new GameChannel.BoardReadyAfterInitPlayer(player.gameData.board));

            yield return StartCoroutine(InitPower_Ups(player));

            eventBus.Publish(new GameChannel.RowResizerLaunch());

            user.gameData.board.myBus.Publish(new BoardChannel.GenerateCardsAfterDeal());

            // InitPower_Ups installed a BoardMagicManager. It is stopped before being replaced
            // with a SinglePlayerBoardMagicManager, so only the replacement stays active.
            if(user.managers.playerMagicManager != null)
                user.managers.playerMagicManager.AtStopGame(null);

            user.managers.playerMagicManager = new SinglePlayerBoardMagicManager();
            user.managers.playerMagicManager.init(user);

            // Clears the undo history after dealing and after any helper moves from
            // CheckPlayerHelper, so the history starts from this position.
            user.managers.undoManager.ResetHistoryForUndo();
            eventBus.Publish(new GameChannel.BoardReadyTest(player.gameData.board));

            yield return StartCoroutine(InitAds());
        }

        private void InitSolitaireBoard(Player user)
        {
            // Instantiated directly rather than taken from PoolManager, so it is not added to
            // goToRelease.
            solitaireBoardUser = GameObject.Instantiate(ResourceLoader.LoadPrefab(new FeatureSkinElementSlugs("PlayerBoard", "SolitaireBoard")));
            solitaireBoardUser.name = "SolitaireBoardUser";
            userSolitaireBoardViewModel = solitaireBoardUser.GetComponent<SolitaireBoardVMTower>();
     
            solitaireBoardUser.transform.SetParent(transform);
            
            // Resets the local transform after parenting, so the board sits at the GameTower's
            // origin.
            GameObjectHelper.ResetLocalPositionScaleRotation(solitaireBoardUser, false);

            Logger.Info("Shuffle id = " + tournamentManager.GetCurrentTournamentModel().GetCurrentShuffle().GetValue() + " , type = " + tournamentManager.GetCurrentTournamentModel().GetCurrentShuffle().GetShuffleType());

            // The board is seeded with the current shuffle value and uses Klondike rules. The same
            // shuffle value is logged just above.
            user.gameData.board = new SolitaireBoardModel(tournamentManager.GetCurrentTournamentModel().GetCurrentShuffle().GetValue(), user, null, new CardRulesKlondike(true), movingPileCount);

            user.gameData.board.canDrag = isDragEnabled;
            user.gameData.board.moveWithAnimations = withAnimations;
            user.gameData.board.shouldHandleNewGameButton = false;
            userSolitaireBoardViewModel.Init();
            // Init must run before AttachModel binds the view to the new board model.
            userSolitaireBoardViewModel.AttachModel(user.gameData.board, null);

           // The dealer is assigned after the model is attached. StartDeal is only published later
           // in InitBoardPrefabs, so the dealer is in place before dealing starts.
           if (useTestDeal)
               user.gameData.board.dealer = new DeckDealerTestTableau();
           else
               user.gameData.board.dealer = new DeckDealer();
        }

        public SolitaireBoardVMTower userSolitaireBoardViewModel;

        private IEnumerator InitBoardPrefabs(Player user)
        {
            //foundation
            GameObject foundationGameObject = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("PlayerBoard", "PlayerFoundation"));
            // Added right after spawning, so the foundation is released even though the rest of
            // the setup happens in another coroutine.
            goToRelease.Add(foundationGameObject);
            Insertable insertableFoundation = foundationGameObject.GetComponent<Insertable>();
            foundationGameObject.name = "PlayerFoundation";

            yield return StartCoroutine(InitBoardPrefabsUser1(user, insertableFoundation, foundationGameObject));

            // This check runs only after the foundation, tableau and deck have been spawned, so a
            // missing MovingLayer throws with those objects already in goToRelease.
            if (movingLayer == null)
                throw new UnityException("MovingLayer not present");
            
            user.gameData.board.myBus.Publish(new SolitaireChannel.AttachedMovingLayer(movingLayer, "slot_moving_layer"));

            // StartDeal is sent only once every board part, including the moving layer, has been
            // announced on the board bus.
            user.gameData.board.myBus.Publish(new SolitaireChannel.StartDeal());
        }

        private IEnumerator InitBoardPrefabsUser1(Player user, Insertable insertableFoundation, GameObject foundationGameObject)
        {
            // Each part is first placed into its slot on the global bus, then announced on the
            // board bus under its first label. This requires labels to have at least one entry.
            eventBus.Publish(new SlotChannel.AttachGameObject(insertableFoundation, "slot_foundation_user"));
      
            user.gameData.board.myBus.Publish(new SolitaireChannel.AttachedFoundation(foundationGameObject, insertableFoundation.labels[0]));

            //tableau
            GameObject tableauGameObject = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("PlayerBoard", "GameboardPiles"));
            goToRelease.Add(tableauGameObject);
            Insertable insertableTableau = tableauGameObject.GetComponent<Insertable>();
            eventBus.Publish(new SlotChannel.AttachGameObject(insertableTableau, "slot_tableau"));
            tableauGameObject.name = "GameboardPiles";
            user.gameData.board.myBus.Publish(new SolitaireChannel.AttachedTableau(tableauGameObject, insertableTableau.labels[0]));

            //deckandwaste
            GameObject deckGameObject = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("DeckContainer", "DeckContainer"));
            goToRelease.Add(deckGameObject);
            Insertable insertableDeck = deckGameObject.GetComponent<Insertable>();
           
            eventBus.Publish(new SlotChannel.AttachGameObject(insertableDeck, "slot_deck_draw_1"));

            deckGameObject.name = "DeckContainer";
            user.gameData.board.myBus.Publish(new SolitaireChannel.AttachedDrawAndDiscard(deckGameObject, insertableDeck.labels[0]));
            // Transform.Find returns null if the Draw/Deck_Refresh path is absent, and reading
            // .gameObject on that null throws.
            userSolitaireBoardViewModel.deckResetGO = deckGameObject.transform.Find("Draw/Deck_Refresh").gameObject;

            //score animations
            EventBus.Instance.Publish(new SlotChannel.AttachPrefab(
                "FloatingScores",
                "ScoreAnimationGenerator",
                "score_animation_player",
                delegate(GameObject go)
                {
                    // Runs when the slot system delivers the instantiated score prefab, which may
                    // happen after this coroutine has ended.
                    user.gameData.board.myBus.Publish(new SolitaireChannel.AttachedScoreAnimations(go));
                },
                this.gameObject
            ));

            // Ends the coroutine without waiting a frame, so InitBoardPrefabs continues at once.
            yield break;
        }

        private IEnumerator InitPower_Ups(Player user)
        {
            //init Power_Ups

            user.managers.autoEndManager = new AutoEndManager(user, isAutoEndEnabled);

            // One frame is yielded after each manager, so power-up setup is spread over several
            // frames.
            yield return null;

            //Undo
            user.managers.undoManager = new UndoPowerUp.UndoManager(user);
            yield return null;

            //HINT
            user.managers.hintStrategy = new HintPowerUp.HintStrategy(user.gameData.board);
            // The hint manager shares the strategy instance stored just above on the managers.
            user.managers.hintManager = new HintPowerUp.HintManager(user.gameData.board.myBus, user.managers.hintStrategy);
            yield return null;

            //magic
            user.managers.playerMagicManager = new BoardMagicManager();
            // This manager is replaced later in InitPlayer with a SinglePlayerBoardMagicManager.
            user.managers.playerMagicManager.init(user);
            
            eventBus.Publish(new SlotChannel.AttachPrefab(
                "HintButton",
                "ButtonHint",
                "board_powerup_hint",
                delegate(GameObject go)
                {
                    // Resets the button's local transform inside its slot before it is connected
                    // to the board bus.
                    GameObjectHelper.ResetLocalPositionScaleRotation(go, true);
                    user.gameData.board.myBus.Publish(new SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.UseHint>(go));
                },
                null
            ));
            yield return null;

            EventBus.Instance.Publish(new SlotChannel.AttachPrefab(
                "AutoWinButton",
                "AutoWinButton",
                "slot_auto_win_button",
                delegate(GameObject go)
                {
                    user.gameData.board.myBus.Publish(new SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.AutoEnd>(go));
                },
                this.gameObject
            ));
            yield return null;

            EventBus.Instance.Publish(new SlotChannel.AttachPrefab(
                "AutoWinButton",
                "AutoWinRunner",
                "slot_auto_win_runner",
                delegate(GameObject go)
                {
                    // The runner needs both the board model and its view model, so it can only be
                    // attached after InitSolitaireBoard.
                    go.GetComponent<AutoWinRunner>().AttachToBoard(user.gameData.board, userSolitaireBoardViewModel);
                },
                this.gameObject
            ));
            yield return null;

            user.managers.cardHighlightManager = new CardHighlightManager(user.gameData.board.myBus);
            yield return null;

            // Runs last, because the helper needs the board and every manager above to exist.
            CheckPlayerHelper();
        }

        private IEnumerator InitAds()
        {
            // The banner is requested only when cross-promo is enabled and its banner manager is
            // initialised. Otherwise bannerAdViewModel stays null.
            if (CrossPromo.RenlaLor.isEnabled)
            {
				if(CrossPromo.RenlaLor.GetInstance().bannerManager.initialized)
				{
	                eventBus.Publish(new SlotChannel.AttachPrefab(
	                        "AdMob",
	                        "GameBanner",
	                        "banner_in_game",
	                        delegate(GameObject go)
	                        {
	                            GameObjectHelper.SetStretched(go);
	                            GameObjectHelper.ResetLocalPositionScaleRotation(go, true);                               
	                            bannerAdViewModel = go.GetComponentInChildren<CrossPromo.RandomBannerVM>();
	                            bannerAdViewModel.Init();
	                        },
	                        null
	                    ));
				}
            }

			yield break;
        }

        private void FinishInit()
        {
            // The end-game manager exists only after initialisation has finished.
            endManager = new TowerEndGameManager(user);
            this.Log("GameTower", new string[]{"Created EndGameManager " + endManager.ToString()});

            // Starts the fade-in animation on all children. CustomInAnimationFinished is the point
            // where input is later unlocked.
            AnimationHelper.StartAllAnimationsInChildren(gameObject, "GAME_FADE_IN");

            userSolitaireBoardViewModel.getModel().myBus.AddListener<BoardChannel.AutoWin>(this, delegate(BoardChannel.AutoWin e)
            {
                // Records that auto-win has begun, so AtSetTouchInputLocked ignores later unlock
                // requests from the board.
                autoWinStarted = true;
                SetTouchInputLocked(true);
            });

            userSolitaireBoardViewModel.getModel().myBus.AddListener<BoardChannel.SetInputTouchLocked>(this, AtSetTouchInputLocked);
        }

        private void CheckPlayerHelper()
        {
            // Does nothing unless the module exists and is enabled.
            SinglePlayerHelperMHModule module = GetMHModule<SinglePlayerHelperMHModule>();
            if (module != null && module.enabled.AsBool)
            {
                // The bus debug name is cleared while the helper plays and restored at the end.
                string name = user.gameData.board.myBus.GetNameForDebug();
                user.gameData.board.myBus.SetNameForDebug(null);
                // Animations are off while the helper plays, then restored from withAnimations.
                user.gameData.board.moveWithAnimations = false;
                // use_magic chooses the full constructor, which also takes the magic counts, AI
                // chances and the tower seed from storage.
                if (module.use_magic.AsBool)
                {
                    user.managers.playerAutoController = new PlayerHelperAutoController(
                        user, module.max_operation_count.AsInt, module.magic_count.AsInt, module.magic_use_operations.AsInt,
                        user.aiHelper.GetChancesForLevelToUseMagic(), module.fixed_ai_level.AsInt,
                        module.extra_magic_operations.AsInt,
                        user.aiHelper.GetChancesForLevelToUseExtraMagic(), module.reset_deck_at_end.AsBool,
                        storage.TowerSeed
                    );
                }
                else
                {
                    user.managers.playerAutoController = new PlayerHelperAutoController(
                        user, module.max_operation_count.AsInt, module.reset_deck_at_end.AsBool
                    );
                }

                // The controller goes through Enable, Start, Stop and Disable in one call and is
                // then dropped, so no helper controller remains on the managers after init.
                user.managers.playerAutoController.Enable();
                user.managers.playerAutoController.Start();
                user.managers.playerAutoController.Stop();
                user.managers.playerAutoController.Disable();
                user.managers.playerAutoController = null;
                user.gameData.board.moveWithAnimations = withAnimations;
                user.gameData.board.myBus.SetNameForDebug(name);
            }
        }

        public void CustomInAnimationFinished()
        {
			// Publishing StartGame with this single user and the board buses marks the moment play
			// begins.
			EventBus.Instance.Publish(new GameChannel.StartGame(new List<Player>{user}, user.gameData.board.myBus, user.gameData.board.endGameManagerBus));

            user.gameData.board.myBus.AddListener<BoardChannel.ToastMessageOpened>(this, delegate(BoardChannel.ToastMessageOpened toastOpenedEvent)
            {
                // The banner is hidden while a toast is open.
                if(bannerAdViewModel != null)                
                    bannerAdViewModel.Hide();
            });

            user.gameData.board.myBus.AddListener<BoardChannel.ToastMessageClosed>(this, delegate(BoardChannel.ToastMessageClosed toastClosedEvent)
            {
                // The banner comes back only if the toast was not closed by another modal.
                if(!toastClosedEvent.closedByOtherModal && bannerAdViewModel != null)                
                    bannerAdViewModel.Show();                
            });

            AttachLeaderboardLastResult();
            // Clears any auto-win flag before unlocking, so board unlock requests are honoured
            // again.
            autoWinStarted = false;
            SetTouchInputLocked(false);
            CheckRateUsScreen();
        }

        private void DetachListeners()
        {
            // Removes this object's global listeners and sticky Game provider events, then its
            // board-bus listeners, so none of them fire after the game ends.
            eventBus.RemoveAllListeners(this);
            eventBus.RemoveStickyEvents(typeof(StickyChannel.ProviderRequestAsync<Game>));
            userSolitaireBoardViewModel.getModel().myBus.RemoveAllListeners(this);
            menuBar = null;
        }

        #region Event Listeners implementation

        public void AtPauseGame(GameChannel.PauseGame e)
        {
            SetTouchInputLocked(true);
        }

        public void AtResumeGame(GameChannel.ResumeGame e)
        {
            SetTouchInputLocked(false);
        }

        public void AtBeforeStop(GameChannel.BeforeStopGame e)
        {
            try 
            {
                // The lock comes first, so input is blocked even if the fade-out throws. The
                // exception is logged here instead of reaching the publisher.
                SetTouchInputLocked(true);
                AnimationHelper.StartAllAnimationsInChildren(gameObject, "GAME_FADE_OUT");
            }
            catch(System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        public void AtGameFinished(GameChannel.TheGameHasFinished e)
        {
            Logger.Info("AtGameFinished --- the result is "+e.gameResult.GetResult().ToString());

            // Listeners are removed before the banner is released, so no toast event can show a
            // banner that is being released.
            DetachListeners();

            HideAndReleaseBanner();

        }

        private void AtNewGameWillStart(GameChannel.NewGameSinglePlayerPressed e)
        {
            HideAndReleaseBanner();
        }

        private void AtNewLeaderboardWillStart(GameChannel.NewLeaderboardPlayPressed e)
        {
            HideAndReleaseBanner();
        }

        private bool autoWinStarted = false;
        /// <summary>
        /// Once auto-win has started, unlock requests are ignored and only lock requests pass
        /// through, until CustomInAnimationFinished resets the flag.
        /// </summary>
        private void AtSetTouchInputLocked(BoardChannel.SetInputTouchLocked e)
        {
            if (autoWinStarted && !e.locked)
                return;

            SetTouchInputLocked(e.locked);
        }

        /// <summary>
        /// The lock reaches the UI only through the enabled flag of the Image on TouchInputLayer.
        /// If the layer or the Image is missing, only inputIsLocked changes.
        /// </summary>
        private void SetTouchInputLocked(bool locked)
        {
            inputIsLocked = locked;

            if (touchInputLayer != null)
            {
                Image image = touchInputLayer.GetComponent<Image>();

                if (image != null)
                    image.enabled = locked;
            }
        }

        /// <summary>
        /// The result is true only if the slot system ran the callback before Publish returned. If
        /// the callback runs later, the method returns false.
        /// </summary>
        public bool AttachLeaderboardLastResult(bool forceShow = false, bool moveToNewLeaderboard = false)
        {
            bool showLeaderboardToast = false;

            EventBus.Instance.Publish(new SlotChannel.AttachPrefab(
                    "TowerLeaderboard",
                    "LastResult",
                    "slot_ldb_last_result_toast",
                    delegate(GameObject go)
                    {
                        GameObjectHelper.SetStretched(go);
                        showLeaderboardToast = go.GetComponent<TowerLeaderboardLastResult>().Init(user.gameData.board.myBus, forceShow, moveToNewLeaderboard);
                    },
                    this.gameObject
                ));

            return showLeaderboardToast;
        }
            
        /// <summary>
        /// Opens the rate-us popup when the module is enabled, the round has reached the threshold
        /// and the modal was never shown. For example, with show_after_round 3, round 2 returns
        /// early and round 3 continues.
        /// </summary>
        private void CheckRateUsScreen()
        {
            var rateUsModule = GetMHModule<RateUsScreenMHModule>();
            if (rateUsModule == null || !rateUsModule.enabled.AsBool)
            {
                return;
            }

            if (tournamentManager.GetCurrentTournamentModel().GetRoundNumber() < rateUsModule.show_after_round.AsInt)
            {
                return;
            }
            if (RateHelper.WasRateModalShown())
            {
                return;
            }

            EventBus.Instance.Publish(new Navigation.NavigationChannel.Open(new RateUsScreen(ScreenType.Popup)));
        }

        /// <summary>
        /// Clearing the reference makes repeated calls no-ops, since both game finish and new-game
        /// events call this.
        /// </summary>
        void HideAndReleaseBanner()
        {
            if (bannerAdViewModel != null)
            {
                bannerAdViewModel.Hide();
                bannerAdViewModel.Release();
                bannerAdViewModel = null;
            }
        }

        /// <summary>
        /// The tower game does not react to this modal event or to the other empty handlers below.
        /// </summary>
        public void AtModalAttach( ModalChannel.AtModalAttach e)
        {
        }

        public void AtModalShow( ModalChannel.AtModalShow e)
        {
        }

        public void AtModalClickOverlay( ModalChannel.AtModalClickOverlay e)
        {
        }

        public void AtModalClickClose( ModalChannel.AtModalTouchClose e)
        {
            if (!e.isBackButton || inputIsLocked)
            {
                return;
            }
            if (menuBar == null)
            {
                return;
            }
        }

        public void AtModalHide( ModalChannel.AtModalHide e)
        {
        }

        public void AtModalDetach( ModalChannel.AtModalDetach e)
        {
        }

        public void AtModalEnter( ModalChannel.AtModalEnter e)
        {
        }

        public void AtModalExit( ModalChannel.AtModalExit e)
        {
        }

        public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
        {
        }

        public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e)
        {
        }

        #endregion

        /// <summary>
        /// Returns the live list rather than a copy.
        /// </summary>
        public List<GameObject> GetGOToRelease()
        {
            return goToRelease;
        }

        public void ClearGOToReleaseList()
        {
            goToRelease.Clear();

        }

        public void CustomOutAnimationFinished()
        {
            Logger.Info(Time.time + " " + Time.frameCount + "tower CustomOutAnimationFinished");
            // The release runs as a coroutine, so objects are returned to the pools over several
            // frames.
            StartCoroutine(ReleaseObjectSlowly());
        }

        protected IEnumerator ReleaseObjectSlowly()
        {
            // Each board view model releases its objects to the pools in its own frame.
            foreach (SolitaireBoardKlondikeVM solitaireBoardKlondikeVM in GetComponentsInChildren<SolitaireBoardKlondikeVM>())
            {
                solitaireBoardKlondikeVM.ReleaseObjectsToPools();
                yield return null;
            }

            foreach (GameObject  toRelease in goToRelease)
            {
                // Components on inactive children are included. They release before the root is
                // returned to PoolManager one frame later, so each entry takes two frames, and
                // three entries take six.
                IPoolRelease[] poolReleases = toRelease.GetComponentsInChildren<IPoolRelease>(true);
                foreach (IPoolRelease poolRelease in poolReleases)
                {
                    poolRelease.ReleaseObject();
                }

                yield return null;

                PoolManager.ReleaseObject(toRelease);
                yield return null;
            }

            // Cleared only after the loop, so the list must not change while the coroutine runs.
            goToRelease.Clear();
            Logger.Info(Time.time + " " + Time.frameCount + "tower ReleaseObjectSlowly finished");
        }
    }
}
