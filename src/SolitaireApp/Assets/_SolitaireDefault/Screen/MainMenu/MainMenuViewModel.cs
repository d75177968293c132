/*
 * Drives the main menu modal. On attach it wires the play button and fills the MainMenuExtras slot
 * with extras, quest, more-games and Facebook buttons as their providers arrive over the EventBus.
 * It unlocks the play and extras buttons once the in-animation ends. The Facebook button switches
 * between login and logout: the provided FacebookManager's state picks the first one, and later
 * Login, Logout and LoginFailed events attach the opposite button one second later. AtModalDetach
 * removes every listener.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Modals;
using Jalbelio.Events;
using Jalbelio.Base;
using static Jalbelio.Events.StickyChannel;
using static Jalbelio.Navigation.Manager;

namespace AlraVex
{
    public class MainMenuViewModel : MHMonoBehaviour, IModalEventListener
    {
		public FacebookManager fbManager;
		protected ModalViewModel myModalView;
		public bool attachMoreGamesButton = true;

		protected GameObject playGO;
		[HideInInspector]
		public Button extrasButton;
		[HideInInspector]
		public Button playButton;

		protected bool questButtonEnabled = true;
		protected bool questButtonOpenMHModal = true;

		protected ThrottleCallback questBtn;

		protected Jalbelio.SplitTests.SplitTestsManager splitTestsManager;

		private QuestMHModule questsV2Module;
		private Jalbelio.QuestsV2.QuestManager questV2Manager;

        #region IModalEventListener implementation

		public void AtModalAttach (Jalbelio.Events.ModalChannel.AtModalAttach e)
        {
            Log("FBLVM", "AtModalAttach");

			myModalView = e.modalViewModel;
			questsV2Module = Jalbelio.Base.MHMonoBehaviour.GetMHModule<QuestMHModule>();

			playGO = transform.Find("Panel/play").gameObject;
			playButton = playGO.GetComponent<UnityEngine.UI.Button> ();
			playButton.onClick.AddListener (() => {
				this.AtPlayButtonClick ();
			});

			// Disable することでボタンのクリックを一時的に受け付けなくする
			playGO.GetComponent<UnityEngine.UI.Button>().interactable = false;

			// 該当スロットにPrefabを登録する
			EventBus.Instance.Publish (new SlotChannel.AttachPrefab ("MainMenuExtras", "ExtrasBtn", "extras_button", delegate (GameObject go) {

				// Runs when the slot delivers the prefab; extrasButton stays null until then.
				extrasButton = go.GetComponent<UnityEngine.UI.Button>();

			}, null));

			// Disable することでボタンのクリックを一時的に受け付けなくする
			if(extrasButton != null) {
				// Takes effect only if the slot callback has already set extrasButton by this
				// point.
				extrasButton.interactable = false;
			}

			EventBus.Instance.AddListener<ProviderRequestAsync<Jalbelio.SplitTests.SplitTestsManager>> (this, delegate(ProviderRequestAsync<Jalbelio.SplitTests.SplitTestsManager> ev) {

				splitTestsManager = ev.instance;

				if(splitTestsManager.HasData()){
					// Both flags default to true when the split test has no value for the key.
					questButtonEnabled = splitTestsManager.GetCurrentData().GetValueFor("quest_button_available", "TRUE").AsBool;
					questButtonOpenMHModal = splitTestsManager.GetCurrentData().GetValueFor("quest_button_our_modal", "TRUE").AsBool;
				}

			});

			// The quests button is offered only when the quests module exists and is enabled, and
			// only after a QuestManager instance is provided.
			if (questsV2Module != null && questsV2Module.enabled.AsBool == true) {
				EventBus.Instance.AddListener<ProviderRequestAsync<Jalbelio.QuestsV2.QuestManager>> (this, delegate(ProviderRequestAsync<Jalbelio.QuestsV2.QuestManager> ev) {
					questV2Manager = ev.instance;

					if (questV2Manager != null) {
						// Clicks go through a ThrottleCallback named mainMenuQuestBtn with
						// throttleTime 0.4 instead of calling AtQuestsV2ButtonClick directly.
						questBtn = new ThrottleCallback (AtQuestsV2ButtonClick, "mainMenuQuestBtn");
						questBtn.throttleTime = 0.4f;
						EventBus.Instance.Publish (new SlotChannel.AttachPrefab ("MainMenuExtras", "QuestsV2Btn", "quests_button", delegate (GameObject go) {

							go.GetComponent<Button> ().onClick.AddListener (() =>
								questBtn.Trigger ()
							);

						}, null));
					}
				});
			}

			// All four conditions must hold, including at least one valid more-games interstitial,
			// or no more-games button is attached.
			if (attachMoreGamesButton && 
				CrossPromo.RenlaLor.isEnabled &&
				CrossPromo.RenlaLor.GetInstance().bannerManager.initialized &&
				CrossPromo.RenlaLor.GetInstance().HasAnyValidInterstitials(CrossPromo.MHxPromo.PlacementZone.INTERSTITIAL_MORE_GAMES_BUTTON)) {
				EventBus.Instance.Publish (new SlotChannel.AttachPrefab ("XpromoModalsAndBanners", "MoreGamesButton", "slot_crosspromo_moregames_button", null, gameObject));
			}


            LoadFacebookButton();
        }

		public void AtModalShow (Jalbelio.Events.ModalChannel.AtModalShow e)
        {
			Log("FBLVM", "AtModalShow");
        }

		public void AtModalClickOverlay (Jalbelio.Events.ModalChannel.AtModalClickOverlay e)
        {
        }

		public void AtModalHide (Jalbelio.Events.ModalChannel.AtModalHide e)
        {
        }

		public void AtModalDetach (Jalbelio.Events.ModalChannel.AtModalDetach e)
        {
            // Also drops the Facebook and provider subscriptions made during attach.
            EventBus.Instance.RemoveAllListeners(this);
        }

		public void AtModalClickClose (Jalbelio.Events.ModalChannel.AtModalTouchClose e)
        {
			// Only the back button opens the quit screen; other close touches do nothing.
			if(e.isBackButton) {
				EventBus.Instance.Publish (new Jalbelio.Navigation.NavigationChannel.Open(new MHNavigationChannel.QuitMenuScreen(ScreenType.Modal)));		
			}
        }

		public void AtModalEnter (Jalbelio.Events.ModalChannel.AtModalEnter e)
        {
        }

		public void AtModalExit (Jalbelio.Events.ModalChannel.AtModalExit e)
        {
        }

        #endregion

		public void AtModalInAnimationFinished (Jalbelio.Events.ModalChannel.AtModalInAnimationFinished e)
		{
			AnimFinished ();
		}

		public void AtModalOutAnimationFinished (Jalbelio.Events.ModalChannel.AtModalOutAnimationFinished e)
		{
		}

		public void AtPlayButtonClick()
		{
			// The tournament origin is published before Finish closes the menu.
			EventBus.Instance.Publish (new TournamentChannel.TournamentOriginChanged (TournamentStartOrigin.MainMenu));

			Log("MM", "click on play");
			myModalView.Finish();
		}
	
		public void AtQuestsV2ButtonClick ()
		{
			EventBus.Instance.Publish (new Jalbelio.Navigation.NavigationChannel.Open (new MHNavigationChannel.QuestsV2Screen ()));
		}

		// Load button & Check isLoggedIn
		void LoadFacebookButton(){

			// The provider callback chooses the first button with isLoggedInAndHasData, which
			// needs both an SDK session and processed userData.
			EventBus.Instance.AddListener<Jalbelio.Events.FacebookChannel.Login> (this, AtFacebookLogin);
			EventBus.Instance.AddListener<Jalbelio.Events.FacebookChannel.Logout> (this, AtFacebookLogout);
			EventBus.Instance.AddListener<Jalbelio.Events.FacebookChannel.LoginFailed> (this, AtFacebookLoginFailed);

			EventBus.Instance.AddListener<ProviderRequestAsync<FacebookManager>>(this, delegate(ProviderRequestAsync<FacebookManager> ev) {
				fbManager = ev.instance;

				if(fbManager.isLoggedInAndHasData()){
					AttachLogoutButton();
				} else {
					AttachLoginButton();
				}
			});
		}
		
		void AttachLoginButton(){
			// The pooled button is released when clicked, so it is gone until the next Login,
			// Logout or LoginFailed event attaches a new one.
			EventBus.Instance.Publish (new SlotChannel.AttachPrefab ("MainMenuExtras", "FacebookLogin", "facebook_button_login", delegate (GameObject loginGO) {

				if(loginGO == null) return;

				loginGO.SetActive(true);

				Button loginBtn = loginGO.GetComponent<Button>();
				if(loginBtn == null) return;

				loginBtn.onClick.AddListener(delegate {
					
					if(fbManager == null){
						throw new UnityException("fbManager is null in mainmenu");
					}
					
					// Login starts before the button is released; FacebookButtonPressed(false)
					// marks the login button, true the logout one.
					fbManager.LoginFB();

					loginGO.GetComponent<IPoolRelease>().ReleaseObject();

					EventBus.Instance.Publish(new Jalbelio.Events.FacebookChannel.FacebookButtonPressed(false));

				});

			}, gameObject, true));
		}
		
		void AttachLogoutButton(){
			
			EventBus.Instance.Publish (new SlotChannel.AttachPrefab ("MainMenuExtras", "FacebookLogout", "facebook_button_logout", delegate (GameObject logoutGO) {

				
				if(logoutGO == null) {
					Debug.LogError("logoutGO is null after attach");
					return;
				}
				
				logoutGO.SetActive(true);
				
				Button logoutBtn = logoutGO.GetComponent<Button>();
				
				// Mirrors the login button: logs out, returns the object to its pool, then
				// publishes FacebookButtonPressed(true).
				logoutBtn.onClick.AddListener(delegate {

					if(logoutGO == null) {
						Debug.LogError("logoutGO is null after pressing it.");
						return;
					}
					
					if(fbManager == null){
						throw new UnityException("fbManager is null in mainmenu");
					}
					
					fbManager.Logout();
					
					IPoolRelease poolRelease = logoutGO.GetComponent<IPoolRelease>();
					
					if(poolRelease == null){
						Debug.LogError("logoutGO missing IPoolRelease");
					} else {
						poolRelease.ReleaseObject();
					}
					
					EventBus.Instance.Publish(new Jalbelio.Events.FacebookChannel.FacebookButtonPressed(true));
					
				});
				
			}, gameObject, true));
		}

		public void AtFacebookLogin(Jalbelio.Events.FacebookChannel.Login e){
			// Invoke calls by method name after one second, so renaming AttachLogoutButton or
			// AttachLoginButton breaks these calls without a compile error.
			Invoke ("AttachLogoutButton", 1);
		}

		public void AtFacebookLogout(Jalbelio.Events.FacebookChannel.Logout e){
			Invoke ("AttachLoginButton", 1);
		}

		public void AtFacebookLoginFailed(Jalbelio.Events.FacebookChannel.LoginFailed e){
			Invoke ("AttachLoginButton", 1);
		}

		/// <summary>
		/// Called when the in-animation finishes; only buttons that exist and are still
		/// non-interactive are changed.
		/// </summary>
		public void AnimFinished ()
		{
			// 入店時のアニメーションが（ほぼ）完了したタイミングでDisableしていたボタンを Enable にすることで、
			// クリックイベントを受けられる状態にする

			if (playButton != null
				&& playButton.gameObject != null
				&& ! playButton.interactable) {
				playButton.interactable = true;
			}

			if (extrasButton != null
				&& extrasButton.gameObject != null
				&& ! extrasButton.interactable) {
				extrasButton.interactable = true;
			}
		}
    }
}
