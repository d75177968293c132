using Jalbelio.Events;

namespace Jalbelio.SplitTests
{
	public class SplitTestChannel : GameEvent
	{
		/// <summary>
		/// New split test data arrived; modules and managers apply the values they own.
		/// </summary>
		public class SplitTestDataUpdate : SplitTestChannel
		{
			/// <summary>
			/// The sender may be null; the debug shop entries publish with a null sender.
			/// </summary>
			public object sender { get; private set; }
			public SplitTestServerData data { get; private set; }

			public SplitTestDataUpdate(object sender, SplitTestServerData data)
			{
				this.sender = sender;
				this.data = data;
			}
		}
	}
}
