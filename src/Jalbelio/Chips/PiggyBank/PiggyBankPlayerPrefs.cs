/*
 * Stores the piggy bank quantity and purchase count in player prefs and announces itself as the
 * piggy bank storage provider when the module is enabled. A stored value of -1 marks the quantity
 * as never set. On the first read, it is seeded from the module's install quantity and a
 * starting-amount update is published. Read errors are logged and return 0.
 */
using Jalbelio.Base;
using Jalbelio.Currencies;
using static Jalbelio.Currencies.CurrenciesChannel;
using static Jalbelio.Currencies.Currency;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.PiggyBank;
using UnityEngine;

public class PiggyBankPlayerPrefs : PiggyBankStorageBase
{
    public const string piggyBankQuantityKey = "ppKeyPiggyBankQuantity";
    public const string piggyBankPurchaseNumberKey = "ppKeyPiggyBankPurchaseNumber";
    private PiggyBankMHModule module;

    public PiggyBankPlayerPrefs()
    {
        module = MHObject.GetMHModule<PiggyBankMHModule>();
        if (module == null || !module.enabled.AsBool)
        {
            return;
        }

        EventBus.Instance.Publish(new ProviderRequestAsync<PiggyBankStorageBase>(this));
    }

    public override int PiggyBankQuantity
    {
        get
        {
            try
            {
                var pref = (int)MHPlayerPrefs.GetPref(PrefType.INT, piggyBankQuantityKey, -1);
                // First read only: stores the install quantity, floored at zero, and reports a
                // change from 0 to it.
                if (pref == -1)
                {
                    MHPlayerPrefs.SetPref(PrefType.INT, piggyBankQuantityKey, Mathf.Max(0, module.install_quantity.AsInt));
                    this.Log("AddPiggyBank " + module.install_quantity.AsString + " from " + CurrencyUpdateSource.StartingAmount);
                    EventBus.Instance.Publish(new CurrencyQuantityHasBeenUpdated<Currency.PiggyBank>(0, module.install_quantity.AsInt, CurrencyUpdateSource.StartingAmount));
                    return (int)module.install_quantity.AsInt;
                }

                return pref;
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
                return 0;
            }
        }
        set
        {
            MHPlayerPrefs.SetPref(PrefType.INT, piggyBankQuantityKey, Mathf.Max(0, value));
        }
    }

    public override int PiggyBankPurchaseNumber
    {
        get
        {
            try
            {
                var storedNumber = (int)MHPlayerPrefs.GetPref(PrefType.INT, piggyBankPurchaseNumberKey, -1);
                // A missing or negative count is reset to 0 and saved.
                if (storedNumber < 0)
                {
                    MHPlayerPrefs.SetPref(PrefType.INT, piggyBankPurchaseNumberKey, 0);
                    return 0;
                }

                return storedNumber;
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
                return 0;
            }
        }
        set
        {
            var storedNumber = (int)MHPlayerPrefs.GetPref(PrefType.INT, piggyBankPurchaseNumberKey, 0);
            // The count never goes down. For example, with 3 stored, setting 2 keeps 3 and setting
            // 5 stores 5.
            var newNum = Mathf.Max(storedNumber, value);
            MHPlayerPrefs.SetPref(PrefType.INT, piggyBankPurchaseNumberKey, newNum);
        }
    }
}
