/*
 * Nests instant solitaire's screen types inside a GameEvent channel; the leaderboard screen is an
 * MHScreen built through its base constructors.
 */
using Jalbelio.Events;
using Jalbelio.Navigation;

namespace Jalbelio.InstantSolitaire
{
	/// <summary>
	/// Instant solitaire's own screens.
	/// </summary>
	public class InstantSolitaireNavigationChannel : GameEvent
	{
		public class LeaderboardScreen : MHScreen
		{
			public LeaderboardScreen() : base(false) { }
			/// <summary>
			/// Like the parameterless constructor, but also passes the given screen type to the
			/// base.
			/// </summary>
			public LeaderboardScreen(Manager.ScreenType _screenType) : base(false, _screenType) { }
		}
	}
}
