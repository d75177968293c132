/*
 * Turns an array of module properties into an array of one plain type by reading each element's
 * typed accessor in order.
 */
using Jalbelio.Framework.Modules;


/// <summary>
/// Converts arrays of MHModuleProperties into arrays of plain values.
/// </summary>
public static class MHModuleExtensions
{
	public static string[] AsStringArray(this MHModuleProperty[] originalArray)
	{
		// Null in gives null out, and an empty array gives an empty array; a null element throws
		// NullReferenceException when its accessor is read.
		if (originalArray == null)
		{
			return null;
		}

		string[] result = new string[originalArray.Length];
		for (int i = 0; i < originalArray.Length; i++)
		{
			// Index i of the result always matches index i of the input, and the same pattern
			// repeats for the int, bool, float and double versions below.
			result[i] = originalArray[i].AsString;
		}
		return result;
	}

	public static int[] AsIntArray(this MHModuleProperty[] originalArray)
	{
		if (originalArray == null)
		{
			return null;
		}

		int[] result = new int[originalArray.Length];
		for (int i = 0; i < originalArray.Length; i++)
		{
			result[i] = originalArray[i].AsInt;
		}
		return result;
	}

	public static bool[] AsBoolArray(this MHModuleProperty[] originalArray)
	{
		if (originalArray == null)
		{
			return null;
		}

		bool[] result = new bool[originalArray.Length];
		for (int i = 0; i < originalArray.Length; i++)
		{
			result[i] = originalArray[i].AsBool;
		}
		return result;
	}

	public static float[] AsFloatArray(this MHModuleProperty[] originalArray)
	{
		if (originalArray == null)
		{
			return null;
		}

		float[] result = new float[originalArray.Length];
		for (int i = 0; i < originalArray.Length; i++)
		{
			result[i] = originalArray[i].AsFloat;
		}
		return result;
	}

	public static double[] AsDoubleArray(this MHModuleProperty[] originalArray)
	{
		if (originalArray == null)
		{
			return null;
		}

		double[] result = new double[originalArray.Length];
		for (int i = 0; i < originalArray.Length; i++)
		{
			result[i] = originalArray[i].AsDouble;
		}
		return result;
	}
}
