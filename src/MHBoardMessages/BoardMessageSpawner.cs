/*
 * Spawns pooled board message popups when show and hide events arrive on a board's event bus. Init
 * must run first: it stores the bus, subscribes the show and hide handlers, and warms the message
 * pool once for the whole process. Each show request takes an instance from the pool, parents it
 * under this object and tells its view model to animate. The last instance shown is remembered so
 * that a hide request can shrink it early.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.ResourceLoading;

namespace Jalbelio.BoardMessages {
	public class BoardMessageSpawner : MHMonoBehaviour {

		#region MEMBERS
		public AudioClip[] messageAudioClips;

		private IEventBus boardBus;

		private BoardMessageViewModel currentActiveMessage;
		#endregion MEMBERS

		#region INIT
		/// <summary>
		/// Static, so every spawner shares it and only the first Init warms the pool with two
		/// instances; nothing here resets it.
		/// </summary>
		private static bool poolCreated = false;
		public void Init(IEventBus boardBus) {
			this.boardBus = boardBus;
			AddListeners();

			if(poolCreated == false) { //each room might call INIT -- we don't want this to warm up multiple times!
				poolCreated = true;

				FeatureSkinElementSlugs resID = new FeatureSkinElementSlugs("BoardMessage", "BoardMessage");
				GameObject prefab = ResourceLoader.LoadPrefab(resID);
				PoolManager.WarmPool(prefab, 2);
			}
		}

		private void AddListeners() {
			boardBus.AddListener<BoardMessagesChannel.ShowMessage>(this, AtMessageShow);
			boardBus.AddListener<BoardMessagesChannel.HideMessage>(this, AtMessageHide);

			// This handler sits on the global bus and drops only this object's listeners on the
			// board bus.
			EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, (GameChannel.TheGameHasFinished e) => {
				RemoveListeners();
			});
		}

		private void RemoveListeners() {
			if(boardBus != null) {
				boardBus.RemoveAllListeners(this);
			}
		}
		#endregion INIT

		#region SHOW_MESSAGE
		private void AtMessageShow(BoardMessagesChannel.ShowMessage e) {
			FeatureSkinElementSlugs resID = new FeatureSkinElementSlugs("BoardMessage", "BoardMessage");
			GameObject prefab = ResourceLoader.LoadPrefab(resID);

			GameObject currentMessage = PoolManager.SpawnObject(prefab);
			if(currentMessage == null) {
				Log("Could not spawn board message!");
				return;
			}

			// worldPositionStays is false, so the instance keeps local coordinates, which the next
			// call then resets.
			currentMessage.transform.SetParent(this.transform, false);
			GameObjectHelper.ResetLocalPositionScaleRotation(currentMessage);

			BoardMessageViewModel vm = currentMessage.GetComponent<BoardMessageViewModel>();
			if(vm == null) {
				Log("Board message missing view model " + currentMessage.name);
				return;
			}

			vm.Show(e.messageId, e.imageId);
			// Only the most recent message is tracked, so a hide affects only the newest one.
			currentActiveMessage = vm;
		}

		private void AtMessageHide(BoardMessagesChannel.HideMessage e) {
			// An instance whose GameObject is already inactive is skipped.
			if(currentActiveMessage != null && currentActiveMessage.gameObject.activeSelf) {
				currentActiveMessage.Hide();
			}
		}
		#endregion SHOW_MESSAGE

		#region CLEAN_UP
		private void OnDestroy() {
			RemoveListeners();
			currentActiveMessage = null;
		}
		#endregion CLEAN_UP
	}
}
