using UnityEngine.Events;

namespace Jalbelio.Events
{
	/// <summary>
	/// The debug menu's channel. Debug tools publish their entries ("Group/Action" paths) with
	/// AddDebugFunction(WithParam) and take them back with RemoveDebugFunction; the menu says when it is
	/// shown (EnabledMenu) or hidden (DisabledMenu). The other events report values the menu displays.
	/// </summary>
	public class DebugChannel : GameEvent
	{
		public string channelName = "DebugChannel";

		/// <summary>A menu entry: its path in the menu, and what it does.</summary>
		public class AddDebugFunction : DebugChannel
		{
			public string name;
			public UnityAction function;
		}

		/// <summary>A menu entry that takes a text value, offered first with defaultParamvalue.</summary>
		public class AddDebugFunctionWithParam : DebugChannel
		{
			public string name;
			public UnityAction<string> functionWithParam;
			public string defaultParamvalue;
		}

		public class RemoveDebugFunction : DebugChannel
		{
			public string name;
		}

		public class EnabledMenu : DebugChannel { }

		public class DisabledMenu : DebugChannel { }

		/// <summary>The modal now on top of the others.</summary>
		public class CurrentModal : DebugChannel
		{
			public string modalName;
		}

		public class FTUEStep : DebugChannel
		{
			public int value;
		}

		/// <summary>The shuffle (deal) id of the game that starts.</summary>
		public class ShuffleID : DebugChannel
		{
			public int value;
		}

		public class NumPlayedGames : DebugChannel
		{
			public int value;
		}

		public class TournamentWins : DebugChannel
		{
			public int value;
		}

		public class TournamentsPlayed : DebugChannel
		{
			public int value;
		}

		/// <summary>Asks the volume button to show itself.</summary>
		public class ShowVolumeButton : DebugChannel { }
	}
}
