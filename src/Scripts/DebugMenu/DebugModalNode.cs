using System.Collections.Generic;
using Jalbelio.DebugMenu;
using Jalbelio.Events;
using Jalbelio.ResourceLoading;

namespace Jalbelio.Navigation
{
	/// <summary>
	/// The debug menu as a modal: shows the scene's debug menu (DebugMenuHost's DebugMenuTree, with the entries the
	/// debug tools publish) in its modal (DebugModalViewModel), one level of the tree at a time.
	/// </summary>
	public class DebugModalNode : Node
	{
		public DebugMenuTree menu { get; private set; }

		public DebugModalNode()
		{
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<DebugMenuTree>>(this, (ev) =>
			{
				menu = ev.instance;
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
			DebugMenuHost.Choose(menu, entry);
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
