/*
 * Starts the assigned tree's Init coroutine once delay seconds (0.2 by default) have passed after
 * Start.
 */
using UnityEngine;
using System.Collections;
using Jalbelio.Base;

public class TreeLauncher : MHMonoBehaviour {
	public AlraVex.TreeViewModel tree;
	public float delay = 0.2f;
	
	void Start () {
		base.Start();
		StartCoroutine(DelayStart());
	}

	private IEnumerator DelayStart() {
		
		yield return new WaitForSeconds(delay);
		StartCoroutine(tree.Init());
	}
	
}
