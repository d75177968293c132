/*
 * Owns the versus tournament model and feeds game lifecycle events into it. The constructor
 * collects ShuffleManager and UserManager through ProviderRequestAsync listeners, attaches its
 * game listeners, then publishes itself as the BaseTournamentManager provider. StartNewTournament
 * builds a fresh VersusTournamentModel with the configured win goal. The start and finish handlers
 * mark the game as running or stopped, publish round-end and tournament-ended events and record
 * each result in the model. StartNewTournament has to run before any StartGame or
 * TheGameHasFinished, because those handlers dereference versusTournament.
 */
using UnityEngine;
using UnityEngine.UI;
using AlraVex;
using Jalbelio;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Navigation;
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.VersusSolitaire;

namespace Jalbelio.VersusSolitaire
{
    public class VersusTournamentManager : BaseTournamentManager
    {

        // data

        protected ShuffleManager shuffleManager;
        protected UserManager userManager;

        protected EndGameResultVersus lastGameResult;

        public VersusTournamentManager()
        {
            // The stored instances are handed to the model in StartNewTournament, so both must
            // have arrived before it is called.
            EventBus.Instance.AddListener<ProviderRequestAsync<ShuffleManager>>(this, delegate(ProviderRequestAsync<ShuffleManager> e)
            {
                this.shuffleManager = e.instance;
            });

            EventBus.Instance.AddListener<ProviderRequestAsync<UserManager>>(this, delegate(ProviderRequestAsync<UserManager> ev)
            {
                userManager = ev.instance;
            });

            AttachListeners();

            // these have to be last because they won't have their own init
            EventBus.Instance.Publish<ProviderRequestAsync<BaseTournamentManager>>(
                new ProviderRequestAsync<BaseTournamentManager>(this)
            );
        }

        /// <summary>
        /// Typed view of tournamentModel, assigned in StartNewTournament and null before it.
        /// </summary>
        public VersusTournamentModel versusTournament { get; private set; }


        private void AttachListeners()
        {
            EventBus.Instance.AddListener<GameVersusChannel.StartGame>(this, AtGameStarted);
            EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, AtGameFinished);
            EventBus.Instance.AddListener<GameChannel.PauseGame>(this, AtGamePaused);
            EventBus.Instance.AddListener<TournamentChannel.SetCooldownStartTime>(this, AtSetCooldownStartTime);
        }

        public override void StartNewTournament()
        {
            tournamentModel = new VersusTournamentModel();
            this.versusTournament = (VersusTournamentModel) tournamentModel;
            // max_wins from the module config becomes the win goal; a value of 0 or less gives a
            // tournament without a round limit.
            this.versusTournament.Init(shuffleManager, userManager, MHObject.GetMHModule<VersusTournamentMHModule>().max_wins.AsInt );

            EventBus.Instance.Publish(new TournamentChannel.TournamentStarted(TournamentType.Versus));
            this.Log("Start new tournament - wins goal: " + versusTournament.GetGoalWins());
        }

        protected void InitPlayers()
        {
        }

        private void AtGamePaused(GameChannel.PauseGame e)
        {
        }

        private void AtGameStarted(GameVersusChannel.StartGame e)
        {
            versusTournament.isGameRunning = true;

            // Only logs an error; the round is still marked as running and started.
            if (versusTournament.HasLimitedRounds() && versusTournament.IsFinishedWithFinalePlayed())
            {
                Debug.LogError("VersusTournament started but exceeded the round limit " + versusTournament.GetRoundNumber());
            }

            Logger.Info("Started round " + versusTournament.GetRoundNumber());
        }

        private void AtGameFinished(GameChannel.TheGameHasFinished e)
        {
            versusTournament.isGameRunning = false;

            // Both events go out before RoundEnded, so their listeners see the win counts and
            // round number from before this result; the round argument is always 1 and
            // TournamentEnded(false) follows every game.
            EventBus.Instance.Publish(new NavigationChannelTournament.TournamentRoundEnd(e.gameResult, 1, tournamentModel));

            EventBus.Instance.Publish(new TournamentChannel.TournamentEnded(false));

            // The field uses an as-cast, while the next line casts directly, which throws
            // InvalidCastException if the result is not an EndGameResultVersus.
            lastGameResult = e.gameResult as EndGameResultVersus;
            versusTournament.RoundEnded((EndGameResultVersus)e.gameResult);

            // Index 0 is the player named "P1 (bottom)" by the model, index 1 "P2 (top)".
            Logger.Info("Ended round bottom vs top:" + versusTournament.GetWinsFor(versusTournament.players[0]) + "vs" + versusTournament.GetWinsFor(versusTournament.players[1]));
        }
      
        private void AtSetCooldownStartTime(TournamentChannel.SetCooldownStartTime e)
        {
        }


        public VersusTournamentModel GetTournamentModel()
        {
            return (VersusTournamentModel) tournamentModel;
        }

        public ShuffleModel GetShuffleModel()
        {
            return tournamentModel.GetCurrentShuffle();
        }

        /// <summary>
        /// Versus tournaments report no cooldown.
        /// </summary>
        protected override int GetCooldown()
        {
            return 0;
        }

        public override IEndGameResult GetGameResult()
        {
            return this.lastGameResult;
        }
    }
}
