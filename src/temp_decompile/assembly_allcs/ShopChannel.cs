/*
 * Event types for the shop flow on the event bus. Most derive from ShopEvent and carry the
 * ShopModel of the shop involved, which only their constructors set through the protected setter.
 * The generic currency events take a Currency type parameter instead of a model. When an event has
 * several constructors, the shorter overloads leave the remaining fields at their defaults.
 */
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;
using UnityEngine;

public class ShopChannel : GameEvent
{
	public class ShopEvent : ShopChannel
	{
		/// <summary>
		/// BalanceInfoBubbleOpened and ShopBlockerPressed never assign this, so it stays null on
		/// them.
		/// </summary>
		public ShopModel shopModel { get; protected set; }
	}

	public class ShopModalOpened : ShopEvent
	{
		public Transform modalParent;

		/// <summary>
		/// NarrowLossShopModal publishes this as true when its model has no packages.
		/// </summary>
		public bool loadFailed;

		/// <summary>
		/// This overload leaves modalParent null and loadFailed false.
		/// </summary>
		public ShopModalOpened(ShopModel shopModel)
		{
			this.shopModel = shopModel;
		}

		public ShopModalOpened(ShopModel shopModel, Transform parent, bool loadFailed)
		{
			this.shopModel = shopModel;
			modalParent = parent;
			this.loadFailed = loadFailed;
		}
	}

	public class ConvertDuringRoundOpened : ShopEvent
	{
		public Transform modalParent;

		public ConvertDuringRoundOpened(ShopModel shopModel)
		{
			this.shopModel = shopModel;
		}

		public ConvertDuringRoundOpened(ShopModel shopModel, Transform parent)
		{
			this.shopModel = shopModel;
			modalParent = parent;
		}
	}

	public class ShopModalFinished : ShopEvent
	{
		public bool userPurchased;

		public bool loadFailed;

		public ShopModalFinished(ShopModel shopModel, bool userPurchased, bool loadFailed)
		{
			this.shopModel = shopModel;
			this.userPurchased = userPurchased;
			this.loadFailed = loadFailed;
		}
	}

	public class ConvertDuringRoundFinished : ShopEvent
	{
		public bool userPurchased;

		public ConvertDuringRoundFinished(ShopModel shopModel, bool userPurchased)
		{
			this.shopModel = shopModel;
			this.userPurchased = userPurchased;
		}
	}

	public class BalanceInfoBubbleOpened : ShopEvent
	{
		public bool bubbleOpened;

		public BalanceInfoBubbleOpened(bool bubbleOpened)
		{
			this.bubbleOpened = bubbleOpened;
		}
	}

	public class ShopBlockerPressed : ShopEvent
	{
	}

	public class UseMagincInShop : ShopEvent
	{
		public UseMagincInShop(ShopModel shopModel)
		{
			this.shopModel = shopModel;
		}
	}

	/// <summary>
	/// The type parameter tells which currency's animation finished, so a listener registered for
	/// one currency type gets only those. closeModal is true unless the bool overload is used.
	/// </summary>
	public class CurrencyAnimationFinished<T> : ShopChannel where T : Currency
	{
		public bool closeModal = true;

		public CurrencyAnimationFinished()
		{
		}

		public CurrencyAnimationFinished(bool closeModal)
		{
			this.closeModal = closeModal;
		}
	}

	public class ShopHelpBubbleOpened : ShopEvent
	{
		public ShopHelpBubbleOpened(ShopModel shopModel)
		{
			this.shopModel = shopModel;
		}
	}

	public class CurrencyInfoBubbleOpened : ShopEvent
	{
		public CurrencyName currencyName;

		public MHMonoBehaviour otherModal;

		public CurrencyInfoBubbleOpened(ShopModel shopModel, CurrencyName currencyName, MHMonoBehaviour otherModal)
		{
			this.shopModel = shopModel;
			this.currencyName = currencyName;
			this.otherModal = otherModal;
		}
	}

	public class CurrencyPackReceived<T> : ShopChannel where T : Currency
	{
		public bool withDailyFree;

		public bool fromConversion;

		/// <summary>
		/// Only the constructors set packPosition, and withDailyFree and fromConversion stay false
		/// unless an overload passes them.
		/// </summary>
		public Vector3 packPosition { get; private set; }

		public CurrencyPackReceived(Vector3 position)
		{
			packPosition = position;
		}

		public CurrencyPackReceived(Vector3 position, bool withDF)
		{
			packPosition = position;
			withDailyFree = withDF;
		}

		public CurrencyPackReceived(Vector3 position, bool withDF, bool fromConversion)
		{
			packPosition = position;
			withDailyFree = withDF;
			this.fromConversion = fromConversion;
		}
	}

	/// <summary>
	/// Every nested event inherits this field because each derives from ShopChannel.
	/// </summary>
	public string channelName = "ShopChannel";
}
