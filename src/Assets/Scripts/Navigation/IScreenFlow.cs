using System.Collections.Generic;
using Jalbelio.Events;

namespace Jalbelio.Navigation
{
	/// <summary>
	/// The screens of a flavour: Setup registers a node for each screen (StickyChannel.RegisterNode),
	/// GetScreens gives, for each meta screen's name, the screens it opens one after the other.
	/// </summary>
	public interface IScreenFlow
	{
		void Setup(Manager nav, IEventBus bus);

		Dictionary<string, MHScreen[]> GetScreens();
	}
}
