/*
 * Decides when to publish board messages for the local player's board. It feeds board events to a
 * conditions object taken from the module and throttles whatever that object returns. The
 * constructor gives up and leaves isValid false when the module is missing, disabled or has no
 * conditions; otherwise it subscribes to game lifecycle events and to the local board's bus.
 * Boards announced later are tracked as well, but every message is published on the local board's
 * bus. Game start enables sending and hands all tracked boards to the conditions, pause and resume
 * toggle sending, and game end unsubscribes everything.
 */
using System;
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;
using System.Collections.Generic;
using AlraVex;

namespace Jalbelio.BoardMessages {

	public class BoardMessagesManager : MHObject {

		#region MEMBERS
		private SolitaireBoardModel myBoard;
		private IBoardMessagesConditions conditions;
		private List<SolitaireBoardModel> allBoards;
		private BoardMessagesMHModule module;
		private bool enabled;
		private int timeBetweenMessages;
		/// <summary>
		/// Time.time of the last published message; zero means none has been sent yet.
		/// </summary>
		private float lastMessageTimestamp;
		#endregion MEMBERS

		#region CONSTRUCTOR
		public BoardMessagesManager(SolitaireBoardModel board) {
			module = GetMHModule<BoardMessagesMHModule>();

			if(module == null || ! module.enabled.AsBool) {
                isValid = false;
				Log("Moudule is null or disabled. Shutting down!");
				return;
			}

			myBoard = board;

			conditions = module.GetConditions();
			timeBetweenMessages = module.time_between_messages.AsInt;

			if(conditions == null) {
                isValid = false;
				Logger.Warn("BoardMessagesManager created with no conditions. Shutting down!");
				return;
			}

			AddListeners();
			AddLocalPlayerBoardListeners();

			isValid = true;

			// The local board is listed from the start, so AtBoardReadyAfterInitPlayer adds no
			// listeners for it, and the local board's score updates are not subscribed.
			allBoards = new List<SolitaireBoardModel>();
			allBoards.Add(board);
        }

        #endregion CONSTRUCTOR

        #region INITALIZATION
        public bool isValid { get; private set; }

		private void AddListeners() {
			// Offers this manager on the sticky provider channel.
			EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<BoardMessagesManager>(this));
            EventBus.Instance.AddListener<GameChannel.BoardReadyAfterInitPlayer>(this, AtBoardReadyAfterInitPlayer);
			EventBus.Instance.AddListener<GameChannel.StartGame>(this, (GameChannel.StartGame e) => {
				enabled = true;
				conditions.Init(allBoards);
			});
			EventBus.Instance.AddListener<GameChannel.PauseGame>(this, (GameChannel.PauseGame e) => {
				enabled = false;
			});
			EventBus.Instance.AddListener<GameChannel.ResumeGame>(this, (GameChannel.ResumeGame e) => {
				enabled = true;
			});
			EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, (GameChannel.TheGameHasFinished e) => {
				enabled = false;

				RemoveBoardListeners();
				conditions.Clear();
				// Removes every global subscription of this manager, including this handler
				// itself.
				EventBus.Instance.RemoveAllListeners(this);
			});
		}

        private void AtBoardReadyAfterInitPlayer(GameChannel.BoardReadyAfterInitPlayer e) {
            if(!allBoards.Contains(e.board)) {
                allBoards.Add(e.board);

                e.board.myBus.AddListener<BoardChannel.ScoreUpdateEvent>(this, ScoreUpdated);
                e.board.myBus.AddListener<BoardChannel.AfterCardsReachedDestination>(this, AfterCardsReachDestination);
            }
        }

		private void AddLocalPlayerBoardListeners() {
			myBoard.myBus.AddListener<BoardChannel.MoveCardsFromPileToPileWithAnimation>(this, AtMoveCards);
			myBoard.myBus.AddListener<BoardChannel.AfterCardsReachedDestination>(this, AfterCardsReachDestination);
		}

		private void RemoveBoardListeners() {
            if(myBoard != null && myBoard.myBus != null) {
                myBoard.myBus.RemoveAllListeners(this);
            }

            foreach(SolitaireBoardModel board in allBoards) {
                if(board != null && board.myBus != null) {
                    board.myBus.RemoveAllListeners(this);
                }
            }
            
			allBoards.Clear();
			// The board-ready listener is removed right after this call by the game-end handler,
			// so nothing adds to the list again.
			allBoards = null;
		}
		#endregion INITALIZATION

		
		#region EVENT_LISTENERS
		private void AtMoveCards(BoardChannel.MoveCardsFromPileToPileWithAnimation e) {
			SendMessage(conditions.CheckCardsMovedFromPileToPile(e));
		}

		private void AfterCardsReachDestination(BoardChannel.AfterCardsReachedDestination e) {
			SendMessage(conditions.CheckCardsReachedDestination(e));
			// A second check runs half a second later. Both results pass through the same
			// throttle, so when the gap is above 0.5 s the delayed message is dropped if the
			// immediate one was sent.
			mono.StartCoroutine(AfterCardsReachDestinationWithDelay(e, 0.5f));
		}

		private System.Collections.IEnumerator AfterCardsReachDestinationWithDelay(BoardChannel.AfterCardsReachedDestination e, float delay = 0.5f) {
			yield return new WaitForSeconds(delay);
			SendMessage(conditions.CheckCardsReachedDestinationWithDelay(e));
		}

		private void ScoreUpdated(BoardChannel.ScoreUpdateEvent e) {
			SendMessage(conditions.CheckScore());
		}
		#endregion EVENT_LISTENERS

		#region HELPER
		/// <summary>
		/// The first message needs only enabled; later ones also need more than timeBetweenMessages
		/// seconds since the last. Example: with a gap of 5 and the last message at 10.0 s, the
		/// check is false at 14.9 s and returns enabled at 15.1 s.
		/// </summary>
		private bool canSendMessage {
			get {
				if(lastMessageTimestamp == 0f) {
					return enabled;
				}
				else if(Time.time - lastMessageTimestamp > timeBetweenMessages) {
					return enabled;
				}

				return false;
			}
		}

		/// <summary>
		/// A null message means no condition matched. The timestamp advances only when something is
		/// published, so suppressed messages do not restart the gap.
		/// </summary>
		private void SendMessage(BoardMessagesChannel.ShowMessage message) {
			if(canSendMessage && message != null) {
				myBoard.myBus.Publish(message);
				lastMessageTimestamp = Time.time;
				Log("Showing message " + message.messageId);
			}
		}
		#endregion HELPER
	}
}
