// The game servers' stand-in, part 1: the leaderboard API (LeaderboardBase, LeaderboardManager,
// DailyCILLeaderboardManager, TowerLeaderboardManager). A board per game and type ("global_weekly",
// "tower_daily", "tower_hof"); a player is its "ldb_id" (else its "client_session"), with the "name" and
// "fbid" UserData posted. Ranks' "points": added to the player's points on v1, the player's best score
// on v2. A type with "daily" in its name ends each UTC day, the others each UTC week (Monday); the
// ended board becomes "last_version", its reward from the content file server/leaderboard-rewards.json (none without it),
// told to each player once: in the first ranks answer after the end, 0 after that.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static partial class GameServer
{
	class Board
	{
		public bool Daily;
		public int Version;
		public DateTime EndsAt;
		public Dictionary<string, int> Points = new Dictionary<string, int>();
		public Dictionary<string, int> Joined = new Dictionary<string, int>();
		public Board Last;
		/// <summary>The players an ended board's reward was told to.</summary>
		public List<string> Rewarded = new List<string>();

		public void Put(string id, int points)
		{
			if (!Joined.ContainsKey(id)) Joined[id] = Joined.Count;
			Points[id] = points;
		}

		/// <summary>The players, best first (ties: who came first).</summary>
		public List<string> Order(Dictionary<string, int> points)
		{
			return points.Keys.OrderByDescending(id => points[id]).ThenBy(id => Joined[id]).ToList();
		}
	}

	class LeaderboardUser { public string Name; public string Fbid; }

	static readonly Dictionary<string, Board> boards = new Dictionary<string, Board>();
	static readonly Dictionary<string, LeaderboardUser> leaderboardUsers = new Dictionary<string, LeaderboardUser>();

	/// <summary>The magic reward by rank (index 0 = rank 1) a type's ended board pays, from the file server/leaderboard-rewards.json,
	/// e.g. {"global_weekly": [5, 3, 1]}; none without it.</summary>
	static Dictionary<string, int[]> LeaderboardRewards()
	{
		string file = Path.Combine(ContentFolder, "leaderboard-rewards.json");
		return File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, int[]>>(File.ReadAllText(file)) : new Dictionary<string, int[]>();
	}

	/// <summary>The leaderboard types the game asks about (LeaderboardTypes.Types, lower-case).</summary>
	static readonly string[] leaderboardTypes = { "global_weekly", "tower_daily", "tower_hof" };

	/// <summary>Ends the current board of a game's leaderboard type now, as its day or week ending does (kept for the next start).</summary>
	public static void EndLeaderboardVersion(string game, string type)
	{
		lock (gate)
		{
			Roll(BoardFor(game, type), DateTime.UtcNow, true);
			Kept(null);
		}
	}

	/// <summary>A player's points on the current board, or null when not on it.</summary>
	public static int? LeaderboardPoints(string game, string type, string ldbId)
	{
		lock (gate)
		{
			int points;
			return BoardFor(game, type).Points.TryGetValue(ldbId, out points) ? points : (int?)null;
		}
	}

	static void ClearLeaderboards()
	{
		boards.Clear();
		leaderboardUsers.Clear();
	}

	static Reply Leaderboard(int apiVersion, string call, Dictionary<string, string> fields)
	{
		string game = Field(fields, "game", "");
		string id = Field(fields, "ldb_id") ?? Field(fields, "client_session");
		if (string.IsNullOrEmpty(id)) return Reply.Bad("no ldb_id");
		string userKey = game + "/" + id;
		switch (call)
		{
			case "UserData":
			{
				LeaderboardUser user;
				if (!leaderboardUsers.TryGetValue(userKey, out user)) leaderboardUsers[userKey] = user = new LeaderboardUser();
				if (fields.ContainsKey("name")) user.Name = fields["name"];
				if (fields.ContainsKey("fbid")) user.Fbid = fields["fbid"];
				var versions = new JObject();
				foreach (var type in leaderboardTypes) versions[type] = BoardFor(game, type).Version;
				return Reply.Json(new JObject { ["data"] = new JObject { ["leaderboards_versions"] = versions } });
			}
			case "DeleteUser":
				leaderboardUsers.Remove(userKey);
				foreach (var pair in boards.Where(b => b.Key.StartsWith(game + "/")))
					pair.Value.Points.Remove(id);
				return Reply.Json(new JObject { ["data"] = new JObject { ["deleted"] = id } });
			case "MoveToLdb":
			{
				string to = Field(fields, "ldb", "");
				foreach (var pair in boards.Where(b => b.Key.StartsWith(game + "/") && b.Key != game + "/" + to))
					pair.Value.Points.Remove(id);
				var board = BoardFor(game, to);
				if (!board.Points.ContainsKey(id)) board.Put(id, 0);
				return Reply.Json(new JObject { ["data"] = new JObject { ["ldb"] = to } });
			}
			case "Ranks":
				return Ranks(apiVersion, game, Field(fields, "type", ""), id, IntField(fields, "points"));
			default:
				return Reply.Status404;
		}
	}

	static Reply Ranks(int apiVersion, string game, string type, string id, int points)
	{
		var board = BoardFor(game, type);
		var before = new Dictionary<string, int>(board.Points);
		if (!before.ContainsKey(id)) before[id] = 0;
		board.Put(id, apiVersion <= 1 ? before[id] + points : Math.Max(before[id], points));

		var oldOrder = board.Order(before);
		var order = board.Order(board.Points);
		var players = new JArray();
		foreach (var player in order)
			players.Add(Row(game, player, order.IndexOf(player) + 1, oldOrder.IndexOf(player) + 1, board.Points[player], before[player], player == id));

		var data = new JObject
		{
			["players"] = players,
			["version_payload"] = new JObject { ["reset_at"] = (int)Math.Ceiling(Math.Max(0, (board.EndsAt - DateTime.UtcNow).TotalSeconds)), ["version"] = board.Version },
			["last_version"] = LastVersion(board.Last, type, id),
		};
		if (apiVersion >= 2)
		{
			data["top_player"] = order.Count > 0 ? players[0] : new JObject { ["points"] = 0 };
			data["top_rank"] = order.Count > 0 ? 1 : 0;
		}
		return Reply.Json(new JObject { ["data"] = data });
	}

	static JObject Row(string game, string id, int rank, int oldRank, int points, int oldPoints, bool isMe)
	{
		LeaderboardUser user;
		leaderboardUsers.TryGetValue(game + "/" + id, out user);
		return new JObject
		{
			["fbid"] = user != null && !string.IsNullOrEmpty(user.Fbid) ? user.Fbid : "0",
			["name"] = user != null && !string.IsNullOrEmpty(user.Name) ? user.Name : "Guest " + (id.Length > 6 ? id.Substring(0, 6) : id),
			["rank"] = rank,
			["oldRank"] = oldRank,
			["points"] = points,
			["oldPoints"] = oldPoints,
			["country"] = 0,
			["isMe"] = isMe,
		};
	}

	static JObject LastVersion(Board last, string type, string id)
	{
		var answer = new JObject { ["rank"] = 0, ["points"] = 0, ["reward"] = 0, ["version"] = last == null ? 0 : last.Version };
		if (last == null || !last.Points.ContainsKey(id)) return answer;
		int rank = last.Order(last.Points).IndexOf(id) + 1;
		int[] rewards;
		answer["rank"] = rank;
		answer["points"] = last.Points[id];
		int reward = LeaderboardRewards().TryGetValue(type, out rewards) && rank <= rewards.Length && !last.Rewarded.Contains(id) ? rewards[rank - 1] : 0;
		if (reward > 0) last.Rewarded.Add(id);
		answer["reward"] = reward;
		return answer;
	}

	static Board BoardFor(string game, string type)
	{
		Board board;
		string key = game + "/" + type;
		var now = DateTime.UtcNow;
		if (!boards.TryGetValue(key, out board))
		{
			boards[key] = board = new Board { Daily = type.Contains("daily") };
			board.Version = PeriodNumber(now, board.Daily);
			board.EndsAt = PeriodEnd(now, board.Daily);
		}
		else if (now >= board.EndsAt) Roll(board, now, false);
		return board;
	}

	static void Roll(Board board, DateTime now, bool early)
	{
		var ended = new Board { Daily = board.Daily, Version = board.Version, EndsAt = board.EndsAt };
		foreach (var id in board.Joined.Keys.Where(board.Points.ContainsKey)) ended.Put(id, board.Points[id]);
		board.Last = ended;
		board.Points.Clear();
		board.Joined.Clear();
		board.Version = Math.Max(board.Version + 1, early ? 0 : PeriodNumber(now, board.Daily));
		board.EndsAt = PeriodEnd(now, board.Daily);
	}

	static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	static DateTime PeriodStart(DateTime now, bool daily)
	{
		var day = now.Date;
		return daily ? day : day.AddDays(-(((int)day.DayOfWeek + 6) % 7));
	}

	static DateTime PeriodEnd(DateTime now, bool daily) { return PeriodStart(now, daily).AddDays(daily ? 1 : 7); }

	static int PeriodNumber(DateTime now, bool daily)
	{
		return (int)((PeriodStart(now, daily) - epoch).TotalDays / (daily ? 1 : 7));
	}
}
