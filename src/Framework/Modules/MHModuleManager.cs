/*
 * Loads the module bundle from Resources, indexes its modules by type name, starts each one and
 * serves them to callers that ask through the event bus. Start checks the bundle, subscribes to
 * split test updates, announces itself as a provider, answers GetModuleManager requests and then
 * runs StartApp. Split test data later rewrites matching property values in place.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Framework.Modules;
using Jalbelio.ResourceLoading;
using Jalbelio.SplitTests;
using SQLite4Unity3d;
using UnityEngine;


namespace Jalbelio.Framework.Modules
{
	public class MHModuleManager : MHMonoBehaviour, IMHModuleManager
	{
		

		protected Dictionary<string, MHModule> modules;

		void Start()
		{
			base.Start();

            // Runs before the module index is first built, so modules it drops from the bundle
            // list are not indexed.
            MHModuleBundle.GetBuildBundle().CheckBundleIntegrity();
            EventBus.Instance.AddListener<SplitTestChannel.SplitTestDataUpdate>(this, (e) =>
			{
				OverwritePropertyValuesWithSplitTests(e.data);
			});


			EventBus.Instance.Publish(new ProviderRequestAsync<MHModuleManager>(this));

			// The GetModuleManager setter throws if a second provider answers, so only one
			// manager, this one or the mockup, may be listening at a time.
			EventBus.Instance.AddListener<MHModuleChannel.GetModuleManager>(this, AtGetModuleManager);

			StartApp();

		}


		protected void StartApp()
		{
			if (GetAllModulesFromBuild() == null)
			{
				throw new UnityException("No MHModule found in this build. Something is broken.");
			}

			// Each module is started on its own: an exception from one is logged and the loop
			// moves on to the next.
			foreach (var module in GetAllModulesFromBuild().Values)
			{
                try
                {
                    module.AtStartApp();

                    // A feature prefab is created only when both slugs are set, and it is parented
                    // under this manager's transform.
                    if (!String.IsNullOrEmpty(module.managerFeatureSlug) && !String.IsNullOrEmpty(module.managerResourceSlug))
                    {
                        var fes = new FeatureSkinElementSlugs(module.managerFeatureSlug, module.managerResourceSlug);

                        var _skin = ResourceLoader.GetSkinAsset(fes) as GameObject;

                        var _feature = GameObject.Instantiate(_skin).transform;

                        _feature.SetParent(this.transform);
                    }
                }
                catch (Exception exp)
                {
                    Debug.LogException(exp);
                }
			}
		}

		protected void AtGetModuleManager(MHModuleChannel.GetModuleManager ev)
		{
			ev.ModuleManager = this;
		}


		/// <summary>
		/// Get the T module if it is present in the build. This is necessary because we can use Resources.Load, and this is the convention
		/// for Resources.Load <MHModuleBundle>(); So any GameObject wanting to use the MHModules must be casted to <MHMonoBehaviour>() and 
		/// issue a GetMHModule<TheModuleTypeWeAreInterestIn>().
		/// </summary>
		/// <returns>The MHModule.</returns>
		/// <typeparam name="T">The module type in the future of Resources.Load<MBModule>();</typeparam>
		public T GetModuleFromBuild<T>() where T : MHModule
		{
			var name = typeof(T).Name;

			// Lookup uses the simple type name of T, the same key GetAllModulesFromBuild builds; a
			// missing module returns null rather than throwing.
			if (!GetAllModulesFromBuild().ContainsKey(name))
			{
				Logger.Warn("Module " + name + " requested, but is not in build");
				return null;
			}
			return (T)GetAllModulesFromBuild()[name];
		}
		

		protected  Dictionary<string, MHModule> GetAllModulesFromBuild()
		{
			if (modules == null)
			{
				var mods = MHModuleBundle.GetBuildBundle();

			    // Built once and reused; null entries are skipped, and two modules with the same
			    // type name leave only the later one in the index.
			    modules = new Dictionary<string, MHModule>(mods.Modules.Count);
			    foreach (var mod in mods.Modules)
			    {
			        if (mod == null)
			            continue;

                    modules[mod.GetType().Name] = mod;
			    }
			}

			return modules;
		}




		protected void OverwritePropertyValuesWithSplitTests(SplitTestServerData newData)
		{
			var mods = GetAllModulesFromBuild();

			foreach (var name in newData.GetAllResourceNames())
			{
			    try
			    {
			        // Split at the first underscore: "shop_max_items" gives module "shop" and
			        // property "max_items", matching a property named "Max Items". A name with no
			        // underscore makes Substring throw, which is logged below and skips only that
			        // name.
			        var underscoreIndex = name.IndexOf("_");
			        var modName = name.Substring(0, underscoreIndex);//IAP
			        var propName = name.Substring(underscoreIndex + 1);//DISABLED

			        var stValue = newData.GetValueFor(name);

			        if (stValue.IsNullOrEmpty())
			            continue;

			        foreach (var mk in mods.Keys)
			        {
			            // Module keys are lowercased before comparing, and property names are
			            // lowercased with spaces turned into underscores, the same form
			            // GetSplitTestKeyFor builds.
			            if (mk.ToLower() == modName)
			            {
			                foreach (var prop in mods[mk].GetAllProperties())
			                {
			                    if (propName == prop.Name.ToLower().Replace(" ", "_"))
			                    {
			                        this.Log("MHModuleManager", "Found a split test resource that matches a module name and a property" + mk + "." + prop.Name);

			                        prop.OverwriteValue(stValue.AsString);
			                    }
			                }
			            }
			        }
			    }
			    catch (Exception e)
			    {
			        Debug.LogException(e);
			    }
			}
		}
	}
}
