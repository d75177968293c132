/*
 * The two pile highlight states, fixed at 0 and 1.
 */
namespace AlraVex
{
    public enum PileHighlight
    {
        NOT_HIGHLIGHTED = 0,
        HIGHLIGHTED = 1
    }
}
