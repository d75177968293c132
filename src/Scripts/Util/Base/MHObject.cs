using Frankfort.Threading;
using Jalbelio.Framework.Modules;
using UnityEngine;

namespace Jalbelio.Base
{
	public class MHObject
	{

		public bool enabledLogging = true;

		private static MonoBehaviour _mono;

		private static IMHModuleManager moduleMaster;

		//Antipattern: this one is from CodeBreak in which we need to use coroutines for some asynchronous events. We're not adding it on the IRowManager interface because
		//casting it to MHMonoBehaviour was a bad move. Take it from there
		public static MonoBehaviour mono {
			get {
				if (_mono == null)
				{
					//Antipattern: hacking. This way we don't need to be a MonoBehaviour to use Coroutines.
					_mono = GameObject.Find("AnimationManager").GetComponent<ModelAnimator>();
				}
				return _mono;
			}
			private set {}
		}


		protected void Log<T>(params T[] some)
		{
			Log<T>(this.GetType().Name, some);
		}

		protected void LogThreadSafe<T>(params T[] some)
		{
			Loom.DispatchToMainThread( () => {
				Log<T>(some);
			} );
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


		protected static T GetMHModule<T>() where T : MHModule
		{
			if (moduleMaster == null)
			{
				//Antipattern: this is done to keep the dependency between ModelManager and MHModuleManager from Harvester to Framework projects. (because the question who's the
				//owner of the ModuleManager. It used to be in Harvester where it is used most, but since there's another event asking for this to check if Econfeatures are locked,
				//this had to be moved in the Framework. But this shouldn't be used from anywhere else as it ignores the point of a dependency injection, that the authority might change without interupting the functionality.
				MHModuleChannel.GetModuleManager ev = new MHModuleChannel.GetModuleManager();
				Jalbelio.Events.EventBus.Instance.Publish(ev);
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

/// <summary>
/// Used to access Coroutines from ordinary Models.
/// </summary>
public class ModelAnimator : MonoBehaviour
{
	void Start () {

	}
	
	void Update () {

	}
}
