/*
 * A module base whose slug is its own type name, and subclasses share that same slug.
 */
using Jalbelio.Framework.Modules;

public class BaseTournamentManagerMHModule : MHModule
{
    public override string Slug
    {
        get
        {
            return typeof(BaseTournamentManagerMHModule).ToString();
        }
    }
}
