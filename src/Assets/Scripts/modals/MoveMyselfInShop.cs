/*
 * Reparents this object into a shop modal while a shop of a listed type is open and puts it back
 * when that shop closes. ShopModalOpened and ConvertDuringRoundOpened both lead to ShopOpened, and
 * the two matching finished events lead to ShopClosed. ShopOpened saves the parent, local scale,
 * world rotation and local position, then reparents; ShopClosed restores them. The local position
 * is restored only when moveBackToOriginalLocalPosition is set. OnMoveToShop and OnMoveBack let
 * scene wiring react after each move.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using DRADAFEN;
using UnityEngine;
using UnityEngine.Events;

namespace AlraVex
{
	public class MoveMyselfInShop : MHMonoBehaviour
	{
		/// <summary>
		/// Only these shop types move the object; an empty array matches none.
		/// </summary>
		public ShopType[] shopTypes;
		public bool moveBackToOriginalLocalPosition = false;
		
		public UnityEvent OnMoveToShop = new UnityEvent();
		public UnityEvent OnMoveBack = new UnityEvent();

		protected Transform originalParent;
		protected Vector3 originalScale;
		protected Quaternion originalRotation;
		protected Vector3 originalLocalPosition;
		
		void Start()
		{
			base.Start();

			EventBus.Instance.AddListener<ShopChannel.ShopModalOpened>(
				this,
				(ev) =>
				{
					ShopOpened(ev.shopModel.GetShopType(), ev.modalParent);
				});
			
			EventBus.Instance.AddListener<ShopChannel.ShopModalFinished>(
				this,
				(ev) =>
				{
					ShopClosed(ev.shopModel.GetShopType());
				});
			
			EventBus.Instance.AddListener<ShopChannel.ConvertDuringRoundOpened>(
				this,
				(ev) =>
				{
					ShopOpened(ev.shopModel.GetShopType(), ev.modalParent);
				});
			
			EventBus.Instance.AddListener<ShopChannel.ConvertDuringRoundFinished>(
				this,
				(ev) =>
				{
					ShopClosed(ev.shopModel.GetShopType());
				});
		}

		protected void ShopClosed(ShopType shopType)
		{
			if (IsAValidShopType(shopType))
			{
				this.Log("MoveMyselfInShop ", this.gameObject.name + " move back");
				// SetParent keeps the world position, so without the flag below the object stays
				// where it sat in the modal.
				this.transform.SetParent(this.originalParent);
				this.transform.localScale = this.originalScale;
				// Rotation is saved and restored in world space.
				this.transform.rotation = this.originalRotation;
				if (moveBackToOriginalLocalPosition)
				{
					this.transform.localPosition = this.originalLocalPosition;
				}
				this.OnMoveBack.Invoke();
			}
		}

		protected void ShopOpened(ShopType shopType, Transform modalParent)
		{
			if (IsAValidShopType(shopType))
			{
				if(this.gameObject == null) Debug.LogError("MoveMyselfInShop me GO is null");
				if(modalParent.gameObject == null) Debug.LogError("MoveMyselfInShop e.modalParent GO is null");
				 
				this.Log("MoveMyselfInShop ", this.gameObject.name + " move to " + modalParent.gameObject.name);
				// Each open overwrites the saved state, so a close restores what was current just
				// before the latest open.
				this.originalParent = this.transform.parent;
				this.originalScale = this.transform.localScale;
				this.originalRotation = this.transform.rotation;
				this.originalLocalPosition = this.transform.localPosition;
				// The world position is kept, so the object stays visually in place inside the
				// modal.
				this.transform.SetParent(modalParent);
				this.OnMoveToShop.Invoke();
			}
		}

		protected bool IsAValidShopType(ShopType shopType)
		{
			// Linear scan; the same type listed twice has no extra effect.
			foreach (var st in shopTypes)
			{
				if (st == shopType)
				{
					return true;
				}
			}

			return false;
		}
		
		void OnDestroy()
		{
			eventBus.RemoveAllListeners(this);
		}
	}
}
