/*
 * Declares a serializable module holding three integer properties measured in minutes, each
 * created with a name and a default value.
 */
using Jalbelio.Framework.Modules;
using System;
using UnityEngine;

[Serializable]
public class LocalNotificationsMHModule : MHModule
{
    public MHModuleProperty after_cooldown_minutes = new MHModuleProperty("after_cooldown_minutes", 15);
    public MHModuleProperty after_ftue_minutes = new MHModuleProperty("after_ftue_minutes", 1440);
    public MHModuleProperty after_free_magic_minutes = new MHModuleProperty("after_free_magic_minutes", 1500);
}
