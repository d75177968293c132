/*
 * Registers debug-menu entries that change the local user's AI level and paying status, run CIL
 * actions and wipe local data. Start waits for the UserManager to arrive over the event bus. Only
 * then does AddDebug publish one AddDebugFunction per entry, each with a slash-separated menu path
 * and a closure over the received manager.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.CIL;

namespace AlraVex
{
	public class DebugUserManager : MHMonoBehaviour 
	{
		private UserManager userManager;

		private void Start()
		{
			base.Start();

			// Entries are registered only after the instance arrives, so every closure reads the
			// manager delivered here.
			eventBus.AddListener<StickyChannel.ProviderRequestAsync<UserManager>>(this, e =>
			{
				userManager = e.instance;
				AddDebug();
			});
		}

		private void AddDebug()
		{
			eventBus.Publish (new DebugChannel.AddDebugFunction { name = "UserManager/Reset ai level (default)", function = () => {
				userManager.userPlayer.SetLevel(userManager.userPlayer.aiHelper.GetDefaultLevel(), true);
			}});

			eventBus.Publish (new DebugChannel.AddDebugFunction { name = "UserManager/Reset ai level (min)", function = () => {
				// The min and max levels are read from AutoOpponentMHModule each time the entry
				// runs, not when it is registered.
				userManager.userPlayer.SetLevel(MHMonoBehaviour.GetMHModule<AutoOpponentMHModule>().min_level.AsInt, true);
			}});

			eventBus.Publish (new DebugChannel.AddDebugFunction { name = "UserManager/Reset ai level (max)", function = () => {
				userManager.userPlayer.SetLevel(MHMonoBehaviour.GetMHModule<AutoOpponentMHModule>().max_level.AsInt, true);
			}});

			eventBus.Publish (new DebugChannel.AddDebugFunction { name = "UserManager/Set paying status nonPayer", function = () => {
				userManager.UserPayingStatus = DRADAFEN.PayingStatus.nonPayer;
			}});

			eventBus.Publish (new DebugChannel.AddDebugFunction { name = "UserManager/Set paying status regular", function = () => {
				userManager.UserPayingStatus = DRADAFEN.PayingStatus.regular;
			}});
			
			eventBus.Publish (new DebugChannel.AddDebugFunction { name = "UserManager/Set paying status dolphin", function = () => {
				userManager.UserPayingStatus = DRADAFEN.PayingStatus.dolphin;
			}});

			// Captured by both CIL closures; it stays null until the
			// ProviderRequestAsync<CILManager> listener below assigns it.
			CILManager cilManager = null;
			// The CIL entries appear only when CILMHModule exists and its enabled property is
			// true.
			if (MHMonoBehaviour.GetMHModule<CILMHModule>() != null && MHMonoBehaviour.GetMHModule<CILMHModule>().enabled.AsBool)
            {
                eventBus.AddListener<StickyChannel.ProviderRequestAsync<CILManager>>
                    (this, e => { cilManager = e.instance;});

                eventBus.Publish(new DebugChannel.AddDebugFunction
                {
                    name = "UserManager/CIL/CIL disable",
                    function = () => { cilManager.StopAndDisable(); }
                });

				eventBus.Publish (new DebugChannel.AddDebugFunction { name = "UserManager/CIL/CIL sync now", function = () => {
					cilManager.ForceSync();
				}});
			}
			
			// Clears every MHPlayerPrefs value before quitting, so the next launch starts without
			// the stored paying status and other prefs.
			eventBus.Publish (new DebugChannel.AddDebugFunction { name = "UserManager/Clear ALL local data", function = () => {
				MHPlayerPrefs.ClearAll();
				Application.Quit();
			}});
		}
	}
}
