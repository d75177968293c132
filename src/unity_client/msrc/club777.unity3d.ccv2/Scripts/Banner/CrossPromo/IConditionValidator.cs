/*
 * Contract shared by condition nodes and parameter comparisons, so that Condition can hold either
 * kind in its lists.
 */
namespace CrossPromo
{
	using UnityEngine;

	public interface IConditionValidator
	{
		bool IsValid();
	}
}
