/*
 * Shows a floating "+points" number whenever a board reports a positive score change, spawning the
 * number from a pool and tweening it toward this component's position. AttachToBoardBus must be
 * called first, because it stores the board view and subscribes to that board's bus, and every
 * later step reads boardView. Each score event runs GenerateFloatingScore, which sets
 * lastFloatingScoreInstance, and then PositionAnStartAnimate, which places and animates that
 * instance. Every spawned number is kept in allFloatingScores so that ReleaseObject can return
 * them all to the pool along with this object.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.ResourceLoading;
using UnityEngine;
using UnityEngine.UI;

namespace AlraVex
{
	public class ScoringAnimationsViewModel : MHMonoBehaviour, IPoolRelease
	{
		protected SolitaireBoardKlondikeVM boardView;
		protected IEventBus boardBus;
		private GameObject lastFloatingScoreInstance;
		protected List<GameObject> allFloatingScores = new List<GameObject>();
		public float numberMoveAnimDuration = 2f;
		public float widthRandomFactor = 0.3f;
		/// <summary>
		/// Computed once from the first floating number's width and reused for all later numbers.
		/// </summary>
		protected float maxRandomOffset;
		private float bonusPointAnimationDelay = 0.5f; //in bonus events, delay for cards to arrive

		public void AttachToBoardBus(SolitaireBoardKlondikeVM boardView)
		{
			this.boardView = boardView;
			this.boardBus = boardView.getModel().myBus;

			this.AddListeners();
		}

		protected virtual void AddListeners()
		{
			boardBus.AddListener<BoardChannel.ScoreUpdateEvent>(this, AtScoreUpdateEvent);
		}

		protected virtual void AtScoreUpdateEvent(BoardChannel.ScoreUpdateEvent e)
		{

			if (!enabled)
			{
				return;
			}

			try
			{

				// Changes that are not positive, and events without a first card, produce no
				// number.
				if (!e.isPositive() || e.cards == null || e.cards[0] == null)
					return;

				this.GenerateFloatingScore();

				if (lastFloatingScoreInstance == null)
				{
					Debug.LogError("AtScoreUpdateEvent but lastFloatingScoreInstance is null ");
					return;
				}

				// Bonus events wait bonusPointAnimationDelay seconds before the number starts
				// moving.
				this.PositionAnStartAnimate(lastFloatingScoreInstance, e.cards,
					e.isBonus ? bonusPointAnimationDelay : 0f);

				// The text shows the change, not the total: a score of 150 after 140 gives "+10".
				string toSetText = "+" + (e.score - e.oldScore);
				var text = lastFloatingScoreInstance.GetComponent<Text>();
				if (text == null)
				{
					Debug.LogError("Floating text does not have Text component");
					return;
				}
				text.text = toSetText;

			}
			catch (Exception ex)
			{
				// Exceptions thrown by PositionAnStartAnimate end up here and are only logged.
				Debug.LogException(ex);
			}

		}


		protected void GenerateFloatingScore()
		{
			lastFloatingScoreInstance = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("FloatingScores", "ScoreAnimationNumber"));
			if (lastFloatingScoreInstance == null)
			{
				Debug.LogError("ScoreAnimationNumber prefab was destroyed but put to Pool.");
				return;
			}
			// Pooled instances can be handed out again, and the Contains check keeps each one
			// listed only once.
			if (!allFloatingScores.Contains(lastFloatingScoreInstance))
				allFloatingScores.Add(lastFloatingScoreInstance);

			lastFloatingScoreInstance.SetActive(true);

			lastFloatingScoreInstance.gameObject.name = "ScoreAnimationNumber(on)";
			// The instance is reparented under the board's animation layer and its local transform
			// is reset, so it starts from a known place before positioning.
			lastFloatingScoreInstance.transform.SetParent(boardView.animationLayer.transform);
			GameObjectHelper.ResetLocalPositionScaleRotation(lastFloatingScoreInstance);
		}


		protected virtual void PositionAnStartAnimate(GameObject floatingScoreInstance, List<Card> cards, float animationDelay = 0f)
		{
			if (floatingScoreInstance == null)
				throw new UnityException("lastFloatingScoreInstance is null after generate");

			if (boardView == null || boardView.getModel() == null || boardView.getModel().player == null)
				throw new UnityException("boardView/is null after cards destination");

			// On the local board the number starts at the scoring card's view; on an opponent
			// board it starts at the foundation for that card's suit.
			if (boardView.getModel().player.isLocalPlayer)
			{
				if (boardView.cardModelToViewModel == null)
				{
					Logger.Warn("ScoringAnimationsViewModel CardsReach The game is finished or not started");
					return;
				}
				
				if (!boardView.cardModelToViewModel.ContainsKey(cards[0]))
					throw new UnityException("ScoringAnim cannot find the model for card " + cards[0].ToString());

				var theCardViewModel = boardView.cardModelToViewModel[cards[0]] as CardViewModel;
				floatingScoreInstance.transform.position = theCardViewModel.transform.position;
			}
			else
			{
				floatingScoreInstance.transform.position =
					(boardView as SolitaireBoardOpponentViewModel).suitFoundations[cards[0].Suit].gameObject.transform.position;
			}

			// With widthRandomFactor 0.3 and a number 100 wide, maxRandomOffset is 30, and the
			// start point shifts by up to 30 units on each axis; the two-argument Vector3 sets z
			// to 0.
			if (maxRandomOffset == 0f)
				maxRandomOffset = floatingScoreInstance.GetComponent<RectTransform>().sizeDelta.x * widthRandomFactor;

			floatingScoreInstance.transform.localPosition = new Vector3(floatingScoreInstance.transform.localPosition.x + UnityEngine.Random.Range(-maxRandomOffset, maxRandomOffset), floatingScoreInstance.transform.localPosition.y + UnityEngine.Random.Range(-maxRandomOffset, maxRandomOffset));

			// The callback runs after the optional interval. It moves the number to this
			// component's world position over numberMoveAnimDuration and replays the
			// DOTweenAnimation tweens on the number and its children, inactive ones included.
			var anim = DG.Tweening.DOTween.Sequence();
			if (animationDelay != 0f)
				anim.AppendInterval(animationDelay);
			
			anim.AppendCallback(() =>
			{
				floatingScoreInstance.gameObject.SetActive(true);

				if (floatingScoreInstance == null)
					throw new UnityException("lastFloatingScoreInstance is null after generate (2)");

				floatingScoreInstance.transform.DOMove(this.transform.position, numberMoveAnimDuration);

				DOTweenAnimation[] animators;
				animators = floatingScoreInstance.GetComponentsInChildren<DOTweenAnimation>(true);
				foreach (DOTweenAnimation anim2 in animators)
				{
					if (anim2.tween != null)
						anim2.tween.Play();
				}
			});

			anim.Play();
		}
		
		private void RemoveListeners()
		{
			if (boardBus != null)
				boardBus.RemoveAllListeners(this);
			
			EventBus.Instance.RemoveAllListeners(this);
		}
		
		public void ReleaseObject()
		{
			// Listeners are removed first so that no score event spawns a number while the list is
			// being released.
			RemoveListeners();
			boardBus = null;
			boardView = null;
			lastFloatingScoreInstance = null;
			
			foreach (var floatingScore in allFloatingScores)
			{
				// Each floating number must carry an IPoolRelease component, through which it
				// returns itself to the pool.
				floatingScore.GetComponent<IPoolRelease>().ReleaseObject();
			}

			allFloatingScores.Clear();
			
			// This view is returned to the pool last, after its references and list have been
			// cleared.
			PoolManager.ReleaseObject(this.gameObject);
		}
	}
}
