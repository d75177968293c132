/*
 * Keeps the player's leaderboard standing in step with the server once a user manager is
 * available. The constructor waits for the user manager on the event bus. It then sends user data
 * to the server and subscribes to login, logout, tournament-end and game-start events. A
 * successful user-data call marks the connection as established, stores per-type version numbers
 * in player prefs and triggers rank fetches. Rank fetches send pending point increments, restore
 * them if the request fails, and publish a RankUpdate event on success. Two in-progress flags stop
 * a second request of each kind from starting while one is pending.
 */
using UnityEngine;
using System.Collections.Generic;
using Jalbelio.Leaderboard;
using SimpleJSON;
using Types = Jalbelio.Leaderboard.LeaderboardTypes.Types;

namespace Jalbelio.Leaderboard
{

    public class LeaderboardManager : LeaderboardBase
    {
        /// <summary>
        /// Assigned in the provider callback before any listener that calls SendUserDataToServer is
        /// registered.
        /// </summary>
        protected AlraVex.UserManager userManager;
        /// <summary>
        /// Guards SendUserDataToServer against overlapping requests and is cleared in both its
        /// success and failure callbacks.
        /// </summary>
        protected bool dataRequestInProgress;

        /// <summary>
        /// Not necessary in tower, since its requested after moving a user
        /// Reduce calls to our servers
        /// </summary>
        public bool requestRanksAtInit = true;

        /// <summary>
        /// Does nothing when the LeaderboardManagerMHModule is missing or disabled, which leaves
        /// the manager with no listeners and no ldbIdentifier.
        /// </summary>
        public LeaderboardManager()
        {
            var settings = Jalbelio.Base.MHObject.GetMHModule<LeaderboardManagerMHModule>();
            if (settings == null || settings.enabled.AsBool == false)
            {
                return;
            }

            // The sticky provider request may deliver the user manager now or later. Only then is
            // user data sent and the other listeners attached, so no leaderboard event is handled
            // before a user manager exists.
            Jalbelio.Events.EventBus.Instance.AddListener<Events.StickyChannel.ProviderRequestAsync<AlraVex.UserManager>>(this, (Events.StickyChannel.ProviderRequestAsync<AlraVex.UserManager> ev) =>
            {
                userManager = ev.instance;
                SendUserDataToServer();
                AddListeners();
            });
            // Stores the session ID as ldbIdentifier, which the tower subclass sends as ldb_id
            // when moving a user between boards.
            ldbIdentifier = MHSessionID.Get();
        }

        private void AddListeners()
        {
            // Publishes this instance as the LeaderboardBase provider only after the user manager
            // has arrived and user data has been sent.
            Jalbelio.Events.EventBus.Instance.Publish(new Events.StickyChannel.ProviderRequestAsync<LeaderboardBase>(this));

            Jalbelio.Events.EventBus.Instance.AddListener<Jalbelio.Events.FacebookChannel.LoginUserData>(this, AtLoginUserData);
            Jalbelio.Events.EventBus.Instance.AddListener<Jalbelio.Events.FacebookChannel.Logout>(this, AtFacebookLogout);
            Jalbelio.Events.EventBus.Instance.AddListener<TournamentChannel.TournamentEnded>(this, AtTournamentEnded);
            Jalbelio.Events.EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
        }

        /// <summary>
        /// Both branches refetch the weekly ranks, but a win first queues one extra point that
        /// FetchRankDataFromServer sends with the request; e.g., 2 pending points plus a win sends
        /// 3.
        /// </summary>
        protected void AtTournamentEnded(TournamentChannel.TournamentEnded ev)
        {
            if (ev.userWon)
            {
                AddOrDeductPointsToIncrement(Types.GLOBAL_WEEKLY, 1);
                FetchRankDataFromServer(Types.GLOBAL_WEEKLY);
            }
            else
            {
                FetchRankDataFromServer(Types.GLOBAL_WEEKLY);
            }
        }

        /// <summary>
        /// Each game start retries registration if the connection was never established, and
        /// otherwise refreshes the ranks flagged as dirty.
        /// </summary>
        private void AtStartGame(GameChannel.StartGame ev)
        {
            if (!connectionEstablied)
            {
                Debug.LogWarning("Retry leaderboard /userData (connectionEstablied is false)");
                SendUserDataToServer();
            }
            else
            {
                FetchRanksIfDirty();
            }
        }

        /// <summary>
        /// Resends user data so the server receives the Facebook name and id that are now
        /// available.
        /// </summary>
        private void AtLoginUserData(Jalbelio.Events.FacebookChannel.LoginUserData e)
        {
            SendUserDataToServer();
        }

        /// <summary>
        /// Resends user data after logout; HasFacebookId then decides whether name and fbid are
        /// still added.
        /// </summary>
        private void AtFacebookLogout(Jalbelio.Events.FacebookChannel.Logout e)
        {
            SendUserDataToServer();
        }

        /// <summary>
        /// When Facebook Connected, FB Name + picture will be under same key
        /// </summary>
        public override void SendUserDataToServer()
        {
            // Returns at once while an earlier user-data request is pending; only the callbacks
            // below clear the flag.
            if (dataRequestInProgress) return;
            dataRequestInProgress = true;

            // Stays empty for users without a Facebook id, so the request then carries no name or
            // fbid.
            Dictionary<string, string> paramList = new Dictionary<string, string>();
            // A failure while reading the player's Facebook details is logged, and the request
            // still goes ahead with whatever parameters were added before it.
            try
            {
                if (userManager.userPlayer.HasFacebookId())
                {
                    paramList.Add("name", userManager.userPlayer.GetFirstName());
                    paramList.Add("fbid", userManager.userPlayer.GetFacebookId());
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }

            // The connection is marked established before any rank fetch, because
            // FetchRankDataFromServer otherwise turns straight back into SendUserDataToServer.
            var onSuccess = new WebRequest.WebRequestCallback.OnSuccess(delegate (WebRequest.Result result)
            {
                connectionEstablied = true;
                dataRequestInProgress = false;
                UpdateLastKnownVersions(result.GetResponseAsJSON());

                // The first success fetches the weekly ranks once and then clears the flag, so
                // later successes only fetch ranks flagged as dirty.
                if (requestRanksAtInit)
                {
                    FetchRankDataFromServer(Types.GLOBAL_WEEKLY);
                    requestRanksAtInit = false;
                }
                FetchRanksIfDirty();
            });

            var onFail = new WebRequest.WebRequestCallback.OnFail(delegate (WebRequest.Result result)
            {
                dataRequestInProgress = false;
                // A status code of -1, and any failure in a debug build, only clears the flag; any
                // other failure throws from inside the callback.
                if (result.statusCode != -1 && !Debug.isDebugBuild)
                {
                    throw new UnityException("LeaderboardManager/UserData failed" + result.response + result.statusCode.ToString());
                }
            });

            UpdateUserData(paramList, new WebRequest.WebRequestCallback(onSuccess, onFail));
        }

        /// <summary>
        /// Sends the pending points for the given type and replaces the cached rank for that type
        /// with the server's answer.
        /// </summary>
        public override void FetchRankDataFromServer(Types type)
        {
            // Without an established connection it drops this fetch and starts the user-data
            // request instead, whose success path calls FetchRanksIfDirty.
            if (!connectionEstablied)
            {
                Debug.LogWarning("Ignored FetchRankDataFromServer (connectionEstablied is false)");
                SendUserDataToServer();
                return;
            }

            if (rankRequestInprogress)
            {
                Debug.LogWarning("Ignored FetchRankDataFromServer (rankRequestInprogress is true)");
                return;
            }
            rankRequestInprogress = true;

            // The pending points leave the local counter before the request, so points added while
            // it is in flight wait for the next fetch; e.g., with 3 pending, 3 are sent and the
            // counter drops to 0.
            int incrementPointsForServer = GetPointsToIncrement(type);
            AddOrDeductPointsToIncrement(type, -incrementPointsForServer);
            // Drops the cached rank for this type, so readers see no rank for it until the
            // response arrives.
            currentRank.Remove(type);

            var onSuccess = new WebRequest.WebRequestCallback.OnSuccess(delegate (WebRequest.Result result)
            {
                var data = new LeaderboardRanksServerData(type, result.GetResponseAsJSON(), true);
                currentRank[type] = data;

                // Only when the response carries last-version data are its version and reward
                // passed to AfterRanksUpdate and stored as the last week's version.
                if (data.HasLastVersionData())
                {
                    AfterRanksUpdate(type, data.GetLastVersionVersion(), data.GetLastVersionReward());
                    MHPlayerPrefs.SetPref(PrefType.INT, "ldb_last_week_version_" + type.ToString(), data.GetLastVersionVersion());
                }

                // Stored on every success, replacing the value UpdateLastKnownVersions wrote for
                // this type.
                MHPlayerPrefs.SetPref(PrefType.INT, "ldb_last_known_version_" + type.ToString(), data.GetCurrentVersion());

                if (enabledLogging)
                {
                    foreach (var rank in data.modalRanks3)
                    {
                        Debug.LogFormat("LDB Rank {0}=>{1} Points {2}=>{3} Name {4}", rank.visibleRankBeforeAnim, rank.visibleRankAfterAnim, rank.visiblePointsBeforeAnim, rank.visiblePointsAfterAnim, rank.name);
                    }
                    if (data.HasLastVersionData()) Debug.LogFormat("LDB Last week #{0} points {1} magic reward: {2} ldb version {3}",
                        data.GetLastVersionRank(), data.GetLastVersionPoints(), data.GetLastVersionReward(), data.GetLastVersionVersion());
                }

                // Update Dependend plugins/manager
                Events.EventBus.Instance.Publish(new LeaderboardChannel.RankUpdate(type, currentRank[type]));

                // Cleared only after the event is published, so a handler that calls
                // FetchRankDataFromServer synchronously is ignored with a warning.
                rankRequestInprogress = false;
            });

            var onFail = new WebRequest.WebRequestCallback.OnFail(delegate (WebRequest.Result result)
            {
                rankRequestInprogress = false;
                //Revert
                AddOrDeductPointsToIncrement(type, incrementPointsForServer);
                incrementPointsForServer = 0;

                // As with user data, status code -1 does not throw; any other failure throws only
                // after the points have been restored to the counter.
                if (result.statusCode != -1)
                {
                    throw new UnityException("LDB /Ranks failed code " + result.statusCode + " ,error" + result.error);
                }
            });

            // The points taken from the counter go with the request so the server can add them.
            GetRanks(type, new WebRequest.WebRequestCallback(onSuccess, onFail), incrementPointsForServer);
        }

        /// <summary>
        /// Reads each type's version from data.leaderboards_versions, keyed by the lowercased enum
        /// name. SimpleJSON's AsInt reads a missing key as 0.
        /// </summary>
        private void UpdateLastKnownVersions(JSONNode serverResponse)
        {
            foreach (Types type in System.Enum.GetValues(typeof(Types)))
            {
                int version = serverResponse["data"]["leaderboards_versions"][type.ToString().ToLower()].AsInt;
                MHPlayerPrefs.SetPref(PrefType.INT, "ldb_last_known_version_" + type.ToString(), version);
            }
        }

        /// <summary>
        /// Access LeaderboardTests over on scene editor component ls Leaderboard
        /// Asynchronize calls!
        /// </summary>
        public void MakeFakeUsersForWeeklyLdb()
        {
            // Creates 4 × 9 = 36 fake weekly users. For each one, a delete, a user-data and a
            // ranks request are chained, so each step starts only after the previous one succeeds.
            Dictionary<string, string> paramList = new Dictionary<string, string>();
            paramList.Add("game", ConfigManager.ConfigMain.Leaderboard_game);
            paramList.Add("type", LeaderboardTypes.Types.GLOBAL_WEEKLY.ToString().ToLower());

            // fakeWins runs from 1 to 4, and each value gets nine users.
            for (int fakeWins = 1; fakeWins < 5; fakeWins += 1)
            {
                for (int i = 0; i < 9; ++i)
                {
                    // Copied into a local so that each closure keeps its own win count rather than
                    // the shared loop variable.
                    int wins = fakeWins;
                    // Session ID and name combine both loop indices with the OS user name, which
                    // keeps the 36 users apart.
                    string fakeSessionID = "session_fake_" + i + "_" + fakeWins + "_" + System.Environment.UserName;
                    string fakeName = "user_fake_" + i + "__" + fakeWins + System.Environment.UserName;

                    var request = new WebRequest();
                    request.Execute(GetLeaderboardApiUrl(1, "DeleteUser"), paramList, new WebRequest.WebRequestCallback(delegate (WebRequest.Result result)
                    {
                        // Writes this user's name and fbid into the dictionary shared by every
                        // chain, just before the UserData request.
                        paramList["name"] = fakeName;
                        paramList["fbid"] = "fb_id_fake_000000000";
                        request = new WebRequest();
                        request.Execute(GetLeaderboardApiUrl(1, "UserData"), paramList, new WebRequest.WebRequestCallback(delegate (WebRequest.Result result2)
                        {
                            // Points equal the user's win count, so the fake users hold 1 to 4
                            // points.
                            paramList["points"] = wins.ToString();
                            request = new WebRequest();
                            request.Execute(GetLeaderboardApiUrl(1, "Ranks"), paramList, new WebRequest.WebRequestCallback(delegate (WebRequest.Result result3)
                            {
                                Logger.Warn("LeaderboardMakeFakeUsers RanksUpdate with success");
                            }, delegate (WebRequest.Result result3)
                            {
                                Logger.Warn("LeaderboardMakeFakeUsers RanksUpdate failed" + result.response + result.statusCode.ToString());
                            }), new Dictionary<string, string> { { "client_session", fakeSessionID } }, true);
                        }, delegate (WebRequest.Result result2)
                        {
                            Logger.Warn("LeaderboardMakeFakeUsers UserDataUpdate failed" + result.response + result.statusCode.ToString());
                        }), new Dictionary<string, string> { { "client_session", fakeSessionID } }, true);
                    }, delegate (WebRequest.Result result)
                    {
                        Logger.Warn("LeaderboardMakeFakeUsers DeleteUserUpdate failed" + result.response + result.statusCode.ToString());
                    }), new Dictionary<string, string> { { "client_session", fakeSessionID } }, true);
                }
            }
        }
    }

}
