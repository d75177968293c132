/*
 * One row of the leaderboard ranks UI. AttachModel stores the row data and runs Init, which finds
 * the text fields, spawns a pooled avatar under "winner" and subscribes to the leaderboard
 * provider. UpdateWithRow fills the row only after both the leaderboard and the row are present,
 * showing pre-animation values. UpdateWithDataAfterAnim then switches to the post-animation rank
 * and points. Release or OnDestroy returns the avatar.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Leaderboard;
using Jalbelio.ResourceLoading;

namespace AlraVex
{
	[DisallowMultipleComponent]
	public class LeaderboardRankRowViewModel : MHMonoBehaviour {
		
		public int orderInModalAfterAnim;
		
		public Sprite backgroundForOpponent;
		public Sprite backgroundForUser;
		
		protected LeaderboardBase ldb;
		
		protected LeaderboardRanksRow myRow;
		
		private Text rankNumber;
		public Text pointsNumber;
		private Text nameText;
		protected BaseAvatarView avatar;
		private Transform avatarHolder;
		
		public Transform container;
		
		/// <summary>
		/// Init runs on every AttachModel call, and each run spawns an avatar from the pool and
		/// adds a provider listener.
		/// </summary>
		protected virtual void Init() {
			
			this.rankNumber = this.transform.FindChild("RankNumber").GetComponent<Text>();
			this.pointsNumber = this.transform.FindChild("TournamentsNumber").GetComponent<Text>();
			this.nameText = this.transform.FindChild("UserName").GetComponent<Text>();
			this.avatarHolder = this.transform.FindChild("winner");
			
			GameObject go = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("Avatar", "Avatar"));
			go.transform.SetParent(this.avatarHolder, false);
			
			GameObjectHelper.ResetLocalPositionScaleRotation(go, false);
			this.avatar = go.GetComponent<BaseAvatarView>();
			
			
			// The provider handler also calls UpdateWithRow, so whichever of the row and the
			// leaderboard arrives second fills the UI.
			EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<LeaderboardBase>>(this, this.AtLeaderboardManager);
		}
		
		protected void AtLeaderboardManager(Jalbelio.Events.StickyChannel.ProviderRequestAsync<LeaderboardBase> ev)
		{
			ldb = ev.instance;
			this.UpdateWithRow();
		}
		
		public void AttachModel(LeaderboardRanksRow row) {
			
			myRow = row;
			Init();
			
			UpdateWithRow();	// done in case we needed to set the user avatar when setting a ldb ranks player
		}
		
		public bool HasModel() {
			return myRow != null;
		}
		
		public void SetVisibility(Boolean visible) {
			this.gameObject.SetActive(visible);
		}
		
		/// <summary>
		/// Requires a prior AttachModel, because myRow is dereferenced directly.
		/// </summary>
		public int GetOrderBeforeAnimation() {
			return myRow.orderInModalBeforeAnim;
		}
		
		protected virtual void UpdateWithRow() {
			
			if (ldb == null)
				return;
			if (myRow == null)
				return;		// We use this when we're setting a ldb ranks, and so we reset the user avatar (so col 1 doesn't has any avatar by default)
			
			this.rankNumber.text = myRow.visibleRankBeforeAnim.ToString();
			
			// A row that changes order first shows its old points, for example order 4 before and
			// 2 after, and UpdateWithDataAfterAnim later shows the new points. A row that does not
			// move shows its final points at once.
			if (myRow.orderInModalBeforeAnim != myRow.orderInModalAfterAnim) {
				this.pointsNumber.text = myRow.visiblePointsBeforeAnim.ToString();
			} else {
				this.pointsNumber.text = myRow.visiblePointsAfterAnim.ToString();
			}
			
			this.nameText.text = myRow.name;
			
			if(myRow.isUser) {
				this.GetComponent<Image>().sprite = this.backgroundForUser;
				// A user row takes its avatar and first name from UserManager when that provider
				// delivers. This replaces the row name set above.
				EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<UserManager>>(this, delegate(Jalbelio.Events.StickyChannel.ProviderRequestAsync<UserManager> ev)
				{
					this.avatar.AttachModel(ev.instance.userPlayer);
					this.nameText.text = ev.instance.userPlayer.GetFirstName();
				});
			} else {
				this.GetComponent<Image>().sprite = this.backgroundForOpponent;
				this.avatar.AttachModel(myRow.GetDummyPlayer());
			}
		}
		
		public virtual void UpdateWithDataAfterAnim () {
			this.rankNumber.text = myRow.visibleRankAfterAnim.ToString();
			this.pointsNumber.text = myRow.visiblePointsAfterAnim.ToString();
		}
		
		/// <summary>
		/// OnDestroy also releases the avatar, which is why Release nulls the field after releasing
		/// it.
		/// </summary>
		private void OnDestroy() 
		{
			EventBus.Instance.RemoveAllListeners(this);
			
			if (avatar != null)
			{
				avatar.ReleaseObject();
			}
		}
		
		public void Release() {
			if (avatar != null)
			{
				avatar.ReleaseObject();
				avatar = null;
			}
		}
		
		/// <summary>
		/// Returns the assigned container, or the row's own transform when none is set.
		/// </summary>
		public virtual Transform GetContainer() {
			if (container != null)
			{
				return container;
			}
			else
			{
				return this.transform;
			}
		}
	}
}
