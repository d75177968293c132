/// <summary>
/// Country ids of the players' flags (Images/flags/flag_&lt;id&gt;); DEFAULT means no country, so no flag.
/// </summary>
public enum CountryCode
{
	/// <summary>
	/// Being 0, this is also the value of any CountryCode field that was never set.
	/// </summary>
	DEFAULT = 0
}
