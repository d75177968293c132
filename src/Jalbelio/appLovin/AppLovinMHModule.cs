/*
 * Creates the AppLovin manager when the app starts, and provides a temporary listener object that
 * receives AppLovin event names during the splash screen. The listener removes itself on whichever
 * comes first: the splash loader finishing, or the first interstitial load result. A load result,
 * success or failure, also publishes SplashFinishedLoading. The destroyed flag makes sure only the
 * first of these paths acts.
 */
using System;
using UnityEngine;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;

[Serializable]
public class AppLovinMHModule : MHModule
{
	private AppLovinManager appLovin = null;

	public override void AtStartApp(){

		appLovin = new AppLovinManager ();
		if (appLovin == null) {
			throw new UnityException("Could not create AppLovinManager");
		}
	}
}

public class AppLovinDummyListener:Jalbelio.Base.MHMonoBehaviour
{

	/// <summary>
	/// Set by whichever path destroys the object first, so later events and the other path do
	/// nothing.
	/// </summary>
	private bool destroyed = false;

	void Start(){
		EventBus.Instance.AddListener<SplashScreenLoaderChannel.SplashScreenLoaderFinished>(this, (e)=>{
			if(!destroyed){
				destroyed = true;
				Destroy(gameObject);
			}
		});
	}
	
	/// <summary>
	/// The success value is not read, so a failed load releases the splash exactly like a
	/// successful one.
	/// </summary>
	void InterstialLoaded(bool success){
		if (!destroyed) {
			EventBus.Instance.Publish (new SplashFinishedLoading ());
			destroyed = true;
			Destroy (gameObject);
		}
	}
	
	/// <summary>
	/// Only load results, for both plain and INTER names, lead to an action. Other known event
	/// names are ignored, and unknown names are logged as errors.
	/// </summary>
	private void onAppLovinEventReceived(string ev){
		if (destroyed) {
			return;
		}
		
		switch (ev) {
		case "DISPLAYED":
		case "DISPLAYEDINTER":
			break;
		case "HIDDEN":
		case "HIDDENINTER":
			break;
		case "CLICKED":
			break;	
		case "LOADFAILED":
		case "LOADINTERFAILED":
			InterstialLoaded(false);
			break;
		case "LOADED":
		case "LOADEDINTER":
			InterstialLoaded(true);
			break;
		case "VIDEOBEGAN":
		case "VIDEOSTOPPED":
		case "REWARDAPPROVED":
		case "REWARDOVERQUOTA":
		case "REWARDREJECTED":
		case "REWARDTIMEOUT":
        case "DISPLAYEDBANNER":
			break;
		default:
			Debug.LogError("onAppLovinEventReceived ev" + ev);
			break;
		}
		
	}
	
	/// <summary>
	/// Returns the new object's name, which AppLovinManager passes to AppLovin.SetUnityAdListener.
	/// </summary>
	public static string CreateDummyListener(){
		
		GameObject dummyListenerGO = new GameObject();
		dummyListenerGO.name = "DummyAppLovinListener";
		
		if (dummyListenerGO.GetComponent<AppLovinDummyListener>() != null){ 	
			throw new UnityException("AppLovin dummy listener already created!");
		}
        dummyListenerGO.AddComponent<AppLovinDummyListener>();
        return dummyListenerGO.name;
    }
}
