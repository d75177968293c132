using AlraVex;
using Jalbelio.Base;

namespace Jalbelio.Tower
{
    /// <summary>
    /// The tower as a tournament: one player climbing floors, one round (a game) per floor. The floor numbers live in
    /// the player's tower storage, so the climb goes on across sessions; a lost round ends the tower.
    /// </summary>
    public class TowerTournamentModel : MHObject, ITournament
    {
        protected PlayerStorageTowerBase storage;
        protected ShuffleModel shuffleModel;
        /// <summary>
        /// Changing this key forgets a tower lost in an earlier session.
        /// </summary>
        protected const string keyTowerLost = "ppKeyTowerLost";

        // a lost tower stays lost until the next game starts a new one, also across sessions
        protected bool towerLost
        {
            get { return (bool)MHPlayerPrefs.GetPref(PrefType.BOOL, keyTowerLost, false); }
            set { MHPlayerPrefs.SetPref(PrefType.BOOL, keyTowerLost, value); }
        }

        public TowerTournamentModel(PlayerStorageTowerBase storage)
        {
            this.storage = storage;
        }

        public void SetCurrentShuffle(ShuffleModel shuffle)
        {
            shuffleModel = shuffle;
        }

        public ShuffleModel GetCurrentShuffle()
        {
            return shuffleModel;
        }

        /// <summary>
        /// The tower has no last floor.
        /// </summary>
        public int GetNumberOfRounds()
        {
            return int.MaxValue;
        }

        /// <summary>
        /// The floor being played (1 is the ground floor).
        /// </summary>
        public int GetRoundNumber()
        {
            return storage.RoundCurrent;
        }

        /// <summary>
        /// The floor the current game was started on.
        /// </summary>
        public int GetRoundStarted()
        {
            return storage.RoundStarted;
        }

        public void RoundStarted()
        {
            towerLost = false;
            // Records the floor this game starts on. Starting on floor 3 and winning leaves
            // RoundStarted at 3 and RoundCurrent at 4.
            storage.RoundStarted = storage.RoundCurrent;
        }

        public void RoundWon()
        {
            // Each won round climbs one floor, and nothing caps the climb.
            storage.RoundCurrent = storage.RoundCurrent + 1;
        }

        public void RoundLost()
        {
            // The floor numbers stay as they are; only Restart puts them back to 1.
            towerLost = true;
        }

        public bool IsTowerLost()
        {
            return towerLost;
        }

        /// <summary>
        /// The tower is over once a round is lost.
        /// </summary>
        public bool IsFinishedWithFinalePlayed()
        {
            return towerLost;
        }

        public TournamentType GetTournamentType()
        {
            return TournamentType.Normal;
        }

        /// <summary>
        /// A new tower: back to the ground floor, with new furniture (a new seed) and no multiplier bonus.
        /// </summary>
        public void Restart()
        {
            towerLost = false;
            storage.RoundCurrent = 1;
            storage.RoundStarted = 1;
            storage.ScoreMultiplierAfterReset = 0;
            storage.TowerSeed = PlayerStorageTower.NewSeed();
            // GetCurrentShuffle returns null until SetCurrentShuffle is called again.
            shuffleModel = null;
        }
    }
}
