using UnityEngine;

/// <summary>
/// Class is responsible to make sure the correct google analytics object is attached to the current game object/hierarchy
/// </summary>
[DisallowMultipleComponent]
public class GoogleAnalyticsFather : MonoBehaviour {

  // Use this for initialization
  void Start() {
    // Setup Google Analytics Tracker
    gameObject.AddComponent<GoogleAnalyticsTracker>();
    // And now setup the GAV4
    GoogleAnalyticsV4 gAv4 = gameObject.AddComponent<GoogleAnalyticsV4>();
    // GoogleAnalyticsTracker finds this same V4 component with GetComponent in its own Start.
    ConfigManager.LoadGoogleAnalyticsSettingsForCurrentProject(gAv4);
  }
}
