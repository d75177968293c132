/*
 * Tower scoring, built from three parts. A module holds the tunable score properties and
 * multiplier formulas. A helper tracks which deck cards can still earn a foundation bonus. The
 * per-player score object ties these to board and game events. Storage and the tournament manager
 * arrive through sticky provider events. On board ready, the in-memory score is restored from the
 * cache. StartGame enables scoring with a fresh bonus tracker, each first-time foundation card
 * adds base score times multiplier, and StopGame copies memory back to the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Framework.Modules;
using Jalbelio.Tower;

using UnityEngine;
using Debug = UnityEngine.Debug;

using AlraVex;
using static AlraVex.GameBoardInsertable;


[Serializable ]
public class TowerScoreMHModule : MHModule
{
    //calculation for rounds
    public MHModuleProperty fundation_base_score = new MHModuleProperty("fundation_base_score", 10);
    public MHModuleProperty rounds_multiplier = new MHModuleProperty("rounds_multiplier", 1);

    //will apply if the start round is greater than 1
    public MHModuleProperty score_multiplier_start_divider = new MHModuleProperty("score_multiplier_start_divider", 1);

    public override void AtStartApp()
    {
    }

    public int GetMultiplier(int towerLevel, int scoreMultiplierAfterReset)
    {
        //one is as every 3 rounds the multiplier is added
        //one because we start with 1 and not 0
        return scoreMultiplierAfterReset + rounds_multiplier.AsInt * (1 + Mathf.FloorToInt(towerLevel / 3));
    }

    public int GetMultiplierAfterReset(int currentMultiplier)
    {

        // The current multiplier is divided by score_multiplier_start_divider and rounded up, then
        // one rounds_multiplier step is subtracted and the result is clamped at 0. With divider 2
        // and step 1, an input of 5 gives ceil(2.5)=3, minus 1 is 2, while an input of 1 gives 0.
        int nextMultiplier = Mathf.CeilToInt((float)currentMultiplier / (float)score_multiplier_start_divider.AsFloat) - rounds_multiplier.AsInt;
        return nextMultiplier > 0 ? nextMultiplier : 0;
    }
}

/// <summary>
/// The card score calculator will calculate the hidden cards reveled upon sending a card up to the foundation & score tales
/// </summary>
public class PlayerScoreBonusCards : MHObject
{
    /// <summary>
    /// Starts as every deck card not already in a foundation, and each entry can earn the bonus
    /// once.
    /// </summary>
    protected List<Card> cardsLeft;
    protected SolitaireBoardModel board;

    public PlayerScoreBonusCards(SolitaireBoardModel board)
    {
        this.board = board;
        CalculateMissingCards();
    }

    protected void CalculateMissingCards()
    {
        // The deck items are copied into a new list, so the removals below leave the deck model
        // untouched.
        cardsLeft = new List<Card>(board.deckModel.GetItems());

        foreach (FoundationPileModel foundation in board.pileFoundations.Values)
        {
            foreach (Card c in foundation.cards)
            {
                cardsLeft.Remove(c);
            }
        }
    }

    /// <summary>
    /// Returns true only the first time a card that was not in a foundation at construction is sent
    /// up. The card is then removed, so a card moved back out and up again earns nothing.
    /// </summary>
    public bool GetOneTimeBonusFor(Card cardSentToFoundation)
    {
        if (cardsLeft.Contains(cardSentToFoundation))
        {
            cardsLeft.Remove(cardSentToFoundation);
            return true;
        }

        return false;
    }

    public void Release()
    {
        // After Release the list is empty, so every later GetOneTimeBonusFor call returns false.
        cardsLeft.Clear();
        board = null;
    }
}

namespace Jalbelio.Tower
{

    /// <summary>
    /// Hold the current round
    /// Gets a single reference from the database and perform local calulation upon it.
    /// </summary>
    public class PlayerScoreTower : MHObject, IPlayerScore
    {
        protected Player player;
        protected TowerScoreMHModule module;
        protected TowerTournamentManager tourneyChief;
        protected PlayerStorageTowerBase storage;
        protected int sessionLastScore;
        protected PlayerScoreBonusCards bonusCards;
        /// <summary>
        /// False from board ready until StartGame and again after Reset, so foundation moves during
        /// those periods add no score.
        /// </summary>
        private bool scoreEnabled;

        public PlayerScoreTower(Player player)
        {
            this.player = player;
            module = GetMHModule<TowerScoreMHModule>();
            AttachListeners();
        }

        private void AttachListeners()
        {
            EventBus.Instance.AddListener<GameChannel.BoardReadyAfterInitPlayer>(this, AtBoardReady);
            EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
            EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtStopGame);

            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, e =>
            {
                // The provider instance is cast explicitly, so a manager of another type throws
                // InvalidCastException.
                tourneyChief = (TowerTournamentManager)e.instance;
            });

            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase>>(this, e =>
            {
                storage = e.instance;
                // The displayed score is seeded as soon as storage arrives. AtBoardReady, scoring
                // and AtStopGame all dereference storage, so it must have arrived first.
                player.gameData.SetPlayerScore(storage.ScoreCurrentMemory);
            });
        }

        private void AtBoardReady(GameChannel.BoardReadyAfterInitPlayer e)
        {
            //the player part of score is yet done when starting a new game.
            player.gameData.board.myBus.AddListener<BoardChannel.AfterCardsReachedDestination>(this, AtAfterCardReachedDestination);

            // Restores the session score from the cache, then resets the sent-card count and keeps
            // scoring off until StartGame.
            storage.ScoreCurrentMemory = storage.ScoreCurrentCache;
            player.gameData.SetPlayerScore(storage.ScoreCurrentMemory);
            player.gameData.CardsSent = 0;
            scoreEnabled = false;
        }

        private void AtStartGame(GameChannel.StartGame e)
        {
            scoreEnabled = true;
            // A new tracker is built on each start, taking a snapshot of the board's foundations
            // at that moment.
            bonusCards = new PlayerScoreBonusCards(player.gameData.board);
        }

        private void AtAfterCardReachedDestination(BoardChannel.AfterCardsReachedDestination e)
        {
            // CardsSent changes by one per move, not per card. A move out of a foundation
            // subtracts one and a move into one adds one, so a foundation-to-foundation move nets
            // zero. Only the first card of e.cards is scored.
            if (e.GetOriginalFrom().pileType == CardPileType.Foundation)
            {
                player.gameData.CardsSent--;
            }

            if (e.pileTo.pileType == CardPileType.Foundation)
            {
                player.gameData.CardsSent++;

                AfterMoveCardUpToFoundation(e.cards[0]);
            }

            // When the count equals the deck size, PlayerSentAllCards is published. With 52 deck
            // cards, this happens on the 52nd net arrival.
            if (player.gameData.CardsSent == player.gameData.board.deckModel.GetItemsCount())
            {
                this.Log("Score", "Sent all cards to foundation, trigger end game");
                player.gameData.board.myBus.Publish(new BoardChannel.PlayerSentAllCards(player));
            }
        }

        private void AfterMoveCardUpToFoundation(Card c)
        {
            if (!scoreEnabled)
            {
                return;
            }

            if (bonusCards.GetOneTimeBonusFor(c))
            {
                int oldScore = storage.ScoreCurrentMemory;
                // Adds fundation_base_score times GetMultiplier for the current round. For
                // example, base 10, round 4, reset 0 and step 1 give 10 * (0 + 1 * (1 + 1)) = 20.
                storage.ScoreCurrentMemory += module.fundation_base_score.AsInt * module.GetMultiplier(storage.RoundCurrent, storage.ScoreMultiplierAfterReset);

                AfterUpdatePlayerScore(oldScore, c);
            }
        }

        private void AfterUpdatePlayerScore(int oldScore, Card c)
        {
            // An unchanged score is neither shown nor published.
            if (storage.ScoreCurrentMemory == oldScore)
            {
                this.Log("Score", "Ignoring score - is the same" + storage.ScoreCurrentMemory);
                return;
            }

            player.gameData.SetPlayerScore(storage.ScoreCurrentMemory);
            if (player.gameData.board != null && player.gameData.board.myBus != null)
            {
                // When c is null, as it is when called from Reset, the card list holds a single
                // null entry.
                player.gameData.board.myBus.Publish(new BoardChannel.ScoreUpdateEvent(storage.ScoreCurrentMemory, oldScore, player, new List<Card>() { c }, false));
            }
            else
            {
                Logger.Warn("Player score updated but no board !?");
            }
        }

        private void AtStopGame(GameChannel.StopGame e)
        {
            // Exceptions are logged instead of propagating to the StopGame publisher. If the cache
            // copy throws, the board listener removal is skipped.
            try
            {
                storage.ScoreCurrentCache = storage.ScoreCurrentMemory;
                player.gameData.board.myBus.RemoveAllListeners(this);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// saving and reseting the session score upon starting a new game.
        /// </summary>
        public void Reset()
        {
            // Keeps the finished score in sessionLastScore and adds it to the lifetime sum. It
            // then zeroes both memory and cache before publishing, and publishing is skipped if
            // the score was already 0.
            sessionLastScore = storage.ScoreCurrentMemory;

            int oldScore = storage.ScoreCurrentMemory;

            storage.ScoreLifetimeSum += storage.ScoreCurrentMemory;
            storage.ScoreCurrentMemory = 0;
            storage.ScoreCurrentCache = 0;

            AfterUpdatePlayerScore(oldScore, null);
            scoreEnabled = false;
            if (bonusCards != null)
            {
                bonusCards.Release();
                bonusCards = null;
            }
        }

        public bool CurrentScoreIsAllTimeHighscore()
        {
            // True whenever the current score equals the stored all-time high, including when both
            // are 0.
            return storage.ScoreCurrentMemory == storage.ScoreAllTimeHigh;
        }

    }
}
