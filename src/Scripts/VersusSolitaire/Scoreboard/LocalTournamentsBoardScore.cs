/*
 * Shows a player's tournament wins as a row of crown bullets. Init registers a tournament-manager
 * listener that sets score and isMatchWinner. The bullets then use whatever values that listener
 * has set by the time the loop runs. If the player won the last match, the newest crown is dimmed
 * or hidden. One frame later its transform is published so a win animation can target it.
 * CrownWinAnimationFininshed then restores the crown.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Jalbelio;
using AlraVex;
using Jalbelio.Events;
using Jalbelio.Base;
using System.Collections;

namespace Jalbelio.VersusSolitaire
{
	public class LocalTournamentsBoardScore : MHMonoBehaviour, IPoolRelease
	{
		public Texture activeImage;
		public Texture inactiveImage;
		public RawImage[] bullets;
		/// <summary>
		/// When true, crowns that are unwon or hidden stay visible with inactiveImage. When false
		/// they are deactivated or have their RawImage disabled.
		/// </summary>
		public bool inactiveCrownsActiveGO = false;
		/// <summary>
		/// The first unwon bullet. For example, with 3 bullets and score 1 it is bullets[1]. With
		/// score 3 it is not set here.
		/// </summary>
		public GameObject nextCrownGO { get; private set;}
		protected GameObject lastWonGO = null;
		protected Player player = null;
		protected bool isMatchWinner = false;

		public void Init(Player player){

			var score = 0;
			this.player = player;
			EventBus.Instance.AddListener<GameVersusChannel.CrownWinAnimationFininshed>(this, AtAtCrownWinAnimationFininshed);
			try
			{
				EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, (ev) =>
					{
						score = ((VersusTournamentManager)ev.instance).versusTournament.GetWinsFor(player);
						isMatchWinner = (((VersusTournamentManager)ev.instance).versusTournament.lastMatchWinner == player); 
					});

			}
			catch (Exception e){
				Debug.LogException(e);
			}

			// lastWonGO ends on bullet score-1, the newest won crown.
			for (var i = 0; i < bullets.Length; i++) {
				if (i < score) {
					bullets [i].texture = activeImage;
					bullets [i].gameObject.SetActive (true);
					lastWonGO = bullets [i].gameObject;
				} else {
					bullets [i].texture = inactiveImage;
					bullets [i].gameObject.SetActive (inactiveCrownsActiveGO);
				}
			}

			if( score < bullets.Length){
				nextCrownGO = bullets [score].gameObject;
			}

			if (lastWonGO != null && isMatchWinner) {
				Log("lastWonGO"+ lastWonGO.transform.position);

				if (inactiveCrownsActiveGO) {
					lastWonGO.GetComponent<RawImage> ().texture = inactiveImage;
				} else {
					lastWonGO.GetComponent<RawImage> ().enabled = false;
				}
				StartCoroutine (CrownNextFrame());
			}
		}

		/// <summary>
		/// Yields one frame, so the position is published after Init has returned.
		/// </summary>
		protected IEnumerator CrownNextFrame(){
			yield return null;
			Log("lastWonGO"+ lastWonGO.transform.position);
			var eventToSend = new GameVersusChannel.GetLastWonCrownPosition(player, lastWonGO.transform);
			EventBus.Instance.Publish (eventToSend);
			if (inactiveCrownsActiveGO) {
				// The flag is read right after Publish. A handler may set it to keep the crown
				// hidden until the win animation finishes.
				if (eventToSend.hideBecauseIAmcoming) {
					lastWonGO.GetComponent<RawImage> ().texture = inactiveImage;
				} else {
					lastWonGO.GetComponent<RawImage> ().texture = activeImage;
				}
			} else {
				lastWonGO.GetComponent<RawImage> ().enabled = !eventToSend.hideBecauseIAmcoming;
			}
		}

		/// <summary>
		/// Does nothing when the player has no won crown. The fade animation plays only for the
		/// match winner.
		/// </summary>
		protected void AtAtCrownWinAnimationFininshed(GameVersusChannel.CrownWinAnimationFininshed ev){

			if (lastWonGO == null) {
				return;
			}

			if (inactiveCrownsActiveGO) {
				lastWonGO.GetComponent<RawImage> ().texture = activeImage;
			} else {
				lastWonGO.GetComponent<RawImage> ().enabled = true;
			}
			if (isMatchWinner) {
				AnimationHelper.StartAllAnimationsInChildren (gameObject, "FADE_IN_OUT");
			}
		}

		/// <summary>
		/// Re-enables and reactivates every bullet and clears the references, so a pooled instance
		/// starts fresh. It also removes every listener registered by this object.
		/// </summary>
		protected void DetachListeners(){
			for (var i = 0; i < bullets.Length; i++) {
				bullets [i].enabled = true;
				bullets [i].gameObject.SetActive (true);
			}
			nextCrownGO = null;
			lastWonGO = null;
			player = null;
			EventBus.Instance.RemoveAllListeners (this);
		}

		void OnDestroy(){
			DetachListeners ();
		}

		public void ReleaseObject(){
			DetachListeners ();
			PoolManager.ReleaseObject (gameObject);
		}
	}
}
