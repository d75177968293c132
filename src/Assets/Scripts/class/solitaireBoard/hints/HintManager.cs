/*
 * Keeps the board's hint state current. Once a game starts, card moves, face turns and deck resets
 * each ask the strategy for a hint and publish a HintStateEvent on the board bus. During a
 * send-to-foundation animation it publishes Off and suppresses checks until the animation
 * finishes. A HintActionEvent asks the strategy again and publishes an animation request for that
 * hint. BeforeStopGame removes all listeners and drops the bus reference, so an instance serves
 * one game.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using AlraVex;
using UnityEngine;

namespace HintPowerUp
{
	public class HintManager : MHObject
	{
		private IEventBus solitaireBoardBus;
		private HintStrategy hintStrategy;
		private bool gameStarted;
		private bool shouldIgnoreHintState;

		/// <summary>
		/// Listeners are registered at once, but gameStarted stays false until StartGame arrives.
		/// </summary>
		public HintManager (IEventBus bus, HintStrategy requestedStrategy)
		{
			this.solitaireBoardBus = bus;
			this.hintStrategy = requestedStrategy;
			Init ();
		}

		public void Init ()
		{
			solitaireBoardBus.AddListener<BoardChannel.HintActionEvent>(this, AtHintAction);
			solitaireBoardBus.AddListener<BoardChannel.AfterCardsReachedDestination>(this, AtAfterCardsReachedDestination);
			solitaireBoardBus.AddListener<BoardChannel.AfterCardTurnFace>(this, AtAfterCardTurnFace);
			solitaireBoardBus.AddListener<BoardChannel.DeckReset>(this, AtDeckReset);
			solitaireBoardBus.AddListener<BoardChannel.UndoDeckReset>(this, AtUndoDeckReset);
			solitaireBoardBus.AddListener<BoardChannel.SendToFoundationAnimationStarted>(this, AtSendToFoundationAnimationStarted);
			solitaireBoardBus.AddListener<BoardChannel.SendToFoundationAnimationFinished>(this, AtSendToFoundationAnimationFinished);
			solitaireBoardBus.AddListener<BoardChannel.AutoWin>(this, AtAutoWin);

			EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
			EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtEndGame);
		}

		public void AtStartGame (GameChannel.StartGame e)
		{
			gameStarted = true;
			CheckHintState();
		}

		private void AtEndGame (GameChannel.BeforeStopGame e)
		{
			gameStarted = false;
			
			solitaireBoardBus.RemoveAllListeners((object)this);
			// With the reference dropped, this instance cannot be reused after the game ends.
			solitaireBoardBus = null;
			EventBus.Instance.RemoveAllListeners((object)this);
		}

		/// <summary>
		/// After auto-win, board events no longer trigger checks until another StartGame sets the
		/// flag.
		/// </summary>
		public void AtAutoWin (BoardChannel.AutoWin e)
		{
			gameStarted = false;
		}

		public void AtDeckReset (BoardChannel.DeckReset e)
		{
			if (!gameStarted)
				return;
			CheckHintState();
		}

		public void AtUndoDeckReset (BoardChannel.UndoDeckReset e)
		{
			if (!gameStarted)
				return;			
			CheckHintState();
		}

		public void AtAfterCardsReachedDestination (BoardChannel.AfterCardsReachedDestination e)
		{
			if (!gameStarted)
				return;			
			CheckHintState();
		}

		public void AtAfterCardTurnFace (BoardChannel.AfterCardTurnFace e)
		{
			if (!gameStarted)
				return;			
			CheckHintState();
		}
		
		public void AtSendToFoundationAnimationStarted (BoardChannel.SendToFoundationAnimationStarted e)
		{
			if (!gameStarted)
				return;			
			// Blocks every CheckHintState call, including the one from AtStartGame, until the
			// matching finished event arrives.
			this.shouldIgnoreHintState = true;
			solitaireBoardBus.Publish(new BoardChannel.HintStateEvent(HintState.Off));
		}

		public void AtSendToFoundationAnimationFinished (BoardChannel.SendToFoundationAnimationFinished e)
		{
			if (!gameStarted)
				return;			
			this.shouldIgnoreHintState = false;
			this.CheckHintState();
		}

		/// <summary>
		/// A null hint gives Disabled, a DrawCard or ResetDeck hint gives WillSurprise, and any
		/// other type gives Available; for example, a foundation-move hint yields Available.
		/// </summary>
		public void CheckHintState ()
		{
			if (shouldIgnoreHintState)
				return;

			Hint currentHint = hintStrategy.getAvailableHint();

			bool hintIsAvailable = ((currentHint == null)
			                        || (currentHint.GetHintType() == HintType.DrawCard)
			                        || (currentHint.GetHintType() == HintType.ResetDeck));

			HintState newHintState = hintIsAvailable ? HintState.WillSurprise : HintState.Available;
			if (currentHint == null)
				newHintState = HintState.Disabled;

			this.solitaireBoardBus.Publish(new BoardChannel.HintStateEvent(newHintState));
		}

		/// <summary>
		/// Not gated on gameStarted or shouldIgnoreHintState; it queries the strategy on every
		/// request.
		/// </summary>
		public void AtHintAction(BoardChannel.HintActionEvent actionEvent)
		{
			Hint hintToShow = this.hintStrategy.getAvailableHint();
			
			if (hintToShow == null)
			{
				Log("AtHintAction No hint available");
				return;
			}

			Log("AtHintAction Request hint animation of type " + hintToShow.GetHintType());
			solitaireBoardBus.Publish(new BoardChannel.HintAnimationRequestEvent(hintToShow));

		}
	}
}
