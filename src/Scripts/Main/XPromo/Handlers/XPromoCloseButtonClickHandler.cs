/*
 * Close button for cross-promo slots that replaces the normal click. When the zone closes modals
 * and there is no enclosing interstitial, it detaches the enclosing slot by its first label and
 * then calls onClose.
 */
using CrossPromo;
using Jalbelio.Events;
using UnityEngine;

namespace CrossPromo
{
	public class XPromoCloseButtonClickHandler : XPromoClickHandler
	{
		public XPromoCloseButtonClickHandler ()
		{
		}

		protected override void XpromoClicked ()
		{
			if(zone != null && zone.closeModal) {
				XPromoInterstitialModal hv = GetComponentInParent<XPromoInterstitialModal>();
			 	if(hv == null) {
					XPromoSlot xps = GetComponentInParent<XPromoSlot>();
					if(xps != null) {
						EventBus.Instance.Publish(new SlotChannel.DetachPrefab(xps.labels[0]));
						if(callbacks != null && callbacks.onClose != null) {
							callbacks.onClose(banner, version, zone);
						}
					}
				}
			}
		}
	}
}
