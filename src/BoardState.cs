/*
 * Counts deck resets since a card last landed on a foundation pile, driven by events on the bus
 * passed in.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Currencies;

public class BoardState : MHObject
{
	public int numFlipsSinceLastFoundationMove;

    private IEventBus eventBus;

    /// <summary>
    /// SetBus must come before the AddListener calls, which use eventBus.
    /// </summary>
    public BoardState(IEventBus bus)
	{
        SetBus(bus);

        eventBus.AddListener< BoardChannel.AfterCardsReachedDestination > (this, AtAfterCardsReachedDestination);
        eventBus.AddListener< BoardChannel.DeckReset > (this, AtDeckReset);
        eventBus.AddListener< BoardChannel.UndoDeckReset > (this, AtUndoDeckReset);
	}

    public void SetBus(IEventBus bus){
        eventBus = bus;
    }

    public void AtDeckReset(BoardChannel.DeckReset resetEvent)
    {
        numFlipsSinceLastFoundationMove++;
    }
    public void AtUndoDeckReset(BoardChannel.UndoDeckReset resetEvent)
    {
        numFlipsSinceLastFoundationMove--;
    }

	/// <summary>
	/// Any arrival on a foundation pile resets the count; for example, three resets followed by a
	/// foundation move leave it at 0.
	/// </summary>
	public void AtAfterCardsReachedDestination(BoardChannel.AfterCardsReachedDestination reachedEvent)
	{
		AlraVex.CardPileModel destPile = reachedEvent.pileTo;
		AlraVex.CardPileType cardType = destPile.pileType;
		if ( cardType == AlraVex.CardPileType.Foundation )
		{
			numFlipsSinceLastFoundationMove = 0;
		}
	}
}
