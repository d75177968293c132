namespace Jalbelio.ResourceLoading
{
	/// <summary>
	/// How a node needs a resource: loaded before the node opens, loaded when first used, or loaded and pooled.
	/// </summary>
	public enum ResourceType
	{
		/// <summary>
		/// Required is value 0, so an unset ResourceType means Required.
		/// </summary>
		Required,
		Optional,
		Pooled
	}
}
