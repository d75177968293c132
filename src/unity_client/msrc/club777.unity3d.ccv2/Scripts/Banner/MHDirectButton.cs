/*
 * Direct-button entry, shown when it is inside its date window and its condition tree passes.
 * There is no version or download check.
 */
namespace CrossPromo
{
	using System;

	public class MHDirectButton : Banner
	{
	    public MHDirectButton()
	    {}

		public override bool CanShow(MHBannerVersion.Orientation orientation)
		{
			try
			{
				// The condition is only evaluated when the entry has not expired; exceptions are
				// logged and give false.
				return !this.IsExpired() && this.condition.IsValid();
			}
			catch(Exception e)
			{
				Logger.Info ("MHXP: " + e.Message);
			}

			return false;
		}
	}
}
