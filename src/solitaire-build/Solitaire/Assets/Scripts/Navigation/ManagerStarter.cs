/*
 * On Start, sets up the navigation Manager singleton, then publishes one NavigationChannel.Open
 * for the starting screen, taken from screenToStart unless the config sets
 * Default_screen_to_start.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Navigation;
using AlraVex;

namespace Jalbelio.Navigation
{
	public class ManagerStarter : MHMonoBehaviour
	{	
		[SerializeField]
		public MainScreen screenToStart;
		
		private void Start()
		{
			base.Start();
			Manager manager = Manager.Instance;
			// Setup runs before ExecuteNav, so the manager is ready before the first Open event
			// goes out.
			manager.Setup();
			ExecuteNav();
		}
		
		private void ExecuteNav()
		{
            // A value of -1 keeps the inspector choice; any other number is cast straight to
            // MainScreen. A number with no matching member matches no case below, so no screen
            // opens.
            if (ConfigManager.ConfigMain.Default_screen_to_start != -1)
			{
				screenToStart = (MainScreen)ConfigManager.ConfigMain.Default_screen_to_start;
			}
			
			switch (screenToStart)
			{
			case MainScreen.Tournament:
				eventBus.Publish(new NavigationChannel.Open(new MHNavigationChannel.ApplicationRoot()));
				break;
			case MainScreen.ZeroMagicShopModal:
                eventBus.Publish(new NavigationChannel.Open(new MHNavigationChannel.MagicShopMetaScreen()));
				break;
			case MainScreen.TournamentCooldownModal:
				// The current Unix timestamp is published as the cooldown start before the
				// cooldown screen is opened.
				Jalbelio.Events.EventBus.Instance.Publish(new TournamentChannel.SetCooldownStartTime(DateTimeUtil.GetUnixTimestamp()));
				eventBus.Publish(new NavigationChannel.Open(new MHNavigationChannel.TournamentCooldownScreen()));
				break;
			case MainScreen.TournamentWinModal:
				eventBus.Publish(new NavigationChannel.Open(new MHNavigationChannel.TournamentWinScreen(Manager.ScreenType.Modal)));
				break;
			case MainScreen.FacebookExampleModal:
				eventBus.Publish(new NavigationChannel.Open(new MHNavigationChannel.FacebookExampleScreen(Manager.ScreenType.Modal)));
				break;
			case MainScreen.GameResultsModal:
				eventBus.Publish(new NavigationChannel.Open(new MHNavigationChannel.GameResultsScreen(Manager.ScreenType.Modal)));
				break;
			case MainScreen.TournamentNoTree:
				eventBus.Publish(new NavigationChannel.Open(new MHNavigationChannel.TournamentNoTreeMetaScreen()));
				break;
			case MainScreen.PracticeGame:
				eventBus.Publish(new NavigationChannel.Open(new MHNavigationChannel.PracticeGameScreen()));
				break;
			}
		}
	}
}
