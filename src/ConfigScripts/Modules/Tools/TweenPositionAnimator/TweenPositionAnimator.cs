/*
 * Moves this object through a queue of position steps one at a time with DOTween, then reports
 * through a callback. Both AnimateAtPosition overloads refuse to start while a run is active,
 * store the steps, callback and position mode, and begin the chain. NextStep removes the head step
 * and either snaps to it or tweens to it, calling itself again when the tween completes. An empty
 * queue ends the run with callback(true). ForceStopIfRunning ends it early with callback(false).
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

[DisallowMultipleComponent]
public class TweenPositionAnimator : Jalbelio.Base.MHMonoBehaviour
{
	private BoardChannel.AtFinish callback;

	private List<TweenPositionAnimatorStep> stepsRemaining;

	private bool useLocalPosition;

	private Tweener tween;
	public bool isRunning { get; private set; }

	public void AnimateAtPosition(TweenPositionAnimatorStep oneStep, BoardChannel.AtFinish callback, bool useLocalPosition = false)
	{
		if (isRunning)
		{
			throw new UnityException("Another Animation is already running on this object " + gameObject.name);
		}

		this.stepsRemaining = new List<TweenPositionAnimatorStep>(new[] { oneStep });
		this.callback       = callback;
		this.useLocalPosition  = useLocalPosition;
		InitAndStart();
	}

	public void AnimateAtPosition(List<TweenPositionAnimatorStep> stepsRemaining, BoardChannel.AtFinish callback, bool useLocalPosition = false)
	{
		if (isRunning)
		{
			throw new UnityException("Another Animation is already running on this object " + gameObject.name);
		}

		// The caller's list is used as is, not copied, so NextStep empties it as the steps run.
		this.stepsRemaining = stepsRemaining;
		this.callback       = callback;
		this.useLocalPosition  = useLocalPosition;
		InitAndStart();
	}

	private void InitAndStart()
	{
		if (useLocalPosition)
		{
			CalculateLocalPositionBeforeStart();
		}

		NextStep();
	}

	/// <summary>
	/// This method is needed because step.localPosition is calculated in InitAndStart annd we need to correctly calculate it also when the element as beed pooled
	/// </summary>
	private void CalculateLocalPositionBeforeStart()
	{
		foreach (var step in stepsRemaining)
		{
			// Converts each world target into the parent's space once, at start, so the parent's
			// transform when the run begins decides every local target.
			step.localPosition = gameObject.transform.parent.InverseTransformPoint(step.worldPosition);
		}
	}

	private void NextStep()
	{
		// Set on each step, so isRunning is already true when a zero-duration first step recurses.
		isRunning = true;
		if (stepsRemaining.Count > 0)
		{
			var step = stepsRemaining[0];
			stepsRemaining.RemoveAt(0);

			// Zero-duration steps are applied at once and the next step follows in the same call,
			// with no tween and no delay.
			if (step.duration == 0)
			{
				if (useLocalPosition)
				{
					gameObject.transform.localPosition = step.localPosition;
				}
				else
				{
					gameObject.transform.position = step.worldPosition;
				}

				NextStep();
				return;
			}

			if (useLocalPosition)
			{
				tween = transform.DOLocalMove(step.localPosition, step.duration);
			}
			else
			{
				tween = transform.DOMove(step.worldPosition, step.duration);
			}

			tween.SetDelay(step.delay);
			tween.SetEase(step.easeType);
			// Chains to the next step, so the whole run needs no polling.
			tween.OnComplete(NextStep);
			tween.PlayForward();
		}
		else
		{
			isRunning = false;
			callback(true);
		}
	}

	private void OnDestroy()
	{
		if(tween != null)
		{
			tween.Kill();
			tween = null;
		}
	}

	/// <summary>
	/// Does nothing when idle, so the callback is never called twice.
	/// </summary>
	public  void ForceStopIfRunning(bool callCallback = true)
	{
		if (isRunning)
		{
			stepsRemaining.Clear();
			tween.Kill();
			isRunning = false;
			if (callCallback)
			{
				callback(false);
			}
		}
	}
}
