using Jalbelio.Events;


namespace Jalbelio.Framework.Modules
{
    /// <summary>
    /// Replaces the old Debug menu options.
    /// </summary>
    public class MHModuleMenuOption
    {
    }
}
