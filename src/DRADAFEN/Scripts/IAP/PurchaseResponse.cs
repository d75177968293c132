/*
 * IAPLayer builds one per purchase from the store's callback, or a canceled, unpaid one when no
 * store is set.
 */
namespace DRADAFEN
{
	/// <summary>
	/// What the store answered for a purchase.
	/// </summary>
	public class PurchaseResponse
	{
		public string sku { get; private set; }
		public bool paid { get; private set; }
		/// <summary>
		/// Null when no store is set; a paid purchase with a null or empty receipt ends notValid.
		/// </summary>
		public string receipt { get; private set; }

		public PurchaseResponse(string sku, bool paid, string receipt)
		{
			this.sku = sku;
			this.paid = paid;
			this.receipt = receipt;
		}

		public override string ToString()
		{
			return string.Format("[PurchaseResponse: sku={0}, paid={1}, receipt={2}]", sku, paid, receipt);
		}
	}
}
