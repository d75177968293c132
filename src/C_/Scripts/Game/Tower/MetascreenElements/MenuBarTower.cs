/*
 * Menu bar for tower mode. At Start it places score, multiplier, undo, magic and volume prefabs
 * into slots. When BoardReadyAfterInitPlayer delivers the board, it binds the score and power-ups
 * to it. Buttons begin disabled. StartGame enables the new-game and profile buttons, and
 * BeforeStopGame or the board's AutoWin disable them. A finished game plays a curtain animation
 * and announces its end, which MenuBarNode uses to close on a loss. On resume, a win starts the
 * elevator, and its finish reopens the meta screen.
 */
using System;
using Jalbelio.Base;
using Jalbelio.Events;
using AlraVex;
using Jalbelio.SinglePlayer;
using Jalbelio.Navigation;
using static Jalbelio.Navigation.Manager;
using Jalbelio.Tower;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.Tower
{
    public class MenuBarTower : MHMonoBehaviour
    {
        /// <summary>
        /// Set by Init once the board is ready; InitScore reads it.
        /// </summary>
        private SolitaireBoardModel board;
        private IEventBus boardBus;

        public Button newGameContextMenuToggle;
        public Button profileMenuButton;

        /// <summary>
        /// These four references are filled by the slot setup callbacks in AddScore and
        /// AddPowerUps.
        /// </summary>
        protected GameObject boardScore;
        protected GameObject multiplierView;
        protected GameObject undoButton;
        protected GameObject magicButton;

        public GameTowerBackgroundAnimations backgroundAnimations;

        public bool gameIsRunning = true;

        public MenuBarTower() : base() { }

        // Use this for initialization
        private void Start()
        {
            base.Start();
            AddToggleCallbacks();

            eventBus.AddListener<GameChannel.TheGameHasFinished>(this, AtTheGameHasFinished);
            eventBus.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);

            eventBus.AddListener<GameChannel.StartGame>(this, AtStartGame);

            eventBus.AddListener<SinglePlayer.MenuBarChannel.EnableAllButtons>(this, (e) =>
            {
                EnableAllButtons();
            });

            eventBus.AddListener<SinglePlayer.MenuBarChannel.DisableAllButtons>(this, (e) =>
            {
                DisableAllButtons();
            });

            // Init waits for this event so that the board and its bus exist before score and
            // power-ups are bound.
            EventBus.Instance.AddListener<GameChannel.BoardReadyAfterInitPlayer>(this, (e) =>
            {
                Init(e.board);
            });

            // undoButton and magicButton are read a few lines below but are only assigned inside
            // slot callbacks. This expects those callbacks to run during these publish calls.
            AddScore();
            AddPowerUps();
            EventBus.Instance.Publish<SlotChannel.AttachPrefab>(new SlotChannel.AttachPrefab(
                "VolumeButton", "VolumeToggleParent", "slot_toggle_volume",
                null, gameObject, false));

            // disable magic button until the game has started
            magicButton.GetComponent<Button>().interactable = false;
            DisableButton(undoButton.GetComponent<Button>());

            DisableButton(newGameContextMenuToggle);
            DisableButton(profileMenuButton);

            // The elevator started by ShowNextFloorCurtainUpAnimationFinished reports back through
            // this event.
            EventBus.Instance.AddListener<TowerChannel.ElevatorUpFinished>(
                this, AtElevatorUpFinished);

            // start the game by default. If we are coming from an active game, then it should restart
            // the menu bar in resume mode
            backgroundAnimations.SetDownSize();
            // Once the default animation completes, its callback opens the tower meta screen.
            backgroundAnimations.StartDefaultAnimation(() =>
            {
                EventBus.Instance.Publish<NavigationChannel.Open>(
                    new NavigationChannel.Open(new TowerNavigationChannel.TowerGameMetaScreen()));
            });
        }

        public void AtResume()
        {
            BaseTournamentManager tournamentManager = null;
            // tournamentManager is only set if this listener runs before the check below, that is,
            // during AddListener itself. Otherwise the method throws.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this,
                (ev) =>
                {
                    tournamentManager = ev.instance;
                }
            );

            if (tournamentManager == null)
            {
                throw new UnityException("Menu bar started without tournament manager!");
            }

            IEndGameResult gameResult = tournamentManager.GetGameResult();
            // No result is treated like a loss: replay the default animation and reopen the meta
            // screen.
            if (gameResult == null || gameResult.IsAnyLose())
            {
                backgroundAnimations.SetDownSize();
                backgroundAnimations.StartDefaultAnimation(() =>
                {
                    EventBus.Instance.Publish<NavigationChannel.Open>(
                        new NavigationChannel.Open(new TowerNavigationChannel.TowerGameMetaScreen()));
                });
            }
            else
            {
                // A win moves on to the next floor: the elevator goes up, and AtElevatorUpFinished
                // reopens the meta screen.
                ShowNextFloorCurtainUpAnimationFinished();
            }
        }

        private void AddScore()
        {
            EventBus.Instance.Publish<SlotChannel.AttachPrefab>(new SlotChannel.AttachPrefab(
                "ScoreText", "ScoreTextContainer", "slot_text_score_area",
                new SlotChannel.CustomModalSetup((GameObject go) =>
                {
                    boardScore = go;
                }),
                gameObject, false));

            EventBus.Instance.Publish<SlotChannel.AttachPrefab>(new SlotChannel.AttachPrefab(
                "TowerMultiplierView", "MultiplierContainer", "slot_multiplier_area",
                new SlotChannel.CustomModalSetup((GameObject go) =>
                {
                    multiplierView = go;
                }),
                gameObject, false));
        }

        /// <summary>
        /// Needs both boardScore, from the AddScore callback, and board, from Init.
        /// </summary>
        private void InitScore()
        {
            boardScore.GetComponent<AlraVex.ScoreView>().AttachToBoardBus(board);
        }

        private void AddPowerUps()
        {
            eventBus.Publish<SlotChannel.AttachPrefab>(new SlotChannel.AttachPrefab(
                "UndoButton", "UndoButton", "board_powerup_undo",
                new SlotChannel.CustomModalSetup((GameObject go) =>
                {
                    undoButton = go;
                }),
                gameObject, false));

            eventBus.Publish<SlotChannel.AttachPrefab>(new SlotChannel.AttachPrefab(
                "MagicButton", "MagicButton", "board_magic_button",
                new SlotChannel.CustomModalSetup((GameObject go) =>
                {
                    magicButton = go;
                }),
                gameObject, false));
        }

        private void InitPowerUps()
        {
            boardBus.Publish<SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.UseUndo>>(
                    new SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.UseUndo>(undoButton)
                );

            // The magic button's global listeners are reset before it is connected to this board's
            // bus.
            magicButton.GetComponentInChildren<MagicButtonBase>().ResetGlobalListeners();
            boardBus.Publish<SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.UseMagic>>(
                    new SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.UseMagic>(magicButton)
                );
        }

        /// <summary>
        /// board and boardBus are assigned first because InitScore reads board and InitPowerUps
        /// publishes on boardBus.
        /// </summary>
        private void Init(SolitaireBoardModel board)
        {
            this.board = board;
            boardBus = board.myBus;

            // Auto-win on this board disables the menu buttons.
            boardBus.AddListener<BoardChannel.AutoWin>(this, (e) =>
            {
                DisableAllButtons();
            });

            InitScore();
            InitPowerUps();
        }

        private void AtStartGame(GameChannel.StartGame ev)
        {
            EnableAllButtons();
        }

        private void AddToggleCallbacks()
        {
            try
            {

                // Both buttons are required; if either is missing, neither gets a click handler.
                if (newGameContextMenuToggle == null || profileMenuButton == null)
                {
                    return;
                }

                newGameContextMenuToggle.onClick.AddListener(OpenNewGameMenu);
                profileMenuButton.onClick.AddListener(OpenProfileMenu);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Opens the new-game shop as a modal screen.
        /// </summary>
        private void OpenNewGameMenu()
        {
            eventBus.Publish<Navigation.NavigationChannel.Open>(
                new Navigation.NavigationChannel.Open(
                    new AlraVex.MHNavigationChannel.NewGameShopScreen(ScreenType.Modal)
                )
            );
        }

        private void OpenProfileMenu()
        {
            eventBus.Publish<Navigation.NavigationChannel.Open>(
                new Navigation.NavigationChannel.Open(
                    new TowerNavigationChannel.ProfileMenuScreen(ScreenType.Modal)
                )
            );
        }

        private void AtTheGameHasFinished(GameChannel.TheGameHasFinished e)
        {
            // A null result plays no animation and publishes no end event, so MenuBarNode never
            // sees the game end.
            if (e.gameResult != null)
            {
                // A win plays the up animation and a loss the down one; both announce completion
                // with the same result.
                if (e.gameResult.IsAnyWin())
                {
                    backgroundAnimations.StartUpAnimation(() =>
                    {
                        EventBus.Instance.Publish<TowerChannel.TowerCourtainEndGameAnimationFinished>(
                            new TowerChannel.TowerCourtainEndGameAnimationFinished(e.gameResult));
                    });
                }
                else
                {
                    backgroundAnimations.StartDownAnimation(() =>
                    {
                        EventBus.Instance.Publish<TowerChannel.TowerCourtainEndGameAnimationFinished>(
                            new TowerChannel.TowerCourtainEndGameAnimationFinished(e.gameResult));
                    });
                }
            }
        }

        private void AtBeforeStopGame(GameChannel.BeforeStopGame e)
        {
            // Nothing in this class sets gameIsRunning back to true.
            gameIsRunning = false;
            DisableAllButtons();
        }

        private void OnDestroy()
        {
            // shut down all listeners when deleting the scene
            eventBus.RemoveAllListeners(this);

            // Null when no board was ever delivered to Init.
            if (boardBus != null)
            {
                boardBus.RemoveAllListeners(this);
            }
        }

        /// <summary>
        /// Only the new-game and profile buttons are affected; undo and magic are left to their own
        /// board connections.
        /// </summary>
        protected void EnableAllButtons()
        {
            try
            {
                EnableButton(newGameContextMenuToggle);
                EnableButton(profileMenuButton);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        protected void DisableAllButtons()
        {
            try
            {
                DisableButton(newGameContextMenuToggle);
                DisableButton(profileMenuButton);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        protected void EnableButton(Button button)
        {
            if (button == null)
            {
                return;
            }

            try
            {
                button.interactable = true;
            }
            catch (Exception e)
            {
                Debug.LogError("MenuBar single player. Enable button " + button.name + " failed! " + e.Message);
            }
        }

        protected void DisableButton(Button button)
        {
            if (button == null)
            {
                return;
            }

            try
            {
                button.interactable = false;
            }
            catch (Exception e)
            {
                Debug.LogError("MenuBar single player. Disable button " + button.name + " failed! " + e.Message);
            }
        }

        /// <summary>
        /// The elevator start and the tower-down animation run together; the sequence continues
        /// when ElevatorUpFinished arrives.
        /// </summary>
        private void ShowNextFloorCurtainUpAnimationFinished()
        {
            EventBus.Instance.Publish<TowerChannel.StartElevatorUp>(
                new TowerChannel.StartElevatorUp());

            backgroundAnimations.StartTowerDownAnimation();
        }

        private void AtElevatorUpFinished(TowerChannel.ElevatorUpFinished e)
        {
            ShowNextFloorCurtainDownAnimationFinished();
        }

        private void ShowNextFloorCurtainDownAnimationFinished()
        {
            // show the meta screen again
            EventBus.Instance.Publish<NavigationChannel.Open>(
                new NavigationChannel.Open(new TowerNavigationChannel.TowerGameMetaScreen()));

            // Passing null means nothing runs when this animation completes.
            backgroundAnimations.StartDefaultAnimation(null);
        }
    }
}
