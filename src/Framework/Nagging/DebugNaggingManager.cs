/*
 * Adds two debug menu entries when the component starts. One opens the nagging screen as a modal.
 * The other sets the stored nagging view count to zero.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Navigation;
using UnityEngine;
using UnityEngine.Events;

namespace AlraVex
{
	public class DebugNaggingManager : MHMonoBehaviour 
	{

        /// <summary>
        /// This is the player-prefs key that holds the nagging screen view count. The reset entry
        /// writes this key.
        /// </summary>
        string naggingKey = "naggingScreenCount";

		public DebugNaggingManager () : base ()
		{
		}

		void Start ()
		{
			base.Start();
			AddDebugMethods();
		}

		void AddDebugMethods () 
		{
			EventBus.Instance.Publish( 
				new DebugChannel.AddDebugFunction {
					name = "Various/Show nagging screen",
					function = delegate () {
						// The delegate runs on each menu use and publishes on this component's
						// bus.
						this.eventBus.Publish(new NavigationChannel.Open(new MHNavigationChannel.NaggingScreen(Manager.ScreenType.Modal),true));
					}
				}
			);

			EventBus.Instance.Publish( 
				new DebugChannel.AddDebugFunction {
					name = "Various/Reset nagging screen view count",
					function = delegate () {
						MHPlayerPrefs.SetPref(PrefType.INT, naggingKey, 0);
					}
				}
			);
		}
	}
}
