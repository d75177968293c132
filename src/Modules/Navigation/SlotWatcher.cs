/*
 * Reacts to each AfterAttach event by asking the event for a slot matching this watcher's prefab
 * and, when one is returned and shouldAttach allows it, publishing AttachPrefab to fill that slot.
 * The prefab is loaded lazily from featureSlug and prefabSlug on the first event. Subclasses can
 * filter slots by overriding shouldAttach or replace the attach step.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.ResourceLoading;
using Jalbelio.Utils;
using UnityEngine;



namespace AlraVex
{
	public class SlotWatcher : MHMonoBehaviour
	{
		public string featureSlug;
		public string prefabSlug;
		protected Insertable prefabToAutoInstantiate;

		void Start()
		{
			base.Start();

			eventBus.AddListener<SlotChannel.AfterAttach>(this, AtAfterAttach);
		}

		protected virtual void AtAfterAttach(SlotChannel.AfterAttach e)
		{
			if (prefabToAutoInstantiate == null)
			{ 
				prefabToAutoInstantiate = ResourceLoader.LoadPrefab(featureSlug, prefabSlug, null).GetComponent<Insertable>();
			}

			Insertable insertable = prefabToAutoInstantiate.GetComponent<Insertable>();

			var foundSlot = e.HasSlotFor(insertable);


			if (foundSlot != null && shouldAttach(foundSlot))
			{
				
				AtAfterAttachMyWatchedSLot(foundSlot);
			}


		}

		protected virtual bool shouldAttach(Slot watchedSlotLabel)
		{
			return true;
		}

		protected virtual void AtAfterAttachMyWatchedSLot(Slot watchedSlotLabel)
		{
			if (prefabToAutoInstantiate != null)
			{
				// The watched slot is targeted by its first label, which the SlotManager then
				// resolves through its label search.
				eventBus.Publish(new SlotChannel.AttachPrefab(prefabToAutoInstantiate, watchedSlotLabel.labels[0]));
			}
		}


		void OnDestroy()
		{
			EventBus.Instance.RemoveAllListeners(this);
		}
	}
}
