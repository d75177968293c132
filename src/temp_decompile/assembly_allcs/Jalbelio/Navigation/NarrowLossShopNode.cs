/*
 * Navigation node that decides whether the narrow loss shop should appear, then attaches it at
 * most once per tournament round. IsValid rejects a node already opened and accepts a forced true
 * args. It rejects a user holding any magic, and otherwise accepts only a lost result whose point
 * gap is at most maxPointDifference. Attach marks the node opened and listens for the next round
 * start to clear that mark.
 */
using Jalbelio.Currencies;
using static Jalbelio.Currencies.CurrenciesChannel;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.ResourceLoading;
using AlraVex;
using UnityEngine;

namespace Jalbelio.Navigation
{
	public class NarrowLossShopNode : Node
	{
		/// <summary>
		/// Inclusive limit: with 3, any loss gap up to 3 qualifies and a gap of 4 doesn't.
		/// </summary>
		public static int maxPointDifference = 3;

		private bool alreadyOpened = false;

		private BaseTournamentManager tm;

		public override bool IsValid(object args)
		{
			if (alreadyOpened)
			{
				return false;
			}
			// Only a boxed true forces opening; false or any other args falls through to the
			// normal checks.
			if (args is bool && (bool)args)
			{
				return true;
			}
			int userMagic = 0;
			// userMagic is read right after Publish, so it relies on the callback running during
			// Publish. If it doesn't run, userMagic stays 0 and this check passes.
			EventBus.Instance.Publish(new GetAvailableCurrency<Currency.Magic>(new UserAvailableCurrency(delegate(int magic)
			{
				userMagic = magic;
			})));
			if (userMagic > 0)
			{
				return false;
			}
			bool shouldOpen = false;
			if (tm == null)
			{
				Debug.LogError((object)"NarrowLossShopNode does not have TournamentManager");
			}
			else
			{
				EndGameResult eg = (EndGameResult)(object)tm.GetGameResult();
				if (eg == null)
				{
					Logger.Warn("Trying to shop narrow loss shop from outside a tournament!");
					shouldOpen = false;
				}
				else if (eg.GetResult() == ResultType.Lost && eg.GetLossPointDifference() <= maxPointDifference)
				{
					shouldOpen = true;
				}
			}
			Logger.Info("NLS : Should open narrow loss shop " + shouldOpen);
			return shouldOpen;
		}

		public override void Attach(MHScreen screen, object args)
		{
			ignoreEnterTransition = true;
			ignoreExitTransition = true;
			// Without this round-start listener, alreadyOpened would stay true and IsValid would
			// keep returning false.
			AddListeneres();
			alreadyOpened = true;
			AttachModalWithCallback(GetResourceSlug("NarrowLossShop", null), screen);
		}

		public override void Deattach(MHScreen screen, object args)
		{
		}

		public override NodeResources GetResourcePaths()
		{
			return new NodeResources(new System.Collections.Generic.List<ResourceOptions> { new ResourceOptions(GetResourceSlug("NarrowLossShop", null), ResourceType.Required, 1) });
		}

		public override string GetFeatureSlug()
		{
			return "ShopModals";
		}

		public NarrowLossShopNode()
		{
			// tm stays null until the provider request delivers it, and IsValid then logs an error
			// and returns false.
			Events.EventBus.Instance.AddListener<Events.StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, (EventBus.EventDelegate<Events.StickyChannel.ProviderRequestAsync<BaseTournamentManager>>)delegate(Events.StickyChannel.ProviderRequestAsync<BaseTournamentManager> ev)
			{
				tm = ev.instance;
			});
		}

		private void AddListeneres()
		{
			Events.EventBus.Instance.AddListener<NavigationChannelTournament.TournamentRoundStart>(this, (EventBus.EventDelegate<NavigationChannelTournament.TournamentRoundStart>)delegate
			{
				alreadyOpened = false;
			});
		}
	}
}
