using Jalbelio.Events;

namespace Jalbelio.Navigation
{
	/// <summary>
	/// The node of a flavour's root screen: it stays at the bottom of the navigation stack and, whenever it
	/// comes on top (at start, or after the stack was reset or the start flow ran out), opens the start flow
	/// AlraVex.MHNavigationChannel.ApplicationStartMetaScreen, or the screen a stack reset names. It attaches no modal of its own.
	/// </summary>
	public class ApplicationRootNode : Node
	{
		private bool openingStartFlow;

		public ApplicationRootNode()
		{
		}

		public override bool IsValid(object args)
		{
			return true;
		}

		public override void Attach(MHScreen screen, object args)
		{
			this.screen = screen;
			OpenStartFlow();
		}

		public override void Resume(object args)
		{
			base.Resume(args);
			// a stack reset to a screen (ResetStack(screen): after a won or lost tournament) goes on with that screen
			if (args is MHScreen)
			{
				eventBus.Publish(new NavigationChannel.Open((MHScreen)args));
				return;
			}
			OpenStartFlow();
		}

		public override void Deattach(MHScreen screen, object args)
		{
		}

		public override string GetFeatureSlug()
		{
			return "ApplicationRoot";
		}

		private void OpenStartFlow()
		{
			// the start flow may run out at once (no screen valid) and resume this node again: open it only once then
			if (openingStartFlow)
			{
				return;
			}
			openingStartFlow = true;
			try
			{
				eventBus.Publish(new NavigationChannel.Open(new AlraVex.MHNavigationChannel.ApplicationStartMetaScreen()));
			}
			finally
			{
				openingStartFlow = false;
			}
		}
	}
}
