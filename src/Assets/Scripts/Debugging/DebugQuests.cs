/*
 * Registers a set of named debug actions for the quest system, but only in development builds.
 * Start gets the QuestManager through a listener on the event bus. If the manager is set by the
 * time the listener is added, Start calls AddDebug, which publishes one AddDebugFunction event per
 * action; otherwise the component disables itself. Most actions are closures over questsManager
 * that read or change it only when invoked. A few go straight to QuestStorage instead. The actions
 * fall into three groups: flag and time-source switches, log dumps of quest lists, and direct
 * changes to quest progress or rewards.
 */
using Jalbelio.CIL;
using Jalbelio.Events;
using Jalbelio.QuestsV2;
using UnityEngine;

public class DebugQuests : Jalbelio.Base.MHMonoBehaviour
{
    /// <summary>
    /// Set only by the provider listener in Start. It stays null in release builds, or when no
    /// manager was delivered in time, and in both cases no actions are registered.
    /// </summary>
    private QuestManager questsManager;

    /// <summary>
    /// Hides the base Start. In a release build it returns before base.Start runs, so the base
    /// setup is skipped as well, and the component stays enabled but does nothing.
    /// </summary>
    new private void Start()
    {
        if (UnityEngine.Debug.isDebugBuild == false)
            return;
        base.Start();

        // The listener assigns questsManager whenever the event is delivered. Nothing else sets
        // the field before the check below, so the check only sees a value if delivery happened
        // during this AddListener call.
        EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<QuestManager>>(this, (ev) =>
        {
            questsManager = ev.instance;
        }
        );

        // AddDebug is called only from here, so the actions are registered at most once per Start
        // and are not added if a manager arrives later.
        if(questsManager != null)
        {
            AddDebug();
        }
        else
        {
            // Disabling stops Unity updates for this component; the bus listener added above is
            // not removed.
            enabled = false;
        }
    }

    /// <summary>
    /// Each Publish hands the bus a name and a parameterless function. The functions run later,
    /// when whatever handles AddDebugFunction invokes them, and only then dereference
    /// questsManager.
    /// </summary>
    protected void AddDebug()
    {
        // Every registration in this method goes through the base class eventBus field, while the
        // actions themselves use EventBus.Instance where they publish.
        eventBus.Publish(new DebugChannel.AddDebugFunction()
        {
            name = "Quests/Set CilStartingQuests TRUE",
            function = () =>
            {
                // Stores the flag as the string form of the bool ("True" here, "False" in the next
                // action) under the manager's key. Both flag actions pass true as the third
                // argument.
                EventBus.Instance.Publish(new CilEventChannel.CustomDataUpdated(questsManager.didAcceptStartingQuestsKey, true.ToString(), true));
            }
        });

        eventBus.Publish(new DebugChannel.AddDebugFunction()
        {
            name = "Quests/Set CilStartingQuests FALSE",
            function = () =>
            {
                EventBus.Instance.Publish(new CilEventChannel.CustomDataUpdated(questsManager.didAcceptStartingQuestsKey, false.ToString(), true));
            }
        });

        eventBus.Publish(new DebugChannel.AddDebugFunction()
        {
            name = "Quests/Time/Use LOCAL Time",
            function = () =>
            {
                UnityEngine.Debug.Log("QuestsV2 use LOCAL time! getting quests again... ");
                // The static flag is set first, so it is already in effect when
                // UpdateQuestsToUseLocalTime runs. The flag is shared by every user of
                // QuestStorage.
                QuestStorage.UseLocalTimestamp = true;
                questsManager.UpdateQuestsToUseLocalTime();
            }
        });

        eventBus.Publish(new DebugChannel.AddDebugFunction()
        {
            name = "Quests/Time/Use SERVER Time",
            function = () =>
            {
                UnityEngine.Debug.Log("QuestsV2 use SERVER time! getting quests again... ");
                // Only the static flag changes here; unlike the LOCAL action, no manager method is
                // called.
                QuestStorage.UseLocalTimestamp = false;
            }
        });

        eventBus.Publish(new DebugChannel.AddDebugFunction()
        {
            name = "Quests/Time/Print Time until next reset",
            function = () =>
            {
                // A timestamp of zero or less is treated as having no date information. Otherwise
                // the reset hour is read from the quest module's config as an int.
                if (questsManager.newStartTimeStamp > 0)
                {
                    DateTimeUtil.GetTimeUntilNextReset(questsManager.newStartTimeStamp, GetMHModule<QuestMHModule>().quests_reset_hour.AsInt);
                }
                else
                {
                    UnityEngine.Debug.Log("NO quests date information available!");
                }
            }
        });

        eventBus.Publish(new DebugChannel.AddDebugFunction()
        {
            name = "Quests/Print ACCEPTED Quests",
            function = () =>
            {
                // Each print action logs one line per quest using the quest's ToString, or a
                // single message when the list is empty.
                var acceptedQuests = questsManager.GetAcceptedQuests();

                if (acceptedQuests.Count > 0)
                {
                    foreach (var quest in acceptedQuests)
                    {
                        UnityEngine.Debug.Log("AcceptedQuest: " + quest.ToString());
                    }
                }
                else
                {
                    UnityEngine.Debug.Log("NO accepted quests!");
                }
            }
        });

        eventBus.Publish(new DebugChannel.AddDebugFunction()
        {
            name = "Quests/Print OPEN Quests",
            function = () =>
            {
                var openQuests = questsManager.GetOpenQuests();

                if (openQuests.Count > 0)
                {
                    foreach (var quest in openQuests)
                    {
                        UnityEngine.Debug.Log("OpenQuest: " + quest.ToString());
                    }
                }
                else
                {
                    UnityEngine.Debug.Log("NO open quests!");
                }
            }
        });

        eventBus.Publish(new DebugChannel.AddDebugFunction()
        {
            name = "Quests/Print LOCAL Quests",
            function = () =>
            {
                // Reads device storage directly by literal key, bypassing the manager, so it shows
                // what was saved rather than what the manager currently holds.
                var quests = QuestStorage.GetQuestsFromStorage("questsLocalStorageKey");

                if (quests.Count > 0)
                {
                    foreach (var quest in quests)
                    {
                        UnityEngine.Debug.Log("LocalQuest: " + quest.ToString());
                    }
                }
                else
                {
                    UnityEngine.Debug.Log("NO quests saved on device!");
                }
            }
        });

        eventBus.Publish(new DebugChannel.AddDebugFunction()
        {
            name = "Quests/Print NOT CLAIMED Quests",
            function = () =>
            {
                // Same as the LOCAL dump, but reads the storage key for quests that were not
                // claimed.
                var quests = QuestStorage.GetQuestsFromStorage("notClaimedQuestsLocalStorageKey");

                if (quests.Count > 0)
                {
                    foreach (var quest in quests)
                    {
                        UnityEngine.Debug.Log("NotClaimedQuest: " + quest.ToString());
                    }
                }
                else
                {
                    UnityEngine.Debug.Log("NO not claimed quests saved on device!");
                }
            }
        });

        eventBus.Publish(new DebugChannel.AddDebugFunction()
        {
            name = "Quests/Print ALL Quests",
            function = () =>
            {
                var quests = questsManager.GetAllQuests();

                if (quests.Count > 0)
                {
                    foreach (var quest in quests)
                    {
                        UnityEngine.Debug.Log("Quest: " + quest.ToString());
                    }
                }
                else
                {
                    UnityEngine.Debug.Log("NO quests in manager!");
                }
            }
        });

        eventBus.Publish(new DebugChannel.AddDebugFunction()
        {
            name = "Quests/Print FINISHED Quests",
            function = () =>
            {
                // Reuses the full quest list and filters it, rather than asking the manager for
                // finished quests.
                var quests = questsManager.GetAllQuests();

                if (quests.Count > 0)
                {
                    bool foundFinishedQuest = false;
                    foreach (var quest in quests)
                    {
                        // A quest counts only if its finished flag is set and its finish timestamp
                        // is positive. The bool tracks whether any quest matched, so the empty
                        // message is logged once, after the loop.
                        if(quest.finished && quest.finishedAtTimestamp > 0)
                        {
                            UnityEngine.Debug.Log("FinishedQuest: " + quest.ToString());
                            foundFinishedQuest = true;
                        }
                    }

                    if(!foundFinishedQuest)
                    {
                        UnityEngine.Debug.Log("NO finished quests!");
                    }
                }
                else
                {
                    UnityEngine.Debug.Log("NO quests in manager!");
                }
            }
        });

        eventBus.Publish(new DebugChannel.AddDebugFunction()
        {
            name = "Quests/Claim Rwards",
            function = () =>
            {
                questsManager.ClaimRewardsForFinishedQuests(true);
            }
        });

        eventBus.Publish(new DebugChannel.AddDebugFunction()
        {
            name = "Quests/Finish First Quest",
            function = () =>
            {
                var quests = questsManager.GetAllQuests();

                // The all-quests check runs first, so an empty manager gets its own message. After
                // that, the first open quest in list order is finished by its id.
                if (quests.Count > 0)
                {
                    var openQuests = questsManager.GetOpenQuests();

                    if(openQuests.Count > 0)
                    {
                        questsManager.FinishQuest(openQuests[0].id);
                    }
                    else
                    {
                        UnityEngine.Debug.Log("NO accepted quests to finish!");
                    }
                }
                else
                {
                    UnityEngine.Debug.Log("NO quests in manager!");
                }
            }
        });

        eventBus.Publish(new DebugChannel.AddDebugFunction()
        {
            name = "Quests/Print Quest Events",
            function = () =>
            {
              // The events are a map keyed by event. Each key is logged together with its stored
              // value.
              var questEvents = questsManager.GetQuestEvents();

                if (questEvents.Count > 0)
                {
                    foreach (var questEventKey in questEvents.Keys)
                    {
                        UnityEngine.Debug.Log("QuestEvent: " + questEventKey + " + " + questEvents[questEventKey]);
                    }
                }
                else
                {
                    UnityEngine.Debug.Log("NO quest events!");
                }
            }
        });

        eventBus.Publish(new DebugChannel.AddDebugFunction()
        {
            name = "Quests/SHOW Other Quests",
            function = () =>
            {
                // Calls ShowQuestBatch with no arguments; this action does not change any quest
                // data itself.
                questsManager.ShowQuestBatch();
            }
        });

        eventBus.Publish(new DebugChannel.AddDebugFunction()
        {
            name = "Quests/Events/Win_4k +1",
            function = () =>
            {
                // Each event action adds a fixed amount through UpdateProgressForQuest, always
                // with the third argument true. The amount is 1 for most events and 50 for the two
                // card-count events.
                questsManager.UpdateProgressForQuest(QuestEvent.win_4k, 1, true);
            }
        });

        eventBus.Publish(new DebugChannel.AddDebugFunction()
        {
            name = "Quests/Events/Tournament_won +1",
            function = () =>
            {
                questsManager.UpdateProgressForQuest(QuestEvent.tournament_won, 1, true);
            }
        });

        eventBus.Publish(new DebugChannel.AddDebugFunction()
        {
            name = "Quests/Events/Cards_sent_to_foundation +50",
            function = () =>
            {
                questsManager.UpdateProgressForQuest(QuestEvent.cards_sent_to_foundation, 50, true);
            }
        });

        eventBus.Publish(new DebugChannel.AddDebugFunction()
        {
            name = "Quests/Events/Round_won +1",
            function = () =>
            {
                questsManager.UpdateProgressForQuest(QuestEvent.round_won, 1, true);
            }
        });

        eventBus.Publish(new DebugChannel.AddDebugFunction()
        {
            name = "Quests/Events/Win_4k_round_3 +1",
            function = () =>
            {
                questsManager.UpdateProgressForQuest(QuestEvent.win_4k_round_3, 1, true);
            }
        });

        eventBus.Publish(new DebugChannel.AddDebugFunction()
        {
            name = "Quests/Events/Use_magic_win_round +1",
            function = () =>
            {
                questsManager.UpdateProgressForQuest(QuestEvent.use_magic_win_round, 1, true);
            }
        });

        eventBus.Publish(new DebugChannel.AddDebugFunction()
        {
            name = "Quests/Events/First_undo_in_round +1",
            function = () =>
            {
                questsManager.UpdateProgressForQuest(QuestEvent.first_undo_in_round, 1, true);
            }
        });

        eventBus.Publish(new DebugChannel.AddDebugFunction()
        {
            name = "Quests/Events/Magic_used +1",
            function = () =>
            {
                questsManager.UpdateProgressForQuest(QuestEvent.magic_used, 1, true);
            }
        });

        eventBus.Publish(new DebugChannel.AddDebugFunction()
        {
            name = "Quests/Events/Bonus_cards_sent +50",
            function = () =>
            {
                questsManager.UpdateProgressForQuest(QuestEvent.bonus_cards_sent, 50, true);
            }
        });

        eventBus.Publish(new DebugChannel.AddDebugFunction()
        {
            name = "Quests/Events/* UpdateQuestsOnServer",
            function = () =>
            {
                // Calls the manager's server update directly; unlike the event actions, it adds no
                // progress of its own.
                questsManager.UpdateQuestsOnServer();
            }
        });
    }
}
