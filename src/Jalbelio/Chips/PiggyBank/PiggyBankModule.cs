/*
 * Holds the piggy bank settings: an install quantity and the rewards for round victories 1 to 3.
 * When enabled, it creates the storage and the manager at app start.
 */
using System;
using Jalbelio.Currencies;
using Jalbelio.Framework.Modules;
using Jalbelio.PiggyBank;
using UnityEngine;

[Serializable]
public class PiggyBankMHModule : MHModule
{
    public MHModuleProperty install_quantity = new MHModuleProperty("install_quantity", 0);

    public MHModuleProperty round1VictoryReward = new MHModuleProperty("round1VictoryReward", 1);

    public MHModuleProperty round2VictoryReward = new MHModuleProperty("round2VictoryReward", 2);

    public MHModuleProperty round3VictoryReward = new MHModuleProperty("round3VictoryReward", 3);

    /// <summary>
    /// Maps round 1 to 3 to the configured rewards (defaults 1, 2 and 3) and any other round to 0.
    /// For example, round 4 or round 0 pays nothing.
    /// </summary>
    public int GerRewardForRoundVictory(int round)
    {
        int result;
        switch (round)
        {
            case 1:
                result = round1VictoryReward.AsInt;
                break;
            case 2:
                result = round2VictoryReward.AsInt;
                break;
            case 3:
                result = round3VictoryReward.AsInt;
                break;
            default:
                result = 0;
                break;
        }

        return result;
    }

    public override void AtStartApp()
    {
        if (!enabled.AsBool)
        {
            return;
        }

        // Storage is created first, so its provider announcement exists before the manager
        // subscribes to it.
        PiggyBankPlayerPrefs piggyBankPlayerPrefs = new PiggyBankPlayerPrefs();
        piggyBankPlayerPrefs.ToString();
        PiggyBankManager piggyBankManager = new PiggyBankManager();
        piggyBankManager.ToString();
    }
}
