/*
 * Deactivates its own GameObject afterSeconds seconds after Start, using a coroutine that waits on
 * scaled game time.
 */
using UnityEngine;
using System.Collections;

public class AutoHide : MonoBehaviour
{
    public float afterSeconds = 5f;

	// Use this for initialization
	void Start () 
    {
        StartCoroutine (DeactivateAfterSeconds (afterSeconds));
	}

    IEnumerator DeactivateAfterSeconds(float sec)
    {
        yield return new WaitForSeconds (sec);
        gameObject.SetActive (false);
    }
}
