using UnityEngine;
using AlraVex;
using Jalbelio.Base;

namespace Jalbelio.Leaderboard
{
	/// <summary>
	/// One leaderboard entry plus the before and after values the rank animation reads.
	/// </summary>
	public class LeaderboardRanksRow : MHObject, System.ICloneable {
		public int oldRank; // Rank from last version, used in animation, else == rank
		public int rank { get; private set; } // Current version rank
		public int orderInServerData { get; private set; } // Not same as rank, for example, when user can be in last place
		public int points { get; private set; } //Points from current version
		public int oldPoints { get; private set; } // Points from previous version

		public int rewardAmount { get; set; }
		public int oldRewardAmount { get; set; }  

		public int countryId { get; private set; }
		public string fbid { get; private set; }
		public string name { get; private set; }
		public bool isUser { get; private set; }

		private Player dummyPlayer; // Cached dummy profile

		// Values for animation
		public int orderInModalBeforeAnim;
		public int orderInModalAfterAnim;

		public int visibleRankBeforeAnim;
		public int visibleRankAfterAnim;

		public int visiblePointsBeforeAnim;
		public int visiblePointsAfterAnim;

		public int visibleRewardAmountBeforeAnim;
		public int visibleRewardAmountAfterAnim;

		public LeaderboardRanksRow (string fbid, int rank, int oldRank, int points, int oldPoints, int countryId, string name, bool isUser, int orderInServerData) {
			this.fbid = fbid;
			this.name = name;
			this.isUser = isUser;
			this.countryId = countryId;

			this.oldRank = oldRank;
			this.rank = this.visibleRankBeforeAnim = this.visibleRankAfterAnim = rank;
			this.orderInServerData = this.orderInModalBeforeAnim = this.orderInModalAfterAnim = orderInServerData;
			this.points = this.visiblePointsBeforeAnim = this.visiblePointsAfterAnim = points;
			// Only the user keeps the server's oldPoints; other rows reuse current points, so
			// their points never appear to change.
			if (isUser) {
				this.oldPoints = oldPoints;
			} else {
				this.oldPoints = points;
			}
			// Runs after the current values are set, so a positive oldRank replaces the
			// before-animation rank, points and reward.
			SetValuesBeforeAnim ();
		}


		// Sets rank and points
		public void SetValuesBeforeAnim() {
			// If its the user, old values are showed and later animated
			if (HasOldRank ()) {
				this.visibleRankBeforeAnim = oldRank;
				this.visiblePointsBeforeAnim = oldPoints;
				this.visibleRewardAmountBeforeAnim = this.oldRewardAmount;
			}
		}

		// If order === 0, means new user, before or after
		public bool HasOldRank() {
			// Rows sent without oldRank parse as 0 and so count as having no old rank.
			return oldRank > 0;
		}

		public bool IncreasedInRank() {
			// A lower number is better: oldRank 5 to rank 2 is an increase.
			return HasOldRank () && oldRank > rank;
		}

		//Cached
		public Player GetDummyPlayer() {
			if (dummyPlayer == null) {
				dummyPlayer = new Player (name + "_ldb"); // add _ldb to make ids unique
				dummyPlayer.SetCountry (countryId);
				dummyPlayer.SetFacebookId (fbid);
				dummyPlayer.isLdbPlayer = true; // needed to see correctly flags
				dummyPlayer.SetPhotoPath (FacebookManager.BuildAvatarFacebookUrl (fbid));
			}
			return dummyPlayer;
		}

		public override string ToString ()
		{
			return string.Format ("[LeaderboardRanksRow: rank={0}, oldRank={1}, orderInServerData={2}, points={3}, countryId={4}, fbid={5}, name={6}, isUser={7}]", rank, oldRank, orderInServerData, points, countryId, fbid, name, isUser);
		}

		//Returns a copy
		public object Clone ()
		{
			// Rebuilds from constructor values, so animation fields and reward amounts come out as
			// the constructor sets them, and the cached player is not shared.
			return new LeaderboardRanksRow (fbid, rank, oldRank, points, oldPoints, countryId, name, isUser, orderInServerData);
		}
	}

}
