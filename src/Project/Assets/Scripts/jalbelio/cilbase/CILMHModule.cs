using UnityEngine;
using System.Collections.Generic;
using Jalbelio.Framework.Modules;
using System;
using Jalbelio.CIL;

[System.Serializable]
public class CILMHModule :MHModule {

	public Jalbelio.CIL.CILManager chief{private set; get;}

	public MHModuleProperty retry_s = new MHModuleProperty("retry_s", "15");
	public MHModuleProperty retry_max = new MHModuleProperty("retry_max", "5");
	public MHModuleProperty wait_after_update_sec = new MHModuleProperty("wait_after_update_sec", "0.7");
	public MHModuleProperty idle_minutes_auto_sync = new MHModuleProperty("idle_minutes_auto_sync", "15");
	public MHModuleProperty facebook_connection = new MHModuleProperty("facebook_connection", true);

	public override void AtStartApp(){
		if (enabled.AsBool) { 
			chief = new Jalbelio.CIL.CILManager ();
			#if UNITY_EDITOR
			UnityEngine.Debug.Log("CIL Manager loaded");
			#endif
		}
	}

	public override  List<System.Type> GetDependenciesSlugs(){
		List<System.Type> ret = new List<System.Type> (2) {
			typeof(FacebookMHModule),
			typeof(UserManagerMHModule)
		};

		return ret;
	}
}
