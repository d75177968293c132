/*
 * Holds the coin settings as named properties with defaults: install and play amounts and
 * free-interval timing, quantity and cap. When the app starts, it builds the CoinManager, whose
 * constructor registers it on the bus and announces it.
 */
using Jalbelio.Framework.Modules;
using Jalbelio.Coins;
using UnityEngine;

[System.Serializable]
public class CoinsMHModule : MHModule
{
    public MHModuleProperty install_quantity = new MHModuleProperty("install_quantity", 20);
    public MHModuleProperty play_quantity = new MHModuleProperty("play_quantity", 10);

    public MHModuleProperty freeIntervalMinutes = new MHModuleProperty("freeIntervalMinutes", 240);
    public MHModuleProperty freeIntervalQuantity = new MHModuleProperty("freeIntervalQuantity", 5);
    /// <summary>
    /// The field name differs from the property key "freeIntervalMaxQuantity"; the key string is
    /// what identifies the property.
    /// </summary>
    public MHModuleProperty freeIntervalMaxIntervals = new MHModuleProperty("freeIntervalMaxQuantity", 3);

    public override void AtStartApp()
    {
        CoinManager mod = new CoinManager();
        mod.ToString();
    }
}
