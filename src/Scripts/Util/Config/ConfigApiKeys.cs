/// <summary>
/// The keys of the outside services (section "apiKeys" of ConfigManager's settings).
/// </summary>
public class ConfigApiKeys
{
	/// <summary>The crash log token; empty turns the Loggly reporter off.</summary>
	public string Loggly;
}
