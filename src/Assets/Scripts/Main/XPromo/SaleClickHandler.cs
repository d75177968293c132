/*
 * Runs the normal promo click, then, inside a sale modal, buys the package unless the clicked zone
 * is set to close the modal.
 */
using Jalbelio.Events;
using UnityEngine;
using CrossPromo;

public class SaleClickHandler : XPromoClickHandler
{
	public SaleClickHandler ()
	{
	}

	protected override void XpromoClicked ()
	{
		base.XpromoClicked ();
		SaleInterstitialModal sim = GetComponentInParent<SaleInterstitialModal>();
		if(sim != null) {
			if(zone == null || 
			   (zone != null && !zone.closeModal)) {
				sim.BuyPackage();
			}
		}
	}
}
