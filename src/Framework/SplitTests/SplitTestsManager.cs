using Jalbelio.Base;
using Jalbelio.Events;

namespace Jalbelio.SplitTests
{
	/// <summary>
	/// Keeps the latest split test data and offers it to whoever asks for the SplitTestsManager.
	/// </summary>
	public class SplitTestsManager : MHMonoBehaviour
	{
		protected SplitTestServerData currentData;

		protected new void Start()
		{
			base.Start();
			// Each update replaces the previous data; only the latest is kept.
			eventBus.AddListener<SplitTestChannel.SplitTestDataUpdate>(this, e => currentData = e.data);
			eventBus.Publish(new StickyChannel.ProviderRequestAsync<SplitTestsManager>(this));
		}

		/// <summary>
		/// This is false until an update arrives after Start. Updates published before Start are
		/// not seen here.
		/// </summary>
		public bool HasData()
		{
			return currentData != null;
		}

		public SplitTestServerData GetCurrentData()
		{
			return currentData;
		}

		void OnDestroy()
		{
			EventBus.Instance.RemoveAllListeners(this);
		}
	}
}
