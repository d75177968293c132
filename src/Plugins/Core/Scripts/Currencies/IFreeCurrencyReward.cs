namespace Jalbelio.Currencies
{
	/// <summary>
	/// A currency reward handed out for free after a cooldown (daily free, rewarded ad).
	/// </summary>
	public interface IFreeCurrencyReward
	{
	}
}
