/*
 * Declares the single-player screen types used as navigation targets and registration keys: a root
 * screen and four MHScreen subclasses. Each passes false to its base constructor, and the
 * overloads taking a ScreenType forward it as well. The screen flows key nodes by each type's
 * simple Name, such as GameScreen, so another type with the same simple name would share that key.
 */
using UnityEngine;
using Jalbelio.Navigation;
using static AlraVex.MHNavigationChannel;
using DG.Tweening;
using Jalbelio.Events;
using CrossPromo;

namespace Jalbelio.SinglePlayer
{
    public class SinglePlayerNavigationChannel : GameEvent
    {
		public class ApplicationRootScreen : RootScreen
		{
			public ApplicationRootScreen() : base( false ) { }
		}
				
		public class GameScreen : MHScreen
		{
			public GameScreen() : base( false ) { }
			public GameScreen( Manager.ScreenType _screenType ) : base( false, _screenType ) { }
		}
		
		public class SettingsScreen : MHScreen
		{
			public SettingsScreen() : base( false ) { }
			public SettingsScreen(Manager.ScreenType _screenType) : base( false, _screenType ) { }
		}
		
		public class StatisticsScreen : MHScreen
		{
			public StatisticsScreen() : base( false ) { }
			public StatisticsScreen( Manager.ScreenType _screenType ) : base( false, _screenType ) { }
		}
				
		public class ScoreRulesScreen : MHScreen
		{
			public ScoreRulesScreen() : base( false ) { }
			public ScoreRulesScreen( Manager.ScreenType _screenType ) : base( false, _screenType ) { }
		}
    }
}
