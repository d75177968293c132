/*
 * Keeps the player's Magic currency balance in MHPlayerPrefs and answers the Magic currency events
 * on the global EventBus. MagicMHModule.AtStartApp constructs a MagicManager. Its constructor
 * reads the install quantity, moves any old binary save file into prefs, subscribes to the
 * currency events and publishes itself as a provider. The balance is not held in memory: each read
 * goes to prefs, and the first read with no stored value seeds it with the install quantity and
 * announces it. Writes clamp at zero, and AddMagic publishes the previous and new values. The
 * daily free cooldown object is created lazily, only when the module allows it.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Jalbelio.Base;
using Jalbelio.Currencies;
using static Jalbelio.Currencies.CurrenciesChannel;
using Jalbelio.Currencies.Rewards;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Framework.Modules;
using Jalbelio.Navigation;
using UnityEngine;

[System.Serializable]
public class MagicMHModule : MHModule
{
	public MHModuleProperty install_quantity = new MHModuleProperty("install_quantity", 5);
	public MHModuleProperty dailySecondsCD = new MHModuleProperty("dailySecondsCD", 86400);
	public MHModuleProperty dailyQuantity = new MHModuleProperty("dailyQuantity", 1);

	public override void AtStartApp()
	{
		// The instance is not stored here; its constructor performs all of the registration.
		AlraVex.MagicManager m = new AlraVex.MagicManager();
		m.ToString();
	}

	public bool IsFreeDailyActive()
	{
		// Daily free magic needs the module enabled and a positive daily quantity.
		return this.enabled.AsBool && dailyQuantity.AsInt > 0;
	}
}

namespace AlraVex
{
	/// <summary>
    /// This class handles the magic quantity system for gameplay and resources
    /// </summary>
    public class MagicManager:
	    MHObject
    {
        /// <summary>
        /// Pref key for the balance; a stored -1 (the read default) is treated as "no balance yet".
        /// </summary>
        public const string magicQuantityKey = "ppKeyMagicQuantity";
        
        FreeMagicCooldown cooldown = null;
        MagicMHModule module = null;
        /// <summary>
        /// Fallback only; the constructor replaces it with install_quantity.
        /// </summary>
        int startingMagicQuantity = 5;

        
        
        #region Lifecycle, Initialize

        
        public MagicManager()
        {
            module = MHObject.GetMHModule<MagicMHModule>();
            startingMagicQuantity = module.install_quantity.AsInt;

            // Migration runs before listeners attach, so the first handled event already sees a
            // migrated balance.
            CheckOldMagicFile();

            AttachListeners();
            EventBus.Instance.Publish(new ProviderRequestAsync<MagicManager>(this));
        }

        
        /// <summary>
        /// Attaches gameplay listeners
        /// </summary>
        public void AttachListeners()
        {
            EventBus.Instance.AddListener<CheckAvailableCurrency<Currency.Magic>>(this, AtVerifyMagic);
            EventBus.Instance.AddListener<UpdateCurrencyQuantity<Currency.Magic>>(this, AtUpdateMagic);
            EventBus.Instance.AddListener<GetAvailableCurrency<Currency.Magic>>(this, AtGetMagic);
            EventBus.Instance.AddListener<GetAvailableCurrencyByName>(this, AtGetMagicByName);
            EventBus.Instance.AddListener<SetAvailableCurrencyByName>(this, AtSetMagicByName);
            EventBus.Instance.AddListener<UpdateCurrencyByName>(this, AtUpdateMagicByName);
        }


        private void AtVerifyMagic(CheckAvailableCurrency<Currency.Magic> e)
        {
            // The callback is optional; the check still runs without it and can still open the
            // shop screen.
            if (e.callback != null)
                e.callback(CheckAvailableMagic());
            else
                CheckAvailableMagic();
        }

        
        /// <summary>
        /// A negative quantity spends magic; AddMagic clamps the result at zero, and the callback
        /// receives the new balance.
        /// </summary>
        private void AtUpdateMagic(UpdateCurrencyQuantity<Currency.Magic> updateEv)
        {
            int magicQuantity = updateEv.quantity;

            AddMagic(magicQuantity, updateEv.source);

            if (updateEv.callback != null)
                updateEv.callback(GetAvailableMagic());
        }


        private void AtGetMagic(GetAvailableCurrency<Currency.Magic> getEv)
        {
            getEv.callback(GetAvailableMagic());
        }

        private void AtGetMagicByName(GetAvailableCurrencyByName ev)
        {
            if (ev.currency == CurrencyName.Magic
                && ev.callback != null)
                ev.callback(GetAvailableMagic());
        }
        
        private void AtSetMagicByName(SetAvailableCurrencyByName ev)
        {
            if (ev.currency == CurrencyName.Magic)
            {
                int quantity = ev.quantity;
                // Writes the clamped value directly, without publishing
                // CurrencyQuantityHasBeenUpdated as AddMagic does.
                quantity = Mathf.Max(0, quantity);
                MHPlayerPrefs.SetPref(PrefType.INT, magicQuantityKey, quantity);
            }
        }

        private void AtUpdateMagicByName(UpdateCurrencyByName ev)
        {
            if (ev.currency == CurrencyName.Magic)
            {
                // The animation event goes out first; the change then travels as
                // UpdateCurrencyQuantity, which AtUpdateMagic in this class turns into AddMagic.
                if (ev.withAnimation)
                {
                    EventBus.Instance.Publish(new ShopChannel.CurrencyPackReceived<Currency.Magic>(ev.animationStartPos));
                }
                
                EventBus.Instance.Publish(new UpdateCurrencyQuantity<Currency.Magic>(ev.quantity, ev.updateSource, null));
            }
        }
        


       
        /// <summary>
        /// Check if the user has enough magic, else calls for the magic popup
        /// </summary>
        /// <returns></returns>
        bool CheckAvailableMagic()
        {
            var availableMagic = GetAvailableMagic();
            // A balance of zero opens the magic shop screen and returns false.
            if (availableMagic > 0)
            {
                return true;
            }
            else
            {
                EventBus.Instance.Publish(new NavigationChannel.Open(new MHNavigationChannel.MagicShopMetaScreen()));
            }

            return false;
        }

        
        public FreeMagicCooldown GetDailyCooldown()
        {
            try
            {
                // Created at most once; stays null while the daily free magic is inactive, and a
                // failed creation is logged and leaves the field unchanged.
                if (this.cooldown == null && this.module.IsFreeDailyActive())
                {
                    this.cooldown = new FreeMagicCooldown();
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
            
            return this.cooldown;
        }
        

        /// <summary>
        /// Drops every subscription made in AttachListeners.
        /// </summary>
        void RemoveListeners()
        {
            EventBus.Instance.RemoveAllListeners(this);
        }
        #endregion


        protected void CheckOldMagicFile()
        {
            string filename = "/magicHelper";

            // The old file holds one serialized int. It is copied and deleted only when prefs have
            // no balance; otherwise the file is kept and a warning is logged.
            if (File.Exists(StoragePath.persistentDataPath + filename))
            {
                BinaryFormatter bf = new BinaryFormatter ();
                // The binder admits only System.Int32; any other type throws
                // SerializationException, which the catch below logs.
                bf.Binder = new MagicValueBinder();
                FileStream file = File.Open (StoragePath.persistentDataPath + filename, FileMode.Open);

                try
                {
                    int magicValue = (int)bf.Deserialize (file);

                    if ((int)MHPlayerPrefs.GetPref(PrefType.INT, magicQuantityKey, -1) == -1)
                    {
                        MHPlayerPrefs.SetPref(PrefType.INT, magicQuantityKey, magicValue);

                        if (enabledLogging) Logger.Warn("MagicManager : Found old magic save file, moved to player prefs!");
                        // The handle is closed before deleting; closing again at the end is
                        // allowed for a FileStream.
                        file.Close ();
                        File.Delete(StoragePath.persistentDataPath + filename);
                    }
                    else
                    {
                        Logger.Warn("MagicManager : Found old magic save file, tried to save to playerprefs but magic value already present!");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Exception(ex);
                }

                file.Close ();
            }
        }


        /// <summary>
        /// Only an integer is accepted from the old magic save file
        /// </summary>
        private sealed class MagicValueBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(int).FullName)
                {
                    return typeof(int);
                }

                throw new SerializationException("Unexpected type in magic save file: " + typeName);
            }
        }


        protected void AddMagic(int quantity, CurrencyUpdateSource source)
        {
            int magicValue = GetAvailableMagic();

            // Example: a balance of 3 plus 2 stores 5 and publishes 3 to 5; any sum below zero is
            // stored as 0.
            magicValue += quantity;
            magicValue = Mathf.Max(0, magicValue);

            MHPlayerPrefs.SetPref (PrefType.INT, magicQuantityKey, magicValue);

            try
            {
                EventBus.Instance.Publish(new CurrencyQuantityHasBeenUpdated<Currency.Magic>(magicValue - quantity, magicValue, source));
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
        
        
        public int GetAvailableMagic()
        {
            // First use with nothing stored writes the install quantity and announces a change
            // from 0 with source StartingAmount.
            int magicValue = (int)MHPlayerPrefs.GetPref(PrefType.INT, magicQuantityKey, -1);
            if (magicValue == -1)
            {
                // A negative install quantity is stored as 0.
                startingMagicQuantity = Mathf.Max(0, startingMagicQuantity);
                MHPlayerPrefs.SetPref(PrefType.INT, magicQuantityKey, startingMagicQuantity);
                try
                {
                    EventBus.Instance.Publish(new CurrencyQuantityHasBeenUpdated<Currency.Magic>(0, startingMagicQuantity, CurrencyUpdateSource.StartingAmount));
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
                return startingMagicQuantity;
            }
            else
            {
                return magicValue;
            }
        }
    }
}
