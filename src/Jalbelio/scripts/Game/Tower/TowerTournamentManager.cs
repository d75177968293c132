using AlraVex;
using Jalbelio.Base;
using Jalbelio.Events;

namespace Jalbelio.Tower
{
    /// <summary>
    /// Runs the tower: each game is a round on the next floor. A won round moves the player one floor up and keeps the
    /// score; a lost round ends the tower, and the next game starts a new tower from the ground floor with a new score
    /// (the multiplier keeps a part of the one reached, see TowerScoreMHModule.GetMultiplierAfterReset). A round given up
    /// (a new game asked for, NewGameSinglePlayerPressed) is lost.
    /// Published as the sticky BaseTournamentManager.
    /// </summary>
    public class TowerTournamentManager : BaseTournamentManager
    {
        protected PlayerStorageTowerBase storage;
        protected Player user;
        protected EndGameResultTower lastGameResult;
        protected PlayerScoreTower _playerScore;

        public TowerTournamentManager()
        {
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase>>(this, e => storage = e.instance);
            if (storage == null)
            {
                new PlayerStorageTower();
            }

            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<UserManager>>(this, e => user = e.instance.userPlayer);

            modelAsTower = new TowerTournamentModel(storage);
            tournamentModel = modelAsTower;

            EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, AtGameFinished);
            EventBus.Instance.AddListener<GameChannel.NewGameSinglePlayerPressed>(this, AtNewGamePressed);

            EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<BaseTournamentManager>(this));
        }

        public TowerTournamentModel modelAsTower { get; private set; }

        /// <summary>
        /// The score of the local player in the tower (its Reset ends the score of a tower).
        /// </summary>
        public PlayerScoreTower playerScore
        {
            get
            {
                if (_playerScore == null && user != null)
                {
                    if (user.gameData == null)
                    {
                        user.Init();
                    }
                    _playerScore = new PlayerScoreTower(user);
                }
                return _playerScore;
            }
        }

        /// <summary>
        /// Starts the game of the current floor; after a lost round (or on the very first game) a new tower is started first.
        /// </summary>
        public void StartTournamentOrNextRound(ShuffleManager shuffleManager)
        {
            if (user != null)
            {
                user.managers.scoreManager = playerScore;
            }

            bool newTower = !tournamentStarted || modelAsTower.IsTowerLost();
            if (modelAsTower.IsTowerLost())
            {
                StartNewTower();
            }

            modelAsTower.RoundStarted();
            modelAsTower.SetCurrentShuffle(shuffleManager.GetRandomShuffleModelForGame(modelAsTower.GetRoundNumber(), TournamentType.Normal));
            lastGameResult = null;

            if (newTower)
            {
                tournamentStarted = true;
                EventBus.Instance.Publish(new TournamentChannel.TournamentStarted(TournamentType.Normal));
            }
            this.Log("Tower round starts on floor " + modelAsTower.GetRoundNumber());
            EventBus.Instance.Publish(new NavigationChannelTournament.TournamentRoundStart());
        }

        public override void StartNewTournament()
        {
            StartNewTower();
            tournamentStarted = false;
        }

        public override void EndTournament(bool userWon)
        {
            tournamentStarted = false;
            EventBus.Instance.Publish(new TournamentChannel.TournamentEnded(userWon));
        }

        /// <summary>
        /// After a lost tower: the multiplier reached gives the next tower's bonus, the score of the lost tower is closed.
        /// </summary>
        protected void StartNewTower()
        {
            var module = GetMHModule<TowerScoreMHModule>();
            int multiplierAfterReset = 0;
            if (module != null && modelAsTower.IsTowerLost())
            {
                multiplierAfterReset = module.GetMultiplierAfterReset(module.GetMultiplier(storage.RoundCurrent, storage.ScoreMultiplierAfterReset));
            }

            modelAsTower.Restart();
            storage.ScoreMultiplierAfterReset = multiplierAfterReset;
            if (playerScore != null)
            {
                playerScore.Reset();
            }
        }

        private void AtGameFinished(GameChannel.TheGameHasFinished e)
        {
            var result = e.gameResult as EndGameResultTower;
            if (result == null)
            {
                return;
            }

            lastGameResult = result;
            int playedRound = modelAsTower.GetRoundNumber();
            if (result.IsAnyWin())
            {
                modelAsTower.RoundWon();
            }
            else
            {
                modelAsTower.RoundLost();
            }

            if (storage.ScoreCurrentMemory > storage.ScoreAllTimeHigh)
            {
                storage.ScoreAllTimeHigh = storage.ScoreCurrentMemory;
            }

            EventBus.Instance.Publish(new NavigationChannelTournament.TournamentRoundEnd(result, playedRound, modelAsTower));

            if (!result.IsAnyWin())
            {
                EndTournament(false);
            }
        }

        /// <summary>
        /// A new game asked for during a round (the new-game shop's quit) gives the round up: it ends lost.
        /// </summary>
        private void AtNewGamePressed(GameChannel.NewGameSinglePlayerPressed e)
        {
            if (user != null && user.gameData.board != null && user.gameData.board.endGameManagerBus != null)
            {
                user.gameData.SetStuck(true);
            }
        }

        public override IEndGameResult GetGameResult()
        {
            return lastGameResult;
        }
    }
}
