/*
 * Modal wrapper around the quest list. On attach it fills two slots, the quest list and a currency
 * balance, and wires two throttled shortcut buttons. Every close path goes through FinishModal,
 * which acts at most once. When the in-animation ends, the quest list is told to pay out and mark
 * quests, and the modal announces itself as opened. After detach, the chosen shortcut is replayed
 * as a click on the main menu's play or extras button.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Base;
using Jalbelio.QuestsV2;
using Jalbelio.Modals;
using Jalbelio.Events;
using System;
using AlraVex;
using UnityEngine.EventSystems;
using DG.Tweening;
using Jalbelio.Currencies;

namespace Jalbelio.QuestsV2
{
	public class QuestsV2ViewModal : MHMonoBehaviour, IModalEventListener
	{
		private QuestsV2ViewModel questViewModel;
		private ModalViewModel myModalView;

		public Button dummyPlayButton;
		public Button dummyExtrasButton;
		public GameObject balanceBlocker;
		private bool playButtonClicked;
		private bool extrasButtonClicked;
		/// <summary>
		/// Stays false until AtModalAttach has finished wiring, so FinishModal and the shortcut
		/// buttons ignore input before then. FinishModal sets it back to false, so a second close
		/// does nothing.
		/// </summary>
		private bool canClose;

		void Start()
		{
			base.Start();
		}

		public void AtModalAttach(ModalChannel.AtModalAttach e)
		{
			myModalView = e.modalViewModel;
			myModalView.ShowCloseButton();

			EventBus.Instance.Publish(new SlotChannel.AttachPrefab(
				"QuestsV2",
				"MainPrefab",
				"slot_quests_v2_prefab",
				new SlotChannel.CustomModalSetup(go =>
				{
					// The quest list view model is found in the attached prefab and initialised
					// with its defaults: the close-button background is shown and its own close
					// button is hidden.
					questViewModel = go.GetComponentInChildren<QuestsV2ViewModel>();
					questViewModel.Init();
				}),
					gameObject
				)
			);

			EventBus.Instance.Publish(new SlotChannel.AttachPrefab(
				"CurrencyBalance",
				"BalanceHolderPrefab",
				"slot_balance",
				new SlotChannel.CustomModalSetup(go =>
				{
					// The balance prefab's conversion text is hidden if it exists. A prefab
					// without the BalanceHolder component throws.
					Transform bottomText = go.transform.Find("ConversionText");

					if (bottomText != null)
					{
							bottomText.gameObject.SetActive(false);
					}

					BalanceHolder balanceHolder = go.GetComponent<BalanceHolder>();

					if (balanceHolder != null)
					{
							balanceHolder.AddComponentsInHolders(gameObject, null, true, this);
							balanceHolder.SetAdditionalOptions(false, 1);
					}
					else
					{
							throw new UnityException("BalanceHolder prefab missing the BalanceHolder.cs!");
					}
				}),
					gameObject
				)
			);

			EventBus.Instance.AddListener<ShopChannel.BalanceInfoBubbleOpened>(this, EnableBlocker);

			#region Dummy button actions

			// Each shortcut only records which button was pressed and closes the modal. The real
			// play or extras action is replayed later in AtModalDetach, and the 0.5 s throttle
			// limits repeated triggers.
			ThrottleCallback dummyPlayPuttonClick = new ThrottleCallback (() => {
				playButtonClicked = true;
				FinishModal();
			}, "QuestsV2_DummyPlay");
			dummyPlayPuttonClick.throttleTime = 0.5f;

			dummyPlayButton.onClick.AddListener (() => {
				if(!canClose)
					return;

				dummyPlayPuttonClick.Trigger ();
			});

			ThrottleCallback dummyExtrasButtonClick = new ThrottleCallback (() => {
				extrasButtonClicked = true;
				FinishModal();
			}, "QuestsV2_DummyExtras");
			dummyExtrasButtonClick.throttleTime = 0.5f;

			dummyExtrasButton.onClick.AddListener (() => {
				if(!canClose)
					return;

				dummyExtrasButtonClick.Trigger ();
			});

			#endregion

			canClose = true;
		}

		public void AtModalShow(ModalChannel.AtModalShow e)
		{
		}

		public void Finish()
		{
			myModalView.Finish();
		}

		public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
		{
			FinishModal ();
		}

		public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
		{
			FinishModal ();
		}

		public void AtModalHide(ModalChannel.AtModalHide e)
		{
			myModalView.HideCloseButton();
		}

		public void AtModalDetach(ModalChannel.AtModalDetach e)
		{
			// The main menu is found under the ManagerStarter parent. Play wins over extras
			// because of the else-if, and nothing happens if neither shortcut was used or the menu
			// or button is missing.
			Transform folder = gameObject.GetComponentInParent<Jalbelio.Navigation.ManagerStarter>().transform;
			MainMenuViewModel mainMenuViewModel = folder.GetComponentInChildren<MainMenuViewModel>();

			if(playButtonClicked)
			{
				if (mainMenuViewModel != null && mainMenuViewModel.playButton != null)
				{
					mainMenuViewModel.playButton.OnPointerClick (new PointerEventData (EventSystem.current));
				}
			}
			else if(extrasButtonClicked)
			{
				if (mainMenuViewModel != null && mainMenuViewModel.extrasButton != null)
				{
					Sequence extrasButtonSequence = DOTween.Sequence ();

					// has to play the button click with delay to prevent it from getting throttled
					extrasButtonSequence.AppendInterval (0.05f);
					extrasButtonSequence.AppendCallback (() =>
					{
						PointerEventData data = new PointerEventData (EventSystem.current);
						ExtrasButton extrasButton = mainMenuViewModel.extrasButton.GetComponent<ExtrasButton> ();
						extrasButton.OnPointerClick (data);
					});
					extrasButtonSequence.Play ();
				}
			}
		}

		public void AtModalEnter(ModalChannel.AtModalEnter e)
		{
		}

		public void AtModalExit(ModalChannel.AtModalExit e)
		{
			myModalView.HideCloseButton();
		}

		public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
		{
			// Rewards and seen-marking wait until the modal is fully shown; the opened event
			// follows that call.
			questViewModel.InAnimationFinished();

			EventBus.Instance.Publish(new QuestChannel.QuestModalOpened(this));
		}

		public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e)
		{
			EventBus.Instance.Publish(new QuestChannel.QuestModalClosed(this));
		}

		/// <summary>
		/// Kill this modal.
		/// </summary>
		protected void FinishModal()
		{
			if(!canClose)
				return;

			canClose = false;

			// Listeners are removed first so that no further events reach the closing modal. An
			// exception from releasing or finishing is logged rather than rethrown, and canClose
			// stays false.
			EventBus.Instance.RemoveAllListeners (this);
			try
			{
				questViewModel.Release();
				myModalView.Finish();
			} catch(Exception e)
			{
				Debug.LogException(e);
			}
		}

		private void EnableBlocker(ShopChannel.BalanceInfoBubbleOpened e)
		{
			if (balanceBlocker != null)
			{
				balanceBlocker.SetActive(e.bubbleOpened);
			}
		}

		public void OnBlockerClick()
		{
			EventBus.Instance.Publish(new ShopChannel.ShopBlockerPressed());
		}
	}
}
