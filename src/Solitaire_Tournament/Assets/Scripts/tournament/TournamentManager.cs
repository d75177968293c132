/*
 * Runs the solitaire tournament flow for the local player: it builds a shuffled player list, a
 * bracket progression and one shuffle per round, then reacts to game events to advance, replay or
 * end rounds. Its ShuffleManager and UserManager arrive through provider events, so starting a
 * tournament or a practice match throws until both have been received. A finished game updates the
 * tournament model and publishes a round-end navigation event. A loss starts a cooldown, stored as
 * a start timestamp, and the remaining-seconds query measures against the configured length.
 * Practice matches use a separate two-player model, which the round-end path uses only when no
 * TournamentModel is held.
 */
using Jalbelio.Base;
using Jalbelio.Notifications;
using Jalbelio.Events;
using Jalbelio.Utils;
using System.Collections.Generic;
using UnityEngine;
using Jalbelio;
using Jalbelio.ResourceLoading;
using Jalbelio.Navigation;
using Jalbelio.Framework.FTUE;

namespace AlraVex
{
    public class TournamentManager : BaseTournamentManager
    {
        /// <summary>
        /// Configuration from the module system; the constructor throws if it is absent, so later
        /// reads can assume it is set.
        /// </summary>
        private TournamentManagerMHModule module;

        /// <summary>
        /// May be null; each read checks it before the enabled flag decides which bracket
        /// progression is built.
        /// </summary>
        private QuestMHModule questsV2Module;

        

        /// <summary>
        /// Assigned only by StartNewTournament or StartPracticeMatch, so round queries that use it
        /// need one of those to have run first.
        /// </summary>
        private ITreeProgression progression;

        /// <summary>
        /// Cleared when a game starts, replaced by a temporary result on pause, and replaced by the
        /// final result when the game finishes; GetGameResult returns whichever is current.
        /// </summary>
        private EndGameResult gameResult;

        /// <summary>
        /// The local player's match from the round just played, captured before the bracket
        /// advances.
        /// </summary>
        private PlayerMatch lastPlayedMatch;


        //external dependencies
        private ShuffleManager shuffleManager;

        private UserManager userManager;

        /// <summary>
        /// Set by StartPracticeMatch and kept afterwards; AtGameFinished uses it only when no
        /// TournamentModel is held.
        /// </summary>
        private PracticeGameModel practiceModel;
        private DBHelper dbHelper;

        public TournamentManager()
            : base()
        {
            module = MHObject.GetMHModule<TournamentManagerMHModule>();

            if (module == null)
            {
                throw new UnityException("No TournamentManagerMHModule found!");
            }

            questsV2Module = MHObject.GetMHModule<QuestMHModule>();

            dbHelper = MHDBManager.GetHelper();
            dbHelper.Register<OpponentsTable.OpponentsSchema>(new OpponentsTable(dbHelper));
            // These fields stay null until the matching provider event arrives; StartNewTournament
            // and StartPracticeMatch check both and throw otherwise.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<ShuffleManager>>(this, ev => {
                shuffleManager = ev.instance;
            });
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<UserManager>>(this, ev => {
                userManager = ev.instance;
            });

            AddListeners();

            // Announces this instance as the BaseTournamentManager provider; the screen nodes
            // listen for this event type to get their manager reference.
            EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<BaseTournamentManager>(this));
        }

        public void AtGameFinished(GameChannel.TheGameHasFinished e)
        {
            gameResult = (EndGameResult)e.gameResult;
            // A null result is logged and ignored before any tournament state changes.
            if (gameResult == null)
            {
                Debug.LogError("Tournament manager received a bad EndGameResult, maybe is for another game?");
                return;
            }

            if (tournamentModel != null && tournamentModel is TournamentModel)
            {
                // Captured before any progression so it refers to the match just played;
                // roundFinished likewise keeps the round number from before the advance, for the
                // event published below.
                lastPlayedMatch = ((TournamentModel)tournamentModel).GetCurrentUserMatch();
                int roundFinished = tournamentModel.GetRoundNumber();
                switch (gameResult.GetResult())
                {
                    case ResultType.Won:
                        GoToNextRound();
                        break;
                    case ResultType.Won4K:
                        GoToNextRound();
                        break;
                    case ResultType.Lost:
                        EndTournament(false);
                        break;
                    case ResultType.Lost4K:
                        EndTournament(false);
                        break;
                    // A draw keeps the same round number and swaps in a newly drawn random shuffle
                    // for that round, so the round is replayed.
                    case ResultType.Draw:
                        ((TournamentModel)tournamentModel).OverwriteShuffleId(roundFinished, shuffleManager.GetRandomShuffleModelForGame(roundFinished, tournamentModel.GetTournamentType()));
                        break;
                    // Any other result ends the tournament as a loss, which starts the cooldown.
                    default:
                        EndTournament(false);
                        break;
                }

                // Published for every result, including draws and a final-round win that has
                // already ended the tournament.
                EventBus.Instance.Publish(new NavigationChannelTournament.TournamentRoundEnd(e.gameResult, roundFinished, tournamentModel));
            }
            else if (practiceModel != null)
            {
                // Practice games do not advance any bracket; only the match and the round number
                // are reported.
                lastPlayedMatch = practiceModel.GetPracticeMatch();
                EventBus.Instance.Publish(new NavigationChannelTournament.TournamentRoundEnd(e.gameResult, practiceModel.GetRoundNumber(), practiceModel));
            }

            if (enabledLogging)
            {
                Logger.Info("TournamentManager round finished with " + (gameResult == null ? "null" : gameResult.GetResult().ToString()));
            }
        }

        private void AtGamePaused(GameChannel.PauseGame e)
        {
            if (e.temporaryResult != null)
            {
                gameResult = (EndGameResult)e.temporaryResult;
            }
        }

        private void AtGameStarted(GameChannel.StartGame e)
        {
            gameResult = null;
        }

        private void AtSetCooldownStartTime(TournamentChannel.SetCooldownStartTime e)
        {
            SetCooldownTimeStarted(e.currentTimestamp);
        }

        public PracticeGameModel GetPracticeGameModel()
        {
            return practiceModel;
        }

        public int GetCooldownSecondsRemained()
        {
            // Example: a 600 s cooldown started at timestamp 1000, checked at 1250, gives 250 s
            // elapsed and 350 s remaining; checked at 1700 the raw value is -100, which is clamped
            // to 0.
            int timeFromStart = DateTimeUtil.GetUnixTimestamp() - GetTimeCooldownStarted();
            int remainedTime = GetCooldown() - timeFromStart;
            remainedTime = remainedTime < 0 ? 0 : remainedTime;
            return remainedTime;
        }

        public void ResetCooldown()
        {
            // Back-dates the start by one full cooldown, so the remaining time computes to exactly
            // 0 at once.
            SetCooldownTimeStarted(DateTimeUtil.GetUnixTimestamp() - GetCooldown());
            
            //cancel the notification since the user didn't wait for it
            EventBus.Instance.Publish(new Jalbelio.Notifications.NotificationsChannel.CancelNotification(NotificationType.CooldownCleared));
        }

        public bool IsInTournamentRound()
        {
            // Counts a round only once the model holds at least one round of matches; practice
            // matches never set this model.
            return tournamentModel != null
                   && tournamentModel.GetRoundNumber() > 0;
        }

        public override void StartNewTournament()
        {
            // Both dependencies are filled asynchronously by the provider listeners registered in
            // the constructor.
            if (userManager == null)
            {
                throw new UnityException("Cannot StartNewTournament userModel is null");
            }

            if (shuffleManager == null)
            {
                throw new UnityException("Cannot StartNewTournament shuffleManager is null");
            }

            // Marks the tournament as running; EndTournament clears it.
            tournamentStarted = true;

            //create a list of all players. The elements on this list will not change, only their order
            var players = new List<Player>();
            // The local player is added first and the opponents after, so the list holds 1 +
            // number_of_opponents players before shuffling.
            var localPlayer = userManager.userPlayer;
            players.Add(localPlayer);
            OpponentsTable table = new OpponentsTable(dbHelper);
            players.AddRange(table.getOpponents(module.number_of_opponents.AsInt));


            //Random.Range some times before generating a new one
            var shuffler = new Shuffler<Player>();
            // The seed comes from Unity's integer Random.Range, whose upper bound is exclusive, so
            // it falls in 1..999.
            shuffler.ShuffleList(players, Random.Range(1, 1000));

            // With quests enabled a TreeProgressionFirstHalf is built instead of the full
            // TreeProgression; either one reports the round count used below.
            if ((questsV2Module != null) && (questsV2Module.enabled.AsBool))
            {
                progression = new TreeProgressionFirstHalf(players);
            }
            else
            {
                progression = new TreeProgression(players);
            }

            List<ShuffleModel> roundShuffles = new List<ShuffleModel>();
            var maxNumberOfRounds = progression.GetMaxNumberOfRounds();
            // Round numbers passed to the shuffle manager are 1-based, so index i holds the
            // shuffle for round i+1, which matches TournamentModel's round-minus-one indexing.
            for (int i = 0; i < maxNumberOfRounds; i++)
            {
                roundShuffles.Add(shuffleManager.GetRandomShuffleModelForGame(i+1, TournamentType.Normal));
            }

            // The model's round number is derived from its match lists, so the model is usable
            // only after the matches are set below.
            tournamentModel = new TournamentModel(players, roundShuffles, maxNumberOfRounds);


            ((TournamentModel)tournamentModel).SetTournamentPlayerMatches(progression.GetGeneratedPlayerMatches());

            EventBus.Instance.Publish(new TournamentChannel.TournamentStarted(TournamentType.Normal));
        }

        public override void EndTournament(bool userWon)
        {
            // Only a loss starts the cooldown and schedules the cooldown-cleared notification; a
            // win leaves the cooldown as it was.
            if (!userWon)
            {
                StartCooldown();
            }
            tournamentStarted = false;
            EventBus.Instance.Publish(new TournamentChannel.TournamentEnded(userWon));
        }

        public void StartCooldown()
        {
            SetCooldownTimeStarted(DateTimeUtil.GetUnixTimestamp());
            EventBus.Instance.Publish(new Jalbelio.Notifications.NotificationsChannel.ScheduleNotification(NotificationType.CooldownCleared));
        }

        public int GetTotalNumberOfRounds()
        {
            // Reads the progression, so it reflects whichever tournament or practice match was
            // started most recently.
            return progression.GetMaxNumberOfRounds();
        }

        public void GoToNextRound()
        {
            var currentRoundNumber = tournamentModel.GetRoundNumber();

            // On the final round a win picks the winner, ends the tournament as won, and clears
            // any pending cooldown and its notification; otherwise the progression moves on to the
            // next round.
            if (currentRoundNumber == progression.GetMaxNumberOfRounds())
            {
                progression.SelectWinnerAtEndTournament();
                EndTournament(true);
                ResetCooldown();
            }
            else
            {
                progression.DoProgress();
            }
        }

        /// <summary>
        /// Every handler is registered with this instance as owner, so RemoveListeners drops all of
        /// them in one call.
        /// </summary>
        private void AddListeners()
        {
            EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtGameStarted);
            EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, AtGameFinished);
            EventBus.Instance.AddListener<GameChannel.PauseGame>(this, AtGamePaused);
            EventBus.Instance.AddListener<TournamentChannel.SetCooldownStartTime>(this, AtSetCooldownStartTime);
        }

        private void RemoveListeners()
        {
            EventBus.Instance.RemoveAllListeners(this);
        }

        public override IEndGameResult GetGameResult()
        {
            return gameResult;
        }

        public PlayerMatch GetLastPlayedMatch()
        {
            return lastPlayedMatch;
        }

        public Player GetLocalPlayer()
        {
            return userManager.userPlayer;
        }

        public void StartPracticeMatch()
        {
            // Builds the same kind of shuffled player list and progression as a tournament, but
            // with one opponent, and stores the result in practiceModel instead of the tournament
            // model; tournamentStarted is not set.
            if (userManager == null)
            {
                throw new UnityException("Cannot StartNewTournament userModel is null");
            }

            if (shuffleManager == null)
            {
                throw new UnityException("Cannot StartNewTournament shuffleManager is null");
            }

            //create a list of all players. The elements on this list will not change, only their order
            var players = new List<Player>();
            var localPlayer = userManager.userPlayer;
            players.Add(localPlayer);
            OpponentsTable table = new OpponentsTable(dbHelper);
            int numberOfEnemies = 1;
            players.AddRange(table.getOpponents(numberOfEnemies));

            //Random.Range some times before generating a new one
            var shuffler = new Shuffler<Player>();
            shuffler.ShuffleList(players, Random.Range(1, 1000));

            if ((questsV2Module != null) && (questsV2Module.enabled.AsBool))
            {
                progression = new TreeProgressionFirstHalf(players);
            }
            else
            {
                progression = new TreeProgression(players);
            }

            
            var ftueModule = MHObject.GetMHModule<FtueMHModule>();
            // With FTUE v2 enabled, the practice game uses the fixed shuffle id from that module;
            // otherwise it uses a random round-1 practice shuffle.
            if ((ftueModule != null) && (ftueModule.ftue_v2_enabled.AsBool))
            {
                practiceModel = new PracticeGameModel(players, new ShuffleModel(ftueModule.first_game_fixed_shuffle_id.AsInt, true));
            }
            else
            {
                practiceModel = new PracticeGameModel(players, shuffleManager.GetRandomShuffleModelForGame(1, TournamentType.Practice));
            }

            var realPlayerMatches = progression.GetGeneratedPlayerMatches();

            // With two players the first round has a single match, taken at [0][0] and handed to
            // the practice model.
            practiceModel.SetTournamentPlayerMatches(realPlayerMatches[0][0]);

            EventBus.Instance.Publish(new TournamentChannel.TournamentStarted(TournamentType.Practice));
        }

        protected override int GetCooldown()
        {
            // Cooldown length in seconds from the module configuration; both the remaining-time
            // query and ResetCooldown depend on it.
            return module.cooldown_time_seconds_to_wait.AsInt;
        }
    }
}
