/*
 * Test driver that waits for the board-ready event and then runs a scripted coroutine on that
 * board: after pauses, it moves the last card of tableau pile 1 toward the spade foundation and
 * then steps through the draw pile three times.
 */
using AlraVex;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TestSolitaireBoardPlayModel : Jalbelio.Base.MHMonoBehaviour
{
    SolitaireBoardModel board;

    private void Start()
    {
        base.Start();
        // The board reference arrives only through this event, and MyStart reads it, so nothing
        // runs before the event fires.
        eventBus.AddListener<GameChannel.BoardReadyTest>(this, AtBoardReady);
    }

    public void AtBoardReady(GameChannel.BoardReadyTest e)
    {
        board = e.board;
        StartCoroutine(MyStart());
    }

    IEnumerator MyStart()
    {
        List<Card> aceSpade = new List<Card>();
        //Grab one card
        aceSpade.Add(board.pilesTableau[1].GetLastCard());
        yield return StartCoroutine(Delay(4));
        this.Log("AUTO PLAY", "Moving " + aceSpade[0] + " to foundation");
        yield return StartCoroutine(MoveCardTroughMovingPile(aceSpade, board.pilesTableau[1], board.pileFoundations[CardSuit.SPADE]));
        yield return StartCoroutine(Delay(2));
        this.Log("AUTO PLAY", "Deck");
        yield return StartCoroutine(GoTroughDeck());
        yield return StartCoroutine(Delay(2));
        this.Log("AUTO PLAY", "Deck");
        yield return StartCoroutine(GoTroughDeck());
        yield return StartCoroutine(Delay(2));
        this.Log("AUTO PLAY", "Deck");
        yield return StartCoroutine(GoTroughDeck());
    }

    IEnumerator MoveCardTroughMovingPile(List<Card> cards, CardPileModel fromPile, CardPileModel toPile)
    {

        yield break;
    }

    IEnumerator GoTroughDeck()
    {
        Card card = board.pileDraw.GetLastCard();

        // An empty draw pile leads to one of two cases. If discards remain, a DeckReset is
        // published and the draw pile is read again after a four-second wait; if there are none,
        // the coroutine ends.
        if (card == null)
        {
            bool areCardsInDiscardPile = board.pileDiscard.cards.Count > 0;

            if (areCardsInDiscardPile) //reset deck
            {
                board.myBus.Publish(new BoardChannel.DeckReset(BoardChannel.MoveCardSource.PLAYER_INPUT, false));
                yield return new WaitForSeconds(4);
                card = board.pileDraw.GetLastCard();
            }
            else //dead game
            {
                yield break;
            }
        }

        List<Card> cards = new List<Card>();
        cards.Add(card);
        // This is started without yield, so GoTroughDeck returns without waiting for the move to
        // complete.
        StartCoroutine(MoveCardTroughMovingPile(cards, board.pileDraw, board.pileDiscard));
    }
}
