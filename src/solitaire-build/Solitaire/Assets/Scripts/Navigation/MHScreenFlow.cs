/*
 * Defines one small class per navigation screen and a table that lists, for each flow step, the
 * screens it opens. Each nested class in MHNavigationChannel only picks the MHScreen constructor
 * flag: true for every class whose name ends in MetaScreen, false for the rest. Concrete screens
 * also take an optional Manager.ScreenType. MHScreenFlow maps a screen class's simple type name to
 * an ordered array of screen instances, and its Setup publishes one StickyChannel.RegisterNode
 * event per name, pairing it with a node object or null. Both sides build their keys with
 * typeof(...).Name, so renaming a class changes its flow key and its registered name together.
 */
using System.Collections.Generic;
using Jalbelio.Navigation;
using Jalbelio.Events;

namespace AlraVex
{
	/// <summary>
	/// Here this class only encloses the screen classes and declares no members of its own, so
	/// every screen is written as MHNavigationChannel.Name.
	/// </summary>
	public class MHNavigationChannel : GameEvent
	{
        /// <summary>
        /// Derives from RootScreen rather than MHScreen and is not a key in the flow table. Setup
        /// pairs its name with an ApplicationRootNode, and ManagerStarter opens it for
        /// MainScreen.Tournament.
        /// </summary>
        public class ApplicationRoot : RootScreen
		{
			public ApplicationRoot() : base(false) {}
		}
		/// <summary>
		/// Meta screens take no ScreenType. Every meta class except XpromoMetaScreen is a key in
		/// MHScreenFlow's table, mapping to the screens listed for that step.
		/// </summary>
		public class ApplicationStartMetaScreen : MHScreen
		{
			public ApplicationStartMetaScreen() : base(true) {}
		}
		public class TournamentBeforeMetaScreen : MHScreen
		{
			public TournamentBeforeMetaScreen() : base(true) {}
		}
		public class XpromoMetaScreen : MHScreen
		{
			public XpromoMetaScreen() : base(true) {}
		}
		public class TournamentMetaScreen : MHScreen
		{
			public TournamentMetaScreen() : base(true) {}
		}
		public class TournamentAfterMetaScreen : MHScreen
		{
			public TournamentAfterMetaScreen() : base(true) {}
		}
		public class TournamentWinMetaScreen : MHScreen
		{
			public TournamentWinMetaScreen() : base(true) {}
		}
		public class TournamentLoseMetaScreen : MHScreen
		{
			public TournamentLoseMetaScreen() : base(true) {}
		}
		public class MagicShopMetaScreen : MHScreen
		{
			public MagicShopMetaScreen() : base(true) {}
		}
		public class GameStartMetaScreen : MHScreen
		{
			public GameStartMetaScreen() : base(true) {}
		}
		public class GameEndMetaScreen : MHScreen
		{
			public GameEndMetaScreen() : base(true) {}
		}
		public class TournamentNoTreeMetaScreen : MHScreen
		{
			public TournamentNoTreeMetaScreen() : base(true) {}
		}
		public class MainMenuMetaScreen : MHScreen
		{
			public MainMenuMetaScreen() : base(true) {}
		}
		public class AfterWinTournamentMetaScreen : MHScreen
		{
			public AfterWinTournamentMetaScreen() : base(true) {}
		}
		public class AfterLoseTournamentMetaScreen : MHScreen
		{
			public AfterLoseTournamentMetaScreen() : base(true) {}
		}
		/// <summary>
		/// The parameterless constructor passes only the false flag. The second forwards a
		/// Manager.ScreenType so the same class can be listed as Modal, Screen or Popup; the flow
		/// table always uses this overload for concrete screens.
		/// </summary>
		public class TournamentStartScreen : MHScreen
		{
			public TournamentStartScreen() : base(false) {}
			public TournamentStartScreen(Manager.ScreenType _screenType) : base(false, _screenType) {}
		}
		/// <summary>
		/// Listed as a full Screen under both TournamentMetaScreen and TournamentNoTreeMetaScreen;
		/// Setup pairs its name with a GameNode.
		/// </summary>
		public class TournamentRoundScreen : MHScreen
		{
			public TournamentRoundScreen() : base(false) {}
			public TournamentRoundScreen(Manager.ScreenType _screenType) : base(false, _screenType) {}
		}
		public class GameStartScreen : MHScreen
		{
			public GameStartScreen() : base(false) {}
			public GameStartScreen(Manager.ScreenType _screenType) : base(false, _screenType) {}
		}
		public class GameResultsScreen : MHScreen
		{
			public GameResultsScreen() : base(false) {}
			public GameResultsScreen(Manager.ScreenType _screenType) : base(false, _screenType) {}
		}
		public class TournamentCooldownScreen : MHScreen
		{
			public TournamentCooldownScreen() : base(false) {}
			public TournamentCooldownScreen(Manager.ScreenType _screenType) : base(false, _screenType) {}
		}
		/// <summary>
		/// Appears as a Modal in two flows, TournamentMetaScreen and TournamentAfterMetaScreen,
		/// each with its own instance.
		/// </summary>
		public class TournamentTreeScreen : MHScreen
		{
			public TournamentTreeScreen() : base(false)	{}
			public TournamentTreeScreen(Manager.ScreenType _screenType) : base(false, _screenType)	{}
		}
		/// <summary>
		/// Registered with the same node class as TournamentTreeScreen, but constructed with true,
		/// so the two names get separately configured TournamentTreeNode objects.
		/// </summary>
		public class TournamentTreeEndTransitionScreen : MHScreen
		{
			public TournamentTreeEndTransitionScreen() : base(false) {}
			public TournamentTreeEndTransitionScreen(Manager.ScreenType _screenType) : base(false, _screenType) {}
		}
		public class MagicShopScreen : MHScreen
		{
			public MagicShopScreen() : base(false) {}
			public MagicShopScreen(Manager.ScreenType _screenType) : base(false, _screenType) {}
		}
		/// <summary>
		/// Unlike most keys, this concrete screen is itself a key in the flow table, mapping to a
		/// one-item array holding a separate NarrowLossShopScreen as a Modal.
		/// </summary>
		public class NarrowLossShopScreen : MHScreen
		{
			public NarrowLossShopScreen() : base(false) {}
			public NarrowLossShopScreen(Manager.ScreenType _screenType) : base(false, _screenType) {}
		}
		public class TournamentWinScreen : MHScreen
		{
			public TournamentWinScreen() : base(false) {}
			public TournamentWinScreen(Manager.ScreenType _screenType) : base(false, _screenType) {}
		}
		public class TournamentWinTransitionScreen : MHScreen
		{
			public TournamentWinTransitionScreen() : base(false) {}
			public TournamentWinTransitionScreen(Manager.ScreenType _screenType) : base(false, _screenType) {}
		}
		public class LeaderboardWinScreen : MHScreen
		{
			public LeaderboardWinScreen() : base(false) {}
			public LeaderboardWinScreen(Manager.ScreenType _screenType) : base(false, _screenType) {}
		}
		/// <summary>
		/// Listed in three flows: last under TournamentBeforeMetaScreen, first under
		/// AfterLoseTournamentMetaScreen, and alone under TournamentLoseMetaScreen. Each array
		/// entry is its own new instance, so the flows share no object.
		/// </summary>
		public class LeaderboardLoseScreen : MHScreen
		{
			public LeaderboardLoseScreen() : base(false) {}
			public LeaderboardLoseScreen(Manager.ScreenType _screenType) : base(false, _screenType) {}
		}
		public class FacebookExampleScreen : MHScreen
		{
			public FacebookExampleScreen() : base(false) {}
			public FacebookExampleScreen(Manager.ScreenType _screenType) : base(false, _screenType) {}
		}
		public class MainMenuScreen : MHScreen
		{
			public MainMenuScreen() : base(false) {}
			public MainMenuScreen(Manager.ScreenType _screenType) : base(false, _screenType) {}
		}
		public class NaggingScreen : MHScreen
		{
			public NaggingScreen() : base(false) {}
			public NaggingScreen(Manager.ScreenType _screenType) : base(false, _screenType) {}
		}
		public class LeaderboardRewardScreen : MHScreen
		{
			public LeaderboardRewardScreen() : base(false) {}
			public LeaderboardRewardScreen(Manager.ScreenType _screenType) : base(false, _screenType) {}
		}
		public class RateUsScreen : MHScreen
		{
			public RateUsScreen() : base(false) {}
			public RateUsScreen(Manager.ScreenType _screenType) : base(false, _screenType) {}
		}
		public class FTUEScreen : MHScreen
		{
			public FTUEScreen() : base(false) {}
			public FTUEScreen(Manager.ScreenType _screenType) : base(false, _screenType) {}
		}
		public class PracticeGameScreen : MHScreen
		{
			public PracticeGameScreen() : base(false) {}
			public PracticeGameScreen(Manager.ScreenType _screenType) : base(false, _screenType) {}
		}
		public class AfterPracticeScreen : MHScreen
		{
			public AfterPracticeScreen() : base(false) {}
			public AfterPracticeScreen(Manager.ScreenType _screenType) : base(false, _screenType) {}
		}
		/// <summary>
		/// Not listed in the flow table; Setup pairs this name with FTUENode(true), while
		/// FTUEScreen gets a separate FTUENode().
		/// </summary>
		public class FTUEScreenAfterFTUE : MHScreen
		{
			public FTUEScreenAfterFTUE() : base(false) {}
			public FTUEScreenAfterFTUE(Manager.ScreenType _screenType) : base(false, _screenType) {}
		}
		public class SplashScreenLoaderScreen : MHScreen
		{
			public SplashScreenLoaderScreen() : base(false) {}
			public SplashScreenLoaderScreen(Manager.ScreenType _screenType) : base(false, _screenType) {}
		}
		public class FourKingsAnimationScreen : MHScreen
		{
			public FourKingsAnimationScreen() : base(false) {}
			public FourKingsAnimationScreen(Manager.ScreenType _screenType) : base(false, _screenType) {}
		}
		public class QuestsScreen : MHScreen
		{
			public QuestsScreen() : base(false) {}
			public QuestsScreen(Manager.ScreenType _screenType) : base(false, _screenType) {}
		}
		/// <summary>
		/// Like NarrowLossShopScreen, this is a key mapping to an instance of itself, and it is the
		/// only entry in the table created as Manager.ScreenType.Popup.
		/// </summary>
		public class DebugModalScreen : MHScreen
		{
			public DebugModalScreen() : base(false) {}
			public DebugModalScreen(Manager.ScreenType _screenType) : base(false, _screenType) {}
		}
		public class QuitScreen : MHScreen
		{
			public QuitScreen() : base(false) {}
			public QuitScreen(Manager.ScreenType _screenType) : base(false, _screenType) {}
		}
		public class QuitMenuScreen : MHScreen
		{
			public QuitMenuScreen() : base(false) {}
			public QuitMenuScreen(Manager.ScreenType _screenType) : base(false, _screenType) {}
		}
		public class ConvertDuringRoundScreen : MHScreen
		{
			public ConvertDuringRoundScreen() : base(false) {}
			public ConvertDuringRoundScreen(Manager.ScreenType _screenType) : base(false, _screenType) {}
		}
		public class QuestsV2Screen : MHScreen
		{
			public QuestsV2Screen() : base(false) {}
			public QuestsV2Screen(Manager.ScreenType _screenType) : base(false, _screenType) {}
		}
		public class NewGameShopScreen : MHScreen
		{
			public NewGameShopScreen() : base(false) {}
			public NewGameShopScreen(Manager.ScreenType _screenType) : base(false, _screenType) {}
		}
		public class NewGameMenuScreen : MHScreen
		{
			public NewGameMenuScreen() : base(false) {}
			public NewGameMenuScreen(Manager.ScreenType _screenType) : base(false, _screenType) {}
		}
		public class NewLeaderboardMenuScreen : MHScreen
		{
			public NewLeaderboardMenuScreen() : base(false) {}
			public NewLeaderboardMenuScreen(Manager.ScreenType _screenType) : base(false, _screenType) {}
		}
		public class MenuBarScreen : MHScreen
		{
			public MenuBarScreen() : base(false) {}
			public MenuBarScreen(Manager.ScreenType _screenType) : base(false, _screenType) {}
		}
	}

	/// <summary>
	/// All screen instances are created once, in the constructor, and live as long as this object.
	/// Setup does not read screenFlow; it only publishes node registrations.
	/// </summary>
	public class MHScreenFlow : IScreenFlow
	{
        /// <summary>
        /// Type.Name of a nested type is just its own name (e.g. "TournamentMetaScreen", without
        /// "MHNavigationChannel"), so keys are short strings that match the names Setup registers.
        /// Each value's order is the order the screens are listed for that step.
        /// </summary>
        private Dictionary<string, MHScreen[]> screenFlow;
		/// <summary>
		/// Builds the whole table eagerly, so one MHScreenFlow holds exactly one instance per array
		/// slot.
		/// </summary>
		public MHScreenFlow()
		{
            // The collection initializer calls Add for each entry, so two classes with the same
            // simple name would make construction throw an ArgumentException. Arrays may list meta
            // screens that are keys themselves: ApplicationStartMetaScreen lists
            // TournamentBeforeMetaScreen and TournamentMetaScreen, and both
            // AfterWinTournamentMetaScreen and AfterLoseTournamentMetaScreen end with
            // TournamentMetaScreen. The cross-promo interstitial is built with fromFlow = true and
            // the INTERSTITIAL_BEFORE_NAGGING placement zone.
            screenFlow = new Dictionary<string, MHScreen[]>()
			{
				{
                    typeof(MHNavigationChannel.ApplicationStartMetaScreen).Name,
                    new MHScreen[]
                    {
                        new MHNavigationChannel.SplashScreenLoaderScreen(),
                        new MHNavigationChannel.TournamentBeforeMetaScreen(),
                        new MHNavigationChannel.TournamentMetaScreen()
					}
				},
                {
                    typeof(MHNavigationChannel.TournamentBeforeMetaScreen).Name,
                    new MHScreen[]
                    {
                        new CrossPromo.XPromoInterstitialScreen(Manager.ScreenType.Modal, new CrossPromo.XPromoArgs { placementZone = CrossPromo.MHxPromo.PlacementZone.INTERSTITIAL_BEFORE_NAGGING, fromFlow = true }),
                        new MHNavigationChannel.NaggingScreen(Manager.ScreenType.Modal),
                        new MHNavigationChannel.LeaderboardRewardScreen(Manager.ScreenType.Modal),
                        new MHNavigationChannel.MainMenuMetaScreen(),
                        new MHNavigationChannel.QuestsScreen(Manager.ScreenType.Modal),
                        new MHNavigationChannel.FTUEScreen(Manager.ScreenType.Modal),
                        new MHNavigationChannel.PracticeGameScreen(Manager.ScreenType.Screen),
                        new MHNavigationChannel.LeaderboardLoseScreen(Manager.ScreenType.Modal)
					}
				},
                {
                	typeof(MHNavigationChannel.AfterWinTournamentMetaScreen).Name,
					new MHScreen[]
                    {
                        new MHNavigationChannel.RateUsScreen(Manager.ScreenType.Modal),
                        new MHNavigationChannel.TournamentMetaScreen()
					}
                },
                {
                    typeof(MHNavigationChannel.AfterLoseTournamentMetaScreen).Name,
                    new MHScreen[]
                    {
                        new MHNavigationChannel.LeaderboardLoseScreen(Manager.ScreenType.Modal),
                        new MHNavigationChannel.TournamentMetaScreen()
					}
				},
				{
                    typeof(MHNavigationChannel.TournamentMetaScreen).Name,
                    new MHScreen[]
                    {
                        new MHNavigationChannel.TournamentStartScreen(Manager.ScreenType.Modal),
                        new MHNavigationChannel.TournamentTreeScreen(Manager.ScreenType.Modal),
                        new MHNavigationChannel.TournamentRoundScreen(Manager.ScreenType.Screen)
					}
				},
				{
					typeof(MHNavigationChannel.TournamentAfterMetaScreen).Name,
					new MHScreen[]
					{
                        new MHNavigationChannel.TournamentTreeScreen(Manager.ScreenType.Modal),
                        new MHNavigationChannel.TournamentWinScreen(Manager.ScreenType.Modal),
					}
				},
				{
					typeof(MHNavigationChannel.TournamentWinMetaScreen).Name,
					new MHScreen[]
					{
						new MHNavigationChannel.TournamentTreeEndTransitionScreen(Manager.ScreenType.Modal),
						new MHNavigationChannel.TournamentWinTransitionScreen(Manager.ScreenType.Modal),
						new MHNavigationChannel.LeaderboardWinScreen(Manager.ScreenType.Modal),
					}
				},
				{
					typeof(MHNavigationChannel.TournamentLoseMetaScreen).Name,
					new MHScreen[]
					{
						new MHNavigationChannel.LeaderboardLoseScreen(Manager.ScreenType.Modal),
					}
				},
                {
                    typeof(MHNavigationChannel.MagicShopMetaScreen).Name,
                    new MHScreen[]
                    {
                        new MHNavigationChannel.MagicShopScreen(Manager.ScreenType.Modal)
					}
				},
                {
                    typeof(MHNavigationChannel.GameStartMetaScreen).Name,
                    new MHScreen[]
                    {
                        new MHNavigationChannel.GameStartScreen(Manager.ScreenType.Modal)
					}
				},
                {
                    typeof(MHNavigationChannel.NarrowLossShopScreen).Name,
                    new MHScreen[]
                    {
                        new MHNavigationChannel.NarrowLossShopScreen(Manager.ScreenType.Modal)
					}
				},
				{
					typeof(MHNavigationChannel.GameEndMetaScreen).Name,
					new MHScreen[]
                    {
                        new MHNavigationChannel.FourKingsAnimationScreen(Manager.ScreenType.Modal),
                        new MHNavigationChannel.GameResultsScreen(Manager.ScreenType.Modal),
                        new MHNavigationChannel.AfterPracticeScreen(Manager.ScreenType.Modal),
					}
				},
				{
					typeof(MHNavigationChannel.TournamentNoTreeMetaScreen).Name,
					new MHScreen[]
					{
						new MHNavigationChannel.TournamentRoundScreen(Manager.ScreenType.Screen)
					}
				},
				{
					typeof(MHNavigationChannel.MainMenuMetaScreen).Name,
					new MHScreen[]
					{
						new MHNavigationChannel.MainMenuScreen(Manager.ScreenType.Screen)
					}
				},
                {
                    typeof(MHNavigationChannel.DebugModalScreen).Name,
                    new MHScreen[]
                    {
                        new MHNavigationChannel.DebugModalScreen(Manager.ScreenType.Popup)
                    }
                },
			};
		}

		/// <summary>
		/// Publishes every registration on the given bus in the order written. Each call creates
		/// fresh node objects and stores nothing here, so the nodes go to whatever handles
		/// RegisterNode.
		/// </summary>
		public void Setup(Manager nav, IEventBus bus)
		{
			/* Register nodes */
			bus.Publish(new StickyChannel.RegisterNode(typeof(MHNavigationChannel.ApplicationRoot).Name, new ApplicationRootNode()));
			// Meta screen names are registered with a null node, except TournamentNoTreeMetaScreen
			// below. ApplicationRoot, above, also gets a node.
			bus.Publish(new StickyChannel.RegisterNode(typeof(MHNavigationChannel.ApplicationStartMetaScreen).Name, null));
			bus.Publish(new StickyChannel.RegisterNode(typeof(MHNavigationChannel.TournamentBeforeMetaScreen).Name, null));
			bus.Publish(new StickyChannel.RegisterNode(typeof(MHNavigationChannel.TournamentAfterMetaScreen).Name, null));
			bus.Publish(new StickyChannel.RegisterNode(typeof(MHNavigationChannel.TournamentWinMetaScreen).Name, null));
			bus.Publish(new StickyChannel.RegisterNode(typeof(MHNavigationChannel.TournamentLoseMetaScreen).Name, null));
            bus.Publish(new StickyChannel.RegisterNode(typeof(MHNavigationChannel.TournamentMetaScreen).Name, null));
            bus.Publish(new StickyChannel.RegisterNode(typeof(MHNavigationChannel.MagicShopMetaScreen).Name, null));
            bus.Publish(new StickyChannel.RegisterNode(typeof(MHNavigationChannel.GameStartMetaScreen).Name, null));
			bus.Publish(new StickyChannel.RegisterNode(typeof(MHNavigationChannel.GameEndMetaScreen).Name, null));
			// The only meta name given a node object. The TournamentMetaScreenNode goes to
			// TournamentNoTreeMetaScreen, while TournamentMetaScreen itself is registered with
			// null.
			bus.Publish(new StickyChannel.RegisterNode(typeof(MHNavigationChannel.TournamentNoTreeMetaScreen).Name, new TournamentMetaScreenNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(MHNavigationChannel.MainMenuMetaScreen).Name, null));
			bus.Publish (new StickyChannel.RegisterNode(typeof(MHNavigationChannel.AfterWinTournamentMetaScreen).Name, null));
			bus.Publish (new StickyChannel.RegisterNode(typeof(MHNavigationChannel.AfterLoseTournamentMetaScreen).Name, null));
			// From here on, concrete screen names are paired with node objects. The node class
			// does not always share the screen's name: TournamentRoundScreen gets a GameNode.
			bus.Publish(new StickyChannel.RegisterNode(typeof(MHNavigationChannel.TournamentRoundScreen).Name, new GameNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(MHNavigationChannel.TournamentTreeScreen).Name, new TournamentTreeNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(MHNavigationChannel.TournamentStartScreen).Name, new TournamentStartScreenNode()));
			// Shares TournamentTreeNode with the line above but passes true, giving this name a
			// separately configured node object.
			bus.Publish(new StickyChannel.RegisterNode(typeof(MHNavigationChannel.TournamentTreeEndTransitionScreen).Name, new TournamentTreeNode(true)));
			bus.Publish(new StickyChannel.RegisterNode(typeof(MHNavigationChannel.TournamentWinTransitionScreen).Name, new TournamentWinTransitionNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(MHNavigationChannel.LeaderboardWinScreen).Name, new LeaderboardWinNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(MHNavigationChannel.LeaderboardLoseScreen).Name, new LeaderboardLoseNode()));
            bus.Publish(new StickyChannel.RegisterNode(typeof(MHNavigationChannel.MagicShopScreen).Name, new MagicShopNode()));
            bus.Publish(new StickyChannel.RegisterNode(typeof(MHNavigationChannel.NarrowLossShopScreen).Name, new NarrowLossShopNode()));
            bus.Publish(new StickyChannel.RegisterNode(typeof(MHNavigationChannel.GameStartScreen).Name, new GameStartNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(MHNavigationChannel.GameResultsScreen).Name, new GameResultsNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(MHNavigationChannel.MainMenuScreen).Name, new MainMenuNode()));
            bus.Publish(new StickyChannel.RegisterNode(typeof(MHNavigationChannel.NaggingScreen).Name, new NaggingScreenNode()));
            bus.Publish(new StickyChannel.RegisterNode(typeof(MHNavigationChannel.LeaderboardRewardScreen).Name, new LeaderboardRewardNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(MHNavigationChannel.RateUsScreen).Name, new RateUsNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(MHNavigationChannel.FTUEScreen).Name, new FTUENode()));
			// Same node class as FTUEScreen but built with true, so the two names do not share a
			// node object.
			bus.Publish(new StickyChannel.RegisterNode(typeof(MHNavigationChannel.FTUEScreenAfterFTUE).Name, new FTUENode(true)));
			bus.Publish(new StickyChannel.RegisterNode(typeof(MHNavigationChannel.PracticeGameScreen).Name, new PracticeGameNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(MHNavigationChannel.AfterPracticeScreen).Name, new AfterPracticeNode()));
            bus.Publish(new StickyChannel.RegisterNode(typeof(MHNavigationChannel.SplashScreenLoaderScreen).Name, new SplashScreenLoaderNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(MHNavigationChannel.FourKingsAnimationScreen).Name, new FourKingsAnimationNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(MHNavigationChannel.QuestsScreen).Name, new QuestsNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(MHNavigationChannel.DebugModalScreen).Name, new DebugModalNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(MHNavigationChannel.QuitScreen).Name, new QuitScreenNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(MHNavigationChannel.QuitMenuScreen).Name, new QuitMenuNode()));
			bus.Publish(new StickyChannel.RegisterNode(typeof(MHNavigationChannel.ConvertDuringRoundScreen).Name, new ConvertDuringRoundNode()));
            bus.Publish(new StickyChannel.RegisterNode(typeof(MHNavigationChannel.QuestsV2Screen).Name, new QuestsV2Node()));

        }

		/// <summary>
		/// Returns the field itself, not a copy. Any change a caller makes to the dictionary or its
		/// arrays is seen by every later caller, and the same screen objects come back on each
		/// call.
		/// </summary>
		public Dictionary<string, MHScreen[]> GetScreens()
		{
			return screenFlow;
		}
	}
}
