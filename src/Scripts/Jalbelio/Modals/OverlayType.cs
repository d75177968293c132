namespace Jalbelio.Modals
{
	/// <summary>
	/// What lies behind a modal's content: nothing, or an overlay over the whole screen.
	/// </summary>
	public enum OverlayType
	{
		None,
		FullScreen
	}
}
