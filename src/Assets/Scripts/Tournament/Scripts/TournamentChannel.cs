/*
 * Event types for the tournament flow. Each nested class extends TournamentChannel, which is a
 * GameEvent, so it can be published on an event bus. Most carry no data. The rest take their data
 * in the constructor, often as a property with a private setter that cannot change after
 * construction.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;
using Jalbelio.Navigation;

public class TournamentChannel : GameEvent
{
    /// <summary>
    /// Inherited by every nested event, so each one reports the name "TournamentChannel".
    /// </summary>
    public string channelName = "TournamentChannel";

    public class TournamentStarted : TournamentChannel
    {
        /// <summary>
        /// StatsManager reads type and skips practice tournaments when counting played tournaments.
        /// </summary>
        public TournamentStarted(TournamentType type)
        {
            this.type = type;
        }

        public TournamentType type { get; private set; }
    }

    public class TournamentEnded : TournamentChannel
    {
        /// <summary>
        /// StatsManager adds a tournament win only when userWon is true.
        /// </summary>
        public TournamentEnded(bool userWon)
        {
            this.userWon = userWon;
        }

        public bool userWon { get; private set; }
    }

    public class TournamentOriginChanged : TournamentChannel
    {
        public TournamentStartOrigin origin;
        /// <summary>
        /// A fixed string that the constructor does not change, like the other functionName fields
        /// below.
        /// </summary>
        public string functionName = "TournamentStartedFrom";

        public TournamentOriginChanged(TournamentStartOrigin p)
        {
            origin = p;
        }
    }

    public class CooldownStarted : TournamentChannel
    {
        public string functionName = "CooldownStarted";
    }

    public class CooldownFinished : TournamentChannel
    {
        public string functionName = "CooldownFinished";
    }

    public class GameResultsModalFinished : TournamentChannel
    {
        public string functionName = "GameResultsModalFinished";

        public GameResultsModalFinished(AlraVex.EndGameResult result)
        {
            this.result = result;
        }
        public AlraVex.EndGameResult result { get; private set; }

    }

    public class SetCooldownStartTime : TournamentChannel
    {
        public int currentTimestamp;

        /// <summary>
        /// The timestamp is passed in as an int, not computed here.
        /// </summary>
        public SetCooldownStartTime(int timestamp)
        {
            currentTimestamp = timestamp;
        }
    }

    public class ShopHelpBubbleClicked : TournamentChannel
    {
        public bool open;
        public bool playSound;

        /// <summary>
        /// The event carries both the open state and whether to play a sound.
        /// </summary>
        public ShopHelpBubbleClicked(bool open, bool playSound)
        {
            this.open = open;
            this.playSound = playSound;
        }
    }

    public class GameResultsModalAnimationInStarted : TournamentChannel
    {

    }

    public class GameResultsModalAnimationOutStarted : TournamentChannel
    {

    }

    public class GameStartModalAnimationInStarted : TournamentChannel
    {

    }

    public class GameStartModalAnimationOutStarted : TournamentChannel
    {

    }

    public class GameStartModalAnimationExited : TournamentChannel
    {

    }

    public class GameResultsModalScoreAnimationStarted : TournamentChannel
    {
        public ResultType resultType;

        /// <summary>
        /// Tells listeners which result type the score animation is showing.
        /// </summary>
        public GameResultsModalScoreAnimationStarted(ResultType resultType)
        {
            this.resultType = resultType;
        }
    }

    public class GameResultsModalKingBonusAnimationStarted : TournamentChannel
    {
        
    }

    public class TournamentTreeCupAnimationStarted : TournamentChannel
    {

    }

    public class GameCountdownStarted : TournamentChannel
    {
        public TournamentType tournamentType;

        /// <summary>
        /// Carries the tournament type of the countdown.
        /// </summary>
        public GameCountdownStarted(TournamentType tournamentType)
        {
            this.tournamentType = tournamentType;
        }
    }

    public class AfterPracticeOpen : TournamentChannel
    {

    }

    public class AfterPracticeStartTournament : TournamentChannel
    {

    }

    public class AtNewGameSinglePlayerPressed : TournamentChannel
    {

    }

    /// <summary>
    /// This event and the next one extend TournamentTreeChannel, not TournamentChannel, even though
    /// they are nested here.
    /// </summary>
    public class StartGameModalCountdownTick : TournamentTreeChannel
    {

    }

    public class StartGameModalCountdownFinished : TournamentTreeChannel
    {

    }
}
