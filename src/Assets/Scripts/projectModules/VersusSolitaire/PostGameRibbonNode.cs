using System.Collections.Generic;
using Jalbelio.Navigation;
using Jalbelio.ResourceLoading;

/// <summary>
/// The versus post-game ribbon: the players' scores after a round (LocalTournamentsBoardScore), over the game.
/// It closes when its modal finishes.
/// </summary>
public class PostGameRibbonNode : Node
{
	public override bool IsValid(object args)
	{
		return true;
	}

	/// <summary>
	/// There is no enter or exit transition, so the ribbon appears and vanishes at once over the
	/// game. Its modal is destroyed as soon as the node detaches.
	/// </summary>
	public override void Attach(MHScreen screen, object args)
	{
		destroyModalImmediatelyAtDetach = true;
		ignoreEnterTransition = true;
		ignoreExitTransition = true;
		AttachModalWithCallback(GetResourceSlug("PostGameRibbon"), screen);
	}

	/// <summary>
	/// There is nothing to remove here, since Attach adds no listeners.
	/// </summary>
	public override void Deattach(MHScreen screen, object args)
	{
	}

	public override NodeResources GetResourcePaths()
	{
		List<ResourceOptions> paths = new List<ResourceOptions>();
		paths.Add(new ResourceOptions(GetResourceSlug("PostGameRibbon"), ResourceType.Required, 1));
		return new NodeResources(paths);
	}

	public override string GetFeatureSlug()
	{
		return "PostGameRibbon";
	}
}
