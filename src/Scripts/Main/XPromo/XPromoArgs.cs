/*
 * Arguments for opening a cross-promo modal, with a ToString that prints a missing type or zone as
 * null.
 */
using UnityEngine;
using Jalbelio.Base;

namespace CrossPromo
{
public class XPromoArgs : MHObject {
	public MHxPromo.Type type;
	public MHxPromo.PlacementZone placementZone;
	public bool fromFlow; // refers to open modal from UI click

	public override string ToString()
	{
		return string.Format(
			"[XPromoArgs] type:\"{0}\" zone:\"{1}\" fromFlow:{2} ",
			type == null ? "null" : type.ToString(),
			placementZone == null ? "null" : placementZone.ToString(),
			fromFlow.ToString()
			);
	}
}
}
