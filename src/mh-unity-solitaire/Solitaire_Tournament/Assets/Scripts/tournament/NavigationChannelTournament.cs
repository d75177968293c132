/*
 * Defines the navigation-channel events for tournament and practice rounds, plus rate-us, FTUE and
 * first-open tracking; each is a nested subclass of one GameEvent type that carries its data in
 * public fields.
 */
using Jalbelio.Events;

public class NavigationChannelTournament : GameEvent
{
    /// <summary>
    /// Every nested event inherits this channel name; round events add a functionName string.
    /// </summary>
    public string channelName = "NavigationChannel";

    public class TournamentRoundStart : NavigationChannelTournament
    {
        public string functionName = "TournamentRoundStart";
    }

    /// <summary>
    /// Published by TournamentManager when a game ends, with the round number captured before any
    /// bracket progress.
    /// </summary>
    public class TournamentRoundEnd : NavigationChannelTournament
    {
        public string functionName = "TournamentRoundEnd";

        public IEndGameResult gameResult;

        public int lastPlayedRoundNumber;
        public AlraVex.ITournament tournament;

        public TournamentRoundEnd(IEndGameResult result, int lastPlayedRoundNumber, AlraVex.ITournament tournament)
        {
            gameResult = result;
            this.lastPlayedRoundNumber = lastPlayedRoundNumber;
            this.tournament = tournament;
        }

        public bool WasPractice()
        {
            // A null tournament counts as not practice.
            return tournament != null ? tournament.GetTournamentType() == TournamentType.Practice : false;
        }
    }

    public class RateUsTracking : NavigationChannelTournament
    {
        public RateHelper.RateModalType modalType;

        public bool pressedYes;

        public RateUsTracking(RateHelper.RateModalType rateModal, bool yes)
        {
            modalType = rateModal;
            pressedYes = yes;
        }
    }

    public class FTUETracking : NavigationChannelTournament
    {
        public int screenShown;
        public bool fromGame;

        /// <summary>
        /// This constructor leaves fromGame false.
        /// </summary>
        public FTUETracking(int screenShown)
        {
            this.screenShown = screenShown;
        }

        public FTUETracking(int screenShown, bool openedFromGame)
        {
            this.screenShown = screenShown;
            this.fromGame = openedFromGame;
        }
    }

    public class FirstAppOpenTracking : NavigationChannelTournament
    {
        /// <summary>
        /// No constructor sets this; the publisher assigns it after creating the event.
        /// </summary>
        public int screenShown;
    }

    public class PracticeRoundStart : NavigationChannelTournament
    {
        public string functionName = "PracticeRoundStart";
    }

    public class PracticeRoundEnd : NavigationChannelTournament
    {
        public string functionName = "PracticeRoundEnd";

        public AlraVex.EndGameResult gameResult;

        public PracticeRoundEnd(AlraVex.EndGameResult result)
        {
            gameResult = result;
        }
    }
}
