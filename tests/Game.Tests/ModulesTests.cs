using System;
using AlraVex;
using Jalbelio.Events;
using Jalbelio.Framework.Modules;
using Jalbelio.Notifications;
using Jalbelio.PiggyBank;
using Jalbelio.SplitTests;
using SimpleJSON;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The config modules as the scene's MHModuleManager runs the tournament flavour's bundle.</summary>
	public class ModulesTests : World
	{
		/// <summary>The scene roots the modules rely on, then the module manager, and the first frame.</summary>
		internal static MHModuleManager StartModules(string flavour)
		{
			// Instance is shared between tests, so it is emptied before a new bundle starts.
			DRADAFEN.DefaultMagicPackages.Instance.Clear();
			// Set before the manager is created, so it loads this flavour's bundle.
			MHModuleBundle.currentBundleResourcesPath = "Bundles/" + flavour + "/MHModuleBundle";
			AddAnimationManager();
			new GameObject("MHDBManager").AddComponent<MHDBManager>();
			var manager = new GameObject("MHModuleManager").AddComponent<MHModuleManager>();
			// One frame lets each module run its start before the manager is returned.
			Engine.Step();
			return manager;
		}

		/// <summary>The running bundle's module of type T, as any component asks for it.</summary>
		internal static T Module<T>() where T : MHModule
		{
			var ask = new MHModuleChannel.GetModuleManager();
			EventBus.Instance.Publish(ask);
			return ask.ModuleManager.GetModuleFromBuild<T>();
		}

		/// <summary>The instance a manager announced as its sticky provider.</summary>
		internal static T Provided<T>() where T : class
		{
			T found = null;
			var owner = new object();
			// The sticky channel hands an announced instance to a new listener during AddListener,
			// so the listener is removed at once; with nothing announced, null comes back.
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<T>>(owner, e => found = e.instance);
			EventBus.Instance.RemoveAllListeners(owner);
			return found;
		}

		[Fact]
		public void TheBundleIsLoadedEachModuleStartsAndTheManagerAnswersForItsModulesOnly()
		{
			var manager = StartModules("tournament");

			var tournamentModule = manager.GetModuleFromBuild<TournamentManagerMHModule>();
			Assert.Equal(7, tournamentModule.number_of_opponents.AsInt);
			Assert.True(tournamentModule.number_of_opponents.IsDefaultValue);
			// The tournament bundle has no versus module: null, not an error.
			Assert.Null(manager.GetModuleFromBuild<VersusTournamentMHModule>());

			// AtStartApp ran for each module: their managers announced themselves.
			Assert.IsType<TournamentManager>(Provided<BaseTournamentManager>());
			Assert.NotNull(Provided<MagicManager>());
			Assert.NotNull(Provided<PiggyBankManager>());

			// What every MHMonoBehaviour/MHObject asks when it first needs a module.
			var ask = new MHModuleChannel.GetModuleManager();
			EventBus.Instance.Publish(ask);
			Assert.Same(manager, ask.ModuleManager);
			// The same object as in the bundle, not a copy.
			Assert.Same(MHModuleBundle.GetBuildBundle().Modules.Find(m => m is MagicMHModule), ask.ModuleManager.GetModuleFromBuild<MagicMHModule>());
		}

		[Fact]
		public void ASplitTestValueOverridesTheModulePropertyOfItsKeyAndTheManagersUseIt()
		{
			var manager = StartModules("tournament");
			var tournamentModule = manager.GetModuleFromBuild<TournamentManagerMHModule>();
			var magicModule = manager.GetModuleFromBuild<MagicMHModule>();
			// The key is the lowercased type name, "_", then the property name.
			Assert.Equal(tournamentModule.GetSplitTestKeyFor(tournamentModule.cooldown_time_seconds_to_wait), "tournamentmanagermhmodule_cooldown_time_seconds_to_wait");

			// Two overrides, one empty value and one key for a module the bundle lacks.
			var data = new SplitTestServerData(JSON.Parse(@"{""data"":[{""slug"":""cd"",""ver"":1,""res"":[
				{""n"":""tournamentmanagermhmodule_cooldown_time_seconds_to_wait"",""v"":""60""},
				{""n"":""magicmhmodule_dailysecondscd"",""v"":""3600""},
				{""n"":""magicmhmodule_install_quantity"",""v"":""""},
				{""n"":""nosuchmodule_install_quantity"",""v"":""99""}]}]}"));
			EventBus.Instance.Publish(new SplitTestChannel.SplitTestDataUpdate(this, data));

			Assert.Equal(60, tournamentModule.cooldown_time_seconds_to_wait.AsInt);
			Assert.False(tournamentModule.cooldown_time_seconds_to_wait.IsDefaultValue);
			// The lowercase key "magicmhmodule_dailysecondscd" still reaches the mixed-case
			// property.
			Assert.Equal(3600, magicModule.dailySecondsCD.AsInt);       // the property is named "dailySecondsCD"
			Assert.Equal(5, magicModule.install_quantity.AsInt);        // an empty value leaves the default
			Assert.True(magicModule.install_quantity.IsDefaultValue);
			// A property with no entry keeps its default.
			Assert.Equal(7, tournamentModule.number_of_opponents.AsInt);

			// The tournament manager counts its cooldown with the overridden value.
			int scheduled = 0;
			EventBus.Instance.AddListener<NotificationsChannel.ScheduleNotification>(this, e => { if (e.notificationType == NotificationType.CooldownCleared) scheduled++; });
			var tm = (TournamentManager)Provided<BaseTournamentManager>();
			tm.StartCooldown();
			// 59 or 60: a second may tick between the start and the read.
			Assert.InRange(tm.GetCooldownSecondsRemained(), 59, 60);
			Assert.Equal(1, scheduled);
		}
	}
}
