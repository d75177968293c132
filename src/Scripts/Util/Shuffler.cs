using System.Collections.Generic;

/// <summary>
/// Shuffles a list in place (Fisher-Yates); the same seed gives the same order.
/// </summary>
public class Shuffler<T>
{
	public void ShuffleList(List<T> list, int seed)
	{
		var random = new System.Random(seed);
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = random.Next(i + 1);
			T swap = list[i];
			list[i] = list[j];
			list[j] = swap;
		}
	}
}
