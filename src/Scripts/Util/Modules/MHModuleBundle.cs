using System;
using System.Collections.Generic;
using Jalbelio.Framework.Modules;
using UnityEngine;


[Serializable]
public class MHModuleBundle : ConfigBase
{
    [SerializeField]
    protected List<MHModule> modules;

	[SerializeField]
	protected string bundleSlug = "noname";

	public static string currentBundleResourcesPath = "MHModuleBundle";

	/// <summary>
	/// Gets the current build bundle of MHModules from the Resources folder.
	/// </summary>
	/// <value>The current build bundle.</value>
	public static MHModuleBundle GetBuildBundle()
	{
		// Loads the asset named by currentBundleResourcesPath from Resources. A missing asset
		// throws instead of returning null.
		var result = Resources.Load<MHModuleBundle>(currentBundleResourcesPath);
		
		if (result == null)
		{
			throw new UnityException("No current MHModule in build, something is wrong!!");
		}

		return result;
	}

	public string BundleSlug { 
		get
		{
			return bundleSlug;
		}
		set
		{
			RejectChange();
			bundleSlug = value;
		}
	}
	
	public List<MHModule> Modules {
		get
		{
			return modules;
		}
		set
		{
			RejectChange();
			modules = value;
		}
	}



    /// <summary>
    /// Checks the bundle correctness and reject bundles with dependency failures.
    /// </summary>
    /// <returns><c>true</c>, if bundle integrity was right, <c>false</c> otherwise.</returns>
    public bool CheckBundleIntegrity()
    {
        bool flag = true;

        var names = new List<string>(Modules.Count);
        // Iterates over a copy because duplicates are removed from Modules inside the loop.
        foreach (var mod in new List<MHModule>(Modules)) //We do this in two steps, so there will be less exceptions casted randomly because of incompleteness.
        {
            if (mod == null)
            {
                Logger.Warn("One module from  " + BundleSlug + " is null");
                flag = false;
            }
            else if(names.Contains(mod.Slug))
            {
                Debug.LogError("Module Bundle " + bundleSlug + " contains a duplicate Module " + mod.Slug);
                flag = false;
                // The first module with a given slug is kept, and later ones are dropped from the
                // bundle.
                Modules.Remove(mod);
            }
            else
            {
                names.Add(mod.Slug);
            }
        }

        // Runs after names is complete, so a dependency listed later in the bundle still counts.
        // Null entries only clear the flag.
        foreach (var mod in Modules)
        {
            if (mod == null)
                flag = false;

            else if (mod.GetDependenciesSlugs() != null)
            {
                foreach (var type in mod.GetDependenciesSlugs())
                {
                    if (!names.Contains(type.Name))
                    {
                        Debug.LogError("Module Bundle " + bundleSlug + " must contain the module " + type.Name + " because  " + mod.Slug + " needs it");
                        flag = false;
                    }
                }
            }
        }

        // False if any entry is null, duplicated or missing a dependency. Every problem is logged
        // before returning.
        return flag;
    }
}
