namespace Jalbelio.Modals
{
	/// <summary>
	/// The background drawn under a modal's content: none, or the options' backgroundImage.
	/// </summary>
	public enum BackgroundType
	{
		None,
		Image
	}
}
