/*
 * Registers three debug-menu entries, in debug builds only, that change the
 * TournamentWithoutCooldown currency by publishing quantity updates. One entry subtracts 10000000
 * to clear the balance, and the other two add 1 and 10.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Currencies;

public class TournamentWithoutCooldownDebug : MHMonoBehaviour {

	// Use this for initialization
	void Start () {

        // Returning here also skips base.Start, so in release builds the base setup never runs for
        // this object.
        if (!Debug.isDebugBuild)
            return;

        base.Start();
        AddDebug();
	}



    protected void AddDebug()
    {
        eventBus.Publish(new DebugChannel.AddDebugFunction()
        {
            name = "TWNCD/Clear TWNCD",
            function = () =>
            {
                // The large negative delta empties the balance when
                // TournamentWithoutCooldownManager handles it, because that manager clamps totals
                // at zero: 7 − 10000000 becomes 0.
                eventBus.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.TournamentWithoutCooldown>(-10000000, CurrencyUpdateSource.Debug, null));
            }
        });

        eventBus.Publish(new DebugChannel.AddDebugFunction()
        {
            name = "TWNCD/TWNCD +1",
            function = () =>
            {
                eventBus.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.TournamentWithoutCooldown>(1, CurrencyUpdateSource.Debug, null));
            }
        });
		
        eventBus.Publish(new DebugChannel.AddDebugFunction()
        {
            name = "TWNCD/TWC +10",
            function = () =>
            {
                eventBus.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.TournamentWithoutCooldown>(10, CurrencyUpdateSource.Debug, null));
            }
        });

            
    }


}
