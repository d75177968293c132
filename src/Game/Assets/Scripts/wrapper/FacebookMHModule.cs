/*
 * Serializable Facebook module settings: auto init is on by default, while auto login, permission
 * fetching and sending app events are off. The login scope is public_profile.
 */
using UnityEngine;
using Jalbelio.Framework;
using Jalbelio.Framework.Modules;

[System.Serializable]
public class FacebookMHModule : MHModule
{
	public MHModuleProperty auto_init 			= new MHModuleProperty("auto_init", true);
	public MHModuleProperty auto_login 			= new MHModuleProperty("auto_login", false);
	public MHModuleProperty auto_fetch_perms 	= new MHModuleProperty("auto_fetch_perms", false);
	public MHModuleProperty login_scope 		= new MHModuleProperty("login_scope", "public_profile");
	public MHModuleProperty send_app_events		= new MHModuleProperty("send_app_events", false);
}
