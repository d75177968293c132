namespace Jalbelio.AdsFree
{
    /// <summary>
    /// Shows rewarded ads (published as a sticky provider). WatchAd starts an ad; the end comes as RewardedAdChannel.WatchEnd.
    /// </summary>
    public interface IRewardedAdProvider
    {
        bool HasAd();

        /// <summary>
        /// Void: the outcome of the ad comes later as RewardedAdChannel.WatchEnd.
        /// </summary>
        void WatchAd();
    }
}
