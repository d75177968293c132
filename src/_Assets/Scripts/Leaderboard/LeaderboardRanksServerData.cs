using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using Jalbelio.Base;

namespace Jalbelio.Leaderboard
{
	/// <summary>
	/// Parsed ranks for one leaderboard type, the reduced list for the pop-up, and version and
	/// reset timing.
	/// </summary>
	public class LeaderboardRanksServerData : MHObject
	{

		public LeaderboardTypes.Types leaderboardType { get; private set; } //To verify fetched type
		public List<LeaderboardRanksRow> serverRanks { get; private set; } //original is append only, copy then modify
		public List<LeaderboardRanksRow> modalRanks3 { get; private set; } // ranks for pop-up, user always included if in the leaderboard

		// Time stuff
		private int secondsTimeWhenFecthed; // OffLine play of leaderboards should still increment time.
		private int version_payload_seconds;
		private int version_payload_version;


		private int last_version_rank;
		private int last_version_points;
		private int last_version_magic_reward;
		private int last_version_version;

		public LeaderboardRanksServerData (LeaderboardTypes.Types type, JSONNode serverResponse, bool switchPointsAndRank = true)
		{
			this.leaderboardType = type;
			this.serverRanks = ParseJson (serverResponse);
			// First time, animations will be instant
			this.modalRanks3 = ProcessRanksForAnimations (3, serverRanks, switchPointsAndRank, true); 

			// The reset countdown is measured from this moment, so time passing after the fetch
			// still counts.
			this.secondsTimeWhenFecthed = (int)Time.realtimeSinceStartup;
			// Relies on leaderboardType set above, since only resetable types read version data.
			GetPayloadsFromJson(serverResponse);	
		}

		/// <summary>
		/// Leaves the last-version fields at 0, so HasLastVersionData is always false for data
		/// built this way.
		/// </summary>
		public LeaderboardRanksServerData (LeaderboardTypes.Types type, List<LeaderboardRanksRow> serverRanks, int resetSeconds = 0, int version = 0) {
			this.leaderboardType = type;
			this.serverRanks = serverRanks;

			// First time, animations will be instant
			this.modalRanks3 = ProcessRanksForAnimations (3, this.serverRanks, true, true); 

			this.secondsTimeWhenFecthed = (int)Time.realtimeSinceStartup;

			this.version_payload_seconds = resetSeconds;
			this.version_payload_version = version;
		}

		// Removed Static, mockup data should not break internal private functions from this private class, debuggin hell
		protected virtual List<LeaderboardRanksRow> ParseJson(JSONNode serverResponse) {
			List<LeaderboardRanksRow> ranks = new List<LeaderboardRanksRow> ();

			
			// A missing players array throws; an empty array gives an empty list.
			JSONArray users = serverResponse ["data"] ["players"].AsArray;
			if(users == null) {
				throw new UnityException("LDB JSON for request is malformed." + serverResponse.ToString ());
			}

			// Counts only accepted rows, so orderInServerData stays a valid index into the
			// returned list, which ProcessRanksForAnimations relies on.
			int order = 0;
			//fbid":"0","country":"0","isMe":false}
			List<string> propertiesToCheck = new List<string>() {"fbid", "name", "rank", "points", "isMe", "country"};

			foreach (JSONNode each in users) {

				// Rows missing a required field are logged and dropped; oldRank and oldPoints are
				// optional and parse as 0.
				bool hasProblems = false;
				foreach (string eachProperty in propertiesToCheck) {
					if (each[eachProperty] == null) {
						Logger.Error ("LDB Cannot find field " + eachProperty + " in " + each.ToString());
						hasProblems = true;
					}
				}

				if (hasProblems) {
					continue;
				}

				ranks.Add (new LeaderboardRanksRow (
					(string)each["fbid"],
					each["rank"].AsInt,
					each["oldRank"].AsInt,	
					each["points"].AsInt,
					each["oldPoints"].AsInt,
					each["country"].AsInt,
					(string)each["name"],
					each["isMe"].AsBool,
					order
				));
				order++;

			}

			return ranks;
		}

		private void GetPayloadsFromJson(JSONNode serverResponse) {
			// Now data, version info
			if (IsResetable ()) {
				// Values are read before the null checks, so a missing field only logs an error
				// instead of failing.
				this.version_payload_seconds = serverResponse ["data"] ["version_payload"] ["reset_at"].AsInt;
				this.version_payload_version = serverResponse ["data"] ["version_payload"] ["version"].AsInt;

				if (serverResponse ["data"] ["version_payload"] ["reset_at"] == null) {
					Logger.Error ("LDB cannot find data in json version_payload.reset_at");
				}

				if (serverResponse ["data"] ["version_payload"] ["version"] == null) {
					Logger.Error ("LDB cannot find data in json version_payload.version");
				}

				// Hard test
				if (version_payload_seconds<0) {
					throw new UnityException ("Leaderboard sent old data, did not reset properly?" + leaderboardType + " " + ConfigManager.ConfigMain.Leaderboard_game + " " + ConfigManager.ConfigMain.App_name);
				}

				last_version_rank = serverResponse ["data"] ["last_version"] ["rank"].AsInt;
				last_version_points = serverResponse ["data"] ["last_version"] ["points"].AsInt;
				last_version_magic_reward = serverResponse ["data"] ["last_version"] ["reward"].AsInt;

				last_version_version = serverResponse ["data"] ["last_version"] ["version"].AsInt;
			}
		}

		/// <summary>
		/// By default at least two rows are required.
		/// </summary>
		public bool HasRanks(int atLeast = 2) {
			return serverRanks.Count >= atLeast;
		}


		public bool UserIsInLeaderboard() {
			LeaderboardRanksRow user = GetUserRow (modalRanks3);
			return user != null;
		}

		public bool UserIsInLeaderboardAndHasRankUpAnimation() {
			LeaderboardRanksRow user = GetUserRow (modalRanks3);
			if (user == null) {
				return false;
			}

			// True only when ProcessRanksForAnimations gave the user a different starting slot.
			return user.orderInModalBeforeAnim != user.orderInModalAfterAnim;
		}

		/// <summary>
		/// Returns the one row flagged isMe, or null; a second such row throws.
		/// </summary>
		public LeaderboardRanksRow GetUserRow (List<LeaderboardRanksRow> ranks) {
			LeaderboardRanksRow found = null;
			foreach (LeaderboardRanksRow each in ranks) {
				if (each.isUser) {
					if (found == null) {
						found = each;
					} else {
						throw new UnityException ("Duplicate isMe entry found in server data leaderboard");
					}
				}
			}

			return found;
		}

		public LeaderboardRanksRow GetRowByOrderBeforeAnim (int orderBeforeAnim, List<LeaderboardRanksRow> ranks) {
			foreach (LeaderboardRanksRow each in ranks) {
				if (each.orderInModalBeforeAnim == orderBeforeAnim) {
					return each;
				}
			}
			return null;
		}

		// Logic to create animated position changed entries based on server data
		// Reusable for: Pop up, Up down arrow changed user lines
		// Order Animated: 0						1							2							3							4							5
		// Order Before:   0						1							order user -1				order user					order user + 1				"nada"
		// Order After:	   "nada"					if on first: order user <-> 1	if on first replace								if on first order user -1			order user + 1				" nada?"
		//															if not push back				if not push back				if on first becomes "1"	if not push up				if not push up
		// Editoinal: If the list gets too big, we just have to remove entries from server list, payload is so small, should never happen (?)
		protected List<LeaderboardRanksRow> ProcessRanksForAnimations(int maxRanksTokeep, List<LeaderboardRanksRow> ranksToParse, bool switchPointsAndRank = true, bool putUserInLastPlace = true) {
			if (maxRanksTokeep < 1) {
				throw new UnityException ("Bad developer detected");
			} //Else modd breaks otherwise e.g. 5 % 0

			List<LeaderboardRanksRow> ranksRemovedForParsing = new List<LeaderboardRanksRow> ();
			List<LeaderboardRanksRow> ranksAddedForParsing = new List<LeaderboardRanksRow> ();
			List<LeaderboardRanksRow> ranksAfter = new List<LeaderboardRanksRow> (); 


			// Note that rows will be changed
			LeaderboardRanksRow user = GetUserRow (ranksToParse);

			if (user != null) {
				// Rows are cloned so the animation fields set below never change serverRanks.
				user = (LeaderboardRanksRow)user.Clone ();
				ranksAfter.Add (user); // Always first
			} else {
				// If no user is found, no animations, but we drop the extra users
				// For example, removed user, show the 2-3 best
				return ranksAfter;
			}

			if (maxRanksTokeep == 1) {
				return ranksAfter;
			}

			// Offsets alternate outward from the user: -1, +1, -2, +2, -3, so at each distance the
			// row above is tried first.
			int offset = -1*1;
			int directionOffsetIsIn = (int)Mathf.Sign (offset);

			int count = 1; //matches i


			// count starts at 1 for the user. For a user at order 0 with 3 slots, -1 is skipped
			// and +1 and +2 are added.
			while (ranksAfter.Count < maxRanksTokeep && count < ranksToParse.Count) {

				int nextGoal = user.orderInServerData + offset; // expand outwards

				if (nextGoal >= 0 && nextGoal < ranksToParse.Count) {
					//Add if its possible 
					LeaderboardRanksRow added = (LeaderboardRanksRow)ranksToParse [nextGoal].Clone ();

					count++;

					// Rows above the user go to the front, so ranksAfter keeps server order.
					if (offset < 0) {
						ranksRemovedForParsing.Insert (0, added);
						ranksAfter.Insert (0, added);
					} else {
						ranksAddedForParsing.Add (added);
						ranksAfter.Add (added);
					}
				}

				//Change direction and move further up on alternate (1 nothing, 2-1, 3 noting 4-1, etc)
				offset *= -1;
				if (Mathf.Sign (offset) == directionOffsetIsIn) {
					offset = directionOffsetIsIn*(Mathf.Abs(offset)+1);
				}

			}

			// GO Though the list again, and rearrange it 

			for (int i = 0; i < ranksAfter.Count; i++) {
				// Before and after both start at the final list index; only rows moved below
				// differ.
				ranksAfter [i].orderInModalBeforeAnim = i;
				ranksAfter [i].orderInModalAfterAnim = i;
			}
					
			//When starting animation, we hide everyone rank except the user

			if (user.IncreasedInRank () && ranksAddedForParsing.Count>0) {
				
				if (putUserInLastPlace) {

					//Forward rotation, user traveles up (focused with highway)
					HelperSwitchAnimationRowsBefore (user, ranksAfter [ranksAfter.Count - 1], switchPointsAndRank);
					for (int i = 0; i < ranksAddedForParsing.Count; i++) {
						HelperSwitchAnimationRowsBefore (ranksAddedForParsing [i], ranksAfter [user.orderInModalAfterAnim + i], switchPointsAndRank);
					}

				} else {

					//Just jummps back up as fast as possible
					// Facebook  who you beat style, so need to sort by old points
					List<LeaderboardRanksRow> ranksOldCoordinates = new List<LeaderboardRanksRow>(ranksAfter);
					ranksOldCoordinates.Sort(
						delegate(LeaderboardRanksRow x, LeaderboardRanksRow y) {
							// Negating the comparison sorts by old points in descending order.
							return -x.oldPoints.CompareTo(y.oldPoints); //descending
						}
					);

					// make sure this is not a mockup, then its fine
					int userOrderOld = ranksOldCoordinates.IndexOf(user);
					int userOrderNew = ranksAfter.IndexOf(user);

					// If old points do not place the user lower than now, the user starts from the
					// last slot.
					if (userOrderOld <= userOrderNew) {
						Debug.LogWarning ("Sorting leaderboard ranks failed. New position " + userOrderNew + "("+ user.points +") in lower or equal than old position " + userOrderOld + "(" + user.oldPoints + ")! ");
						userOrderOld = ranksOldCoordinates.Count-1; //Set user to last place
					}


					HelperSwitchAnimationRowsBefore (user, ranksAfter[userOrderOld], switchPointsAndRank);
					// Each row between the user's new and old slots starts one slot higher and
					// moves down one.
					for (int i = userOrderNew+1; i <= userOrderOld; i++) {

						HelperSwitchAnimationRowsBefore (ranksAfter [i], ranksAfter [i-1], switchPointsAndRank);
					}


				}
				
			} else {
				Logger.Info ("Skipping animations");
			}


			return ranksAfter;
		}

		/// <summary>
		/// Copies rowB's after values into rowA's before values; when switchPointsAndRank is false,
		/// points are left alone and so is the user's rank.
		/// </summary>
		private void HelperSwitchAnimationRowsBefore( LeaderboardRanksRow rowA, LeaderboardRanksRow rowB, bool switchPointsAndRank = true) {
			
			rowA.orderInModalBeforeAnim = rowB.orderInModalAfterAnim ;

			if (switchPointsAndRank) {
				rowA.visiblePointsBeforeAnim = rowB.visiblePointsAfterAnim;
				rowA.visibleRankBeforeAnim =  rowB.visibleRankAfterAnim;
			} else {
				if (rowA.isUser == false) {
					rowA.visibleRankBeforeAnim = rowB.visibleRankAfterAnim;
				}
			}
				
		}


		public int GetCurrentVersion() {
			return version_payload_version;
		}

		// Checkers

		public bool IsResetable() {
			return LeaderboardTypes.isResetable (leaderboardType);
		}


		public int GetSecondsUntilReset() {
			if (IsResetable ()) {
				// For example, reset_at 600, fetched at 100 s and now 250 s: 600 - 150 leaves 450
				// seconds. The result is never below 0.
				int secondsSinceLastFetch = (int)Time.realtimeSinceStartup - secondsTimeWhenFecthed;
				int leftToReset = version_payload_seconds - secondsSinceLastFetch;
				Log ("GetSecondsUntilReset " + leftToReset);
				return Mathf.Max (0, leftToReset);
			}
			return 0;
		}
		// If this is called some hours after last version, then there is no more left until reset
		public bool IsFromLastVersion() {
			// True while time remains before reset; false once it has passed and for non-resetable
			// types.
			return GetSecondsUntilReset () > 0;
		}

		public int GetLastVersionRank() {
			return last_version_rank;
		}

		public int GetLastVersionPoints() {
			return last_version_points;
		}

		public bool HasLastVersionData() {
			// Both must be positive, so a last version with 0 points counts as no data.
			return last_version_rank > 0 && last_version_points > 0;
		}
			
		public int GetLastVersionVersion() {
			return last_version_version;
		}

		// Reward quantity made human readable
		public int GetLastVersionReward() {
			return last_version_magic_reward;
		}

		/// <summary>
		/// Null when the user is not in the pop-up list.
		/// </summary>
		public int? GetCurrentVersionRank() {
			LeaderboardRanksRow user =  GetUserRow (modalRanks3);
			if (user == null) {
				return null;
			}
			return user.rank;
		}

		public int? GetCurrentVersionPoints() {
			LeaderboardRanksRow user =  GetUserRow (modalRanks3);
			if (user == null) {
				return null;
			}
			return user.points;
		}

	}
}
