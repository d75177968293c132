namespace Jalbelio.Framework.FTUE
{
	/// <summary>
	/// Instant solitaire's FTUE progress: the mobile steps, practice game included (GameInstantSolitaire
	/// reads it as a FtueStorageDefaultMobile).
	/// </summary>
	public class FtueStorageInstantSolitaire : FtueStorageDefaultMobile
	{
		public FtueStorageInstantSolitaire() : base()
		{
		}
	}
}
