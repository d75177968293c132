/*
 * Sort order for shop packages: piggy bank packages come first, and within each group packages run
 * from lowest to highest sku price. Example: a 4.99 coin pack, a 9.99 piggy bank and a 1.99
 * diamond pack sort as the piggy bank, then 1.99, then 4.99.
 */
using System;
using UnityEngine;
using System.Collections.Generic;


using Jalbelio.Currencies;


namespace DRADAFEN {
	public class PackageComparer: IComparer<CurrencyPackage>
	{
		public PackageComparer () {
		}

		public int Compare (CurrencyPackage a, CurrencyPackage b)
		{	
			bool aIsPiggyBank = a is PiggyBankPackage;
			bool bIsPiggyBank = b is PiggyBankPackage;
		
			if (aIsPiggyBank && bIsPiggyBank) {
				return a.GetPriceSku ().CompareTo (b.GetPriceSku ());
			} else if (aIsPiggyBank) {
				return -1;
			} else if (bIsPiggyBank) {
				return 1;
			} else {
				return a.GetPriceSku().CompareTo ( b.GetPriceSku() );
			}
		}
	}
}
