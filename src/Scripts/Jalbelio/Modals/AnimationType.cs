namespace Jalbelio.Modals
{
	/// <summary>
	/// How a modal's content comes in or goes out (None: at once).
	/// </summary>
	public enum AnimationType
	{
		None,
		FadeIn,
		FadeOut,
		LeftToRight,
		RightToLeft,
		BottomToTop,
		TopToBottom,
		Grow,
		Shrink
	}
}
