namespace HintPowerUp
{
	/// <summary>
	/// The hint button's state: Off while cards fly home, WillSurprise when the hint would only draw or reset the deck,
	/// Available when it shows a card move or magic, Disabled when there is no hint, Lighted when it is highlighted.
	/// </summary>
	public enum HintState
	{
		Off,
		WillSurprise,
		Available,
		Disabled,
		Lighted
	}
}
