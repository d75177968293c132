using Jalbelio.Framework.Modules;
using Jalbelio.Diamonds;

/// <summary>
/// Diamonds: the install balance, the conversion of old free tournaments, the daily free diamonds and the price of skipping a cooldown.
/// </summary>
[System.Serializable]
public class DiamondsMHModule : MHModule
{
	public MHModuleProperty install_quantity = new MHModuleProperty("install_quantity", 0);
	public MHModuleProperty convertTWNCD = new MHModuleProperty("convertTWNCD", false);
	public MHModuleProperty TWNCDToDiamondsConversionRate = new MHModuleProperty("TWNCDToDiamondsConversionRate", 5);
	/// <summary>
	/// 86400 seconds is one day.
	/// </summary>
	public MHModuleProperty dailySecondsCD = new MHModuleProperty("dailySecondsCD", 86400);
	public MHModuleProperty dailyQuantity = new MHModuleProperty("dailyQuantity", 1);
	public MHModuleProperty cooldownQuantity = new MHModuleProperty("cooldownQuantity", 5);

	public override void AtStartApp()
	{
		DiamondsManager manager = new DiamondsManager();
		manager.ToString();
	}

	/// <summary>
	/// Free daily diamonds need the module enabled and dailyQuantity of at least 1. A value of 0 or
	/// less turns them off.
	/// </summary>
	public bool IsFreeDailyActive()
	{
		return this.enabled.AsBool && dailyQuantity.AsInt > 0;
	}
}
