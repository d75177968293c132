/*
 * Keeps a daily leaderboard in sync with the server and uses the current CIL document's ID as the
 * leaderboard identifier. The user manager, CIL manager and leaderboard type provider arrive
 * through provider events. A CIL update or a Facebook response starts the user data upload, and
 * connectionEstablied is set only when that upload succeeds. After that, each tournament round end
 * stores the result, sets the local score as absolute points and requests ranks. The rank reply is
 * cached per type, saved as version prefs and published as a RankUpdate. Two busy flags stop a
 * second upload or rank request from starting while one is pending.
 */
using Jalbelio.Base;
using Jalbelio.CIL;
using Jalbelio.Events;
using static Jalbelio.Events.FacebookChannel;
using AlraVex;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Jalbelio.Leaderboard
{
    public class DailyCILLeaderboardManager : LeaderboardBase
    {
        /// <summary>
        /// Set when an upload is sent and cleared in both of its callbacks; while it is set,
        /// SendUserDataToServer returns at once.
        /// </summary>
        protected bool dataRequestInProgress = false;

        protected UserManager userManager;
        protected CILManager cil;
        protected ILeaderboardTypes ldbTypesManager;
        /// <summary>
        /// Holds the last round result; UpdateLeaderboardWithCurrentScore sends a score only once
        /// this is set.
        /// </summary>
        private IEndGameResult lastGameresult;

        // do we require request to happen on init
        protected bool requestRanksAtInit = true;


        // If we need to wait for facebook, we'll store if it responded here
        private bool gotFacebookResponse = false;

        /// <summary>
        /// Listeners are registered before this instance is published as the LeaderboardBase
        /// provider. AddListeners is virtual and is called from here, so an override runs before
        /// any derived constructor body.
        /// </summary>
        public DailyCILLeaderboardManager() : base()
        {
            AddListeners();
            EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<LeaderboardBase>(this));
        }

        protected virtual void AddListeners()
        {
            EventBus.Instance.AddListener<NavigationChannelTournament.TournamentRoundEnd>(this, AtRoundEnd);
           
            EventBus.Instance.AddListener<CilEventChannel.DocumentUpdate>(this, AtCilUpdate);
            // Each handler only stores the published instance, and the field stays null until
            // then. SendUserDataToServer copes with a null cil or userManager, but
            // UpdateLeaderboardWithCurrentScore needs ldbTypesManager to be set.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<UserManager>>(this, ev =>
            {
                userManager = ev.instance;
            });
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<CILManager>>(this, ev =>
            {
                cil = ev.instance;
            });
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<ILeaderboardTypes>>(this, ev =>
            {
                ldbTypesManager = ev.instance;
            });

            // Uses the same condition that makes SendUserDataToServer wait for
            // gotFacebookResponse, so the listeners that set that flag exist whenever the wait
            // applies.
            if(ShouldWaitForFacebook())
            {
                AddFacebookListeners();
            }
        }

        protected void AtRoundEnd(NavigationChannelTournament.TournamentRoundEnd ev)
        {
            // The result is kept so that a round ending before the connection exists can still be
            // sent once the upload succeeds.
            lastGameresult = ev.gameResult;
            UpdateLeaderboardWithCurrentScore();
        }

        protected virtual void UpdateLeaderboardWithCurrentScore()
        {
            // With no connection nothing is sent; the upload's success callback calls this method
            // again.
            if (!connectionEstablied)
            {
                return;
            }

            if (lastGameresult != null)
            {
                // Sets the points to the last round's local score instead of adding to them, then
                // requests ranks for the same type.
                SetPointsAbsolute(ldbTypesManager.GetCurrentLeaderboardType(), lastGameresult.GetLocalUserScore());
                FetchRankDataFromServer(ldbTypesManager.GetCurrentLeaderboardType());
            }
        }

        protected void AtCilUpdate(CilEventChannel.DocumentUpdate ev)
        {
            // Uploads only while not yet connected; after the first successful upload, CIL updates
            // are ignored here.
            if (!connectionEstablied)
            {
                SendUserDataToServer();
            }
        }

        public override void SendUserDataToServer()
        {
            if (dataRequestInProgress)
            {
                return;
            }

            // The CIL data is required because its document ID becomes ldbIdentifier below.
            if (!(cil != null && cil.HasData()))
            {
                Log("Aborting update - no CIL");
                return;
            }

            if (ShouldWaitForFacebook() && !gotFacebookResponse)
            {
                Log("Aborting update , waiting for facebook response!");
                return;
            }

            dataRequestInProgress = true;
            Dictionary<string, string> data = new Dictionary<string, string>();

            ldbIdentifier = cil.currentDocument.cilID.ToString();

            // Any exception while reading user data, a null userManager included, is logged. The
            // upload still goes ahead with whatever entries were added, possibly none.
            try
            {
                // A user with a Facebook ID sends both name and fbid; a user without one sends an
                // empty dictionary.
                if (userManager.userPlayer.HasFacebookId())
                {
                    Log("SendUserDataToServer add fbid ");
                    data.Add("name", userManager.userPlayer.GetFirstName());
                    data.Add("fbid", userManager.userPlayer.GetFacebookId());
                }
                else
                {
                    Log("SendUserDataToServer - don't have FB data for user " + userManager.userPlayer.GetFirstName());
                }



            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            UpdateUserData(data, new WebRequest.WebRequestCallback(delegate (WebRequest.Result result)
            {
                // Success marks the connection, clears the busy flag, then sends any stored round
                // score and fetches ranks.
                connectionEstablied = true;
                dataRequestInProgress = false;
                UpdateLeaderboardWithCurrentScore();
            }, delegate (WebRequest.Result result)
            {
                // The flag is cleared before the possible throw so that a later call can retry. A
                // status of -1, or any failure in a debug build, only clears the flag; other
                // failures in release builds throw a UnityException.
                dataRequestInProgress = false;
                if (result.statusCode != -1 && !Debug.isDebugBuild)
                {
                    throw new UnityException("LeaderboardManager/UserData failed" + result.response + result.statusCode);
                }
            }));
        }

        public override void FetchRankDataFromServer(LeaderboardTypes.Types type)
        {
            // Before a connection exists, a rank request starts the upload instead. Ranks are
            // fetched later only if a round result is stored, through
            // UpdateLeaderboardWithCurrentScore.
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

            // Read before the request and passed to GetRanks as its last argument.
            int originalPoints = GetPointsToIncrement(type);

            LeaderboardManagerMHModule ldbModule = MHObject.GetMHModule<LeaderboardManagerMHModule>();
            // Removing the cached entry leaves currentRank without data for this type while the
            // request is pending.
            if (ldbModule.clear_data_on_new_request.AsBool)
            {
                currentRank.Remove(type);
            }

            GetRanks(type, new WebRequest.WebRequestCallback(delegate (WebRequest.Result result)
            {
                TowerLeaderboardRanksServerData serverRanks = new TowerLeaderboardRanksServerData(type, result.GetResponseAsJSON());
                currentRank[type] = serverRanks;

                // When the reply has last-version data, AfterRanksUpdate receives its version and
                // reward. That version is also saved under a per-type key such as
                // ldb_last_week_version_TOWER_DAILY.
                if (serverRanks.HasLastVersionData())
                {
                    //show magic container with prize from last week if new version
                    AfterRanksUpdate(type, serverRanks.GetLastVersionVersion(), serverRanks.GetLastVersionReward());
                    MHPlayerPrefs.SetPref(PrefType.INT, "ldb_last_week_version_" + type, serverRanks.GetLastVersionVersion());
                }

                //store last known version
                MHPlayerPrefs.SetPref(PrefType.INT, "ldb_last_known_version_" + type, serverRanks.GetCurrentVersion());

                // Rewards come from GetRewardAmountForRank, which returns 0 in this class, so
                // every row's reward fields end up as 0 unless a subclass overrides it.
                foreach (LeaderboardRanksRow row in serverRanks.GetRanksRowsFromAll())
                {
                    if (row.HasOldRank())
                    {
                        row.oldRewardAmount = GetRewardAmountForRank(row.oldRank);
                    }

                    row.rewardAmount = row.visibleRewardAmountBeforeAnim = row.visibleRewardAmountAfterAnim =
                  GetRewardAmountForRank(row.rank);
                }


                //print stuff
                if (enabledLogging)
                {
                    foreach (var item in serverRanks.modalRanks4)
                    {
                        Debug.LogFormat("LDB Rank {0}=>{1} Points {2}=>{3} Name {4}",
                        item.visibleRankBeforeAnim,
                        item.visibleRankAfterAnim,
                        item.visiblePointsBeforeAnim, item.visiblePointsAfterAnim, item.name);

                    }

                    if (serverRanks.leaderboardFirstPlace != null)
                    {
                        Debug.LogFormat("LDB First place Rank {0}=>{1} Points {2}=>{3} Name {4}",
                           serverRanks.leaderboardFirstPlace.visibleRankBeforeAnim,
                           serverRanks.leaderboardFirstPlace.visibleRankAfterAnim,
                           serverRanks.leaderboardFirstPlace.visiblePointsBeforeAnim, serverRanks.leaderboardFirstPlace.visiblePointsAfterAnim, serverRanks.leaderboardFirstPlace.name);
                    }


                    if (serverRanks.HasLastVersionData())
                    {
                        Debug.LogFormat("LDB Last week #{0} points {1} magic reward: {2} ldb version {3}",
                            serverRanks.GetLastVersionRank(), serverRanks.GetLastVersionPoints(), serverRanks.GetLastVersionReward(),
                            serverRanks.GetLastVersionVersion()
                        );
                    }
                }

                EventBus.Instance.Publish(new LeaderboardChannel.RankUpdate(type, currentRank[type]));
                rankRequestInprogress = false;
            }, delegate (WebRequest.Result result)
            {
                // Unlike the user data failure, any status other than -1 throws here, in debug
                // builds too.
                rankRequestInprogress = false;
                if (result.statusCode != -1)
                {
                    throw new UnityException("LDB /Ranks failed code " + result.statusCode);
                }
            }), originalPoints);
        }

        public override int GetRewardAmountForRank(int rank)
        {
            return 0;
        }

        protected override int GetLeaderboardApiVersion()
        {
            return 2;
        }

        protected bool ShouldWaitForFacebook()
        {
            // True only when both modules exist, the CIL module's facebook_connection is off and
            // the leaderboard module's use_facebook_avatar is on. The local cil is the module, not
            // the CILManager field.
            bool answer = true;

            CILMHModule cil = MHObject.GetMHModule<CILMHModule>();
            LeaderboardManagerMHModule ldb = MHObject.GetMHModule<LeaderboardManagerMHModule>();

            return cil != null && ldb != null && cil.facebook_connection.AsBool == false && ldb.use_facebook_avatar.AsBool == answer;
        }

        protected void AddFacebookListeners()
        {
            // A SessionStart counts as a Facebook response only when it is not connected; a
            // connected session waits for LoginUserData instead.
            EventBus.Instance.AddListener<SessionStart>(this, e =>
            {
                if (!e.connected)
                    FacebookReady();
            });

            EventBus.Instance.AddListener<LoginUserData>(this, e =>
            {
                FacebookReady();
            });

            EventBus.Instance.AddListener<LoginFailed>(this, e =>
            {
            });
        }

        private void FacebookReady()
        {
            // Set before sending so that the Facebook check in SendUserDataToServer passes on this
            // call.
            gotFacebookResponse = true;
            if (!connectionEstablied)
            {
                Log("Facebook finished! Sending user data to leaderboard!");
                SendUserDataToServer();
            }
            else
            {
                Log("Facebook finished after CIL! Request already done!");
            }
        }

    }
}
