/*
 * Fills the start ribbon. Init captures the tournament manager through a sticky provider listener
 * and sets the title to the round number or the practice text. It then publishes
 * GameCountdownStarted with the resulting tournament type and sets up the online-users counter.
 * InitAvatars, called later by the modal, takes the current tournament match or else the practice
 * match, and spawns a pooled avatar under the matching placeholder for the local player and for
 * the opponent. Every listener added here is removed in OnDestroy.
 */
using UnityEngine;
using System.Collections.Generic;
using AlraVex;
using UnityEngine.UI;
using Jalbelio.ResourceLoading;

using Jalbelio.Base;
using Jalbelio.Events;
using System;

namespace AlraVex
{
    public class GameStartViewModel : MHMonoBehaviour
    {

        [SerializeField] GameObject userAvatarPlaceholder;
        [SerializeField] GameObject opponentAvatarPlaceholder;

        [SerializeField] Text ribbonTitle;

        Text onlineUsersText;
        Transform onlineUsersGO;

        public float TIME_TO_WAIT_AFTER_GAME_START = 5f;

        private TournamentManager tournamentManager;
        private OnlineUsersManager onlineUsersManager;

        /// <summary>
        /// Stays Normal unless the practice branch of Init runs; this is the value sent with
        /// GameCountdownStarted.
        /// </summary>
        private TournamentType tournamentType = TournamentType.Normal;

        public void Init()
        {
            // The tournamentManager check runs right after this registration, so the title is set
            // only if the handler has already run by then. If it has not, neither branch fires and
            // the type stays Normal.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, ev =>
            {
                // The as cast yields null when the provided BaseTournamentManager is not a
                // TournamentManager, which also skips both branches.
                tournamentManager = ev.instance as TournamentManager;
            });

            if (tournamentManager != null && tournamentManager.GetCurrentTournamentModel() != null)
            {
                if(ribbonTitle != null)
                {
                    Dictionary<string, string> replacements = new Dictionary<string, string>();
                    // Example: round 3 puts "3" under round_number for the GAME_START_ROUND text.
                    replacements.Add("round_number", tournamentManager.GetCurrentTournamentModel().GetRoundNumber().ToString());
                    ribbonTitle.text = Language.Get("GAME_START_ROUND", replacements);
                }
            }
            else if (tournamentManager != null && tournamentManager.GetPracticeGameModel() != null)
            {
                tournamentType = TournamentType.Practice;
                ribbonTitle.text = Language.Get("PRACTICE_START_RIBBON");
            }

            EventBus.Instance.Publish(new TournamentChannel.GameCountdownStarted(tournamentType));
            InitOnlineUsers();
        }
        protected void InitOnlineUsers()
        {
            try
            {
                // The path is relative to this transform; if that child is missing, the warning
                // below is logged and the counter is left untouched.
                onlineUsersGO = transform.Find("StartRibbonElements/OnlineUsers");
                OnlineUsersMHModule module = GetMHModule<OnlineUsersMHModule>();

                if (onlineUsersGO != null)
                {
					// If the text child is missing, calling GetComponent on null throws, and the
					// catch below logs the exception instead of letting it escape Init.
					onlineUsersText = onlineUsersGO.Find("OnlineUsersCountText").GetComponent<Text>();
                }

                // onlineUsersManager is read just after this registration, so the counter is shown
                // only if the handler has already run; otherwise the counter object is hidden.
                EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<OnlineUsersManager>>(this, ev =>
                {
                    onlineUsersManager = ev.instance;
                });

                if (onlineUsersGO == null)
                {
                    Debug.LogWarning("Missing GameObject OnlineUsers from StartRibbon prefab");
                }
                else if (onlineUsersManager == null || module == null || !module.enabled.AsBool)
                {
                    onlineUsersGO.gameObject.SetActive(false);
                }
                else
                {
                    onlineUsersGO.gameObject.SetActive(true);
                    SetOnlineUsersView(onlineUsersManager.GetOnlineUsers());
                }
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }
        public void InitAvatars()
        {
            // A null current model casts to null, so the practice match is used instead.
            TournamentModel tournamentModel = (TournamentModel)tournamentManager.GetCurrentTournamentModel();
            PracticeGameModel practiceModel = tournamentManager.GetPracticeGameModel();

            PlayerMatch match = tournamentModel != null ? tournamentModel.GetCurrentUserMatch() :
                (practiceModel != null ? practiceModel.GetPracticeMatch() : null);

            if (match != null)
            {
                Player playerOne = match.GetLocalPlayer();
                // The opponent is whichever player is not the local one, compared by reference: if
                // player 1 is local, player 2 is chosen, and otherwise player 1.
                Player playerTwo = match.GetPlayer1() == playerOne ? match.GetPlayer2() : match.GetPlayer1();

                SetAvatarForPlayer(playerOne, userAvatarPlaceholder);
                SetAvatarForPlayer(playerTwo, opponentAvatarPlaceholder);
            }
            else
            {
                Logger.Error("GameStartViewModel - no match available in current tournament model");
            }
        }

        private void SetAvatarForPlayer(Player player, GameObject parentObject)
        {
            // Each call spawns a new pooled avatar; the modal's detach releases every AvatarView
            // under it.
            GameObject avatarPref = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("Avatar", "Avatar"));
            avatarPref.GetComponent<AvatarView>().AttachModel(player);
            avatarPref.GetComponent<AvatarView>().SetHightlight(true);
            avatarPref.GetComponent<AvatarView>().SetGlow(true);
            avatarPref.transform.SetParent(parentObject.transform);

            // Runs after SetParent, so the reset applies to the transform relative to the
            // placeholder.
            GameObjectHelper.ResetLocalPositionScaleRotation(avatarPref);
        }

        private void SetOnlineUsersView(int currentOnlineUsers)
        {
            // A missing text field does not throw; an error is logged and the count is not shown.
            if (onlineUsersText != null)
                onlineUsersText.text = currentOnlineUsers.ToString();
            else
                Logger.Error("GameStartViewModel - OnlineUsersText in StartRibbon is null");
        }

        protected void OnDestroy()
        {
            EventBus.Instance.RemoveAllListeners(this);
        }
    }
}
