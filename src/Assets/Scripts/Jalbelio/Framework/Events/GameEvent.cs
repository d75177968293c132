/*
 * Empty base type that every event on EventBusWeak must derive from.
 */
namespace Jalbelio.Events
{
    public class GameEvent
    {
    }
}
