/*
 * Shows pooled hint views on board piles, for players who have played only a few games. On Start
 * it asks for the stats provider and subscribes to game start and stop only when the played count
 * is within the limit. At game start it listens on the board bus: explicit add and remove
 * requests, failed moves, failed touches and discarded touches can add hints, while moves,
 * successful touches and arrivals remove them. activeHints holds at most one view per pile, and
 * cardQueue keeps piles in the order their hints appeared so the oldest can be dropped.
 * AttachBoardModel must run before hints arrive, because the gating module and the board model
 * come from it.
 */
using System.Collections.Generic;
using UnityEngine;
using AlraVex;
using Jalbelio.Events;
using Jalbelio.Base;
using Jalbelio.ResourceLoading;
using StickyChannel = Jalbelio.Events.StickyChannel;

public class SolitaireBoardCardHint : MHMonoBehaviour
{
    private const string TAG = "SolitaireBoardHint";
    #region PUBLIC_PARAMS

    /// <summary>
    /// Checked with &lt;=, so a value of 3 enables hints for played counts 0 through 3.
    /// </summary>
    public int numberOfGamesCardHintActive = 3;
    public int maxNumberOfCardHintsOnBoard = 2;
    public float timeForCardHintToBeRemoved = 2f;
    /// <summary>
    /// The prefab is loaded through ResourceLoader on every access.
    /// </summary>
    protected GameObject hintPrefab {
        get { 
            return ResourceLoader.LoadPrefab ("Card", "CardHint");
        }
    }

    #endregion
    #region PROTECTED_PARAMS

    protected SolitaireBoardKlondikeVM boardViewModel;
    protected Dictionary<CardPileModel, CardHintViewModel> activeHints = new Dictionary<CardPileModel, CardHintViewModel> ();
    protected LinkedQueue<CardPileModel> cardQueue = new LinkedQueue<CardPileModel> ();
    protected IEventBus userBoardBus;
    /// <summary>
    /// Static, so the pool is warmed only once across all instances.
    /// </summary>
    static bool hasPool = false;
    private StatsManager statsManager;
    private CardHintMHModule module;

    #endregion

    #region BOARD

    public void AttachBoardModel (SolitaireBoardKlondikeVM boardViewModel)
    {
        this.boardViewModel = boardViewModel;
        module = GetMHModule<CardHintMHModule> ();
    }

    #endregion
    #region LIFECYCLE

    void Start ()
    {
        base.Start ();
        AddListeners ();
        InitPool ();
    }

    void InitPool ()
    {
        if (hasPool)
            return;
        
        PoolManager.WarmPool (hintPrefab, 10);

        hasPool = true;
    }

    void OnDestroy ()
    {
        Finish ();
    }

    #endregion
    #region LISTENERS

    void AddListeners ()
    {
        eventBus.AddListener<StickyChannel.ProviderRequestAsync<StatsManager>> (this, delegate(StickyChannel.ProviderRequestAsync<StatsManager> e) {
            statsManager = e.instance;
        });
        
        // statsManager is non-null here only if the bus ran the handler during AddListener.
        // Otherwise this instance never subscribes and shows no hints.
        if (statsManager != null && statsManager.GetNumPlayedGames () <= numberOfGamesCardHintActive) {
            eventBus.AddListener<GameChannel.StartGame> (this, AtGameStart);
            eventBus.AddListener<GameChannel.BeforeStopGame> (this, Finish);
        }
    }
    #endregion
    #region EVENT_HANDLERS

    void AtGameStart (GameChannel.StartGame e)
    {
        userBoardBus = e.boardBus;
        userBoardBus.AddListener<SolitaireBoardCardHintChannel.AddCardHint> (this, AtAddHint);    
        userBoardBus.AddListener<SolitaireBoardCardHintChannel.RemoveCardHint> (this, AtRemoveHint);
        userBoardBus.AddListener<BoardChannel.MoveCardsFromPileToPile> (this, AtMoveCardsFromPileToPile);
        userBoardBus.AddListener<BoardChannel.MoveCardsFromPileToPileWithAnimation> (this, AtMoveCardsFromPileToPileWithAnimation);
        userBoardBus.AddListener<BoardChannel.MoveCardFromPileToPileFailed> (this, AtMovedCardFromPileToPileFailed);
        userBoardBus.AddListener<BoardChannel.TouchCardFailed> (this, AtTouchCardFailed);
        userBoardBus.AddListener<BoardChannel.TouchCardSucceded> (this, AtTouchCardSucceded);
        userBoardBus.AddListener<BoardChannel.TouchCardDiscarded> (this, AtTouchCardDiscarded);
        userBoardBus.AddListener<BoardChannel.AfterCardsReachedDestination> (this, AfterCardsReachedDestination);
    }

    /// <summary>
    /// A pile without a hint gets a new pooled view. A second request for a pile whose hint has
    /// been visible longer than timeForCardHintToBeRemoved removes that hint instead of refreshing
    /// it.
    /// </summary>
    void AddHintObject (CardPileModel pile, CardHint card, Transform target)
    {
        if (!CardHintActiveInModule(card))
            return;
        
        if (!DoesPileHaveHintCards (pile)) {
            GameObject hint = PoolManager.SpawnObject (hintPrefab);

            if (hint == null) {
                Log (TAG, "Could not create card hint!");
                return;
            }

            hint.SetActive (true);
            hint.transform.SetParent (transform);
            GameObjectHelper.ResetLocalPositionScaleRotation (hint);
            CardHintViewModel cardHintView = hint.GetComponent<CardHintViewModel> ();
            cardHintView.SetCardHint (card);
            // The pile is registered before Show, so DoesPileHaveHintCards already sees it.
            activeHints.Add (pile, cardHintView);
            cardHintView.Show (pile, card, target, this);

            cardQueue.Enqueue (pile);
            // For example, with a limit of 2 and hints on piles A and B, adding C makes the count
            // 3, so A is dequeued and its hint removed.
            if (cardQueue.Count > maxNumberOfCardHintsOnBoard) {
                CardPileModel p = cardQueue.Dequeue ();
                RemoveCardHintFromPile (p);
            }
        } else {
            CardHintViewModel hintViewModel = activeHints [pile];
            if (hintViewModel.GetViewTimeElapsed () > timeForCardHintToBeRemoved) {
                RemoveCardHintFromPile (pile);
            }
        }
    }

    /// <summary>
    /// Picks the module flag that gates the hint. Kings use empty_plie_hint_active, hints with
    /// fromFoundation false use foundation_hint_active, and the rest use regular_card_hint_active.
    /// </summary>
    bool CardHintActiveInModule(CardHint hint)
    {
        if (hint.Value == CardValue.KING) {
            return module.empty_plie_hint_active.AsBool;
        } else if (!hint.fromFoundation) {
            return module.foundation_hint_active.AsBool;
        } else {
            return module.regular_card_hint_active.AsBool;
        }
    }

    /// <summary>
    /// Does nothing for null piles or piles without a hint. It removes the pile from both
    /// activeHints and cardQueue, so the two stay in step.
    /// </summary>
    public void RemoveCardHintFromPile (CardPileModel pile, bool removedFromExpiredTime = false)
    {
        if (!DoesPileHaveHintCards (pile))
            return;
        
        activeHints [pile].Hide (removedFromExpiredTime);
        activeHints.Remove (pile);
        cardQueue.Remove (pile);
    }

    bool DoesPileHaveHintCards (CardPileModel pile)
    {
        if (pile != null && activeHints.ContainsKey (pile)) {
            return true;
        } else {
            return false;
        }
    }

    void AtRemoveHint (SolitaireBoardCardHintChannel.RemoveCardHint e)
    {
        RemoveCardHintFromPile (e.pile);
    }

    void AtAddHint (SolitaireBoardCardHintChannel.AddCardHint e)
    {
        AddHintObject (e.pile, e.cardHint, e.target);
    }

    void AtMoveCardsFromPileToPile (BoardChannel.MoveCardsFromPileToPile e)
    {
        RemoveCardHintFromPile (e.fromPile);
        RemoveCardHintFromPile (e.toPile);
    }

    void AtMoveCardsFromPileToPileWithAnimation (BoardChannel.MoveCardsFromPileToPileWithAnimation e)
    {
        RemoveCardHintFromPile (e.fromPile);
        RemoveCardHintFromPile (e.toPile);
    }

    void AtMovedCardFromPileToPileFailed (BoardChannel.MoveCardFromPileToPileFailed e)
    {
        if (boardViewModel == null) {
            return;
        }

        CardPileModel fromPile = e.fromPile;
        CardPileModel toPile = e.toPile;

        if (toPile != null) {
            // controleaza daca trebuie afisat un alt hint
            if (toPile.cards.Count > 0) {
                // The hint is based on the destination pile's top card; a hint value of NONE means
                // no hint applies.
                Card card = toPile.cards [toPile.cards.Count - 1];
                CardHint hint = boardViewModel.getModel ().cardRules.GetCardHintForCard (card, toPile);

                if (hint.Value != CardValue.NONE) {
                    AddHintObject (toPile, hint, boardViewModel.cardModelToViewModel [card].transform);
                }

            }
        }
    }

    void AtTouchCardFailed (BoardChannel.TouchCardFailed e)
    {
        if (boardViewModel == null) {
            return;
        }

        Card card = e.cardViewModel.GetCard ();
        CardPileModel pile = boardViewModel.getModel ().GetTableauPileForCard (card);

        // Only a failed touch on the top card of its tableau pile produces a hint.
        if (pile != null && pile.GetLastCard () != null && pile.GetLastCard () == card) {
            CardHint hint = boardViewModel.getModel ().cardRules.GetCardHintForCard (card, pile);
            if (hint.Value != CardValue.NONE) {
                AddHintObject (pile, hint, boardViewModel.cardModelToViewModel [card].transform);
            }
        }

    }

    void AtTouchCardSucceded (BoardChannel.TouchCardSucceded e)
    {
        if (boardViewModel == null) {
            return;
        }

        Card card = e.cardViewModel.GetCard ();
        CardPileModel pile = boardViewModel.getModel ().GetTableauPileForCard (card);

        // Any successful touch on a tableau card clears that pile's hint.
        if (pile != null) {
            RemoveCardHintFromPile (pile);
        }
    }

    void AtTouchCardDiscarded (BoardChannel.TouchCardDiscarded e)
    {
        if (boardViewModel == null) {
            return;
        }

        Card card = e.touchedCard.GetCard ();
        CardPileModel pile = boardViewModel.getModel ().GetPileForCard (card);

        // Only cards lying on a foundation pile get a hint from a discarded touch.
        if (pile != null && pile.pileType == CardPileType.Foundation) {
            CardHint hint = boardViewModel.getModel ().cardRules.GetCardHintForCard (card, pile);
            AddHintObject (pile, hint, boardViewModel.cardModelToViewModel [card].transform);
        }
    }

    void AfterCardsReachedDestination (BoardChannel.AfterCardsReachedDestination e)
    {
        RemoveCardHintFromPile (e.pileTo);
    }

    void Finish (GameChannel.BeforeStopGame e)
    {
        Finish ();
    }

    /// <summary>
    /// Runs on BeforeStopGame and on OnDestroy. It unsubscribes from both buses and releases every
    /// view directly rather than through Hide.
    /// </summary>
    void Finish ()
    {
        eventBus.RemoveAllListeners (this);
        cardQueue.Clear ();
        if (userBoardBus != null)
            userBoardBus.RemoveAllListeners (this);

        foreach (KeyValuePair<CardPileModel, CardHintViewModel> pair in activeHints) {
            pair.Value.ReleaseObject ();
        }
        activeHints.Clear ();
    }

    #endregion
}
