/*
 * At app start, if this module is enabled, registers the shop packages in DefaultMagicPackages.
 * For each currency module present and enabled in the build, it adds that currency's daily free
 * sku (for magic and diamonds only when their module reports it active) and its configured paid
 * skus. It then adds extra_packages and creates the purchase manager and the shop manager named by
 * shop_manager. Last, it starts the IAP layer, which publishes InitReady from its init callback.
 * Every package is registered before that Init call.
 */
using System.Collections.Generic;
using Jalbelio.Framework.Modules;
using Jalbelio.Diamonds;
using Jalbelio.VersusSolitaire;
using AlraVex;
using DRADAFEN;

/// <summary>
/// In-app purchases: the packages the shops offer (comma separated skus, see DefaultMagicPackages) for each currency the
/// build keeps, the purchase manager, and the shop manager that picks the shop to open (magic, simple, diamonds or versus).
/// The store shops list the store and daily free packages; the welcome shop its one magic pack, the narrow loss shop
/// its magic and extra time pack.
/// </summary>
[System.Serializable]
public class IAPMHModule : MHModule
{
	/// <summary>
	/// Each property holds comma separated skus; every entry is trimmed and blank entries are
	/// skipped.
	/// </summary>
	public MHModuleProperty magic_packages = new MHModuleProperty("magic_packages", "5_magic_1.99,12_magic_3.99,30_magic_7.99,70_magic_14.99,150_magic_29.99");
	public MHModuleProperty coins_packages = new MHModuleProperty("coins_packages", "100_coins_0.99,300_coins_2.99,700_coins_5.99,1500_coins_9.99");
	public MHModuleProperty diamonds_packages = new MHModuleProperty("diamonds_packages", "20_diamonds_1.99,50_diamonds_3.99,120_diamonds_7.99,300_diamonds_14.99");
	public MHModuleProperty piggybank_packages = new MHModuleProperty("piggybank_packages", "1_piggybank_2.99,2_piggybank_4.99,3_piggybank_4.99");
	public MHModuleProperty welcome_package = new MHModuleProperty("welcome_package", "10_magic_0.99");
	/// <summary>
	/// This sku carries the optional time part after the price.
	/// </summary>
	public MHModuleProperty narrow_loss_package = new MHModuleProperty("narrow_loss_package", "3_magic_0.99_time_1");
	public MHModuleProperty extra_packages = new MHModuleProperty("extra_packages", "");
	public MHModuleProperty shop_manager = new MHModuleProperty("shop_manager", "magic");
	/// <summary>
	/// Read only when the diamonds shop manager is chosen, and passed to its constructor.
	/// </summary>
	public MHModuleProperty convert_during_round = new MHModuleProperty("convert_during_round", false);

	public const string DAILY_FREE_MAGIC_SKU = "0_magic_0_free";
	public const string DAILY_FREE_COINS_SKU = "0_coins_0_free";
	public const string DAILY_FREE_DIAMONDS_SKU = "0_diamonds_0_free";
	public const string REWARDED_AD_DIAMONDS_SKU = "1_diamonds_0_free_ad";

	public override void AtStartApp()
	{
		if (!enabled.AsBool)
		{
			return;
		}

		MagicMHModule magicModule = GetOtherModule<MagicMHModule>();
		if (magicModule != null && magicModule.enabled.AsBool)
		{
			if (magicModule.IsFreeDailyActive())
			{
				AddPackages(DAILY_FREE_MAGIC_SKU);
			}
			AddPackages(magic_packages.AsString);
			// The welcome and narrow loss skus go to their single shop instead of the store shops.
			// Adding a known sku again with the same target and offer only adds the new shop to
			// its list.
			AddPackages(welcome_package.AsString, ShopType.welcomeShop);
			AddPackages(narrow_loss_package.AsString, ShopType.narrowLoss);
		}

		CoinsMHModule coinsModule = GetOtherModule<CoinsMHModule>();
		if (coinsModule != null && coinsModule.enabled.AsBool)
		{
			AddPackages(DAILY_FREE_COINS_SKU);
			AddPackages(coins_packages.AsString);
		}

		DiamondsMHModule diamondsModule = GetOtherModule<DiamondsMHModule>();
		if (diamondsModule != null && diamondsModule.enabled.AsBool)
		{
			if (diamondsModule.IsFreeDailyActive())
			{
				AddPackages(DAILY_FREE_DIAMONDS_SKU);
			}
			AddPackages(diamonds_packages.AsString);
		}

		RewardedAdMHModule rewardedAdModule = GetOtherModule<RewardedAdMHModule>();
		if (rewardedAdModule != null && rewardedAdModule.enabled.AsBool)
		{
			AddPackages(REWARDED_AD_DIAMONDS_SKU);
		}

		PiggyBankMHModule piggyBankModule = GetOtherModule<PiggyBankMHModule>();
		if (piggyBankModule != null && piggyBankModule.enabled.AsBool)
		{
			AddPackages(piggybank_packages.AsString);
		}

		// Extra skus are added whichever modules are enabled; the empty default adds nothing
		// because blank entries are skipped.
		AddPackages(extra_packages.AsString);

		PurchaseManager purchaseManager = new PurchaseManager();
		purchaseManager.ToString();

		IShopManager shopManager;
		// Matching ignores case and surrounding spaces, so " Diamonds " picks the diamonds
		// manager; any other value falls back to the magic shop manager.
		switch (shop_manager.AsString.Trim().ToLowerInvariant())
		{
			case "simple":
				shopManager = new MagicSimpleShopManager();
				break;
			case "diamonds":
				shopManager = new DiamondShopManager(convert_during_round.AsBool);
				break;
			case "versus":
				shopManager = new VersusShopManager();
				break;
			default:
				shopManager = new MagicShopManager();
				break;
		}
		shopManager.ToString();

		IAPLayer.Instance.Init(() => {
			Jalbelio.Events.EventBus.Instance.Publish(new IAPChannel.InitReady());
		});
	}

	private static T GetOtherModule<T>() where T : MHModule
	{
		// Asks over the event bus for the module manager and returns null when no manager is
		// filled in, which the callers treat the same as a disabled module.
		MHModuleChannel.GetModuleManager getModuleManager = new MHModuleChannel.GetModuleManager();
		Jalbelio.Events.EventBus.Instance.Publish(getModuleManager);
		return getModuleManager.ModuleManager != null ? getModuleManager.ModuleManager.GetModuleFromBuild<T>() : null;
	}

	/// <summary>Adds the skus to the one shop given, else to the store shops.</summary>
	private void AddPackages(string skus, ShopType? shop = null)
	{
		foreach (string sku in skus.Split(','))
		{
			if (sku.Trim().Length > 0)
			{
				// Every package added here targets any paying status with no offer type, so
				// GetPackages matches it for every status. A sku naming no known currency is
				// logged and skipped by AddPackage.
				DefaultMagicPackages.Instance.AddPackage(sku.Trim(), PayingStatus.any, OfferType.none, shop.HasValue ? new List<ShopType> { shop.Value } : DefaultMagicPackages.StoreShops());
			}
		}
	}
}
