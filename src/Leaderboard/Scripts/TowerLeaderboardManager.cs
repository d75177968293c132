/*
 * Adapts the leaderboard to the tower mode, where a player on the daily board who finishes first
 * is moved to a hall-of-fame board. Besides the base listeners, it collects the tower storage and
 * tournament manager from the event bus and reacts to leaderboard resets and to the end of the
 * splash screen. A reset with rank 1 outside the hall of fame flags storage, asks the server to
 * move the user and opens a modal screen. After the splash screen, an unviewed hall-of-fame reward
 * restarts the tower model. Rank fetches submit the stored score as an absolute value, and rewards
 * come from the TowerLeaderboardRewardsMHModule.
 */
using Jalbelio.Events;
using Jalbelio.Tower;
using AlraVex;
using System.Collections.Generic;
using UnityEngine;
using Types = Jalbelio.Leaderboard.LeaderboardTypes.Types;

namespace Jalbelio.Leaderboard
{
    public class TowerLeaderboardManager : DailyCILLeaderboardManager
    {
        /// <summary>
        /// Player-prefs key for the last reward version the player has viewed; promotion writes 0
        /// to it, and reads default to -1.
        /// </summary>
        protected const string lastRewardVersionViewedKey = "tower_ldb_reward_version_viewed";
        /// <summary>
        /// Filled by a provider event in AddListeners. ResetAndUpdateUser and
        /// UpdateLeaderboardWithCurrentScore dereference it, so that event must have fired first.
        /// </summary>
        protected PlayerStorageTowerBase storage;
        /// <summary>
        /// Filled by a provider event with a cast to TowerTournamentManager; ResetAndUpdateUser
        /// dereferences it.
        /// </summary>
        TowerTournamentManager tournamentManager;

        // Move user if rank 1 in daily ldb to next level (hof)
        public bool alreadyMovingUserToNewLdb;

        /// <summary>
        /// These hold the rank, reward and score from the last LeaderboardReset event, and each
        /// stays -1 until one arrives.
        /// </summary>
        public int lastLeaderboardRank = -1;
        public int lastLeaderboardReward = -1;
        public int lastLeaderboardScore = -1;

        public TowerLeaderboardManager()
            : base()
        {

        }

        protected override void AddListeners()
        {
            // The base registrations run first, and the tower-specific listeners are added after
            // them.
            base.AddListeners();

            Events.EventBus.Instance.AddListener<Jalbelio.Tower.TowerChannel.LeaderboardReset>(this, AtLeaderboardReset);
            Events.EventBus.Instance.AddListener<Events.StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase>>(this, (ev) => { storage = ev.instance; });
            // A provided manager that is not a TowerTournamentManager makes this cast throw
            // InvalidCastException inside the handler.
            Events.EventBus.Instance.AddListener<Events.StickyChannel.ProviderRequestAsync<AlraVex.BaseTournamentManager>>(this, (ev) => { tournamentManager = (TowerTournamentManager)ev.instance; });

            Events.EventBus.Instance.AddListener<SplashScreenLoaderChannel.SplashScreenLoaderFinished>(this, (SplashScreenLoaderChannel.SplashScreenLoaderFinished e) =>
            {
                ResetUserDataIfInHallOfFame();
            });

            var cilSettings = Jalbelio.Base.MHObject.GetMHModule<CILMHModule>();
            var ldbSettings = Jalbelio.Base.MHObject.GetMHModule<LeaderboardManagerMHModule>();
            // Adds a resend on Facebook login only when both modules exist, the CIL module has
            // Facebook connection off and the leaderboard module uses Facebook avatars.
            if (cilSettings != null && ldbSettings != null && !cilSettings.facebook_connection.AsBool && ldbSettings.use_facebook_avatar.AsBool)
            {
                Events.EventBus.Instance.AddListener<Events.FacebookChannel.LoginUserData>(this, (e) =>
                {
                    SendUserDataToServer();
                });
            }
        }

        /// <summary>
        /// Runs after the splash screen. If the player is already on the hall-of-fame board and the
        /// last finished version has a reward not yet viewed, the tower run restarts without moving
        /// the user again.
        /// </summary>
        void ResetUserDataIfInHallOfFame()
        {
            if (ldbTypesManager != null)
            {
                var rank = GetLatestRank(ldbTypesManager.GetCurrentLeaderboardType());
                if (rank != null)
                {
                    // Defaults to -1, so any last version of 0 or more counts as unviewed while
                    // the key was never written; after promotion it is 0.
                    var viewed = (int)MHPlayerPrefs.GetPref(PrefType.INT, lastRewardVersionViewedKey, -1);
                    var lastLeaderboardRewardVersion = rank.GetLastVersionVersion();
                    var lastLeaderboardRewardScore = rank.GetLastVersionPoints();
                    var lastLeaderboardRewardRank = rank.GetLastVersionRank();
                    var lastLeaderboardRewardAmount = rank.GetLastVersionReward();

                    // Rank, points and reward must all be positive. E.g., version 4 with viewed 3,
                    // rank 2, 150 points and a reward of 50 on TOWER_HOF restarts the run; a
                    // reward of 0 does not.
                    if (lastLeaderboardRewardVersion > viewed
                        && lastLeaderboardRewardRank > 0
                        && lastLeaderboardRewardScore > 0
                        && lastLeaderboardRewardAmount > 0
                        && ldbTypesManager.GetCurrentLeaderboardType() == Types.TOWER_HOF)
                    {
                        ResetAndUpdateUser(updateUser: false);
                    }
                }
            }
        }

        protected void AtLeaderboardReset(TowerChannel.LeaderboardReset ev)
        {
            // Stored before the promotion check, so they are kept whether or not the user moves.
            lastLeaderboardScore = ev.score;
            lastLeaderboardRank = ev.playerRank;
            lastLeaderboardReward = ev.reward;

            // Promotes only a first-place finisher who is not already on the hall-of-fame board.
            // This class never clears alreadyMovingUserToNewLdb, so the move runs at most once per
            // instance.
            if (!alreadyMovingUserToNewLdb && ev.playerRank == 1 && ldbTypesManager.GetCurrentLeaderboardType() != Types.TOWER_HOF)
            {
                this.Log("UpgradeLeaderboardForPlayer - Hall of Fame");
                alreadyMovingUserToNewLdb = true;

                ResetAndUpdateUser(updateUser: true);

                EventBus.Instance.Publish(new Jalbelio.Navigation.NavigationChannel.Open(new AlraVex.MHNavigationChannel.NewLeaderboardMenuScreen(Navigation.Manager.ScreenType.Modal)));
            }
        }

        /// <summary>
        /// With updateUser true it promotes: the viewed version is reset to 0, storage is flagged
        /// for the hall of fame, the server move is requested and the score is reset. With false it
        /// only restarts the tower model and resets the score.
        /// </summary>
        protected void ResetAndUpdateUser(bool updateUser)
        {
            if (updateUser)
            {
                MHPlayerPrefs.SetPref(PrefType.INT, lastRewardVersionViewedKey, 0);
                // Setting this flag makes TowerLeaderboardTypeManager report TOWER_HOF from now
                // on, which later rank and reward lookups depend on.
                storage.HallOfFameTournament = true;
                MoveUserToNewLeaderboard(Types.TOWER_HOF);
                tournamentManager.playerScore.Reset();
            }
            else
            {
                tournamentManager.modelAsTower.Restart();
                tournamentManager.playerScore.Reset();
            }
        }

        /// <summary>
        /// Passed to GetLeaderboardApiUrl by MoveUserToNewLeaderboard and the fake-user helpers in
        /// this class.
        /// </summary>
        protected override int GetLeaderboardApiVersion()
        {
            return 2;
        }

        /// <summary>
        /// Sends the stored current score as an absolute point value rather than an increment, then
        /// fetches ranks for the current board; it does nothing without an established connection.
        /// </summary>
        protected override void UpdateLeaderboardWithCurrentScore()
        {
            if (!connectionEstablied) return;
            SetPointsAbsolute(ldbTypesManager.GetCurrentLeaderboardType(), storage.ScoreCurrentMemory);
            FetchRankDataFromServer(ldbTypesManager.GetCurrentLeaderboardType());
        }

        /// <summary>
        /// Looks up the reward for the current board type, and throws when the rewards module is
        /// missing rather than returning a default.
        /// </summary>
        public override int GetRewardAmountForRank(int rank)
        {
            var settings = Jalbelio.Base.MHObject.GetMHModule<TowerLeaderboardRewardsMHModule>();
            if (settings != null)
            {
                return settings.GetRewardAmountForRank(rank, ldbTypesManager.GetCurrentLeaderboardType());
            }

            throw new UnityException("TowerLeaderboardRewardsMHModule is NULL");
        }

        /// <summary>
        /// Sends the game, the lowercased target board and this session's ldbIdentifier to
        /// MoveToLdb. Success does nothing and failure is only logged, so flags set before the call
        /// stay as they are.
        /// </summary>
        public void MoveUserToNewLeaderboard(LeaderboardTypes.Types ldbType)
        {
            Dictionary<string, string> paramList = new Dictionary<string, string>();
            paramList.Add("game", ConfigManager.ConfigMain.Leaderboard_game);
            paramList.Add("ldb", ldbType.ToString().ToLower());
            paramList.Add("ldb_id", ldbIdentifier.ToString());

            WebRequest request = new WebRequest();

            var onSuccess = new WebRequest.WebRequestCallback.OnSuccess(delegate (WebRequest.Result result)
            {
            });

            var onFail = new WebRequest.WebRequestCallback.OnFail(delegate (WebRequest.Result result)
            {
                this.Log("MoveUserToNewLeaderboard Move failed" + result.response + result.statusCode.ToString());
            });

            request.Execute(GetLeaderboardApiUrl(GetLeaderboardApiVersion(), "MoveToLdb"), paramList, new WebRequest.WebRequestCallback(onSuccess, onFail));
        }

        /// <summary>
        /// Access LeaderboardTests over on scene editor component ls Leaderboard
        /// Asynchronize calls!
        /// </summary>
        public void MakeFakeUsersForTowerDailyLdb()
        {
            // Creates nine fake users on the current board, each through the same delete,
            // user-data and ranks chain, with every request carrying its own client_session and
            // ldb_id values.
            Dictionary<string, string> paramList = new Dictionary<string, string>();
            paramList.Add("game", ConfigManager.ConfigMain.Leaderboard_game);
            paramList.Add("type", ldbTypesManager.GetCurrentLeaderboardType().ToString().ToLower());
            for (int i = 0; i < 9; ++i)
            {
                // Equals i and is copied so that each closure keeps its own value; it sets both
                // the points and the fbid suffix.
                int fakeWins = i;
                string fakeLdbId = "cil_id_fake_" + i + "_" + System.Environment.UserName;
                string fakeSessionID = "session_fake_" + i + "_" + fakeWins + "_" + System.Environment.UserName;
                string fakeName = "user_fake_" + i + "__" + fakeWins + System.Environment.UserName;

                var request = new WebRequest();
                request.Execute(GetLeaderboardApiUrl(GetLeaderboardApiVersion(), "DeleteUser"), paramList, new WebRequest.WebRequestCallback(delegate (WebRequest.Result result)
                {
                    paramList["name"] = fakeName;
                    paramList["fbid"] = "fb_id_fake_111111111_" + fakeWins;
                    request = new WebRequest();
                    request.Execute(GetLeaderboardApiUrl(GetLeaderboardApiVersion(), "UserData"), paramList, new WebRequest.WebRequestCallback(delegate (WebRequest.Result result2)
                    {
                        // Points are the index times 1000, so index 3 gets 3000 and the nine users
                        // span 0 to 8000.
                        paramList["points"] = (fakeWins * 1000).ToString();
                        request = new WebRequest();
                        request.Execute(GetLeaderboardApiUrl(GetLeaderboardApiVersion(), "Ranks"), paramList, new WebRequest.WebRequestCallback(delegate (WebRequest.Result result3)
                        {
                            Logger.Warn("LeaderboardMakeFakeUsers RanksUpdate with success");
                        }, delegate (WebRequest.Result result3)
                        {
                            Logger.Warn("LeaderboardMakeFakeUsers RanksUpdate failed" + result.response + result.statusCode.ToString());
                        }), new Dictionary<string, string> { { "client_session", fakeSessionID }, { "ldb_id", fakeLdbId } }, true);
                    }, delegate (WebRequest.Result result2)
                    {
                        Logger.Warn("LeaderboardMakeFakeUsers UserDataUpdate failed" + result.response + result.statusCode.ToString());
                    }), new Dictionary<string, string> { { "client_session", fakeSessionID }, { "ldb_id", fakeLdbId } }, true);
                }, delegate (WebRequest.Result result)
                {
                    Logger.Warn("LeaderboardMakeFakeUsers DeleteUserUpdate failed" + result.response + result.statusCode.ToString());
                }), new Dictionary<string, string> { { "client_session", fakeSessionID }, { "ldb_id", fakeLdbId } }, true);
            }
        }

        /// <summary>
        /// Access LeaderboardTests over on scene editor component ls Leaderboard
        /// Asynchronize calls!
        /// </summary>
        public void CreateFakeUnbeatablePlayer()
        {
            // Adds a single fake user with 100000 points on the current board through the same
            // three-step chain, under fixed name, session and ldb_id values per OS user.
            Dictionary<string, string> paramList = new Dictionary<string, string>();
            paramList.Add("game", ConfigManager.ConfigMain.Leaderboard_game);
            paramList.Add("type", ldbTypesManager.GetCurrentLeaderboardType().ToString().ToLower());
            string fakeLdbId = "cil_id_fake_pro_" + System.Environment.UserName;
            string fakeSessionID = "session_fake_pro_" + System.Environment.UserName;
            string fakeName = "user_fake_pro_" + System.Environment.UserName;

            var request = new WebRequest();
            request.Execute(GetLeaderboardApiUrl(GetLeaderboardApiVersion(), "DeleteUser"), paramList, new WebRequest.WebRequestCallback(delegate (WebRequest.Result result)
            {
                paramList["name"] = fakeName;
                paramList["fbid"] = "fb_id_fake_222222222";
                request = new WebRequest();
                request.Execute(GetLeaderboardApiUrl(GetLeaderboardApiVersion(), "UserData"), paramList, new WebRequest.WebRequestCallback(delegate (WebRequest.Result result2)
                {
                    paramList["points"] = (100000).ToString();
                    request = new WebRequest();
                    request.Execute(GetLeaderboardApiUrl(GetLeaderboardApiVersion(), "Ranks"), paramList, new WebRequest.WebRequestCallback(delegate (WebRequest.Result result3)
                    {
                        Logger.Warn("LeaderboardMakeFakeUsers RanksUpdate with success");
                    }, delegate (WebRequest.Result result3)
                    {
                        Logger.Warn("LeaderboardMakeFakeUsers RanksUpdate failed" + result.response + result.statusCode.ToString());
                    }), new Dictionary<string, string> { { "client_session", fakeSessionID }, { "ldb_id", fakeLdbId } }, true);
                }, delegate (WebRequest.Result result2)
                {
                    Logger.Warn("LeaderboardMakeFakeUsers UserDataUpdate failed" + result.response + result.statusCode.ToString());
                }), new Dictionary<string, string> { { "client_session", fakeSessionID }, { "ldb_id", fakeLdbId } }, true);
            }, delegate (WebRequest.Result result)
            {
                Logger.Warn("LeaderboardMakeFakeUsers DeleteUserUpdate failed" + result.response + result.statusCode.ToString());
            }), new Dictionary<string, string> { { "client_session", fakeSessionID }, { "ldb_id", fakeLdbId } }, true);
        }
    }
}
