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

		/// <summary>
		/// A flow registers the node that opens a screen. Kept for whoever starts listening later
		/// (the navigation manager, the transitions view model, the resource loader).
		/// </summary>
		public class RegisterNode : StickyChannel
		{
			public string screenName { get; private set; }
			public Jalbelio.Navigation.Node node { get; private set; }

			public RegisterNode(string screenName, Jalbelio.Navigation.Node node)
			{
				this.screenName = screenName;
				this.node = node;
			}

			public override int GetStickyBufferLength()
			{
				return 200;
			}
		}

		/// <summary>
		/// A module asks the splash screen to stay until it publishes SplashFinishedLoading.
		/// </summary>
		public class SplashWaitForLoad : StickyChannel
		{
			public override int GetStickyBufferLength()
			{
				return 50;
			}
		}

		/// <summary>
		/// A module that asked the splash screen to wait has finished loading.
		/// </summary>
		public class SplashFinishedLoading : StickyChannel
		{
			public override int GetStickyBufferLength()
			{
				return 50;
			}
		}
	}
}
