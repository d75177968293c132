/// <summary>
/// Something picked at random by weight (tower layouts, collections, palettes); a split test may override the weight
/// through the resource named GetSplitTestResourceNameWeight().
/// </summary>
public interface IWeight {
	int GetWeight();
	void SetWeight(int newValue);
	string GetSplitTestResourceNameWeight();
}
