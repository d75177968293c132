using Jalbelio.Events;

/// <summary>
/// Breadcrumbs: steps of the user through the app (a screen reached, a button, and how long it took), for tracking.
/// </summary>
public class BreadcrumbsChannel : GameEvent
{
	public string channelName = "BreadcrumbsChannel";

	public class LogEvent : BreadcrumbsChannel
	{
		public string action;
		public string label;
		public long value;

		public LogEvent(string action, string label, long value = 0)
		{
			this.action = action;
			this.label = label;
			this.value = value;
		}
	}
}
