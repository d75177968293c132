/*
 * Declares a Unity component that can be attached to GameObjects.
 */
using UnityEngine;

public class DebugConfig : MonoBehaviour
{
	void Start()
	{
	}


	void Update()
	{
	}
}
