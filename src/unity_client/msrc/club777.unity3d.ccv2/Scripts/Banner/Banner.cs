/*
 * Base type shared by every cross-promo and ad entry. It holds the server-supplied fields (type,
 * chance, date window, slug, condition, store identifiers) and the date-window check that
 * subclasses call from their CanShow.
 */
using Jalbelio.Base;

/// <summary>
/// Each subclass decides in CanShow whether it can be displayed for an orientation; the condition
/// field is the root of the targeting tree that most of them evaluate.
/// </summary>
public abstract class Banner : MHObject
{
	public CrossPromo.MHxPromo.Type type;
	public int chance;
	/// <summary>
	/// Start of the display window, in the same units as DateTimeUtil.GetUnixTimestamp; 0 or less
	/// turns the window off.
	/// </summary>
	public long dateStart;
	public long dateEnd;

	public abstract bool CanShow(CrossPromo.MHBannerVersion.Orientation orientation);

	public string slug = string.Empty;
	/// <summary>
	/// Defaults to an empty Condition, whose type is OPERATOR with no children, so IsValid returns
	/// false until a real tree is assigned.
	/// </summary>
	public CrossPromo.Condition condition = new CrossPromo.Condition();
	public string url = string.Empty;
	public string ios_app_id = string.Empty;
	public string bundle_id = string.Empty;

	protected Banner(){}

	/// <summary>
	/// The window only applies when both bounds are positive, and both ends are inclusive. With
	/// dateStart 1000 and dateEnd 2000, a timestamp of 2000 is not expired but 2001 is; if either
	/// bound is 0, the entry never expires.
	/// </summary>
	protected bool IsExpired()
	{
		var unixTimestamp = DateTimeUtil.GetUnixTimestamp();

		if(dateStart > 0 && dateEnd > 0){
			if (unixTimestamp < dateStart || unixTimestamp > dateEnd) {
				return true;
			}
		}

		return false;
	}
}
