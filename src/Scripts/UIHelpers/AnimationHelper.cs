/*
 * Static helpers for positioning, fading, triggering and stopping UI animations on whole
 * hierarchies. Most methods collect components with GetComponentsInChildren, which includes the
 * root object itself. One name can drive DOTween animations, Animator triggers and TriggerCustom
 * components together. UpdateAnimation looks up a DOTweenAnimation by id, rewrites its settings
 * and rebuilds its tween.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public static class AnimationHelper
{
	/// <summary>
	/// The z of 0 places the point at zero distance from Camera.main.
	/// </summary>
	public static Vector3 GetWorldPositionOfCenterScreen(){

		return UnityEngine.Camera.main.ViewportToWorldPoint (new Vector3(0.5f, 0.5f));
	}

	/// <summary>
	/// Takes the midpoint of the bottom-left (index 0) and top-right (index 2) world corners. For
	/// example, bl (0,0) and tr (10,6) give (5,3). The z value is dropped to 0.
	/// </summary>
	public static Vector3 GetCanvasPositionOfCenterScreen (Canvas canvas){

		RectTransform CanvasRect = canvas.GetComponent<RectTransform>();

		Vector3[] v = new Vector3[4];
		CanvasRect.GetWorldCorners(v);
		
		Vector3 bl = v[0];
		Vector3 tr = v[2];
		
		float width = (tr.x - bl.x)/2;
		float height = (tr.y - bl.y)/2;

		Vector3 centerScreen = new Vector3 (bl.x + width, bl.y + height);

		return centerScreen;
	}

	/// <summary>
	/// The final false means the fade follows Time.timeScale.
	/// </summary>
	public static void FadeCanvasObjectAndChilds(GameObject go, float toAlpha, float duration){
		Graphic[] children = go.GetComponentsInChildren<Graphic>();

		for (int i = 0; i < children.Length; i++)
		{
			children[i].CrossFadeAlpha(toAlpha, duration, false);
		}
	}
	
	/// <summary>
	/// Fades each object in the array on its own, with the same target alpha and duration.
	/// </summary>
	public static void FadeCanvasObjectsAndChilds(GameObject[] gameObjects, float toAlpha, float duration){
		foreach (var go in gameObjects) {
			FadeCanvasObjectAndChilds (go, toAlpha, duration);
		}
	}

	/// <summary>
	/// Fades each object in the list on its own, with the same target alpha and duration.
	/// </summary>
	public static void FadeCanvasObjectsAndChilds(IList<GameObject> gameObjects, float toAlpha, float duration){
		foreach (var go in gameObjects) {
			FadeCanvasObjectAndChilds (go, toAlpha, duration);
		}
	}

	/// <summary>
	/// Only active DOTweenAnimations whose id equals the name are restarted. Animators are
	/// triggered only if they have a trigger parameter of that name. TriggerCustom components fire
	/// when their ID matches.
	/// </summary>
	public static void StartAllAnimationsInChildren (GameObject go, string name) {
        DOTweenAnimation[] anims = go.GetComponentsInChildren<DOTweenAnimation>();
		foreach (var anim in anims) {
			if(anim.id == name && anim.isActive){
				// If the component has no tween reference, DOTween restarts and plays tweens by
				// target object and id. Otherwise the stored tween is restarted, including its
				// delay, and played forward.
				if(anim.tween == null){
					DOTween.Restart(anim.gameObject, name, true);
					DOTween.Play(anim.gameObject, name);
				}else{
					anim.tween.Restart(true);
					anim.tween.PlayForward();
				}
			}
		}

        Animator[] animators = go.GetComponentsInChildren<Animator>();
        foreach (var anim in animators)
        {
            if (anim.HasParameterOfType(name, AnimatorControllerParameterType.Trigger))
            {
                anim.SetTrigger(name);
            }
        }

        TriggerCustom[] triggerCustomAnimators = go.GetComponentsInChildren<TriggerCustom>();
		foreach (var anim in triggerCustomAnimators) {
            if (anim.ID == name)
            {
                anim.TriggerCustomEvent();
            }
		}

	}

	/// <summary>
	/// Only tweens that are currently playing are affected. When complete is true they jump to
	/// their end; otherwise they stop where they are.
	/// </summary>
	public static void KillDOTweenAnimationsInChildren(GameObject go, bool complete = true){
		DOTweenAnimation[] anims = go.GetComponentsInChildren<DOTweenAnimation>();
		foreach (var anim in anims) {
			if(anim.tween != null && anim.tween.IsPlaying()){
				if(complete){
					anim.tween.Complete();
				}else{
					anim.tween.Kill(false);
				}
			}
		}
	}

	/// <summary>
	/// For each Animator, the named trigger is reset only when layer 0's current state has that
	/// same name.
	/// </summary>
	public static void KillDOTweenAnimationsInChildren(GameObject go, string name){
		DOTweenAnimation[] anims = go.GetComponentsInChildren<DOTweenAnimation>();
		foreach (var anim in anims) {
			if(anim.id == name && anim.tween != null && anim.tween.IsPlaying()){
				anim.tween.Complete();
			}
		}

        Animator[] animators = go.GetComponentsInChildren<Animator>();
        foreach (var anim in animators)
        {
            if (anim.GetCurrentAnimatorStateInfo(0).IsName(name) && anim.HasParameterOfType(name, AnimatorControllerParameterType.Trigger)) {
                anim.ResetTrigger(name);
            }
        }
    }

	/// <summary>
	/// Same as the single-name version, checked for every name in the list.
	/// </summary>
	public static void KillDOTweenAnimationsInChildren(GameObject go, List<string> names){
		DOTweenAnimation[] anims = go.GetComponentsInChildren<DOTweenAnimation>();
		foreach (var anim in anims) {
			if(names.Contains(anim.id) && anim.tween != null && anim.tween.IsPlaying()){
				anim.tween.Complete();
			}
		}

        Animator[] animators = go.GetComponentsInChildren<Animator>();
        foreach (var anim in animators)
        {
            foreach (var name in names)
            {
                if (anim.GetCurrentAnimatorStateInfo(0).IsName(name) && anim.HasParameterOfType(name, AnimatorControllerParameterType.Trigger))
                {
                    anim.ResetTrigger(name);
                }
            }
        }
    }

	/// <summary>
	/// Returns the first match in hierarchy order, or null if there is none.
	/// </summary>
	public static DOTweenAnimation GetDOTweenAnimation (GameObject go, string id) {
		DOTweenAnimation[] anims = go.GetComponentsInChildren<DOTweenAnimation>();
		for(int i = 0; i < anims.Length; i++){
			if(anims[i].id == id){
				return anims[i];
			}
		}

		return null;
	}

	/// <summary>
	/// A null isFrom keeps the current setting. Each call adds another onComplete listener, so
	/// repeated calls stack listeners. The result is always true.
	/// </summary>
	private static bool UpdateAnimationBaseValues(DOTweenAnimation anim, float duration, Ease ease, bool? isFrom=null, UnityEngine.Events.UnityAction onComplete=null){
		
		anim.duration = duration;
		anim.easeType = ease;

        if (isFrom != null)
        {
            anim.isFrom = isFrom.Value;
        }

		if(onComplete != null){
			if(anim.onComplete == null){
				anim.onComplete = new UnityEngine.Events.UnityEvent();
			}
			anim.onComplete.AddListener(onComplete);
			anim.hasOnComplete = true;
		}
		anim.CreateTween();

		return true;
	}

	public static bool UpdateAnimation(DOTweenAnimation anim, float endValue, float duration, Ease ease, bool? isFrom=null, UnityEngine.Events.UnityAction onComplete=null){
		
		// Clears the stored tween reference before CreateTween builds a new tween with the float
		// end value.
		anim.tween = null;
		anim.endValueFloat = endValue;
		
		return UpdateAnimationBaseValues (anim, duration, ease, isFrom, onComplete);
	}

	public static bool UpdateAnimation(DOTweenAnimation anim, Vector3 endValue, float duration, Ease ease, bool? isFrom=null, UnityEngine.Events.UnityAction onComplete=null){
		
		anim.tween = null;
		anim.endValueV3 = endValue;
		
		return UpdateAnimationBaseValues (anim, duration, ease, isFrom, onComplete);
	}
	
	/// <summary>
	/// Returns false, with a warning, when no animation has the given id.
	/// </summary>
	public static bool UpdateAnimation(GameObject go, string id, float endValue, float duration, Ease ease, bool? isFrom=null, UnityEngine.Events.UnityAction onComplete=null){
		DOTweenAnimation anim = GetDOTweenAnimation (go, id);
		if(anim == null){
			Logger.Warn("Could not update "+id+" tween. Tween not found!");
			return false;
		}
		return UpdateAnimation (anim, endValue, duration, ease, isFrom, onComplete);
	}

	public static bool UpdateAnimation(GameObject go, string id, Vector3 endValue, float duration, Ease ease, bool? isFrom=null, UnityEngine.Events.UnityAction onComplete=null){
		DOTweenAnimation anim = GetDOTweenAnimation (go, id);
		if(anim == null){
			Logger.Warn("Could not update "+id+" tween. Tween not found!");
			return false;
		}
		return UpdateAnimation (anim, endValue, duration, ease, isFrom, onComplete);
	}
	
	/// <summary>
	/// Plays each system and turns its emission on; the stop method below reverses both steps.
	/// </summary>
	public static void StartAllParticleSystemsInChildren (GameObject go){
		ParticleSystem[] pss = go.GetComponentsInChildren<ParticleSystem>();
		foreach (var ps in pss) {
			ps.Play ();
			var emission = ps.emission;
			emission.enabled = true;
		}
	}

	public static void StopAllParticleSystemsInChildren (GameObject go){
		ParticleSystem[] pss = go.GetComponentsInChildren<ParticleSystem>();
		foreach (var ps in pss) {
			ps.Stop ();
			var emission = ps.emission;
			emission.enabled = false;
		}
	}

}
