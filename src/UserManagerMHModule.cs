/*
 * Module whose app-start hook creates the UserManager, whose constructor publishes the instance on
 * the event bus for other components such as the debug menu. Two tuning properties carry the
 * defaults 5 and 900.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Framework.Modules;
using AlraVex;

[Serializable]
public class UserManagerMHModule : MHModule
{
	public MHModuleProperty last_login_times_count = new MHModuleProperty ("last_login_times_count", 5);
	public MHModuleProperty new_session_minimum_duration = new MHModuleProperty ("new_session_minimum_duration", 900);

	private UserManager userManager;

	override public void AtStartApp ()
	{
		userManager = new UserManager ();
		if (userManager == null) {
			throw new UnityException ("Could not create UserManager!");
		}
	}
}
