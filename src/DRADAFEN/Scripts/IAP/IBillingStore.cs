using System;

namespace DRADAFEN
{
	/// <summary>
	/// The device store the IAP layer buys through. done(paid, receipt) is called once the store answered.
	/// </summary>
	public interface IBillingStore
	{
		/// <summary>
		/// IAPLayer reads paid false as canceled, and paid with an empty receipt as not valid.
		/// </summary>
		void Purchase(string sku, Action<bool, string> done);
	}
}
