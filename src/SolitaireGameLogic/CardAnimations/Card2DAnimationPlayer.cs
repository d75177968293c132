/*
 * Plays an animation in which the cards on the four foundation piles fly along a path taken from
 * one of several template objects. A run picks a template by index or at random, collects the
 * foundation card views in the template's order and moves them onto a shared animation layer. It
 * then instantiates the template and tweens each card along its path with staggered delays,
 * optional fades and any rotate or scale tweens set on the template. Cards either follow the whole
 * path or each stop at its own point along it. The last card's tween leads to Finished, and
 * Release returns every card to its original parent and destroys the template copy.
 */
using UnityEngine;
using System.Collections;
using Jalbelio.ResourceLoading;
using System.Collections.Generic;
using Jalbelio.Events;
using Jalbelio.CardAnimations;
using DG.Tweening;
using DG.Tweening.Core;
using AlraVex;

namespace Jalbelio.CardAnimations {
	public class Card2DAnimationPlayer : CardAnimationPlayer {

		public GameObject[] fourKings2DAnimations;

		private DOTweenPath pathComponent;
		private DOTweenAnimation[] otherAnimations;
		private CardAnimationOptions animationOptions;

		public bool releaseObjects = true;
		private List<CardViewModel> cards;
		private Dictionary<CardViewModel, Transform> originalParents;
		private Transform cardContainer;
		/// <summary>
		/// This pile order fixes the order of the card list and so which card starts first.
		/// </summary>
		private CardSuit[] suitOrder = { CardSuit.HEART, CardSuit.CLUB, CardSuit.DIAMOND, CardSuit.SPADE };

		#region GETTERS
		public override int AnimationCount() {
			if(fourKings2DAnimations == null) return 0;
			return fourKings2DAnimations.Length;
		}
		#endregion GETTERS

		#region PLAY
		public override void Play() {
			StartCoroutine(PlayCoroutine());
		}

		public override void Play(int index) {
			StartCoroutine(PlayCoroutine(index));
		}

		private IEnumerator PlayCoroutine(int index = -1) {
			// Waits one frame before setting up.
			yield return true;

			animationTweens = new List<Tween>();

			// -1 means pick at random. The int overload of Random.Range excludes its upper bound,
			// giving 0 to Length-1; an empty array gives 0, which the next check catches.
			if(index == -1 && fourKings2DAnimations != null) {
				index = Random.Range(0, fourKings2DAnimations.Length);
			}

			if(fourKings2DAnimations == null || fourKings2DAnimations.Length == 0) {
				Finished();
				yield break;
			}
			else if(index < -1 || index >= fourKings2DAnimations.Length || fourKings2DAnimations[index] == null) {
				Finished();
				yield break;
			}

			animationOptions = fourKings2DAnimations[index].GetComponent<CardAnimationOptions>();

			GetCards();

			if(cards == null || cards.Count == 0) {
				if(enabledLogging) Logger.Warn("Four king animation did not find any cards!");
				Finished();
				yield break;
			}

            // Moves the template itself to its first waypoint before cloning, so the copy starts
            // at the beginning of the path.
            fourKings2DAnimations[index].transform.position = fourKings2DAnimations[index].GetComponent<DOTweenPath>().wps[0];
			GameObject go = GameObject.Instantiate(fourKings2DAnimations[index]);

			pathComponent = go.GetComponent<DOTweenPath>();
			otherAnimations = go.GetComponents<DOTweenAnimation>();

			// stopCardsOnPath chooses between every card running the whole path and each card
			// halting at its own point.
			if(animationOptions.stopCardsOnPath == false) {
				StartNormalAnimation();
			}
			else {
				StartStopOnWaypointAnimation();
			}
		}
		#endregion PLAY

		#region CLEAN_UP
		/// <summary>
		/// Kills card tweens, re-enables colliders, hides each card and puts it back under the
		/// parent recorded in GetCards, then destroys the template copy and drops this object's
		/// global listeners.
		/// </summary>
		override protected void Release() {
			if(cards != null) {
				foreach(CardViewModel cvm in cards) {
					DOTween.Kill(cvm.transform);
					DOTween.Kill(cvm.GetComponent<CanvasGroup>());
					BoxCollider2D boxCol = cvm.GetComponent<BoxCollider2D>();
					if(boxCol != null) {
						boxCol.enabled = true;
					}
					cvm.gameObject.SetActive(false);
					cvm.transform.SetParent(originalParents[cvm]);
				}
			}
			if(originalParents != null) {
				originalParents.Clear();
				originalParents = null;
			}
			cards = null;


            if(pathComponent != null) {
                GameObject.Destroy(pathComponent.gameObject);
            }
            
            animationTweens.Clear();
            pathComponent = null;
            EventBus.Instance.RemoveAllListeners(this);
		}

		public override void Stop() {
			throw new UnityException("Card2DAnimationPlayer Stop Not implemented!");
		}
		#endregion CLEAN_UP

		#region PUBLIC_API
		/// <summary>
		/// Affects only path and fade tweens, because the rotate and scale tweens from
		/// ApplyOtherAnimation are not stored in animationTweens.
		/// </summary>
		public void SetTweensTimeScaleDelayed(float timeScale) {
            if(animationTweens != null) {
                foreach(Tween t in animationTweens) {
                    t.timeScale = timeScale;
                }
            }
		}
		#endregion PUBLIC_API

		#region ANIMATION
		private void GetCards() {
			//set up the cards
			cardContainer = GameObject.Find("AnimationLayer").transform;

			//Solitaire board view model
			SolitaireBoardViewModel boardView = null;

			// boardView is checked right after registering, so it is set here only if the callback
			// ran during AddListener; otherwise the object named SolitaireBoardUser is used.
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<Game>>(this, (StickyChannel.ProviderRequestAsync<Game> ev) => {
				boardView = ev.instance.userSolitaireBoardViewModel;
			});

			if(boardView == null) {
				boardView = GameObject.Find("SolitaireBoardUser").GetComponent<SolitaireBoardViewModel>();
				if(boardView == null) {
					Logger.Info("SolitaireBoardViewModel is null!");
					return;
				}
			}
			
			Dictionary<CardSuit, CardPileViewModel> pilesView = boardView.pileFoundationsView;
			if(pilesView == null) {
				Logger.Info("Could not find piles view model!");
				return;
			}
			
			cards = new List<CardViewModel>(52);
			// Suite order appends the piles heart, club, diamond, spade, then reverses the list so
			// the top spade card comes first.
			if(animationOptions.cardOrder == CardAnimationOptions.CardOrder.Suite) {
				for(int i = 0; i < suitOrder.Length; i++) {
					cards.AddRange(pilesView[suitOrder[i]].GetAllCardViews());
				}
				cards.Reverse();
			}
			else {
				Dictionary<CardSuit, List<CardViewModel>> suits = new Dictionary<CardSuit, List<CardViewModel>>();
				for(int i = 0; i < suitOrder.Length; i++) {
					suits.Add(suitOrder[i], new List<CardViewModel>(pilesView[suitOrder[i]].GetAllCardViews()));
				}

				// Rank order walks positions 12 down to 0 and takes one card per suit at each,
				// giving groups of four from the highest position down. Each pile must hold at
				// least 13 cards.
				for(int i = 12; i >= 0; i--) {
					for(int j = 0; j < suitOrder.Length; j++) {
						cards.Add(suits[suitOrder[j]][i]);
					}
				}			
			}

			originalParents = new Dictionary<CardViewModel, Transform>();
			// Colliders are turned off so the moving cards take no input. Each card's parent is
			// recorded for Release, and the card moves to the animation layer with its world
			// position kept.
			for(int i = cards.Count - 1; i >= 0; i--) {
				BoxCollider2D boxCol = cards[i].GetComponent<BoxCollider2D>();
				if(boxCol != null) {
					boxCol.enabled = false;
				}
				
				originalParents[cards[i]] = cards[i].transform.parent;
				cards[i].transform.SetParent(cardContainer, true);
				cards[i].gameObject.SetActive(true);
			}
		}

		private Tween AddFadeScript(GameObject go, float delay) {
			CanvasGroup cg = go.GetComponent<CanvasGroup>();
			if(cg == null) {
				cg = go.AddComponent<CanvasGroup>();
			}
			// Starts from full alpha whatever an earlier run left, then fades to zero after the
			// delay.
			cg.alpha = 1f;
			Tween t = cg.DOFade(0f, animationOptions.fadeDuration).SetDelay(delay);
			return t;
		}

		private void StartNormalAnimation() {
			Vector3[] path = pathComponent.wps.ToArray();
			float delay = 0f;
			float fadeDelay = animationOptions.fadeDelay;
			// In All mode every card fades together after the whole stagger and path time.
			// Example: base 0.5, 4 cards, 0.1 s between them and a 2 s path give 0.5 + 0.4 + 2 =
			// 2.9 s. AllWhilePlaying keeps the base delay for every card.
			if(animationOptions.fadeMode == CardAnimationOptions.FadeMode.All) {
				fadeDelay += Mathf.Min(animationOptions.cardCount, cards.Count) * animationOptions.delayBetweenCards + pathComponent.duration;
			}
			else if(animationOptions.fadeMode == CardAnimationOptions.FadeMode.AllWhilePlaying) {
				fadeDelay = animationOptions.fadeDelay;
			}
			for(int i = 0; i < animationOptions.cardCount; i++) {
				if(i >= cards.Count) break;

				// Only the last animated card, at index min(cardCount, cards.Count) - 1, gets the
				// completion callback.
				AnimateCardOnPath(cards[i].transform, path, pathComponent.duration, delay, fadeDelay, (i == Mathf.Min(animationOptions.cardCount, cards.Count) - 1));

				foreach(DOTweenAnimation otherAnim in otherAnimations) {
					ApplyOtherAnimation(cards[i].transform, otherAnim, delay);
				}
				
				delay += animationOptions.delayBetweenCards;
				// In Single mode each card's fade is offset by the same stagger as its start.
				if(animationOptions.fadeMode == CardAnimationOptions.FadeMode.Single) {
					fadeDelay += animationOptions.delayBetweenCards;
				}
			}
		}

		private void StartStopOnWaypointAnimation() {
			//here's the math
			// timeOfFirstSide = distance(firstPoint, firstSide) / totalPathLength
			// duration of first_card_dist_travel_across_first_side = timeOfFirstSide * pathDuration
			// duration of all other cards walking successive sides = pathDuration * (1 - timeOfFirstSide) * d ... where d is a 0-1 value, where 0 is start of the path, 1 is the end of the path, and a value in between is somewhere on the path

			//where is the point that connects the first side to the second side?
			float timeOfFirstSide = 0f;
			// The path tween has to be initialized before its length and points can be read.
			if(pathComponent.GetTween().IsInitialized() == false) {
				pathComponent.GetTween().ForceInit();
			}
			// timeOfFirstSide is the straight distance from the first card to the first waypoint,
			// taken as a share of the path length.
			float distance = Vector2.Distance(cards[0].transform.position, pathComponent.wps[0]);
			float pathLength = pathComponent.GetTween().PathLength();
			if(pathLength != 0f) {
				timeOfFirstSide = distance / pathLength;
			}

			//get all the path segments
			List<Vector3> subPath = new List<Vector3>();
			float[] cardDurations = new float[Mathf.Max(cards.Count, animationOptions.cardCount)];
			float delay = 0f;
			float fadeDelay = animationOptions.fadeDelay;
			if(animationOptions.fadeMode == CardAnimationOptions.FadeMode.AllWhilePlaying) {
				fadeDelay = animationOptions.fadeDelay;
			}
			for(int i = 0; i < animationOptions.cardCount; i++) {
				// The fractions step down from 1, and the last is forced to 0. With 4 cards they
				// are 1, 0.75, 0.5 and 0 (not 0.25).
				float pathpercent = 1f - (float)i / (float)animationOptions.cardCount;
				if(i == animationOptions.cardCount - 1) pathpercent = 0f;
				Vector3 v = pathComponent.GetTween().PathGetPoint(pathpercent);
				if(v != Vector3.zero || pathComponent.GetTween().IsInitialized()) {
					subPath.Add(v);
				}

				// A card's time is the first-side share plus its fraction of the rest. Example
				// with timeOfFirstSide 0.2 and a 2 s path: cards 0 to 3 get 2.0, 1.6, 1.2 and 0.4
				// s.
				cardDurations[i] = timeOfFirstSide * pathComponent.duration + pathComponent.duration * (pathpercent * (1f - timeOfFirstSide));

				// In All mode the shared fade waits one stagger per card plus the last card's
				// duration.
				if(animationOptions.fadeMode == CardAnimationOptions.FadeMode.All) {
					fadeDelay += animationOptions.delayBetweenCards;
					if(i == animationOptions.cardCount - 1) {
						fadeDelay += cardDurations[i];
					}
				}
			}
			// With 4 cards the list becomes the points at 0, 0.5, 0.75 and 1.
			subPath.Reverse(); //from ones card is on, to the last point

			//run all the animations
			for(int i = 0; i < animationOptions.cardCount; i++) {
				if(i >= cards.Count) break;

				// Card i takes the first cardCount - i points, so card 0 runs to the end of the
				// path, each later card stops one point earlier, and the last card gets only the
				// start point.
				Vector3[] path = subPath.GetRange(0, animationOptions.cardCount - i).ToArray();
				AnimateCardOnPath(cards[i].transform, path, cardDurations[i], delay, fadeDelay, (i == Mathf.Min(animationOptions.cardCount, cards.Count) - 1));

				foreach(DOTweenAnimation otherAnim in otherAnimations) {
					ApplyOtherAnimation(cards[i].transform, otherAnim, delay);
				}

				delay += animationOptions.delayBetweenCards;
				if(animationOptions.fadeMode == CardAnimationOptions.FadeMode.Single) {
					fadeDelay += animationOptions.delayBetweenCards;
				}
			}
		}
		#endregion ANIMATION

		#region PATH_ANIMATION
		/// <summary>
		/// The card's DOPath tween takes its path type, mode, resolution, ease and loops from the
		/// template path; it and any fade tween are stored in animationTweens.
		/// </summary>
		private void AnimateCardOnPath(Transform card, Vector3[] path, float duration, float delay, float fadeDelay, bool hasOnComplete) {
			Tween t = card.DOPath(path, duration, pathComponent.pathType, pathComponent.pathMode, pathComponent.pathResolution)
				.SetDelay(delay)
				.SetEase(pathComponent.easeType)
				.SetLoops(pathComponent.loops, pathComponent.loopType);
			animationTweens.Add(t);

			if(animationOptions.fadeMode != CardAnimationOptions.FadeMode.None) {
				Tween fadeTween = AddFadeScript(card.gameObject, fadeDelay);
				animationTweens.Add(fadeTween);
				if(hasOnComplete) {
					// For the last card, when its path ends after its fade ends, Finished is tied
					// to the fade's completion; otherwise Finished runs half a second after the
					// path tween completes.
					if(delay + duration > fadeDelay + animationOptions.fadeDuration) {
						fadeTween.OnComplete(Finished);
					}
					else {
						t.OnComplete(FinishDelayed);
					}
				}
			}
			else {
				if(hasOnComplete) {
					t.OnComplete(FinishDelayed);
				}
			}
		}
		#endregion PATH_ANIMATION

		#region OTHER_ANIMATION
		private void ApplyOtherAnimation(Transform card, DOTweenAnimation anim, float delay = 0f) {
			// Only rotate and scale template animations are copied, and other types are ignored.
			// For scale, optionalBool0 selects a uniform scale from endValueFloat instead of
			// endValueV3.
			switch(anim.animationType) {
				case DOTweenAnimationType.Rotate:
					card.transform.DORotate(anim.endValueV3, anim.duration, anim.optionalRotationMode)
						.SetDelay(delay)
						.SetEase(anim.easeType)
						.SetLoops(anim.loops, anim.loopType);
					break;
				case DOTweenAnimationType.Scale:
					Vector3 v = anim.optionalBool0 ? new Vector3(anim.endValueFloat, anim.endValueFloat, anim.endValueFloat) : anim.endValueV3;
					card.transform.DOScale(v, anim.duration)
						.SetDelay(delay)
						.SetEase(anim.easeType)
						.SetLoops(anim.loops, anim.loopType);
					break;
			}
		}
		#endregion OTHER_ANIMATION

		#region FINISHED
		private void FinishDelayed() {
			StartCoroutine(FinishDelayedRoutine());
		}

		private IEnumerator FinishDelayedRoutine() {
			// Half-second pause before Finished.
			yield return new WaitForSeconds(0.5f);
			Finished();
		}
		#endregion FINISHED
	}
}
