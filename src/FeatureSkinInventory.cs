using System;
using System.Collections.Generic;

/// <summary>
/// One skin of a feature: its resources, each under a slug.
/// In an asset: {"slug": "default", "resources": [{"slug": "modal", "resource": "Path/In/Resources"}]}.
/// </summary>
[Serializable]
public class FeatureSkinInventory
{
	[Serializable]
	public class Resource
	{
		public string slug;
		public UnityEngine.Object resource;
	}

	public string slug;
	public List<Resource> resources = new List<Resource>();

	public List<Resource> Resources
	{
		get { return resources; }
	}

	/// <summary>
	/// The resource under this slug in this skin, null if the skin has none.
	/// </summary>
	public UnityEngine.Object GetResourceReference(string resourceSlug)
	{
		if (resources == null)
		{
			return null;
		}

		// The first resource with a matching slug wins and null entries are skipped. The result is
		// also null when the match holds no object.
		foreach (Resource r in resources)
		{
			if (r != null && r.slug == resourceSlug)
			{
				return r.resource;
			}
		}

		return null;
	}
}
