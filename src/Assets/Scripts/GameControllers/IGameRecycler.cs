using System.Collections.Generic;
using UnityEngine;

namespace AlraVex
{
	/// <summary>A game controller that spawned pooled objects the game modal gives back when it closes.</summary>
	public interface IGameRecycler
	{
		List<GameObject> GetGOToRelease();
		void ClearGOToReleaseList();
	}
}
