/*
 * At app start, creates the cross-promo manager, whose constructor configures the cross-promo SDK
 * and waits for its providers, plus a referral tracker, and keeps both in fields.
 */
using UnityEngine;

using RenlaLor = CrossPromo.RenlaLor;

public class CrossPromoMHModule : MHModule
{
	RenlaLorManager xPromoManager;
	ReferralTracker referralTracker;

	public override void AtStartApp ()
	{
		xPromoManager = new RenlaLorManager ();
		if (xPromoManager == null)
        {
			throw new UnityException ("Could not create RenlaLorManager!");
		}
		referralTracker = new ReferralTracker ();
		if (referralTracker == null)
        {
			throw new UnityException ("Could not create ReferralTracker!");
		}
    }
}
