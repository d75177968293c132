/*
 * Keeps a stack of inactive instances per prefab, reached through static calls on the one
 * PoolManager. Spawn pops a stacked instance, or instantiates one when none is left, then detaches
 * and activates it. Release deactivates an instance and parks it under root on its prefab's stack.
 * Warm fills a stack in advance. prefabOfInstance, filled only by Make, is how Release finds the
 * prefab, so instances not made here are never stacked.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pools of instances per prefab: spawning takes a released instance before making a new one.
/// </summary>
public class PoolManager : Singleton<PoolManager>
{
	public Transform root;

	private readonly Dictionary<GameObject, Stack<GameObject>> pools = new Dictionary<GameObject, Stack<GameObject>>();
	private readonly Dictionary<GameObject, GameObject> prefabOfInstance = new Dictionary<GameObject, GameObject>();

	void Awake()
	{
		if (root == null)
		{
			root = transform;
		}
	}

	public static GameObject SpawnObject(GameObject prefab)
	{
		return Instance.Spawn(prefab);
	}

	public static void ReleaseObject(GameObject go)
	{
		Instance.Release(go);
	}

	public static void WarmPool(GameObject prefab, int size)
	{
		Instance.Warm(prefab, size);
	}

	private Stack<GameObject> PoolOf(GameObject prefab)
	{
		Stack<GameObject> pool;
		if (!pools.TryGetValue(prefab, out pool))
		{
			pool = new Stack<GameObject>();
			pools[prefab] = pool;
		}
		return pool;
	}

	private GameObject Make(GameObject prefab)
	{
		var go = Instantiate(prefab);
		go.name = prefab.name;
		prefabOfInstance[go] = prefab;
		return go;
	}

	private GameObject Spawn(GameObject prefab)
	{
		var pool = PoolOf(prefab);
		GameObject go = null;
		// Unity reports a destroyed object as null, so stacked instances destroyed while parked
		// are popped and skipped.
		while (go == null && pool.Count > 0)
		{
			go = pool.Pop();
		}
		if (go == null)
		{
			go = Make(prefab);
		}
		go.transform.SetParent(null, false);
		go.SetActive(true);
		return go;
	}

	private void Release(GameObject go)
	{
		if (go == null)
		{
			return;
		}
		go.SetActive(false);
		GameObject prefab;
		if (!prefabOfInstance.TryGetValue(go, out prefab))
		{
			Logger.Warn("PoolManager: " + go.name + " was not spawned from a pool");
			return;
		}
		go.transform.SetParent(root, false);
		// The Contains check keeps a second release of the same instance from stacking it twice,
		// which would let two spawns get one object.
		if (!PoolOf(prefab).Contains(go))
		{
			PoolOf(prefab).Push(go);
		}
	}

	private void Warm(GameObject prefab, int size)
	{
		var pool = PoolOf(prefab);
		// Only tops the stack up: with 3 stacked and size 5 it makes 2, and with a size at or
		// below the count it makes none.
		while (pool.Count < size)
		{
			var go = Make(prefab);
			go.SetActive(false);
			go.transform.SetParent(root, false);
			pool.Push(go);
		}
	}
}
