/*
 * Defines the messages published on the slot channel, one nested SlotChannel subclass per request
 * or notification about filling named slots and modals. Attach messages carry the Insertable to
 * place and the slot name. The slug-based AttachPrefab constructor resolves the prefab through
 * ResourceLoader, so a missing prefab throws where the event is built, not where it is handled.
 * AfterAttach lists a parent's child slots and picks the first one that fits a given Insertable.
 */
using System.Collections.Generic;

using UnityEngine;

using Jalbelio.Events;
using Jalbelio.Navigation;
using Jalbelio.Modals;
using Jalbelio.ResourceLoading;

public class SlotChannel : GameEvent
{
	public string channelName = "SlotChannel";

	/// <summary>
	/// Hook given the GameObject so the receiver can run extra setup on it.
	/// </summary>
	public delegate void CustomModalSetup(GameObject go);

	public delegate void ModalCallback(Modal modal, ModalViewModel modalView);

	/// <summary>
	/// Carries an existing scene Insertable, not a prefab to instantiate.
	/// </summary>
	public class AttachGameObject : SlotChannel
	{
		public Insertable insertable { get; private set; }
		public string slotName { get; private set; }

        // We have .. a gameobject. Not a prefab.

		public AttachGameObject(Insertable slot, string slotName)
		{
			insertable = slot;
			this.slotName = slotName;
		}

	}

	public class AttachPrefab : SlotChannel
	{
		public Insertable insertable { get; private set; }
		public string slotName { get; private set; }


	    /// <summary>
	    /// Holds the prefab slug; it is set only by the slug-based constructor and stays null for
	    /// the other two.
	    /// </summary>
	    public string prefabPath { get; private set; }

		public CustomModalSetup callback { get; private set; }

		public GameObject searchInParent { get; private set; }

		public bool fromPoolManager { get; private set; }

        /// <summary>
        /// Attach prefab from SLOTS.
        /// </summary>
        /// <param name="slot"></param>
        /// <param name="slotName"></param>
		public AttachPrefab(Insertable slot, string slotName)
        {
			insertable = slot;
			this.slotName = slotName;
		}

		public AttachPrefab(string featureSlug, string prefabSlug, string slotName, CustomModalSetup callback = null, GameObject searchInParent = null, bool fromPoolManager = false)
		{
			prefabPath = prefabSlug;

            // Called without a skin slug, so ResourceLoader takes the element from the feature's
            // first skin.
            GameObject prefab = ResourceLoader.LoadPrefab(featureSlug, prefabSlug);

			// A null result means the feature has no such element; it is reported by throwing
			// here.
			if (prefab == null)
			{
				// SO do not have the element in their feature. It is not in the build.
				throw new UnityException("Cannot load prefab with slugs " + featureSlug + "-" + prefabSlug);
			}

			insertable = prefab.GetComponent<Insertable>();

			// A prefab without an Insertable is logged, not rejected, so handlers can receive a
			// null insertable.
			if (insertable == null)
			{
				// at the moment insertables will be a base class of every visible thing and prefabs
				Debug.LogError("Prefab " + prefab + " does not have Insertable");
			}

			this.slotName = slotName;

			this.callback = callback;
			this.searchInParent = searchInParent;
			this.fromPoolManager = fromPoolManager;
		}

		/// <summary>
		/// Same as the slug constructor but starts from a prefab already in hand, so no loading or
		/// null-prefab check takes place.
		/// </summary>
		public AttachPrefab(GameObject prefab, string slotName, CustomModalSetup callback = null, GameObject searchInParent = null, bool fromPoolManager = false)
		{
			insertable = prefab.GetComponent<Insertable>();

			if (insertable == null)
			{
				// at the moment insertables will be a base class of every visible thing and prefabs
				Debug.LogError("Prefab " + prefab.name + " does not have Insertable");
			}

			this.slotName = slotName;

			this.callback = callback;
			this.searchInParent = searchInParent;
			this.fromPoolManager = fromPoolManager;
		}

	}

	// Dynamic UIs do not need a destroy
	public class DetachPrefab : SlotChannel
	{
		public string slotName { get; private set; }

        public DetachPrefab(string slotName)
        {
            this.slotName = slotName;
        }
   
    }

	public class Ready : SlotChannel
	{

    }

	#region MODAL UI SUPPORT
	/// <summary>
	/// Modal counterpart of AttachPrefab, carrying the owning screen and navigation node plus a
	/// callback that receives the modal and its view model.
	/// </summary>
	public class AttachModal : SlotChannel
	{
		public Jalbelio.Modals.ModalInsertable insertable { get; private set; }

		public string slotName { get; private set; }

		public string prefabPath { get; private set; }

		public MHScreen screen { get; private set; }

		public Jalbelio.Navigation.Node node { get; private set; }

		public ModalCallback callback { get; private set; }

        public CustomModalSetup customSetup;

		public AttachModal(Jalbelio.Modals.ModalInsertable slot, string slotName, MHScreen _screen, Jalbelio.Navigation.Node node, ModalCallback callback, CustomModalSetup _customSetup = null)
		{
			insertable = slot;

			// MUST BE THE same as the one used in metaproject protomodal 
			this.slotName = slotName;

			screen = _screen;
			this.node = node;

			this.callback = callback;

            this.customSetup = _customSetup;
		}
	}

	public class DetachModal : SlotChannel
	{
		public string slotName { get; private set; }
		public MHScreen screen { get; private set; }
		/// <summary>
		/// Lets the receiver skip any delayed teardown and destroy the modal at once.
		/// </summary>
		public bool destroyImmediately { get; private set; }

		public DetachModal(string slotName, MHScreen _screen, bool destroyImmediately = false)
        {

            this.slotName = slotName;
			screen = _screen;
			this.destroyImmediately = destroyImmediately;
		}
	}

	#endregion

	public class AfterAttach : SlotChannel
	{
		public GameObject parentView;
		public string parentSlotName;
		public List<Slot> childSlots;

		public string functionName = "AfterAttach";

		public AfterAttach(GameObject parentView, string parentSlotName, List<Slot> childSlots)
		{
			this.parentView = parentView;
			this.parentSlotName = parentSlotName;

			this.childSlots = childSlots;
		}

		/// <summary>
		/// Scans childSlots in list order and returns the first slot sharing a label with the
		/// Insertable, or null when none does.
		/// </summary>
		public Slot HasSlotFor(Insertable insert)
		{
			foreach (Slot s in childSlots)
			{
				if (s.Fits(insert))
				{
					return s;
				}
			}
			return null;
		}
	}

	public class CurrentModalChanged : SlotChannel
	{
		public Jalbelio.Modals.ModalViewModel modalVM;

        public CurrentModalChanged(Jalbelio.Modals.ModalViewModel topModal)
        {
			modalVM = topModal;
        }
	}

	/// <summary>
	/// Asks for a resource, named by feature and resource slugs, to be attached to a named slot on
	/// a given screen layer.
	/// </summary>
	public class ForceAttachGameObject : SlotChannel
	{
		public string slotName;
		public Jalbelio.Navigation.Manager.ScreenType layer;

		public string featureSlug;
		public string resourceSlug;

        public CustomModalSetup callback;

		public ForceAttachGameObject(string slotName, Jalbelio.Navigation.Manager.ScreenType layer, string featureSlug, string resourceSlug, CustomModalSetup callback = null)
		{
			this.slotName = slotName;
			this.layer = layer;
			this.featureSlug = featureSlug;
			this.resourceSlug = resourceSlug;
            this.callback = callback;
		}
	}
}
