namespace DRADAFEN
{
	/// <summary>
	/// How a purchase ended: paid and validated (success), paid but the receipt did not validate (notValid),
	/// given without the store (skippedFlow: free packages, rewarded ads), cancelled by the player, or failed.
	/// </summary>
	public enum PurchaseResult
	{
		success,
		notValid,
		skippedFlow,
		canceled,
		failed
	}
}
