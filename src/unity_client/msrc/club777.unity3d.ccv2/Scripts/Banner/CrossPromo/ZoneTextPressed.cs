namespace CrossPromo
{
	/// <summary>
	/// Which text of a banner zone was tapped.
	/// </summary>
	public enum ZoneTextPressed
	{
		NONE,
		TEXT,
		OTHER_TEXT
	}
}
