using Jalbelio.Base;
using UnityEngine.Events;

/// <summary>
/// An animation trigger addressed by ID, like a DOTweenAnimation id or an Animator trigger: whoever plays the
/// animation listens to CustomEvent.
/// </summary>
public class TriggerCustom : MHMonoBehaviour
{
	public string ID;

	public UnityEvent CustomEvent = new UnityEvent();

	public void TriggerCustomEvent()
	{
		CustomEvent.Invoke();
	}
}
