/*
 * Drives an AI opponent's moves on its own solitaire board: a strategy object decides what to do
 * and calls back into this class, which turns each request into board events. The constructor
 * builds a PlayerAutoControllerHintStrategy from the player's AI helper settings and, unless told
 * otherwise, enables the controller so it listens for game start, pause, resume and stop on the
 * global event bus. Move requests set the public state field, reuse one MoveCardsFromPileToPile
 * event, publish it on the board's own bus and then run the caller's callback so a strategy
 * waiting on it can go on. A game stop disables the controller and stops the strategy.
 */
using System.Collections.Generic;
using Jalbelio.Events;
using UnityEngine;
using Jalbelio.Base;

namespace AlraVex
{
    public class PlayerAutoController : MHObject, IPlayerAutoController
    {
        public enum BoardOpponentState
        {
            MOVE_CARD_TO_PILE,
            MOVE_CARD_TO_FOUNDATION,
            MOVE_CARD_TO_DISCARD,
            TURN_DECK,
            USE_POWERUP,
            STUCK
        };

        protected Player player;
        protected SolitaireBoardModel board;
        /// <summary>
        /// Last kind of action handed to the board, written by MoveCards, SetStuck (only when
        /// stuck), ResetDeck and DrawCard; UseMagicAtChance leaves it as it was.
        /// </summary>
        public BoardOpponentState state;
        protected Dictionary<string, float> animationTimingsMoveCard;
        protected IPlayerAutoControllerStrategy controller;
        /// <summary>
        /// Counts MoveCards calls whose target is a foundation pile, once per call whatever the
        /// list length; SetStuck treats 52 as a finished board and the strategy logs the count.
        /// </summary>
        protected int cardsSentToFoundation;
        /// <summary>
        /// Set by the StartGame event and cleared on StopGame; pause and resume events are ignored
        /// while it is false.
        /// </summary>
        protected bool isGameStarted;

        /// <summary>
        /// Single reusable move event, created on first use by UpdateMoveEvent and overwritten
        /// before each publish.
        /// </summary>
        protected BoardChannel.MoveCardsFromPileToPile moveCardsFromPileToPile;

        protected PlayerAutoController()
        {

        }

        /// <summary>
        /// Passing false for isDefaultEnable leaves the listeners detached until Enable is called,
        /// so game events are not acted on and move requests only run their callbacks.
        /// </summary>
        public PlayerAutoController(Player player, bool isDefaultEnable = true)
        {
            cardsSentToFoundation = 0;

            this.player = player;

            // The board is captured once here; every later publish goes through this board's bus.
            board = player.gameData.board;

            // Timing, magic count and magic chance settings all come from the player's AI helper,
            // with the timings chosen for the level returned by GetLevel(true).
            controller = new PlayerAutoControllerHintStrategy(this,
                                                          player.aiHelper.GetMinMaxTimingsHintStrategy(player.GetLevel(true)),
                                                          player.managers.hintStrategy,
                                                          player.aiHelper.GetPlayerMagicCount(),
                                                          player.aiHelper.GetChancesForScoreDifferenceToUseMagic(),
                                                          player.aiHelper.GetOperationsCountToUseMagic());

            if (isDefaultEnable)
            {
                Enable();
            }
        }

        public bool isEnabled { get; protected set; }

        /// <summary>
        /// A second call does nothing, so the listeners are never added twice.
        /// </summary>
        public void Enable()
        {
            if (!isEnabled)
            {
                isEnabled = true;
                AttachListeners();
            }
        }

        public void Disable()
        {
            if (isEnabled)
            {
                isEnabled = false;
                DetachListeners();
            }
        }

        /// <summary>
        /// Starts the strategy directly, without a StartGame event, so isGameStarted stays false
        /// and pause and resume events are ignored until a StartGame arrives.
        /// </summary>
        public void Start()
        {
            controller.Start();
        }

        public void Stop()
        {
            controller.Stop();
        }

        private void AttachListeners()
        {
            EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
            EventBus.Instance.AddListener<GameChannel.PauseGame>(this, AtPauseGame);
            EventBus.Instance.AddListener<GameChannel.ResumeGame>(this, AtResumeGame);
            EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtStopGame);
        }

        private void DetachListeners()
        {
            // Removes every listener registered with this object as owner, which covers all four
            // added in AttachListeners.
            EventBus.Instance.RemoveAllListeners(this);
        }

        protected void AtStartGame(GameChannel.StartGame e)
        {
            isGameStarted = true;
            controller.Start();
        }

        protected void AtPauseGame(GameChannel.PauseGame e)
        {
            if (isGameStarted)
            {
                controller.Pause();
            }
        }

        protected void AtResumeGame(GameChannel.ResumeGame e)
        {
            if (isGameStarted)
            {
                controller.Resume();
            }
        }

        /// <summary>
        /// Disable comes first so no further game events or move requests are acted on while the
        /// strategy stops; an exception is logged rather than thrown, and if it comes before the
        /// last assignment isGameStarted keeps its old value.
        /// </summary>
        protected void AtStopGame(GameChannel.StopGame e)
        {
            try
            {
                Disable();
                controller.Stop();
                isGameStarted = false;
            }
            catch (System.Exception exc)
            {
                Debug.LogException(exc);
            }
        }

        #region interface (IPlayerAutoController)

        public Player GetPlayer()
        {
            return player;
        }

        public int GetCardsSentToFoundation()
        {
            return cardsSentToFoundation;
        }

        /// <summary>
        /// A disabled controller skips the move but still runs the callback, so a strategy waiting
        /// on it is released.
        /// </summary>
        public void MoveCards(List<Card> cards, CardPileModel fromPile, CardPileModel toPile, System.Action callback = null)
        {
            if (!isEnabled)
            {
                if (callback != null)
                {
                    callback();
                }
                return;
            }

            // Discard and draw targets both count as a discard move; any pile type other than
            // these and Foundation counts as a plain pile move.
            switch (toPile.pileType)
            {
                case CardPileType.Deck_Discard:
                case CardPileType.Deck_Draw:
                    state = BoardOpponentState.MOVE_CARD_TO_DISCARD;
                    break;
                case CardPileType.Foundation:
                    state = BoardOpponentState.MOVE_CARD_TO_FOUNDATION;
                    cardsSentToFoundation++;
                    break;
                default:
                    state = BoardOpponentState.MOVE_CARD_TO_PILE;
                    break;
            }

            // The move is marked as coming from the controller, with rollback, animation and short
            // swipe all false through the overload defaults.
            UpdateMoveEvent(cards, fromPile, toPile, BoardChannel.MoveCardSource.CONTROLLER);
            board.myBus.Publish(moveCardsFromPileToPile);

            if (callback != null)
            {
                callback();
            }
        }

        public void SetStuck(bool newStuckValue, System.Action callback = null)
        {
            if (!isEnabled)
            {
                if (callback != null)
                {
                    callback();
                }
                return;
            }

            if (newStuckValue)
            {
                state = BoardOpponentState.STUCK;
            }

            // Example: after 52 calls that sent a card to the foundation the board counts as won,
            // so a stuck report is not passed on to the game data; passing false never changes the
            // game data here.
            bool wasWin = (cardsSentToFoundation == 52);
            if (newStuckValue && !wasWin)
            {
                player.gameData.SetStuck(newStuckValue);
            }

            if (callback != null)
            {
                callback();
            }
        }

        public void ResetDeck(bool forceReset = false, System.Action callback = null)
        {
            state = BoardOpponentState.TURN_DECK;
            // forceReset travels on the DeckReset event, and the callback runs right after the
            // publish.
            board.myBus.Publish(new BoardChannel.DeckReset(BoardChannel.MoveCardSource.CONTROLLER, forceReset));
            if (callback != null) {
                callback();
            }
        }

        /// <summary>
        /// The callback is wrapped into the AtFinish handler carried by the MagicActionEvent, so it
        /// runs only when whoever handles that event invokes AtFinish; on success the chance is
        /// announced on the global bus as a MagicAtChanceActionEvent.
        /// </summary>
        public void UseMagicAtChance(int chance, System.Action callback = null)
        {
            var atFinish = new BoardChannel.AtFinish((bool wasSuccess) =>
            {
                if (wasSuccess)
                {
                    EventBus.Instance.Publish(new BoardChannel.MagicAtChanceActionEvent(chance));
                }
                else
                {
                    Logger.Info("Ai could not use magic - no cards to reveal?");
                }

                if (callback != null)
                {
                    callback();
                }
            });
            board.myBus.Publish(new BoardChannel.MagicActionEvent(atFinish));
        }

        public void DrawCard(System.Action callback = null)
        {
            state = BoardOpponentState.MOVE_CARD_TO_DISCARD;
            // With cards left, the last card of the draw pile is turned face up before the move
            // event is published; an empty draw pile triggers a non-forced deck reset instead,
            // which sets state to TURN_DECK.
            if (board.pileDraw.cards.Count > 0)
            {
                Card card = board.pileDraw.GetLastCard();
                card.TurnFaceUp();
                UpdateMoveEvent(card, board.pileDraw, board.pileDiscard, BoardChannel.MoveCardSource.CONTROLLER);
                board.myBus.Publish(moveCardsFromPileToPile);
            }
            else
            {
                ResetDeck();
            }

            if (callback != null)
            {
                callback();
            }
        }

        #endregion

        #region helper

        /// <summary>
        /// Built on the first call; afterwards every field is overwritten, so a flag not passed
        /// takes its default here rather than keeping the last value.
        /// </summary>
        protected void UpdateMoveEvent(List<Card> sentCards, CardPileModel fromPile, CardPileModel toPile, BoardChannel.MoveCardSource moveCardSource, bool isRollback = false, bool fromAnimation = false, bool isShortSwipe = false)
        {
            if (moveCardsFromPileToPile == null)
            {
                moveCardsFromPileToPile = new BoardChannel.MoveCardsFromPileToPile(sentCards, fromPile, toPile, moveCardSource, isRollback, fromAnimation, isShortSwipe);
            }
            else
            {
                moveCardsFromPileToPile.sentCards = sentCards;
                moveCardsFromPileToPile.fromPile = fromPile;
                moveCardsFromPileToPile.toPile = toPile;
                moveCardsFromPileToPile.moveCardSource = moveCardSource;
                moveCardsFromPileToPile.isRollback = isRollback;
                moveCardsFromPileToPile.fromAnimation = fromAnimation;
                moveCardsFromPileToPile.isShortSwipe = isShortSwipe;
            }
        }

        /// <summary>
        /// Wraps the single card in a new one-element list and forwards it.
        /// </summary>
        protected void UpdateMoveEvent(Card sentCard, CardPileModel fromPile, CardPileModel toPile, BoardChannel.MoveCardSource moveCardSource, bool isRollback = false, bool fromAnimation = false, bool isShortSwipe = false)
        {
            var sentCards = new List<Card>();
            sentCards.Add(sentCard);
            UpdateMoveEvent(sentCards, fromPile, toPile, moveCardSource, isRollback, fromAnimation, isShortSwipe);
        }

        #endregion
    }
}
