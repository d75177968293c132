/*
 * Hands out a module by its type, T being an MHModule subclass.
 */
namespace Jalbelio.Framework.Modules
{
	public interface IMHModuleManager
	{
		T GetModuleFromBuild<T>() where T : MHModule;
	}
}
