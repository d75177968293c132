using System;
using System.Collections.Generic;
using System.Linq;
using Jalbelio.Framework.Modules;
using UnityEngine;


/// <summary>
/// The basic building block of the module manager. To add something to the module manager, someone must inherit from this. A MHModule
/// holds all MHModuleProperties that will then be published to the users.
/// </summary>
[Serializable]
public abstract class MHModule : ConfigBase
{
	#region fields

	public const string KEY_ENABLED = "ENABLED";

    [SerializeField]
    protected string description = "noname";

	/// <summary>
	/// Every module carries ENABLED, defaulting to "TRUE". GetAllProperties picks it up like any
	/// public property field.
	/// </summary>
	public MHModuleProperty enabled = new MHModuleProperty(KEY_ENABLED, "TRUE");

	/// <summary>
	/// Feature slug, is optional
	/// </summary>
	public string managerFeatureSlug;

	/// <summary>
	/// Skin resource slug, also optional
	/// </summary>
	public string managerResourceSlug;

    //cached
    private List<MHModuleProperty> allProperties;

	#endregion





	#region properties

	public virtual string Slug
	{
		// Dependency checks compare Slug with Type.Name, so an override must still equal the class
		// name for dependents to find it.
		get { return this.GetType().Name; }
	}

	public string Description
	{
		get {
			return description;
		}
		set {
			RejectChange();
			description = value;
		}
	}

	#endregion





	#region methods

	public string GetSplitTestKeyFor(MHModuleProperty property)
	{
		return GetSplitTestKeyFor(property.Name);
	}

	public string GetSplitTestKeyFor(string propertyName)
	{
		// "IAPModule" with property "Is Disabled" gives "iapmodule_is_disabled", the form
		// MHModuleManager parses.
		return GetType().Name.ToLower() + "_" + propertyName.ToLower().Replace(" ", "_");
	}

	public List<MHModuleProperty> GetAllProperties()
	{
		// In the editor the list is rebuilt on every call so edits show up; in a player it is
		// built once. Only fields declared exactly as MHModuleProperty are collected.
		if (allProperties == null || Application.isEditor) 
		{
            allProperties = new List<MHModuleProperty>();
            foreach (var val in GetType().GetFields())
			{
			    try
			    {
                    if (val.FieldType == typeof(MHModuleProperty))
                    {
                        allProperties.Add((MHModuleProperty)val.GetValue(this));
                    }
			    }
			    catch (Exception exp)
			    {
			        Debug.LogException(exp);
			    }
			}
		}

		return allProperties;
	}


	public MHModuleProperty GetPropertyByName(string name)
	{
		foreach (var p in GetAllProperties())
		{
			// Exact, case-sensitive match, unlike the lowercased split-test lookup.
			if (p.Name == name)
				return p;
		}

		return null;
	}

	public virtual void AtStartApp()
	{
	}

    /// <summary>
    /// Permits configuration checks as if a Module depends strictly on another module.
    /// </summary>
    public virtual List<Type> GetDependenciesSlugs()
    {
        return null;
    }

	#endregion
}
