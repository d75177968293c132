/*
 * Keeps a list of which cards and piles on one board are highlighted, using the board bus's
 * after-change events. When cards finish moving or the deck is reset, it clears every recorded
 * highlight, but only after a start event from the normal or versus game channel has arrived on
 * the global bus. Each list is updated from the highlight state read when a change event arrives,
 * not from what the clear methods set.
 */
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Events;
using AlraVex;
using UnityEngine;

public class CardHighlightManager : MHObject
{
    private IEventBus solitaireBoardBus;
    private bool gameStarted;
    private List<Card> highlightedCards;
    private List<CardPileModel> highlightedPiles;

    /// <summary>
    /// Listeners are registered at once, with this object as owner, on both the given board bus and
    /// the global EventBus.
    /// </summary>
    public CardHighlightManager(IEventBus bus)
    {
        solitaireBoardBus = bus;
        Init();
    }

    private void Init()
    {
        highlightedCards = new List<Card>();
        highlightedPiles = new List<CardPileModel>();

        solitaireBoardBus.AddListener<BoardChannel.AfterCardHighlightChanged>(this, AtAfterCardHighlightChanged);
        solitaireBoardBus.AddListener<BoardChannel.AfterPileHighlightChanged>(this, AtAfterPileHighlightChanged);
        solitaireBoardBus.AddListener<BoardChannel.AfterCardsReachedDestination>(this, AtAfterCardsReachedDestination);
        solitaireBoardBus.AddListener<BoardChannel.DeckReset>(this, AtDeckReset);

        EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
		EventBus.Instance.AddListener<Jalbelio.VersusSolitaire.GameVersusChannel.StartGame>(this, AtStartGameVersus);
    }

    private void AtStartGame(GameChannel.StartGame e)
    {
        gameStarted = true;
    }

	private void AtStartGameVersus(Jalbelio.VersusSolitaire.GameVersusChannel.StartGame e)
	{
		gameStarted = true;
	}

    private void AtAfterCardHighlightChanged(BoardChannel.AfterCardHighlightChanged e)
    {
        if (highlightedCards == null)
            return;

        // The card's state is read after the change: if it is highlighted the card is added, and
        // anything else removes it. Remove does nothing for a card that was never recorded.
        if (e.card.IsHighlighted())
            highlightedCards.Add(e.card);
        else
            highlightedCards.Remove(e.card);
    }

    private void AtAfterPileHighlightChanged(BoardChannel.AfterPileHighlightChanged e)
    {
        if (highlightedPiles == null)
            return;

        if (e.pile.IsHighlighted())
            highlightedPiles.Add(e.pile);
        else
            highlightedPiles.Remove(e.pile);
    }

    private void AtAfterCardsReachedDestination(BoardChannel.AfterCardsReachedDestination e)
    {
        DehighlightCards();
        DehighlightPiles();
    }

    private void AtDeckReset(BoardChannel.DeckReset e)
    {
        DehighlightCards();
        DehighlightPiles();
    }

    private void DehighlightCards()
    {
        // Until a start event sets gameStarted, destination and reset events leave highlights
        // untouched.
        if (!gameStarted)
            return;

        if (highlightedCards == null)
            return;

        // The loop runs over a copy, so it stays valid if highlightedCards changes during it, for
        // example when AtAfterCardHighlightChanged removes a card.
        List<Card> current = new List<Card>(highlightedCards);
        foreach (Card c in current)
        {
            c.SetHighlight(CardHighlight.NOT_HIGHLIGHTED);
        }
    }

    private void DehighlightPiles()
    {
        if (!gameStarted)
            return;

        if (highlightedPiles == null)
            return;

        // A copy is iterated for the same reason as in DehighlightCards.
        List<CardPileModel> current = new List<CardPileModel>(highlightedPiles);
        foreach (CardPileModel p in current)
        {
            p.SetHighlight(PileHighlight.NOT_HIGHLIGHTED);
        }
    }
}
