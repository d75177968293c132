namespace Jalbelio.Framework.FTUE
{
	/// <summary>
	/// What happened in a first game that the tutorial reacts to.
	/// </summary>
	public enum FtueV2EventType
	{
		Foundation,
		MoveKing,
		Magic,
		Undo
	}
}
