/*
 * Base for shop offers. It holds a sku, the price parsed from it, targeting data, tags and the
 * list of IAPProduct items the offer grants. The constructor stores its arguments and then calls
 * the abstract ParseSku, which each subclass uses to fill priceSku and products. A sku without
 * "free" in it must yield at least one product, or construction throws. Consume forwards the
 * purchase result to every product, and UpdatePlayerStatus moves the user between paying tiers
 * through a UserManager obtained from the event bus.
 */
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;
using System.Collections.Generic;
using UnityEngine;
using AlraVex;

namespace DRADAFEN {

	public abstract class CurrencyPackage : MHObject
	{
		public enum TagType
		{
			BestValue,
			MostPopular,
			Smallest
		}

		protected string sku;

		protected float priceSku = 0f;

		protected List<IAPProduct> products;

		protected PayingStatus targetUser = PayingStatus.nonPayer;

		protected OfferType offerType = OfferType.none;

		protected List<ShopType> shopTypeList = new List<ShopType>{ ShopType.defaultShop };

		protected List<TagType> tags;

		/// <summary>
		/// Static, so one UserManager reference is shared by every package once any of them
		/// receives it.
		/// </summary>
		protected static UserManager userManager;

		protected bool isFree = false;

		/// <summary>
		/// Set to false by the daily-free and rewarded-ad subclasses.
		/// </summary>
		protected bool isStorePackage = true;

		public CurrencyPackage (string sku, PayingStatus target, OfferType type, List<ShopType> list, bool isFree = false, IEnumerable<TagType> tags = null)
		{
			this.sku = sku;
			this.targetUser = target;
			this.offerType = type;
			this.shopTypeList = list;
			this.isFree = isFree;
			if (tags != null) {
				// The tags are copied into a new list, so AddTag does not change the caller's
				// collection.
				this.tags = new List<TagType> (tags);
			}
			// ParseSku runs here, inside the base constructor and before any subclass constructor
			// body, so subclass fields assigned in those bodies are not yet set during parsing.
			this.ParseSku ();

			// A sku containing "free" may leave products empty; any other sku with a null or empty
			// product list aborts construction with UnityException.
			if (sku.Contains ("free") == false) {
				if (this.products == null || this.products.Count == 0) {
					throw new UnityException ("Package but contains no products." + sku);
				}
			}
		}

		public string name { get; set; }

		public float price { get; set; }

		public string displayPrice { get; set; }

		public string currencyCode { get; set; }

		public int purchaseNumber { get; set; }

		public CurrencyName currencyType { get; protected set; }


		public string GetSku ()
		{
			return sku;
		}

		public float GetPriceSku ()
		{
			return this.priceSku;
		}

		public List<IAPProduct> GetProducts ()
		{
			return this.products;
		}

		public IAPProduct GetFirstProduct ()
		{
			if (this.products == null || this.products.Count == 0)
				return null;

			return this.products [0];
		}

		/// <summary>
		/// Matches the exact runtime type, so a subclass of T is not returned; the first match
		/// wins.
		/// </summary>
		public T GetProduct<T> () where T : IAPProduct
		{
			if (this.products == null || this.products.Count == 0)
				return null;

			foreach (IAPProduct p in this.products) {
				if (p.GetType () == typeof(T)) {
					return p as T;
				}
			}

			return null;
		}

		public PayingStatus GetTargetUser ()
		{
			return this.targetUser;
		}

		public OfferType GetOfferType ()
		{
			return this.offerType;
		}

		public List<ShopType> GetShopType ()
		{
			return this.shopTypeList;
		}

		public bool HasTag (TagType tag)
		{
			return tags != null && tags.Contains (tag);
		}

		public void AddTag (TagType tag)
		{
			// Creates the list on demand and ignores a tag that is already present.
			if (this.tags == null) {
				this.tags = new List<TagType> ();
			}
			if (!this.tags.Contains (tag)) {
				this.tags.Add (tag);
			}
		}

		public List<TagType> GetTags ()
		{
			return this.tags;
		}

		public bool IsFree ()
		{
			return this.isFree;
		}

		public bool IsStorePackage ()
		{
			return isStorePackage;
		}

		public virtual void Consume (PurchaseResult purchaseResult)
		{
			// Every product receives the same result, and each product decides which results grant
			// anything.
			foreach (IAPProduct p in this.products) {
				p.Consume (purchaseResult);
			}
		}

		public void CheckAndUpdatePlayerStatus (PurchaseResult purchaseResult)
		{
			// Only success changes the paying tier; skippedFlow and failures leave it unchanged.
			if (purchaseResult == PurchaseResult.success) {
				UpdatePlayerStatus ();
			}
		}

		public virtual bool IsValid ()
		{
			return true;
		}

		public abstract void ParseSku ();

		public override string ToString ()
		{
			return string.Format ("[CurrencyPackage: sku={0}]", this.sku);
		}

		public virtual bool HasAnyProductValidForDolphinUpgrade ()
		{
			// The threshold applies to the sku price, not to a product amount: a priceSku of 9.99
			// gives false and 10 gives true.
			return this.GetPriceSku () >= 10f;
		}

		protected void UpdatePlayerStatus ()
		{
			// The check after this subscription passes only if the bus delivered the UserManager
			// during AddListener or an earlier call already stored it.
			if (userManager == null) {
				EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<UserManager>> (this, (StickyChannel.ProviderRequestAsync<UserManager> ev) => userManager = ev.instance);
			}

			if (userManager == null) {
				Debug.LogError ("UpdatePlayerStatus but dont have UserManager");
				return;
			}

			// Example: noData and nonPayer users become regular at any price; a regular user
			// buying a 19.99 package becomes dolphin, but stays regular after a 4.99 one.
			if (userManager.GetLocalDataPayingStatus () == PayingStatus.noData || userManager.GetLocalDataPayingStatus () == PayingStatus.nonPayer) {
				userManager.UserPayingStatus = PayingStatus.regular;
			} else {
				if (userManager.GetLocalDataPayingStatus () == PayingStatus.regular && HasAnyProductValidForDolphinUpgrade ()) {
					userManager.UserPayingStatus = PayingStatus.dolphin;
				}
			}
		}
	}
}
