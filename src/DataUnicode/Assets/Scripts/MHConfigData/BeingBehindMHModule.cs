/*
 * Settings for the being-behind feature: advance_points (default 6) is the lead the opponent needs
 * over the local player, and glow_cooldown_seconds (default 5) is the shortest gap between board
 * glows.
 */
using UnityEngine;
using Jalbelio.VersusSolitaire;
using Jalbelio.Framework.Modules;
using AlraVex;

[System.Serializable]
public class BeingBehindMHModule : MHModule
{
    public MHModuleProperty advance_points = new MHModuleProperty("advance_points", 6);
    public MHModuleProperty glow_cooldown_seconds = new MHModuleProperty("glow_cooldown_seconds", 5);
}
