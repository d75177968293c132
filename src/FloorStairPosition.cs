namespace Jalbelio.Tower {
	/// <summary>
	/// Where the stairs of a tower floor layout are; a floor layout is picked so that
	/// it continues the stairs of the floor below (see TowerManagerOffice).
	/// </summary>
	public enum FloorStairPosition {
		None,
		Left,
		Middle,
		Right
	}
}
