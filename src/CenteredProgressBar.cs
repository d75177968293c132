/*
 * Draws a bar that grows outward from the horizontal centre of its parent, mapping a 0..1 value to
 * an anchor span that is symmetric around 0.5. UpdateValue sets the anchors at once, and
 * TweenValue animates currentValue toward a target by calling UpdateValue on each tween step.
 */
using UnityEngine;
using Jalbelio.Base;
using DG.Tweening;

public class CenteredProgressBar : MHMonoBehaviour {

    protected float currentValue;
    public RectTransform rectContainer;

    protected float tweenDuration = 0.15f;

    public float minAnchor = 0.1f;
    public float maxAnchor = 0.9f;

    private void Start() {
        UpdateValue(0.0f);
    }

	public void UpdateValue(float newValue) {

		if(rectContainer == null) {
            return;
        }

        if(currentValue == newValue) {
            return;
        }

        newValue = Mathf.Clamp01(newValue);

        // With the default anchors, a value of 0 gives 0.5 + 0.1 / 2 = 0.55 and 1 - 0.55 = 0.45,
        // so the bar spans x 0.45 to 0.55. A value of 1 gives 0.95 and 0.05, so it spans 0.05 to
        // 0.95.
        float anchorMin = 0.5f + Mathf.Lerp(minAnchor, maxAnchor, newValue) / 2.0f;
        float anchorMax = 1.0f - anchorMin;

        rectContainer.anchorMin = new Vector2(anchorMax, 0f);
        rectContainer.anchorMax = new Vector2(anchorMin, 1f);
        rectContainer.sizeDelta = Vector2.zero;

        currentValue = newValue;

        return;
	}

    public void TweenValue(float newValue) {

        if(tweenDuration == 0.0f) {
            UpdateValue(newValue);
            return;
        }

        // Any running tween on this bar is killed first, so a new target starts from the current
        // value and no second tween competes with it.
        DOTween.Kill(this, false);

        DOTween.To(() => {
            return currentValue;
        }, (x) => {
            UpdateValue(x);
        }, newValue, tweenDuration).SetEase(Ease.InCubic).SetTarget(this);

	}

}
