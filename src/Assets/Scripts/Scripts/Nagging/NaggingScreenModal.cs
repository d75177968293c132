/*
 * Modal that tells the player a new version is available and offers a button that opens the store
 * page. On attach it fills the localized title and then waits for the NaggingManager instance.
 * Each time that instance arrives, the view count goes up, and the close button is shown and
 * enabled only while the count stays within the allowed sessions. canClose gates closing and is
 * cleared when the modal hides or exits; closing removes every event listener of this object
 * before finishing the view.
 */
using Jalbelio;
using Jalbelio.Base;
using static Jalbelio.Events.ModalChannel;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Events;
using Jalbelio.Framework;
using Jalbelio.Modals;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NaggingScreenModal : MHMonoBehaviour,IModalEventListener
{
	bool debugEnabled = true;
	ModalViewModel myModalView;
	protected bool canClose;

	public void AtModalAttach(AtModalAttach e){
		Logger.Warn("NaggingScreenModal attached");
		myModalView = e.modalViewModel;

		UpdateGUI();

		EventBus.Instance.AddListener<ProviderRequestAsync<AlraVex.NaggingManager>>(this,AtNaggingManager);

		// The store button is found by its child name "Button", and the URL is read at click time
		// rather than at attach.
		Button buttonOpenStore = this.transform.Find("Button").GetComponent<Button>();
		buttonOpenStore.onClick.AddListener (() => {
			string storeUrl = ConfigManager.ConfigStore.GetFullStoreUrl ();
			if (debugEnabled) {
				Logger.Info ("NaggingScreenModal - open url : " + storeUrl);
			}
			Application.OpenURL (storeUrl);
		});
	}
	void AtNaggingManager(ProviderRequestAsync<AlraVex.NaggingManager> ev){
		ev.instance.IncreaseNaggingScreenViewCount();

		if(ev.instance.shouldShowNaggingScreenCloseButtton){
			myModalView.ShowCloseButton();
			canClose = true;
		}
	}
	public void AtModalShow(AtModalShow e){

	}

	void UpdateGUI(){

		// The localized string receives the app name under the application_name placeholder.
		string key = "NEW_VERSION_AVAILABLE";
		Dictionary<string,string> values = new Dictionary<string, string>();
		values.Add("application_name",ConfigManager.ConfigMain.App_name);
		string naggingText = Language.Get(key, values);
		if (enabledLogging) {
			Logger.Info ("NaggingScreen title is " + naggingText);
		}
		Text title = base.gameObject.transform.Find ("Text").GetComponent<Text> ();
		title.text = naggingText;


	}

	public void AtModalClickOverlay(AtModalClickOverlay e){

	}

	public void AtModalClickClose(AtModalTouchClose e){
		// Close taps are ignored until the NaggingManager callback has allowed closing.
		if(!canClose){
			return;
		}
		FinishModal ();
	}

	public void AtModalHide(AtModalHide e){
		canClose = false;
	}
	public void AtModalDetach(AtModalDetach e){}

	void FinishModal(){
		Jalbelio.Events.EventBus.Instance.RemoveAllListeners(this);
		myModalView.Finish ();
	}



	public void AtModalEnter(AtModalEnter e){}

	public void AtModalExit(AtModalExit e){
		canClose = false;
	}

	public void AtModalInAnimationFinished(AtModalInAnimationFinished e){}

	public void AtModalOutAnimationFinished(AtModalOutAnimationFinished e){}



}
