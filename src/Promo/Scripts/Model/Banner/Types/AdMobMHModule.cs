using System;
using UnityEngine;

/// <summary>
/// Creates the project's AdMob side (interstitials and banners, rewarded videos) at app start, so the AdMob banner
/// types can tell whether an ad is available (in this build: never).
/// </summary>
[Serializable]
public class AdMobMHModule : MHModule
{
	private Jalbelio.AdMob.AdMobManager adMob;
	private Jalbelio.AdMob.Rewarded.AdMobRewardedManager adMobRewarded;

	public override void AtStartApp()
	{
		adMob = new Jalbelio.AdMob.AdMobManager();
		adMobRewarded = new Jalbelio.AdMob.Rewarded.AdMobRewardedManager();
		if (adMob == null || adMobRewarded == null)
		{
			throw new UnityException("Could not create the AdMob managers");
		}
	}
}
