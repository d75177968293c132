/*
 * Module that creates a new tower manager office when the app starts and exposes it through a
 * read-only property.
 */
using System;
using Jalbelio.Events;
using Jalbelio.Tower;
using Jalbelio;


[Serializable]
public class TowerLevelMHModuleMaster : MHModule {

	public TowerLevelMHModuleMaster() {

	}

	public TowerManagerOffice towerManager {
		get;
		private set;
	}

	public override void AtStartApp () {
		this.towerManager = new TowerManagerOffice();
	}

}
