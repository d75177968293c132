/*
 * Drives the pre-game modal that shows both players and then counts down before the game starts.
 * On attach it registers for the tournament manager and keeps its practice model. On show it fills
 * the name views and requests avatar prefabs for the local player and the opponent. When the
 * in-animation ends it runs a DOTween countdown that publishes tick and finish events, then
 * finishes the modal. When the out-animation ends it releases the avatars and name views it
 * collected, and on detach it drops every listener registered for this object.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using AlraVex;
using Jalbelio.Modals;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using DG.Tweening;

namespace Jalbelio.InstantSolitaire
{
	public class SearchingForOpponentModal : Jalbelio.Base.MHMonoBehaviour, IModalEventListener
	{
		/// <summary>
		/// When false, the name views get no player model even if they are assigned.
		/// </summary>
		public bool hasPlayerNames = false;
		public PlayerNameView userNameText;
		public PlayerNameView opponentNameText;
		private ModalViewModel myModalView;
		private PracticeGameModel tournamentModel;
		public Text countdownText;
		public float animationStartDelay = 0.5f;
		public int countdownStartValue = 3;
		public int countdownEndValue = 1;
		/// <summary>
		/// Filled by the avatar slot callbacks in AddAvatars and walked by ReleaseAvatars.
		/// </summary>
		private List<BaseAvatarView> avatarsToRelease = new List<BaseAvatarView>();
		/// <summary>
		/// Tweened value; the displayed number is its ceiling.
		/// </summary>
		private float countdownValue;
		/// <summary>
		/// Seconds to wait after the opponent's slot is attached before its avatar gets a player
		/// model.
		/// </summary>
		public float searchingDelay = 1f;

		#region IModalEventListener implementation
		public void AtModalAttach (ModalChannel.AtModalAttach e)
		{
			myModalView = e.modalViewModel;


			// The callback casts the instance to TournamentManager. AddAvatars later reads
			// tournamentModel, so this callback has to have run before the modal is shown.
			EventBus.Instance.AddListener<ProviderRequestAsync<BaseTournamentManager>> (this, (ev) => {
				TournamentManager manager = ev.instance as TournamentManager;
				tournamentModel = manager.GetPracticeGameModel();
			});
		}

		public void AtModalShow (ModalChannel.AtModalShow e)
		{
			EventBus.Instance.Publish (new TournamentChannel.GameStartModalAnimationInStarted ());
			AddAvatars ();

			// Stays hidden until the countdown tween's OnStart, after animationStartDelay.
			countdownText.gameObject.SetActive (false);
		}

		public void AtModalClickOverlay (ModalChannel.AtModalClickOverlay e){}
		public void AtModalClickClose (ModalChannel.AtModalTouchClose e){}
		public void AtModalHide (ModalChannel.AtModalHide e){}

		public void AtModalDetach (ModalChannel.AtModalDetach e)
		{
			EventBus.Instance.RemoveAllListeners(this);
		}

		public void AtModalEnter(ModalChannel.AtModalEnter e){}
		public void AtModalExit(ModalChannel.AtModalExit e){}

		public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
		{
			StartAnimation();
		}

		public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e) 
		{
			ReleaseAvatars ();
		}

		#endregion

		private void AddAvatars()
		{
			PlayerMatch currentMatch = tournamentModel.GetPracticeMatch ();
			foreach (Player player in currentMatch.GetPlayerList()) {
				if (player.isLocalPlayer) {

					if (hasPlayerNames && userNameText != null) {
						userNameText.AttachModel (player);
					}

					EventBus.Instance.Publish (new SlotChannel.AttachPrefab ("Avatar", "AvatarMedium", "avatar_me_searching_slot", (GameObject go) => {
						BaseAvatarView avatarView = go.GetComponentInChildren<BaseAvatarView>();
						avatarView.AttachModel(player);
						avatarsToRelease.Add(avatarView);

					}, gameObject));

				} else {

					if (hasPlayerNames && opponentNameText != null) {
						opponentNameText.AttachModel (player);
					}

					EventBus.Instance.Publish (new SlotChannel.AttachPrefab ("Avatar", "AvatarMedium", "avatar_opponent_searching_slot", (
					                                                                    GameObject go) => {
						Player playerCopy = player;
						var avatarView = go.GetComponentInChildren<BaseAvatarView>();
						avatarsToRelease.Add(avatarView);

						// The opponent avatar is shown empty first and gets its model after
						// searchingDelay seconds.
						Sequence loadPlayerAvatarSequence = DOTween.Sequence();
						loadPlayerAvatarSequence.AppendInterval(searchingDelay);
						loadPlayerAvatarSequence.AppendCallback(() => {
							avatarView.AttachModel(playerCopy);
						});
						loadPlayerAvatarSequence.Play();

					}, gameObject));			
				}
			}
		}

		private void ReleaseAvatars()
		{
			foreach (BaseAvatarView avatarView in avatarsToRelease) {
				avatarView.ReleaseObject();
			}

			if (userNameText != null) {
				userNameText.ReleaseObject();
			}
			if (opponentNameText != null) {
				opponentNameText.ReleaseObject();
			}
		}

		// count down animations
		private void StartAnimation(){
			countdownValue = countdownStartValue;
			countdownText.text = countdownValue.ToString();

			int valueBefore = countdownStartValue;

			// The duration equals start minus end in seconds. With the defaults 3 and 1, the value
			// falls linearly from 3 to 1 over 2 seconds, after a 0.5 second delay.
			DOTween.To(() => countdownValue, x => countdownValue = x, countdownEndValue, countdownStartValue - countdownEndValue)
				.SetDelay(animationStartDelay).SetEase(Ease.Linear)
				.OnStart(() => {
					EventBus.Instance.Publish (new TournamentChannel.StartGameModalCountdownTick ());
					countdownText.gameObject.SetActive(true);
				})
				.OnUpdate(() => {
					int value = Mathf.CeilToInt(countdownValue);
					// valueBefore is never updated, so this check passes for every value below the
					// start; the text comparison below keeps each number to one tick. With the
					// defaults, OnStart ticks for 3 and the change to 2 ticks. The change to 1
					// does not tick because it is the end value; OnComplete then publishes the
					// finished event.
					if (value != valueBefore) {
						
						string textBefore = countdownText.text;
						countdownText.text = value.ToString();
						
						if(countdownText.text != textBefore && value != countdownEndValue) {
							EventBus.Instance.Publish (new TournamentChannel.StartGameModalCountdownTick ());
						}
					}
				})
				.OnComplete(() => {
					EventBus.Instance.Publish (new TournamentChannel.StartGameModalCountdownFinished ());
					OnAnimationFinished();
				});
		}

		private void OnAnimationFinished(){
			countdownText.gameObject.SetActive(false);
			EventBus.Instance.Publish (new TournamentChannel.GameStartModalAnimationOutStarted ());


			myModalView.Finish ();
		}
	}
}
