/*
 * Builds a test scene for the card animations and lets a user replay them. Start finds the scene
 * objects by name, publishes RowResizerLaunch and creates a full deck on the four suit foundation
 * piles, waiting two frames at each stage. It then either plays the only 2D animation or builds a
 * menu of buttons. Each button calls StartAnimation, which hides the menu and subscribes
 * AnimationFinished. When the player reports that it has finished, AnimationFinishedRoutine shows
 * the menu again and resets every card, so the next run starts from the same layout.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using AlraVex;
using Jalbelio.Events;
using Jalbelio.CardAnimations;
using UnityEngine.UI;

namespace Jalbelio.CardAnimations {
	public class AnimationTestSceneTesterScript : MonoBehaviour {

		public GameObject cardPrefab;
		public Transform playMenu;

		Card2DAnimationPlayer player;
		Card3DAnimationPlayer player3D;

		GameObject animationLayer;

		GameObject pileClub;
		GameObject pileDiamond;
		GameObject pileHeart;
		GameObject pileSpade;

		GameObject boardGO;

		/// <summary>
		/// Runs as a coroutine. Each yield of a plain value waits one frame, so the row resizer and
		/// the new cards get two frames to settle before the players are looked up.
		/// </summary>
		IEnumerator Start ()
		{
			
			animationLayer = GameObject.Find ("AnimationLayer");
			pileClub = GameObject.Find ("Pile_club");
			pileDiamond = GameObject.Find ("Pile_diamond");
			pileHeart = GameObject.Find ("Pile_heart");
			pileSpade = GameObject.Find ("Pile_spade");
			boardGO = GameObject.Find ("SolitaireBoardUser");

			EventBus.Instance.Publish<GameChannel.RowResizerLaunch>(new GameChannel.RowResizerLaunch());
			yield return true;
			yield return true;
			CreateCards ();
			yield return true;
			yield return true;
			player = GetComponentInChildren<Card2DAnimationPlayer> ();
			player3D = GetComponentInChildren<Card3DAnimationPlayer> ();

			// With exactly one 2D animation the scene plays it at once through the parameterless
			// Play and never builds a menu. AnimationFinishedRoutine checks the same condition to
			// keep the menu hidden.
			if (player.fourKings2DAnimations.Length == 1) {
				StartAnimation ();
			} else {
				AddButtons ();
			}
		}

		/// <summary>
		/// Creates one card for each suit and value pair, skipping the NONE value. Each card has
		/// its input component disabled so clicks cannot move it, and it is placed on its suit's
		/// pile.
		/// </summary>
		void CreateCards ()
		{
			foreach (CardSuit suits in System.Enum.GetValues(typeof(CardSuit)))
			{
				foreach (CardValue values in System.Enum.GetValues(typeof(CardValue)))
				{
					if (values == CardValue.NONE) continue;
					GameObject go = Instantiate (cardPrefab) as GameObject;
					go.transform.SetParent (animationLayer.transform);
					go.transform.localScale = Vector3.one;

					var m = new AlraVex.Card (suits, values);
					m.TurnFaceUp (false);
					go.GetComponent<AlraVex.CardViewModel> ().AttachModel (m);
					go.GetComponent<AlraVex.CardViewInput> ().enabled = false;
					MoveCardToPile (go, suits);
				}
			}
		}

		/// <summary>
		/// Only the four suits listed in the switch map to a pile object.
		/// </summary>
		void MoveCardToPile(GameObject go , CardSuit suite)
		{
			Transform newParent = null;
			switch (suite) 
			{
			case CardSuit.CLUB:
				newParent = pileClub.transform;
				break;
			case CardSuit.DIAMOND:
				newParent = pileDiamond.transform;
				break;
			case CardSuit.HEART:
				newParent = pileHeart.transform;
				break;
			case CardSuit.SPADE:
				newParent = pileSpade.transform;
				break;
			}

			// The name is captured before AttachModel and restored after it, so the pile's
			// GameObject name ends up as it was in the scene.
			string newName = newParent.name;
			go.transform.SetParent (newParent, false);
			go.transform.localPosition = Vector3.zero;
			go.GetComponent<RectTransform> ().anchoredPosition = Vector2.zero;

			var boardModel = boardGO.GetComponent<SolitaireBoardViewModel>();
			// The board's foundation dictionary is created lazily. The first card of each suit
			// registers that suit's pile view and attaches a FoundationPileModel, and later cards
			// of the same suit reuse that entry.
			if(boardModel.pileFoundationsView==null)
			{
				boardModel.pileFoundationsView = new Dictionary<CardSuit, CardPileViewModel>();
			}
			if (!boardModel.pileFoundationsView.ContainsKey(suite))
			{
				boardModel.pileFoundationsView.Add(suite, newParent.GetComponent<CardPileViewModel>());
				newParent.GetComponent<CardPileViewModel>().AttachModel(new FoundationPileModel(suite));
				newParent.name = newName;
			}
			boardModel.pileFoundationsView[suite].AddCardView(go.GetComponent<CardViewModel>());
		}

		/// <summary>
		/// Clones the menu's first child as a template and parks the original off screen at x =
		/// 1000. Buttons stack downward 150 units apart: the 2D animations come first, then "2D
		/// Random", then the 3D animations and "3D Random". For example, three 2D animations sit at
		/// y 0, -150 and -300, the random button at -450, and the first 3D button at -600.
		/// </summary>
		void AddButtons()
		{
			var origin = playMenu.GetChild(0).gameObject;
			origin.transform.localPosition = new Vector3 (1000, 0f, 0f);
			GameObject newButton;
			float buttonY = 0;
			string btnName;
			AnimationTestSceneAnimationButton btnScript;

			if (player.fourKings2DAnimations != null) {
				for (int i = 0; i < player.fourKings2DAnimations.Length; i++) {
					btnName = player.fourKings2DAnimations [i].name;
					newButton = Instantiate (origin) as GameObject;
					newButton.transform.SetParent (origin.transform.parent, false);
					newButton.transform.localPosition = new Vector3 (0, buttonY, 0f);
					newButton.GetComponentInChildren<Text> ().text = btnName;
					btnScript = newButton.AddComponent<AnimationTestSceneAnimationButton> ();
					btnScript.testerScript = this;
					btnScript.animationIndex = i;
					btnScript.is3D = false;
					buttonY -= 150;
				}

				btnName = "2D Random";
				newButton = Instantiate (origin) as GameObject;
				newButton.transform.SetParent (origin.transform.parent, false);
				newButton.transform.localPosition = new Vector3 (0, buttonY, 0f);
				newButton.GetComponentInChildren<Text> ().text = btnName;
				btnScript = newButton.AddComponent<AnimationTestSceneAnimationButton> ();
				btnScript.testerScript = this;
				// The random buttons pass index -1 to the player's Play.
				btnScript.animationIndex = -1;
				btnScript.is3D = false;
				buttonY -= 150;
			}

			if (player3D.fourKings3DAnimations != null) {
				for (int i = 0; i < player3D.fourKings3DAnimations.Length; i++) {
					btnName = player3D.fourKings3DAnimations [i].name;
					newButton = Instantiate (origin) as GameObject;
					newButton.transform.SetParent (origin.transform.parent, false);
					newButton.transform.localPosition = new Vector3 (0, buttonY, 0f);
					newButton.GetComponentInChildren<Text> ().text = btnName;
					btnScript = newButton.AddComponent<AnimationTestSceneAnimationButton> ();
					btnScript.testerScript = this;
					btnScript.animationIndex = i;
					btnScript.is3D = true;
					buttonY -= 150;
				}

				btnName = "3D Random";
				newButton = Instantiate (origin) as GameObject;
				newButton.transform.SetParent (origin.transform.parent, false);
				newButton.transform.localPosition = new Vector3 (0, buttonY, 0f);
				newButton.GetComponentInChildren<Text> ().text = btnName;
				btnScript = newButton.AddComponent<AnimationTestSceneAnimationButton> ();
				btnScript.testerScript = this;
				btnScript.animationIndex = -1;
				btnScript.is3D = true;
				buttonY -= 150;
			}

			// Moving the menu's anchor to zero brings it into view.
			playMenu.GetComponent<RectTransform> ().anchoredPosition = Vector2.zero;
		}

		void StartAnimation ()
		{
			// Unsubscribing before subscribing keeps the handler from being attached twice when
			// the same player is started again.
			player.OnAnimationFinished -= AnimationFinished;
			player.OnAnimationFinished += AnimationFinished;
			player.Play ();
		}

		public void StartAnimation(int index, bool is3d) {
			if (!is3d) {
				player.OnAnimationFinished -= AnimationFinished;
				player.OnAnimationFinished += AnimationFinished;
				player.Play (index);
			} else {
				player3D.OnAnimationFinished -= AnimationFinished;
				player3D.OnAnimationFinished += AnimationFinished;
				player3D.Play (index);
			}
			// The menu is hidden by moving it 1000 units to the right, not by deactivating it.
			playMenu.GetComponent<RectTransform> ().anchoredPosition = new Vector3 (1000, 0f, 0f);
		}

		void AnimationFinished ()
		{
			StartCoroutine (AnimationFinishedRoutine ());
		}

		/// <summary>
		/// Waits 0.75 seconds after the animation ends. It then shows the menu again, except in
		/// single-animation mode.
		/// </summary>
		IEnumerator AnimationFinishedRoutine ()
		{

			yield return new WaitForSeconds (0.75f);
			if(player.fourKings2DAnimations.Length != 1)
				playMenu.GetComponent<RectTransform> ().anchoredPosition = Vector3.zero;

			GameObject foundationGO = GameObject.Find ("PlayerFoundationArea");

			// The true argument includes inactive cards, so cards that an animation deactivated
			// are found as well. Each card is restored to full opacity, zero position, unit scale,
			// identity rotation and the active state.
			var allCards = foundationGO.GetComponentsInChildren<CardViewModel> (true);

			foreach (var cardView in allCards) {
				cardView.GetComponent<CanvasGroup> ().alpha = 1.0f;
				cardView.GetComponent<RectTransform> ().anchoredPosition = Vector2.zero;
				cardView.gameObject.SetActive (true);
				cardView.transform.localScale = Vector3.one;
				cardView.transform.localRotation = Quaternion.identity;
			}
		}
	}
}
