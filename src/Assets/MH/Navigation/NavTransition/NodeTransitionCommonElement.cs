/*
 * Holds the id that pairs this object across transition modals.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class NodeTransitionCommonElement : MonoBehaviour 
{
	public string commonId;
}
