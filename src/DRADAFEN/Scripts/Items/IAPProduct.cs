/*
 * Base for anything a package grants: a currency kind, a name and an integer quantity, with
 * Consume left to subclasses to apply a purchase result.
 */
using Jalbelio.Base;
using Jalbelio.Currencies;
using System;

namespace DRADAFEN {

	public abstract class IAPProduct : MHObject
	{
		protected CurrencyName currencyName;

		protected String name;

		protected int quantity;

		public IAPProduct (String name = "")
		{
			this.name = name;
		}

		public int GetQuantity ()
		{
			return quantity;
		}

		public string GetName ()
		{
			return this.name;
		}

		public CurrencyName GetCurrencyName ()
		{
			return this.currencyName;
		}

		public override string ToString ()
		{
			// Example: a coin product with quantity 500 prints as "[Coins] 500".
			return "[" + this.currencyName + "] " + this.quantity;
		}

		public abstract void Consume (PurchaseResult purchaseResult);
	}
}
