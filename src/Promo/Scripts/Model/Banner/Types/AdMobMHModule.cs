using System;

namespace Jalbelio.AdMob
{
	/// <summary>
	/// Starts the project's side of AdMob with the app, as AppLovinMHModule starts AppLovin's: the AdMob managers answer
	/// the AdMob banners, interstitials and rewarded videos (their CanShow) that nothing is loaded.
	/// </summary>
	[Serializable]
	public class AdMobMHModule : MHModule
	{
		public override void AtStartApp()
		{
			// The managers are created here and not stored.
			new AdMobManager();
			new Rewarded.AdMobRewardedManager();
		}
	}
}
