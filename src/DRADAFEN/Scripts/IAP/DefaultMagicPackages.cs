using System;
using System.Collections.Generic;
using UnityEngine;

namespace DRADAFEN
{
	/// <summary>
	/// The catalog of packages the shops offer, built from skus:
	/// "{quantity}_magic_{price}[_time_{minutes}]", "{quantity}_diamonds_{price}", "{quantity}_coins_{price}",
	/// "{quantity}_twncd_{price}", "{purchaseNumber}_piggybank_{price}", and the free ones (their quantity comes from
	/// their cooldown or ad) "0_magic_0_free", "0_diamonds_0_free", "0_coins_0_free", "1_diamonds_0_free_ad".
	/// </summary>
	public class DefaultMagicPackages
	{
		public const char SKU_SEPARATOR = '_';

		/// <summary>
		/// The shops a regular (not sale) package is offered in.
		/// </summary>
		public static List<ShopType> StoreShops()
		{
			return new List<ShopType> { ShopType.defaultShop, ShopType.zeroShop, ShopType.newGameShop };
		}

		private static DefaultMagicPackages instance;

		public static DefaultMagicPackages Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new DefaultMagicPackages();
				}
				return instance;
			}
		}

		private readonly List<CurrencyPackage> packages = new List<CurrencyPackage>();

		/// <summary>
		/// Adds the package sku names (once per sku, target and offer) and returns it; null when the sku names no package.
		/// </summary>
		public CurrencyPackage AddPackage(string sku, PayingStatus target, OfferType offer, List<ShopType> shops)
		{
			if (string.IsNullOrEmpty(sku))
			{
				return null;
			}

			foreach (CurrencyPackage existing in packages)
			{
				if (existing.GetSku() == sku && existing.GetTargetUser() == target && existing.GetOfferType() == offer)
				{
					foreach (ShopType shop in shops)
					{
						if (!existing.GetShopType().Contains(shop))
						{
							existing.GetShopType().Add(shop);
						}
					}
					return existing;
				}
			}

			CurrencyPackage package = null;
			try
			{
				package = CreatePackage(sku, target, offer, new List<ShopType>(shops));
			}
			catch (Exception e)
			{
				Logger.Warn("DefaultMagicPackages: cannot add " + sku + ": " + e.Message);
			}

			if (package != null)
			{
				if (IAPLayer.Instance.GetState() == IAPLayer.IAPState.packagesLoaded)
				{
					IAPLayer.SetPrice(package);
				}
				packages.Add(package);
			}
			return package;
		}

		public List<CurrencyPackage> GetAllPackages()
		{
			return new List<CurrencyPackage>(packages);
		}

		/// <summary>
		/// The packages offered in shop with offer to players of status (a package targeted to any, or a shop for any player, matches every status).
		/// </summary>
		public List<CurrencyPackage> GetPackages(ShopType shop, OfferType offer, PayingStatus status)
		{
			List<CurrencyPackage> result = new List<CurrencyPackage>();
			foreach (CurrencyPackage package in packages)
			{
				if (!package.GetShopType().Contains(shop) || package.GetOfferType() != offer)
				{
					continue;
				}
				if (package.GetTargetUser() != PayingStatus.any && status != PayingStatus.any && package.GetTargetUser() != NormalizeStatus(status))
				{
					continue;
				}
				result.Add(package);
			}
			return result;
		}

		public CurrencyPackage GetPackage(string sku)
		{
			return packages.Find(p => p.GetSku() == sku);
		}

		public void Clear()
		{
			packages.Clear();
		}

		/// <summary>
		/// A player without data is offered what a non payer is.
		/// </summary>
		private static PayingStatus NormalizeStatus(PayingStatus status)
		{
			return status == PayingStatus.noData ? PayingStatus.nonPayer : status;
		}

		public static CurrencyPackage CreatePackage(string sku, PayingStatus target, OfferType offer, List<ShopType> shops)
		{
			string[] tokens = sku.ToLowerInvariant().Split(SKU_SEPARATOR);
			if (tokens.Length < 2)
			{
				throw new UnityException("Unknown package sku " + sku);
			}

			string currency = tokens[1];
			if (tokens.Length > 3 && tokens[3] == "free")
			{
				bool isAd = tokens.Length > 4 && tokens[4] == "ad";
				if (currency.StartsWith("magic"))
				{
					return new DailyFreeMagicPackage(sku, target, offer, shops);
				}
				if (currency.StartsWith("diamond"))
				{
					if (isAd)
					{
						return new RewardedAdDiamondPackage(sku, target, offer, shops);
					}
					return new DailyFreeDiamondPackage(sku, target, offer, shops);
				}
				if (currency.StartsWith("coin"))
				{
					return new DailyFreeCoinPackage(sku, target, offer, shops);
				}
				throw new UnityException("Unknown free package sku " + sku);
			}

			if (currency.StartsWith("magic"))
			{
				return new MagicPackage(sku, target, offer, shops);
			}
			if (currency.StartsWith("diamond"))
			{
				return new DiamondPackage(sku, target, offer, shops);
			}
			if (currency.StartsWith("coin"))
			{
				return new CoinPackage(sku, target, offer, shops);
			}
			if (currency.StartsWith("piggy"))
			{
				return new PiggyBankPackage(sku, target, offer, shops);
			}
			if (currency.StartsWith("twncd") || currency.StartsWith("tournament"))
			{
				return new TournamentWithoutCooldownPackage(sku, target, offer, shops);
			}
			throw new UnityException("Unknown package sku " + sku);
		}
	}
}
