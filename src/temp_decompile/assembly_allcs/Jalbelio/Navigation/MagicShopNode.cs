/*
 * Navigation node that opens one of four magic shop modals. Attach takes the shop type from args
 * cast to ShopType, or, when args is null, from the shop manager the constructor receives through
 * a provider event. If neither yields a type, defaultShop is kept. GetResourcePaths lists the
 * prefabs these modals and the product list need, adding the daily-free element only while that
 * feature is active.
 */
using AlraVex;
using Jalbelio.ResourceLoading;
using System;
using System.Collections.Generic;

namespace Jalbelio.Navigation
{
	public class MagicShopNode : Node
	{
		private IShopManager shopManager;

		/// <summary>
		/// Always valid; the shop is chosen in Attach.
		/// </summary>
		public override bool IsValid(object args)
		{
			return true;
		}

		public override void Attach(MHScreen screen, object args)
		{
			DRADAFEN.ShopType shopType = DRADAFEN.ShopType.defaultShop;
			// A null args means no forced shop, so the manager decides. Without a manager the
			// error is logged and defaultShop is kept.
			if (args == null)
			{
				if (shopManager == null)
				{
					Logger.Error("MagicShopNode - ShopManager NOT received");
				}
				else
				{
					shopType = shopManager.GetValidShopToOpen();
				}
			}
			else
			{
				try
				{
					// This is an unboxing cast, so an args value that doesn't unbox to ShopType
					// throws. The exception is caught and logged, and shopType stays defaultShop.
					shopType = (DRADAFEN.ShopType)args;
					Logger.Info("MagicShopNode : force open " + shopType.ToString());
				}
				catch (Exception ex)
				{
					Logger.Warn("Magic shop node args was not null but could not cast to ShopType! " + ex.Message);
				}
			}
			// A ShopType without a case here attaches no modal.
			switch (shopType)
			{
			case DRADAFEN.ShopType.welcomeShop:
				AttachModalWithCallback(GetResourceSlug("WelcomePackagePrefab", null), screen);
				break;
			case DRADAFEN.ShopType.zeroShop:
				AttachModalWithCallback(GetResourceSlug("ZeroMagicShopPrefab", null), screen);
				break;
			case DRADAFEN.ShopType.defaultShop:
				AttachModalWithCallback(GetResourceSlug("DefaultMagicShop", null), screen);
				break;
			case DRADAFEN.ShopType.narrowLoss:
				AttachModalWithCallback(GetResourceSlug("NarrowLossShop", null), screen);
				break;
			}
		}

		public override void Deattach(MHScreen screen, object args)
		{
		}

		public override NodeResources GetResourcePaths()
		{
			List<ResourceOptions> options = new List<ResourceOptions>();
			options.Add(new ResourceOptions(GetResourceSlug("WelcomePackagePrefab", null), ResourceType.Required, 1));
			options.Add(new ResourceOptions(GetResourceSlug("ZeroMagicShopPrefab", null), ResourceType.Required, 1));
			options.Add(new ResourceOptions(GetResourceSlug("DefaultMagicShop", null), ResourceType.Required, 1));
			options.Add(new ResourceOptions(GetResourceSlug("NarrowLossShop", null), ResourceType.Required, 1));
			options.Add(new ResourceOptions(GetResourceSlug("MagicBalancePrefab", null), ResourceType.Required, 1));
			options.Add(new ResourceOptions(GetResourceSlug("ShopProductsListViewPrefab", null), ResourceType.Required, 1));
			options.Add(new ResourceOptions(GetResourceSlug("ShopProductPrefab", null), ResourceType.Pooled, 6));
			options.Add(new ResourceOptions(GetResourceSlug("MagicIconAnimated", null), ResourceType.Required, 1));
			List<ResourceOptions> resources = options;
			// Both checks fetch the module, and the daily-free element is added only when the
			// module exists and reports free daily active.
			if ((UnityEngine.Object)Base.MHObject.GetMHModule<MagicMHModule>() != (UnityEngine.Object)null && Base.MHObject.GetMHModule<MagicMHModule>().IsFreeDailyActive())
			{
				resources.Add(new ResourceOptions(new FeatureSkinElementSlugs("DailyFreeInShop", "DailyFreePrefab", (string)null), ResourceType.Pooled, 2));
			}
			return new NodeResources(resources);
		}

		public override string GetFeatureSlug()
		{
			return "ShopModals";
		}

		public MagicShopNode()
		{
			// Until the provider request delivers the manager, shopManager stays null and a
			// null-args Attach falls back to defaultShop.
			Events.EventBus.Instance.AddListener<Events.StickyChannel.ProviderRequestAsync<IShopManager>>(this, (Events.EventBus.EventDelegate<Events.StickyChannel.ProviderRequestAsync<IShopManager>>)delegate(Events.StickyChannel.ProviderRequestAsync<IShopManager> ev)
			{
				shopManager = ev.instance;
			});
		}
	}
}
