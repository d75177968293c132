/// <summary>
/// The list of packages inside a shop modal.
/// </summary>
public interface IShopListVM
{
	/// <summary>
	/// The shop modal hands its ShopModel to the list here.
	/// </summary>
	void AttachModel(ShopModel model);
}
