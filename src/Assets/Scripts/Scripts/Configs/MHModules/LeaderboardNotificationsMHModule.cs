/*
 * Declares a serializable module holding one boolean property, use_last_login_times, which
 * defaults to true.
 */
using Jalbelio.Framework.Modules;
using System;
using UnityEngine;

[Serializable]
public class LeaderboardNotificationsMHModule : MHModule
{
    public MHModuleProperty use_last_login_times = new MHModuleProperty("use_last_login_times", true);
}
