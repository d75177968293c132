using Jalbelio.Events;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Jalbelio.MHInput
{
	/// <summary>
	/// The main player's input, as a dashboard controller (remote, gamepad, keys) publishes it on its
	/// DashboardBus: moves and swipes in a direction, drags, submit and cancel, and named buttons.
	/// </summary>
	public class MainPlayerInputChannel : GameEvent
	{
		public string channelName = "MainPlayerInputChannel";

		/// <summary>Move the selection one step in a direction.</summary>
		public class Move : MainPlayerInputChannel
		{
			public MoveDirection direction;

			public Move(MoveDirection direction)
			{
				this.direction = direction;
			}
		}

		/// <summary>A quick stroke in a direction.</summary>
		public class Swipe : MainPlayerInputChannel
		{
			public MoveDirection direction;

			public Swipe(MoveDirection direction)
			{
				this.direction = direction;
			}
		}

		/// <summary>A drag: the movement since the last one, and the same scaled to about -1..1.</summary>
		public class Drag : MainPlayerInputChannel
		{
			public Vector2 delta;
			public Vector2 normalizedDelta;

			public Drag(Vector2 delta, Vector2 normalizedDelta)
			{
				this.delta = delta;
				this.normalizedDelta = normalizedDelta;
			}
		}

		/// <summary>The confirm button.</summary>
		public class Submit : MainPlayerInputChannel
		{
			public ButtonState buttonState;
			public string actionName;

			public Submit(ButtonState buttonState, string actionName = "None")
			{
				this.buttonState = buttonState;
				this.actionName = actionName;
			}
		}

		/// <summary>The back button.</summary>
		public class Cancel : MainPlayerInputChannel { }

		/// <summary>A named button (e.g. "Magic", "Undo", "Draw", "PlayPause", "ToggleDebug").</summary>
		public class Button : MainPlayerInputChannel
		{
			public ButtonState buttonState;
			public string actionName;

			public Button(ButtonState buttonState, string actionName)
			{
				this.buttonState = buttonState;
				this.actionName = actionName;
			}
		}
	}
}
