/*
 * Declares the events of the rewarded-ad channel. Each nested class derives from
 * RewardedAdChannel, so every event carries the same channelName. The constructors copy their
 * arguments into properties that only the class itself can set.
 */
using DRADAFEN;
using Jalbelio.Events;
using Jalbelio.Currencies;

namespace Jalbelio.AdsFree{
	public class RewardedAdChannel : GameEvent {
		public string channelName = "AdsFreeChannel";

		public class WatchStart : RewardedAdChannel
		{			
			public WatchStart (CurrencyPackage shopPackage = null) {
				
			}
		}

		public class WatchEnd : RewardedAdChannel{
			public bool result {
				get; private set;
			}

			public int quantityReward {
				get; private set;
			}

			public WatchEnd(bool result, int quantityReward, CurrencyPackage shopPackage = null) {
				this.result = result;
				this.quantityReward = quantityReward;
			}
		}

		public class WatchButtonVisible : RewardedAdChannel {
			public WatchButtonVisible(ShopType parentShopType, CurrencyPackage shopPackage) {
				this.shopPackage = shopPackage;
			}

			public CurrencyPackage shopPackage { get; private set; }
		}

		public class RewardedAdFinished : RewardedAdChannel {

			public bool result { get; private set; }

			public RewardedAdFinished(bool result) {
				this.result = result;
			}
		}

		/// <summary>
		/// Published by RewardedAdCooldownDiamonds.SetLastClaim on the claim that brings a session
		/// or daily count to its maximum; it names the limit type and the currency.
		/// </summary>
		public class RewardedAdLimitReached : RewardedAdChannel {
			public RewardedAdLimitReached(RewardedAdLimitType limitType, CurrencyName currency) {
				this.limitType = limitType;
				this.currency = currency;
			}

			public RewardedAdLimitType limitType { get; private set; }

			public CurrencyName currency { get; private set; }
		}
	}
}
