/*
 * Placeholder entry that can always be shown.
 */
namespace CrossPromo
{
	public class MHEmptyBanner : Banner {
		public MHEmptyBanner () { }

	    /// <summary>
	    /// Ignores orientation, the date window and the condition.
	    /// </summary>
	    public override bool CanShow(MHBannerVersion.Orientation orientation)
		{
			return true;
		}
	}
}
