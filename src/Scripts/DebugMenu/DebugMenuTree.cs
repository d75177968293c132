/*
 * Keeps a menu tree whose entries are addressed by slash-separated paths, plus a cursor node for
 * navigation. Add and Remove split a path into segments and pass them to the root node, which
 * creates or prunes nodes along the way. Select and GoBack move the cursor one level, and the
 * queries report the cursor's children.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace Jalbelio.DebugMenu
{
	public class DebugMenuTree
	{
		const string pathSeparator = "/";

		DebugMenuTreeNode root;
		DebugMenuTreeNode currentNode;

		public DebugMenuTree() 
		{
			root = new DebugMenuTreeNode ("root", null);
			currentNode = root;
		}

		public void Add(string path, UnityAction action)
		{
			// Empty segments are dropped, so "A//B/" gives ["A","B"], and an empty path gives no
			// segments, which the node ignores.
			string[] parts = path.Split (new string[]{pathSeparator}, StringSplitOptions.RemoveEmptyEntries);
			root.AddChildNode (parts, action);
		}

		public void Add(string path, UnityAction<string> action, string defaultValue)
		{
			string[] parts = path.Split (new string[]{pathSeparator}, StringSplitOptions.RemoveEmptyEntries);
			root.AddChildNode (parts, action, defaultValue);
		}

		public void Remove(string path)
		{
			string[] parts = path.Split (new string[]{pathSeparator}, StringSplitOptions.RemoveEmptyEntries);
			root.RemoveChildNode (parts);
			// The cursor returns to root because the removed node may have been the cursor or one
			// of its ancestors.
			currentNode = root;
		}

		public void Select(string name)
		{
			DebugMenuTreeNode tmp = currentNode.FindChild (name);
			if (tmp != null) 
			{
				currentNode = tmp;
			}
		}

		public void GoBack()
		{
			if (currentNode.name == "root") 
			{
				return;
			}

			currentNode = currentNode.parent;
		}

		public Dictionary<string, UnityAction> GetActionList()
		{
			// Returns null when the cursor node has no child list.
			return currentNode.GetActionList();
		}

		public List<DebugMenuTreeNode> GetActionNodes()
		{
		    return currentNode.GetChildren();
		}

		public void Clear()
		{
			root.Clear ();
		}

		public bool IsAtRoot()
		{
			return currentNode == root;
		}

	}
}
