/*
 * Event types for board messages: ShowMessage carries a message id and an image id, which the
 * one-argument constructor leaves null, and HideMessage carries no data.
 */
using Jalbelio.Events;

namespace Jalbelio.BoardMessages {
	public class BoardMessagesChannel : GameEvent {

		public class ShowMessage : BoardMessagesChannel {
			public string messageId;
			public string imageId;

			public ShowMessage(string messageId) {
				this.messageId = messageId;
			}

			public ShowMessage(string messageId, string imageId) {
				this.messageId = messageId;
				this.imageId = imageId;
			}
		}

		public class HideMessage : BoardMessagesChannel {

		}
	}
}
