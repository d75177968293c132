using System.Collections.Generic;
using Jalbelio.Events;
using Jalbelio.Framework.FTUE;
using Jalbelio.ResourceLoading;

namespace Jalbelio.Navigation
{
	/// <summary>
	/// The FTUE (help) pages. In a flow it opens while the FTUE is not finished; a FTUENode(true) opens only once
	/// it is finished (FTUEScreenAfterFTUE). Opened with the argument true (help button, debug menu), it always opens.
	/// </summary>
	public class FTUENode : Node
	{
		private readonly bool afterFtue;
		private IFtueStorage ftueStorage;

		/// <summary>
		/// True when the player asked for the pages, rather than the flow showing them.
		/// </summary>
		public bool openedOnRequest { get; private set; }

		public FTUENode() : this(false)
		{
		}

		public FTUENode(bool afterFtue)
		{
			this.afterFtue = afterFtue;
			// The storage arrives through a sticky provider. Until it does, IsValid is false
			// unless the node is opened on request.
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<IFtueStorage>>(this, (ev) =>
			{
				ftueStorage = ev.instance;
			});
		}

		public override bool IsValid(object args)
		{
			if (IsRequest(args))
			{
				return true;
			}

			if (ftueStorage == null)
			{
				return false;
			}

			bool finished = ftueStorage.HasFinished(FtueStorageDefaultMobile.MAIN_PROGRESS);
			// afterFtue flips the test: true opens only after the main progress is finished, false
			// only before.
			return afterFtue ? finished : !finished;
		}

		public override void Attach(MHScreen screen, object args)
		{
			// Set before the modal is attached and cleared on detach, for the modal to read from
			// its node.
			openedOnRequest = IsRequest(args);
			AttachModalWithCallback(GetResourceSlug("FTUEModal"), screen);
		}

		public override void Deattach(MHScreen screen, object args)
		{
			openedOnRequest = false;
		}

		public override string GetFeatureSlug()
		{
			return "FTUE";
		}

		public override NodeResources GetResourcePaths()
		{
			List<ResourceOptions> paths = new List<ResourceOptions>();
			paths.Add(new ResourceOptions(GetResourceSlug("FTUEModal"), ResourceType.Required, 1));
			return new NodeResources(paths);
		}

		private static bool IsRequest(object args)
		{
			// Only a boxed true counts. Null, false or any other type is a flow opening.
			return args is bool && (bool)args;
		}
	}
}
