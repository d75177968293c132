/*
 * Shakes a UI element sideways with a DOTween sequence when the inherited custom event fires. Play
 * records the anchored position and queues moves right and left of it. Stop runs on completion or
 * before a new shake, restores that position and raises onComplete.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;

public class ShakePosition : TriggerCustom {

	protected Sequence runningRotateAnim;
	public byte loops = 3;
	public float loop_duration = 0.03f;
	public float distancePerc = 0.05f;

	protected Vector2 oldPosition;
	protected RectTransform rectTr;

	public UnityEvent onComplete;
	public UnityEvent onStart;

	void Start(){
		base.Start();
		rectTr = GetComponent<RectTransform>();
		CustomEvent.AddListener(Play);
	}

	public void Play(){
		// Stopping first restores the old origin, so a mid-shake offset is never recorded as the
		// new start.
		Stop ();

		if (onStart != null){
			onStart.Invoke();
		}

		runningRotateAnim = DOTween.Sequence();

		// For example, a width of 200 with distancePerc 0.05 gives a swing of 10 units each way.
		float distance = rectTr.GetWidthFromLocalCorners() * distancePerc;
		oldPosition = rectTr.anchoredPosition;
		Vector2 right = (new Vector2(1,0) * distance) + oldPosition;
		Vector2 left = (new Vector2(-1,0) * distance) + oldPosition;

		this.Log("ShakePosition", "oldPosition" + oldPosition.ToString());
		this.Log("ShakePosition", "width/distance" + rectTr.GetWidthFromLocalCorners() + "/" + distance);
		this.Log("ShakePosition", "right/left" + right + "/" + left);

		// Each loop has two legs, so the defaults take 6 × 0.03 plus 0.015 seconds, about 0.195
		// seconds in all.
		for (int f = 0 ; f<loops ; f++){
			runningRotateAnim.Append(rectTr.DOAnchorPos(right,  loop_duration));
			runningRotateAnim.Append(rectTr.DOAnchorPos(left,  loop_duration));
		}
		runningRotateAnim.Append(rectTr.DOAnchorPos(oldPosition,  loop_duration/2));
		runningRotateAnim.OnComplete(Stop);
		runningRotateAnim.PlayForward();
	}

	public void Stop(){
		// The null check makes repeat calls do nothing, so onComplete fires once per shake.
		if (runningRotateAnim != null){
			runningRotateAnim.Pause();
			runningRotateAnim = null;

			rectTr.anchoredPosition = oldPosition;
			oldPosition = Vector2.zero;

			if (onComplete != null){
				onComplete.Invoke();
			}
		}

	}


}
