namespace Jalbelio.Tower {
	/// <summary>
	/// The furniture slots of a tower floor: a TowerContainerSlot in a layout names one,
	/// a TowerContainerInsertable (an item of a collection) lists those it fits in.
	/// The slot label is the lower-case name.
	/// </summary>
	public enum Container {
		Wall,
		WallLeft,
		WallRight,
		Window,
		Ceiling,
		Lamp,
		Floor,
		Carpet,
		Table,
		Chair,
		Sofa,
		Bed,
		Shelf,
		Plant,
		Picture,
		Decoration
	}
}
