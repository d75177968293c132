using System;
using Jalbelio.Framework.Modules;

namespace Jalbelio.BoardMessages {
	/// <summary>Board encouragement messages: on or off, and the least seconds between two messages.</summary>
	[Serializable]
	public class BoardMessagesMHModule : MHModule {
		public MHModuleProperty time_between_messages = new MHModuleProperty("time_between_messages", 10);

		public IBoardMessagesConditions GetConditions() {
			return new BoardMessagesConditions();
		}
	}
}
