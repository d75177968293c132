namespace Jalbelio.Events
{
	/// <summary>
	/// Events kept by the bus after they are published and replayed to every listener added later.
	/// </summary>
	public class StickyChannel : GameEvent
	{
		public virtual int GetStickyBufferLength()
		{
			return 1;
		}

		/// <summary>
		/// A provider announces itself; whoever needs it listens, now or later.
		/// </summary>
		public class ProviderRequestAsync<T> : StickyChannel
		{
			public T instance { get; private set; }

			public ProviderRequestAsync(T instance)
			{
				this.instance = instance;
			}
		}
	}
}
