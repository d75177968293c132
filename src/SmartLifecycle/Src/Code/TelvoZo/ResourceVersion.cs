namespace Jalbelio.TelvoZo
{
	/// <summary>
	/// Where a resource comes from: built into the app (Resources).
	/// </summary>
	public enum ResourceVersion
	{
		Buildtime
	}
}
