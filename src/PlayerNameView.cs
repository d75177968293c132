/*
 * Shows a player's first name in a UI text and keeps it in step with "name" updates on that
 * player's bus until the view is destroyed or returned to a pool.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Base;
using Jalbelio.Events;

public class PlayerNameView : MHMonoBehaviour, IPoolRelease
{
	private AlraVex.Player playerModel;
	[SerializeField]  private Text playerName;
	
	public void AttachModel(AlraVex.Player player) {
		playerModel = player;
		SetPlayerName(player.GetFirstName());

		AttachListeners();
	}
	
	private void AttachListeners() {
		if (playerModel != null) {
			playerModel.myBus.AddListener<PrivateChannel.PropertyUpdate<string>> (this, AtPlayerPropertyStringChanged);
		}
	}
	
	private void DetachListeners()
	{
		if (playerModel != null) {
			playerModel.myBus.RemoveAllListeners( this );
		}
	}

	void OnDestroy(){
		DetachListeners();
	}

	private void AtPlayerPropertyStringChanged(PrivateChannel.PropertyUpdate<string> e){
		// Other string updates, such as "avatar", arrive here too and are ignored.
		if( e.name == "name" ){
			SetPlayerName(e.newValue);
		}
	}

	private void SetPlayerName(string name){
		if (playerName != null) {
			playerName.text = name;
		}
	}

	/// <summary>
	/// Unsubscribes before dropping the model, so a pooled view stops reacting to its old player.
	/// </summary>
	public void ReleaseObject()
	{
		DetachListeners();

		playerModel = null;

		playerName.text = string.Empty;
	}
}
