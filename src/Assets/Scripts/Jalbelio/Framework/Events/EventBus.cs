namespace Jalbelio.Events
{
	/// <summary>
	/// Entry point of the event bus: the application-wide bus and a factory for private buses (one per board).
	/// </summary>
	public class EventBus
	{
		public delegate void EventDelegate<T>(T e) where T : GameEvent;

		private static IEventBus instance;

		public static IEventBus Instance
		{
			get
			{
				if (instance == null)
				{
					instance = BusFactory();
					instance.SetNameForDebug("MainBus");
				}
				return instance;
			}
		}

		public static IEventBus BusFactory()
		{
			return new EventBusWeak();
		}
	}
}
