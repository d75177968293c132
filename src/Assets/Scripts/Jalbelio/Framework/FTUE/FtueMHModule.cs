/*
 * At app start, chooses the tutorial storage implementation named by the storageId property. When
 * the module is enabled, it publishes that storage in a provider event so other code can obtain
 * the IFtueStorage instance. The storage is constructed even when the module is disabled, and its
 * constructor reads and may reset stored progress. An unknown storageId throws a UnityException.
 * The other properties are not read here.
 */
using UnityEngine;
using Jalbelio.Framework.Modules;
using Jalbelio.Tower;
using Jalbelio.Events;
using Jalbelio.InstantSolitaire;

namespace Jalbelio.Framework.FTUE
{
	[System.Serializable]
	public class FtueMHModule : MHModule
	{
		[System.NonSerialized] protected IFtueStorage storage;
		
		public MHModuleProperty storageId = new MHModuleProperty("storageId", "default");

		public MHModuleProperty ftue_v2_enabled = new MHModuleProperty("ftue_v2_enabled", true);
		
		public MHModuleProperty first_game_fixed_shuffle_id = new MHModuleProperty("first_game_fixed_shuffle_id", 5323);
		
		public MHModuleProperty ai_use_magic_in_first_game = new MHModuleProperty("ai_use_magic_in_first_game", false);
		
		public MHModuleProperty ftue_finished_reward = new MHModuleProperty ("ftue_finished_reward", 0);
		
		public override void AtStartApp ()
		{
			switch(storageId.AsString)
			{
				case "default": 
					storage = new FtueStorageDefaultMobile();  
					break;
				case "tower":
					storage = new FtueStorageTower();  
					break;
				case "instant":
					storage = new FtueStorageInstantSolitaire();  
					break;
				default:
					throw new UnityException("FTUEMHModule doesnot know about " + storageId.AsString);
			}

			if(storage != null && enabled.AsBool)
			{
				EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<IFtueStorage>(storage));
			}
		}

	}
}
