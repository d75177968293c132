/// <summary>
/// Picks how MHPlayerPrefs stores a value; each array type spans several keys.
/// </summary>
public enum PrefType
{
	INT,
	BOOL,
	FLOAT,
	STRING,
	INT_ARRAY,
	STRING_ARRAY
}
