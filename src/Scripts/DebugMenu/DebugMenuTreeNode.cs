/*
 * Builds the nodes of the debug menu tree. Each node has a name, an optional action, a parent link
 * and a child list that is created on the first add and kept sorted by name. Path-based add and
 * remove work one segment at a time: adding creates action-less intermediate nodes on the way
 * down, and removing prunes empty action-less ancestors on the way up. The subclass holds a
 * string-taking action and a default value, and the virtual members let callers handle both node
 * kinds alike.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace Jalbelio.DebugMenu
{
	public class DebugMenuTreeNode
	{
		public DebugMenuTreeNode parent;

		/// <summary>
		/// The list stays null until the first child is added and becomes null again after Clear,
		/// so GetChildren can return null.
		/// </summary>
		List<DebugMenuTreeNode> children;

		public string name;
		public UnityAction action;


		public DebugMenuTreeNode(string name, UnityAction action)
		{
			this.name = name;
			this.action = action;
		}

		public DebugMenuTreeNode FindChild(string childName)
		{
			if (children == null || children.Count == 0) 
			{
				return null;
			}

			foreach (DebugMenuTreeNode child in children) 
			{
				if (child.name == childName) 
				{
					return child;
				}
			}

			return null;
		}

		public void AddChildNode(string[] path, UnityAction action)
		{
			if (path.Length == 0) 
			{
				return;
			}

			// For ["Cheats","Gold"], this finds or creates "Cheats" with a null action, then
			// recurses with ["Gold"], which adds the leaf.
			if (path.Length == 1) 
			{
				AddChildNode (new DebugMenuTreeNode (path [0], action));
			}
			else
			{
				DebugMenuTreeNode tmp = FindChild (path [0]);
				string[] subPath = RemoveFirstElement (path);

				if (tmp == null) 
				{
					tmp = AddChildNode (new DebugMenuTreeNode (path [0], null));
				}

				tmp.AddChildNode (subPath, action);
			}
		}

		public void AddChildNode(string[] path, UnityAction<string> action, string defaultParamValue)
		{
			if (path.Length == 0) 
			{
				return;
			}

			if (path.Length == 1) 
			{
				AddChildNode (new DebugMenuTreeNodeWithParameter(path [0], action, defaultParamValue));
			}
			else
			{
				DebugMenuTreeNode tmp = FindChild (path [0]);
				string[] subPath = RemoveFirstElement (path);

				if (tmp == null) 
				{
					tmp = AddChildNode (new DebugMenuTreeNode (path [0], null));
				}

				tmp.AddChildNode (subPath, action, defaultParamValue);
			}	
		}

		protected DebugMenuTreeNode AddChildNode(DebugMenuTreeNode childNode)
		{
			// Names are unique among siblings, so adding an existing name updates that entry
			// instead of adding a duplicate.
			DebugMenuTreeNode exists = FindChild (childNode.name);
			if (exists != null) 
			{
				if (childNode is DebugMenuTreeNodeWithParameter)
				{
					// The parameter node takes over the old node's children and becomes their
					// parent. It is put in the old node's list slot, which keeps the sort order
					// because the name is the same.
					childNode.children = exists.children;
					childNode.parent = this;
					if (childNode.children != null)
					{
						foreach (DebugMenuTreeNode child in childNode.children)
						{
							child.parent = childNode;
						}
					}
					children[children.IndexOf (exists)] = childNode;
					return childNode;
				}
				// For a plain node, the existing node and its subtree stay, and only its action is
				// replaced.
				exists.action = childNode.action;
				return exists;
			}

			if (children == null) 
			{
				children = new List<DebugMenuTreeNode> ();
			}

			children.Add (childNode);
			childNode.parent = this;

			// Sorting after every insert keeps the children in string.CompareTo order, which is
			// culture-sensitive.
			SortChildren ();

			return childNode;
		}

		public void RemoveChildNode(string[] path)
		{
			if (path.Length == 0) 
			{
				return;
			}

			if (path.Length == 1) 
			{
				RemoveChildNode (path[0]); //remove the target name
			}
			else
			{
				DebugMenuTreeNode tmp = FindChild (path [0]);
				if (tmp != null) 
				{
					string[] subPath = RemoveFirstElement (path);
					tmp.RemoveChildNode (subPath);
				}
			}	
		}

		protected void RemoveChildNode(string childName)
		{
			DebugMenuTreeNode exists = FindChild (childName);
			if (exists != null) 
			{
				children.Remove (exists);

				// When a non-root node with no action loses its last child, it removes itself from
				// its parent. The check repeats upward, so removing "A/B" also removes an A that
				// existed only as a path step.
				if (name != "root" && action == null) 
				{
					if (children == null || children.Count == 0)
					{
						// Every non-root node got its parent from AddChildNode, so parent is set
						// here.
						DebugMenuTreeNode tmp = parent;
						tmp.RemoveChildNode (name);
					}
				}
			}
		}

		protected void SortChildren()
		{
			children.Sort(delegate(DebugMenuTreeNode x, DebugMenuTreeNode y) {
				return x.name.CompareTo(y.name);
			});
		}


		public UnityAction GetActionForChild(string childName)
		{
			DebugMenuTreeNode exists = FindChild (childName);
			if (exists != null) 
			{
				return exists.action;
			}

			return null;
		}

		public Dictionary<string, UnityAction> GetActionList()
		{
			if (children == null) 
			{
				return null;
			}

			Dictionary<string, UnityAction> actions = new Dictionary<string, UnityAction> ();

			foreach(DebugMenuTreeNode child in children) 
			{
				// Keys cannot collide because sibling names are unique. Parameter nodes appear
				// with a null value because their base action is null.
				actions.Add (child.name, child.action);
			}

			return actions;
		}

		public void Clear()
		{
			if (children == null)
			{
				return;
			}

			children.Clear ();
			children = null;
		}


		/// <summary>
		/// Callers pass arrays of length two or more, so the result always has at least one
		/// element.
		/// </summary>
		protected string[] RemoveFirstElement(string[] source)
		{
			List<string> tmp = new List<string> (source);
			tmp.RemoveAt (0);
			string[] result = tmp.ToArray ();

			return result;
		}

		public List<DebugMenuTreeNode> GetChildren()
		{
			return children;
		}

	    public virtual bool HasAction()
        {
            return action != null;
        }

        public virtual bool HasParameter()
        {
            return false;
        }

        public virtual string GetDefaultParameter()
        {
            return string.Empty;
        }

        public virtual void InvokeAtion(string param)
        {
            if (action != null)
                action.Invoke();
        }

    }

    public class DebugMenuTreeNodeWithParameter : DebugMenuTreeNode
    {
        public UnityAction<string> actionWithParameter;

        protected string defaultParamValue;
        /// <summary>
        /// The base action is null, so the action field and GetActionList show nothing for this
        /// node; the string action is reached through the overrides.
        /// </summary>
        public DebugMenuTreeNodeWithParameter(string name, UnityAction<string> action, string defaultParamValue) :
            base(name, null)
        {
            this.actionWithParameter = action;
            this.defaultParamValue = defaultParamValue;
        }

        public override bool HasAction()
        {
            return actionWithParameter != null;
        }

        public override bool HasParameter()
        {
            return true;
        }

        public override string GetDefaultParameter()
        {
            return defaultParamValue;
        }


        /// <summary>
        /// param is passed on unchanged; the default value is not filled in here, so callers use
        /// GetDefaultParameter to supply it.
        /// </summary>
        public override void InvokeAtion(string param)
        {
            //execute the action method
            if (actionWithParameter != null)
                actionWithParameter.Invoke(param);
        }
    }

}
