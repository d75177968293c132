/*
 * An event channel with one event, InitDone, carrying no data.
 */
namespace Jalbelio.Events
{
	public class DBChannel : GameEvent
	{
		public class InitDone : DBChannel
		{
		}
	}
}
