using System.Collections;
using System.Collections.Generic;
using Jalbelio.Events;
using Jalbelio.Framework.Modules;
using UnityEngine;


namespace Jalbelio.Base
{
	public class MHMonoBehaviour : MonoBehaviour
	{

		public bool enabledLogging;

		protected IEventBus eventBus;

		// This is a leftover of the old module manager, which used to have only internal modules. The idea was to be able to query the module from wherever, so all modules had to came from one source.
		//that's why static. After splitting modules into features, and later into two directoryes, one for modules, one for features, we needed to be able to request modules from anywhere instead but
		//I'm too lazy to check and modify all places where we're using GetMHModule, so we're using the static for a while. 
		static IMHModuleManager moduleMaster;

		protected void Start()
		{
			eventBus = EventBus.Instance;
		}

		protected void Log<T>(params T[] some)
		{
			Log<T>(this.GetType().Name, some);
		}
		
		protected void Log<T>(string what, params T[] some)
		{
			if (!enabledLogging || !Debug.isDebugBuild) return ;
			
			string output = Time.time + ": " + what + " ";
			
			foreach (var item in some)
			{
				output += "<" + item + ">";
			}
			
			Logger.Info(output);
		}

		protected IEnumerator Delay(float seconds)
		{
			yield return new WaitForSeconds(seconds);
		}
		
		/// <summary>
		/// Returns the first canvas ancestor for this Behaviour.
		/// </summary>
		protected Canvas GetMyCanvas()
		{
			return gameObject.GetComponentInParent<Canvas>();
		}

		/// <summary>
		/// Gets a wrapper for a MHModule present in the current build. THis is the only way a project can gather static data.
		/// </summary>
		/// <returns>The MHModule.</returns>
		/// <typeparam name="T">The 1st type parameter.</typeparam>
		protected static T GetMHModule<T>() where T : MHModule
		{
			if (moduleMaster == null)
			{
				//Antipattern: this is done to keep the dependency between ModelManager and MHModuleManager from Harvester to Framework projects. (because the question who's the
				//owner of the ModuleManager. It used to be in Harvester where it is used most, but since there's another event asking for this to check if Econfeatures are locked,
				//this had to be moved in the Framework. But this shouldn't be used from anywhere else as it ignores the point of a dependency injection, that the authority might change without interupting the functionality.
				MHModuleChannel.GetModuleManager ev = new MHModuleChannel.GetModuleManager();
				EventBus.Instance.Publish(ev);
				moduleMaster = ev.ModuleManager;
			}

			if (moduleMaster == null)
			{
				throw new UnityException("Missing MHModuleManager or not initialized yet.");
			}

			return moduleMaster.GetModuleFromBuild<T>();
		}

	}
}
