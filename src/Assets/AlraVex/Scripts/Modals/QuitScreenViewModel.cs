/*
 * Runs the in-game quit confirmation. Init loads child references and wires Continue and Quit. It
 * then waits for the tournament manager, takes the current tournament model or the practice model,
 * chooses which text shows and publishes QuitScreenOpened. Hide plays the OUT animations once and
 * locks the buttons. One frame after HideFinished, a quit in the tree resets the navigation stack,
 * and any other hide finishes the modal. Starting a game in the tree, or a navigation open or
 * close, also hides the screen, and a stopped game finishes it at once.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Navigation;
using AlraVex;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class QuitScreenViewModel : MHMonoBehaviour {

    protected Game gameManager;
    protected QuitScreenModal myModal;
    protected GameObject tournamentText;
    protected GameObject roundText;
    protected Button continueButton;
    protected Button quitButton;
    protected ITournament tournamentModel;

    protected bool isInTree;
    protected bool componentsLoaded;
    protected bool resetStack = false;
    protected bool alreadyFinished = false;

    /// <summary>
    /// Start and Init both load components; the componentsLoaded guard lets whichever runs first do
    /// the lookups.
    /// </summary>
    private void Start() {
        base.Start();
        LoadComponents();
    }

    private void OnDestroy() {
        RemoveListeners();
    }

    public void Init(bool isInTree = false) {
        this.isInTree = isInTree;
        LoadComponents();
        AddButtonEventListeners();

        EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, delegate(StickyChannel.ProviderRequestAsync<BaseTournamentManager> e)
        {
            // Continue and Quit read tournamentModel, so they depend on this handler having run;
            // with no current tournament the practice model is used.
            TournamentManager tournamentManager = e.instance as TournamentManager;
            this.tournamentModel = tournamentManager.GetCurrentTournamentModel();
            if (this.tournamentModel == null) {
                this.tournamentModel = tournamentManager.GetPracticeGameModel();
            }
            this.SetText();
            EventBus.Instance.Publish(new QuitScreenChannel.QuitScreenOpened(this.tournamentModel.GetTournamentType(), this.tournamentModel.GetRoundNumber(), this.isInTree));
        });
        AddListeners();

        AnimationHelper.StartAllAnimationsInChildren(this.gameObject, "IN");
    }

    private void LoadComponents() {
        if (componentsLoaded) {
            return;
        }

        componentsLoaded = true;
        myModal = GetComponent<QuitScreenModal>();
        // These lookups expect RibbonBackground and its four children to exist; a missing child
        // throws here.
        Transform ribbonBackground = this.transform.FindChild("RibbonBackground");
        tournamentText = ribbonBackground.FindChild("TournamentText").gameObject;
        roundText = ribbonBackground.FindChild("RoundText").gameObject;
        continueButton = ribbonBackground.FindChild("ContinueButton").GetComponent<Button>();
        quitButton = ribbonBackground.FindChild("QuitButton").GetComponent<Button>();
    }

    private void SetText() {
        // Any tournament type other than NONE shows the tournament text; otherwise the round text
        // shows.
        if (this.tournamentModel.GetTournamentType() != TournamentType.NONE) {
            tournamentText.SetActive(true);
            roundText.SetActive(false);
        } else {
            tournamentText.SetActive(false);
            roundText.SetActive(true);
        }
    }

    private void AddButtonEventListeners() {
        // Clearing first keeps a repeated Init from stacking extra handlers on the buttons.
        continueButton.onClick.RemoveAllListeners();
        continueButton.onClick.AddListener(Continue);

        quitButton.onClick.RemoveAllListeners();
        quitButton.onClick.AddListener(Quit);

    }

    public void Continue() {
        EventBus.Instance.Publish(new QuitScreenChannel.QuitScreenClosed(this.tournamentModel.GetTournamentType(), this.tournamentModel.GetRoundNumber(), this.isInTree));
        Hide();
    }

    public void Quit() {
        EventBus.Instance.Publish(new QuitScreenChannel.Quit(this.tournamentModel.GetTournamentType(), this.tournamentModel.GetRoundNumber(), this.isInTree));
        // resetStack makes HideFinishedDelayed skip finishing the modal; it publishes ResetStack
        // only when isInTree is true.
        resetStack = true;
        if (isInTree) {
            // In the tree, the tournament is ended through the manager provider; outside it, the
            // game is forfeited if a Game instance was provided.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this,
                delegate(StickyChannel.ProviderRequestAsync<BaseTournamentManager> e) { e.instance.EndTournament(false); });
        }
        Hide();
        if (!isInTree) {
            if (gameManager != null) {
                gameManager.UserForfeit();
            }
        }
    }

    private void AddListeners() {
        EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<Game>>(this, delegate(StickyChannel.ProviderRequestAsync<Game> e) {
            gameManager = e.instance;
        });

        EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtGameStarted);
        EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtGameStopped);
        EventBus.Instance.AddListener<NavigationChannel.Open>(this, AtNodeAttached);
        EventBus.Instance.AddListener<NavigationChannel.Close>(this, AtNodeClosed);
    }

    private void RemoveListeners() {
        EventBus.Instance.RemoveAllListeners(this);
    }

    private void AtGameStarted(GameChannel.StartGame e)
    {
        // Only the in-tree screen hides when a game starts.
        if (this.isInTree)
            Hide();
    }

    private void AtGameStopped(GameChannel.StopGame e) {
        // Stopping the game skips the OUT animation and finishes the modal at once.
        RemoveListeners();
        myModal.Finish();
    }

    private void AtNodeAttached(NavigationChannel.Open e) {
        Hide();
    }

    private void AtNodeClosed(NavigationChannel.Close e) {
        Hide();
    }

    private void Hide() {
        // One-shot guard: once hiding has begun, later calls from buttons or navigation events do
        // nothing.
        if (alreadyFinished) {
            return;
        }
        alreadyFinished = true;
        AnimationHelper.StartAllAnimationsInChildren(this.gameObject, "OUT");
        var buttons = GetComponentsInChildren<Button>();
        foreach (var button in buttons) {
            button.interactable = false;
        }
    }

    public void HideFinished() {
        StartCoroutine(HideFinishedDelayed());
    }

    private IEnumerator HideFinishedDelayed() {
        // Waits one frame before acting.
        yield return true;

        if (resetStack) {
            if (isInTree) {
                EventBus.Instance.Publish(new NavigationChannel.ResetStack());
            }
        }
        else {
            RemoveListeners();
            myModal.Finish();
        }
    }

}
