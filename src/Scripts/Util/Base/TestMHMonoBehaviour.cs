/*
 * Exercises MHMonoBehaviour logging with mixed argument types.
 */
using Jalbelio.Base;
using Jalbelio.Framework.Modules;
using UnityEngine;


public class TestMHMonoBehaviour : MHMonoBehaviour
{
    public void Start()
    {
        base.Start();

        Log("text1", "doi", "trei");
		Log("text1", gameObject);
		// Binds to Log(string, params int[]) and prints something like "12.5: text1 <3><5>" when
		// logging is on.
		Log("text1", 3, 5);
	}

	void Update()
	{
	}
}
