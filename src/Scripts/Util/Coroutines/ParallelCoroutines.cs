using System.Collections;
using UnityEngine;

/// <summary>
/// Runs coroutines side by side on a host and lets a coroutine wait until all of them have ended:
/// StartSubtask each, then yield return WaitForAll().
/// </summary>
public class ParallelCoroutines
{
	private readonly MonoBehaviour host;
	private int running;

	public ParallelCoroutines(MonoBehaviour host)
	{
		this.host = host;
	}

	public void StartSubtask(IEnumerator subtask)
	{
		running++;
		host.StartCoroutine(RunSubtask(subtask));
	}

	public IEnumerator WaitForAll()
	{
		while (running > 0)
		{
			yield return null;
		}
	}

	private IEnumerator RunSubtask(IEnumerator subtask)
	{
		yield return host.StartCoroutine(subtask);
		running--;
	}
}
