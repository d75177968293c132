using Jalbelio.Navigation;

namespace Jalbelio.Tower
{
	/// <summary>
	/// The tower's root node: opens the start flow (splash, nagging, xpromo, the tower).
	/// </summary>
	public class TowerRootNode : ApplicationRootNode
	{
		public TowerRootNode()
		{
		}
	}
}
