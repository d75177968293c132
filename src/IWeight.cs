/// <summary>
/// Something picked at random by weight (tower layouts, collections, palettes).
/// </summary>
public interface IWeight {
	/// <summary>
	/// The weight used when picking one implementer at random.
	/// </summary>
	int GetWeight();
	void SetWeight(int newValue);
}
