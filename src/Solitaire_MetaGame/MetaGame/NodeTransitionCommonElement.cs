/*
 * Empty marker component. LeaderboardWinModal looks for it to find the avatar it animates.
 */
using UnityEngine;

namespace AlraVex {
	public class NodeTransitionCommonElement : MonoBehaviour 
	{
		
	}
}
