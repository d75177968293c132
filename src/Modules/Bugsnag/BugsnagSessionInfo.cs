using UnityEngine;

public class BugsnagSessionInfo : MonoBehaviour
{
	public BugsnagSessionInfo(){}

	void Start ()
	{
#if ( UNITY_ANDROID || UNITY_IOS || UNITY_TVOS) && (!UNITY_EDITOR)
		AddRenlaLorListeners();
#endif
		Bugsnag.AddToTab("session", "MHSessionID", MHSessionID.Get());

	}

	void Update ()
	{

	}

#region RenlaLor
#if ( UNITY_ANDROID || UNITY_IOS || UNITY_TVOS) && (!UNITY_EDITOR)
	private void AddRenlaLorListeners ()
	{
		Jalbelio.Events.EventBus.Instance.AddListener<PlayerPropertiesChannel.FacebookIdPropertyUpdate>(this, AtFacebookIdUpdate);
		Jalbelio.Events.EventBus.Instance.AddListener<PlayerPropertiesChannel.PayingStatusPropertyUpdate>(this, AtPayingStatusUpdate);
		Jalbelio.Events.EventBus.Instance.AddListener<Jalbelio.Currencies.CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Jalbelio.Currencies.Currency.Magic>>(this, AtMagicQuantityUpdate);
		Jalbelio.Events.EventBus.Instance.AddListener<PlayerPropertiesChannel.AiLevelPropertyUpdate>(this, AtAiLevelUpdate);
		Jalbelio.Events.EventBus.Instance.AddListener<PlayerPropertiesChannel.UserLifetimePropertyUpdate>(this, AtLifetimeReset);

	}

	private void AtFacebookIdUpdate (PlayerPropertiesChannel.FacebookIdPropertyUpdate ev)
	{
		Bugsnag.AddToTab("session", "fb_id", ev.facebookId == null ? "null":ev.facebookId.ToString());
	}

	private void AtPayingStatusUpdate(PlayerPropertiesChannel.PayingStatusPropertyUpdate ev)
	{
		Bugsnag.AddToTab("session", "paying", ev.newValue.ToString());
	}

	private void AtMagicQuantityUpdate(Jalbelio.Currencies.CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Jalbelio.Currencies.Currency.Magic> ev)
	{
		Bugsnag.AddToTab("session", "magic", ev.newValue.ToString());
	}

	private void AtAiLevelUpdate(PlayerPropertiesChannel.AiLevelPropertyUpdate ev)
	{
		Bugsnag.AddToTab("session", "ai_level", ev.aiLevel.ToString());
	}

	private void AtLifetimeReset(PlayerPropertiesChannel.UserLifetimePropertyUpdate ev)
	{
		Bugsnag.AddToTab("session", "lifetime", ev.lifetimeDays.ToString());
	}
#endif
#endregion
}
