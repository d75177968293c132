/*
 * Pooled score-number effect that returns its object to the pool only after AtStartAnim has marked
 * it used. On release it then rewinds its child DOTween animations and, when enabled, hides the
 * first child Graphic by zeroing its alpha.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Jalbelio.Base;

namespace AlraVex {
public class ScoringAnimationsNumber : MHMonoBehaviour, IPoolRelease {
    public bool resetAlphaOnRelease = true;
    private bool used = false;

    public void ReleaseObject() {
        if (gameObject == null)
            return;
        // Unused instances are skipped, so a second release, or an OnDestroy before any animation,
        // does nothing.
        if (!used)
            return;

        used = false;
        PoolManager.ReleaseObject(this.gameObject);
        //Rewind tweens as they stay at the last frame when turned off
        foreach (DOTweenAnimation tween in GetComponentsInChildren<DOTweenAnimation>(true)) {
            if (tween.tween != null) {
                tween.tween.Rewind();
            }
        }


        if (resetAlphaOnRelease) {
            Graphic image = GetComponentInChildren<Graphic>();
            if (image != null) {
                Color c = image.color;
                c.a = 0;
                image.color = c;
            }
        }

        gameObject.name = "ScoreAnimationNumber(outoforder)";
    }

    public void AtStartAnim() {
        used = true;
    }

    private void OnDestroy() {
        // Objects torn down outside play mode are not released.
        if (Application.isPlaying)    //used to only catch the destruction outgame 
            this.ReleaseObject();
    }
}
}
