/*
 * Drives the single-player menu bar. It wires the context-menu toggle, the background overlay and
 * the settings button, and asks the slot system to place new-game, replay, volume, timer and score
 * prefabs. It then enables or disables its controls as game events arrive. The menu's open state
 * is contextMenuContainer.activeSelf. autoWinButtonActive remembers whether opening the menu hid
 * the auto-win button, so closing can restore it. Init supplies the board and fills the timer,
 * score and auto-win references that the enable, disable and toggle code reads. OnDestroy removes
 * the listeners from the global and board buses.
 */
using System;
using Jalbelio.Events;
using Jalbelio.Navigation;
using AlraVex;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.SinglePlayer
{
public class MenuBarSinglePlayer : Base.MHMonoBehaviour
{
    /// <summary>
    /// Kept only so OnDestroy can unsubscribe from the board bus; stays null if Init never ran.
    /// </summary>
    private IEventBus boardBus;

    public Image backgroundImage;
    public Button backgroundImageClickHandler;
    public Button newGameContextMenuToggle;
    public GameObject contextMenuContainer;
    public Button settingsMenuButton;
    public GameObject boardTimerLabel;
    public GameObject boardScoreLabel;

    protected GameObject boardTimer;
    protected GameObject boardScore;

    protected GameObject autoWinButton;
    /// <summary>
    /// Set when opening the menu hides a visible auto-win button; read when closing to show it
    /// again.
    /// </summary>
    protected bool autoWinButtonActive;

    public bool gameIsRunning = true;

    public MenuBarSinglePlayer() : base() { }

    // Use this for initialization
    private void Start()
    {
        base.Start();
        AddToggleCallbacks();

        // Both buttons stay inactive until StartGame arrives and AtStartGame enables them.
        DisableButton(newGameContextMenuToggle);
        DisableButton(settingsMenuButton);

        eventBus.AddListener<MenuBarChannel.OpenNewGameContextMenu>(this, AtOpenNewGameContextMenu);

        eventBus.AddListener<GameChannel.TheGameHasFinished>(this, AtTheGameHasFinished);
        eventBus.AddListener<GameChannel.StartGame>(this, AtStartGame);
        eventBus.AddListener<GameChannel.NewGameSinglePlayerPressed>(this, AtNewGameSinglePlayerPressed);
        eventBus.AddListener<GameChannel.NewLeaderboardPlayPressed>(this, AtNewLeaderboardPlayPressed);

        eventBus.AddListener<MenuBarChannel.EnableAllButtons>(this, (e) =>
        {
            EnableAllButtons();
        });

        eventBus.AddListener<MenuBarChannel.DisableAllButtons>(this, (e) =>
        {
            DisableAllButtons();
        });
    }

    public void Init(AlraVex.SolitaireBoardModel board, AlraVex.SolitaireBoardViewModel boardViewModel)
    {
        boardBus = board.myBus;

        // The auto-win prefab is delivered over the board bus and hidden at once.
        // ToggleNewGameContextMenu reads autoWinButton.activeSelf when opening, so it expects this
        // event to have arrived first.
        board.myBus.AddListener<SolitaireChannel.ConnectPowerUpToBoardBus<GameBoardInsertable.AutoEnd>>(this, (e) =>
        {
            autoWinButton = e.prefabInstance;

            autoWinButton.GetComponent<AutoWinButton>().AttachToBoard(boardBus);
            autoWinButton.SetActive(false);
        });

        board.myBus.AddListener<BoardChannel.AutoWin>(this, (e) =>
        {
            DisableAllButtons();
        });

        // Each request asks the slot system to place a prefab under this object. The setup
        // callback, when given, receives the created instance and hooks it to the board.
        EventBus.Instance.Publish<SlotChannel.AttachPrefab>(new SlotChannel.AttachPrefab(
            "NewGameButton", "NewGameButton", "slot_new_game",
            new SlotChannel.CustomModalSetup((GameObject button) =>
            {
                button.GetComponent<SinglePlayerNewGameButton>().AttachToBoard(board);
            }),
            gameObject, false));

        EventBus.Instance.Publish<SlotChannel.AttachPrefab>(new SlotChannel.AttachPrefab(
            "ReplayButton", "ReplayButton", "slot_replay",
            new SlotChannel.CustomModalSetup((GameObject button) =>
            {
                button.GetComponent<ReplayButton>().AttachToBoard(board);
            }),
            gameObject, false));

        // The volume toggle needs no board hookup, so no setup callback is passed.
        EventBus.Instance.Publish<SlotChannel.AttachPrefab>(new SlotChannel.AttachPrefab(
            "VolumeButton", "VolumeToggleParent", "slot_toggle_volume",
            null,
            gameObject, false));

        EventBus.Instance.Publish<SlotChannel.AttachPrefab>(new SlotChannel.AttachPrefab(
            "BoardTimer", "BoardTimer", "slot_board_timer",
            new SlotChannel.CustomModalSetup((GameObject go) =>
            {
                // Stored so EnableAllButtons and DisableAllButtons can show and hide the timer.
                boardTimer = go;
                go.GetComponent<AlraVex.BoardTimerViewModel>().AttachToBoard(board);
            }),
            gameObject, false));

        EventBus.Instance.Publish<SlotChannel.AttachPrefab>(new SlotChannel.AttachPrefab(
            "ScoreText", "ScoreTextContainer", "slot_text_score_area",
            new SlotChannel.CustomModalSetup((GameObject go) =>
            {
                boardScore = go;
                go.GetComponent<AlraVex.ScoreView>().AttachToBoardBus(board);
            }),
            gameObject, false));
    }

    private void AtStartGame(GameChannel.StartGame ev)
    {
        EnableAllButtons();
    }

    private void AddToggleCallbacks()
    {
        try
        {
            // If any of these three is missing, no click handlers are wired at all, including the
            // settings button. contextMenuContainer and settingsMenuButton are not checked; a
            // failure on them is logged by the catch, and handlers added before it stay attached.
            if (backgroundImageClickHandler == null || newGameContextMenuToggle == null || backgroundImage == null)
            {
                return;
            }

            // The menu starts closed, and the overlay does not catch clicks until the menu opens.
            backgroundImage.raycastTarget = false;
            contextMenuContainer.SetActive(false);

            backgroundImageClickHandler.onClick.AddListener(() =>
            {
                // The overlay only takes clicks while the menu is open, so the toggle that follows
                // always closes it.
                EventBus.Instance.Publish<GameChannel.ClickOverlayNewGameContextMenu>(new GameChannel.ClickOverlayNewGameContextMenu());
                ToggleNewGameContextMenu();
            });

            newGameContextMenuToggle.onClick.AddListener(ToggleNewGameContextMenu);
            settingsMenuButton.onClick.AddListener(OpenSettingsMenu);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    public bool NewGameContextMenuIsOpen()
    {
        return contextMenuContainer.activeSelf;
    }

    public void ToggleNewGameContextMenu()
    {
        // Close path: turn the overlay off, hide the menu, restore the auto-win button if opening
        // hid it, and move the parent slot back.
        if (NewGameContextMenuIsOpen())
        {
            backgroundImage.raycastTarget = false;
            backgroundImageClickHandler.interactable = false;
            contextMenuContainer.SetActive(false);

            if (autoWinButtonActive)
            {
                autoWinButton.SetActive(true);
            }

            // Needs a Slot somewhere among the parents; the same holds for BringToFront below.
            GetComponentInParent<Slot>().SendToBack();
        }
        else
        {
            // Open path: the overlay now catches clicks outside the menu so a click there can
            // close it.
            backgroundImage.raycastTarget = true;
            backgroundImageClickHandler.interactable = true;
            contextMenuContainer.SetActive(true);

            if (autoWinButton.activeSelf)
            {
                autoWinButtonActive = true;
                autoWinButton.SetActive(false);
            }

            GetComponentInParent<Slot>().BringToFront();

            // The container is already active when this is published, so AtOpenNewGameContextMenu
            // skips its body for this event.
            EventBus.Instance.Publish<MenuBarChannel.OpenNewGameContextMenu>(new MenuBarChannel.OpenNewGameContextMenu(true));
        }
    }

    private void OpenSettingsMenu()
    {
        eventBus.Publish<NavigationChannel.Open>(new NavigationChannel.Open(new SinglePlayerNavigationChannel.SettingsScreen(Jalbelio.Navigation.Manager.ScreenType.Modal)));
    }

    private void AtOpenNewGameContextMenu(MenuBarChannel.OpenNewGameContextMenu e)
    {
        // Acts only when the menu is closed. Unlike the toggle, it leaves the overlay
        // non-interactive and also enables the settings button.
        if (!contextMenuContainer.activeSelf)
        {
            backgroundImage.raycastTarget = false;
            backgroundImageClickHandler.interactable = false;
            contextMenuContainer.SetActive(true);

            EnableButton(settingsMenuButton);

            GetComponentInParent<Slot>().BringToFront();
        }
    }

    private void AtTheGameHasFinished(GameChannel.TheGameHasFinished e)
    {
        // Set before the null check, so the flag clears even when the UI references are gone.
        gameIsRunning = false;

        if (backgroundImage == null)
        {
            return;
        }

        backgroundImage.raycastTarget = false;
        backgroundImageClickHandler.interactable = false;
        // Clearing the flag means a later close of the menu will not bring the auto-win button
        // back.
        autoWinButtonActive = false;
        DisableAllButtons();
    }

    private void OnDestroy()
    {
        // shut down all listeners deleting the scene
        eventBus.RemoveAllListeners(this);

        // Null when Init was never called, so there is no board bus to detach from.
        if (boardBus != null)
        {
            boardBus.RemoveAllListeners(this);
        }
    }

    protected void EnableAllButtons()
    {
        try
        {
            // boardScore and boardTimer come from Init's slot callbacks. If either is still null,
            // the exception is logged and the steps after it are skipped, so the buttons stay
            // disabled.
            boardScore.SetActive(true);
            boardTimer.SetActive(true);
            EnableButton(newGameContextMenuToggle);
            EnableButton(settingsMenuButton);
            boardTimerLabel.SetActive(true);
            boardScoreLabel.SetActive(true);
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
            // The same ordering holds: a missing score or timer reference stops the rest of this
            // block.
            boardScore.SetActive(false);
            boardTimer.SetActive(false);
            DisableButton(newGameContextMenuToggle);
            DisableButton(settingsMenuButton);
            boardTimerLabel.SetActive(false);
            boardScoreLabel.SetActive(false);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    protected void EnableButton(Button button)
    {
        // Unassigned inspector fields are ignored instead of throwing.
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

    protected void AtNewGameSinglePlayerPressed(GameChannel.NewGameSinglePlayerPressed ev)
    {
        // Destroying the object triggers OnDestroy, which drops this object's bus listeners.
        Destroy(gameObject);
    }

    protected void AtNewLeaderboardPlayPressed(GameChannel.NewLeaderboardPlayPressed ev)
    {
        Destroy(gameObject);
    }
}
}
