/*
 * Tests that drive the tournament flavour's modules through the event bus. Each test starts the
 * modules, takes the provided tournament manager and registers listeners that record the events it
 * raises. PlayRound finishes the local player's current match by publishing the game-finished
 * event that the manager reacts to. The first test walks brackets, draws, the cooldown and a
 * changed opponent count. The second feeds logged quest conditions into the quest manager, flushes
 * them, and claims the rewards once the quests finish.
 */
using System.Collections.Generic;
using System.Linq;
using AlraVex;
using Jalbelio.Events;
using Jalbelio.QuestsV2;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The tournament bracket and the quests it drives, as the tournament flavour's modules run them.</summary>
	public class TournamentRulesTests : World
	{
		/// <summary>Ends the local player's current round with these scores, as the end-of-game manager announces it.</summary>
		internal static ResultType PlayRound(TournamentManager tm, int localScore, int opponentScore)
		{
			// The cast to TournamentModel gives access to GetCurrentUserMatch; the match is read
			// again on every call, so a replayed or later round picks up its own match.
			var match = ((TournamentModel)tm.GetCurrentTournamentModel()).GetCurrentUserMatch();
			match.GetLocalPlayer().gameData.SetPlayerScore(localScore);
			match.GetNonLocalPlayer().gameData.SetPlayerScore(opponentScore);
			// The result is built from the match's two players after their scores are set, so 120
			// against 80 gives Won for the local player, and 90 against 90 gives Draw.
			var result = new EndGameResult(match.GetPlayerList());
			// The manager advances the bracket only on this event; without it the round number
			// would stay where it is.
			EventBus.Instance.Publish(new GameChannel.TheGameHasFinished(result));
			return result.GetResult();
		}

		[Fact]
		public void TheBracketPairsEightPlayersAndOnlyTheRoundWinnersMeetInTheNextRound()
		{
			ModulesTests.StartModules("tournament");
			var tm = (TournamentManager)ModulesTests.Provided<BaseTournamentManager>();
			var ended = new List<bool>();
			var roundEnds = new List<int>();
			EventBus.Instance.AddListener<TournamentChannel.TournamentEnded>(this, e => ended.Add(e.userWon));
			// One entry is collected for each round-end event, and a replayed round adds another
			// entry.
			EventBus.Instance.AddListener<NavigationChannelTournament.TournamentRoundEnd>(this, e => roundEnds.Add(e.lastPlayedRoundNumber));

			tm.StartNewTournament();
			var model = (TournamentModel)tm.GetCurrentTournamentModel();
			Assert.Equal(8, model.GetNumberOfPlayers());
			Assert.Equal(3, model.GetNumberOfRounds());
			Assert.Equal(1, model.GetRoundNumber());
			var round1 = model.GetPlayerMatches(1);
			Assert.Equal(4, round1.Count);
			Assert.Equal(8, round1.SelectMany(m => m.GetPlayerList()).Distinct().Count());
			Assert.Single(round1, m => m.IsLocalPlayerMatch());
			// The local match must be exactly one of the four, so the bracket holds 8 distinct
			// players in 4 matches.
			Assert.Contains(model.GetCurrentUserMatch(), round1.Take(2));   // with quests on, the local player starts in the first half

			Assert.Equal(ResultType.Won, PlayRound(tm, 120, 80));
			Assert.Equal(2, model.GetRoundNumber());
			Assert.All(round1, m => Assert.Contains(m.GetWinner(), m.GetPlayerList()));
			Assert.True(round1.Single(m => m.IsLocalPlayerMatch()).GetWinner().isLocalPlayer);
			var round2 = model.GetPlayerMatches(2);
			Assert.Equal(2, round2.Count);
			// Both sides are sorted by the same hash-code key, so the order of the pairings
			// doesn't matter. Only the four round-1 winners may appear in round 2.
			Assert.Equal(round1.Select(m => m.GetWinner()).OrderBy(p => p.GetHashCode()), round2.SelectMany(m => m.GetPlayerList()).OrderBy(p => p.GetHashCode()));

			// A draw replays the same round.
			Assert.Equal(ResultType.Draw, PlayRound(tm, 90, 90));
			// The round number stays at 2 and no tournament end is raised, so the next PlayRound
			// replays round 2.
			Assert.Equal(2, model.GetRoundNumber());
			Assert.Empty(ended);

			Assert.Equal(ResultType.Won, PlayRound(tm, 100, 60));
			var final = Assert.Single(model.GetPlayerMatches(3));
			Assert.True(final.IsLocalPlayerMatch());
			Assert.False(model.IsFinishedWithFinalePlayed());
			tm.StartCooldown();

			Assert.Equal(ResultType.Won, PlayRound(tm, 130, 20));
			Assert.Equal(3, model.GetRoundNumber());
			Assert.True(final.GetWinner().isLocalPlayer);
			Assert.True(model.IsFinishedWithFinalePlayed());
			Assert.Equal(new[] { true }, ended);
			Assert.Equal(0, tm.GetCooldownSecondsRemained());   // a won tournament clears the cooldown
			// Four rounds were played (1, the drawn 2, the replayed 2, then 3), and each one
			// raised a round end.
			Assert.Equal(new[] { 1, 2, 2, 3 }, roundEnds);

			// Losing a round ends the next tournament there and starts the cooldown.
			tm.StartNewTournament();
			model = (TournamentModel)tm.GetCurrentTournamentModel();
			Assert.Equal(ResultType.Lost, PlayRound(tm, 30, 110));
			Assert.Equal(1, model.GetRoundNumber());
			Assert.Equal(new[] { true, false }, ended);
			int cooldown = ModulesTests.Module<TournamentManagerMHModule>().cooldown_time_seconds_to_wait.AsInt;
			// The one-second lower bound allows for a second ticking by between the loss and the
			// read.
			Assert.InRange(tm.GetCooldownSecondsRemained(), cooldown - 1, cooldown);

			// The opponent count is a module value a split test may change: 3 opponents make a two-round bracket.
			EventBus.Instance.Publish(new Jalbelio.SplitTests.SplitTestChannel.SplitTestDataUpdate(this, new Jalbelio.SplitTests.SplitTestServerData(
				SimpleJSON.JSON.Parse(@"{""data"":[{""slug"":""small"",""res"":[{""n"":""tournamentmanagermhmodule_number_of_opponents"",""v"":""3""}]}]}"))));
			// The split test's opponent count takes effect at the next start: 3 opponents plus the
			// local player give 4 players and 2 rounds, while the default 7 give 8 and 3.
			tm.StartNewTournament();
			model = (TournamentModel)tm.GetCurrentTournamentModel();
			Assert.Equal(4, model.GetNumberOfPlayers());
			Assert.Equal(2, model.GetNumberOfRounds());
			Assert.Equal(ResultType.Won, PlayRound(tm, 120, 80));
			// Winning round 1 of the smaller bracket doesn't end the tournament; only winning the
			// single round-2 match adds true.
			Assert.Equal(new[] { true, false }, ended);
			Assert.Single(model.GetPlayerMatches(2));
			Assert.Equal(ResultType.Won, PlayRound(tm, 120, 80));
			Assert.Equal(new[] { true, false, true }, ended);
		}

		/// <summary>
		/// Quest conditions reach the quest manager as tracking log events, with the label naming
		/// the condition and the value carrying an amount.
		/// </summary>
		static void Log(string category, string action, string label, long value = 0)
		{
			EventBus.Instance.Publish(new TrackingChannel.LogEvent { category = category, action = action, label = label, value = value });
		}

		[Fact]
		public void TournamentEventsAdvanceOpenQuestsWhichFinishAtTheirTarget()
		{
			ModulesTests.StartModules("tournament");
			var tm = (TournamentManager)ModulesTests.Provided<BaseTournamentManager>();
			var qm = ModulesTests.Provided<QuestManager>();
			// The offline provider stands for the quest server: it holds quest_6 (100 cards home) and quest_9 (3 rounds won) as accepted.
			var server = new LocalQuestProvider();
			foreach (var id in new[] { "quest_6", "quest_9" })
				server.currentQuests.Find(q => q.id == id).acceptedAtTimestamp = DateTimeUtil.GetUnixTimestamp() - 60;
			int progressRounds = 0;
			var payouts = new List<string>();
			EventBus.Instance.AddListener<QuestChannel.FinishedUpdateProgressForQuests>(this, e => progressRounds++);
			EventBus.Instance.AddListener<QuestChannel.PayOutRewardForQuest>(this, e => payouts.Add(e.quest.id + " " + e.quest.rewardValue + " " + e.quest.rewardName));

			qm.GetQuestsFromServer(false);
			// Running the engine lets the asynchronous fetch from the provider complete before the
			// accepted quests are read.
			Engine.Run(0.5f);
			Assert.Equal(new[] { "quest_6", "quest_9" }, qm.GetAcceptedQuests().Select(q => q.id));
			// Accepted quests only count progress once they have been marked open.
			qm.UpdateAcceptedQuestsAsOpen(qm.GetQuestsToShow());   // what the quests modal does when it shows them
			Assert.Equal(new[] { "quest_6", "quest_9" }, qm.GetOpenQuests().Select(q => q.id));
			System.Func<string, QuestModel> quest = id => qm.GetAllQuests().Find(q => q.id == id);

			// Outside a tournament round nothing counts.
			Log("Quest", "Condition", "Round won");
			// Nothing is queued because no tournament round is running.
			Assert.Empty(qm.GetQuestEvents());

			tm.StartNewTournament();
			Log("Quest", "Condition", "Round won");
			Log("Quest", "Condition", "Round won");
			Log("Quest", "Condition", "Foundation cards", 40);
			Log("Quest", "Condition", "Tournament won");        // no open quest of that kind
			EventBus.Instance.Publish(new QuestChannel.SendQuestProgressToServer());
			Engine.Run(0.5f);
			// A single send flushes every queued event in one progress update, and the queue is
			// empty afterwards.
			Assert.Equal(1, progressRounds);
			Assert.Empty(qm.GetQuestEvents());
			Assert.Equal(2, quest("quest_9").progress);
			Assert.Equal(40, quest("quest_6").progress);
			Assert.Equal(QuestStatus.Open, quest("quest_9").status);
			// quest_3 was never accepted, so the round wins don't reach it.
			Assert.Equal(0, quest("quest_3").progress);

			Log("Quest", "Condition", "Round won");
			Log("Quest", "Condition", "Foundation cards", 70);
			EventBus.Instance.Publish(new QuestChannel.SendQuestProgressToServer());
			Engine.Run(0.5f);
			foreach (var id in new[] { "quest_6", "quest_9" })
			{
				Assert.True(quest(id).finished);
				Assert.Equal(QuestStatus.Finished, quest(id).status);
				Assert.Equal(quest(id).requiredValue, quest(id).progress);
			}
			Assert.Empty(qm.GetOpenQuests());
			// The finished status is also written to storage, not only kept in memory.
			var stored = QuestStorage.GetQuestsFromStorage(QuestStorage.questStorageKey);
			Assert.Equal(QuestStatus.Finished, stored.Find(q => q.id == "quest_9").status);

			// Claiming pays each finished quest's reward once and offers the quest again.
			qm.ClaimRewardsForFinishedQuests();
			Engine.Run(0.5f);
			// The payouts are sorted because the order in which they are paid is not asserted.
			Assert.Equal(new[] { "quest_6 2 Diamonds", "quest_9 2 Diamonds" }, payouts.OrderBy(p => p));
			Assert.Equal(QuestStatus.Available, quest("quest_9").status);
			// Claiming resets the quest to Available with its progress cleared, so it can be taken
			// again.
			Assert.Equal(0, quest("quest_9").progress);
		}
	}
}
