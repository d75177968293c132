/*
 * Applies the same cooldown scheme to a daily magic reward. The cooldown comes from the magic
 * module, the last claim time sits in player prefs under its own key, and the reward can be
 * claimed once no seconds remain. Claiming stamps the current time and publishes a claimed event.
 */
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;

namespace Jalbelio.Currencies.Rewards
{
    public class FreeMagicCooldown : MHObject, IFreeCurrencyReward
    {
        string rewardCooldownKey = "rewardCooldownKey";
        int secondsCooldown = -1;

        /// <summary>
        /// While true, every remaining-time check logs. SetLastClaim therefore logs twice, since it
        /// also calls GetRemainingSeconds.
        /// </summary>
        bool debugEnabled = true;

        public FreeMagicCooldown()
        {
            secondsCooldown = GetMHModule<MagicMHModule>().dailySecondsCD.AsInt;
        }

        public bool CanBeClaimed()
        {
            return GetRemainingSeconds() == 0;
        }

        public void AtClaim(DRADAFEN.CurrencyPackage package)
        {
            SetLastClaim(0);
            EventBus.Instance.Publish<CurrenciesChannel.RewardWasClaimed<FreeMagicCooldown>>(new CurrenciesChannel.RewardWasClaimed<FreeMagicCooldown>(this,package));
        }

        public void SetLastClaim(int secondsAgo = 0)
        {
            MHPlayerPrefs.SetPref(PrefType.INT, rewardCooldownKey, DateTimeUtil.GetUnixTimestamp() - secondsAgo);
            if (debugEnabled)
                Logger.Info("DailyFreeProvider - Reward : StartRewardCooldown for " + GetRemainingSeconds());
        }

        public int GetRemainingSeconds()
        {
            // A missing key falls back to the cooldown length as a timestamp, which makes the
            // elapsed time huge, so a first-time player gets 0 remaining seconds.
            var lastUnixTime = (int)MHPlayerPrefs.GetPref(PrefType.INT, rewardCooldownKey, secondsCooldown);
            var lastPress = DateTimeUtil.GetUnixTimestamp() - lastUnixTime;
            var remainedSeconds = secondsCooldown - lastPress;

            remainedSeconds = remainedSeconds < 0 ? 0 : remainedSeconds;

            if (debugEnabled)
                Logger.Info("DailyFreeProvider - Reward : remainedSeconds for Cooldown = " + remainedSeconds);
            return remainedSeconds;
        }

        public CurrencyName GetCurrencyType()
        {
            return CurrencyName.Magic;
        }

        public int GetQuantity()
        {
            return GetMHModule<MagicMHModule>().dailyQuantity.AsInt;
        }
    }
}
