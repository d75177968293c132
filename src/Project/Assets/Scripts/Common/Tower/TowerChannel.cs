/*
 * Defines the tower events published on the event bus, each nested in and deriving from
 * TowerChannel. They cover the elevator start and finish signals and the end-game curtain
 * animation finish, which carries the game result. They also cover a leaderboard reset carrying
 * score, rank and reward, and taps on furniture and on the background.
 */
using Jalbelio.Events;
using Jalbelio.Navigation;


namespace Jalbelio.Tower {
public class TowerChannel : GameEvent {
	public string channelName = "TowerChannel";

	public class StartElevatorUp : TowerChannel {
		public StartElevatorUp() {
		}
	}

	public class ElevatorUpFinished : TowerChannel {
		public ElevatorUpFinished() {
		}
	}

	public class TowerCourtainEndGameAnimationFinished : TowerChannel {
		public IEndGameResult gameResult;

		public TowerCourtainEndGameAnimationFinished(IEndGameResult gameResult) {
			this.gameResult = gameResult;
		}
	}

	public class LeaderboardReset : TowerChannel {
		public int score;
		public int playerRank;
		public int reward;

		public LeaderboardReset (int score, int playerRank, int reward) {
			this.score = score;
			this.playerRank = playerRank;
			this.reward = reward;
		}
	}

	public class FurnitureTapped : TowerChannel {
		public FurnitureTapped() {
		}
	}

	public class BackgroundTapped : TowerChannel {
		public BackgroundTapped() {
		}
	}
}
} // end of Jalbelio.Tower
