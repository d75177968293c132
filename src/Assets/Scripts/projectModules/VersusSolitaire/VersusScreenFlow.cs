/*
 * Declares the navigation flow for the versus game: which screens each meta screen expands into,
 * in order, and which node handles each screen. GetScreens returns the meta-screen-to-sequence map
 * built in the constructor, and Setup publishes one RegisterNode per screen name on the given bus.
 * Both use Type.Name, so every key is the type's simple name without its namespace.
 */
using UnityEngine;
using System.Collections.Generic;
using Jalbelio.Navigation;
using Jalbelio.ResourceLoading;
using Jalbelio.Events;

namespace Jalbelio.VersusSolitaire {
    public class VersusScreenFlow : IScreenFlow {
		/// <summary>
		/// Keyed by meta screen type name; each array is the ordered list of screens that meta
		/// screen opens.
		/// </summary>
		private Dictionary<string, MHScreen[]> screenFlow;

        public VersusScreenFlow() {
            // App start runs the splash loader, a start-app interstitial modal, the main menu,
            // then TournamentMetaScreen, whose own entry expands to the game screen. A tournament
            // win shows the win modal, then the after-win interstitial, and the magic shop meta
            // screen expands to a single modal.
            this.screenFlow = new Dictionary<string, MHScreen[]> {
                { typeof(AlraVex.MHNavigationChannel.ApplicationStartMetaScreen).Name, 
                    new MHScreen[] {
						new AlraVex.MHNavigationChannel.SplashScreenLoaderScreen(),
						new CrossPromo.XPromoInterstitialScreen(Manager.ScreenType.Modal, new CrossPromo.XPromoArgs() {placementZone=CrossPromo.MHxPromo.PlacementZone.INTERSTITIAL_START_APP, fromFlow=true }),
						new VersusNavigationChannel.MainMenuScreen(),
						new AlraVex.MHNavigationChannel.TournamentMetaScreen(),
                    }
                },
				{ typeof(AlraVex.MHNavigationChannel.TournamentMetaScreen).Name, 
					new MHScreen[] {
						new VersusNavigationChannel.GameScreen(Manager.ScreenType.Screen),
					}
				},
				{ typeof(AlraVex.MHNavigationChannel.TournamentWinMetaScreen).Name, 
					new MHScreen[] {
						new VersusNavigationChannel.WinLocalTournamentScreen(Manager.ScreenType.Modal),					
						new CrossPromo.XPromoInterstitialScreen(Manager.ScreenType.Modal, new CrossPromo.XPromoArgs() { placementZone=CrossPromo.MHxPromo.PlacementZone.INTERSTITIAL_AFTER_TOURNEY_WIN_CLOSED, fromFlow=true}),
					}
				},
                {
                    typeof(AlraVex.MHNavigationChannel.MagicShopMetaScreen).Name,
                    new MHScreen[] {
                        new AlraVex.MHNavigationChannel.MagicShopScreen(Manager.ScreenType.Modal),
                    }
                },
            };
		}

		/// <summary>
		/// ApplicationStartMetaScreen, MagicShopMetaScreen and TournamentWinMetaScreen are
		/// registered with null, while TournamentMetaScreen is both a flow key and gets
		/// TournamentMetaScreenNode. Several registered screens, such as the pause modal, quit
		/// screens and ribbons, appear in no flow sequence here.
		/// </summary>
		public void Setup(Manager nav, IEventBus bus) {
            bus.Publish(new StickyChannel.RegisterNode(typeof(AlraVex.MHNavigationChannel.ApplicationStartMetaScreen).Name, null));
            bus.Publish(new StickyChannel.RegisterNode(typeof(VersusNavigationChannel.ApplicationRootScreen).Name, new ApplicationRootVersus()));
            bus.Publish(new StickyChannel.RegisterNode(typeof(AlraVex.MHNavigationChannel.SplashScreenLoaderScreen).Name, new SplashScreenLoaderNode()));
            bus.Publish(new StickyChannel.RegisterNode(typeof(VersusNavigationChannel.MainMenuScreen).Name, new VersusMainMenuNode()));
            bus.Publish(new StickyChannel.RegisterNode(typeof(VersusNavigationChannel.PreGameRibbonScreen).Name, new VersusStartGameNode()));
            bus.Publish(new StickyChannel.RegisterNode(typeof(VersusNavigationChannel.GameScreen).Name, new GameVersusNode()));
            bus.Publish(new StickyChannel.RegisterNode(typeof(VersusNavigationChannel.PostGameRibbonScreen).Name, new global::PostGameRibbonNode()));
            bus.Publish(new StickyChannel.RegisterNode(typeof(AlraVex.MHNavigationChannel.TournamentMetaScreen).Name, new TournamentMetaScreenNode()));
            bus.Publish(new StickyChannel.RegisterNode(typeof(VersusNavigationChannel.WinLocalTournamentScreen).Name, new WinLocalTournamentNode()));
            bus.Publish(new StickyChannel.RegisterNode(typeof(VersusNavigationChannel.VersusPauseModalScreen).Name, new VersusPauseModalNode()));
            bus.Publish(new StickyChannel.RegisterNode(typeof(AlraVex.MHNavigationChannel.MagicShopMetaScreen).Name, null));
            bus.Publish(new StickyChannel.RegisterNode(typeof(AlraVex.MHNavigationChannel.MagicShopScreen).Name, new MagicShopNode()));
            bus.Publish(new StickyChannel.RegisterNode(typeof(AlraVex.MHNavigationChannel.QuitMenuScreen).Name, new QuitMenuNode()));
            bus.Publish(new StickyChannel.RegisterNode(typeof(VersusNavigationChannel.QuitScreen).Name, new VersusQuitScreenNode()));
            bus.Publish(new StickyChannel.RegisterNode(typeof(AlraVex.MHNavigationChannel.TournamentWinMetaScreen).Name, null));
        }
		
		public Dictionary<string, MHScreen[]> GetScreens() {
			return this.screenFlow;
		}
    }
}
