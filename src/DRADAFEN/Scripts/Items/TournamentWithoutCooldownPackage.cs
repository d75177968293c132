using System;
using UnityEngine;
using System.Collections.Generic;

using LocaleID = Jalbelio.Logic.Text.LocaleID;

using Jalbelio.Currencies;

using ChestLoadModuleId = AlraVex.ChestLoadModuleId;

namespace DRADAFEN {
	public class TournamentWithoutCooldownPackage : CurrencyPackage {
		
		public const int SKU_INDEX_QUANTITY = 0;

		public const char SKU_SEPARATOR = '_';

		public override void ParseSku ()
		{
			if (string.IsNullOrEmpty (sku)) {
				return;
			}
				
			string[] tokens = sku.Split (SKU_SEPARATOR);

			this.products = new List<IAPProduct> ();
			TournamentWithoutCooldownProduct product;
			if (TournamentWithoutCooldownProduct.TryParse (this.sku, tokens, out product)) {
				this.products.Add (product);
			}
		}
	}
}
