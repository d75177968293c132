/*
 * Holds whether magic may be used and its probability.
 */
namespace AlraVex
{
    public struct MagicUsage
    {
        public bool CanUse { get; set; }
        public int Probability { get; set; }
    }
}
