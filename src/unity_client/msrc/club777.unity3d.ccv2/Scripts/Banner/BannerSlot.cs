/*
 * Scene slot for cross-promo content, with string forms of its promo type and placement zone that
 * let callers ask whether it shows the main sale or the sale offered after that sale is closed.
 */
using UnityEngine;

public class XPromoSlot : Slot
{
	/// <summary>
	/// Compared against the string form of MHxPromo.Type values, so it must hold exactly what
	/// ToString produces for them.
	/// </summary>
	[HideInInspector] public string typeString;
	[HideInInspector] public string placementZoneString;

	public XPromoSlot(){}

	/// <summary>
	/// Empty hook that subclasses override to build their banner.
	/// </summary>
	public virtual void SetupBanner() {}

	public bool IsSale() {
		return typeString == CrossPromo.MHxPromo.Type.MOBILE_SALE.ToString();
	}

	/// <summary>
	/// Requires both the MOBILE_SALE type and the INTERSTITIAL_AFTER_MAIN_SALE_CLOSED zone; a sale
	/// in any other zone returns false.
	/// </summary>
	public bool IsMissoutSale() {
		return IsSale() && placementZoneString == CrossPromo.MHxPromo.PlacementZone.INTERSTITIAL_AFTER_MAIN_SALE_CLOSED.ToString();
	}
}
