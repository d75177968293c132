/*
 * Holds the prefabs used for each kind of pile and for cards, and spawns pooled instances of them
 * into named child slots of inserted board objects. If no discard prefab is assigned, Awake loads
 * one shared Pile prefab for all five pile kinds; a missing card prefab is loaded on its own. Each
 * Fill method spawns from the pool, parents the instance under its slot and resets its local
 * transform.
 */
using Jalbelio.Base;
using Jalbelio.ResourceLoading;
using UnityEngine;

namespace AlraVex
{
	/// <summary>
	/// Designates what solitaire prefabs are to be used for specific piles.
	/// </summary>
	public class SolitaireBoardViewPrefabs : MHMonoBehaviour
	{
		public CardPileViewModel pileDiscardPrefab;
		public CardPileViewModel pileDrawPrefab;
		public CardPileViewModel pileFoundationPrefab;
		public CardPileViewModel pileTableauPrefab;
		public CardPileViewModel pileMovingPrefab;

		public CardViewModel cardPrefab;

		void Awake()
		{
			// Only the discard field decides the fallback; when it is assigned, the other four
			// pile fields are left exactly as set.
			if (pileDiscardPrefab == null)
			{
				var pile = ResourceLoader.LoadPrefab("Pile", "Pile").GetComponent<CardPileViewModel>();
				pileDiscardPrefab = pile;
				pileDrawPrefab = pile;
				pileFoundationPrefab = pile;
				pileTableauPrefab = pile;
				pileMovingPrefab = pile;
			}
			
			if (cardPrefab == null)
			{
				cardPrefab = ResourceLoader.LoadPrefab("Card", "Card").GetComponent<CardViewModel>();
			}
		}

		public CardPileViewModel FillPileDraw(GameObject drawAndDiscardInsertableGO)
		{
			// The slot is the child named Draw; Transform.Find with a plain name searches only
			// direct children.
			var pileGO = PoolManager.SpawnObject(pileDrawPrefab.gameObject);
			var slotGO = drawAndDiscardInsertableGO.transform.Find("Draw").gameObject;
			if(slotGO == null)
			{
				throw new UnityException("Cannot find Draw child in drawAndDiscardInsertableGO");
			}
			pileGO.transform.SetParent(slotGO.transform);
			GameObjectHelper.ResetLocalPositionScaleRotation(pileGO,false);
			return pileGO.GetComponent<CardPileViewModel>();
		}

		public CardPileViewModel FillPileDiscard(GameObject drawAndDiscardInsertableGO)
		{
			var pileGO = PoolManager.SpawnObject(pileDiscardPrefab.gameObject);
			var slotGO = drawAndDiscardInsertableGO.transform.Find("Discard").gameObject;
			if(slotGO == null)
			{
				throw new UnityException("Cannot find Draw child in drawAndDiscardInsertableGO");
			}
			pileGO.transform.SetParent(slotGO.transform);
			GameObjectHelper.ResetLocalPositionScaleRotation(pileGO,false);

			return pileGO.GetComponent<CardPileViewModel>();
		}
		
		public CardViewModel FillCard(GameObject father)
		{
			var cardGO = PoolManager.SpawnObject(cardPrefab.gameObject);
			// Unlike the pile methods, the card is parented with worldPositionStays false, so it
			// keeps its local values rather than its world position before the reset.
			cardGO.transform.SetParent(father.transform,false);
			GameObjectHelper.ResetLocalPositionScaleRotation(cardGO,false);

			return cardGO.GetComponent<CardViewModel>();
		}
		
		public CardPileViewModel FillFoundation(GameObject AttachedFoundationInsertableGO, CardSuit foundationSuit)
		{
			// The slot name is Pile_ joined with the suit's entry in CardDebug.CardSuitVerbose,
			// and the child must carry exactly that name.
			var slotName = "Pile_" + CardDebug.CardSuitVerbose[foundationSuit];
			var pileGO = PoolManager.SpawnObject(pileFoundationPrefab.gameObject);
			var slotGO = AttachedFoundationInsertableGO.transform.Find(slotName).gameObject;
			if(slotGO == null)
			{
				throw new UnityException("Cannot find " + slotName + " child in AttachedFoundationInsertableGO");
			}
			pileGO.transform.SetParent(slotGO.transform);
			GameObjectHelper.ResetLocalPositionScaleRotation(pileGO,false);
			return pileGO.GetComponent<CardPileViewModel>();
		}

		public CardPileViewModel FillPileTableau(GameObject AttachedTableauInsertableGO, int pileIndex)
		{
			// Example: pileIndex 3 gives the slot name Pile3, with no underscore, unlike the
			// foundation slot names.
			var slotName = "Pile" + pileIndex.ToString();
			var pileGO = PoolManager.SpawnObject(pileTableauPrefab.gameObject);
			var slotGO = AttachedTableauInsertableGO.transform.Find(slotName).gameObject;
			if(slotGO == null)
			{
				throw new UnityException("Cannot find " + slotName + " child in AttachedTableauInsertableGO");
			}
			pileGO.transform.SetParent(slotGO.transform);
			GameObjectHelper.ResetLocalPositionScaleRotation(pileGO,false);
			return pileGO.GetComponent<CardPileViewModel>();			
		}

		public CardPileViewModel FillPileMoving( GameObject movingPileInsertableGO)
		{
			var pileGO = PoolManager.SpawnObject(pileMovingPrefab.gameObject);
			// The moving pile has no named slot; the given object itself becomes the parent.
			var slotGO = movingPileInsertableGO;
			
			pileGO.transform.SetParent(slotGO.transform);
			GameObjectHelper.ResetLocalPositionScaleRotation(pileGO,false);
			return pileGO.GetComponent<CardPileViewModel>();			
		}

	}
}
