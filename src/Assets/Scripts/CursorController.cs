/*
 * Wraps a coroutine started on the owner at construction and records each value the wrapped
 * enumerator yields in result, so result holds the last yielded value once the coroutine finishes.
 */
using UnityEngine;
using System.Collections;

public class CoroutineWithData
{
    public Coroutine coroutine { get; private set; }
    public object result;
    IEnumerator target;
    public CoroutineWithData(MonoBehaviour owner, IEnumerator target)
    {
        this.target = target;
        this.coroutine = owner.StartCoroutine(Run());
    }

    IEnumerator Run()
    {
        while (target.MoveNext())
        {
            result = target.Current;
            yield return result;
        }
    }
}
