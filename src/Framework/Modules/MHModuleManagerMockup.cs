/*
 * Serves hand-registered modules in place of the bundle-based manager, answering the same
 * GetModuleManager event.
 */
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Framework.Modules;
using Jalbelio.ResourceLoading;
using Jalbelio.SplitTests;
using SQLite4Unity3d;


namespace Jalbelio.Framework.Modules
{
	public class MHModuleManagerMockup : MHObject, IMHModuleManager
	{


		protected Dictionary<string, MHModule> modules = new Dictionary<string, MHModule> ();

		public MHModuleManagerMockup()
		{
			EventBus.Instance.AddListener<MHModuleChannel.GetModuleManager>(this, AtGetModuleManager);
		}

		protected void AtGetModuleManager(MHModuleChannel.GetModuleManager ev)
		{
			ev.ModuleManager = this;
		}


		public T GetModuleFromBuild<T>() where T : MHModule
		{
			var name = typeof(T).Name;
			
			if (!modules.ContainsKey(name))
			{
				Logger.Warn("Module " + name + " requested, but mockup is not ready yet");
				return null;
			}
			return (T)modules[name];
		}

		/// <summary>
		/// Keyed by T's name, not by the module's own type, and started at once with AtStartApp;
		/// registering the same name twice replaces the earlier module.
		/// </summary>
		public void AddFakeModule<T>(MHModule module)
		{
			var name = typeof(T).Name;

			modules[name] = module;

			module.AtStartApp();
		}

		/// <summary>
		/// Call this before another manager starts answering GetModuleManager, since two answers to
		/// one request throw.
		/// </summary>
		public void Destroy()
		{
			EventBus.Instance.RemoveAllListeners(this);
		}
	}
}
