/*
 * Records moves for undo as a stack. Each UndoData keeps two piles, the moved cards and whether
 * the destination's last card must be turned face down again. UndoHistory stores these records in
 * order and returns the most recent one first. GetNextAvailableUndoMove pops a record and the
 * WithoutRemoving variant only peeks; both return null when the history is empty.
 */
using System.Collections.Generic;
using Jalbelio.Base;
using AlraVex;


namespace UndoPowerUp
{
	// this class stores information on a mouve for Undo purposes 
	public class UndoData : MHObject
	{
		public UndoData(BoardChannel.AfterCardsReachedDestination moveEvent)
		{
			originalDestination = moveEvent.pileTo;
			originalSource = moveEvent.GetOriginalFrom();
			movedCards = moveEvent.cards;
			shouldTurnLastCardDownOnDestination = moveEvent.movedCardWasFirstVisible;
		}

        public UndoData(CardPileModel fromPile, CardPileModel toPile, List<Card> cards)
        {
            // The piles are stored crosswise: fromPile becomes originalDestination and toPile
            // becomes originalSource.
            originalDestination = fromPile;
            originalSource = toPile;
            movedCards = cards;

            Card lastCardOnToPile = toPile.GetLastCard();
            if(lastCardOnToPile != null && lastCardOnToPile.IsFaceDown())
            {
                shouldTurnLastCardDownOnDestination = true;
            }
        }

		public CardPileModel originalSource    { get; private set; }
		public CardPileModel originalDestination { get; private set; }
		public List<Card> movedCards         { get; private set; }
		public bool shouldTurnLastCardDownOnDestination         { get; private set; }

		public override string ToString()
		{
			// Prints in the undo direction, from the original destination back to the original
			// source.
			return "Undo : from pile " + originalDestination + "\n to pile " + originalSource + 
				"\n shouldTurnLastCardDownOnDestination " + shouldTurnLastCardDownOnDestination;
		}
	}

	// this class stores the needed history in order to be able to undo mouves
	public class UndoHistory : MHObject
	{
		List<UndoData> history = new List<UndoData>();
		
		public UndoHistory() 
		{ }

		public void AddMoveToUndoHistory(UndoData data)
		{
			history.Add(data);
		}

		public UndoData GetNextAvailableUndoMove()
		{
			if(history.Count > 0)
			{
				UndoData data = history[history.Count - 1];
				// Pops the last-added move, so undo runs newest first: moves A, B, C come back as
				// C, B, A.
				history.Remove(data);
				return data;
			}
			return null;
		}

		public UndoData GetNextAvailableUndoMoveWithoutRemoving()
		{
			if (history.Count > 0)
			{
				UndoData data = history[history.Count - 1];
				return data;
			}
			return null;
		}

		public void ResetUndoHistory()
		{
			// Replaces the list rather than clearing it, so UndoData records already handed out
			// are unaffected.
			history = new List<UndoData>();
		}

		public bool HasAvailableMoves()
		{
			return history.Count > 0;
		}

		public int GetAvailableMovesCount()
		{
			return history.Count;
		}
	}
}
