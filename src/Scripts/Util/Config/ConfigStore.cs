/// <summary>
/// The app store link (section "store" of ConfigManager's settings).
/// </summary>
public class ConfigStore
{
	/// <summary>The store link without the app id; an app's bundle id is appended to it.</summary>
	public string Store_url_base;

	/// <summary>The store page of this game.</summary>
	public string GetFullStoreUrl()
	{
		return Store_url_base + ConfigManager.ConfigMain.Bundle_identifier;
	}
}
