/*
 * Builds a magic offer from its sku. It reads the price from the third sku token and can produce
 * up to two products from the same tokens: a MagicProduct from the first token and an
 * InGameTimeProduct from the fifth.
 */
using System;
using UnityEngine;
using System.Collections.Generic;


using Jalbelio.Currencies;


namespace DRADAFEN {
	public class MagicPackage : CurrencyPackage {

		public const int SKU_INDEX_PRICE = 2;

		public const char SKU_SEPARATOR = '_';

		public MagicPackage (string sku,
							PayingStatus target,
							OfferType type,
							List<ShopType> list,
							bool isFree = false,
							IEnumerable<TagType> tags = null ) : base(sku, target, type, list, isFree, tags) {

			this.currencyType = CurrencyName.Magic;
		}

		public override void ParseSku ()
		{
			if (string.IsNullOrEmpty (sku))
				return;

			string[] tokens = sku.Split (SKU_SEPARATOR);

			int index = 0;
			foreach (string token in tokens)
			{
				switch (index)
				{
					case SKU_INDEX_PRICE:
						this.priceSku = float.Parse (token, System.Globalization.CultureInfo.InvariantCulture);
					break;
				};
				index++;
			}

			// The two parsers run independently: a three-token sku yields only the MagicProduct,
			// while "50_magic_1.99_time_30" yields 50 magic plus 30 of in-game time. Consume then
			// grants them in that order.
			this.products = new List<IAPProduct> ();
			MagicProduct magicProduct;
			if (MagicProduct.TryParse (sku, tokens, out magicProduct)) {
				this.products.Add (magicProduct);
			}

			InGameTimeProduct inGameTimeProduct;
			if (InGameTimeProduct.TryParse (this.sku, tokens, out inGameTimeProduct)) {
				this.products.Add (inGameTimeProduct);
			}
				
		}
	}
}
