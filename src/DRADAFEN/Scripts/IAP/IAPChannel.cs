using Jalbelio.Events;

namespace DRADAFEN
{
	/// <summary>
	/// In-app purchases: a view asks for a package, the purchase manager answers with PurchaseEnd.
	/// </summary>
	public class IAPChannel : GameEvent
	{
		public string channelName = "IAPChannel";

		public class PurchaseStart : IAPChannel
		{
			public CurrencyPackage package { get; private set; }

			public PurchaseStart(CurrencyPackage package)
			{
				this.package = package;
			}
		}

		public class PurchaseEnd : IAPChannel
		{
			public CurrencyPackage package { get; private set; }
			public PurchaseResult result { get; private set; }
			public PurchaseResponse response { get; private set; }

			public PurchaseEnd(CurrencyPackage package, PurchaseResult result, PurchaseResponse response)
			{
				this.package = package;
				this.result = result;
				this.response = response;
			}
		}

		/// <summary>
		/// A view waits for the store packages: the callback runs once they are loaded (at once if they are).
		/// </summary>
		public class PackagesStatus : IAPChannel
		{
			public delegate void ReadyCallback();

			public UnityEngine.Object sender { get; private set; }
			public ReadyCallback callback { get; private set; }

			public PackagesStatus(UnityEngine.Object sender, ReadyCallback callback)
			{
				this.sender = sender;
				this.callback = callback;
			}
		}

		/// <summary>
		/// The IAP layer finished loading the packages.
		/// </summary>
		public class InitReady : IAPChannel
		{
		}
	}
}
