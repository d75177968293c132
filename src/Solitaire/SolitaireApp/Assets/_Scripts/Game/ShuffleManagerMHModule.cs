using System;
using Jalbelio.Framework.Modules;

namespace AlraVex
{
	/// <summary>Creates the ShuffleManager (the sticky provider of the games' deals) when the app starts.</summary>
	[Serializable]
	public class ShuffleManagerMHModule : MHModule
	{
		protected ShuffleManager shuffleManager;

		public override void AtStartApp()
		{
			shuffleManager = new ShuffleManager();
		}
	}
}
