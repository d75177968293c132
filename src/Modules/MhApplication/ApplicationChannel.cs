/*
 * Event types for the application's pause and resume lifecycle and a debug back press. Each is
 * nested inside ApplicationChannel, so listeners subscribe by the nested type.
 */
using UnityEngine;
using Jalbelio.Events;
using Jalbelio.Base;

public class ApplicationChannel : GameEvent
{
	public class ApplicationPaused : ApplicationChannel
	{
	}

	public class ApplicationResumed : ApplicationChannel
	{
		/// <summary>
		/// Whole seconds between the last pause and this resume. It is zero when no pause time was
		/// recorded.
		/// </summary>
		public int secondsPaused { get; private set; }

		public ApplicationResumed(int secondsPaused)
		{
			this.secondsPaused = secondsPaused;
		}
	}

	public class ApplicationPausedInGame : ApplicationChannel
	{
	}

	public class ApplicationResumedInGame : ApplicationChannel
	{
	}

	public class DebugBackButtonPressed : ApplicationChannel
	{

	}

}
