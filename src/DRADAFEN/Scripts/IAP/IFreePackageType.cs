/*
 * Tells whether a free package is a daily gift or a rewarded ad.
 */
namespace DRADAFEN
{
	public enum IFreePackageType
	{
		DailyFree,
		AdsReward
	}
}
