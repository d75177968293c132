/*
 * Starts single-player navigation: Start builds a navigation Manager around
 * SinglePlayerScreenFlow, calls its Setup, then publishes a NavigationChannel.Open for
 * ApplicationRootScreen. ApplicationRootNodeSinglePlayer adds nothing to ApplicationRootNode.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Navigation;

namespace Jalbelio.SinglePlayer
{
    public class ApplicationRootNodeSinglePlayer : ApplicationRootNode
    {
        public ApplicationRootNodeSinglePlayer()
        {
        }
    }

    public class SinglePlayerManagerStarter : MHMonoBehaviour
    {       
		public SinglePlayerManagerStarter()
		{
		}
    	
        private void Start()
        {
			base.Start();
			var flow = new Manager( new SinglePlayerScreenFlow() );
			flow.Setup(); 
			ExecuteNav();
		}

        private void ExecuteNav()
        {
			eventBus.Publish<NavigationChannel.Open>( new NavigationChannel.Open( new SinglePlayerNavigationChannel.ApplicationRootScreen() ) );
        }
    }
}
