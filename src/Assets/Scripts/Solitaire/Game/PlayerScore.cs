using System;
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Events;

namespace AlraVex
{
	/// <summary>
	/// Tournament score of a player: a point for every card sent to a foundation (CardsSent), a point more when the player
	/// sent that card before any opponent (CardsSentFirst), and the four kings bonus once all 52 cards are home (KingsBonus).
	/// A card taken back from a foundation loses its points. Every change is told with BoardChannel.ScoreUpdateEvent,
	/// and all cards home with BoardChannel.PlayerSentAllCards.
	/// </summary>
	public class PlayerScore : PlayerScoreBase, IPlayerScore
	{
		public const int POINTS_CARD_SENT = 1;
		public const int POINTS_CARD_SENT_FIRST = 1;
		public const int POINTS_KINGS_BONUS = 50;

		protected BonusManager bonusManager;

		public PlayerScore(Player player, BonusManager bonusManager) : base(player)
		{
			this.bonusManager = bonusManager;
			AttachListeners();
		}

		protected virtual void AttachListeners()
		{
			if (board != null) {
				board.myBus.AddListener<BoardChannel.AfterCardsReachedDestination>(this, AtAfterCardsReachedDestination);
			}
			EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtStopGame);
		}

		protected virtual void AtAfterCardsReachedDestination(BoardChannel.AfterCardsReachedDestination e)
		{
			bool toFoundation;
			if (!CrossesFoundation(e, out toFoundation)) {
				return;
			}

			int oldScore = player.gameData.GetPlayerScore();
			if (toFoundation) {
				foreach (Card card in e.cards) {
					CardReachedFoundation(card);
				}
			} else {
				foreach (Card card in e.cards) {
					CardLeftFoundation(card);
				}
			}
			UpdateScore(oldScore, e.cards, false);

			if (toFoundation && player.gameData.CardsSent == board.deckModel.GetItemsCount() && player.gameData.KingsBonus == 0) {
				oldScore = player.gameData.GetPlayerScore();
				player.gameData.KingsBonus = POINTS_KINGS_BONUS;
				UpdateScore(oldScore, new List<Card>(e.cards), true);
				board.myBus.Publish(new BoardChannel.PlayerSentAllCards(player));
			}
		}

		protected virtual void CardReachedFoundation(Card card)
		{
			player.gameData.CardsSent++;
			if (bonusManager != null && bonusManager.ClaimSentFirst(player, card)) {
				player.gameData.CardsSentFirst++;
				board.myBus.Publish(new BoardChannel.AtCardSendFirst(card));
			}
		}

		protected virtual void CardLeftFoundation(Card card)
		{
			player.gameData.CardsSent--;
			if (bonusManager != null && bonusManager.ReleaseSentFirst(player, card)) {
				player.gameData.CardsSentFirst--;
			}
			if (player.gameData.KingsBonus != 0) {
				player.gameData.KingsBonus = 0;
			}
		}

		/// <summary>The score is always the sum of its parts.</summary>
		protected virtual int ComputeScore()
		{
			return player.gameData.CardsSent * POINTS_CARD_SENT
				+ player.gameData.CardsSentFirst * POINTS_CARD_SENT_FIRST
				+ player.gameData.KingsBonus;
		}

		protected void UpdateScore(int oldScore, List<Card> cards, bool isBonus)
		{
			int newScore = ComputeScore();
			if (newScore == oldScore) {
				return;
			}
			player.gameData.SetPlayerScore(newScore);
			if (board != null) {
				board.myBus.Publish(new BoardChannel.ScoreUpdateEvent(newScore, oldScore, player, cards, isBonus));
			}
		}

		public virtual void Reset()
		{
			int oldScore = player.gameData.GetPlayerScore();
			player.gameData.CardsSent = 0;
			player.gameData.CardsSentFirst = 0;
			player.gameData.KingsBonus = 0;
			UpdateScore(oldScore, new List<Card>(), false);
		}
	}
}
