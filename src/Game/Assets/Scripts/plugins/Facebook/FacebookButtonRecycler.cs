/*
 * Returns a pooled Facebook button to PoolManager. It first clears its click listeners, makes it
 * interactable and restores the name it had at Awake. Any exception is logged, not thrown.
 */
using UnityEngine;
using System;
using Jalbelio.Base;
using Jalbelio.Events;
using DG.Tweening;

public class FacebookButtonRecycler : MHMonoBehaviour, IPoolRelease
{
	private UnityEngine.UI.Button button;

	private string originalName;

	private void Awake()
	{
			if (string.IsNullOrEmpty(originalName))
			{
					originalName = gameObject.name;
			}
	}

	public void ReleaseObject()
	{
			try {
					// Unity's overloaded equality makes this true for a destroyed component, so
					// releasing one that was already destroyed does nothing.
					if (this == null)
					{
							return;
					}
					
					if (button == null)
					{
							button = GetComponent<UnityEngine.UI.Button>();
					}
					
					if (button == null)
					{
							return;
					}
					
					//remove eventuale of events
					button.interactable = true;
					button.onClick.RemoveAllListeners();
					
					gameObject.name = originalName;
					
					PoolManager.ReleaseObject(gameObject);
			} catch (Exception ex) {
					Debug.LogException(ex);
			}
	}
}
