/*
 * Feeds the cross-promo SDK with identification, device, user, currency and tournament parameters,
 * and fills XPromo slots with banners. The constructor sets the static identification, registers a
 * null placeholder for each required manager, then listens for provider events. Each manager that
 * arrives is stored, pushes its parameters and triggers a readiness check. Once every placeholder
 * is filled, live-update listeners are added and the RenlaLor singleton is created, which starts
 * banner loading. Many parameter changes travel as XPromoChannel.UpdateParam events, which the
 * constructor's own listener forwards to RenlaLor.SetParam.
 */
using System.Collections;
using System.Collections.Generic;

using RenlaLor = CrossPromo.RenlaLor;
using MHxPromo = CrossPromo.MHxPromo;

using AlraVex;

using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Diamonds;
using Jalbelio.Events;
using static Jalbelio.Events.PrivateChannel;
using static Jalbelio.Events.StickyChannel;
using static Jalbelio.Events.XPromoChannel;

using UnityEngine;

public class RenlaLorManager : MHObject
{
	/// <summary>
	/// Receives the attacher returned by LoadBanners, or null when no banner was shown.
	/// </summary>
	public delegate void BannerAttached(CrossPromo.IBannerAttacher instance);

	UserManager userManager;
	MagicManager magicManager;
	StatsManager statsManager;
	TournamentManager tournamentManager;
	DiamondsManager diamondManager;

	// keys are human readable names for debugging
	private Dictionary<string, object> requiredManagers = new Dictionary<string, object>();

	public RenlaLorManager()
	{
		// Defaults to the Android code, so any platform other than iPhone, the editor included, is
		// identified as "and".
		var platformCode = "and";

		if (Application.platform == RuntimePlatform.Android)
		{
			platformCode = "and";
		}
		else if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			platformCode = "ios";
		}

		// For example, projectCode "abc" on an iPhone build gives the identifier "abc_ios".
		RenlaLor.SetIdentifier(ConfigManager.ConfigMain.projectCode + "_" + platformCode);
		RenlaLor.SetIsEnabled(true);

		// is_jalbelio is 1 in development builds and 0 otherwise.
		RenlaLor.SetParam(MHxPromo.Param.is_jalbelio, Debug.isDebugBuild?1 : 0);
		RenlaLor.SetParam(MHxPromo.Param.megasale_on, 0);
		RenlaLor.SetParam(MHxPromo.Param.sdk_version, RenlaLor.VERSION);

		// Every UpdateParam published anywhere, including by this class's own handlers, reaches
		// ValidatorData through this listener.
		EventBus.Instance.AddListener<XPromoChannel.UpdateParam>(this, ev => {
			RenlaLor.SetParam(ev.name, ev.value);
		});

		EventBus.Instance.AddListener<SlotChannel.AfterAttach>(this, AtAfterAttach);
		// Placeholders are registered before the provider listeners below, so a provider that
		// arrives early cannot make AfterProviderReceived treat a partial set as complete.
		GetRequiredProviders();
		AddGeneralCrossPromoParams();

		// Each provider listener stores its manager, overwrites the null placeholder, pushes that
		// manager's parameters and rechecks readiness.
		EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<UserManager>>(this, ev => {
			userManager = ev.instance;
			requiredManagers["userManager"] = userManager;
			AddUserCrossPromoParams();
			AfterProviderReceived();
		});

		// This listener is added even without a MagicMHModule; then no magic key is awaited, and a
		// received manager is simply added through the indexer.
		EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<MagicManager>>(this, ev => {
			magicManager = ev.instance;
			requiredManagers["magicManager"] = magicManager;
			AddMagicCrossPromoParams();
			AfterProviderReceived();
		});

		// initiate diamonds manager if exist
		var diamondsMh = MHObject.GetMHModule<DiamondsMHModule>(); 
		// Uses the same condition as GetRequiredProviders, so a diamonds manager is awaited
		// exactly when this listener exists.
		if (diamondsMh != null && diamondsMh.enabled.AsBool)
		{
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<DiamondsManager>>(this, ev => {
				diamondManager = ev.instance;
				requiredManagers["diamondManager"] = diamondManager;
				AddDiamondCrossPromoParams();
				AfterProviderReceived();
			});
		}

		EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<StatsManager>>(this, ev => {
			statsManager = ev.instance;
			requiredManagers["statsManager"] = statsManager;
			AddTournamentStatisticsCrossPromoParams();
			AfterProviderReceived();
		});

		EventBus.Instance.Publish(new ProviderRequestAsync<RenlaLorManager>(this));
	}

	/// <summary>
	/// Add throws on a duplicate key, so this must run only once per instance.
	/// </summary>
	private void GetRequiredProviders()
	{
		//request every xpromo required managers
		
		requiredManagers.Add("userManager", null);
		var magicMh = MHObject.GetMHModule<MagicMHModule>();
		if (magicMh != null)
		{
			requiredManagers.Add("magicManager", null);
		}
		requiredManagers.Add("statsManager", null);
		var diamondsMh = MHObject.GetMHModule<DiamondsMHModule>();
		if (diamondsMh != null && diamondsMh.enabled.AsBool)
		{
			requiredManagers["diamondManager"] = null;
		}
	}

	/// <summary>
	/// Ready only when no entry is null; for example, with userManager and statsManager received
	/// but magicManager still null, nothing happens until the magic provider arrives.
	/// </summary>
	private void AfterProviderReceived()
	{
		bool ready = true;
		foreach (var kvp in requiredManagers)
		{
			if (kvp.Value == null)
			{
				ready = false;
				break;
			}
		}

		if (ready) 
		{ 
			AddRenlaLorListeners();
			// GetInstance constructs the RenlaLor singleton on its first call, which creates the
			// BannerManager and starts its initialization unless cross promo is disabled.
			var init = RenlaLor.GetInstance();

			if (UnityEngine.Debug.isDebugBuild)
			{
				LogParamsDelayed();
			}
		}
	}

	private void LogParamsDelayed()
	{
		MHObject.mono.StartCoroutine(LogParamsDelayedCoroutine());
	}
	/// <summary>
	/// Logs the ValidatorData parameters half a second after readiness, in debug builds only.
	/// </summary>
	private IEnumerator LogParamsDelayedCoroutine()
	{
		yield return new WaitForSeconds(0.5f);
		CrossPromo.ValidatorData.GetInstance().Log();
	}

	private void AddGeneralCrossPromoParams()
	{
		/**************** GENERAL XPROMO PARAMS ***********************/

		RenlaLor.SetParam(MHxPromo.Param.lifetime, MHSessionID.GetUserLifetime());
		RenlaLor.SetParam(MHxPromo.Param.device_type, (int)DeviceUtils.GetDeviceType());
		RenlaLor.SetParam(MHxPromo.Param.dp_units, DeviceUtils.GetDPUnits());
		RenlaLor.SetParam(MHxPromo.Param.os, DeviceUtils.GetOS());
		RenlaLor.SetParam(MHxPromo.Param.os_version, DeviceUtils.GetOSVersion());
		RenlaLor.SetParam(MHxPromo.Param.device_model, DeviceUtils.GetDeviceModel());
		RenlaLor.SetParam(MHxPromo.Param.platform, DeviceUtils.GetPlatformCode());
		RenlaLor.SetParam(MHxPromo.Param.app_version, ConfigManager.ConfigVersion.GetFullVersionParsed());
	}

	void AddUserCrossPromoParams()
	{
		/********* USER PARAMS ************/

		string facebookId = userManager.userPlayer.GetFacebookId();
		// A Facebook id of "0" counts as missing, so has_facebook is 1 only for a non-empty id
		// other than "0".
		int hasFacebookVal = (!string.IsNullOrEmpty(facebookId) && facebookId != "0") ? 1 : 0;

		// initial param updating is done via events
		EventBus.Instance.Publish(new XPromoChannel.UpdateParam(MHxPromo.Param.has_facebook, hasFacebookVal));
		EventBus.Instance.Publish(new XPromoChannel.UpdateParam(MHxPromo.Param.paying_status, PayingStatusToInt(userManager.UserPayingStatus)));
		EventBus.Instance.Publish(new XPromoChannel.UpdateParam(MHxPromo.Param.ai_level, userManager.userPlayer.GetLevel(false)));
	}

	void AddMagicCrossPromoParams()
	{

		/********* MAGIC PARAM ************/
		EventBus.Instance.Publish(new XPromoChannel.UpdateParam(MHxPromo.Param.magic, magicManager.GetAvailableMagic()));
	}

	void AddDiamondCrossPromoParams()
	{

        /********* DIAMOND PARAM ************/
        EventBus.Instance.Publish(new XPromoChannel.UpdateParam(MHxPromo.Param.diamond, diamondManager.GetAvailableDiamonds()));
	}

	/// <summary>
	/// Runs once when StatsManager arrives and again for every int PropertyUpdate on its private
	/// bus, resending all three counters each time.
	/// </summary>
	void AddTournamentStatisticsCrossPromoParams()
	{
		/************ TOURNAMENT PARAMS **************/

		RenlaLor.SetParam(MHxPromo.Param.tournaments_played, statsManager.GetTournamentsPlayed());
		RenlaLor.SetParam(MHxPromo.Param.tournament_wins, statsManager.GetTournamentWins());
		RenlaLor.SetParam(MHxPromo.Param.tournaments_lost, statsManager.GetTournamentLosses());
	}

	/// <summary>
	/// Live updates start only after readiness; the values before that come from what each manager
	/// pushed when it arrived.
	/// </summary>
	private void AddRenlaLorListeners()
	{
		EventBus.Instance.AddListener<PlayerPropertiesChannel.FacebookIdPropertyUpdate>(this, AtFacebookIdUpdate);
		EventBus.Instance.AddListener<PlayerPropertiesChannel.PayingStatusPropertyUpdate>(this, AtPayingStatusUpdate);
		EventBus.Instance.AddListener<CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.Magic>>(this, AtMagicQuantityUpdate);
		EventBus.Instance.AddListener<CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.Diamonds>>(this, AtDiamondQuantityUpdate);
		EventBus.Instance.AddListener<PlayerPropertiesChannel.AiLevelPropertyUpdate>(this, AtAiLevelUpdate);
		EventBus.Instance.AddListener<PlayerPropertiesChannel.UserLifetimePropertyUpdate>(this, AtLifetimeReset);

		if (statsManager != null)
		{
			// Any int property change on the stats bus resends all three tournament parameters,
			// whichever property changed.
			statsManager.myBus.AddListener<PrivateChannel.PropertyUpdate<int>>(this, e => {
				AddTournamentStatisticsCrossPromoParams ();
			});
		}
	}

	void AtFacebookIdUpdate(PlayerPropertiesChannel.FacebookIdPropertyUpdate ev)
	{
		// Applies the same "0"-means-absent rule as AddUserCrossPromoParams.
		EventBus.Instance.Publish(new XPromoChannel.UpdateParam(MHxPromo.Param.has_facebook, (string.IsNullOrEmpty(ev.facebookId) || ev.facebookId == "0") ? 0 : 1));
	}

	void AtPayingStatusUpdate(PlayerPropertiesChannel.PayingStatusPropertyUpdate ev)
	{
		EventBus.Instance.Publish(new XPromoChannel.UpdateParam(MHxPromo.Param.paying_status, PayingStatusToInt(ev.newValue)));
	}

	void AtMagicQuantityUpdate(Jalbelio.Currencies.CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.Magic> ev)
	{
		EventBus.Instance.Publish(new XPromoChannel.UpdateParam(MHxPromo.Param.magic, ev.newValue));
	}

	void AtAiLevelUpdate(PlayerPropertiesChannel.AiLevelPropertyUpdate ev)
	{
		EventBus.Instance.Publish(new XPromoChannel.UpdateParam(MHxPromo.Param.ai_level, ev.aiLevel));
	}

	void AtLifetimeReset(PlayerPropertiesChannel.UserLifetimePropertyUpdate ev)
	{
		EventBus.Instance.Publish(new XPromoChannel.UpdateParam(MHxPromo.Param.lifetime, ev.lifetimeDays));
	}

	void AtDiamondQuantityUpdate(Jalbelio.Currencies.CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.Diamonds> ev)
	{
        EventBus.Instance.Publish(new XPromoChannel.UpdateParam(MHxPromo.Param.diamond, ev.newValue));

		// Reads the parameter back from ValidatorData so the log shows the value now stored.
		string val = CrossPromo.ValidatorData.GetInstance().Get(MHxPromo.Param.diamond).ToString();
		Logger.Info("CrossPromoUpdateParams: updated diamondQty " + val);
    }

	/// <summary>
	/// Maps nonPayer to 0, regular to 1 and dolphin to 2; any other status also yields 0.
	/// </summary>
	int PayingStatusToInt(DRADAFEN.PayingStatus status)
	{
		int retVal = 0;
		switch (status)
		{
			case DRADAFEN.PayingStatus.nonPayer:
			retVal = 0;
			break;
			case DRADAFEN.PayingStatus.regular:
			retVal = 1;
			break;
			case DRADAFEN.PayingStatus.dolphin:
			retVal = 2;
			break;
		}
		return retVal;
	}

	/// <summary>
	/// Copies childSlots and fills every XPromoSlot among them, using ev.parentView as the banner
	/// parent; other slot types are ignored.
	/// </summary>
	public void AtAfterAttach(SlotChannel.AfterAttach ev)
	{
		var children = new List<Slot>();

		children.AddRange(ev.childSlots);
		foreach (var child in children)
		{
			if ((child is XPromoSlot) && child != null)
			{
				FillXpromoSlot(ev.parentView, (child as XPromoSlot));
			}
		}
	}

	public void FillXpromoSlot(GameObject parentBannerGO, XPromoSlot slot, BannerAttached callback=null)
	{
		// Disabled slots are skipped with a warning before the null checks; in this case and in
		// the null cases below the callback is never invoked.
		if (slot != null && !slot.enabled)
		{
			Logger.Warn("Ignoring " + slot.gameObject.name + " because slot component is disabled");
			return;
		}

		if (parentBannerGO == null)
		{
			Debug.LogError("FillXpromoSlot but parentBannerGO is null");
			return;
		}
		if (slot == null)
		{
			Debug.LogError("FillXpromoSlot but slot is null");
			return;
		}

		slot.SetupBanner();
		// Only BANNER and FLOATING_BANNER wait for the banner manager; WaitForInit polls every 0.1
		// s, so the 5 passed here allows up to 51 checks, about five seconds, before it reports
		// unavailable.
		MHxPromo.Type type = MHxPromo.Type.GetEnum(slot.typeString);
		if (type == MHxPromo.Type.BANNER || type == MHxPromo.Type.FLOATING_BANNER)
        {
			mono.StartCoroutine(RenlaLor.GetInstance().WaitForInit(delegate(bool isAvailable, XPromoSlot foundSlot, GameObject slotParentGO) 
			 {
				// foundSlot and slotParentGO are the slot and parent handed to WaitForInit, so
				// type and zone are parsed again from the same slot strings.
				MHxPromo.Type tempType = MHxPromo.Type.GetEnum(foundSlot.typeString);
				MHxPromo.PlacementZone tempZone = MHxPromo.PlacementZone.GetEnum(foundSlot.placementZoneString);

                CrossPromo.IBannerAttacher bannerAttacher = null;
				if (isAvailable)
				{
					bannerAttacher = this.LoadBanners(slotParentGO, tempType, tempZone, foundSlot);
				}
				else
				{
					Log("No banner available on " + foundSlot.placementZoneString);
				}

                // The callback receives null when no banner was available.
                if(callback != null)
                {
                    callback(bannerAttacher);
                }

			}, 5, slot, parentBannerGO));
		}
		else
		{
			// Other types load at once, without waiting for banner loading to finish.
			MHxPromo.PlacementZone placementZone = MHxPromo.PlacementZone.GetEnum(slot.placementZoneString);
            CrossPromo.IBannerAttacher bannerAttacher = this.LoadBanners(parentBannerGO, type, placementZone, slot);

            if(callback != null)
            {
                callback(bannerAttacher);
            }
		}
	}

	/// <summary>
	/// GetInstance here creates the singleton if it does not exist yet.
	/// </summary>
	private CrossPromo.IBannerAttacher LoadBanners(GameObject parentBannerGO, MHxPromo.Type type, MHxPromo.PlacementZone placementZone, Slot slot)
	{
		List<Banner> randomBanners;

		// Triple interstitials need three banners; every other type requests one.
		if (type == MHxPromo.Type.TRIPPLE_INTERSTITIAL)
		{
			randomBanners = RenlaLor.GetInstance().bannerManager.GetRandomBanners(3, type, placementZone);
		}
		else
		{
			randomBanners = RenlaLor.GetInstance().bannerManager.GetRandomBanners(1, type, placementZone);
		}

		if (randomBanners != null)
		{
			if (slot.gameObject != null)
			{
				// slot.labels[0] is used as the view label, so a slot reaching this point needs at
				// least one label.
				return CrossPromo.BannerViewHelper.Show(parentBannerGO, type, randomBanners, slot.labels[0], placementZone);
			}
			Log("No GO for banners on " + type + "/" + placementZone);
		}
		else
		{
			Log("No random banners for " + type + "/" + placementZone);
		}

		// Null means nothing was attached, whether banners or the slot's GameObject were missing.
		return null;
	}
}
