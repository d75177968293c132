/*
 * Defines the tower game's navigation flow in the same shape as SinglePlayerScreenFlow: the
 * constructor maps three meta-screen names to ordered screen sequences that GetScreens returns,
 * and Setup publishes RegisterNode events pairing screen names with nodes. The meta screens get a
 * null node. Setup also registers the nodes for the new-game, new-leaderboard and profile menus
 * defined alongside it.
 */
using UnityEngine;
using System.Collections.Generic;
using Jalbelio.Events;
using Jalbelio.Base;
using Jalbelio.Navigation;
using DG.Tweening;
using static TowerNavigationChannel;

namespace Jalbelio.Tower
{
	public class TowerScreenFlow : MHObject, IScreenFlow
	{
	    private Dictionary<string, MHScreen[]> screenFlow;
	    
	    public TowerScreenFlow()
		{
            // Keys are simple type names; a repeated name throws ArgumentException during
            // construction.
            screenFlow = new Dictionary<string, MHScreen[]>()
            {
            	{ typeof( AlraVex.MHNavigationChannel.ApplicationStartMetaScreen ).Name, new MHScreen[]
            		{
						new AlraVex.MHNavigationChannel.SplashScreenLoaderScreen(),
						new AlraVex.MHNavigationChannel.NaggingScreen(Navigation.Manager.ScreenType.Screen),
						new CrossPromo.XPromoInterstitialScreen(Navigation.Manager.ScreenType.Modal, new CrossPromo.XPromoArgs { placementZone = CrossPromo.MHxPromo.PlacementZone.INTERSTITIAL_START_APP, fromFlow = true } ),
						new TowerNavigationChannel.TowerScreen(Navigation.Manager.ScreenType.Screen)
            		}
            	},
            	{ typeof( TowerGameMetaScreen ).Name, new MHScreen[]
					{
						new GameScreen(Navigation.Manager.ScreenType.Screen), 
						new TowerLeaderboardScreen(Navigation.Manager.ScreenType.Modal),
						new CrossPromo.XPromoInterstitialScreen(Navigation.Manager.ScreenType.Modal, new CrossPromo.XPromoArgs { placementZone = CrossPromo.MHxPromo.PlacementZone.INTERSTITIAL_AFTER_ROUND, fromFlow = true } ),
					}
            	},
				{ typeof( AlraVex.MHNavigationChannel.MagicShopMetaScreen ).Name, new MHScreen[]
					{
						new AlraVex.MHNavigationChannel.MagicShopScreen(Navigation.Manager.ScreenType.Modal) 
					}
				},
			};
		}
		
        public void Setup( Navigation.Manager nav, IEventBus bus ) 
		{ 
			// Unqualified names such as ApplicationRootScreen, TowerGameMetaScreen and GameScreen
			// resolve through this file's usings, and only their simple Name is used, so the key
			// does not record which namespace they came from.
			bus.Publish<StickyChannel.RegisterNode>( new StickyChannel.RegisterNode( typeof( ApplicationRootScreen ).Name, 						new TowerRootNode() ) );

			// Null nodes for the three meta screens whose names key screenFlow.
			bus.Publish<StickyChannel.RegisterNode>( new StickyChannel.RegisterNode( typeof( AlraVex.MHNavigationChannel.ApplicationStartMetaScreen ).Name, 		null ) );
			bus.Publish<StickyChannel.RegisterNode>( new StickyChannel.RegisterNode( typeof( TowerGameMetaScreen ).Name, 									null ) );
			bus.Publish<StickyChannel.RegisterNode>( new StickyChannel.RegisterNode( typeof( AlraVex.MHNavigationChannel.MagicShopMetaScreen ).Name, 				null ) );

			bus.Publish<StickyChannel.RegisterNode>( new StickyChannel.RegisterNode( typeof( AlraVex.MHNavigationChannel.SplashScreenLoaderScreen ).Name, 			new SplashScreenLoaderNode() ) );
			bus.Publish<StickyChannel.RegisterNode>( new StickyChannel.RegisterNode( typeof( TowerNavigationChannel.TowerScreen ).Name,								new TowerNode() ) );
            bus.Publish<StickyChannel.RegisterNode>( new StickyChannel.RegisterNode( typeof( AlraVex.MHNavigationChannel.MenuBarScreen ).Name, 					new MenuBarNode() ));
			bus.Publish<StickyChannel.RegisterNode>( new StickyChannel.RegisterNode( typeof( GameScreen ).Name, 											new GameTowerNode() ) );
			bus.Publish<StickyChannel.RegisterNode>( new StickyChannel.RegisterNode( typeof( AlraVex.MHNavigationChannel.GameResultsScreen ).Name, 					new GameResultsNode() ) );
			bus.Publish<StickyChannel.RegisterNode>( new StickyChannel.RegisterNode( typeof( AlraVex.MHNavigationChannel.RateUsScreen ).Name, 						new RateUsAfterWinNode() ) );
			
			bus.Publish<StickyChannel.RegisterNode>( new StickyChannel.RegisterNode( typeof( AlraVex.MHNavigationChannel.FTUEScreen ).Name, 						new FTUENode() ) );
			bus.Publish<StickyChannel.RegisterNode>( new StickyChannel.RegisterNode( typeof( AlraVex.MHNavigationChannel.NaggingScreen ).Name, 					new NaggingScreenNode() ) );

			// Nodes for the menu modals in this program; each node attaches its modal by resource
			// slug.
			bus.Publish<StickyChannel.RegisterNode>( new StickyChannel.RegisterNode( typeof( AlraVex.MHNavigationChannel.NewGameMenuScreen ).Name, 				new NewGameMenuNode() ) );
			bus.Publish<StickyChannel.RegisterNode>( new StickyChannel.RegisterNode( typeof( AlraVex.MHNavigationChannel.NewLeaderboardMenuScreen ).Name, 		new NewLeaderboardMenuNode() ) );
			bus.Publish<StickyChannel.RegisterNode>( new StickyChannel.RegisterNode( typeof( TowerNavigationChannel.ProfileMenuScreen ).Name, 						new ProfileMenuNode() ) );
			bus.Publish<StickyChannel.RegisterNode>( new StickyChannel.RegisterNode( typeof( TowerNavigationChannel.TowerLeaderboardScreen ).Name, 					new TowerLeaderboardNode() ) );
			// Reuses the single-player ScoreRulesScreen type and its ScoreRulesMenuNode; only the
			// name ScoreRulesScreen becomes the key.
			bus.Publish<StickyChannel.RegisterNode>( new StickyChannel.RegisterNode( typeof( Jalbelio.SinglePlayer.SinglePlayerNavigationChannel.ScoreRulesScreen ).Name, 		new ScoreRulesMenuNode() ) );

			// Quit menu, magic shop and new-game shop nodes; MagicShopScreen here is the modal
			// from the magic shop sequence.
			bus.Publish<StickyChannel.RegisterNode>( new StickyChannel.RegisterNode( typeof( AlraVex.MHNavigationChannel.QuitMenuScreen ).Name, 					new QuitMenuNode() ) );
			bus.Publish<StickyChannel.RegisterNode>( new StickyChannel.RegisterNode( typeof( AlraVex.MHNavigationChannel.MagicShopScreen ).Name, 					new MagicShopNode() ) );
			bus.Publish<StickyChannel.RegisterNode>( new StickyChannel.RegisterNode( typeof( AlraVex.MHNavigationChannel.NewGameShopScreen ).Name, 					new NewGameShopNode() ) );
		}
		
	    /// <summary>
	    /// Returns the field itself, so edits by a caller change this flow.
	    /// </summary>
	    public Dictionary<string, MHScreen[]> GetScreens()
	    {
	        return screenFlow;
	    }
	}
}
