/*
 * Navigation node for the rate-us modal. IsValid decides whether the modal may open, Attach opens
 * the "RateUs" resource as a modal, and Deattach does nothing.
 */
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.ResourceLoading;
using Jalbelio.Base;
using Jalbelio.Utils;
using AlraVex;
using Jalbelio.UI;
using UnityEngine;

namespace Jalbelio.Navigation
{
	/// <summary>
	/// Rate us modal is shown once after a win in a round above the configured one
	/// </summary>
	public class RateUsAfterWinNode : Node
	{
		public RateUsAfterWinNode () : base ()
		{
		}

		public override bool IsValid (object args)
		{
			// A bool argument overrides every other check.
			if (args is bool) {
				return (bool)args;
			}

			RateUsScreenMHModule rateUsModule = MHObject.GetMHModule<RateUsScreenMHModule> ();
			if (rateUsModule == null || !rateUsModule.enabled.AsBool) {
				return false;
			}

			bool isValid = true;
			// if win round is greater than show_after_round, show the modal
			EventBus.Instance.AddListener<ProviderRequestAsync<BaseTournamentManager>>(this, (ProviderRequestAsync<BaseTournamentManager> e) => {
				IEndGameResult gameResult = e.instance.GetGameResult();

				if(gameResult != null) {
					isValid = isValid &&  gameResult.IsAnyWin();
				}

				isValid = isValid && e.instance.GetCurrentTournamentModel().GetRoundNumber() > rateUsModule.show_after_round.AsInt;
			});

			// Even when every other check passes, a modal that was already shown makes the node
			// invalid.
			isValid = isValid && !RateHelper.WasRateModalShown ();

			return isValid;
		}

		public override void Attach (MHScreen screen, object args)
		{
			AttachModalWithCallback(GetResourceSlug("RateUs"), screen);
		}

		public override void Deattach (MHScreen screen, object args)
		{
		}

		public override string GetFeatureSlug ()
		{
			return "RateUsModal";
		}
	}
}
