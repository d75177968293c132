/*
 * Groups the versus game's screen types as nested classes, so a screen is opened by publishing
 * NavigationChannel.Open with an instance. Every screen passes false to its base constructor. The
 * overloads that take a Manager.ScreenType forward it, which lets a caller open the same screen in
 * another mode, such as the quit screen opened as a modal.
 */
using Jalbelio.Events;
using Jalbelio.Navigation;

namespace Jalbelio.VersusSolitaire
{

	public class VersusNavigationChannel : GameEvent
	{
		/// <summary>
		/// Opened by VersusManagerStarter.ExecuteNav to start navigation from the root.
		/// </summary>
		public class ApplicationRootScreen : RootScreen
		{
			public ApplicationRootScreen() : base(false) 
			{
			}
		}

		public class MainMenuScreen : MHScreen
		{
			public MainMenuScreen() : base(false) 
			{
			}

			public MainMenuScreen( Manager.ScreenType _screenType ) : base(false, _screenType)
			{
			}
		}

		public class PreGameRibbonScreen : MHScreen
		{
			public PreGameRibbonScreen() : base(false) 
			{
			}

			public PreGameRibbonScreen( Manager.ScreenType _screenType ) : base(false, _screenType)
			{
			}
		}

		public class GameScreen : MHScreen
		{
			public GameScreen() : base(false) 
			{
			}

			public GameScreen( Manager.ScreenType _screenType ) : base(false, _screenType)
			{
			}
		}

		public class PostGameRibbonScreen : MHScreen
		{
			public PostGameRibbonScreen() : base(false) 
			{
			}

			public PostGameRibbonScreen( Manager.ScreenType _screenType ) : base(false, _screenType)
			{
			}
		}

		public class WinLocalTournamentScreen : MHScreen
		{
			public WinLocalTournamentScreen() : base(false) 
			{
			}

			public WinLocalTournamentScreen( Manager.ScreenType _screenType ) : base(false, _screenType)
			{
			}
		}

		public class VersusPauseModalScreen : MHScreen
		{
			public VersusPauseModalScreen() : base(false) 
			{
			}

			public VersusPauseModalScreen( Manager.ScreenType _screenType ) : base(false, _screenType)
			{
			}
		}

		/// <summary>
		/// Opened as a modal by the start ribbon's quit button, together with whether that ribbon
		/// is shown before a game.
		/// </summary>
		public class QuitScreen : MHScreen
		{
			public QuitScreen() : base(false) 
			{
			}

			public QuitScreen( Manager.ScreenType _screenType ) : base(false, _screenType)
			{
			}
		}
	}
}
