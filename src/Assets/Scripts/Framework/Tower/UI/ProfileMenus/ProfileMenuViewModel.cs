/*
 * Profile menu panel for Tower that shows lifetime and best stats from the player storage. It
 * opens the leaderboard, FTUE and scoring screens through throttled button clicks and keeps the
 * auto-win setting in step with a toggle. It also shows a Facebook login or logout button. Storage
 * and the Facebook manager arrive through provider callbacks registered in Start: the first fills
 * the stats and the second picks which Facebook button to attach. Later login, logout and
 * failed-login events swap the button after one second.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Jalbelio;
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Navigation;
using Jalbelio.UI;
using Jalbelio.Utils;
using AlraVex;

namespace Jalbelio.Tower
{
	public class ProfileMenuViewModel : MHMonoBehaviour
	{
		/// <summary>
		/// Set by the provider callback; the Facebook button click handlers throw if it is still
		/// null.
		/// </summary>
		private FacebookManager fbManager;
		private PlayerStorageTowerBase storageManager;

		public Text lifeTimeScoreText;
		public Text highestDailyScoreText;
		public Text highestDailyRankText;
		public Text highestlevelreachedText;
		public Button leaderboardButton;
		public Button ftueButton;
		public Button scoringButton;
        public DraggableToggle autoWinToggle;

        /// <summary>
        /// Each wraps one open action under its own string key and is triggered by the matching
        /// button.
        /// </summary>
        ThrottleCallback ldbBtnClick;
        ThrottleCallback ftueBtnClick;
        ThrottleCallback scoreBtnClick;

		// Use this for initialization
		void Start ()
		{
			// UpdateValues runs only from this callback, so the labels are filled once storage is
			// provided.
			EventBus.Instance.AddListener<ProviderRequestAsync<PlayerStorageTowerBase>> (this, (ProviderRequestAsync<PlayerStorageTowerBase> e) => {
				storageManager = e.instance;
				UpdateValues ();
			});

			AddNavButtonsClickListeners ();

			AttachFacebookButton();
		}

		void UpdateValues()
		{
			if (storageManager == null) {
				Logger.Error ("Profile menu : Storage is NULL!");
				return;
			}

			// Adds ScoreCurrentMemory to ScoreLifetimeSum, then shortens the total for display.
			double totalScore = storageManager.ScoreLifetimeSum + storageManager.ScoreCurrentMemory;
			lifeTimeScoreText.text = FormattingUtils.DoubleToShortString (totalScore);

			highestDailyScoreText.text = storageManager.ScoreAllTimeHigh.ToString ();

			int allTimeHighRank = storageManager.RankAllTimeHigh;
			// Both 0 and int.MaxValue are treated as no rank and shown as "-"; a rank of 12 shows
			// as "12".
			if (allTimeHighRank == 0 || allTimeHighRank == int.MaxValue) {
				highestDailyRankText.text = "-";
			} 
			else {
				highestDailyRankText.text = allTimeHighRank.ToString ();
			}

			highestlevelreachedText.text = storageManager.RoundAllTimeHigh.ToString();
		}

		void AddNavButtonsClickListeners(){

			ldbBtnClick = new ThrottleCallback(()=>{
				OpenLeaderboard();
			}, "profileMenuLdbButtonClick");

			leaderboardButton.onClick.AddListener(() => {
                ldbBtnClick.Trigger();
            });

            ftueBtnClick = new ThrottleCallback(()=>{
				OpenFTUE();
            }, "profileMenuFTUEButtonClick");

			ftueButton.onClick.AddListener(() => { 
				ftueBtnClick.Trigger();
			});

            scoreBtnClick = new ThrottleCallback(()=>{
				OpenScoring();
			}, "profileMenuScoreButtonClick");


			scoringButton.onClick.AddListener(() => { 
                scoreBtnClick.Trigger();
			});

            // The value is set before the listener is added, so this initial sync publishes
            // nothing.
            autoWinToggle.SetValue(UserProfileSettings.AutoWinSetting);
            autoWinToggle.onValueChanged.AddListener((bool newValue) => {
                // Publishing only on a real change keeps a repeated value from sending another
                // AutoWin event. The event goes out before the stored setting is updated.
                if (newValue != UserProfileSettings.AutoWinSetting) {
                    EventBus.Instance.Publish(new UserProfileSettingsChannel.AutoWin(newValue));
                    UserProfileSettings.AutoWinSetting = newValue;
                }
            });
		}

		void OpenLeaderboard(){
			EventBus.Instance.Publish(new NavigationChannel.Open(new TowerNavigationChannel.TowerLeaderboardScreen(Navigation.Manager.ScreenType.Modal), true));
		}

		void OpenFTUE(){
			EventBus.Instance.Publish(new NavigationChannel.Open(new MHNavigationChannel.FTUEScreen(Navigation.Manager.ScreenType.Modal), true));
		}

		void OpenScoring(){
			EventBus.Instance.Publish(new NavigationChannel.Open(new Jalbelio.SinglePlayer.SinglePlayerNavigationChannel.ScoreRulesScreen(Navigation.Manager.ScreenType.Modal)));
		}

		// ################################
		// FACEBOOK 
		// ################################

		void AttachFacebookButton()
		{
			EventBus.Instance.AddListener<FacebookChannel.Login> (this, AtFacebookLogin);
			EventBus.Instance.AddListener<FacebookChannel.Logout> (this, AtFacebookLogout);
			EventBus.Instance.AddListener<FacebookChannel.LoginFailed> (this, AtFacebookLoginFailed);
			// Chooses the first button from the manager's logged-in state; after that, the Login,
			// Logout and LoginFailed handlers take over.
			EventBus.Instance.AddListener<ProviderRequestAsync<FacebookManager>> (this, (ProviderRequestAsync<FacebookManager> e) => {
				fbManager = e.instance;
				if(fbManager.isLoggedInAndHasData()){
					AttachLogoutButton();
				}else{
					AttachLoginButton();                                
				}
			});
		}

        public void AtFacebookLogin(FacebookChannel.Login e)
        {
            // Waits one second before switching to the logout button; the logout and failed-login
            // handlers do the same for the login button.
            Sequence facebookButtonLoginSequence = DOTween.Sequence();

            facebookButtonLoginSequence.AppendInterval(1.0f);

            facebookButtonLoginSequence.AppendCallback(() => {
                AttachLogoutButton();
            });

            facebookButtonLoginSequence.Play();
        }

        public void AtFacebookLogout(FacebookChannel.Logout e)
        {
            Sequence facebookButtonLogoutSequence = DOTween.Sequence ();

            facebookButtonLogoutSequence.AppendInterval (1.0f);

            facebookButtonLogoutSequence.AppendCallback (() => {
                AttachLoginButton();
            });

            facebookButtonLogoutSequence.Play ();
        }

        public void AtFacebookLoginFailed(FacebookChannel.LoginFailed e)
        {
            Sequence facebookButtonLoginFailedSequence = DOTween.Sequence ();

            facebookButtonLoginFailedSequence.AppendInterval (1.0f);

            facebookButtonLoginFailedSequence.AppendCallback (() => {
                AttachLoginButton();
            });

            facebookButtonLoginFailedSequence.Play ();
        }
		void AttachLoginButton(){
            // Requests the login prefab into the facebook_button_login slot under this object. A
            // missing object or Button makes the callback return silently.
            EventBus.Instance.Publish (new SlotChannel.AttachPrefab ("FacebookButtons", "Login", "facebook_button_login", (GameObject loginGO) => {
				if(loginGO == null) {
					return;
				}
							
				loginGO.SetActive(true);

				var loginButton = loginGO.GetComponent<Button> ();

				if(loginButton == null) {
					return;
				}

				// A click starts the login, returns the button to its pool and publishes
				// FacebookButtonPressed with false. A new button appears only once a Login or
				// LoginFailed event arrives.
				loginButton.onClick.AddListener (() => {
					if(fbManager == null) {
						throw new UnityException("fbManager is null in profile menu");
					}

					fbManager.LoginFB();
					loginGO.GetComponent<IPoolRelease>().ReleaseObject();
					EventBus.Instance.Publish(new FacebookChannel.FacebookButtonPressed(false));
				});
            }, gameObject));
		}

		void AttachLogoutButton(){
			// Mirrors the login button, but logs errors instead of returning silently, calls
			// Logout and publishes FacebookButtonPressed with true.
			EventBus.Instance.Publish (new SlotChannel.AttachPrefab ("FacebookButtons", "Logout", "facebook_button_logout", (GameObject logoutGO) => {
				if(logoutGO == null) {
					Debug.LogError("logoutGO is null after attach");
					return;
				}

				logoutGO.SetActive(true);
											
				Button logoutButton = logoutGO.GetComponent<Button> ();

				logoutButton.onClick.AddListener (() => {
					if (logoutGO == null) {
						Debug.LogError("logoutGO is null after pressing it.");
						return;
					}

					if(fbManager == null) {
						throw new UnityException("fbManager is null in profile menu");
					}

					fbManager.Logout();

					IPoolRelease releaseComponent = logoutGO.GetComponent<IPoolRelease>();
					if(releaseComponent == null) {
						Debug.LogError ("logoutGO missing IPoolRelease");
					} else {
						releaseComponent.ReleaseObject ();
					}
					
					EventBus.Instance.Publish(new FacebookChannel.FacebookButtonPressed(true));
				});
			}, gameObject));
		}
	}
}
