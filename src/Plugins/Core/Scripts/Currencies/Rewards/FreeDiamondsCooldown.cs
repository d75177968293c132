/*
 * Gates a daily diamonds reward behind a fixed cooldown, read from the diamonds module at
 * construction. Only the last claim's Unix time is stored, in player prefs. Claiming stamps the
 * current time and publishes a claimed event, and the reward is claimable once the remaining
 * seconds reach zero.
 */
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;

namespace Jalbelio.Currencies.Rewards
{
    public class FreeDiamondsCooldown : MHObject, IFreeCurrencyReward
    {
        string rewardCooldownKey = "diamondsCooldownKey";
        int secondsCooldown = -1;

        public FreeDiamondsCooldown()
        {
            secondsCooldown = GetMHModule<DiamondsMHModule>().dailySecondsCD.AsInt;
        }

        public bool CanBeClaimed()
        {
            return GetRemainingSeconds() == 0;
        }

        public void AtClaim(DRADAFEN.CurrencyPackage package)
        {
            SetLastClaim(0);
            EventBus.Instance.Publish<CurrenciesChannel.RewardWasClaimed<FreeDiamondsCooldown>>(new CurrenciesChannel.RewardWasClaimed<FreeDiamondsCooldown>(this,package));
        }

        public void SetLastClaim(int secondsAgo = 0)
        {
            MHPlayerPrefs.SetPref(PrefType.INT, rewardCooldownKey, DateTimeUtil.GetUnixTimestamp() - secondsAgo);
            Log("DailyFreeProvider - Reward : StartRewardCooldown for " + GetRemainingSeconds());
        }

        public int GetRemainingSeconds()
        {
            // With no stored key, the default is the cooldown length itself read as a timestamp.
            // The elapsed time is then about the whole current Unix time, so the remainder clamps
            // to 0 and the reward is claimable right away.
            var lastPress = DateTimeUtil.GetUnixTimestamp() - (int)MHPlayerPrefs.GetPref(PrefType.INT, rewardCooldownKey, secondsCooldown);
            var remainedSeconds = secondsCooldown - lastPress;
            remainedSeconds = remainedSeconds < 0 ? 0 : remainedSeconds;

            return remainedSeconds;
        }

        public CurrencyName GetCurrencyType()
        {
            return CurrencyName.Diamonds;
        }

        public int GetQuantity()
        {
            return GetMHModule<DiamondsMHModule>().dailyQuantity.AsInt;
        }
    }
}
