/*
 * Moves a board's moving-pile view to a target card's position or to the next free card spot in a
 * pile, in answer to MovingPileAnimateTo events on the board bus. A duration of at most one frame
 * moves the pile at once; a longer one runs a linear DOTween move that stays in a list until it
 * completes. Init must run after solitaireBoardBus and boardViewModel are set, and the board-bus
 * listeners come off on StopGame.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class SolitaireBoardPileAnimator : MHMonoBehaviour 
{
    public IEventBus solitaireBoardBus;

    public AlraVex.SolitaireBoardKlondikeVM boardViewModel;

    private List<Tweener> movingPileRunningAnimations = new List<Tweener>(10);

    /// <summary>
    /// Overwritten by each event; a running tween already holds the destination it was created
    /// with.
    /// </summary>
    private Vector3 movingPileDestin;

	public void Init()
	{
        AttachListeners();
		
	}

    public void AttachListeners()
    {
        solitaireBoardBus.AddListener<BoardChannel.MovingPileAnimateTo>(this, AtMovingPileAnimateTo);
        EventBus.Instance.AddListener<GameChannel.StopGame>(this, OnGameFinished);
    }

    public void AtMovingPileAnimateTo(BoardChannel.MovingPileAnimateTo e)
    {
        if (boardViewModel == null)
        {
            throw new UnityException("SolitaireBoardPileAnimator try to animate pile but no boardViewModel");
        }

        GameObject anim = boardViewModel.pileModelToViewModel[e.movingPileModel].gameObject;
        // Made last sibling so the moving pile draws above other piles while it travels.
        anim.transform.SetAsLastSibling();

        // A target card takes priority over a target pile; with neither, the event throws.
        if (e.targetCardModel != null)
        {
            movingPileDestin = boardViewModel.cardModelToViewModel[e.targetCardModel].gameObject.transform.position;

        }
        else if (e.toNextCardInPileModel != null)
        {
            movingPileDestin = boardViewModel.pileModelToViewModel[e.toNextCardInPileModel].GetNextVisibleCardPosition();
        }
        else
        {
            throw new UnityException("Do not know where to move the moving pile!");
        }

        // Example: at 60 fps deltaTime is about 0.0167, so an animationTime of 0, as used at drag
        // start, moves the pile at once.
        if (e.animationTime <= Time.deltaTime)
        {
            anim.transform.position = movingPileDestin;
            onPileMoveAnimationFinished();
        }
        else
        {


            Tweener myTween = anim.transform.DOMove(
            movingPileDestin,
             e.animationTime
            ).SetEase(Ease.Linear);

            myTween.OnComplete(
                delegate
                {
                    onPileMoveAnimationFinished();
                    movingPileRunningAnimations.Remove(myTween);
                }
                ).Play();
            // Added after OnComplete is attached; the completion handler removes it again.
            movingPileRunningAnimations.Add(myTween);
        }
    }

    public void onPileMoveAnimationFinished()
    {
    }

    private void OnGameFinished(GameChannel.StopGame e)
    {
        RemoveListeners();
    }

    private void RemoveListeners()
    {
        if (solitaireBoardBus != null)
        {
            solitaireBoardBus.RemoveAllListeners(this);
        }
    }
}
