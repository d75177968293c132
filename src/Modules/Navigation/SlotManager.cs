/*
 * Places GameObjects into named slots in response to SlotChannel events and clears them out again.
 * Slots are found either by label among Slot components under the MHNavManager object or, for
 * modals, as named children of a Canvas layer object, where a missing slot is created from the
 * modal_slot prefab. An attach clears the slot's children and parents the new object with a reset
 * local transform. AfterAttach then announces the Slot components inside the new object so
 * listeners can fill them. An attach whose slot lacks a Slot component or does not fit the
 * insertable throws UnityException.
 */
using DG.Tweening;
using Jalbelio;
using Jalbelio.ResourceLoading;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;





public class SlotManager : MHMonoBehaviour
{
	/// <summary>
	/// Found through GameObject.Find on first use by either lookup path and cached; while no active
	/// object with that name exists, each lookup tries again.
	/// </summary>
	private GameObject MHNavManagerGO;
	/// <summary>
	/// Canvas layer objects keyed by the ScreenType name, filled by FindLayerObject; no code here
	/// removes entries.
	/// </summary>
	private Dictionary<string, GameObject> layerObjects = new Dictionary<string, GameObject>();


	#region Monobehaviour Methods

	void Start()
	{
		base.Start();

		eventBus.AddListener<SlotChannel.AttachPrefab>(this, onAttachPrefab);
		eventBus.AddListener<SlotChannel.DetachPrefab>(this, onDetachPrefab);
		eventBus.AddListener<SlotChannel.AttachGameObject>(this, onAttachGameObject);
		eventBus.AddListener<SlotChannel.ForceAttachGameObject>(this, onForceAttachGameObject);
		eventBus.AddListener<SlotChannel.AttachModal>(this, atAttachModal);
		eventBus.AddListener<SlotChannel.DetachModal>(this, atDetachModal);

		// Listeners are registered before Ready is published, so slot events sent in response to
		// Ready are not missed.
		eventBus.Publish(new SlotChannel.Ready());
		EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<SlotManager>(this));
	}

	#endregion

	#region Events

	void onDetachPrefab(SlotChannel.DetachPrefab prefabEvent)
	{
		GameObject slot = FindSlotByName(prefabEvent.slotName);
		slot.transform.ClearChildren();
	}

	void onAttachGameObject(SlotChannel.AttachGameObject attachEvent)
	{
		// The insertable's own object is moved into the slot, not copied.
		GameObject gameObjectToAttach = attachEvent.insertable.gameObject;

		if (gameObjectToAttach == null)
		{
			throw new UnityException("Missing GameObject");
		}

		GameObject foundSlotObject = FindSlotByName(attachEvent.slotName);
		if (foundSlotObject == null)
		{
			throw new UnityException("Missing slot GO " + attachEvent.slotName);
		}

		Slot foundSlot = foundSlotObject.GetComponent<Slot>();
		// Fit is decided by the Slot component against the insertable; a slot object without a
		// Slot component counts as not fitting.
		if (foundSlot != null && foundSlot.Fits(attachEvent.insertable))
		{
			// The previous occupant is cleared first, so the new object replaces whatever the slot
			// held.
			foundSlotObject.transform.ClearChildren();

			gameObjectToAttach.transform.SetParent(foundSlotObject.transform);
			gameObjectToAttach.ResetLocalPositionScaleRotation();

			gameObjectToAttach.name = attachEvent.insertable.name;
			AfterAttach(gameObjectToAttach, attachEvent.slotName);
		}
		else
		{
			// Cleanup of the rejected object happens before the exception, since nothing after the
			// throw runs.
			GameObjectHelper.Clear(gameObjectToAttach, false);


			if (foundSlot == null || attachEvent.insertable == null)
			{
				throw new UnityException("No Slot Component on " + foundSlotObject.name);
			}
			else
			{
				throw new UnityException("Slot with labels: " + foundSlot.ToString() + " does not fit " + attachEvent.insertable.ToString());
			}
			
		}
	}

	protected void onForceAttachGameObject(SlotChannel.ForceAttachGameObject e)
	{
		GameObject foundSlotObject = FindSlotByName(e.slotName, e.layer);
		GameObject prefab = ResourceLoader.LoadPrefab(e.featureSlug, e.resourceSlug);
		GameObject gameObjectToAttach = Instantiate(prefab) as GameObject;
		var insertable = gameObjectToAttach.GetComponent<Insertable>();

		// The new instance goes through the ordinary attach path, so a slot that does not fit
		// clears it and throws before the callback runs.
		onAttachGameObject(new SlotChannel.AttachGameObject(insertable, e.slotName));
		if(e.callback != null)
		{
			e.callback.Invoke(gameObjectToAttach);
		}

	}

	void onAttachPrefab(SlotChannel.AttachPrefab prefabEvent)
	{
		if (prefabEvent.insertable == null)
		{
			throw new UnityException("AttachPrefab but insertable is null");
		}

		GameObject gameObjectToAttach;


		// fromPoolManager chooses a PoolManager spawn over a fresh Instantiate of the insertable's
		// object.
		if (prefabEvent.fromPoolManager)
		{
			gameObjectToAttach = PoolManager.SpawnObject(prefabEvent.insertable.gameObject);
		}
		else
		{
			gameObjectToAttach = Instantiate(prefabEvent.insertable.gameObject) as GameObject;
		}


		GameObject foundSlotObject = FindSlotByName(prefabEvent.slotName, prefabEvent.searchInParent);
		if (foundSlotObject == null)
		{
			throw new UnityException("Cannot attach prefab, no slot found " + prefabEvent.slotName);
		}

		Slot foundSlot = foundSlotObject.GetComponent<Slot>();
		if (foundSlot != null && foundSlot.Fits(prefabEvent.insertable))
		{
			foundSlotObject.transform.ClearChildren();

			gameObjectToAttach.transform.SetParent(foundSlotObject.transform);
			gameObjectToAttach.ResetLocalPositionScaleRotation();

			// Unlike the GameObject attach, the instance is named after prefabPath rather than the
			// insertable's name.
			gameObjectToAttach.name = prefabEvent.prefabPath;
			AfterAttach(gameObjectToAttach, prefabEvent.slotName);
			// The callback runs only on success and after AfterAttach, so slots inside the new
			// object have already been announced.
			if (prefabEvent.callback != null)
			{
				prefabEvent.callback.Invoke(gameObjectToAttach);
			}
		}
		else
		{
			GameObjectHelper.Clear(gameObjectToAttach.gameObject, false);


			if (foundSlot == null)
			{
				throw new UnityException("No Slot Component on " + foundSlotObject.name);
			}
			else
			{
				throw new UnityException("Slot with labels: " + foundSlot.ToString() + " does not fit " + prefabEvent.insertable.ToString());
			}
		}


	}

	void atAttachModal(SlotChannel.AttachModal modalEvent)
	{
		// The layer-based overload looks up a direct child by name under the screen's Canvas layer
		// and creates it when absent.
		var foundSlotObject = FindSlotByName(modalEvent.slotName, modalEvent.screen.screenType);
		Slot foundSlot = foundSlotObject.GetComponent<Slot>();

		if (foundSlot == null)
		{
			throw new UnityException("onAttachModal Missing slot " + modalEvent.slotName + " from scene");
		}

		if (foundSlot.Fits(modalEvent.insertable))
		{
			//if there is a modal here close/Destroy it as well
			foundSlotObject.transform.ClearChildren();

			//attach view controller
			var viewGO = Instantiate(ResourceLoader.LoadPrefab("MHModal", "modal_base")) as GameObject;
			if (viewGO == null)
			{
				throw new UnityException("onAttachModal Cannot instantiate insertable.modalPrefab");
			}
			viewGO.transform.SetParent(foundSlotObject.transform);
			// In Unity UI later siblings draw on top, so moving both the view and its slot last
			// puts the modal above the other children of the layer.
			viewGO.transform.SetAsLastSibling();
			foundSlotObject.transform.SetAsLastSibling();

			//attach modal game object insertable
			var modalContentGO = Instantiate(modalEvent.insertable.gameObject) as GameObject;

			if (modalContentGO == null)
			{
				throw new UnityException("onAttachModal Cannot instantiate modalEvent.insertable");
			}

			//init view modal with a model
			var modalView = viewGO.GetComponent<ModalViewModel>();
			// The view is initialised from the content's ModalInsertable options, so the content
			// prefab needs a ModalInsertable component.
			modalView.Init(modalContentGO.GetComponent<ModalInsertable>().modalOptions, foundSlotObject.name);
			modalView.screen = modalEvent.screen;
			modalView.node = modalEvent.node;

		
			viewGO.ResetLocalPositionScaleRotation(true);

			//preform any custom setup
			modalEvent.customSetup(modalContentGO);
			// customSetup has already run on the still unparented content; AttachModal links the
			// content to the view before it is parented and before AtModalAttach is published.
			var modalInsertable = modalContentGO.GetComponent<ModalInsertable>();
			modalInsertable.AttachModal(modalView);

			modalView.modal.myBus.SetNameForDebug("Modal " + modalEvent.slotName);

			// Content goes under the view's content holder, not under the slot, so the view
			// remains the slot's direct child.
			modalContentGO.transform.SetParent(modalView.myContentGO.transform);
			modalContentGO.transform.SetAsLastSibling();

			//preform any modal init
			modalView.GetModel().myBus.Publish(new ModalChannel.AtModalAttach(modalView));

			// reset the modal content relative to its parent
			modalContentGO.ResetLocalPositionScaleRotation(true);
			// customSetup and callback are invoked without null checks, so an AttachModal event
			// must carry both.
			modalEvent.callback(modalView.GetModel(), modalView);

			// AfterAttach receives the content rather than the base view, so only slots inside the
			// content are announced.
			AfterAttach(modalContentGO, modalEvent.slotName);
			this.Log("SlotManager NTVM", "AttachedModal - ",
					modalContentGO.gameObject.name);
		}
		else
		{
			throw new UnityException("Slot with labels: " + foundSlot.ToString() + " does not fit " + modalEvent.insertable.ToString());
		}

	}

	void atDetachModal(SlotChannel.DetachModal modalEvent)
	{

		//first we destroy modal from the slot
		var foundSlotObject = FindSlotByName(modalEvent.slotName, modalEvent.screen.screenType);
		Slot foundSlot = foundSlotObject.GetComponent<Slot>();

		if (foundSlot == null)
		{
			throw new UnityException("atDetachModal Missing slot " + modalEvent.slotName + " from scene");
		}

		// GetComponentInChildren checks the slot object itself first and, by default, skips
		// inactive objects.
		ModalViewModel modal = foundSlotObject.transform.GetComponentInChildren<ModalViewModel>();
		if (modal == null)
		{
			throw new UnityException("atDetachModal Missing modal in slot " + modalEvent.slotName + " from scene");
		}

		this.Log("SlotManager NTVM", "DeatchModal - "
					, modal.modalContent.gameObject.name
					, modalEvent.destroyImmediately.ToString());



		//DELETE GameObject modal
		foundSlotObject.transform.ClearChildren(modalEvent.destroyImmediately);
	}

	#endregion

	#region BACKING METHODS

	/// <summary>
	/// Scans every Slot under parent, inactive ones included, and returns the last one whose labels
	/// contain slotName, or null when none match; a slot labelled Main and Popup matches either
	/// name. Duplicates are logged as errors and the later one in hierarchy order wins. With parent
	/// null the search root is the cached MHNavManager object.
	/// </summary>
	public GameObject FindSlotByName(string slotName, GameObject parent = null)
	{
		if (parent == null)
		{
			if (MHNavManagerGO == null)
			{
				MHNavManagerGO = GameObject.Find("MHNavManager") as GameObject;
			}
			parent = MHNavManagerGO;
		}

		List<Slot> allSlot = new List<Slot>(parent.GetComponentsInChildren<Slot>(true));

		GameObject bestSlot = null;
		foreach (var slot in allSlot)
		{
			// An unlabelled slot can never match, so it is skipped with a warning instead of
			// ending the search.
			if (slot.labels == null || slot.labels.Length == 0)
			{
				Logger.Warn("Found Slot without labels on " + slot.name);
				continue;
			}

			var labels = new List<string>(slot.labels);
			if (labels.Contains(slotName))
			{
				if (bestSlot != null)
				{
					Debug.LogError("Duplicate slot found on scene: "
						+ slotName + ", a bug will certainly occur."
						+ slot.gameObject.name + "&" + bestSlot.gameObject.name);
				}
				bestSlot = slot.gameObject;
			}
		}

		return bestSlot;
	}






	void AfterDetach(GameObject detachedGameObject, string slotName)
	{


	}

	/// <summary>
	/// Maps a ScreenType to the MHNavManager child named Canvas plus its name, so Home gives
	/// CanvasHome, and caches it by that name; when no such child exists, aux is null and reading
	/// aux.gameObject throws.
	/// </summary>
	GameObject FindLayerObject(Jalbelio.Navigation.Manager.ScreenType layer)
	{
		var key = layer.ToString();


		if (MHNavManagerGO == null)
		{
			MHNavManagerGO = GameObject.Find("MHNavManager") as GameObject;
		}

		GameObject foundLayerObject;
		//if the canvas layer is cached return it
		if (layerObjects.ContainsKey(key))
		{
			foundLayerObject = layerObjects[key];
		}
		else
		{
			//look for CanvasHome or CanvasModal or ... and get the specified one,
			var aux = MHNavManagerGO.transform.FindChild("Canvas" + key);
			foundLayerObject = aux.gameObject;

			layerObjects.Add(layer.ToString(), foundLayerObject);
		}

		return foundLayerObject;
	}

	/// <summary>
	/// Looks up a child named exactly slotName under the layer object, not a label match. When it
	/// is absent, the modal_slot prefab is instantiated there with slotName written to its name and
	/// first label, so both this lookup and the label search can find it afterwards.
	/// </summary>
	public GameObject FindSlotByName(string slotName, Jalbelio.Navigation.Manager.ScreenType layer)
	{
		GameObject layerObject = FindLayerObject(layer);
		var slotAux = layerObject.transform.Find(slotName);
		GameObject foundSlotObject;


		if (slotAux == null)
		{
			foundSlotObject = Instantiate(ResourceLoader.LoadPrefab("MHModal", "modal_slot")) as GameObject;

			foundSlotObject.transform.SetParent(layerObject.transform);
			foundSlotObject.name = slotName;
			// Only index 0 is overwritten, so the prefab's Slot must already hold at least one
			// label entry.
			foundSlotObject.GetComponent<Slot>().labels[0] = slotName;
			foundSlotObject.ResetLocalPositionScaleRotation(true);
		}
		else
		{
			foundSlotObject = slotAux.gameObject;
		}

		return foundSlotObject;
	}

	/// <summary>
	/// Collects every Slot inside the attached object, inactive ones included, and publishes them
	/// in AfterAttach so listeners such as slot watchers can fill nested slots; it then runs the
	/// AtAttached action of the nearest Slot.
	/// </summary>
	private void AfterAttach(GameObject attachedGameObject, string slotName)
	{
		List<Slot> allChildrenSlots = new List<Slot>(attachedGameObject.GetComponentsInChildren<Slot>(true));

		if (enabledLogging)
		{
			// Each child slot is listed with its labels, as in Header = [Title,Back,], or the word
			// null when there are none.
			var logSlots = allChildrenSlots.Count == 0 ? "null" : string.Empty;
			foreach (var childSlot in allChildrenSlots)
			{
				logSlots += childSlot.gameObject.name + " = [";
				foreach (var label in childSlot.labels)
				{
					logSlots += label + ",";
				}
				logSlots += "] ";
			}
			this.Log("SlotManager", attachedGameObject.name + " AfterAttach found " + logSlots);
		}

		eventBus.Publish(new SlotChannel.AfterAttach(attachedGameObject, slotName, allChildrenSlots));

		//preform any after attach Actions specied in Slot
		Slot slot = attachedGameObject.GetComponentInParent<Slot>();
		// GetComponentInParent starts at the attached object itself, so a Slot on that object
		// takes precedence over the slot it was placed into.
		if (slot != null && slot.AtAttached != null)
		{
			slot.AtAttached.Invoke();
		}


	}

	#endregion



}
