using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;

/// <summary>
/// Google analytics tracker
/// Implements GAV4 (InitTraker() section) for its tracking purposes. <seealso cref="GoogleAnalyticsFather"/>
/// This plugin was build based on old TrackingManager and QuestManager. Does not require an individual call.
/// </summary>
public class GoogleAnalyticsTracker : MHMonoBehaviour {

  /// <summary>
  /// GoogleAnalytics object
  /// </summary>
  public GoogleAnalyticsV4 googleAnalytics;

  void Start() {
    base.Start();

    // Depends on GoogleAnalyticsFather having added GoogleAnalyticsV4 to this object before this
    // Start runs.
    googleAnalytics = GetComponent<GoogleAnalyticsV4>();

    EventBus.Instance.AddListener<TrackingChannel.LogEvent>(this, AtLoggedEvent);
  }

  void OnDestroy() {
    EventBus.Instance.RemoveAllListeners(this);
  }

  private void AtLoggedEvent(TrackingChannel.LogEvent e) {
    if (googleAnalytics == null) {
      // Without the V4 component, every logged event throws here.
      throw new UnityException("GAT: GAV4 object not present!");
    }
    googleAnalytics.LogEvent(e.category, e.action, e.label, e.value);
  }
}
