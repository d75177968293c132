/*
 * Two argument-free events; AutoHint stops and disables itself on PauseAutoHint and restarts on
 * ResumeAutoHint.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;

namespace AlraVex
{
	public class AutoHintChannel : GameEvent
	{


		#region PUBLIC EVENTS
		public class PauseAutoHint : AutoHintChannel
		{
			public PauseAutoHint() : base() {}
		}

		public class ResumeAutoHint : AutoHintChannel
		{
			public ResumeAutoHint() : base() {}
		}
		#endregion
	}
}
