/*
 * Declares the tower flavour's screens as classes nested in a GameEvent. There is a root screen on
 * RootScreen and a meta screen on MHScreen, plus four MHScreens that can also pass a
 * Manager.ScreenType to their base. Only the meta screen passes true to its base constructor.
 */
using Jalbelio.Events;
using Jalbelio.Navigation;

/// <summary>
/// The tower flavour's screens (TowerScreenFlow).
/// </summary>
public class TowerNavigationChannel : GameEvent
{
	public class ApplicationRootScreen : RootScreen
	{
		public ApplicationRootScreen() : base(false) { }
	}

	public class TowerGameMetaScreen : MHScreen
	{
		public TowerGameMetaScreen() : base(true) { }
	}

	public class TowerScreen : MHScreen
	{
		public TowerScreen() : base(false) { }
		public TowerScreen(Manager.ScreenType _screenType) : base(false, _screenType) { }
	}

	public class GameScreen : MHScreen
	{
		public GameScreen() : base(false) { }
		public GameScreen(Manager.ScreenType _screenType) : base(false, _screenType) { }
	}

	public class TowerLeaderboardScreen : MHScreen
	{
		public TowerLeaderboardScreen() : base(false) { }
		public TowerLeaderboardScreen(Manager.ScreenType _screenType) : base(false, _screenType) { }
	}

	public class ProfileMenuScreen : MHScreen
	{
		public ProfileMenuScreen() : base(false) { }
		public ProfileMenuScreen(Manager.ScreenType _screenType) : base(false, _screenType) { }
	}
}
