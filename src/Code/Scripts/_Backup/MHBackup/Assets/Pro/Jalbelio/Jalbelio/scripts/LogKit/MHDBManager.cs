/*
 * At Start, opens the "mhdb" database under the persistent data path, keeps it in a static field
 * and publishes InitDone. GetHelper returns null until Start has run.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;

public class MHDBManager:MHMonoBehaviour
{
	private static DBHelper dbHelperInstance;
		
	private readonly string DB_FILE = "mhdb";
		
	public MHDBManager()
	{
			
	}
	
	void Start()
	{
		base.Start ();
		dbHelperInstance = DBHelper.GetInstance (DB_FILE);
		if (dbHelperInstance != null) {
			EventBus.Instance.Publish<Jalbelio.Events.DBChannel.InitDone> (new Jalbelio.Events.DBChannel.InitDone ());
		}
	}
	
	public static DBHelper GetHelper()
	{
		return dbHelperInstance;
	}
}
