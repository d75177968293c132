using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Navigation;

namespace Jalbelio.Tower
{
	/// <summary>
	/// Starts the tower flavour: the navigation manager with the tower's screen flow, then its root screen.
	/// </summary>
	public class TowerManagerStarter : MHMonoBehaviour
	{
		private void Start()
		{
			base.Start();
			var flow = new Manager(new TowerScreenFlow());
			flow.Setup();
			// Published only after Setup, so the new manager's flow is in place when the root
			// screen's Open reaches the bus.
			eventBus.Publish(new NavigationChannel.Open(new TowerNavigationChannel.ApplicationRootScreen()));
		}
	}
}
