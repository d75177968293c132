using System.Collections.Generic;
using Jalbelio.DebugMenu;
using Jalbelio.Events;
using Jalbelio.TelvoZo;

namespace Jalbelio.Navigation
{
	/// <summary>
	/// The debug menu: keeps the entries debug tools publish (DebugChannel.AddDebugFunction(WithParam),
	/// RemoveDebugFunction) in a DebugMenuTree from the moment the flow registers it, and shows them in its
	/// modal (DebugModalViewModel), one level of the tree at a time.
	/// </summary>
	public class DebugModalNode : Node
	{
		public DebugMenuTree menu { get; private set; }

		public DebugModalNode()
		{
			menu = new DebugMenuTree();

			EventBus.Instance.AddListener<DebugChannel.AddDebugFunction>(this, (ev) =>
			{
				menu.Add(ev.name, ev.function);
			});
			EventBus.Instance.AddListener<DebugChannel.AddDebugFunctionWithParam>(this, (ev) =>
			{
				menu.Add(ev.name, ev.functionWithParam, ev.defaultParamvalue);
			});
			EventBus.Instance.AddListener<DebugChannel.RemoveDebugFunction>(this, (ev) =>
			{
				menu.Remove(ev.name);
			});
		}

		public override bool IsValid(object args)
		{
			return true;
		}

		public override void Attach(MHScreen screen, object args)
		{
			AttachModalWithCallback(GetResourceSlug("DebugModal"), screen);
			EventBus.Instance.Publish(new DebugChannel.EnabledMenu());
		}

		public override void Deattach(MHScreen screen, object args)
		{
			while (!menu.IsAtRoot())
			{
				menu.GoBack();
			}
			EventBus.Instance.Publish(new DebugChannel.DisabledMenu());
		}

		/// <summary>
		/// The entries at the current level of the menu (groups and actions).
		/// </summary>
		public List<DebugMenuTreeNode> GetEntries()
		{
			List<DebugMenuTreeNode> entries = menu.GetActionNodes();
			return entries == null ? new List<DebugMenuTreeNode>() : new List<DebugMenuTreeNode>(entries);
		}

		/// <summary>
		/// Runs an action entry (with its default value if it takes one), or opens a group.
		/// </summary>
		public void Choose(DebugMenuTreeNode entry)
		{
			if (entry.HasAction())
			{
				entry.InvokeAtion(entry.GetDefaultParameter());
			}
			else
			{
				menu.Select(entry.name);
			}
		}

		public override string GetFeatureSlug()
		{
			return "DebugModal";
		}

		public override NodeResources GetResourcePaths()
		{
			List<ResourceOptions> paths = new List<ResourceOptions>();
			paths.Add(new ResourceOptions(GetResourceSlug("DebugModal"), ResourceType.Required, 1));
			return new NodeResources(paths);
		}
	}
}
