using Jalbelio.Base;

/// <summary>
/// Where the piggy bank balance and the number of piggy bank purchases are kept; announced as a sticky provider by the implementation.
/// </summary>
public abstract class PiggyBankStorageBase : MHObject
{
	public abstract int PiggyBankQuantity { get; set; }

	/// <summary>
	/// Number of piggy bank purchases made so far.
	/// </summary>
	public abstract int PiggyBankPurchaseNumber { get; set; }
}
