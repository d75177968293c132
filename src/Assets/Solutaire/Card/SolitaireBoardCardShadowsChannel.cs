/*
 * Event types for the board's shadow channel. AddShadow carries the card used as the shadow key,
 * the bounds the shadow is sized from and the transform it follows. RemoveShadow carries only the
 * card whose shadow is released.
 */
using Jalbelio.Events;
using UnityEngine;

namespace AlraVex
{
    public class SolitaireBoardCardShadowsChannel : GameEvent
    {
        public class AddShadow : SolitaireBoardCardShadowsChannel
        {
            public Bounds shadowBounds;
            public Card card;
            public Transform target;

            public AddShadow(Card card, Bounds bounds, Transform target)
            {
                shadowBounds = bounds;
                this.card = card;
                this.target = target;
            }
        }

        public class RemoveShadow : SolitaireBoardCardShadowsChannel
        {
            public Card card;

            public RemoveShadow(Card card)
            {
                this.card = card;
            }
        }
    }
}
