/*
 * Shows the one-time welcome offer modal. Static helpers keep a boolean preference recording
 * whether it was shown, InitShopModel builds the shop model from the user manager delivered by a
 * sticky provider event, and after the show animation the model is handed to the child
 * WelcomeShopViewModel and the shown flag is saved.
 */
using UnityEngine;
using Jalbelio.Events;
using DRADAFEN;
using AlraVex;
using static Jalbelio.Events.ModalChannel;

public class WelcomePackageShop : ShopModal
{
	private WelcomeShopViewModel viewModel;

	private static string alreadyShownWelcomeShop = "alreadyShownWelcomeShopKey";

	private UserManager userManager;

	public static bool CanShowWelcomeShop()
	{
		bool result = false;
		// Both conditions are needed: never shown and a user lifetime below 2; a stored true flag
		// blocks the shop whatever the lifetime.
		if (!WasWelcomeShopModalShown() && MHSessionID.GetUserLifetime() < 2)
		{
			result = true;
		}
		return result;
	}

	public static bool WasWelcomeShopModalShown()
	{
		bool result = (bool)MHPlayerPrefs.GetPref(PrefType.BOOL, alreadyShownWelcomeShop, false);
		return result;
	}

	public static void SetWelcomeShopModalShown(bool wasShown)
	{
		MHPlayerPrefs.SetPref(PrefType.BOOL, alreadyShownWelcomeShop, wasShown);
	}

	private void InitShop()
	{
		EventBus.Instance.AddListener(this, delegate(Jalbelio.Events.StickyChannel.ProviderRequestAsync<UserManager> ev)
		{
			userManager = ev.instance;
		});
		// The model is built only if the listener has already set userManager by the time
		// AddListener returns; otherwise model keeps whatever the base class set, and
		// AfterModalShowIsDone throws if that is null.
		if (userManager != null)
		{
			model = new ShopModel(ShopType.welcomeShop, OfferType.none, userManager.UserPayingStatus, null, orderDescForDolphin: true);
		}
	}

	public override void AtModalAttach(AtModalAttach e)
	{
		base.AtModalAttach(e);
	}

	protected override void InitShopModel()
	{
		base.InitShopModel();
		InitShop();
	}

	protected override void AfterModalShowIsDone()
	{
		base.AfterModalShowIsDone();
		viewModel = base.gameObject.GetComponentInChildren<WelcomeShopViewModel>();
		if (model == null)
		{
			throw new UnityException("Welcome package shop shown without shop model! Did you forget to override InitShopModel ?");
		}
		viewModel.AttachModel(model);
		// Saved only after the model is attached, so a throw above leaves the flag unset.
		SetWelcomeShopModalShown(wasShown: true);
	}

	private void OnDestroy()
	{
		EventBus.Instance.RemoveAllListeners(this);
	}
}
