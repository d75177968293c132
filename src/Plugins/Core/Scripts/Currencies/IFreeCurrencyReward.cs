namespace Jalbelio.Currencies
{
	/// <summary>
	/// A currency reward handed out for free after a cooldown (daily free, rewarded ad).
	/// </summary>
	public interface IFreeCurrencyReward
	{
		bool CanBeClaimed();

		void AtClaim(DRADAFEN.CurrencyPackage package);

		void SetLastClaim(int secondsAgo = 0);

		int GetRemainingSeconds();

		CurrencyName GetCurrencyType();

		int GetQuantity();
	}
}
