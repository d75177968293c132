/*
 * Holds the rewarded-ad limits and fallback quantity as named module properties, and creates the
 * cooldown tracker when the app starts.
 */
using Jalbelio.AdsFree;
using Jalbelio.Framework.Modules;

[System.Serializable]
public class RewardedAdMHModule : MHModule
{
    /// <summary>
    /// Stays null until AtStartApp has run.
    /// </summary>
    public RewardedAdCooldownDiamonds cooldown { get; private set; }
    
    public MHModuleProperty fallback_qty = new MHModuleProperty("fallback_qty", 1);
    public MHModuleProperty session_limit_enabled = new MHModuleProperty("session_limit_enabled", true);
    /// <summary>
    /// The daily fields use the keys hours_limit_enabled and hours_limit_max_count, which differ
    /// from the field names.
    /// </summary>
    public MHModuleProperty daily_limit_enabled = new MHModuleProperty("hours_limit_enabled", true);
    public MHModuleProperty session_limit_max_count = new MHModuleProperty("session_limit_max_count", 5);
    public MHModuleProperty daily_limit_max_count = new MHModuleProperty("hours_limit_max_count", 10);
    
    public override void AtStartApp()
    {
        cooldown = new RewardedAdCooldownDiamonds();
    }
}
