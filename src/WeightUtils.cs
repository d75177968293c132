using System.Collections.Generic;

public static class WeightUtils {

	/// <summary>
	/// Picks one element with a chance proportional to its weight. The same seed and list give the same pick;
	/// seed 0 picks from a fresh random. Elements with a weight of 0 or less are never picked; null when nothing can be picked.
	/// </summary>
	public static IWeight GetRandomBasedOnWeight(List<IWeight> data, int seed) {
		if (data == null || data.Count == 0) {
			return null;
		}

		long total = 0;
		foreach (var item in data) {
			if (item != null && item.GetWeight() > 0) {
				total += item.GetWeight();
			}
		}
		if (total <= 0) {
			return null;
		}

		var random = seed == 0 ? new System.Random() : new System.Random(seed);
		long pick = (long)(random.NextDouble() * total);
		foreach (var item in data) {
			if (item == null || item.GetWeight() <= 0) {
				continue;
			}
			if (pick < item.GetWeight()) {
				return item;
			}
			pick -= item.GetWeight();
		}

		// rounding: the last element with a weight
		for (int i = data.Count - 1; i >= 0; i--) {
			if (data[i] != null && data[i].GetWeight() > 0) {
				return data[i];
			}
		}
		return null;
	}
}
