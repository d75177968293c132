using Jalbelio.Events;
using UnityEngine;

public class TournamentTreeChannel : GameEvent
{
	// these events are emited by the game and logic that listens to them will handle them
	
    public class LocalPlayerAvatarAnimationFinished : TournamentTreeChannel
    {
        /// <summary>
        /// Where the local player's avatar ended its animation, together with the round it belongs
        /// to.
        /// </summary>
        public Vector3 positionWhereFinished;
        public int roundNumber;

        public LocalPlayerAvatarAnimationFinished(Vector3 positionWhereFinished, int roundNumber)
        {
            this.positionWhereFinished = positionWhereFinished;
            this.roundNumber = roundNumber;
        }
    }
}
