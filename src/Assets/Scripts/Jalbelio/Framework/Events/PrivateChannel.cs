namespace Jalbelio.Events
{
	/// <summary>
	/// Events a model publishes on its own bus to the views bound to it.
	/// </summary>
	public class PrivateChannel : GameEvent
	{
		public class PropertyUpdate<T> : PrivateChannel
		{
			public object sender;
			public T oldValue;
			public T newValue;
			public string name;
		}

		public class PropertyUpdateForView<T> : PropertyUpdate<T>
		{
			public bool withAnimation;
		}
	}
}
