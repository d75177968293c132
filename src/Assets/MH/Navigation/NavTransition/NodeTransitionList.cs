/*
 * Keeps NodeTransitions in insertion order and rejects any entry equal to an existing one, meaning
 * one with the same pair of type names. Every lookup returns the first match or null.
 */
using System;
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Navigation;

public class NodeTransitionList : MHObject
{
	private List<NodeTransition> database = new List<NodeTransition>();

	public int Count
	{
		get { return database.Count; }
	}

	public void Add(NodeTransition newTransition)
	{
		if (!database.Contains(newTransition))
		{
			database.Add(newTransition);
		}
	}

	/// <summary>
	/// Returns the stored instance itself, so callers can bind nodes on it.
	/// </summary>
	public NodeTransition Contains(Node fromNode, Node toNode)
	{
		var from = fromNode.GetType().Name;
		var to = toNode.GetType().Name;

		foreach (NodeTransition t in database)
		{
			if (t.fromNodeType == from && t.toNodeType == to)
			{
				return t;
			}
		}
		return null;
	}

	public NodeTransition ContainsFrom(Node fromNode)
	{
		var from = fromNode.GetType().Name;

		foreach (NodeTransition t in database)
		{
			if (t.fromNodeType == from)
			{
				return t;
			}
		}
		return null;
	}

	/// <summary>
	/// Matches the class name of the node passed in against toNodeType.
	/// </summary>
	public NodeTransition ContainsTo(Node fromNode)
	{
		var toNode = fromNode.GetType().Name;

		foreach (NodeTransition t in database)
		{
			if (t.toNodeType == toNode)
			{
				return t;
			}
		}

		return null;
	}

	public void Remove(NodeTransition transition)
	{
		database.Remove(transition);
	}

	/// <summary>
	/// Removes and returns the first entry, or returns null when the list is empty.
	/// </summary>
	public NodeTransition Shift()
	{
		if (database.Count > 0)
		{
			NodeTransition first = database[0];
			database.Remove(first);
			return first;
		}
		else
		{
			return null;
		}
	}

	/// <summary>
	/// Returns the live list rather than a copy.
	/// </summary>
	public List<NodeTransition> GetDatabase()
	{
		return database;
	}

	public void Clear()
	{
		database.Clear();
	}
}
