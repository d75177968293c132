/*
 * Announces pause and resume of the application on the event bus and measures how long it was in
 * the background.
 */
using UnityEngine;
using Jalbelio.Events;
using Jalbelio.Base;

public class ApplicationPause : MHMonoBehaviour
{
	public int timeAppWentToBg { get; private set; }

	public bool pauseWasSet {
		get; private set;
	}

	public void OnApplicationPause(bool pauseStatus)
	{
		if (pauseStatus)
		{
			pauseWasSet = true;
			EventBus.Instance.Publish(new ApplicationChannel.ApplicationPaused());
			timeAppWentToBg = DateTimeUtil.GetUnixTimestamp();
			this.Log("AppPause","ApplicationManager OnApplication Manager Pause ");
		}
		else
		{
			pauseWasSet = false;
			int secondsPaused = 0;
			// Stays 0 until the first pause, so a resume with no earlier pause reports zero
			// seconds. For example, paused at 1000 and resumed at 1090 gives 90.
			if (timeAppWentToBg != 0)
			{
				secondsPaused = DateTimeUtil.GetUnixTimestamp() - timeAppWentToBg;
			}
			EventBus.Instance.Publish(new ApplicationChannel.ApplicationResumed(secondsPaused));
		}
	}
}
