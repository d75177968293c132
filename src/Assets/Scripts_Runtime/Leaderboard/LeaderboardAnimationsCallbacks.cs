/*
 * Relays animation callbacks to Inspector-assigned UnityEvents, one for the end of the enter
 * animation and one for the end of the exit animation.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Navigation;
using static Jalbelio.Navigation.Manager;
using UnityEngine;
using UnityEngine.Events;

public class LeaderboardAnimationsCallbacks : MonoBehaviour 
{
	public UnityEvent AtEnterAnimationFinished;
	public UnityEvent AtExitAnimationFinished;

	#region AnimationCallbacks

	public void EnterAnimationFinished(){
		this.AtEnterAnimationFinished.Invoke();
    }
	
	public void ExitAnimationFinished()
    {
		this.AtExitAnimationFinished.Invoke();
    }

	#endregion
}
