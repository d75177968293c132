/*
 * Defines the single-player navigation flow. The constructor maps two meta-screen names to ordered
 * screen sequences, which GetScreens returns. Setup publishes one RegisterNode event per screen
 * name, pairing it with the node that handles it; the meta screens get a null node.
 * SinglePlayerManagerStarter builds its navigation Manager around this flow.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Navigation;
using Jalbelio.Events;
using System.Collections.Generic;
using static AlraVex.MHNavigationChannel;
using DG.Tweening;
using UnityEngine.UI;
using CrossPromo;

namespace Jalbelio.SinglePlayer
{
	public class SinglePlayerScreenFlow : MHObject, IScreenFlow
	{
	    private Dictionary<string, MHScreen[]> screenFlow;
	    
	    public SinglePlayerScreenFlow()
		{
            // Keys are Type.Name, the simple name without namespace; adding a second entry with
            // the same name throws ArgumentException when the flow is constructed. The start
            // sequence runs the splash loader, the start-app and before-round cross-promo
            // interstitials as modals, then the game screen; the end sequence runs the four kings
            // animation, the results modal and rate-us.
            screenFlow = new Dictionary<string, MHScreen[]>()
            {
            	{ typeof( ApplicationStartMetaScreen ).Name, new MHScreen[]
            		{
						new SplashScreenLoaderScreen(),
						new XPromoInterstitialScreen(Navigation.Manager.ScreenType.Modal, new XPromoArgs { placementZone = MHxPromo.PlacementZone.INTERSTITIAL_START_APP, fromFlow = true } ),
						new XPromoInterstitialScreen(Navigation.Manager.ScreenType.Modal, new XPromoArgs { placementZone = MHxPromo.PlacementZone.INTERSTITIAL_BEFORE_ROUND_SP, fromFlow = true } ),
						new SinglePlayerNavigationChannel.GameScreen(Navigation.Manager.ScreenType.Screen),
            		}
            	},
            	{ typeof( GameEndMetaScreen ).Name, new MHScreen[]
					{
						new FourKingsAnimationScreen(), 
						new GameResultsScreen(Navigation.Manager.ScreenType.Modal),
						new RateUsScreen(),
					}
            	},

			};
		}
		
        public void Setup( Navigation.Manager nav, IEventBus bus ) 
		{ 
			bus.Publish<StickyChannel.RegisterNode>( new StickyChannel.RegisterNode( typeof( SinglePlayerNavigationChannel.ApplicationRootScreen ).Name, 			new ApplicationRootNodeSinglePlayer() ) );

			// Meta screens are registered with a null node; their names match the keys of
			// screenFlow.
			bus.Publish<StickyChannel.RegisterNode>( new StickyChannel.RegisterNode( typeof( ApplicationStartMetaScreen ).Name, 										null ) );
			bus.Publish<StickyChannel.RegisterNode>( new StickyChannel.RegisterNode( typeof( GameEndMetaScreen ).Name, 											null ) );
			
			bus.Publish<StickyChannel.RegisterNode>( new StickyChannel.RegisterNode( typeof( SplashScreenLoaderScreen ).Name, 							new SplashScreenLoaderNode() ) );
			bus.Publish<StickyChannel.RegisterNode>( new StickyChannel.RegisterNode( typeof( SinglePlayerNavigationChannel.GameScreen ).Name, 		new GameSinglePlayerNode() ) );
			bus.Publish<StickyChannel.RegisterNode>( new StickyChannel.RegisterNode( typeof( FourKingsAnimationScreen ).Name, 						new FourKingsAnimationNode() ) );
						
			bus.Publish<StickyChannel.RegisterNode>( new StickyChannel.RegisterNode( typeof( SinglePlayerNavigationChannel.SettingsScreen ).Name, 	new SettingsMenuNode() ) );
			bus.Publish<StickyChannel.RegisterNode>( new StickyChannel.RegisterNode( typeof( SinglePlayerNavigationChannel.StatisticsScreen ).Name,	new StatisticsMenuNode() ) );
			bus.Publish<StickyChannel.RegisterNode>( new StickyChannel.RegisterNode( typeof( SinglePlayerNavigationChannel.ScoreRulesScreen ).Name,	new ScoreRulesMenuNode() ) );
			
			bus.Publish<StickyChannel.RegisterNode>( new StickyChannel.RegisterNode( typeof( GameStartScreen ).Name, 								new GameStartNode() ) );
			bus.Publish<StickyChannel.RegisterNode>( new StickyChannel.RegisterNode( typeof( GameResultsScreen ).Name, 								new GameResultsNode() ) );
			bus.Publish<StickyChannel.RegisterNode>( new StickyChannel.RegisterNode( typeof( RateUsScreen ).Name, 									new RateUsAfterWinNode() ) );

		}
		
	    /// <summary>
	    /// Returns the field itself, not a copy, so a caller that edits the dictionary changes this
	    /// flow.
	    /// </summary>
	    public Dictionary<string, MHScreen[]> GetScreens()
	    {
	        return screenFlow;
	    }
	}
}
