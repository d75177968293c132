using System.Collections.Generic;

/// <summary>
/// A first-in first-out queue from which any item can also be removed.
/// </summary>
public class LinkedQueue<T>
{
	private readonly LinkedList<T> items = new LinkedList<T>();

	public int Count
	{
		get { return items.Count; }
	}

	public void Enqueue(T item)
	{
		items.AddLast(item);
	}

	/// <summary>Takes out the oldest item; throws when the queue is empty.</summary>
	public T Dequeue()
	{
		if (items.Count == 0)
		{
			throw new System.InvalidOperationException("LinkedQueue is empty");
		}
		T first = items.First.Value;
		items.RemoveFirst();
		return first;
	}

	/// <summary>Removes the oldest occurrence of the item; false when it is not queued.</summary>
	public bool Remove(T item)
	{
		return items.Remove(item);
	}

	public void Clear()
	{
		items.Clear();
	}
}
