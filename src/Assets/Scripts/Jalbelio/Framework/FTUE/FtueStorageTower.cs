namespace Jalbelio.Framework.FTUE
{
	/// <summary>
	/// The tower's FTUE progress: the same steps as the mobile one, but the tower has no practice game.
	/// </summary>
	public class FtueStorageTower : FtueStorageDefaultMobile
	{
		public FtueStorageTower() : base()
		{
		}

		public override bool IsPracticeGame()
		{
			return false;
		}
	}
}
