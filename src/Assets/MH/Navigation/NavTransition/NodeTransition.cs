/*
 * Describes an animated hand-off from one node type to another, identified only by the two type
 * names. Those names also define equality and hashing, so lists can reject duplicates. The
 * transitions view model binds fromNode and toNode, calls StartExitAnimation, and calls
 * StartEnterAnimation once the from node has left. Both methods walk every pair of enabled
 * NodeTransitionCommonElement components with a matching commonId across the two modal views and
 * pass each pair to virtual hooks for subclasses.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Jalbelio.Base;

[System.Serializable]
public class NodeTransition : MHObject
{
	public string fromNodeType { get; private set; }
	public string toNodeType { get; private set; }

	public Jalbelio.Navigation.Node fromNode;
	public Jalbelio.Navigation.Node toNode;

	public bool showBothModalsAtFoundTransitions;
	public bool hideToModalWhileFromExits = true;

	// used internally
	protected List<NodeTransitionCommonElement> exitCommonElements;
	protected List<NodeTransitionCommonElement> enterCommonElements;

	public Status status = Status.None;
	public enum Status
	{
		None,
		NodeFromStarted,
		NodeFromFinished,
		NodeToStarted,
		NodeToFinished
	}

	public UnityEngine.Events.UnityAction callback;

	public NodeTransition(string fromNodeType, string toNodeType)
	{
		this.fromNodeType = fromNodeType;
		this.toNodeType = toNodeType;
	}

	/// <summary>
	/// Compares against the nodes' runtime class names, without namespace, so a subclass node does
	/// not match its base class name.
	/// </summary>
	public bool Equals(Jalbelio.Navigation.Node fromNode, Jalbelio.Navigation.Node toNode)
	{
		return fromNodeType == fromNode.GetType().Name && toNodeType == toNode.GetType().Name;
	}

	public override string ToString()
	{
		return string.Format("[NodeTransitionList]{0} to {1}", fromNodeType, toNodeType);
	}

	public override bool Equals(object obj)
	{
		if (obj == null)
		{
			return false;
		}

		// If parameter cannot be cast to NodeTransition return false.
		NodeTransition p = obj as NodeTransition;
		if (p == null)
		{
			return false;
		}

		// Return true if the fields match:
		return (fromNodeType == p.fromNodeType) && (toNodeType == p.toNodeType);

	}

	/// <summary>
	/// Consistent with Equals, because equal name pairs give equal concatenations and therefore
	/// equal hashes.
	/// </summary>
	public override int GetHashCode()
	{
		return (fromNodeType + toNodeType).GetHashCode();
	}

	/// <summary>
	/// Each null check logs and returns before the element lists are built. StartEnterAnimation
	/// reads the lists filled here, so this must run first.
	/// </summary>
	public virtual void StartExitAnimation()
	{
		bool error = false;

		if(fromNode == null)
		{
			Debug.LogError("StartExitAnimation fromNode is null");
			error = true;
			return;
		}

		if(fromNode.modalView == null)
		{
			Debug.LogError("StartExitAnimation fromNode.modalView is null");
			error = true;
			return;
		}

		if(toNode == null)
		{
			Debug.LogError("StartExitAnimation toNode is null");
			error = true;
			return;
		}

		if(toNode.modalView == null)
		{
			Debug.LogError("StartExitAnimation toNode.modalView is null");
			error = true;
			return;
		}

		if(error)
		{
			return;
		}

		// Inactive children are included, so elements on hidden objects are still paired.
		exitCommonElements = new List<NodeTransitionCommonElement>(fromNode.modalView.transform.GetComponentsInChildren<NodeTransitionCommonElement>(true));
		enterCommonElements = new List<NodeTransitionCommonElement>(toNode.modalView.transform.GetComponentsInChildren<NodeTransitionCommonElement>(true));

		foreach(var from in exitCommonElements)
		{
			foreach(var to in enterCommonElements)
			{
				if(from == null || to == null)
				{
					Debug.LogError("StartExitAnimation null on " + ToString());
				}
				else if(from.enabled && to.enabled && from.commonId == to.commonId)
				{
					// An element can be paired more than once if several elements on the other
					// side share its commonId.
					StartExitAnimationElement(from, to);
				}
			}
		}
	}

	protected virtual void StartExitAnimationElement(NodeTransitionCommonElement fromElement, NodeTransitionCommonElement toElement)
	{

	}

	public virtual void StartEnterAnimation()
	{
		foreach (var from in exitCommonElements)
		{
			foreach (var to in enterCommonElements)
			{
				if (from.enabled && to.enabled && from.commonId == to.commonId)
				{
					StartEnterAnimationElement(from, to);
				}
			}
		}
	}

	protected virtual void StartEnterAnimationElement(NodeTransitionCommonElement fromElement, NodeTransitionCommonElement toElement)
	{

	}
}
