/*
 * Chooses the rewarded-ad provider at app start from the provider_type setting, which defaults to
 * "xpromo". That is the only value handled, and any other value throws NotImplementedException.
 */
using System;
using Jalbelio.AdsFree;
using Jalbelio.Framework.Modules;

[System.Serializable]
public class RewardedAdProviderMHModule : MHModule
{
    public MHModuleProperty provider_type = new MHModuleProperty("provider_type", "xpromo");
    private IRewardedAdProvider provider;

    public override void AtStartApp()
    {
        switch (provider_type.AsString)
        {
            case "xpromo":
                // The constructor registers the new provider on the event bus, so nothing else is
                // needed to make it available.
                provider = new XPromoRewardedAdProvider();
                break;
            default:
                throw new System.NotImplementedException("Provider " + provider_type.AsString + " not implemented!");
        }
        provider.ToString();
    }
}
