/*
 * Cooldown skip button for tournaments. Start captures the tournament manager and fills the cost
 * label, and clicks go through a throttle to DoTheDo. If the cooldown is already over, it just
 * resets it. Otherwise it tries a free TournamentWithoutCooldown credit and falls back to spending
 * primary currency, which is one Magic here and overridable by subclasses. Each successful path
 * resets the cooldown, deducts the currency and publishes CooldownFinished, which the lose modal
 * uses to close itself.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Events;
using UnityEngine.EventSystems;
using Jalbelio.Currencies;
using AlraVex;

public class TournamentCooldownStartButton : Jalbelio.Base.MHMonoBehaviour, IPointerClickHandler {
	
	protected ThrottleCallback eventTrigger;
	protected TournamentManager tm;
	public Text costText;

	void Start()
	{
		base.Start();
		EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, delegate(StickyChannel.ProviderRequestAsync<BaseTournamentManager> ev) {
			tm = (BaseTournamentManager)ev.instance as TournamentManager;
		});

		// Called after the listener is registered so overrides can also prepare state here that
		// later click handling reads.
		CostInfo();
	}

	public void OnPointerClick(PointerEventData data) {
		if (eventTrigger == null)
		{
			// The throttle is created on the first click and reused, so fast repeated taps share
			// one throttle.
			eventTrigger = new ThrottleCallback(DoTheDo, "TournamentCooldownStartButton");
		}
		eventTrigger.Trigger();
    }

    protected void DoTheDo() {

		if (tm == null)
			throw new UnityException("TournamentCooldownStartButton has no tournamentManager");

		// When no time remains, the reset is free and no currency is checked.
		if (tm.GetCooldownSecondsRemained() == 0) {
			tm.ResetCooldown ();
			EventBus.Instance.Publish (new TournamentChannel.CooldownFinished ());
		} 
		else if(!StartTournamentWithTournamentWithoutCooldown ())
		{

			StartTournamentWithPrimaryCurrency ();

		}
	}

	protected virtual void CostInfo()
	{
		costText.text = Language.Get("COSTS_TEXT", new System.Collections.Generic.Dictionary<string, string>{
			{ "quantity", "1" }
		});
	}

	protected virtual void StartTournamentWithPrimaryCurrency()
	{
		EventBus.Instance.Publish(new TournamentChannel.TournamentOriginChanged(TournamentStartOrigin.TournamentCooldown));

		EventBus.Instance.Publish(new CurrenciesChannel.CheckAvailableCurrency<Currency.Magic>(delegate(bool gotMagic) {
			if(gotMagic)
			{
				tm.ResetCooldown();
				EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Magic>(-1, CurrencyUpdateSource.ClearCooldown, null));
				EventBus.Instance.Publish (new TournamentChannel.CooldownFinished ());
			}
		}));
	}

	protected bool StartTournamentWithTournamentWithoutCooldown()
	{
		// canStart is true only if the callback ran and succeeded before Publish returned;
		// otherwise the method returns false and the primary currency path runs.
		bool canStart = false;

		EventBus.Instance.Publish(new CurrenciesChannel.CheckAvailableCurrency<Currency.TournamentWithoutCooldown>(delegate(bool gotFreeTournaments) {
			if(gotFreeTournaments)
			{
				tm.ResetCooldown ();
				EventBus.Instance.Publish(new TournamentChannel.TournamentOriginChanged(TournamentStartOrigin.TournamentWithoutCooldown));
				// The -1 deducts exactly one free-start credit per skip.
				EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.TournamentWithoutCooldown>(-1, CurrencyUpdateSource.ClearCooldown, null));
				EventBus.Instance.Publish (new TournamentChannel.CooldownFinished ());
				canStart = true;
			}
			
		}));

		return canStart;
	}
}
