/*
 * Serializable module settings named GPGS, each on by default: init, sign-in and quest fetching at
 * app start.
 */
using UnityEngine;
using Jalbelio.Framework;
using Jalbelio.Framework.Modules;

[System.Serializable]
public class GPGSMHModule : MHModule
{
	public MHModuleProperty app_start_init					= new MHModuleProperty("app_start_init", true);
	public MHModuleProperty app_start_sign_in				= new MHModuleProperty("app_start_sign_in", true);
	public MHModuleProperty app_start_fetch_quests			= new MHModuleProperty("app_start_fetch_quests", true);
}
