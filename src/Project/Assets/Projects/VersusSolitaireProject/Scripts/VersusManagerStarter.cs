using Jalbelio.Events;
using Jalbelio.Navigation;
using UnityEngine;
using Jalbelio.Base;
using Jalbelio;
using AlraVex;
using Jalbelio.Currencies;
using CrossPromo;

namespace Jalbelio.VersusSolitaire
{
	public class VersusManagerStarter : MHMonoBehaviour
	{
		public bool                                 startGameDebug;
		public bool                                 autoStart = true;
		
		void Start()
		{
			base.Start();

			var manager = new Manager(new VersusScreenFlow());

			manager.Setup();

			if (autoStart || !Debug.isDebugBuild)
			{
				ExecuteNav();
			}
			else
			{
                #if UNITY_EDITOR
                if (VersusControl.DebugVersusControl.instance.AutoStart)
                {
                    StartDebug();
                }
                else
                {
                    StartdebugPress();
                }
                #endif
			}
		}

		void ExecuteNav()
		{
			eventBus.Publish(new NavigationChannel.Open(new VersusNavigationChannel.ApplicationRootScreen()));
		}

		void StartDebug()
		{
			eventBus.Publish(new NavigationChannel.Open(new MHNavigationChannel.TournamentMetaScreen()));//tournament
		}

		void StartdebugPress()
		{
			FindObjectOfType<VersusStartGameRibbonVM>().BothPlayersAreReady();
		}
	}
}
