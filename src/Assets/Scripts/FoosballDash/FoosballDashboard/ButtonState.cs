namespace Jalbelio.MHInput
{
	/// <summary>
	/// What a button press turned into: a short tap (OnClick), a long hold (OnLongClick), and, after either,
	/// the release (OnRelease).
	/// </summary>
	public enum ButtonState
	{
		OnClick,
		OnLongClick,
		OnRelease
	}
}
