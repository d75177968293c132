namespace Jalbelio.AdsFree
{
    /// <summary>
    /// Which limit of rewarded ads was reached: per session or per day.
    /// </summary>
    public enum RewardedAdLimitType
    {
        /// <summary>
        /// The cap for the current session was reached.
        /// </summary>
        Session,
        /// <summary>
        /// The cap for the current day was reached.
        /// </summary>
        Daily
    }
}
