/*
 * Defines the two payloads sent over a board event bus to control card hints. AddCardHint asks for
 * a hint on a pile, shown against a target transform. RemoveCardHint asks for a pile's hint to be
 * taken away.
 */
using UnityEngine;

namespace AlraVex
{
    public class SolitaireBoardCardHintChannel : Jalbelio.Events.GameEvent
    {
        public class AddCardHint : SolitaireBoardCardHintChannel
        {
            /// <summary>
            /// The pile is the key the hint listener tracks hints by, so it keeps at most one hint
            /// per pile.
            /// </summary>
            public CardHint cardHint;
            public Transform target;
            public CardPileModel pile;

            public AddCardHint (CardHint cardHint, Transform target, CardPileModel pile)
            {
                this.cardHint = cardHint;
                this.target = target;
                this.pile = pile;
            }
        }

        public class RemoveCardHint : SolitaireBoardCardHintChannel
        {
            public CardHint cardHint ;
            public CardPileModel pile;

            public RemoveCardHint (CardHint cardHint, CardPileModel pile)
            {
                this.cardHint = cardHint;
                this.pile = pile;
            }
        }
    }
}
