/*
 * Turns Escape key releases into a close request for the current modal.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Modals;
using Jalbelio.Events;

namespace Jalbelio.Navigation
{
	public class BackButtonManager : MHMonoBehaviour
	{
		/// <summary>
		/// False until the splash loader finishes or the quit screen enables the button. While
		/// false, presses are ignored.
		/// </summary>
		private bool canUse;

		private ModalInsertable currentModal;

		ThrottleCallback throttleCallback;


		public BackButtonManager()
		{}

		void Start()
		{
			base.Start();

			// Created before the module check so the throttle exists for any later Trigger call.
			// With a 0.5s throttle, repeated presses inside that window are limited by
			// ThrottleCallback.
			throttleCallback = new ThrottleCallback(ExecuteBack, "BackButtonThrottle");
			throttleCallback.throttleTime = 0.5f;

			BackButtonMHModule module = MHMonoBehaviour.GetMHModule<BackButtonMHModule>();

			// Deactivating the object stops Update, so without the module no key input is read and
			// no listeners are added.
			if (module == null || !module.enabled.AsBool)
			{
				base.gameObject.SetActive(false);
				return;
			}

			AddListeners();
		}

		void Update()
		{
			if (BackButtonPressed())
			{
				throttleCallback.Trigger();
			}
		}

		void OnDestroy()
		{
			if(eventBus != null) eventBus.RemoveAllListeners(this);
		}


		#region BackController Methods

		private void AddListeners()
		{

			eventBus.AddListener<SlotChannel.CurrentModalChanged>(this, e =>
				{
					if (e.modalVM != null)
					{
						// Assumes the modal's content holds the ModalInsertable on its first
						// child. A null modalVM leaves the previous modal stored.
						currentModal = e.modalVM.myContentGO.transform.GetChild(0).gameObject.GetComponent<ModalInsertable>();
					}
				});


			// QuitScreen on GameLobbyView
			eventBus.AddListener<QuitScreenChannel.EnableBackButton>(this, AtEnableBackButton);
			eventBus.AddListener<QuitScreenChannel.DisableBackButton>(this, AtDisableBackButton);

			// A debug event goes through the same throttle as a real key press.
			eventBus.AddListener<ApplicationChannel.DebugBackButtonPressed>(this, AtDebugBackButtonPressed);

			eventBus.AddListener<SplashScreenLoaderChannel.SplashScreenLoaderFinished>(this, e =>
				{
					canUse = true;
				});

		}


		/// <summary>
		/// Determines if the user pressed back button.
		/// </summary>
		/// <returns><c>true</c>, if the user pressed back button, <c>false</c> otherwise.</returns>
		private bool BackButtonPressed()
		{
			if (Input.GetKeyUp(KeyCode.Escape)) return true;

			return false;


		}


		/// <summary>
		/// Sends a close action to the top-level modal
		/// </summary>
		private void ExecuteBack()
		{
			if(!canUse) return;

			if (currentModal == null)
			{
				this.Log("Back button pressed but no current modal");
				return;
			}

			this.Log("Back button pressed. Sending close event to " + currentModal.modalView.gameObject.name);
			// Closes the modal by publishing on the modal's own bus, so it closes as if its close
			// control had been touched.
			currentModal.modalView.GetModel().myBus.Publish(new ModalChannel.AtModalTouchClose(true));
		}

		#endregion BackController Methods


		#region Event Handlers

		private void AtEnableBackButton(QuitScreenChannel.EnableBackButton e)
		{
			canUse = true;
		}

		private void AtDisableBackButton(QuitScreenChannel.DisableBackButton e)
		{
			canUse = false;
		}

		private void AtDebugBackButtonPressed(ApplicationChannel.DebugBackButtonPressed e)
		{
			throttleCallback.Trigger();
		}

		#endregion Event Handlers

	}
}
