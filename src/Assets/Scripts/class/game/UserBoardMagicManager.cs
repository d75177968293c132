using System.Collections;
using Jalbelio.Currencies;
using Jalbelio.Events;
using static Jalbelio.Currencies.CurrenciesChannel;

namespace AlraVex
{
	/// <summary>
	/// The local player's magic: a magic costs one Magic from the balance (with none left, the balance keeper opens the
	/// magic shop) and sends the lowest face down tableau card home. With animations the magic button flies a star to the
	/// card first and then asks for the move (BoardChannel.MoveCardWithMagic). After every move it tells whether magic can
	/// be used (BoardChannel.MagicStateEvent).
	/// </summary>
	public class UserBoardMagicManager : BoardMagicManager
	{
		public UserBoardMagicManager() : base()
		{
		}

		public override void AttachListeners()
		{
			base.AttachListeners();
			board.myBus.AddListener<BoardChannel.MoveCardWithMagic>(this, AtMoveCardWithMagic);
			board.myBus.AddListener<BoardChannel.AfterCardsReachedDestination>(this, AtAfterCardsReachedDestination);
			board.myBus.AddListener<BoardChannel.AfterCardTurnFace>(this, AtAfterCardTurnFace);
		}

		public override void AtMagicAction(BoardChannel.MagicActionEvent actionEv)
		{
			if (!CanUseMagic())
			{
				Finish(actionEv, false);
				return;
			}

			// Pay one Magic: the balance keeper answers (with none left it opens the magic shop).
			EventBus.Instance.Publish(new CheckAvailableCurrency<Currency.Magic>(hasMagic =>
			{
				if (hasMagic)
				{
					EventBus.Instance.Publish(new UpdateCurrencyQuantity<Currency.Magic>(-1, CurrencyUpdateSource.InGame));
					UseMagic();
				}
				Finish(actionEv, hasMagic);
			}));
		}

		protected void Finish(BoardChannel.MagicActionEvent actionEv, bool success)
		{
			if (actionEv.callback != null)
			{
				actionEv.callback(success);
			}
			if (success)
			{
				// the button takes itself out of play once it has sent its press: tell it the state after that
				mono.StartCoroutine(CheckMagicButtonStateNextFrame());
			}
		}

		private IEnumerator CheckMagicButtonStateNextFrame()
		{
			yield return null;
			CheckMagicButtonState();
		}

		/// <summary>The magic button's star reached the card: move it home (or to the discard pile when its foundation cannot take it yet).</summary>
		protected void AtMoveCardWithMagic(BoardChannel.MoveCardWithMagic e)
		{
			Card card = e.cardToMoveWithMagic;
			CardPileModel fromPile = board.GetPileForCard(card);
			if (fromPile == null)
			{
				fromPile = e.fromPile;
			}
			CardPileModel toPile = board.cardRules.CanAddCards(card, board.pileFoundations[e.cardsuit])
				? (CardPileModel)board.pileFoundations[e.cardsuit]
				: board.pileDiscard;

			BoardChannel.AtFinish callback = delegate (bool started)
			{
				card.ignoreArrangeCardForMagicCard = false;
				if (!started)
				{
					card.hasViewInTransit = false;
				}
				if (e.callback != null)
				{
					e.callback(started);
				}
				CheckMagicButtonState();
			};
			board.myBus.Publish(new BoardChannel.MoveCardsFromPileToPileWithAnimation(card, fromPile, toPile, BoardChannel.MoveCardSource.MAGIC, callback, false));
		}

		protected void AtAfterCardsReachedDestination(BoardChannel.AfterCardsReachedDestination e)
		{
			CheckMagicButtonState();
		}

		protected void AtAfterCardTurnFace(BoardChannel.AfterCardTurnFace e)
		{
			CheckMagicButtonState();
		}

		/// <summary>Tells the board whether magic can be used now.</summary>
		public void CheckMagicButtonState()
		{
			if (board == null)
			{
				return;
			}
			var state = CanUseMagic() ? MagicPowerUp.MagicState.Enabled : MagicPowerUp.MagicState.Disabled;
			board.myBus.Publish(new BoardChannel.MagicStateEvent(state));
		}
	}
}
