/*
 * Shows a hint as an animation on the solitaire board, driven by board and game event buses. A
 * request highlights the hint's source and shakes an object in place. For card hints the shake
 * continues into a clone of the card flying to the destination on a reserved moving pile, and then
 * the destination is highlighted. Fields keep the running tweens and the last highlighted source
 * and destination, so touches, pauses, deck resets and game stops can cut a hint short, and a new
 * hint can clear the old highlights. Init must run before any request.
 */
using System;
using UnityEngine;
using Jalbelio.Base;
using DG.Tweening;
using AlraVex;
using Jalbelio.Events;
using Jalbelio.ResourceLoading;
using UnityEngine.Events;

public class HintAnimator : MHMonoBehaviour
{

	public bool magicHintEnabled = true;
		
	public float minScaleMagicAnimation = 0.9f;

	SolitaireBoardKlondikeVM boardViewModel;
	IEventBus solitaireBoardBus;

	/// <summary>
	/// True from the start of a shake until the hint finishes or is stopped. While it is set, new
	/// requests are ignored and interrupt events call stopAnimation.
	/// </summary>
	bool animating = false;

	// Hint state (stuff for cleanup in case hint animation is interrupted and we restart solitaire or go to menu
	GameObject currentlyAnimatedGO;
	GameObject clonedCard;
	/// <summary>
	/// The last highlighted source and destination are kept across requests, so a hint with a
	/// different target can dehighlight them first.
	/// </summary>
	CardViewModel sourceCard;
	CardPileViewModel sourcePile;
	CardViewModel destinationCard;
	CardPileViewModel destinationPile;

	public delegate void AtFinish(bool success);
	public delegate void AtStart();

	/// <summary>
	/// Claimed once in Init and marked "hint", this pile carries the cloned card above the rest of
	/// the board.
	/// </summary>
	protected MovingPileModel reservedMovingPile;
	protected CardPileViewModel reservedMovingPileView;
	protected Sequence runningRotateAnim;
	protected Tweener runningMoveAnim;

	protected Vector3 oldScale;

	public GameObject deckReset;
	public GameObject buttonMagic;

	private AtFinish atFinishCallback;
	private AtStart atStartCallback;

	void Start()
	{
		base.Start();
	}

	public void Init(SolitaireBoardKlondikeVM boardViewModel, GameObject deckReset, GameObject buttonMagic)
	{
		this.deckReset = deckReset;
		this.buttonMagic = buttonMagic;

		this.boardViewModel = boardViewModel;
		solitaireBoardBus = boardViewModel.getModel().myBus;

		solitaireBoardBus.AddListener<BoardChannel.HintAnimationRequestEvent>(this, AtHintAnimationRequest);
		solitaireBoardBus.AddListener<BoardChannel.MovingPileAnimateTo>(this, AtMovingPileAnimateTo);
		solitaireBoardBus.AddListener<BoardChannel.TouchCard>(this, AtTouchCard);
		solitaireBoardBus.AddListener<BoardChannel.DeckReset>(this, AtDeckReset);

		EventBus.Instance.AddListener<GameChannel.PauseGame>(this, AtPauseGame);
		EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);
		EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtStopGame);

		// Throws if no free moving pile is left. Reserving it here lets every card hint reuse this
		// one pile.
		reservedMovingPile = boardViewModel.getModel().GetFirstFreeMovingPile(true);
		if(reservedMovingPile == null)
			throw new UnityException("Hint cannot GetFirstFreeMovingPile. I Want My Own Pile!!");
		
		reservedMovingPile.SetReserved("hint");

		reservedMovingPileView = boardViewModel.pileModelToViewModel[reservedMovingPile];

	} // Init


	/// <summary>
	/// A touch, pile move, deck reset, pause or stop calls this, but only an active hint is
	/// stopped.
	/// </summary>
	void InterruptAnimation()
	{
		if(animating)
		{
			stopAnimation();
		}
	}

	public void AtTouchCard(BoardChannel.TouchCard e)
	{
		InterruptAnimation();
	}

	public void AtMovingPileAnimateTo(BoardChannel.MovingPileAnimateTo e)
	{
		InterruptAnimation();
	}

	public void AtDeckReset(BoardChannel.DeckReset e)
	{
		InterruptAnimation();
	}

	//AtHintAnimationRequest
	public void AtHintAnimationRequest(BoardChannel.HintAnimationRequestEvent animationRequest)
	{	
		// A request that arrives during a hint or any board animation is dropped, not queued.
		if(animating || boardViewModel.getModel().IsBoardBusyWithAnimation())
		{		
			Logger.Info("animation in progress, ignore request " );
			return;
		}

		// Tracked requests publish HintActionEventValid before anything animates, even when the
		// magic hint is switched off.
		if(animationRequest.shouldBeTracked)
			solitaireBoardBus.Publish(new BoardChannel.HintActionEventValid());


		// The callbacks below capture these locals, so they see the values the switch assigns
		// later, not these initial ones.
		GameObject animatedGO = null;
		GameObject originalParent = null;
		Vector3 originalLocalPosition = Vector3.zero;
		HintPowerUp.HintType hintType = animationRequest.hint.GetHintType();

		// Called with false when only a shake ran. The deck reset and magic button were moved into
		// the animation layer, so this puts them back under their old parent, at their old
		// position and first in sibling order. Card hints leave originalParent null, so nothing is
		// restored.
		atFinishCallback = delegate(bool result) 
		{
			if(!result && animatedGO != null && originalParent != null)
			{
				GameObjectHelper.SetParentKeepScale(animatedGO, originalParent.transform);
				animatedGO.transform.localPosition = originalLocalPosition;
				animatedGO.transform.SetAsFirstSibling();
			}
				
			solitaireBoardBus.Publish(new BoardChannel.HintAnimationFinish(hintType, animatedGO));
		};

		atStartCallback = delegate()
		{
			if(animatedGO != null)
				solitaireBoardBus.Publish(new BoardChannel.HintAnimationStart(hintType, animatedGO));
		};

		switch(hintType)
		{
		case HintPowerUp.HintType.CardMove:
		case HintPowerUp.HintType.DrawCard:
			Card hintCard_cardModel = animationRequest.hint.GetCard();
			if(hintCard_cardModel == null)
				throw new UnityException("Animation request returned hint.GetCard");

			// These checks only choose the message (empty map, card of another board, or any other
			// missing card); every case throws.
			if(!boardViewModel.cardModelToViewModel.ContainsKey(hintCard_cardModel))
			{
				if(boardViewModel.cardModelToViewModel.Count == 0 )
					throw new UnityException("Animation request - cardModelToViewModel is empty (maybe the game has ended)");

				if(!boardViewModel.getModel().isMyCard(hintCard_cardModel))
					throw new UnityException("Animation request - try to animate a card from another board.");
				
				throw new UnityException("Animation request - boardViewModel.cardModelToViewModel does not contain Card");
			}

			CardViewModel hintCard = boardViewModel.cardModelToViewModel[hintCard_cardModel];

			// When the hinted card changes, the previous hint's highlights are removed. The
			// destination card is preferred, and the pile is used only when the destination was
			// empty.
			if(hintCard != sourceCard)	// new target
			{
				if(sourceCard)
				{
					solitaireBoardBus.Publish(new BoardChannel.RequestCardDehighlight(sourceCard));
				}

				if(destinationCard)
				{
					solitaireBoardBus.Publish(new BoardChannel.RequestCardDehighlight(destinationCard));
				} 
				else if(destinationPile)
				{
					solitaireBoardBus.Publish(new BoardChannel.RequestPileDehighlight(destinationPile));
				}
			}

			sourceCard = hintCard;
			solitaireBoardBus.Publish(new BoardChannel.RequestCardHighlight(sourceCard));


			// do highlight destination card.
			destinationPile = boardViewModel.pileModelToViewModel[animationRequest.hint.GetDestination()];


			// An empty destination leaves destinationCard null, so onHintAnimationFinished
			// highlights the pile instead.
			destinationCard = (destinationPile.GetCardViewCount() > 0)? destinationPile.GetLastCardView() : null;

			animatedGO = sourceCard.gameObject;

			// Passing a destination pile makes the shake continue into DoHintMoveAnimation.
			DoHintRotateAndTranslateAnimation(sourceCard.gameObject, sourceCard.container, destinationPile, atFinishCallback, atStartCallback);
			break;

		case HintPowerUp.HintType.ResetDeck:
			
			animatedGO = deckReset;

			originalParent = animatedGO.transform.parent.gameObject;
			originalLocalPosition = animatedGO.transform.localPosition;

			// hack - modifiy sorting layer and position and change it back afterwards
			GameObjectHelper.SetParentKeepScale(animatedGO, boardViewModel.animationLayer.transform);

			// highlight source
			// do highlight source pile
			CardPileViewModel highlightDrawPile = boardViewModel.pileModelToViewModel[animationRequest.hint.GetSource()];		
			if(highlightDrawPile != sourcePile)	// new target
			{
				if(sourcePile)
				{
					solitaireBoardBus.Publish(new BoardChannel.RequestPileDehighlight(sourcePile));
				}

				if(destinationCard)
				{
					solitaireBoardBus.Publish(new BoardChannel.RequestCardDehighlight(destinationCard));
				} 
				else if(destinationPile)
				{
					solitaireBoardBus.Publish(new BoardChannel.RequestPileDehighlight(destinationPile));
				}
			}

			sourcePile = highlightDrawPile;
			solitaireBoardBus.Publish(new BoardChannel.RequestPileHighlight(sourcePile));
			
			// With no destination pile only the shake runs, and atFinishCallback(false) then
			// restores the object.
			DoHintRotateAndTranslateAnimation(animatedGO, animatedGO, null, atFinishCallback, atStartCallback);

			break;

		case HintPowerUp.HintType.Magic:

			if(!magicHintEnabled)
				return;
			
			animatedGO = buttonMagic;
			originalParent = animatedGO.transform.parent.gameObject;
			originalLocalPosition = animatedGO.transform.localPosition;

			// hack - modifiy sorting layer and position and change it back afterwards
			GameObjectHelper.SetParentKeepScale(animatedGO, boardViewModel.animationLayer.transform);
			
			DoHintRotateAndTranslateAnimation(animatedGO, animatedGO, null, atFinishCallback, atStartCallback, minScaleMagicAnimation);
			break;
		default:
			break;
		}
	}


	/// <summary>
	/// Traced timing: the object scales to scaleMin over 0.2 s while tilting to +3° on z. It then
	/// scales to 1.1 over 0.08 s while tilting to −3°. Three wobbles of 0.16 s each follow, then
	/// scale 1 and zero rotation over 0.1 s each, 0.96 s in all. On completion rotation and the
	/// saved scale are restored; then either the move to toPile starts, or, with no pile, false is
	/// reported and animating is cleared.
	/// </summary>
	private void DoHintRotateAndTranslateAnimation(GameObject animatedObject, GameObject shakeObject, CardPileViewModel toPile, AtFinish finishCallback, AtStart startCallback, float scaleMin = 0.9f)
	{
		animating = true;
		currentlyAnimatedGO = animatedObject;
		startCallback();

		runningRotateAnim = DOTween.Sequence();

		Vector3 dance1 = new Vector3(0f, 0f, 3f);
		Vector3 dance2 = new Vector3(0f, 0f, -3f);

		oldScale = shakeObject.transform.localScale;

		runningRotateAnim.Append(shakeObject.transform.DOScale(scaleMin, 0.2f));
		runningRotateAnim.Insert(0, shakeObject.transform.DOLocalRotate(dance1, 0.2f));

		runningRotateAnim.Append(shakeObject.transform.DOScale(1.1f, 0.08f));
		// Inserting at 0.2 s makes the tilt overlap the scale-up instead of following it.
		runningRotateAnim.Insert(0.2f, shakeObject.transform.DOLocalRotate(dance2, 0.08f));

		int wobbleCnt = 3;

		for(int i = 0; i < wobbleCnt; i++)
		{
			runningRotateAnim.Append(shakeObject.transform.DOLocalRotate(dance2, 0.08f));
			runningRotateAnim.Append(shakeObject.transform.DOLocalRotate(dance1, 0.08f));
		}

		runningRotateAnim.Append(shakeObject.transform.DOScale(1f, 0.1f)).Append(shakeObject.transform.DOLocalRotate(Vector3.zero, 0.1f));
		runningRotateAnim.OnComplete(delegate () 
		{
			shakeObject.transform.localRotation = Quaternion.identity;
			shakeObject.transform.localScale = oldScale;

			currentlyAnimatedGO = null;
			runningRotateAnim = null;
			if(toPile != null)
			{
				DoHintMoveAnimation(animatedObject, toPile, finishCallback);
			}
			else
			{
				finishCallback(false);
				animating = false;
			}
		});
		runningRotateAnim.Play();
	}

	/// <summary>
	/// The original card never moves. The reserved pile is placed on it, and a pooled clone is
	/// built from a new Card with the same suit, value and face-up state. That clone,
	/// non-interactive and with its view disabled, rides the pile to the destination while its
	/// "hint_fade_out" animations play.
	/// </summary>
	private void DoHintMoveAnimation(GameObject card, CardPileViewModel toPile, AtFinish callback = null)
	{
		// set pile to reservedMovingPile tp move the card above everything else on deck
		this.reservedMovingPileView.transform.position = card.transform.position;

		// user cloned orginal for animation, to recreate the card on new pile position
		clonedCard = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("Card","Card"));

		// add it to the object
		clonedCard.transform.SetParent(this.reservedMovingPileView.transform);
		GameObjectHelper.ResetLocalPositionScaleRotation(clonedCard);

		CardViewModel clonedCardView = clonedCard.GetComponent<CardViewModel>();
		Card cardModel = card.GetComponent<CardViewModel>().GetCard();

		Card clonedCardModel = new Card(cardModel.Suit, cardModel.Value);
		
		if(cardModel.IsFaceUp())
			clonedCardModel.TurnFaceUp(false);


		clonedCardView.AttachModel(clonedCardModel);
		clonedCardView.GetCard().SetHighlight(CardHighlight.NOT_HIGHLIGHTED);

		clonedCardView.enabled = false;
		clonedCardView.SetInteractibility(false);


		// move animation
		Vector3 animatedMove = this.reservedMovingPileView.transform.InverseTransformPoint(
			(toPile.GetLastCardView() == null)? toPile.gameObject.transform.position : toPile.GetNextVisibleCardPosition() );

		// The target is the pile's position when it has no card views, otherwise where its next
		// card would sit. It is taken into the reserved pile's own space as an offset, which
		// SetRelative applies from the current position. Ease.InBack pulls back briefly before
		// speeding up over 1.5 s.
		runningMoveAnim = this.reservedMovingPileView.transform.DOLocalMove(animatedMove, 1.5f, false).SetRelative(true).SetEase(Ease.InBack).OnComplete(delegate() {
			onHintAnimationFinished();

			if(callback != null)
				callback(true);
		});

		runningMoveAnim.Play();

		AnimationHelper.StartAllAnimationsInChildren(clonedCard.gameObject, "hint_fade_out");		
	}

	/// <summary>
	/// Ends a card hint: it releases the clone, clears animating, and highlights the destination
	/// card, or the pile when it was empty.
	/// </summary>
	public void onHintAnimationFinished()
	{
		if(clonedCard == null)
		{
			Debug.LogError("onHintAnimationFinished clonedCard is null, cannot release it");
		}
		else
		{
			// Interactivity is restored before release so the pooled card is not reused in its
			// disabled state.
			clonedCard.GetComponent<CardViewModel>().SetInteractibility(true);
			PoolManager.ReleaseObject(clonedCard);
		}

		animating = false;
		runningMoveAnim = null;

		if(destinationCard)
		{
			solitaireBoardBus.Publish(new BoardChannel.RequestCardHighlight(destinationCard));
		}
		else if(destinationPile)
		{
			solitaireBoardBus.Publish(new BoardChannel.RequestPileHighlight(destinationPile));
		}
	}

	/// <summary>
	/// Kill(true) completes each tween before killing it, so OnComplete runs. A killed shake
	/// restores its object and, for card hints, starts the move. The next block then completes that
	/// move too, which releases the clone and calls the finish callback. HintAnimationCancelled is
	/// published only if something was running.
	/// </summary>
	public void stopAnimation()
	{
		bool stoppedAnimation = false;
		if(runningRotateAnim != null)
		{
			runningRotateAnim.Kill(true);
			runningRotateAnim = null;
			stoppedAnimation = true;
		}

		if(runningMoveAnim != null)
		{
			runningMoveAnim.Kill(true);
			runningMoveAnim = null;
			stoppedAnimation = true;
		}

		if(currentlyAnimatedGO != null)
		{
			DOTween.Kill(currentlyAnimatedGO.transform, true);
			currentlyAnimatedGO.transform.localRotation = Quaternion.identity;
			currentlyAnimatedGO.transform.localScale = Vector3.one;
			currentlyAnimatedGO = null;
			stoppedAnimation = true;
		}

		if(stoppedAnimation)
		{
			solitaireBoardBus.Publish(new BoardChannel.HintAnimationCancelled());
		}
	} // stopAnimation




	private void AtPauseGame(GameChannel.PauseGame e)
	{
		InterruptAnimation();
	}

	private void AtBeforeStopGame(GameChannel.BeforeStopGame e)
	{
		InterruptAnimation();
	}

	/// <summary>
	/// Any exception while stopping and unsubscribing is logged instead of reaching the stop
	/// event's publisher.
	/// </summary>
	private void AtStopGame(GameChannel.StopGame e)
	{
		try
		{
			InterruptAnimation();
			RemoveListeners();
		}
		catch(Exception ex)
		{
			Debug.LogException(ex);
		}
	}

	private void RemoveListeners()
	{
		solitaireBoardBus.RemoveAllListeners(this);
		EventBus.Instance.RemoveAllListeners(this);
	}

	/// <summary>
	/// Unity passes true when the application is paused, so a running hint is stopped then.
	/// </summary>
	private void OnApplicationPause(bool pauseStatus)
	{
		if(pauseStatus)
		{
			InterruptAnimation();
		}
	}
}
