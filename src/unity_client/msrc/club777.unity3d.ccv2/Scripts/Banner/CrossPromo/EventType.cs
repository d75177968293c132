namespace CrossPromo
{
	/// <summary>
	/// The kind of a cross-promo analytics event (XPromoChannel.LogEvent).
	/// </summary>
	public enum EventType
	{
		VIEW,
		CLICK,
		CLOSE,
		INSTALL,
		AD_VIEW,
		AD_CLICK,
		AD_CLOSE,
		AD_FAIL
	}
}
