/*
 * Shows a Facebook login or logout button in a modal, depending on whether FacebookManager reports
 * a logged-in user with data. AttachFacebookButton runs at Start or after the modal's
 * in-animation, subscribes to login, logout and failure events, and requests the FacebookManager.
 * The manager's arrival decides which button to attach. Buttons come through a
 * SlotChannel.AttachPrefab event and are kept in activeButton. Pressing one calls the manager,
 * releases the button to its pool and publishes FacebookButtonPressed. Login, logout or failure
 * attaches the next button after a one-second delay, and modal detach releases the current button.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;
using DG.Tweening;

public class FacebookButtonModalAttacher : MHMonoBehaviour, IModalEventListener
{
	/// <summary>
	/// Set only when the provider request answers; a button pressed before then throws.
	/// </summary>
	private FacebookManager fbManager = null;

	/// <summary>
	/// The last attached button, released to its pool when the modal detaches.
	/// </summary>
	protected GameObject activeButton = null;
	/// <summary>
	/// When false, the button is attached from AtModalInAnimationFinished instead of Start.
	/// </summary>
	public bool attachButtonAtStart = true;
	public string skinSlug = "MainMenuExtras";
	public string loginResourceSlug = "FacebookLogin";
	public string logoutResourceSlug = "FacebookLogout";
    
	private void Start()
	{
			if (attachButtonAtStart) {
					AttachFacebookButton ();
			}
	}

	#region IModalEventListener implementation

	public void AtModalAttach (Jalbelio.Events.ModalChannel.AtModalAttach e)
	{
	}

	public void AtModalShow (Jalbelio.Events.ModalChannel.AtModalShow e)
	{
	}

	public void AtModalClickOverlay (Jalbelio.Events.ModalChannel.AtModalClickOverlay e)
	{
	}

	public void AtModalClickClose (Jalbelio.Events.ModalChannel.AtModalTouchClose e)
	{
	}

	public void AtModalHide (Jalbelio.Events.ModalChannel.AtModalHide e)
	{
	}

	public void AtModalDetach (Jalbelio.Events.ModalChannel.AtModalDetach e)
	{
		if (activeButton != null)
		{
			IPoolRelease pool = activeButton.GetComponent<IPoolRelease>();
			if (pool != null)
			{
				pool.ReleaseObject();
			}
		}
	}

	public void AtModalEnter (Jalbelio.Events.ModalChannel.AtModalEnter e)
	{
	}

	public void AtModalExit (Jalbelio.Events.ModalChannel.AtModalExit e)
	{
	}

	public void AtModalInAnimationFinished (Jalbelio.Events.ModalChannel.AtModalInAnimationFinished e)
	{
		if (!attachButtonAtStart) {
				AttachFacebookButton ();
		}
	}

	public void AtModalOutAnimationFinished (Jalbelio.Events.ModalChannel.AtModalOutAnimationFinished e)
	{
	}

	#endregion

	private void AttachFacebookButton()
	{
			EventBus.Instance.AddListener<Jalbelio.Events.FacebookChannel.Login>(this, AtFacebookLogin);
			EventBus.Instance.AddListener<Jalbelio.Events.FacebookChannel.Logout>(this, AtFacebookLogout);
			EventBus.Instance.AddListener<Jalbelio.Events.FacebookChannel.LoginFailed>(this, AtFacebookLoginFailed);

			// The FacebookManager arrives through this listener, and the choice between login and
			// logout button is made only then.
			EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<FacebookManager>>(this, delegate(Jalbelio.Events.StickyChannel.ProviderRequestAsync<FacebookManager> e) {
					fbManager = e.instance;

					if (fbManager.isLoggedInAndHasData()) {
							AttachLogoutButton();
					} else {
							AttachLoginButton();
					}
			});
	}

	private void AttachLoginButton()
	{
			EventBus.Instance.Publish(new SlotChannel.AttachPrefab(skinSlug, loginResourceSlug, "facebook_button_login", delegate(GameObject loginGO) {
					if (loginGO == null)
					{
							return;
					}

					loginGO.SetActive(true);

					UnityEngine.UI.Button button = loginGO.GetComponent<UnityEngine.UI.Button>();
				
					if (button == null)
					{
							return;
					}
				
					// The click handler releases the button it belongs to, so each button is used
					// once and a new one is attached on the next Facebook event.
					button.onClick.AddListener(delegate() {
							if (fbManager == null)
							{
									throw new UnityException("fbManager is null in profile menu");
							}
						
							DoLogin();
						
							IPoolRelease pool = loginGO.GetComponent<IPoolRelease>();
							pool.ReleaseObject();
							// false marks a login press; the logout button publishes true.
							EventBus.Instance.Publish(new Jalbelio.Events.FacebookChannel.FacebookButtonPressed(false));
					});
					
					activeButton = loginGO;
			}, gameObject, true));
	}

	private void DoLogin()
	{
			fbManager.LoginFB ();
	}

	private void AttachLogoutButton()
	{
			EventBus.Instance.Publish(new SlotChannel.AttachPrefab(skinSlug, logoutResourceSlug, "facebook_button_logout", delegate(GameObject logoutGO) {

					if (logoutGO == null) 
					{
							Debug.LogError("logoutGO is null after attach");
							return;
					}

					logoutGO.SetActive(true);

					UnityEngine.UI.Button button = logoutGO.GetComponent<UnityEngine.UI.Button>();
				
					button.onClick.AddListener(delegate() {
							if (logoutGO == null) 
							{
									Debug.LogError("logoutGO is null after pressing it.");
									return;
							}

							if (fbManager == null)
							{
									throw new UnityException("fbManager is null in profile menu");
							}

							DoLogout();
						
							IPoolRelease pool = logoutGO.GetComponent<IPoolRelease>();
							if (pool != null) 
							{
									pool.ReleaseObject();
							} 
							else 
							{
									Debug.LogError("logoutGO missing IPoolRelease");
							}
							
							EventBus.Instance.Publish(new Jalbelio.Events.FacebookChannel.FacebookButtonPressed(true));
					});
					
					activeButton = logoutGO;
			}, gameObject, true));
	}

	private void DoLogout()
	{
			fbManager.Logout ();
	}

	#region FacebookChannel bindings

	public void AtFacebookLogin(Jalbelio.Events.FacebookChannel.Login e)
	{
			// Swaps in the logout button one second after login through a DOTween sequence, not
			// straight away.
			Sequence sequence = DOTween.Sequence();
			sequence.AppendInterval(1f);
			sequence.AppendCallback(AttachLogoutButton);
			sequence.Play();
	}

	public void AtFacebookLogout(Jalbelio.Events.FacebookChannel.Logout e)
	{
			Sequence sequence = DOTween.Sequence();
			sequence.AppendInterval(1f);
			sequence.AppendCallback(AttachLoginButton);
			sequence.Play();
	}

	/// <summary>
	/// A failed login brings back the login button, the same as a logout.
	/// </summary>
	public void AtFacebookLoginFailed(Jalbelio.Events.FacebookChannel.LoginFailed e)
	{
			Sequence sequence = DOTween.Sequence();
			sequence.AppendInterval(1f);
			sequence.AppendCallback(AttachLoginButton);
			sequence.Play();
	}

	#endregion
}
