/*
 * Tracks a free-coins reward that builds up in fixed intervals up to a cap. Only the timestamp of
 * the last claim is kept, in player prefs. Available intervals, quantity and countdowns are
 * recomputed from that timestamp on each call, so the class holds no accrual state of its own.
 * Claiming saves a timestamp that keeps partial progress, publishes a claimed event and restarts
 * the countdown timer, carrying its listeners over.
 */
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;
using Jalbelio.Timers;
using UnityEngine;
using System;

namespace Jalbelio.Currencies.Rewards
{
    public class FreeCoinsCooldown : MHObject, IFreeCurrencyReward
    {
        private string rewardCooldownKey = "coinsCooldown";
        public int quantityLastClaimed { get; protected set; }

        protected SmarterTimer cooldownTimer = null;

        public FreeCoinsCooldown()
        {
            if (IsFreshInstall())
            {
                Log("IsFreshInstall");
                // On first launch the last claim is backdated by one full interval, so one
                // interval is available at once. With 30-minute intervals that is 1801 seconds
                // ago, and floor(1801 / 60 / 30) = 1.
                SetLastClaim((GetIntervalMinutes() * 60) + 1);  // +1 is to prevent 1 second off rounding errors. 
            }

            if (enabledLogging)
            {
                Log("GetRemainedSeconds" + GetRemainingSeconds());
                Log("CanBeClaimed" + CanBeClaimed());
                Log("GetQuantity" + GetQuantity());
                Log("IsAtMaxIntervals" + IsAtMaxIntervals());
            }
            quantityLastClaimed = 0;
            StartTimer();
        }

        public bool CanBeClaimed()
        {
            return GetAvailableIntervals() > 0;
        }

        public virtual void AtClaim(DRADAFEN.CurrencyPackage package)
        {
            Log("AtClaim for " + GetAvailableIntervals() + " intervals and " + GetQuantity() + "coins " + (GetSecondsPassedForCurrentInterval() / 60) + " passed minutes");
            // Captured before SetLastClaim, because once the timestamp moves, the available
            // intervals, and so the quantity, drop to zero.
            quantityLastClaimed = GetQuantity();
            // Backdating by the seconds already spent in the current interval keeps that progress.
            // If 1400 of 1800 seconds have passed, the next interval arrives in 400 seconds. At
            // the cap the progress is 0, so a full interval starts over.
            SetLastClaim(GetSecondsPassedForCurrentInterval());
            EventBus.Instance.Publish<CurrenciesChannel.RewardWasClaimed<FreeCoinsCooldown>>(new CurrenciesChannel.RewardWasClaimed<FreeCoinsCooldown>(this, package));
            Log("AtClaim new reward in: " + (GetSecondsUntilNextInterval() / 60) + " minutes ");
            StartTimer();
        }

        public void SetLastClaim(int secondsAgo = 0)
        {
            SaveLastClaim(DateTimeUtil.GetUnixTimestamp() - secondsAgo);
        }

        public int GetRemainingSeconds()
        {
            if (GetAvailableIntervals() > 0)
                return 0;
            return GetSecondsUntilNextInterval();
        }

        public virtual CurrencyName GetCurrencyType()
        {
            return CurrencyName.Coins;
        }

        public int GetQuantity()
        {
            return GetAvailableIntervals() * GetCoinsPerInterval();
        }

        public bool IsAtMaxIntervals()
        {
            return GetAvailableIntervals() >= GetMaxIntervalsCount();
        }

        public int GetAvailableIntervals()
        {
            int availableIntervals = 0;
            int now = DateTimeUtil.GetUnixTimestamp();
            int lastTimeClaim = LoadLastClaimUnixTimestamp();
            // Counts whole intervals since the last claim, capped at the configured maximum. For
            // example, 5000 seconds with 30-minute intervals gives 5000 / 60 / 30 = 2.78, floored
            // to 2.
            availableIntervals = Mathf.FloorToInt((now - lastTimeClaim) / 60f / GetIntervalMinutes());
            return Mathf.Min(GetMaxIntervalsCount(), availableIntervals);
        }

        public int GetSecondsUntilNextInterval()
        {
            if (IsAtMaxIntervals())
                return 0;
            int secondsUntilNextInterval = 0;
            int now = DateTimeUtil.GetUnixTimestamp();
            int lastTimeClaim = LoadLastClaimUnixTimestamp();
            int intervalsAccumulated = GetAvailableIntervals() * GetIntervalMinutes();  // already acumulated from intervals
            // Subtracts the time covered by accrued intervals from the elapsed time to get
            // progress in the current interval. With 5000 seconds elapsed and 2 intervals of 1800
            // seconds, 1400 seconds have passed, leaving 1800 - 1400 = 400.
            secondsUntilNextInterval = (GetIntervalMinutes() * 60) - ((now - (lastTimeClaim + (intervalsAccumulated * 60))));  // time until reach next
            return secondsUntilNextInterval;
        }

        protected int GetSecondsPassedForCurrentInterval()
        {
            if (IsAtMaxIntervals())
            {
                return 0;
            }
            return Math.Max(0, (GetIntervalMinutes() * 60) - GetSecondsUntilNextInterval());
        }

        public int GetSecondsUntilLastInterval()
        {
            if (IsAtMaxIntervals())
                return 0;
            int secondsUntilNextInterval = 0;
            int now = DateTimeUtil.GetUnixTimestamp();
            int lastTimeClaim = LoadLastClaimUnixTimestamp();
            int maxIntervalsTime = GetMaxIntervalsCount() * GetIntervalMinutes() * 60;
            // Time until the cap is reached, measured from the last claim. With a maximum of 3
            // intervals of 30 minutes that point is 5400 seconds after it, and the result is
            // clamped to 0 once passed.
            secondsUntilNextInterval = (lastTimeClaim + maxIntervalsTime) - now;  // time until reach last
            return Mathf.Max(0, secondsUntilNextInterval);
        }

        public int GetQuantityForLastInterval()
        {
            return GetMaxIntervalsCount() * GetCoinsPerInterval();
        }

        public virtual int GetCoinsPerInterval()
        {
            return GetMHModule<CoinsMHModule>().freeIntervalQuantity.AsInt;
        }

        protected virtual int GetMaxIntervalsCount()
        {
            return GetMHModule<CoinsMHModule>().freeIntervalMaxIntervals.AsInt;
        }

        protected virtual int GetIntervalMinutes()
        {
            return GetMHModule<CoinsMHModule>().freeIntervalMinutes.AsInt;
        }

        protected virtual bool IsFreshInstall()
        {
            return !MHPlayerPrefs.HasKey(rewardCooldownKey);
        }

        protected virtual void SaveLastClaim(int unixTimestamp)
        {
            MHPlayerPrefs.SetPref(PrefType.INT, rewardCooldownKey, unixTimestamp);
            if (enabledLogging)
                Log("Save to device: Passed: " + (GetSecondsPassedForCurrentInterval() / 60) + " wait more: " + (GetSecondsUntilNextInterval() / 60) + " minutes");
        }

        protected virtual int LoadLastClaimUnixTimestamp()
        {
            // A missing key defaults to now, which counts as zero elapsed time. A stored time
            // ahead of the clock is reset to now, so elapsed time never goes negative.
            int lastCoinsClaim = (int) MHPlayerPrefs.GetPref(PrefType.INT, rewardCooldownKey, DateTimeUtil.GetUnixTimestamp());
            if (lastCoinsClaim > DateTimeUtil.GetUnixTimestamp())
            {
                Logger.Error("The last free coins claim is in the future.");
                SetLastClaim(0);
                lastCoinsClaim = DateTimeUtil.GetUnixTimestamp();
            }
            return lastCoinsClaim;
        }

        public SmarterCountdown GetTimer()
        {
            return cooldownTimer;
        }

        # region SmarterTimer

        private void StartTimer()
        {
            // Take the old events so they persist throughout the game estart.
            SmarterCountdown.StatusUnityEvent statusUnityEvent = null;
            SmarterCountdown.StringUnityEvent stepUnityEvent = null;
            if (cooldownTimer != null)
            {
                statusUnityEvent = cooldownTimer.StatusChanged;
                stepUnityEvent = cooldownTimer.StepChanged;
            }

            cooldownTimer = new SmarterTimer("FreeCoinsCooldwonTimer", 1);
            cooldownTimer.runInBackground = true;
            if (statusUnityEvent != null) cooldownTimer.StatusChanged = statusUnityEvent;
            if (stepUnityEvent != null) cooldownTimer.StepChanged = stepUnityEvent;

            // The countdown starts from the remaining seconds, which is 0 while any interval is
            // available.
            cooldownTimer.startValueSeconds = GetRemainingSeconds();
            cooldownTimer.StartCount();
        }
        #endregion
    }
}
