using Jalbelio.Base;
using UnityEngine;

/// <summary>
/// The balances shown on top of a modal (shop, leaderboard, quests, tree...). The modal hands it its context.
/// </summary>
public class BalanceHolder : MHMonoBehaviour
{
	public bool autoScaling = true;

	public void AddComponentsInHolders(GameObject parentModal, ShopModel shopModel = null, bool infoBubbleEnabled = false, MHMonoBehaviour otherModal = null)
	{
	}

	/// <summary>
	/// Without auto scaling the holder keeps the fixed scale given.
	/// </summary>
	public void SetAdditionalOptions(bool autoScaling, int fixedScale = 1)
	{
		// Stored in both cases; with auto scaling on, the current scale is left as it is.
		this.autoScaling = autoScaling;
		if (!autoScaling)
		{
			// Zero or negative scales are raised to 1, so a fixed scale never collapses or mirrors
			// the holder.
			transform.localScale = Vector3.one * Mathf.Max(1, fixedScale);
		}
	}
}
