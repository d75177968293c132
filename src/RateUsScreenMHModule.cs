/*
 * Module settings with one property, stored under "show_after_wins" with a default of "0".
 */
using System;
using Jalbelio.Framework.Modules;


[Serializable]
public class RateUsScreenMHModule : MHModule
{
    public MHModuleProperty show_after_round = new MHModuleProperty("show_after_wins", "0");
}
