// The game servers' stand-in, part 3: the quests API (QuestApi). The quests offered are QuestCatalog, by
// default the game's own default set (LocalQuestProvider's, the same ids, events, goals and rewards); the
// progress is kept per game and "cil_id". Get answers every quest with its progress; Accept marks the
// "quests" ids accepted; Update adds the "events" counts ([["round_won",1],...]) to the accepted, unfinished
// quests of that event and answers those; Claim answers the ids of the finished, unclaimed quests and starts
// them afresh (as the game does); Reset starts "quest_id" afresh. Each answer has "time".
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

public static partial class GameServer
{
	class QuestProgress { public long AcceptedAt, FinishedAt, UpdatedAt; public int Progress; public bool Finished, Claimed; }

	static readonly Dictionary<string, Dictionary<string, QuestProgress>> questProgress = new Dictionary<string, Dictionary<string, QuestProgress>>();

	/// <summary>The quests offered: id, event_type, required_value, reward_type, reward_value, difficulty, title, objective.</summary>
	public static List<JObject> QuestCatalog = DefaultQuests();

	static List<JObject> DefaultQuests()
	{
		var quests = new List<JObject>();
		Action<string, string, string, int, int, string, string> add = (id, title, objective, required, reward, eventType, difficulty) =>
			quests.Add(new JObject
			{
				["id"] = id, ["event_type"] = eventType, ["required_value"] = required, ["multiplier"] = 1,
				["reward_type"] = "diamonds", ["reward_value"] = reward, ["difficulty"] = difficulty, ["event_reset_type"] = "none",
				["title"] = new JObject { ["en"] = title }, ["objective"] = new JObject { ["en"] = objective },
			});
		add("quest_1", "Domination", "Win a round by sending all the cards", 1, 2, "win_4k", "easy");
		add("quest_2", "Triple domination", "Win 3 rounds by sending all the cards", 3, 5, "win_4k", "medium");
		add("quest_3", "Big crown", "Win a tournament", 1, 3, "tournament_won", "easy");
		add("quest_4", "Bigger crown", "Win 3 tournament", 3, 7, "tournament_won", "hard");
		add("quest_5", "Biggest crown", "Win 5 tournament", 5, 10, "tournament_won", "hard");
		add("quest_6", "Dealer", "Send 100 cards to the foundations", 100, 2, "cards_sent_to_foundation", "easy");
		add("quest_7", "Double dealer", "Send 200 cards to the foundations", 200, 3, "cards_sent_to_foundation", "medium");
		add("quest_8", "Dealer boss", "Send 500 cards to the foundations", 500, 7, "cards_sent_to_foundation", "medium");
		add("quest_9", "Big winner", "Win 3 rounds", 3, 2, "round_won", "easy");
		add("quest_10", "Bigger winner", "Win 5 rounds", 5, 3, "round_won", "medium");
		add("quest_11", "Biggest winner", "Win 10 rounds", 10, 5, "round_won", "hard");
		add("quest_12", "Grand finale", "Win a round 3 game by sending all the cards", 1, 5, "win_4k_round_3", "medium");
		add("quest_13", "Wizard skills", "Win a round by using Magic", 1, 3, "use_magic_win_round", "medium");
		add("quest_14", "Time traveler", "Use undo in 5 games", 5, 3, "first_undo_in_round", "easy");
		add("quest_15", "Double magic", "Use Magic 2 times", 2, 5, "magic_used", "hard");
		add("quest_16", "Bonus", "Send 50 cards before your opponent", 50, 2, "bonus_cards_sent", "easy");
		add("quest_17", "Large Bonus", "Send 100 cards before your opponent", 100, 3, "bonus_cards_sent", "medium");
		add("quest_18", "Huge Bonus", "Send 300 cards before your opponent", 300, 7, "bonus_cards_sent", "medium");
		return quests;
	}

	static void ClearQuests()
	{
		questProgress.Clear();
		QuestCatalog = DefaultQuests();
	}

	static Reply Quests(string call, Dictionary<string, string> fields)
	{
		string game = Field(fields, "game", "");
		string cil = Field(fields, "cil_id");
		if (string.IsNullOrEmpty(cil)) return Reply.Bad("no cil_id");
		Dictionary<string, QuestProgress> mine;
		if (!questProgress.TryGetValue(game + "/" + cil, out mine)) questProgress[game + "/" + cil] = mine = new Dictionary<string, QuestProgress>();
		Func<string, QuestProgress> of = id => { QuestProgress p; if (!mine.TryGetValue(id, out p)) mine[id] = p = new QuestProgress(); return p; };
		long now = Now();
		var answer = new JObject { ["time"] = now };
		switch (call)
		{
			case "Get":
			{
				var list = new JArray();
				foreach (var quest in QuestCatalog)
				{
					var p = of((string)quest["id"]);
					var item = (JObject)quest.DeepClone();
					item["project"] = game.ToUpperInvariant();
					item["accepted_at"] = p.AcceptedAt;
					item["progress"] = p.Progress;
					item["finished"] = p.Finished;
					item["finished_at"] = p.FinishedAt;
					item["claimed"] = p.Claimed;
					list.Add(item);
				}
				answer["data"] = list;
				return Reply.Json(answer);
			}
			case "Accept":
				foreach (var id in JArray.Parse(Field(fields, "quests", "[]")).Select(t => (string)t))
				{
					if (!QuestCatalog.Any(q => (string)q["id"] == id)) return Reply.Bad("unknown quest " + id);
					of(id).AcceptedAt = of(id).UpdatedAt = now;
				}
				answer["data"] = new JArray();
				return Reply.Json(answer);
			case "Update":
			{
				var updated = new JArray();
				foreach (var ev in JArray.Parse(Field(fields, "events", "[]")).OfType<JArray>())
				{
					string eventType = (string)ev[0];
					int count = (int)ev[1];
					foreach (var quest in QuestCatalog.Where(q => (string)q["event_type"] == eventType))
					{
						var p = of((string)quest["id"]);
						if (p.AcceptedAt == 0 || p.Finished) continue;
						p.Progress = Math.Min((int)quest["required_value"], p.Progress + count);
						if (p.Progress >= (int)quest["required_value"]) { p.Finished = true; p.FinishedAt = now; p.Claimed = false; }
						updated.Add(new JObject { ["id"] = quest["id"], ["updated_at"] = now - p.UpdatedAt, ["progress"] = p.Progress, ["finished"] = p.Finished, ["finished_at"] = p.FinishedAt });
						p.UpdatedAt = now;
					}
				}
				answer["data"] = updated;
				return Reply.Json(answer);
			}
			case "Claim":
			{
				var claimed = new JArray();
				foreach (var quest in QuestCatalog)
				{
					string id = (string)quest["id"];
					QuestProgress p;
					if (!mine.TryGetValue(id, out p) || !p.Finished || p.Claimed) continue;
					mine[id] = new QuestProgress();
					claimed.Add(id);
				}
				answer["data"] = claimed;
				return Reply.Json(answer);
			}
			case "Reset":
			{
				string id = Field(fields, "quest_id", "");
				if (!QuestCatalog.Any(q => (string)q["id"] == id)) return Reply.Bad("unknown quest " + id);
				mine[id] = new QuestProgress();
				answer["data"] = new JArray();
				return Reply.Json(answer);
			}
			default:
				return Reply.Status404;
		}
	}
}
