using System;

/// <summary>
/// Names one resource of a feature: the feature's inventory (featureSlug), the resource in a skin of it
/// (resourceSlug) and the skin (skinSlug, null for the first skin). Or, instead, an object already at hand
/// (directReference). Two slugs naming the same resource are equal.
/// </summary>
[Serializable]
public class FeatureSkinElementSlugs
{
	public string featureSlug;
	public string resourceSlug;
	public string skinSlug;
	public UnityEngine.Object directReference;

	public FeatureSkinElementSlugs()
	{
	}

	public FeatureSkinElementSlugs(string featureSlug)
	{
		this.featureSlug = featureSlug;
	}

	public FeatureSkinElementSlugs(string featureSlug, string resourceSlug, string skinSlug = null)
	{
		this.featureSlug = featureSlug;
		this.resourceSlug = resourceSlug;
		this.skinSlug = skinSlug;
	}

	public FeatureSkinElementSlugs(UnityEngine.Object directReference)
	{
		this.directReference = directReference;
	}

	public override bool Equals(object obj)
	{
		FeatureSkinElementSlugs other = obj as FeatureSkinElementSlugs;
		if ((object)other == null)
		{
			return false;
		}

		// directReference is compared by reference, not with Unity's ==, so a destroyed object
		// still equals only itself. Slugs are compared with string ==, case-sensitive.
		return ReferenceEquals(directReference, other.directReference)
			&& featureSlug == other.featureSlug
			&& resourceSlug == other.resourceSlug
			&& skinSlug == other.skinSlug;
	}

	/// <summary>
	/// The hash uses the same four fields as Equals, so equal values hash alike. unchecked lets the
	/// multiplications wrap instead of throwing in a checked build.
	/// </summary>
	public override int GetHashCode()
	{
		unchecked
		{
			int hash = 17;
			hash = hash * 31 + (ReferenceEquals(directReference, null) ? 0 : directReference.GetHashCode());
			hash = hash * 31 + (featureSlug == null ? 0 : featureSlug.GetHashCode());
			hash = hash * 31 + (resourceSlug == null ? 0 : resourceSlug.GetHashCode());
			hash = hash * 31 + (skinSlug == null ? 0 : skinSlug.GetHashCode());
			return hash;
		}
	}

	public static bool operator ==(FeatureSkinElementSlugs a, FeatureSkinElementSlugs b)
	{
		if (ReferenceEquals(a, b))
		{
			return true;
		}

		// The casts to object keep these null checks from calling this operator again.
		if ((object)a == null || (object)b == null)
		{
			return false;
		}

		return a.Equals(b);
	}

	public static bool operator !=(FeatureSkinElementSlugs a, FeatureSkinElementSlugs b)
	{
		return !(a == b);
	}

	public override string ToString()
	{
		// A direct reference wins over the slugs in the text.
		if (!ReferenceEquals(directReference, null))
		{
			return "[direct " + directReference.name + "]";
		}

		// For example, ("cards", "back") gives [cards/back], and with skin "gold" it gives
		// [cards/back/gold].
		return "[" + featureSlug + "/" + resourceSlug + (skinSlug != null ? "/" + skinSlug : "") + "]";
	}
}
