/*
 * Keeps client-side leaderboard state and calls the leaderboard HTTP API; SendUserDataToServer,
 * FetchRankDataFromServer and GetRewardAmountForRank throw until a subclass overrides them. Points
 * awaiting upload live in player prefs under a key of session id, type and current version, and
 * cached server data in currentRank decides that version. GetRanks posts ldb_id, game, type and
 * points to the versioned Ranks endpoint. AfterRanksUpdate stores a reward per version for
 * GetLastVersionRewardQuantity to read and ClearLastVersionReward to zero.
 */
using UnityEngine;
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Leaderboard.Testing;

namespace Jalbelio.Leaderboard
{
	// What needs to be implemented for leaderboards
	public class LeaderboardBase : MHObject {
		protected string ldbIdentifier;
		public bool overrideServerData = false; //for testing purpouses

		/// <summary>
		/// Filled by subclasses; GetLatestRank returns null for a type with no entry, which sends
		/// the version lookups to player prefs.
		/// </summary>
		protected Dictionary<LeaderboardTypes.Types, LeaderboardRanksServerData> currentRank = new Dictionary<LeaderboardTypes.Types, LeaderboardRanksServerData> (); // Poll this


		public bool rankRequestInprogress {
			get;
			protected set;
		}

		public bool connectionEstablied {
			get;
			protected set;
		}

		public LeaderboardRanksServerData GetLatestRank(LeaderboardTypes.Types type) {
			if (currentRank.ContainsKey (type)) {
				return currentRank [type];
			}

			return null;
		}

		public bool HasRanksFor(LeaderboardTypes.Types type) {
			// A missing connection triggers SendUserDataToServer, but the result still reflects
			// only what is cached right now.
			if (!connectionEstablied) {
				// Connection with User data 
				Debug.LogWarning ("Ignored HasRanksFor (connectionEstablied is false) - retry userData");
				SendUserDataToServer ();
			}

			return currentRank.ContainsKey (type);
		}

		public virtual void SendUserDataToServer() {
			throw new UnityException ("Not implemented");
		}

		protected virtual int GetLeaderboardApiVersion() { return 1; }
		public virtual void FetchRankDataFromServer(LeaderboardTypes.Types type) { 
			throw new UnityException ("Not implemented");
		}

		// Incremeting wins, easy for the boss. This on is client side only
		public void AddOrDeductPointsToIncrement(LeaderboardTypes.Types type, int points) {
			// A stored value can go negative and is read back as 0: stored 3 plus -5 saves -2, and
			// GetPointsToIncrement then returns Mathf.Max(0, -2) = 0.
			int newIncrement = GetPointsToIncrement (type) + points;
			// The version is part of the key, so when the current version moves from 15 to 16 a
			// new key is read and points restart from the default 0.
			string key = "ldb_wins_" + MHSessionID.Get() + "_" + type.ToString () + "_" + GetCurrentVersion (type);
			MHPlayerPrefs.SetPref (PrefType.INT, key, newIncrement);
		}

		protected int GetPointsToIncrement(LeaderboardTypes.Types type) {
			string key = "ldb_wins_" + MHSessionID.Get() + "_" + type.ToString () + "_" + GetCurrentVersion (type);
			int AmntPoints = (int)MHPlayerPrefs.GetPref (PrefType.INT, key, 0);
			return Mathf.Max (0, AmntPoints);
		}


		public void SetPointsAbsolute(LeaderboardTypes.Types type, int points) {
			string key = "ldb_wins_" + MHSessionID.Get() + "_" + type.ToString () + "_" + GetCurrentVersion (type);
			MHPlayerPrefs.SetPref (PrefType.INT, key, points);
		}



		protected void FetchRanksIfDirty() {
			foreach(LeaderboardTypes.Types eachType in System.Enum.GetValues(typeof(LeaderboardTypes.Types))) {
				// A type counts as dirty while it has points not yet sent; only those types get a
				// fetch.
				if(GetPointsToIncrement(eachType)!=0) {
					FetchRankDataFromServer (eachType);
				}
			}
		}

		protected int GetLastVersion(LeaderboardTypes.Types type) {
			LeaderboardRanksServerData latestServerData = GetLatestRank (type);

			// With no cached ranks for this type, the last version comes from a stored pref,
			// defaulting to 0.
			if (latestServerData == null) {
				return (int)MHPlayerPrefs.GetPref (PrefType.INT, "ldb_last_week_version_" + type.ToString(), 0);
			}

			if (!latestServerData.IsResetable()) {
				Debug.LogWarning ("Called GetLastVersion for a non-resetable leaderboard");
				return 0;
			}

			// Version 0 is returned when the server gave no usable last-version rank and points,
			// so reward keys end in _0.
			if (!latestServerData.HasLastVersionData()) {
				return 0; // You are top of your first version, no reward there yet
			}
			int version = latestServerData.GetLastVersionVersion();
			return version;
		}

		protected int GetCurrentVersion(LeaderboardTypes.Types type) {
			LeaderboardRanksServerData latestServerData = GetLatestRank (type);

			if (latestServerData == null) {
				return (int)MHPlayerPrefs.GetPref (PrefType.INT, "ldb_last_known_version_" + type.ToString(), 0);
			}

			// Non-resettable types always use version 0, so their points key never changes.
			if (!latestServerData.IsResetable()) {
				return 0; // You are top of your first version, no reward there yet
			}

			int version = latestServerData.GetCurrentVersion();
			return version;
		}

		protected void AfterRanksUpdate(LeaderboardTypes.Types type, int last_version, int last_reward = 0) {
			// Save rewards if something is there
			string key = "ldb_reward_q_" + type + "_" + last_version;

			// save reward quantity if any
			if(last_reward>0) {
				// Zero or negative rewards are not written, leaving any earlier value for that
				// version in place.
				MHPlayerPrefs.SetPref (PrefType.INT, key, last_reward);
				Log ("LDB", "SAVE reward to device " + last_reward);
			}

		}

		// This is always at least 0, else value not known
		// Get the amount the user has won for the last version.
		public int GetLastVersionRewardQuantity(LeaderboardTypes.Types type) {
			int last_version = GetLastVersion (type);
			string key = "ldb_reward_q_" + type + "_" + last_version;
			// Keyed by the last version, so the same key AfterRanksUpdate wrote for that version
			// is read here; missing keys give 0.
			int rewarQuantity = (int)MHPlayerPrefs.GetPref (PrefType.INT, key, 0);
			return rewarQuantity;
		}

		public void ClearLastVersionReward(LeaderboardTypes.Types type) {
			int last_version = GetLastVersion (type);
			string key = "ldb_reward_q_" + type + "_" + last_version;

			// Only an existing key is zeroed, so a missing reward does not create a new pref.
			if (MHPlayerPrefs.HasKey (key)) {
				MHPlayerPrefs.SetPref (PrefType.INT, key, 0);
			}
		}

		public virtual int GetRewardAmountForRank(int rank) {
			throw new UnityException ("Not implemented");
		}

		protected string GetLeaderboardApiUrl(int version, string requestName) {
			return ConfigManager.ConfigUrls.Mhapi_base + "/leaderboard/v" + version + "/" + requestName;
		}

		protected void UpdateUserData(Dictionary<string,string> paramList, WebRequest.WebRequestCallback callback) {
			try {
				WebRequest req = new WebRequest ();

				// paramList is changed in place; if it already holds ldb_id or game, Add throws
				// and the catch only logs, so no request is sent.
				paramList.Add ("ldb_id", this.ldbIdentifier.ToString());
				paramList.Add ("game", ConfigManager.ConfigMain.Leaderboard_game);

				req.Execute (GetLeaderboardApiUrl (GetLeaderboardApiVersion(), "UserData"), paramList, callback);
			} catch (System.Exception e) {
				Debug.LogException (e);
			}
		}

		public void DeleteUserData() {
			WebRequest req = new WebRequest ();

			Dictionary<string,string> paramList = new Dictionary<string, string> ();
			paramList.Add ("ldb_id", this.ldbIdentifier.ToString());
			paramList.Add ("game", ConfigManager.ConfigMain.Leaderboard_game);

			req.Execute (GetLeaderboardApiUrl (GetLeaderboardApiVersion(), "DeleteUser"), paramList, new WebRequest.WebRequestCallback (
				delegate(WebRequest.Result result) {
					Logger.Warn ("LeaderboardManagerUpdate with success");
				},
				delegate(WebRequest.Result result) {
					Logger.Warn ("LeaderboardManagerUpdate failed" + result.response + result.statusCode);
				}
			));
		}
			
		protected void GetRanks(LeaderboardTypes.Types type, WebRequest.WebRequestCallback callback, int pointsToIncrement = 0) {
			Dictionary<string,string> paramList = new Dictionary<string, string> ();
			paramList.Add ("ldb_id", this.ldbIdentifier.ToString());
			paramList.Add ("game", ConfigManager.ConfigMain.Leaderboard_game);
			paramList.Add ("type", type.ToString().ToLower()); // today_active, last_week_active, tournament
			paramList.Add ("points", pointsToIncrement.ToString()); 

			//Disable mockup api on prod
			if (!Debug.isDebugBuild) {
				overrideServerData = false;
			}

			// The mock path calls onSuccess at once, without a request, with a response holding no
			// players and a reset 600 seconds away.
			if (!overrideServerData) {
				WebRequest req = new WebRequest ();
				req.Execute (GetLeaderboardApiUrl (GetLeaderboardApiVersion(), "Ranks"), paramList, callback);
			} else {
				//Testing
				callback.onSuccess (LeaderboardMockupServerData.NoPlayers_ResetIn10Minutes);
			}
		}

	}
}
