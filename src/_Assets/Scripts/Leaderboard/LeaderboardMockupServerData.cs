/*
 * Builds canned ranks responses for testing without a server: each public property wraps one fixed
 * JSON string in a WebRequest.Result marked OK with status code 200. The JSON carries the
 * data.players array, and some strings also carry the version_payload and last_version objects
 * that LeaderboardRanksServerData reads. LeaderboardBase.GetRanks passes
 * NoPlayers_ResetIn10Minutes to the success callback when overrideServerData is set in a debug
 * build.
 */
using UnityEngine;
using Jalbelio.Base;

namespace Jalbelio.Leaderboard.Testing
{
	public class LeaderboardMockupServerData {
		//one only player with Rank 0
		private static string onePlayer_NotMe_Response = "{\"status\":200,\"data\":{\"players\": [{\"rank\":1,\"points\":1,\"name\":\"R1 1 wins\",\"fbid\":\"0\",\"country\":\"0\",\"isMe\":false}]},\"execution_time\":0.008}";
		//one only player with Rank 1 not incrementing
		private static string onePlayer_IsMe_Response = "{\"status\":200,\"data\":{\"players\": [{\"rank\":1,\"points\":1,\"name\":\"R1 1 wins (me)\",\"fbid\":\"0\",\"country\":\"0\",\"isMe\":true,\"oldRank\":0,\"oldPoints\":0},]},\"execution_time\":0.008}";

		// this worked!
		private static string twoPlayer_MoveToFirst_Response = "{\"status\":200,\"data\":{\"players\": [{\"rank\":1,\"points\":2,\"name\":\"R1 2 wins (me)\",\"fbid\":\"0\",\"country\":\"0\",\"isMe\":true,\"oldRank\":2,\"oldPoints\":1},{\"rank\":2,\"points\":1,\"name\":\"R2 1 wins\",\"fbid\":\"0\",\"country\":\"0\",\"isMe\":false}]},\"execution_time\":0.008}";
		/// <summary>
		/// Unlike TwoPlayer_MoveToFirst, the user moves from rank 2 with 0 old points to rank 1
		/// with 1 point, and the other player drops to 0 points.
		/// </summary>
		private static string twoPlayer_MoveToFirstFromZero_Response = "{\"status\":200,\"data\":{\"players\": [{\"rank\":1,\"points\":1,\"name\":\"R1 2 wins (me)\",\"fbid\":\"0\",\"country\":\"0\",\"isMe\":true,\"oldRank\":2,\"oldPoints\":0},{\"rank\":2,\"points\":0,\"name\":\"R2 1 wins\",\"fbid\":\"0\",\"country\":\"0\",\"isMe\":false}]},\"execution_time\":0.008}";

		// this works to move from 2->1 3->2
		private static string threePlayer_MoveToFirst_Response = "{\"status\":200,\"data\":{\"players\": [{\"rank\":1,\"points\":1,\"name\":\"R1 1 wins (me)\",\"fbid\":\"0\",\"country\":\"0\",\"isMe\":true,\"oldRank\":10,\"oldPoints\":0},{\"rank\":2,\"points\":1,\"name\":\"R2 1 wins\",\"fbid\":\"0\",\"country\":\"0\",\"isMe\":false},{\"rank\":3,\"points\":0,\"name\":\"R3 0 wins\",\"fbid\":\"0\",\"country\":\"0\",\"isMe\":false}]},\"execution_time\":0.008}";



		/// <summary>
		/// Holds no players, but last_version reports rank 2 with 100 points and reward 0 for
		/// version 15, while the current version is 16.
		/// </summary>
		private static string noPlayers_WithLastResult = "{\"status\":200,\"data\":{\"players\": [],\"last_version\": {\"rank\": 2, \"reward\": 0, \"points\": 100, \"version\": \"15\"},\"version_payload\": {\"reset_at\": 502644, \"version\": \"16\"}},\"execution_time\":0.008}";
		/// <summary>
		/// reset_at is seconds remaining at fetch time: GetSecondsUntilReset subtracts the elapsed
		/// seconds since fetch, so 600 counts down to 0 over ten minutes. With no last_version
		/// node, the last-version fields read as 0 and HasLastVersionData is false.
		/// </summary>
		private static string noPlayers_ResetIn10Minutes = "{\"status\":200,\"data\":{\"players\": [],\"version_payload\": {\"reset_at\": 600, \"version\": \"16\"}},\"execution_time\":0.008}";


		// Mockups

		public static WebRequest.Result OnePlayer_NotMe {
			get { return GetResponse (onePlayer_NotMe_Response); }
		}
		public static WebRequest.Result OnePlayer_IsMe {
			get { return GetResponse (onePlayer_IsMe_Response); }
		}


		public static WebRequest.Result TwoPlayer_MoveToFirst {
			get { return GetResponse (twoPlayer_MoveToFirst_Response); }
		}


		public static WebRequest.Result TwoPlayer_MoveToFirstFromZero {
			get { return GetResponse (twoPlayer_MoveToFirstFromZero_Response); }
		}


		public static WebRequest.Result ThreePlayer_MoveToFirst {
			get { return GetResponse (threePlayer_MoveToFirst_Response); }
		}


		public static WebRequest.Result NoPlayers_WithLastResult {
			get { return GetResponse (noPlayers_WithLastResult); }
		}

		public static WebRequest.Result NoPlayers_ResetIn10Minutes {
			get { return GetResponse (noPlayers_ResetIn10Minutes); }
		}

		/// <summary>
		/// Each property call builds a new Result, so a caller changing one does not affect later
		/// calls.
		/// </summary>
		private static WebRequest.Result GetResponse(string responseJsonText) {
			WebRequest.Result dummyRes = new WebRequest.Result ();
			dummyRes.response = responseJsonText;
			dummyRes.status = WebRequest.StatusCodes.OK;
			dummyRes.statusCode = 200;

			return dummyRes;
		}
	}
}
