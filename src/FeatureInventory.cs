using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What a feature has in the build: its skins, each with its resources.
/// One asset per feature at Resources/&lt;buildFolderResources&gt;/&lt;feature slug&gt;:
/// {"type": "FeatureInventory", "slug": "...", "skins": [ FeatureSkinInventory... ]}.
/// </summary>
public class FeatureInventory : ScriptableObject
{
	/// <summary>
	/// This is the folder under Resources that holds one inventory asset per feature.
	/// </summary>
	public static string buildFolderResources = "Features";

	[SerializeField] protected string slug;
	[SerializeField] protected List<FeatureSkinInventory> skins = new List<FeatureSkinInventory>();

	/// <summary>
	/// The feature's slug; the asset's name when the asset does not give one.
	/// </summary>
	public string Slug
	{
		get { return string.IsNullOrEmpty(slug) ? name : slug; }
	}

	public List<FeatureSkinInventory> Skins
	{
		get { return skins; }
	}

	/// <summary>
	/// The skin with this slug, null if the feature has no such skin.
	/// </summary>
	public FeatureSkinInventory GetSkin(string skinSlug)
	{
		if (skins == null)
		{
			return null;
		}

		// Null entries are skipped and the first matching slug wins. A null skinSlug matches only
		// a skin whose slug is null.
		foreach (FeatureSkinInventory skin in skins)
		{
			if (skin != null && skin.slug == skinSlug)
			{
				return skin;
			}
		}

		return null;
	}

	/// <summary>
	/// The resource with this slug in the feature's first skin.
	/// </summary>
	public Object GetResourceReferenceFromFirstSkin(string resourceSlug)
	{
		// This returns null for a missing or empty list or a null first skin. It never falls back
		// to the other skins.
		if (skins == null || skins.Count == 0 || skins[0] == null)
		{
			return null;
		}

		return skins[0].GetResourceReference(resourceSlug);
	}
}
