/*
 * Offline IQuestProvider that imitates the quest server with an in-memory list. The constructor
 * builds eighteen template quests, clones them into currentQuests and announces itself on the
 * sticky provider channel. Each server-style method changes currentQuests directly, by accepting
 * quests, adding progress, or resetting them on claim or reset. Each answers through
 * CallBackWithDelay, which calls back at once or after callBackDelay seconds, passing the current
 * Unix time wherever the callback takes an int. All state lives in this object, so each new
 * provider starts again from the templates.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Jalbelio.CIL;
using Jalbelio.Currencies;
using Jalbelio.Events;
using UnityEngine;

namespace Jalbelio.QuestsV2
{
    public class LocalQuestProvider : IQuestProvider
    {
        /// <summary>
        /// Seconds to wait before answering. A value of zero or less makes every callback run
        /// synchronously, inside the calling method.
        /// </summary>
        public float callBackDelay = 0.1f;
        /// <summary>
        /// Templates built in the constructor; the server-style methods never touch this list.
        /// </summary>
        public List<QuestModel> defaultQuests = new List<QuestModel>();
        /// <summary>
        /// Working set that every server-style method reads and changes. The same list object is
        /// handed to GetQuestsFromServer callbacks.
        /// </summary>
        public List<QuestModel> currentQuests = new List<QuestModel>();

        /// <summary>
        /// The order matters: templates must exist before cloning, and both lists are filled before
        /// the provider is published, because a listener may use it as soon as it receives it.
        /// </summary>
        public LocalQuestProvider()
        {
            CreateDefaultLocalQuests();
            CopyDefaultQuests();

            EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<IQuestProvider>(this));
        }

        public void GetQuestsFromServer(CILManager cil, QuestMHModule module, Action<List<QuestModel>> callback, Action failCallback, bool logQuests = false)
        {
            // Every quest gets the same current Unix time as serverTime; the log flag only adds
            // console output.
            foreach (var quest in currentQuests)
            {
                quest.serverTime = DateTimeUtil.GetUnixTimestamp();

                if (logQuests)
                {
                    Debug.Log("QUEST: " + quest);
                }
            }

            // The callback receives currentQuests itself, not a new list, so changes the receiver
            // makes to these objects persist in the provider.
            CallBackWithDelay(callback, currentQuests);
        }

        public void UpdateQuestsOnServer(CILManager cil, QuestMHModule module, Dictionary<QuestEvent, int> questEvents, Action<List<QuestModel>, int> callback, Action failCallback)
        {
            List<QuestModel> updatedQuests = new List<QuestModel>();

            // Progress is applied only to accepted quests (acceptedAtTimestamp > 0) whose event
            // matches a key. Because a quest has one event and dictionary keys are unique, each
            // quest is added at most once. For example, an accepted quest_6 at 80/100 with
            // cards_sent_to_foundation 50 becomes 130, is clamped to 100 and is marked finished.
            foreach (var questEventKey in questEvents.Keys)
            {
                foreach (var quest in currentQuests)
                {
                    if (quest.questEvent == questEventKey && quest.acceptedAtTimestamp > 0)
                    {
                        quest.progress += questEvents[questEventKey];
                        // Reaching or passing requiredValue clamps progress and marks the quest
                        // finished. A quest that was already finished is clamped again and gets a
                        // new finishedAtTimestamp.
                        if (quest.progress >= quest.requiredValue)
                        {
                            quest.progress = quest.requiredValue;
                            quest.finished = true;
                            quest.finishedAtTimestamp = DateTimeUtil.GetUnixTimestamp();
                            quest.claimed = false;
                        }

                        updatedQuests.Add(quest);
                    }
                }
            }

            // The callback gets only the changed quests plus the current Unix time. The list is
            // empty when nothing matched.
            CallBackWithDelay(callback, updatedQuests, DateTimeUtil.GetUnixTimestamp());
        }

        public void AcceptQuestOnServer(CILManager cil, QuestMHModule module, string questId, Action<string, int> callback, Action failCallback)
        {
            // Only the first quest with a matching id is accepted. When no id matches, neither
            // callback is called.
            foreach (var quest in currentQuests)
            {
                if (quest.id == questId)
                {
                    quest.acceptedAtTimestamp = DateTimeUtil.GetUnixTimestamp();
                    CallBackWithDelay(callback, quest.id, DateTimeUtil.GetUnixTimestamp());
                    break;
                }
            }
        }

        public void ClaimRewardsFromServer(CILManager cil, QuestMHModule module, Action<List<string>, int> callback, Action failCallback)
        {
            List<string> claimedQuestIds = new List<string>();

            // Each finished, unclaimed quest is put back to its unaccepted starting state, with
            // claimed left false, so it can be accepted and completed again. Only the ids of these
            // quests are returned.
            foreach (var quest in currentQuests)
            {
                if (quest.finished && !quest.claimed)
                {
                    quest.progress = 0;
                    quest.claimed = false;
                    quest.finished = false;
                    quest.finishedAtTimestamp = 0;
                    quest.acceptedAtTimestamp = 0;

                    claimedQuestIds.Add(quest.id);
                }
            }

            CallBackWithDelay(callback, claimedQuestIds, DateTimeUtil.GetUnixTimestamp());
        }

        public void ResetQuestOnServer(CILManager cil, QuestMHModule module, string questId, Action<string, int> callback, Action failCallback)
        {
            // Every quest with this id is reset, because the loop does not stop at the first
            // match. The callback runs with the given id whether or not any quest matched.
            foreach (var quest in currentQuests)
            {
                if (quest.id == questId)
                {
                    quest.progress = 0;
                    quest.claimed = false;
                    quest.finished = false;
                    quest.finishedAtTimestamp = 0;
                    quest.acceptedAtTimestamp = 0;
                }
            }

            CallBackWithDelay(callback, questId, DateTimeUtil.GetUnixTimestamp());
        }

        /// <summary>
        /// Delegates to DateTimeUtil; the local provider adds no logic of its own.
        /// </summary>
        public int GetNumberOfResetIntervalsForTimestamps(int lastTime, int newTime, int resetHour)
        {
            return DateTimeUtil.GetNumberOfResetIntervalsForTimestamps(lastTime, newTime, resetHour);
        }

        private void CopyDefaultQuests()
        {
            // Templates go in through Clone, and the server-style methods only ever work on
            // currentQuests.
            foreach (var quest in defaultQuests)
            {
                currentQuests.Add((QuestModel)quest.Clone());
            }
        }

        /// <summary>
        /// With a positive delay, the callback runs after callBackDelay seconds through a DOTween
        /// sequence, so the calling method returns first. Otherwise it runs before the caller
        /// returns.
        /// </summary>
        private void CallBackWithDelay(Action<List<QuestModel>> callback, List<QuestModel> callbackParam)
        {
            if (callBackDelay > 0)
            {
                DG.Tweening.Sequence seq = DOTween.Sequence();
                seq.AppendInterval(callBackDelay);
                seq.AppendCallback(() =>
                {
                    callback(callbackParam);
                });
                seq.Play();
            }
            else
            {
                callback(callbackParam);
            }
        }

        /// <summary>
        /// Same pattern for two-argument callbacks. The int is taken when this is called, so the
        /// timestamp reflects when the answer was scheduled, not when it fires.
        /// </summary>
        private void CallBackWithDelay(Action<List<QuestModel>, int> callback, List<QuestModel> callbackParam_0, int callbackParam_1)
        {
            if (callBackDelay > 0)
            {
                DG.Tweening.Sequence seq = DOTween.Sequence();
                seq.AppendInterval(callBackDelay);
                seq.AppendCallback(() =>
                {
                    callback(callbackParam_0, callbackParam_1);
                });
                seq.Play();
            }
            else
            {
                callback(callbackParam_0, callbackParam_1);
            }
        }

        /// <summary>
        /// Same pattern for the id-and-time callbacks used by accept and reset.
        /// </summary>
        private void CallBackWithDelay(Action<string, int> callback, string callbackParam_0, int callbackParam_1)
        {
            if (callBackDelay > 0)
            {
                DG.Tweening.Sequence seq = DOTween.Sequence();
                seq.AppendInterval(callBackDelay);
                seq.AppendCallback(() =>
                {
                    callback(callbackParam_0, callbackParam_1);
                });
                seq.Play();
            }
            else
            {
                callback(callbackParam_0, callbackParam_1);
            }
        }

        /// <summary>
        /// Same pattern for claims. The list is captured by reference, so changes to its contents
        /// before the sequence fires are visible to the callback.
        /// </summary>
        private void CallBackWithDelay(Action<List<string>, int> callback, List<string> callbackParam_0, int callbackParam_1)
        {
            if (callBackDelay > 0)
            {
                DG.Tweening.Sequence seq = DOTween.Sequence();
                seq.AppendInterval(callBackDelay);
                seq.AppendCallback(() =>
                {
                    callback(callbackParam_0, callbackParam_1);
                });
                seq.Play();
            }
            else
            {
                callback(callbackParam_0, callbackParam_1);
            }
        }

        /// <summary>
        /// Each quest after the first is a Clone of the one before it with some fields reassigned.
        /// Fields a step does not set are left as Clone returns them. Only quest_1 sets the
        /// project, reward currency, multiplier, reset type and the progress and timestamp fields.
        /// </summary>
        private void CreateDefaultLocalQuests()
        {
            // Replaces the list from the field initializer, so calling this again discards any
            // earlier templates.
            defaultQuests = new List<QuestModel>();

            QuestModel question = new QuestModel();
            question.project = "CHA1";
            question.rewardName = CurrencyName.Diamonds;
            question.rewardValue = 2;
            question.questEvent = QuestEvent.win_4k;
            question.multiplier = 1;
            question.requiredValue = 1;
            question.difficulty = QuestDifficulty.Easy;
            question.questResetType = "none";
            question.title = "Domination";
            question.objective = "Win a round by sending all the cards";
            question.id = "quest_1";
            question.acceptedAtTimestamp = 0;
            question.progress = 0;
            question.finished = false;
            question.finishedAtTimestamp = 0;
            question.claimed = false;

            defaultQuests.Add(question);

            // quest_2 sets no questEvent, so it keeps what Clone carries over from quest_1.
            question = (QuestModel)(question.Clone());
            question.id = "quest_2";
            question.title = "Triple domination";
            question.objective = "Win 3 rounds by sending all the cards";
            question.difficulty = QuestDifficulty.Medium;
            question.requiredValue = 3;
            question.rewardValue = 5;

            defaultQuests.Add(question);

            question = (QuestModel)(question.Clone());
            question.id = "quest_3";
            question.title = "Big crown";
            question.objective = "Win a tournament";
            question.difficulty = QuestDifficulty.Easy;
            question.requiredValue = 1;
            question.rewardValue = 3;
            question.questEvent = QuestEvent.tournament_won;

            defaultQuests.Add(question);

            question = (QuestModel)(question.Clone());
            question.id = "quest_4";
            question.title = "Bigger crown";
            question.objective = "Win 3 tournament";
            question.difficulty = QuestDifficulty.Hard;
            question.requiredValue = 3;
            question.rewardValue = 7;
            question.questEvent = QuestEvent.tournament_won;

            defaultQuests.Add(question);

            question = (QuestModel)(question.Clone());
            question.id = "quest_5";
            question.title = "Biggest crown";
            question.objective = "Win 5 tournament";
            question.difficulty = QuestDifficulty.Hard;
            question.requiredValue = 5;
            question.rewardValue = 10;
            question.questEvent = QuestEvent.tournament_won;

            defaultQuests.Add(question);

            question = (QuestModel)(question.Clone());
            question.id = "quest_6";
            question.title = "Dealer";
            question.objective = "Send 100 cards to the foundations";
            question.difficulty = QuestDifficulty.Easy;
            // requiredValue is the target that UpdateQuestsOnServer clamps progress to. The
            // objective text states the same number separately and is not derived from it.
            question.requiredValue = 100;
            question.rewardValue = 2;
            question.questEvent = QuestEvent.cards_sent_to_foundation;

            defaultQuests.Add(question);

            question = (QuestModel)(question.Clone());
            question.id = "quest_7";
            question.title = "Double dealer";
            question.objective = "Send 200 cards to the foundations";
            question.difficulty = QuestDifficulty.Medium;
            question.requiredValue = 200;
            question.rewardValue = 3;
            question.questEvent = QuestEvent.cards_sent_to_foundation;

            defaultQuests.Add(question);

            question = (QuestModel)(question.Clone());
            question.id = "quest_8";
            question.title = "Dealer boss";
            question.objective = "Send 500 cards to the foundations";
            question.difficulty = QuestDifficulty.Medium;
            question.requiredValue = 500;
            question.rewardValue = 7;
            question.questEvent = QuestEvent.cards_sent_to_foundation;

            defaultQuests.Add(question);

            // From here on, each quest changes its questEvent only when its group changes. Quests
            // in the same group differ only in id, text, difficulty, target and reward.
            question = (QuestModel)(question.Clone());
            question.id = "quest_9";
            question.title = "Big winner";
            question.objective = "Win 3 rounds";
            question.difficulty = QuestDifficulty.Easy;
            question.requiredValue = 3;
            question.rewardValue = 2;
            question.questEvent = QuestEvent.round_won;

            defaultQuests.Add(question);

            question = (QuestModel)(question.Clone());
            question.id = "quest_10";
            question.title = "Bigger winner";
            question.objective = "Win 5 rounds";
            question.difficulty = QuestDifficulty.Medium;
            question.requiredValue = 5;
            question.rewardValue = 3;
            question.questEvent = QuestEvent.round_won;

            defaultQuests.Add(question);

            question = (QuestModel)(question.Clone());
            question.id = "quest_11";
            question.title = "Biggest winner";
            question.objective = "Win 10 rounds";
            question.difficulty = QuestDifficulty.Hard;
            question.requiredValue = 10;
            question.rewardValue = 5;
            question.questEvent = QuestEvent.round_won;

            defaultQuests.Add(question);

            question = (QuestModel)(question.Clone());
            question.id = "quest_12";
            question.title = "Grand finale";
            question.objective = "Win a round 3 game by sending all the cards";
            question.difficulty = QuestDifficulty.Medium;
            question.requiredValue = 1;
            question.rewardValue = 5;
            question.questEvent = QuestEvent.win_4k_round_3;

            defaultQuests.Add(question);

            question = (QuestModel)(question.Clone());
            question.id = "quest_13";
            question.title = "Wizard skills";
            question.objective = "Win a round by using Magic";
            question.difficulty = QuestDifficulty.Medium;
            question.requiredValue = 1;
            question.rewardValue = 3;
            question.questEvent = QuestEvent.use_magic_win_round;

            defaultQuests.Add(question);

            question = (QuestModel)(question.Clone());
            question.id = "quest_14";
            question.title = "Time traveler";
            question.objective = "Use undo in 5 games";
            question.difficulty = QuestDifficulty.Easy;
            question.requiredValue = 5;
            question.rewardValue = 3;
            question.questEvent = QuestEvent.first_undo_in_round;

            defaultQuests.Add(question);

            question = (QuestModel)(question.Clone());
            question.id = "quest_15";
            question.title = "Double magic";
            question.objective = "Use Magic 2 times";
            question.difficulty = QuestDifficulty.Hard;
            question.requiredValue = 2;
            question.rewardValue = 5;
            question.questEvent = QuestEvent.magic_used;

            defaultQuests.Add(question);

            question = (QuestModel)(question.Clone());
            question.id = "quest_16";
            question.title = "Bonus";
            question.objective = "Send 50 cards before your opponent";
            question.difficulty = QuestDifficulty.Easy;
            question.requiredValue = 50;
            question.rewardValue = 2;
            question.questEvent = QuestEvent.bonus_cards_sent;

            defaultQuests.Add(question);

            question = (QuestModel)(question.Clone());
            question.id = "quest_17";
            question.title = "Large Bonus";
            question.objective = "Send 100 cards before your opponent";
            question.difficulty = QuestDifficulty.Medium;
            question.requiredValue = 100;
            question.rewardValue = 3;
            question.questEvent = QuestEvent.bonus_cards_sent;

            defaultQuests.Add(question);

            question = (QuestModel)(question.Clone());
            question.id = "quest_18";
            question.title = "Huge Bonus";
            question.objective = "Send 300 cards before your opponent";
            question.difficulty = QuestDifficulty.Medium;
            question.requiredValue = 300;
            question.rewardValue = 7;
            question.questEvent = QuestEvent.bonus_cards_sent;

            // quest_18 is the last one added, which leaves eighteen templates for
            // CopyDefaultQuests to clone.
            defaultQuests.Add(question);
        }
    }
}
