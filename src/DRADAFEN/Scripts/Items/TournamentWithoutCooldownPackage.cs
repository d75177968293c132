/*
 * Builds an offer holding one TournamentWithoutCooldownProduct, parsed from the
 * underscore-separated sku; no price token is read.
 */
using System;
using UnityEngine;
using System.Collections.Generic;


using Jalbelio.Currencies;


namespace DRADAFEN {
	public class TournamentWithoutCooldownPackage : CurrencyPackage {
		
		public const int SKU_INDEX_QUANTITY = 0;

		public const char SKU_SEPARATOR = '_';

		public TournamentWithoutCooldownPackage (string sku,
							PayingStatus target,
							OfferType type,
							List<ShopType> list,
							bool isFree = false,
							IEnumerable<TagType> tags = null ) : base(sku, target, type, list, isFree, tags) {

			this.currencyType = CurrencyName.TournamentWithoutCooldown;
		}

		public override void ParseSku ()
		{
			if (string.IsNullOrEmpty (sku)) {
				return;
			}
				
			string[] tokens = sku.Split (SKU_SEPARATOR);

			// priceSku stays 0, so PackageComparer puts this package ahead of every priced
			// non-piggy package, and HasAnyProductValidForDolphinUpgrade is false for it.
			this.products = new List<IAPProduct> ();
			TournamentWithoutCooldownProduct product;
			if (TournamentWithoutCooldownProduct.TryParse (this.sku, tokens, out product)) {
				this.products.Add (product);
			}
		}
	}
}
