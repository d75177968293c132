/*
 * Keeps the player's quests in step with a quest server and with local storage, and turns game
 * events into quest progress. The quest provider, CIL manager, tournament manager and stats
 * manager arrive through event-bus listeners, so the methods that use them depend on those events
 * having fired first. Every server call shares one isRequestRunning flag: a call made while
 * another is in flight is logged and dropped, not queued, and a failed call empties questList and
 * zeroes both start timestamps. Each success handler reloads the stored list, edits it, saves it
 * back, publishes QuestsUpdated and passes the response time to UpdateAllQuestsServerTime, which
 * either stamps every quest with that time or refetches when a reset interval has passed. Progress
 * counts collect in questEvents and reach the server only when UpdateQuestsOnServer runs, which a
 * SendQuestProgressToServer event or FinishQuest triggers.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using Jalbelio.Events;
using Jalbelio.CIL;
using Jalbelio.Base;
using Jalbelio.Currencies;

namespace Jalbelio.QuestsV2
{
    /// <summary>
    /// Holds the live quest list and the progress counts not yet sent; the constructor registers
    /// all listeners and then publishes the instance on the event bus.
    /// </summary>
    public class QuestManager : MHObject
    {
        /// <summary>
        /// Progress waiting to be sent, as a summed count per quest event; UpdateProgressForQuest
        /// and FinishQuest write to it, and a successful UpdateQuestsOnServer clears it.
        /// </summary>
        Dictionary<QuestEvent, int> questEvents;
        /// <summary>
        /// Each successful server handler replaces this with the list it has just saved under the
        /// storage key, and AfterRequestFailed empties it in place.
        /// </summary>
        List<QuestModel> questList;
        /// <summary>
        /// Supplies the tuning values read here: max_active_quests, quests_reset_hour,
        /// seconds_in_background_to_update, number_of_quests_given_at_reset and
        /// active_quests_at_fresh_install.
        /// </summary>
        QuestMHModule module;
        /// <summary>
        /// Set only when a provider is published on the sticky channel; every server request goes
        /// through it.
        /// </summary>
        IQuestProvider questApi;
        CILManager cil;
        /// <summary>
        /// Checked only when it is an AlraVex.TournamentManager; with any other type, or null, the
        /// tournament-round checks in UpdateProgressForQuest and AcceptQuestsAtFreshInstall take
        /// different paths (see those methods).
        /// </summary>
        AlraVex.BaseTournamentManager tournamentManager;
        StatsManager statsManager;
        /// <summary>
        /// Recreated each time a random quest is picked.
        /// </summary>
        Shuffler<QuestModel> shuffler;

        /// <summary>
        /// Server time of the batch the quests were last stamped with; 0 means unknown, and
        /// IsFreshUpdate and UpdateAllQuestsServerTime treat it that way.
        /// </summary>
        public int lastStartTimeStamp;
        /// <summary>
        /// Server time of the most recently fetched batch; AcceptQuests copies it into
        /// lastStartTimeStamp.
        /// </summary>
        public int newStartTimeStamp;
        /// <summary>
        /// Single-flight guard shared by every request method; the success lambdas and
        /// AfterRequestFailed clear it.
        /// </summary>
        bool isRequestRunning;
        /// <summary>
        /// Set and cleared only around UpdateQuestsOnServer, so IsUpdateRequestRunning reports on
        /// progress uploads only.
        /// </summary>
        bool isUpdateRequestRunning;
        /// <summary>
        /// This flag and the next two are read and reset together by DidQuestsChanged.
        /// </summary>
        bool didFinishAnyQuest;
        bool didMadeProgresForAnyQyest;
        bool didReceiveNewQuests;
        /// <summary>
        /// Key into the CIL document's custom data fields, set in the constructor and read by
        /// DidAccepStartingQuests.
        /// </summary>
        public string didAcceptStartingQuestsKey;
        /// <summary>
        /// Key under which UpdateLocalQuestAfterAccept publishes the accept time and
        /// GetLastAcceptedQuestTimeStamp reads it back.
        /// </summary>
        public string lastAcceptedQuestTimeStampKey;
        /// <summary>
        /// Paging cursor for ShowQuestBatch: the last quest included in the previous batch, or null
        /// to start from the top.
        /// </summary>
        QuestModel lastShownQuest;

        /// <summary>
        /// Keys are either "category|action" or "category|action|label" of a tracking event;
        /// AtLoggedEvent tests both forms against each key.
        /// </summary>
        Dictionary<string, QuestEvent> eventToLocalQuestEvent = new Dictionary<string, QuestEvent>{
            { "Magic|Magic", QuestEvent.magic_used},
            { "Game|Win 4k", QuestEvent.win_4k},
            { "Game|Win 4k|Round 3", QuestEvent.win_4k_round_3},
            { "Quest|Condition|Foundation cards", QuestEvent.cards_sent_to_foundation},
            { "Quest|Condition|Win magic round", QuestEvent.use_magic_win_round},
            { "Quest|Condition|First undo in round", QuestEvent.first_undo_in_round},
            { "Quest|Condition|Round won", QuestEvent.round_won},
            { "Quest|Condition|Tournament won", QuestEvent.tournament_won},
            { "Quest|Condition|Bonus cards sent", QuestEvent.bonus_cards_sent},

        };

        /// <summary>
        /// The quest provider listener is attached before the other listeners and before the
        /// collections are created; the instance is published last.
        /// </summary>
        public QuestManager(QuestMHModule questModule)
        {
            didAcceptStartingQuestsKey = "did_accept_starting_quests";
            lastAcceptedQuestTimeStampKey = "last_accepted_quest_timestamp";
            module = questModule;
            // questApi stays null until a provider instance is published on this channel.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<IQuestProvider>>(this, delegate (StickyChannel.ProviderRequestAsync<IQuestProvider> e)
            {
                questApi = e.instance;
            });
            AttachListeners();
            questEvents = new Dictionary<QuestEvent, int>();
            questList = new List<QuestModel>();

            // Makes this manager available to any listener of the sticky QuestManager channel.
            EventBus.Instance.Publish<StickyChannel.ProviderRequestAsync<QuestManager>>(new StickyChannel.ProviderRequestAsync<QuestManager>(this));
        }

        /// <summary>
        /// Wires the dependency setters and the game, app and tracking events that drive fetching,
        /// progress and acceptance.
        /// </summary>
        public void AttachListeners()
        {
            // Always takes the newest CIL manager, but fetches only for server-originated updates
            // and only while no quests are loaded.
            EventBus.Instance.AddListener<CilEventChannel.DocumentUpdate>(this, delegate (CilEventChannel.DocumentUpdate ev)
            {
                cil = ev.cilManager;
                if (ev.updateFromServer)
                {
                    if (questList == null || questList.Count == 0)
                    {
                        GetQuestsFromServer();
                    }
                }
            });

            // Acts only when quests are already stored; it wipes the stored list and timestamps,
            // so the refetch's merge sees no local quests and takes the initial-start branch.
            EventBus.Instance.AddListener<CilEventChannel.NewIdentity>(this, delegate (CilEventChannel.NewIdentity ev)
            {
                if (QuestStorage.GetQuestsFromStorage("questsLocalStorageKey").Count > 0)
                {
                    cil = ev.cilManager;
                    // Forced false so a request still flagged from the previous identity cannot
                    // block the refetch below.
                    isRequestRunning = false;
                    lastStartTimeStamp = 0;
                    newStartTimeStamp = 0;

                    questList = new List<QuestModel>();
                    QuestStorage.SaveQuestsOnStorage(questList, "questsLocalStorageKey");

                    GetQuestsFromServer();
                }
            });

            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<AlraVex.BaseTournamentManager>>(this, delegate (StickyChannel.ProviderRequestAsync<AlraVex.BaseTournamentManager> ev)
            {
                tournamentManager = ev.instance;
            });

            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<StatsManager>>(this, delegate (StickyChannel.ProviderRequestAsync<StatsManager> e)
            {
                statsManager = e.instance;
            });

            // Removal of claimed rewards from the stored not-claimed list comes through this
            // event.
            EventBus.Instance.AddListener<QuestChannel.RemoveNotClaimedQuest>(this, AtRemoveNotClaimedQuest);
            EventBus.Instance.AddListener<QuestChannel.SendQuestProgressToServer>(this, AtSendQuestProgressToServer);
            EventBus.Instance.AddListener<TrackingChannel.LogEvent>(this, AtLoggedEvent);
            EventBus.Instance.AddListener<ApplicationChannel.ApplicationResumed>(this, AtApplicationResume);
            EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
            EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);
        }

        /// <summary>
        /// Removes every stored not-claimed entry with the event's quest id and republishes
        /// questList, which this handler leaves unchanged, so listeners refresh.
        /// </summary>
        void AtRemoveNotClaimedQuest(QuestChannel.RemoveNotClaimedQuest e)
        {
            List<QuestModel> notClaimedQuests = QuestStorage.GetQuestsFromStorage("notClaimedQuestsLocalStorageKey");
            notClaimedQuests.RemoveAll(q => q.id == e.quest.id);
            QuestStorage.SaveQuestsOnStorage(notClaimedQuests, "notClaimedQuestsLocalStorageKey");
            EventBus.Instance.Publish<QuestChannel.QuestsUpdated>(new QuestChannel.QuestsUpdated(questList));
        }

        /// <summary>
        /// Uploads only while at least one quest is Open; UpdateQuestsOnServer then also skips if
        /// nothing is pending.
        /// </summary>
        void AtSendQuestProgressToServer(QuestChannel.SendQuestProgressToServer e)
        {
            if (GetOpenQuests().Count > 0)
            {
                UpdateQuestsOnServer();
            }
        }

        /// <summary>
        /// Refetches only when the pause is strictly longer than the configured seconds; a pause of
        /// exactly that length does not refetch.
        /// </summary>
        void AtApplicationResume(ApplicationChannel.ApplicationResumed e)
        {
            if (e.secondsPaused > module.seconds_in_background_to_update.AsInt)
            {
                GetQuestsFromServer();
            }
        }

        /// <summary>
        /// Example: category "Game", action "Win 4k", label "Round 3" matches both "Game|Win 4k"
        /// (first form) and "Game|Win 4k|Round 3" (second form), so win_4k and win_4k_round_3 each
        /// get progress.
        /// </summary>
        protected void AtLoggedEvent(TrackingChannel.LogEvent e)
        {
            foreach (string eventConditionKey in eventToLocalQuestEvent.Keys)
            {
                if (eventConditionKey == e.category + "|" + e.action || eventConditionKey == e.category + "|" + e.action + "|" + e.label)
                {
                    // Mathf.Max makes a value of 0 or below count as one event; a value of 3
                    // counts as 3.
                    UpdateProgressForQuest(eventToLocalQuestEvent[eventConditionKey], (int)Mathf.Max(1f, (float)e.value), false);
                }
            }
        }

        /// <summary>
        /// Fetches only when nothing is loaded, so starting a game with quests already present
        /// makes no request.
        /// </summary>
        void AtStartGame(GameChannel.StartGame e)
        {
            if (questList == null || questList.Count == 0)
            {
                GetQuestsFromServer();
            }
        }

        /// <summary>
        /// Starting quests are given just before a game stops; AcceptQuestsAtFreshInstall applies
        /// its own round and state checks.
        /// </summary>
        void AtBeforeStopGame(GameChannel.BeforeStopGame e)
        {
            AcceptQuestsAtFreshInstall();
        }

        #region PUBLIC METHODS 
        /// <summary>
        /// Accepts quests one per reset interval, recursing from each accept's success callback
        /// until the active count reaches max_active_quests or the intervals run out. Example with
        /// max 3, no active quests and 2 intervals: the first pick is medium/hard (three slots
        /// free), the count becomes 1 and intervals 1, so the next pick is from all available
        /// quests; then intervals are 0 and it stops.
        /// </summary>
        public void AcceptQuests(int numberOfResetIntervals)
        {
            // Runs on every recursion, so after accepting, later interval checks measure from the
            // fetched batch's time.
            lastStartTimeStamp = newStartTimeStamp;

            // Recounted on every call; UpdateLocalQuestAfterAccept has already replaced questList
            // by the time the callback recurses.
            int numberOfOpenOrAcceptedQuests = GetNumberOfOpenAndAcceptedQuests();
            int maxAcceptedQuests = module.max_active_quests.AsInt;
            // Also covers a non-positive interval count, which is what ends the recursion.
            if (numberOfOpenOrAcceptedQuests >= maxAcceptedQuests || numberOfResetIntervals <= 0)
            {
                this.Log<string>("AcceptQuests not valid yet: numberOfOpenOrAcceptedQuests: " + numberOfOpenOrAcceptedQuests + " numberOfResetIntervals: " + numberOfResetIntervals);
                return;
            }
            else if (numberOfOpenOrAcceptedQuests == maxAcceptedQuests - 1)
            {
                //easy
                string questID = GetRandomQuestIDForDifficulties(QuestDifficulty.Easy, QuestDifficulty.Medium);
                // An empty id means no candidate, and the chain ends without a further call.
                if (!string.IsNullOrEmpty(questID))
                {
                    AcceptLocalQuestOnServer(questID, () =>
                    {
                        // Runs only on a successful accept, since the failure path calls
                        // AfterRequestFailed and never the callback.
                        numberOfResetIntervals--;
                        AcceptQuests(numberOfResetIntervals);
                    });
                }
            }
            else if (numberOfOpenOrAcceptedQuests == maxAcceptedQuests - 2)
            {
                //random
                string questID = GetRandomQuestID();
                if (!string.IsNullOrEmpty(questID))
                {
                    AcceptLocalQuestOnServer(questID, () =>
                    {
                        numberOfResetIntervals--;
                        AcceptQuests(numberOfResetIntervals);
                    });
                }
            }
            else
            {
                //medium / hard
                string questID = GetRandomQuestIDForDifficulties(QuestDifficulty.Medium, QuestDifficulty.Hard);
                if (!string.IsNullOrEmpty(questID))
                {
                    AcceptLocalQuestOnServer(questID, () =>
                    {
                        numberOfResetIntervals--;
                        AcceptQuests(numberOfResetIntervals);
                    });
                }
            }
        }

        /// <summary>
        /// Gives the first Easy quests to a player who has none accepted yet, only when the
        /// tournament manager is an AlraVex.TournamentManager and no tournament round is in
        /// progress.
        /// </summary>
        void AcceptQuestsAtFreshInstall()
        {
            if (tournamentManager is AlraVex.TournamentManager && !((AlraVex.TournamentManager)tournamentManager).IsInTournamentRound())
            {
                if (questList != null && questList.Count > 0)
                {
                    // didAccept stays true only when no quest in the list has an
                    // acceptedAtTimestamp.
                    bool didAccept = true;
                    foreach (QuestModel q in questList)
                    {
                        if (q.acceptedAtTimestamp != 0) didAccept = false;
                    }
                    // The stored CIL flag stops this from running again once starting quests were
                    // handed out.
                    if (didAccept && !DidAccepStartingQuests())
                    {
                        // GetRandomQuests may return fewer ids than configured; the list overload
                        // then accepts them one after another.
                        AcceptLocalQuestOnServer(GetRandomQuests(module.active_quests_at_fresh_install.AsInt, QuestDifficulty.Easy));
                        // Publishes the same key that DidAccepStartingQuests reads from the CIL
                        // document.
                        EventBus.Instance.Publish<CilEventChannel.CustomDataUpdated>(new CilEventChannel.CustomDataUpdated(didAcceptStartingQuestsKey, true.ToString(), true));
                    }
                }
                else this.Log<string>("AcceptQuestsAtFreshInstall no quests!");
            }
        }

        /// <summary>
        /// Works in two phases: it republishes a payout for every stored not-claimed quest, then
        /// asks the server to claim if any quest is finished. In this class, entries leave the
        /// stored not-claimed list only through AtRemoveNotClaimedQuest.
        /// </summary>
        public void ClaimRewardsForFinishedQuests(bool fromDebug = false)
        {
            var idList = new List<string>();

            //ClaimNotClaimdQuests
            List<QuestModel> notClaimedQuests = QuestStorage.GetQuestsFromStorage("notClaimedQuestsLocalStorageKey");
            foreach (QuestModel q in notClaimedQuests)
            {
                idList.Add(q.id);
            }
            if (idList.Count > 0)
            {
                foreach (QuestModel q in notClaimedQuests)
                {
                    EventBus.Instance.Publish<QuestChannel.PayOutRewardForQuest>(
                        new QuestChannel.PayOutRewardForQuest(q, (response) => { }));
                }
            }
            else
            {
                this.Log<string>("No NotClaimed quests to claim rewards!");
            }

            //ClaimFinishedUnclaimedQuests
            bool hasQuestsToClaim = false;
            // A quest counts as claimable only when finished, with a positive finishedAtTimestamp,
            // and in Finished or NotClaimed status.
            foreach (QuestModel q in questList)
            {
                if (q.finished && q.finishedAtTimestamp > 0)
                {
                    if (q.status == QuestStatus.Finished || q.status == QuestStatus.NotClaimed)
                    {
                        hasQuestsToClaim = true;
                    }
                }
            }
            if (hasQuestsToClaim)
            {
                // The server answers with the ids to pay, which PayOutRewardForQuest handles.
                ClaimQuestsRewardsFromServer(fromDebug);
            }
            else
            {
                this.Log<string>("No Finished quests to claim rewards!");
            }
        }

        /// <summary>
        /// Adds pending counts for the event, but only to quests that are Open; Accepted quests
        /// that UpdateAcceptedQuestsAsOpen has not yet switched get nothing. A numberOfEvents of 0
        /// or below counts as one.
        /// </summary>
        public void UpdateProgressForQuest(QuestEvent questEvent, int numberOfEvents = 0, bool fromDebug = false)
        {
            QuestEvent qevent = questEvent;

            // With a tournament manager of that type, progress outside a tournament round is
            // dropped unless it comes from debug.
            if (tournamentManager is AlraVex.TournamentManager && !((AlraVex.TournamentManager)tournamentManager).IsInTournamentRound() && !fromDebug)
            {
                this.Log<string>("UpdateProgressForQuest - no tournament or is practice round!");
                return;
            }

            if (questEvents == null) questEvents = new Dictionary<QuestEvent, int>();

            List<QuestModel> openQuests = GetOpenQuests();
            foreach (QuestModel q in openQuests)
            {
                // The count is added once per matching open quest, so with two open quests on the
                // same event a call with 2 adds 4.
                if (q.questEvent == qevent)
                {
                    if (questEvents.ContainsKey(qevent))
                    {
                        if (numberOfEvents > 0) questEvents[qevent] += numberOfEvents;
                        else questEvents[qevent]++;
                    }
                    else
                    {
                        if (numberOfEvents > 0) questEvents.Add(qevent, numberOfEvents);
                        else questEvents.Add(qevent, 1);
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the full list; the success lambda's questList parameter is the server's list,
        /// not the field, and goes to MergeServerAndLocalData.
        /// </summary>
        public void GetQuestsFromServer(bool printQuests = true)
        {
            if (isRequestRunning)
            {
                this.Log<string>("GetQuestsFromServer: Another request already running!");
                return;
            }

            this.Log<string>("GetQuestsFromServer");
            isRequestRunning = true;
            questApi.GetQuestsFromServer(cil, module, (questList) =>
            {
                isRequestRunning = false;
                MergeServerAndLocalData(questList);
            }, () =>
            {
                AfterRequestFailed();
            }, printQuests);
        }

        /// <summary>
        /// Accepts the ids in order, removing the head from the caller's list after each success; a
        /// failure stops the chain because the callback never runs.
        /// </summary>
        void AcceptLocalQuestOnServer(List<string> questIds)
        {
            if (questIds.Count > 0)
            {
                AcceptLocalQuestOnServer(questIds[0], () =>
                {
                    questIds.RemoveAt(0);
                    AcceptLocalQuestOnServer(questIds);
                });
            }
        }

        /// <summary>
        /// The callback runs after local state is updated and after isRequestRunning is cleared, so
        /// it may start another request.
        /// </summary>
        void AcceptLocalQuestOnServer(string questId, Action callback = null)
        {
            if (isRequestRunning)
            {
                this.Log<string>("AcceptLocalQuestOnServer: Another request already running!");
                return;
            }

            this.Log<string>("AcceptQuestOnServer: " + questId);
            isRequestRunning = true;
            questApi.AcceptQuestOnServer(cil, module, questId, (updatedQuestId, serverTime) =>
            {
                isRequestRunning = false;
                UpdateLocalQuestAfterAccept(updatedQuestId, serverTime);
                // Callback is optional; a null callback just ends the accept here.
                if (callback != null) callback();
            }, () =>
            {
                AfterRequestFailed();
            });
        }

        /// <summary>
        /// Sends the whole questEvents dictionary; if the request is dropped or fails, the counts
        /// stay for the next attempt.
        /// </summary>
        public void UpdateQuestsOnServer()
        {
            if (isRequestRunning)
            {
                this.Log<string>("UpdateQuestsOnServer: Another request already running!");
                return;
            }
            if (questEvents.Count > 0)
            {
                this.Log<string>("UpdateQuestsOnServer");
                // Both flags are raised so the UI can tell that a progress upload is in flight, as
                // opposed to any request.
                isRequestRunning = isUpdateRequestRunning = true;
                questApi.UpdateQuestsOnServer(cil, module, questEvents, (questList, serverTime) =>
                {
                    isRequestRunning = isUpdateRequestRunning = false;
                    // Pending counts are cleared only on success, before the returned progress is
                    // written to storage.
                    questEvents.Clear();
                    UpdateLocalQuestsAfterServerUpdate(questList, serverTime);

                }, () =>
                {
                    AfterRequestFailed();
                });
            }
            else
            {
                this.Log<string>("No quest events to UpdateQuestsOnServer");
            }
        }

        /// <summary>
        /// The server decides which quests are paid; fromDebug is passed on to choose a direct
        /// currency update over the UI payout event.
        /// </summary>
        void ClaimQuestsRewardsFromServer(bool fromDebug = false)
        {
            if (isRequestRunning)
            {
                this.Log<string>("ClaimQuestRewardsFromServer: Another request already running!");
                return;
            }

            this.Log<string>("ClaimQuestsRewardsFromServer");
            isRequestRunning = true;
            questApi.ClaimRewardsFromServer(cil, module, (rewardQuestIds, serverTime) =>
            {
                isRequestRunning = false;

                PayOutRewardForQuest(rewardQuestIds, serverTime, fromDebug);

            }, () =>
            {
                AfterRequestFailed();
            });
        }

        /// <summary>
        /// Asks the server to reset one quest and then returns the local copy to Available through
        /// UpdateLocalQuestAfterReset.
        /// </summary>
        void ResetQuestOnServer(string questId)
        {
            if (isRequestRunning)
            {
                this.Log<string>("ResetQuestOnServer: Another request already running!");
                return;
            }

            this.Log<string>("ResetQuestOnServer");
            isRequestRunning = true;
            questApi.ResetQuestOnServer(cil, module, questId, (resetQuestId, serverTime) =>
            {
                isRequestRunning = false;
                UpdateLocalQuestAfterReset(resetQuestId, serverTime);

            }, () =>
            {
                AfterRequestFailed();
            });
        }

        /// <summary>
        /// Builds questList from the server's list while keeping statuses that exist only locally,
        /// saves it, then may accept quests. An empty or null server list returns without changing
        /// anything.
        /// </summary>
        private void MergeServerAndLocalData(List<QuestModel> serverQuestList)
        {
            if (serverQuestList == null || serverQuestList.Count == 0)
            {
                this.Log<string>("MergeServerAndLocalData - QuestManager FAILED: no quests!");
                return;
            }

            this.Log<string>("MergeServerAndLocalData - QuestManager");

            List<QuestModel> updatedQuests = new List<QuestModel>();

            //DEBUG
            List<QuestModel> localQuestList = QuestStorage.GetQuestsFromStorage("questsLocalStorageKey");
            if (localQuestList.Count > 0)
            {
                foreach (QuestModel q in localQuestList)
                {
                    this.Log<string>("Local Quest: " + q.ToString());
                }
            }
            else
            {
                this.Log<string>("NO LOCAL QUESTS ON DISK!");
            }
            // Timestamps come from the first quest of each list; both lists hold the same
            // serverTime on every quest after UpdateAllQuestsServerTime.
            if (localQuestList.Count > 0)
            {
                lastStartTimeStamp = localQuestList[0].serverTime;
            }
            if (serverQuestList.Count > 0)
            {
                newStartTimeStamp = serverQuestList[0].serverTime;
            }
            this.Log<string>("Quest lastStartTimeStamp: " + lastStartTimeStamp + " newStartTimeStamp: " + newStartTimeStamp);

            //INITAL START
            if (localQuestList.Count == 0)
            {
                foreach (QuestModel q in serverQuestList)
                {
                    // Unaccepted server quests keep whatever status the server sent.
                    if (q.acceptedAtTimestamp > 0)
                    {
                        if (!q.finished)
                        {
                            // Accepted but unfinished: any progress means Open, none means
                            // Accepted.
                            if (q.progress > 0)
                            {
                                q.status = QuestStatus.Open;

                            }
                            else
                            {
                                q.status = QuestStatus.Accepted;
                            }
                        }
                        else
                        {
                            q.status = QuestStatus.Finished;
                        }
                    }
                }
                // The server list itself becomes the live list.
                questList = serverQuestList;
                QuestStorage.SaveQuestsOnStorage(questList, "questsLocalStorageKey");
            }
            //NORMAL CASE
            else
            {
                foreach (QuestModel serverQuest in serverQuestList)
                {
                    // The server object is kept, and only its status is taken from the matching
                    // stored quest; server quests with no stored match keep the server status.
                    QuestModel updatedQuest = serverQuest;
                    foreach (QuestModel localQuest in localQuestList)
                    {
                        if (localQuest.id == serverQuest.id)
                        {
                            // A stored Available quest that has an accept time gets its status
                            // from the stored finished and progress values, not the server's.
                            if (localQuest.status == QuestStatus.Available && localQuest.acceptedAtTimestamp > 0)
                            {
                                if (localQuest.finished)
                                {
                                    localQuest.status = QuestStatus.Finished;
                                }
                                else if (localQuest.progress > 0)
                                {
                                    localQuest.status = QuestStatus.Open;
                                }
                                else
                                {
                                    localQuest.status = QuestStatus.Accepted;
                                }
                            }
                            else if (localQuest.acceptedAtTimestamp == 0)
                            {
                                localQuest.status = QuestStatus.Available;
                            }
                            updatedQuest.status = localQuest.status;
                        }
                    }
                    updatedQuests.Add(updatedQuest);
                }
                questList = updatedQuests;
                QuestStorage.SaveQuestsOnStorage(questList, "questsLocalStorageKey");
            }

            // Returning player: quests are accepted for each reset interval between the last known
            // start and the new one.
            if (DidAccepStartingQuests() && GetLastAcceptedQuestTimeStamp() > 0)
            {
                this.Log<string>("Old user - try to accept quests - lastStartTimeStamp: " + lastStartTimeStamp + " GetLastAcceptedQuestTimeStamp(): " + GetLastAcceptedQuestTimeStamp());
                // When no stored start time exists, the stored last-accept time from the CIL
                // document is the starting point.
                AcceptQuests(questApi.GetNumberOfResetIntervalsForTimestamps(lastStartTimeStamp == 0 ? GetLastAcceptedQuestTimeStamp() : lastStartTimeStamp, newStartTimeStamp, module.quests_reset_hour.AsInt));
            }
            else if (IsFreshUpdate())
            {
                this.Log<string>("Fresh update/install - try to accept one quest for user");
                AcceptQuests(module.number_of_quests_given_at_reset.AsInt);
                EventBus.Instance.Publish<CilEventChannel.CustomDataUpdated>(new CilEventChannel.CustomDataUpdated(didAcceptStartingQuestsKey, true.ToString(), true));
            }

            // Published on both branches, even when no acceptance was attempted.
            EventBus.Instance.Publish<QuestChannel.QuestsUpdated>(new QuestChannel.QuestsUpdated(questList));
        }

        /// <summary>
        /// Read-and-reset: a second call returns false until another finish, progress or new quest
        /// sets a flag.
        /// </summary>
        public bool DidQuestsChanged()
        {
            bool didChange = false;
            if (didFinishAnyQuest || didMadeProgresForAnyQyest || didReceiveNewQuests)
            {
                didChange = true;
                didFinishAnyQuest = didMadeProgresForAnyQyest = didReceiveNewQuests = false;
            }
            this.Log<string>("DidQuestsChanged: " + didChange);
            return didChange;
        }

        #endregion

        /// <summary>
        /// Clears questList in place, so any caller holding the reference from GetAllQuests also
        /// sees it empty; zeroed timestamps make the next merge and interval checks start over.
        /// </summary>
        void AfterRequestFailed()
        {
            questList.Clear();
            isRequestRunning = false;
            lastStartTimeStamp = 0;
            newStartTimeStamp = 0;
        }

        #region LOAD CIL DATA
        /// <summary>
        /// True only when there is no start time, no quest has been accepted, the stats manager is
        /// present and at least one game has been played.
        /// </summary>
        bool IsFreshUpdate()
        {
            bool isFresh = false;
            if (lastStartTimeStamp == 0 && !HasChangesForAnyQuest() && statsManager != null && statsManager.GetNumPlayedGames() > 0)
            {
                isFresh = true;
            }
            this.Log<string>("QuestManger IsFreshUpdate: " + isFresh);
            return isFresh;
        }

        /// <summary>
        /// Returns false when there is no CIL manager or current document.
        /// </summary>
        bool DidAccepStartingQuests()
        {
            bool didAccept = false;
            if (cil != null && cil.currentDocument != null)
            {
                didAccept = cil.currentDocument.projectCustomDataFields[didAcceptStartingQuestsKey].AsBool;
            }
            this.Log<string>("DidAccepStartingQuests: " + didAccept);
            return didAccept;
        }

        /// <summary>
        /// Returns 0 without a CIL document, which MergeServerAndLocalData treats as no acceptance
        /// on record.
        /// </summary>
        int GetLastAcceptedQuestTimeStamp()
        {
            int lastAccepted = 0;
            if (cil != null && cil.currentDocument != null)
            {
                lastAccepted = cil.currentDocument.projectCustomDataFields[lastAcceptedQuestTimeStampKey].AsInt;
            }
            this.Log<string>("DidAccepStartingQuests: " + lastAccepted);
            return lastAccepted;
        }
        #endregion

        #region GET QUEST LISTS
        /// <summary>
        /// Any quest with an accept time counts, whatever its status.
        /// </summary>
        bool HasChangesForAnyQuest()
        {
            bool hasChangeForQuest = false;
            foreach (QuestModel q in questList)
            {
                if (q.acceptedAtTimestamp > 0)
                {
                    hasChangeForQuest = true;
                    break;
                }
            }
            return hasChangeForQuest;
        }

        /// <summary>
        /// AcceptQuests compares this count against max_active_quests to decide how many slots are
        /// free.
        /// </summary>
        int GetNumberOfOpenAndAcceptedQuests()
        {
            int numberOfQuests = 0;
            foreach (QuestModel q in questList)
            {
                if (q.acceptedAtTimestamp > 0 && !q.finished)
                {
                    if (q.status == QuestStatus.Open || q.status == QuestStatus.Accepted)
                    {
                        numberOfQuests++;
                    }
                }
            }
            this.Log<string>("GetNumberOfOpenQuests: " + numberOfQuests);
            return numberOfQuests;
        }
        /// <summary>
        /// Only quests whose finished flag and status agree are returned.
        /// </summary>
        public List<QuestModel> GetFinishedQuests()
        {
            var tmpQuests = new List<QuestModel>();
            foreach (QuestModel q in questList)
            {
                if (q.acceptedAtTimestamp > 0 && q.finished && q.status == QuestStatus.Finished)
                {
                    tmpQuests.Add(q);
                }
            }
            return tmpQuests;
        }
        /// <summary>
        /// This is the set UpdateProgressForQuest, FinishQuest and AtSendQuestProgressToServer work
        /// from.
        /// </summary>
        public List<QuestModel> GetOpenQuests()
        {
            var tmpQuests = new List<QuestModel>();
            foreach (QuestModel q in questList)
            {
                if (q.acceptedAtTimestamp > 0 && !q.finished && q.status == QuestStatus.Open)
                {
                    tmpQuests.Add(q);
                }
            }
            return tmpQuests;
        }
        public List<QuestModel> GetAcceptedQuests()
        {
            var tmpQuests = new List<QuestModel>();
            foreach (QuestModel q in questList)
            {
                if (q.acceptedAtTimestamp > 0 && !q.finished && q.status == QuestStatus.Accepted)
                {
                    tmpQuests.Add(q);
                }
            }
            return tmpQuests;
        }

        /// <summary>
        /// Returns the live list; handlers replace questList with new lists, so a held reference
        /// goes stale after an update.
        /// </summary>
        public List<QuestModel> GetAllQuests()
        {
            return questList;
        }
        #endregion

        #region ACCEPT NEW
        /// <summary>
        /// When more candidates exist than needed, it shuffles and takes the first id until enough
        /// distinct ids are collected. When candidates are equal to or fewer than needed, it
        /// returns all of them unshuffled and logs.
        /// </summary>
        List<string> GetRandomQuests(int numberOfQuests, QuestDifficulty difficulty)
        {
            var quests = new List<string>();
            List<QuestModel> availableQuest = GetAvailableQuestsForDifficulty(difficulty);
            if (availableQuest.Count > numberOfQuests)
            {
                shuffler = new Shuffler<QuestModel>();
                while (quests.Count < numberOfQuests)
                {
                    // UnityEngine.Random.Range with ints excludes the upper bound, so the value
                    // passed is 0 to 999.
                    shuffler.ShuffleList(availableQuest, UnityEngine.Random.Range(0, 1000));
                    // Ids already picked are skipped, so a repeat shuffle landing on a used quest
                    // just loops again.
                    if (!quests.Contains(availableQuest[0].id)) quests.Add(availableQuest[0].id);
                }
            }
            else
            {
                foreach (QuestModel q in availableQuest)
                {
                    quests.Add(q.id);
                }
                this.Log<string>("GetRandomQuests not enough quests: " + numberOfQuests);
            }
            return quests;
        }

        /// <summary>
        /// Pools both difficulties; shuffles only when more than one quest is available, and
        /// returns an empty string when none are, which AcceptQuests treats as a stop.
        /// </summary>
        string GetRandomQuestIDForDifficulties(QuestDifficulty difficulty1, QuestDifficulty difficulty2)
        {
            string questID = string.Empty;

            List<QuestModel> availableQuest = GetAvailableQuestsForDifficulty(difficulty1);
            availableQuest.AddRange(GetAvailableQuestsForDifficulty(difficulty2));
            if (availableQuest.Count > 1)
            {
                shuffler = new Shuffler<QuestModel>();
                shuffler.ShuffleList(availableQuest, UnityEngine.Random.Range(0, 1000));
                questID = availableQuest[0].id;
            }
            else if (availableQuest.Count == 1)
            {
                questID = availableQuest[0].id;
            }
            else if (availableQuest.Count == 0)
            {
                this.Log<string>("GetRandomQuestIDForDifficulties no quests for difficulties: " + difficulty1 + " - " + difficulty2);
            }

            return questID;
        }

        /// <summary>
        /// Like GetRandomQuestIDForDifficulties but over all difficulties, drawing from
        /// GetAvailableQuests, which does not filter on finished.
        /// </summary>
        string GetRandomQuestID()
        {
            string questID = string.Empty;

            List<QuestModel> availableQuest = GetAvailableQuests();
            if (availableQuest.Count > 1)
            {
                shuffler = new Shuffler<QuestModel>();
                shuffler.ShuffleList(availableQuest, UnityEngine.Random.Range(0, 1000));
                questID = availableQuest[0].id;
            }
            else if (availableQuest.Count == 1)
            {
                questID = availableQuest[0].id;
            }
            else if (availableQuest.Count == 0)
            {
                this.Log<string>("GetRandomQuestIDForDifficulties no quests!");
            }

            return questID;
        }

        /// <summary>
        /// Keeps unaccepted quests whose questEvent differs from every accepted or open quest, so
        /// no two active quests track the same event.
        /// </summary>
        List<QuestModel> GetAvailableQuests()
        {
            List<QuestModel> availableQuests = new List<QuestModel>();
            List<QuestModel> acceptedOrOpenQuests = GetAcceptedOrOpenQuests();

            foreach (QuestModel q in questList)
            {
                //filter out done flavors
                if (q.acceptedAtTimestamp == 0)
                {
                    bool doesNotShowSameTask = true;
                    foreach (QuestModel a in acceptedOrOpenQuests)
                    {
                        if (a.questEvent == q.questEvent)
                        {
                            doesNotShowSameTask = false;
                            break;
                        }
                    }
                    if (doesNotShowSameTask)
                    {
                        availableQuests.Add(q);
                    }
                }
            }
            return availableQuests;
        }

        /// <summary>
        /// Same event filter as GetAvailableQuests, restricted to one difficulty and excluding
        /// finished quests.
        /// </summary>
        List<QuestModel> GetAvailableQuestsForDifficulty(QuestDifficulty difficulty)
        {
            List<QuestModel> availableQuests = new List<QuestModel>();
            List<QuestModel> acceptedOrOpenQuests = GetAcceptedOrOpenQuests();

            foreach (QuestModel q in questList)
            {
                if (q.difficulty == difficulty)
                {
                    //filter out done flavors
                    if (q.acceptedAtTimestamp == 0 && !q.finished)
                    {
                        bool doesNotShowSameTask = true;
                        foreach (QuestModel a in acceptedOrOpenQuests)
                        {
                            if (a.questEvent == q.questEvent)
                            {
                                doesNotShowSameTask = false;
                                break;
                            }
                        }
                        if (doesNotShowSameTask)
                        {
                            availableQuests.Add(q);
                        }
                    }
                }
            }
            return availableQuests;
        }

        /// <summary>
        /// Finished quests are left out, so a finished quest's event can be offered again.
        /// </summary>
        List<QuestModel> GetAcceptedOrOpenQuests()
        {
            var tmpQuests = new List<QuestModel>();
            foreach (QuestModel q in questList)
            {
                if (q.acceptedAtTimestamp > 0)
                {
                    if (q.status == QuestStatus.Accepted || q.status == QuestStatus.Open)
                    {
                        tmpQuests.Add(q);
                    }
                }
            }
            return tmpQuests;
        }

        /// <summary>
        /// Edits the stored list, not questList, then makes it the live list; the response time is
        /// recorded under the last-accepted key.
        /// </summary>
        void UpdateLocalQuestAfterAccept(string questId, int serverTime)
        {
            bool didUpdate = false;
            List<QuestModel> tmpQuests = QuestStorage.GetQuestsFromStorage("questsLocalStorageKey");
            foreach (QuestModel q in tmpQuests)
            {
                if (q.id == questId)
                {
                    didReceiveNewQuests = true;
                    // The accept time is the quest's stored serverTime, not the serverTime
                    // returned with this response.
                    q.acceptedAtTimestamp = q.serverTime;
                    q.status = QuestStatus.Accepted;
                    didUpdate = true;
                    break;
                }
            }
            if (didUpdate)
            {
                questList = tmpQuests;
                QuestStorage.SaveQuestsOnStorage(questList, "questsLocalStorageKey");
                EventBus.Instance.Publish<QuestChannel.QuestsUpdated>(new QuestChannel.QuestsUpdated(questList));

                EventBus.Instance.Publish<CilEventChannel.CustomDataUpdated>(new CilEventChannel.CustomDataUpdated(lastAcceptedQuestTimeStampKey, serverTime.ToString(), true));
            }
            // Runs even when no stored quest matched the id.
            UpdateAllQuestsServerTime(serverTime);
        }
        #endregion

        #region PAYOUT
        /// <summary>
        /// For each id the server pays, it keeps a not-claimed snapshot, returns the quest to a
        /// fresh Available state and requests the payout. The snapshot list is saved only when no
        /// payout handler reported true before Publish returned.
        /// </summary>
        void PayOutRewardForQuest(List<string> rewardQuestIds, int serverTime, bool fromDebug = false)
        {
            bool didUpdate = false;
            bool didViewModelReponded = false;
            List<QuestModel> tmpQuests = QuestStorage.GetQuestsFromStorage("questsLocalStorageKey");
            List<QuestModel> tmpNotClaimedQuests = QuestStorage.GetQuestsFromStorage("notClaimedQuestsLocalStorageKey");

            foreach (string claimId in rewardQuestIds)
            {
                foreach (QuestModel q in tmpQuests)
                {
                    if (q.id == claimId)
                    {
                        q.status = QuestStatus.NotClaimed;

                        // Cloned before the reset below, so the snapshot keeps the finished state
                        // and NotClaimed status.
                        tmpNotClaimedQuests.Add((QuestModel)q.Clone());

                        q.secondsSinceLastUpdate = 0;
                        q.progress = 0;
                        q.finished = q.claimed = false;
                        q.finishedAtTimestamp = q.acceptedAtTimestamp = 0;
                        q.status = QuestStatus.Available;

                        this.Log<string>("PayOutRewardForQuest: " + q.ToString());
                        // Debug claims credit the currency directly and never save the not-claimed
                        // snapshots.
                        if(fromDebug)
                        {
                            EventBus.Instance.Publish<CurrenciesChannel.UpdateCurrencyByName>(
                                new CurrenciesChannel.UpdateCurrencyByName(q.rewardName, q.rewardValue, CurrencyUpdateSource.QuestsV2, Vector3.zero, true));
                        }
                        else
                        {
                            EventBus.Instance.Publish<QuestChannel.PayOutRewardForQuest>(
                                new QuestChannel.PayOutRewardForQuest(q, (response) =>
                                {
                                    // Only a response given during Publish is seen by the check
                                    // below; one true response prevents saving snapshots for the
                                    // whole batch.
                                    didViewModelReponded = response;
                                }));
                        }

                        didUpdate = true;
                    }
                }
            }
            if (didUpdate)
            {
                questList = tmpQuests;
                QuestStorage.SaveQuestsOnStorage(questList, "questsLocalStorageKey");
                if (!didViewModelReponded && !fromDebug)
                {
                    QuestStorage.SaveQuestsOnStorage(tmpNotClaimedQuests, "notClaimedQuestsLocalStorageKey");
                }

                EventBus.Instance.Publish<QuestChannel.QuestsUpdated>(new QuestChannel.QuestsUpdated(questList));
            }
            UpdateAllQuestsServerTime(serverTime);
        }
        #endregion

        /// <summary>
        /// Copies progress, finished and timing fields from the server onto stored quests with the
        /// same id; unfinished quests keep their current status.
        /// </summary>
        void UpdateLocalQuestsAfterServerUpdate(List<QuestModel> updatedQuestList, int serverTime)
        {
            bool didUpdate = false;
            List<QuestModel> tmpQuests = QuestStorage.GetQuestsFromStorage("questsLocalStorageKey");
            foreach (QuestModel updatedQuest in updatedQuestList)
            {
                foreach (QuestModel localQuest in tmpQuests)
                {
                    if (localQuest.id == updatedQuest.id)
                    {
                        localQuest.secondsSinceLastUpdate = updatedQuest.secondsSinceLastUpdate;
                        localQuest.progress = updatedQuest.progress;
                        localQuest.finished = updatedQuest.finished;
                        localQuest.finishedAtTimestamp = updatedQuest.finishedAtTimestamp;
                        if (localQuest.finished)
                        {
                            localQuest.status = QuestStatus.Finished;
                            didFinishAnyQuest = true;
                        }
                        // Set for every matched quest, even if its progress value did not change.
                        didMadeProgresForAnyQyest = true;
                        didUpdate = true;
                        this.Log<string>("UpdateLocalQuestsAfterServerUpdate: " + localQuest.ToString());
                    }
                }
            }
            if (didUpdate)
            {
                questList = tmpQuests;
                QuestStorage.SaveQuestsOnStorage(questList, "questsLocalStorageKey");
                EventBus.Instance.Publish<QuestChannel.QuestsUpdated>(new QuestChannel.QuestsUpdated(questList));
                // Sent after QuestsUpdated, once storage holds the new progress.
                EventBus.Instance.Publish<QuestChannel.FinishedUpdateProgressForQuests>(new QuestChannel.FinishedUpdateProgressForQuests());
                this.Log<string>("FinishedUpdateProgressForQuests");
            }

            UpdateAllQuestsServerTime(serverTime);
        }

        /// <summary>
        /// Returns the matching stored quest to Available, clearing progress, finished state, claim
        /// and accept time.
        /// </summary>
        void UpdateLocalQuestAfterReset(string questId, int serverTime)
        {
            bool didUpdate = false;
            List<QuestModel> tmpQuests = QuestStorage.GetQuestsFromStorage("questsLocalStorageKey");
            foreach (QuestModel q in tmpQuests)
            {
                if (q.id == questId)
                {
                    q.acceptedAtTimestamp = 0;
                    q.progress = 0;
                    q.finished = false;
                    q.finishedAtTimestamp = 0;
                    q.claimed = false;
                    q.status = QuestStatus.Available;
                    didUpdate = true;
                    this.Log<string>("UpdateLocalQuestAfterReset: " + q.ToString());
                    break;
                }
            }
            if (didUpdate)
            {
                questList = tmpQuests;
                QuestStorage.SaveQuestsOnStorage(questList, "questsLocalStorageKey");
                EventBus.Instance.Publish<QuestChannel.QuestsUpdated>(new QuestChannel.QuestsUpdated(questList));
            }
            UpdateAllQuestsServerTime(serverTime);
        }

        /// <summary>
        /// Detects a quest reset that happened during play. If one did, it zeroes both stamps and
        /// refetches, and the merge reads the old start time from storage, so AcceptQuests covers
        /// the missed intervals. If not, it stamps every stored quest with the new time.
        /// </summary>
        void UpdateAllQuestsServerTime(int serverTime)
        {
            // Zero or negative times are ignored, leaving stamps and storage unchanged.
            if (serverTime <= 0)
            {
                this.Log<string>("UpdateAllQuestsServerTime: " + serverTime + " not valid! ");
                return;
            }

            int resetIntervals = questApi.GetNumberOfResetIntervalsForTimestamps(lastStartTimeStamp, serverTime, module.quests_reset_hour.AsInt);
            // With no previous start time the reset check is skipped and the quests are simply
            // stamped.
            if (lastStartTimeStamp > 0 && resetIntervals > 0)
            {
                this.Log<string>("UpdateAllQuestsServerTime - reset happened during gameplay - intervals: " + resetIntervals);
                lastStartTimeStamp = newStartTimeStamp = 0;
                GetQuestsFromServer();
            }
            else
            {
                List<QuestModel> tmpQuests = QuestStorage.GetQuestsFromStorage("questsLocalStorageKey");
                foreach (QuestModel q in tmpQuests)
                {
                    q.serverTime = serverTime;
                }
                lastStartTimeStamp = serverTime;
                // The live list is replaced here without publishing QuestsUpdated.
                questList = tmpQuests;
                QuestStorage.SaveQuestsOnStorage(questList, "questsLocalStorageKey");
                this.Log<string>("UpdateAllQuestsServerTime: " + serverTime);
            }
        }

        /// <summary>
        /// Overwrites the pending count for the quest's event with its requiredValue, replacing any
        /// accumulated count, then uploads; only Open quests are matched.
        /// </summary>
        public void FinishQuest(string questId)
        {
            List<QuestModel> openQuest = GetOpenQuests();
            foreach (QuestModel q in openQuest)
            {
                if (q.id == questId)
                {
                    if (questEvents.ContainsKey(q.questEvent))
                    {
                        questEvents[q.questEvent] = q.requiredValue;
                    }
                    else
                    {
                        questEvents.Add(q.questEvent, q.requiredValue);
                    }
                    UpdateQuestsOnServer();
                }
            }
        }

        /// <summary>
        /// Returns the live dictionary, not a copy.
        /// </summary>
        public Dictionary<QuestEvent, int> GetQuestEvents()
        {
            return questEvents;
        }

        /// <summary>
        /// Stamps every quest and both start times with the device's Unix time, so interval checks
        /// use local time from then on.
        /// </summary>
        public void UpdateQuestsToUseLocalTime()
        {
            int localTime = DateTimeUtil.GetUnixTimestamp();
            foreach (QuestModel q in questList)
            {
                q.serverTime = localTime;
            }
            lastStartTimeStamp = newStartTimeStamp = localTime;
            QuestStorage.SaveQuestsOnStorage(questList, "questsLocalStorageKey");
            EventBus.Instance.Publish<QuestChannel.QuestsUpdated>(new QuestChannel.QuestsUpdated(questList));
            this.Log<string>("UpdateQuestsToUseLocalTime: " + localTime);
        }

        #region QUEST UI UPDATES
        /// <summary>
        /// Publishes the next page of up to max_active_quests clones, each forced to Open for
        /// display, without changing stored quests. With 7 quests and a max of 3, calls show 0–2,
        /// 3–5, then 6, and the fourth call wraps to 0–2.
        /// </summary>
        public void ShowQuestBatch()
        {
            List<QuestModel> quests = new List<QuestModel>();

            if (questList != null && questList.Count > 0)
            {
                if (lastShownQuest == null)
                {
                    foreach (QuestModel quest in questList)
                    {
                        if (quests.Count < module.max_active_quests.AsInt)
                        {
                            lastShownQuest = quest;
                            // Clones keep the forced Open status off the live quests.
                            QuestModel q = quest.Clone() as QuestModel;
                            q.status = QuestStatus.Open;
                            quests.Add(q);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                else
                {
                    // If the cursor is no longer found, IndexOf returns -1 and paging restarts
                    // from index 0.
                    int lastShownQuestIndex = questList.IndexOf(lastShownQuest);
                    if (lastShownQuestIndex == questList.Count - 1)
                    {
                        lastShownQuest = null;
                        // Recursion shows the first page after the cursor has reached the last
                        // quest.
                        ShowQuestBatch();
                    }
                    else
                    {
                        for (int counter = lastShownQuestIndex + 1; counter < questList.Count; counter++)
                        {
                            if (quests.Count < module.max_active_quests.AsInt)
                            {
                                lastShownQuest = questList[counter];
                                QuestModel q = questList[counter].Clone() as QuestModel;
                                q.status = QuestStatus.Open;
                                quests.Add(q);
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }

                EventBus.Instance.Publish(new QuestChannel.ForceUpdateQuestsUI(quests));
            }
            else
            {
                this.Log<string>("No quest to - ShowQuestBatch!");
            }
        }

        public bool IsUpdateRequestRunning()
        {
            return isUpdateRequestRunning;
        }
        #endregion

        public bool HasQuests()
        {
            if (questList != null && questList.Count > 0)
                return true;
            else return false;
        }

        /// <summary>
        /// True when any not-claimed snapshot is stored, or when an accepted quest is Accepted,
        /// Open, Finished or NotClaimed.
        /// </summary>
        public bool HasAnythingToShow()
        {
            List<QuestModel> notClaimedQuests = QuestStorage.GetQuestsFromStorage("notClaimedQuestsLocalStorageKey");
            if (notClaimedQuests != null && notClaimedQuests.Count > 0)
            {
                this.Log<string>("QuestManager HasAnythingToShow A: TRUE");
                return true;
            }
            if (questList != null && questList.Count > 0)
            {
                foreach (QuestModel q in questList)
                {
                    if (q.status == QuestStatus.Accepted || q.status == QuestStatus.Open || q.status == QuestStatus.Finished || q.status == QuestStatus.NotClaimed)
                    {
                        if (q.acceptedAtTimestamp > 0)
                        {
                            this.Log<string>("QuestManager HasAnythingToShow B: TRUE");
                            return true;
                        }
                    }
                }
            }
            this.Log<string>("QuestManager HasAnythingToShow: FALSE");
            return false;
        }

        /// <summary>
        /// Counts not-claimed snapshots, Finished quests and Accepted quests as notifications; Open
        /// quests take display slots but do not notify. Each pass stops once max_active_quests is
        /// reached. Example with max 3: 1 not-claimed, 2 Open and 1 Accepted returns 1, because the
        /// Open quests fill the slots first.
        /// </summary>
        public int GetNumberOfNotifications()
        {
            int numberOfNotifications = 0;
            int totalCounter = 0;
            List<QuestModel> notClaimedQuests = QuestStorage.GetQuestsFromStorage("notClaimedQuestsLocalStorageKey");
            totalCounter = numberOfNotifications = notClaimedQuests.Count;
            this.Log<string>("QuestManager GetNumberOfNotifications notClaimedQuests: " + notClaimedQuests.Count);
            foreach (QuestModel q in questList)
            {
                // Checked before each quest, so the cap applies in the order not-claimed,
                // Finished, Open, Accepted.
                if (numberOfNotifications >= module.max_active_quests.AsInt || totalCounter >= module.max_active_quests.AsInt)
                {
                    this.Log<string>("QuestManager GetNumberOfNotifications: " + numberOfNotifications);
                    return numberOfNotifications;
                }

                if (q.acceptedAtTimestamp > 0 && q.status == QuestStatus.Finished)
                {
                    numberOfNotifications++;
                    totalCounter++;
                }
            }
            foreach (QuestModel q in questList)
            {
                if (numberOfNotifications >= module.max_active_quests.AsInt || totalCounter >= module.max_active_quests.AsInt)
                {
                    this.Log<string>("QuestManager GetNumberOfNotifications: " + numberOfNotifications);
                    return numberOfNotifications;
                }

                if (q.acceptedAtTimestamp > 0 && q.status == QuestStatus.Open)
                {
                    totalCounter++;
                }
            }
            foreach (QuestModel q in questList)
            {
                if (numberOfNotifications >= module.max_active_quests.AsInt || totalCounter >= module.max_active_quests.AsInt)
                {
                    this.Log<string>("QuestManager GetNumberOfNotifications: " + numberOfNotifications);
                    return numberOfNotifications;
                }

                if (q.acceptedAtTimestamp > 0 && q.status == QuestStatus.Accepted)
                {
                    numberOfNotifications++;
                    totalCounter++;
                }
            }

            this.Log<string>("QuestManager GetNumberOfNotifications: " + numberOfNotifications);
            return numberOfNotifications;
        }

        /// <summary>
        /// Fills up to max_active_quests in priority order: stored not-claimed snapshots, then
        /// Finished, Open and Accepted quests.
        /// </summary>
        public List<QuestModel> GetQuestsToShow()
        {
            List<QuestModel> notClaimedQuests = QuestStorage.GetQuestsFromStorage("notClaimedQuestsLocalStorageKey");

            List<QuestModel> questsToShow = new List<QuestModel>();

            foreach (QuestModel q in notClaimedQuests)
            {
                if (questsToShow.Count >= module.max_active_quests.AsInt)
                {
                    return questsToShow;
                }
                // Status is set on the loaded snapshot for display; the not-claimed list is not
                // saved here.
                q.status = QuestStatus.NotClaimed;
                questsToShow.Add(q);
            }
            foreach (QuestModel q in questList)
            {
                if (questsToShow.Count >= module.max_active_quests.AsInt)
                {
                    return questsToShow;
                }

                if (q.acceptedAtTimestamp > 0 && q.finished && q.status == QuestStatus.Finished)
                {
                    questsToShow.Add(q);
                }
            }
            foreach (QuestModel q in questList)
            {
                if (questsToShow.Count >= module.max_active_quests.AsInt)
                {
                    return questsToShow;
                }

                if (q.acceptedAtTimestamp > 0 && !q.finished && q.status == QuestStatus.Open)
                {
                    questsToShow.Add(q);
                }
            }
            foreach (QuestModel q in questList)
            {
                if (questsToShow.Count >= module.max_active_quests.AsInt)
                {
                    return questsToShow;
                }

                if (q.acceptedAtTimestamp > 0 && q.status == QuestStatus.Accepted)
                {
                    questsToShow.Add(q);
                }
            }

            return questsToShow;
        }

        /// <summary>
        /// Marks stored quests Open for each shown quest still Accepted, which makes them eligible
        /// for progress in UpdateProgressForQuest.
        /// </summary>
        public void UpdateAcceptedQuestsAsOpen(List<QuestModel> uiQuests)
        {
            bool didUpdate = false;
            List<QuestModel> questsFromStorage = QuestStorage.GetQuestsFromStorage("questsLocalStorageKey");
            foreach (QuestModel uiQuest in uiQuests)
            {
                if (uiQuest.status == QuestStatus.Accepted)
                {
                    //UPDATE STORAGE
                    foreach (QuestModel storageQuest in questsFromStorage)
                    {
                        if (storageQuest.id == uiQuest.id)
                        {
                            storageQuest.status = QuestStatus.Open;
                            didUpdate = true;
                        }
                    }
                }
            }
            if (didUpdate)
            {
                this.Log<string>("UpdateAcceptedQuestsAsOpen");
                questList = questsFromStorage;
                QuestStorage.SaveQuestsOnStorage(questList, "questsLocalStorageKey");

                EventBus.Instance.Publish<QuestChannel.QuestsUpdated>(new QuestChannel.QuestsUpdated(questList));
            }
        }
    }
}
