using System.Linq;
using System.Collections.Generic;
using UnityEngine;

//Jalbelio
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Navigation;
using static Jalbelio.Navigation.NavigationChannel;
using static AlraVex.MHNavigationChannel;



//DO tween
using DG.Tweening;


namespace AlraVex {
/// <summary>
/// Decides when a game ends. It owns a bus that every board publishes to and drops all of its
/// listeners once TheGameHasFinished arrives.
/// </summary>
public class EndGameManager : MHObject {

    private int numberOfstuckPlayers;
    private bool timerAlreadyStarted;
    public bool endGameWhenUserGetsStuckInLastPlace = true;
    public List<Player> allPlayers;
    public IEventBus bus;//My bus to receive events from boards

    private bool modalIsOpened;
    private bool gameFinished;

    private bool userBoughtNarrowLossTime;

    Node parentNode;

    #region Initialization Private/Public
    public EndGameManager(List<Player> players) {
        allPlayers = players;
        // Each board's endGameManagerBus points at this bus, so board events reach only this
        // manager.
        bus = EventBus.BusFactory();
        bus.SetNameForDebug("EndGameManager");
        AttachPlayersBoardToMyBus();
        AttachListeners();
        numberOfstuckPlayers = 0;
        foreach (var player in players) {
            player.gameData.SetStuck(false);
        }
    }
    private void AttachPlayersBoardToMyBus() {
        foreach (var player in allPlayers) {
            player.gameData.board.endGameManagerBus = bus; //From board to me
        }
    }
    private void AttachListeners() {
        bus.AddListener<BoardChannel.UserFinishedGame>(this, new EventBus.EventDelegate<BoardChannel.UserFinishedGame>(OnFinishedGame));
        bus.AddListener<BoardChannel.UserGotStuck>(this, new EventBus.EventDelegate<BoardChannel.UserGotStuck>(OnUserGotStuck));
        bus.AddListener<BoardChannel.ElapsedEndGameTimer>(this, new EventBus.EventDelegate<BoardChannel.ElapsedEndGameTimer>(OnEndGameTimerFinished));

        EventBus.Instance.AddListener<ShopChannel.ShopModalOpened>(this, new EventBus.EventDelegate<ShopChannel.ShopModalOpened>(AtShopModalOpened));
        EventBus.Instance.AddListener<ShopChannel.ShopModalFinished>(this, new EventBus.EventDelegate<ShopChannel.ShopModalFinished>(AtShopModalFinished));

        EventBus.Instance.AddListener<GameChannel.StartGame>(this, new EventBus.EventDelegate<GameChannel.StartGame>(AtStartGame));
        EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, new EventBus.EventDelegate<GameChannel.TheGameHasFinished>(AtTheGameHasFinished));
        EventBus.Instance.AddListener<GameChannel.GameModalResumed>(this, new EventBus.EventDelegate<GameChannel.GameModalResumed>(AtGameModalResumed));

        EventBus.Instance.AddListener<ApplicationChannel.ApplicationResumedInGame>(this, new EventBus.EventDelegate<ApplicationChannel.ApplicationResumedInGame>(OnApplicationResumed));
        EventBus.Instance.AddListener<ApplicationChannel.ApplicationPausedInGame>(this, new EventBus.EventDelegate<ApplicationChannel.ApplicationPausedInGame>(OnApplicationPaused));
    }

    private void RemoveListeners() {
        bus.RemoveAllListeners(this);
        EventBus.Instance.RemoveAllListeners(this);
    }
    #endregion

    /// <summary>
    /// This also removes the CurrentModalChanged listener added in AtStartGame and the 20-second
    /// listener, because both are registered under this object.
    /// </summary>
    private void AtTheGameHasFinished(GameChannel.TheGameHasFinished e) {
        RemoveListeners();
    }

    void AtNewModalOpened() {
        // The game is paused only if the end-game timer has not started. Repeated openings are
        // counted once.
        if (!modalIsOpened && !gameFinished) {
            if (!timerAlreadyStarted)   //If null we are already withing a modal of some sort, no need to re enter..
                EventBus.Instance.Publish<GameChannel.PauseGame>(new GameChannel.PauseGame());
            modalIsOpened = true;
        }
    }

    void AtNewModalClosed() {
        modalIsOpened = false;
        CheckIfGameFinished();
    }

    private void AtShopModalOpened(ShopChannel.ShopModalOpened e) {
        // The narrow-loss shop pauses the game even while the timer runs. Any shop marks a modal
        // as open.
        if (e.shopModel.GetShopType() == DRADAFEN.ShopType.narrowLoss) {
            EventBus.Instance.Publish<GameChannel.PauseGame>(new GameChannel.PauseGame());
        }

        modalIsOpened = true;
    }

    private void AtShopModalFinished(ShopChannel.ShopModalFinished e) {
        if (e.shopModel.GetShopType() == DRADAFEN.ShopType.narrowLoss) {
            Log("Narrow loss shop finished!");
            // After a purchase the stuck, 20-second and last-place checks all stop for good. The
            // end-game timer can still end the game.
            if (e.userPurchased) {
                gameFinished = false;
                EventBus.Instance.Publish<GameChannel.ResumeGame>(new GameChannel.ResumeGame());
                GetLocalPlayer().gameData.SetStuck(false);
                foreach (var player in allPlayers) {
                    if (!player.isLocalPlayer && player.managers.playerAutoController != null) {
                        player.managers.playerAutoController.Stop();
                    }
                }
                userBoughtNarrowLossTime = true;
            } else {
                // With this set, the next GameModalResumed goes through CheckIfGameFinished into
                // FindTheWinner.
                gameFinished = true;
            }
        }
    }

    private void AtGameModalResumed(GameChannel.GameModalResumed e) {
        AtNewModalClosed();
    }

    private void AtStartGame(GameChannel.StartGame startGameEvent) {
        //Find where our parentNode comes from by listening to the SlotModalManager
        EventBus.Instance.AddListener<SlotChannel.CurrentModalChanged>(this, e => {
            if (e.modalVM != null && e.modalVM.node != null) {
                Log("top modal changed to " + e.modalVM.node.GetType().ToString());
                if (e.modalVM.node is GameNode || e.modalVM.node is PracticeGameNode || e.modalVM.node is GameInstantNode) {
                    //a new game has started - we should have removed all modals before
                    //regard ourselves as fresh, not needing a modal check man anymore
                } else {
                    AtNewModalOpened();
                }
            }
        });
    }

    Player GetLocalPlayer() {
        foreach (var player in allPlayers) {
            if (player.isLocalPlayer) {
                return player;
            }
        }

        return null;
    }

    Player GetRandomPlayerNonUser() {
        foreach (var player in allPlayers) {
            if (!player.isLocalPlayer) {
                return player;
            }
        }

        return null;
    }

    #region Game Finish Cases
    /// <summary>
    /// Case One - If first or last user gets stuck but there are still cards available
    /// Player needs to have finished all Aces practically
    /// </summary>
    /// <param name="user"></param>
    /// <returns></returns> true - The game should end now, bot or user is affected
    bool CheckIfTheGameShouldEndWhenUserGotStuck(Player user) {
        bool shouldEnd = false;

        //If user bought narrow loss time, stop checking
        if (userBoughtNarrowLossTime) {
            return shouldEnd;
        }

        numberOfstuckPlayers++;
        // Every report adds 1, so the game ends once the count equals the number of players. For
        // example, with 3 players the third report ends it.
        if (numberOfstuckPlayers == allPlayers.Count) {
            shouldEnd = true;   //Game Should end now, nobody can do nothing
        } else {                //Game can't stop now - what about the user? What if it's on the last place?
            if (user.isLocalPlayer && CheckLocalPlayerIsOnTheLastPlace()) {
                shouldEnd = true;
            }
        }
        return shouldEnd;
    }

    bool CheckLocalPlayerIsOnTheLastPlace() {
        if (!endGameWhenUserGetsStuckInLastPlace) {
            return false;
        }

        int userScore = GetLocalPlayer().gameData.GetPlayerScore();
        // The first non-local score only seeds the minimum. The user is last only when strictly
        // below every other player: 40 against 55 and 70 is last, 40 against 40 is not.
        int randomPlayerScore = GetRandomPlayerNonUser().gameData.GetPlayerScore();

        foreach (var player in allPlayers) {
            if (player.isLocalPlayer) {     //Don't count self
                continue;
            }
            randomPlayerScore = Mathf.Min(randomPlayerScore, player.gameData.GetPlayerScore());
        }
        //Calculate if is the minor of all
        return randomPlayerScore > userScore ? true : false;
    }

    /// <summary>
    /// Verifies if game is over and finds the winner
    /// It checks if the user got stuck or there is no more cards to move
    /// </summary>
    void CheckIfGameFinished() {
        if (gameFinished) {
            FindTheWinner();
        } else
            EventBus.Instance.Publish<GameChannel.ResumeGame>(new GameChannel.ResumeGame());
    }

    void FindTheWinner(bool fullTimeElapsed = false) {
        // This first result only goes with the PauseGame event; the final result is computed after
        // the wait.
        EndGameResult gameResult = new EndGameResult(allPlayers, fullTimeElapsed);
        //Pause the game again in case there are useless clicks
        EventBus.Instance.Publish<GameChannel.PauseGame>(new GameChannel.PauseGame(gameResult));
        // While a modal is open the end is deferred. Closing the modal runs CheckIfGameFinished,
        // which calls FindTheWinner again.
        if (modalIsOpened) {  //Don't beleive the nay! Modal is opened
            //Shop was opened - Where is the fucking slot? I want to finish this.. 
            //Send event to shopmodalmanager, it will be garbage collected and we use the modal end callback to set GameFinished and call CheckIfGameFinished again
            //This way we should have no nullreferences, as at the end of first check we will have a clean modal stack and 2 listeners will be gone, the other being gameFinished. 
            //I pause and that will help reset to Idle the AI. 
            gameFinished = true;
        } else {
            //------------
            IAPMHModule iapMHModule = MHObject.GetMHModule<IAPMHModule>();
            if (iapMHModule != null) {
                bool narrowLossShopNodeOpened = false;
                // The flag is read right after Publish, so the method stops here only if the
                // callback ran during Publish. The shop's finish handler then takes over.
                EventBus.Instance.Publish<Open>(new Open(new NarrowLossShopScreen(), null, delegate (bool result) {
                    narrowLossShopNodeOpened = result;
                }));
                if (narrowLossShopNodeOpened) {
                    return;   //Break game end
                }
            }

            //------------

            //after a second wait for any cards to reach their destination
            float waitTime = 1.5f;
            this.Log("BeforeStopGame HAULT- everything should stop say I - wait for more " + waitTime + "s");
            EventBus.Instance.Publish<GameChannel.BeforeStopGame>(new GameChannel.BeforeStopGame());
            DOTween.Sequence().AppendInterval(waitTime).AppendCallback(() => {
                //now find the real gameResult since there might have been new scores, 2 and 3 aces on the field
                gameResult = new EndGameResult(allPlayers, fullTimeElapsed);
                StopTheGame(gameResult);
            });
        }
    }

    protected void StopTheGame(EndGameResult gameResult) {
        // Clearing the flag keeps a later modal close from running FindTheWinner again.
        gameFinished = false;
        //Stop and tell the game
        EventBus.Instance.Publish<GameChannel.StopGame>(new GameChannel.StopGame());
        EventBus.Instance.Publish<GameChannel.TheGameHasFinished>(new GameChannel.TheGameHasFinished(gameResult));
    }

    void PrintUsers() {
        foreach (var player in allPlayers) {
            Logger.Info(" user --   " + player.ToString());
        }
    }
    #endregion

    private void OnUserGotStuck(BoardChannel.UserGotStuck e) {
        //If user bought narrow loss time, stop checking
        if (userBoughtNarrowLossTime) {
            return;
        }

        Log("OnUserGotStuck user " + e.user.ToString());
        PrintUsers();
        //CASE ONE - IF FIRST OR LAST USER GETS STUCK EXIT (such as they are down to 0)
        if (CheckIfTheGameShouldEndWhenUserGotStuck(e.user)) {
            FindTheWinner();
        }

        else if (!timerAlreadyStarted) {   //otherwise start a timer to check who's the last to get stuck
            timerAlreadyStarted = true;

            //CASE TWO: DON'T LET AI PLAYERS MAKE THE GAME TAKE TOO LONG
            //Start timer to finish game after time elapsed 
            GetLocalPlayer().gameData.board.myBus.Publish<BoardChannel.StartEndGameTimer>(new BoardChannel.StartEndGameTimer(e.user));

            //CASE THREE: IF NO AI PLAY ANYMORE and the user was down to last place when he got stuck
            if (e.user.isLocalPlayer) {
                //IF THE USER IS LOCAL each board sends event to me to verify if the board reach the destination card, in order to see if the player i down to last place
                //Only do this if my user got stuck, we only need to receive the event, if the userBoardManager is null but wasn't local
                bus.AddListener<BoardChannel.Elapsed20SecondsTimer>(this, On20SecondsFinished);
                foreach (var player in allPlayers) {
                    if (!player.isLocalPlayer) {
                        player.gameData.board.myBus.AddListener<BoardChannel.AfterCardsReachedDestination>(this, AtAfterCardsReachedDestination);
                    }
                }
            }
        }

    }

    private void AtAfterCardsReachedDestination(BoardChannel.AfterCardsReachedDestination e) {
        //If user bought narrow loss time, stop checking
        if (userBoughtNarrowLossTime) {
            return;
        }

        //If it's returning to a card, it's a games when user got stuck and just got his cards back - ignore the relocation!
        if (e.pileTo.pileType != CardPileType.Foundation) {
            return;
        }

        //If it's a bot moving a card and the player is now down to last place, finish
        if (CheckLocalPlayerIsOnTheLastPlace()) {
            // The board listeners are removed first, so later bot moves cannot call FindTheWinner
            // a second time.
            foreach (var player in allPlayers) {
                if (!player.isLocalPlayer) {
                    player.gameData.board.myBus.RemoveAllListeners(this);
                }
            }
            FindTheWinner();
        }
    }

    private void On20SecondsFinished(BoardChannel.Elapsed20SecondsTimer e) {
        //If user bought narrow loss time, stop checking
        if (userBoughtNarrowLossTime) {
            return;
        }

        Log("20 seconds timer finished");
        FindTheWinner();
    }

    private void OnEndGameTimerFinished(BoardChannel.ElapsedEndGameTimer e) {
        Log("End game timer finished");
        // Passing true marks the full time as elapsed. This path is not blocked after a
        // narrow-loss purchase.
        FindTheWinner(true);
    }

    private void OnFinishedGame(BoardChannel.UserFinishedGame e) {
        FindTheWinner();
    }

    /// <summary>
    /// Triggered by PauseGameModal
    /// </summary>
    public void UserForfeit() {
        // A forfeit skips the modal check and the narrow-loss shop. It uses the same 1.5 s delay
        // before stopping.
        EndGameResult gameResult = new EndGameResult(allPlayers, true);
        //Check score and set forfeited - set user has forfeited
        gameResult.SetResultForfeit();
        EventBus.Instance.Publish<GameChannel.BeforeStopGame>(new GameChannel.BeforeStopGame());
        DOTween.Sequence().AppendInterval(1.5f).AppendCallback(() => {
            StopTheGame(gameResult);
        }).Play();
    }

    private void OnApplicationPaused(ApplicationChannel.ApplicationPausedInGame e) {
        // While the end-game timer runs, pausing the app does not publish PauseGame.
        if (!timerAlreadyStarted)   //If null we are already withing the 20 seconds timer
            EventBus.Instance.Publish<GameChannel.PauseGame>(new GameChannel.PauseGame());//Bad luck for me, the user dont made the game last too long, and we now show him the pause modal
    }

    private void OnApplicationResumed(ApplicationChannel.ApplicationResumedInGame e) {
        // The game resumes when no modal is open, or when the timer is running even if a modal is
        // open.
        if (!modalIsOpened)
            EventBus.Instance.Publish<GameChannel.ResumeGame>(new GameChannel.ResumeGame());          //Don't show pause modal and resume the game when app is resumed
        else if (timerAlreadyStarted)
            EventBus.Instance.Publish<GameChannel.ResumeGame>(new GameChannel.ResumeGame());          //or if it is paused because 20 seconds expired
    }
}
}
