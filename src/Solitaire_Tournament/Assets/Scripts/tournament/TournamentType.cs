/// <summary>
/// The kind of tournament being played.
/// </summary>
public enum TournamentType
{
	NONE,
	Normal,
	Practice,
	Versus
}
