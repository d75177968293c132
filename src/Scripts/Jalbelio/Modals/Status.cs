namespace Jalbelio.Modals
{
	/// <summary>
	/// Where a modal is in its life: entering, shown, exiting, hidden.
	/// </summary>
	public enum Status
	{
		Enter,
		Visible,
		Exit,
		Hidden
	}
}
