using System.Collections.Generic;
using AlraVex;

namespace Jalbelio.BoardMessages {
	/// <summary>
	/// Decides which encouragement message (if any) a board event deserves. Each check returns the message to show, or null.
	/// The first board given to Init is the local player's.
	/// </summary>
	public interface IBoardMessagesConditions {
		void Init(List<SolitaireBoardModel> boards);
		void Clear();
		BoardMessagesChannel.ShowMessage CheckCardsMovedFromPileToPile(BoardChannel.MoveCardsFromPileToPileWithAnimation e);
		BoardMessagesChannel.ShowMessage CheckCardsReachedDestination(BoardChannel.AfterCardsReachedDestination e);
		BoardMessagesChannel.ShowMessage CheckCardsReachedDestinationWithDelay(BoardChannel.AfterCardsReachedDestination e);
		BoardMessagesChannel.ShowMessage CheckScore();
	}
}
