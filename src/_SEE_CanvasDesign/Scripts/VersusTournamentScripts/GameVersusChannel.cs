using AlraVex;
using Jalbelio.Events;
using UnityEngine;

namespace Jalbelio.VersusSolitaire
{
    public class GameVersusChannel : GameEvent
    {
        public string channelName = "GameVersusChannel";

        /// <summary>
        /// A versus round starts: both boards are dealt and playable.
        /// </summary>
        public class StartGame : GameVersusChannel
        {
            public Player user_bottom;
            public Player user_top;

            public StartGame(Player user_bottom, Player user_top)
            {
                this.user_bottom = user_bottom;
                this.user_top = user_top;
            }
        }

        /// <summary>
        /// The players quit the local tournament, from the start ribbon or from the pause modal.
        /// </summary>
        public class QuitTournament : GameVersusChannel
        {
            public bool isStartRibbon;

            public QuitTournament(bool isStartRibbon)
            {
                this.isStartRibbon = isStartRibbon;
            }
        }

        /// <summary>
        /// Both players pressed ready, on the start ribbon (a new round) or on the pause ribbon (resume).
        /// </summary>
        public class PlayersReady : GameVersusChannel
        {
            public bool isStartRibbon;

            public PlayersReady(bool isStartRibbon)
            {
                this.isStartRibbon = isStartRibbon;
            }
        }

        public class StartGameModalAnimationIn : GameVersusChannel
        {
        }

        public class StartGameModalAnimationOut : GameVersusChannel
        {
        }

        public class CrownWinAnimationFininshed : GameVersusChannel
        {
        }

        /// <summary>
        /// Asked (synchronously) by a board score when it shows the crown just won: the big crown animation of that player
        /// flies to lastCrownPositionScore and sets hideBecauseIAmcoming so the board keeps its crown hidden until it lands.
        /// </summary>
        public class GetLastWonCrownPosition : GameVersusChannel
        {
            public Player forWho;
            public Transform lastCrownPositionScore;
            public bool hideBecauseIAmcoming;

            public GetLastWonCrownPosition(Player forWho, Transform lastCrownPositionScore)
            {
                this.forWho = forWho;
                this.lastCrownPositionScore = lastCrownPositionScore;
                this.hideBecauseIAmcoming = false;
            }
        }

        /// <summary>
        /// The scores of the two players, published on each board bus when a score changes.
        /// </summary>
        public class RelativeScore : GameVersusChannel
        {
            public Player playerA;
            public Player playerB;
            public int scoreA;
            public int scoreB;

            public RelativeScore(Player playerA, int scoreA, Player playerB, int scoreB)
            {
                this.playerA = playerA;
                this.scoreA = scoreA;
                this.playerB = playerB;
                this.scoreB = scoreB;
            }

            /// <summary>
            /// How many points the given player is ahead of the other one (negative when behind).
            /// </summary>
            public int GetRelativeDifference(Player forWho)
            {
                if (forWho == playerA)
                {
                    return scoreA - scoreB;
                }
                if (forWho == playerB)
                {
                    return scoreB - scoreA;
                }
                return 0;
            }
        }
    }
}
